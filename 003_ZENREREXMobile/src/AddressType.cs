/*
 * Names an address kind; its display text is the trimmed Name.
 */
using System;

using ZENREREX.Core;

namespace ZENREREX.Mobile
{
	public partial class AddressType : ObjectBase
	{
		public string Name { get; set; }

		public override string ToString()
		{
			return Text.Trim(Name);
		}
	}
}
