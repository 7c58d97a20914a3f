/*
 * Joins a document to one keyword; the back-reference is not serialized, and the text form is the
 * keyword's, or empty.
 */
using System.Runtime.Serialization;

namespace ZENREREX.Mobile
{
  public class DocumentKeyword : ObjectBase
	{
		[IgnoreDataMember]
		public Document Document { get; set; }

		[Association]
		public DocumentsKeyword Keyword { get; set; }

		public override string ToString()
		{
			if (Keyword != null) return Keyword.ToString();

			return "";
		}
	}
}
