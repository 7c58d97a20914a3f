/*
 * A named phone number type whose optional kind selects the icon a phone number shows.
 */
using System;
using Core = ZENREREX.Core;

namespace ZENREREX.Mobile
{
	public class PhoneNumberType : ObjectBase
	{
		public string Name { get; set; }
		public PhoneNumberKinds? Kind { get; set; }
		
		public override string ToString()
		{
			return Core.Text.Trim(Name);
		}
	}
}
