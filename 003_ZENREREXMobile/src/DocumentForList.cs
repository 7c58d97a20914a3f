/*
 * List-row form of a document that carries its category name and keywords as plain strings.
 */
namespace ZENREREX.Mobile
{
  public class DocumentForList : DocumentBase
	{
		[IgnoreDifference]
		public string CategoryName { get; set; }

		[IgnoreDifference]
		public string Keywords { get; set; }
	}
}
