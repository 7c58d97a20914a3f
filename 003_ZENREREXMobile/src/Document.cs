/*
 * Full document record with its category, linked contact and keywords; LinkSubEntries points each
 * keyword's Document back at this instance.
 */
using System.Collections.Generic;

namespace ZENREREX.Mobile
{
  public class Document : DocumentBase
	{
		[IgnoreDifference]
		public DocumentsCategory Category { get; set; }

		public ContactForList ContactOrContactPerson { get; set; }

		public List<DocumentKeyword> Keywords { get; set; }

		public void LinkSubEntries()
		{
			if (Keywords != null)
			{
				foreach (DocumentKeyword subEntry in Keywords)
					subEntry.Document = this;
			}
		}
	}
}
