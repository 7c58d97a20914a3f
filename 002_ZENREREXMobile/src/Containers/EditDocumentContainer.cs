/*
 * Opens an editor for either an existing document or a new document in a given category. Both
 * public constructors delegate to a private one that logs an analytics event, chooses the title
 * and stores the two values. CreateElementList passes them to EditDocumentGroupedList when the
 * base class requests the list.
 */
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
    public class EditDocumentContainer : EditElementListContainer<EditDocumentGroupedList>
    {
        private DocumentBase document;

        private DocumentsCategory categoryForNewDocument;

        public EditDocumentContainer(DocumentBase document) : this(document, null)
        {
        }

        public EditDocumentContainer(DocumentsCategory categoryForNewDocument) : this(null, categoryForNewDocument)
        {
        }

        private EditDocumentContainer(DocumentBase document, DocumentsCategory categoryForNewDocument)
        {
            // The document Guid is logged, using System.Guid.Empty when the Guid is null and
            // "null" when no document was passed.
            Analytics.TrackEvent("EditDocumentContainer", new Dictionary<string, string> { { "document", document != null ? (document.Guid ?? System.Guid.Empty).ToString() : "null" } });
            if (document == null)
            {
                Title = Localization.GetString("NewDocument");
            }
            else
            {
                Title = Localization.GetString("EditDocument");
            }
            this.document = document;
            this.categoryForNewDocument = categoryForNewDocument;
        }

        protected override EditDocumentGroupedList CreateElementList()
        {
            // Through the public constructors, the category is null when editing and the document
            // is null when creating.
            return new EditDocumentGroupedList(document, categoryForNewDocument);
        }
    }
}
