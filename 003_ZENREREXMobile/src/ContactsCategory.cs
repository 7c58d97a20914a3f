/*
 * Contact category with an optional value from ContactsSpecialCategories.
 */
namespace ZENREREX.Mobile
{
	public class ContactsCategory : CategoryBase
	{
		public ContactsSpecialCategories? SpecialCategory { get; set; }
	}
}
