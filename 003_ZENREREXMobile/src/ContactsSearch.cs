/*
 * Saved contact search that has an image and is displayed by its trimmed Name.
 */
using ZENREREX.Core;

namespace ZENREREX.Mobile
{
	public class ContactsSearch : ObjectWithImageBase
	{
		public string Name { get; set; }

		public override string ToString()
		{
			return Text.Trim(Name);
		}
	}
}
