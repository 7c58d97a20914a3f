/*
 * Extends the counted category base with an optional, nullable special-category value.
 */
namespace ZENREREX.Mobile
{
	public class MessagesCategory : CategoryWithCountBase
	{
		public MessagesSpecialCategories? SpecialCategory { get; set; }
	}
}
