/*
 * Lookup entry for a contact attribute, shown by its trimmed Name.
 */
using ZENREREX.Core;

namespace ZENREREX.Mobile
{
	public class ContactsAttribute : ObjectBase
	{
		public string Name { get; set; }

		public override string ToString()
		{
			return Text.Trim(Name);
		}
	}
}
