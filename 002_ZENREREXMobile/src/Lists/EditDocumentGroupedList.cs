/*
 * Builds an edit form for a document's description and lists its keywords as read-only labels. The
 * document is always fetched from the server: by its Guid when editing, or by the category's Guid
 * when creating one. GetElements must run before Modified or Save, since both read the loaded
 * document and the description element. Save posts only the differences and, on success, triggers
 * a refresh with the document the server returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile.Lists
{
	public class EditDocumentGroupedList : EditGroupedList
	{
		DocumentBase documentToLoad;
		DocumentsCategory categoryForNewDocument;

		Document document;
		bool isNew;
		TextEditElement descriptionElement;

		public EditDocumentGroupedList(DocumentBase document, DocumentsCategory categoryForNewDocument)
		{
			documentToLoad = document;
			this.categoryForNewDocument = categoryForNewDocument;
			// A null document means the form creates a new one.
			isNew = (document == null);
		}

		protected override async Task<List<IElement>> GetElements()
		{
			if (documentToLoad != null)
			{
				DocumentsResponse documentsResponse = await Client.GetAsync<DocumentsResponse>(new DocumentsRequest { Kind = DocumentsRequestKinds.GetOptionsForEditDocument, Guid = documentToLoad.Guid });
				// The form works on the server's copy, not on the DocumentBase passed in.
				document = documentsResponse.Document;
			}
			else
			{
				var documentsResponse = await Client.GetAsync<DocumentsResponse>(new DocumentsRequest { Kind = DocumentsRequestKinds.GetOptionsForEditDocument, Parent = categoryForNewDocument.Guid });
				document = documentsResponse.Document;
			}

			var elements = new List<IElement>();

			if (document != null)
			{
				document.LinkSubEntries();

				elements.Add(new HeaderElement(Localization.GetString("General")));

				descriptionElement = new TextEditElement(Text.Trim(document.Description), false, Localization.GetString("Description"));
				elements.Add(descriptionElement);

				if (document.Keywords != null && document.Keywords.Count > 0)
				{
					elements.Add(new HeaderElement(Localization.GetString("Keywords")));

					foreach (DocumentKeyword keyword in document.Keywords)
					{
						// Keywords are displayed only; GetDocument passes the same list back
						// unchanged.
						var element = new LabelElement(keyword.ToString());
						elements.Add(element);
					}
				}

				elements.Add(new HeaderElement(Localization.GetString("Notes")));
			}

			return elements;
		}

		protected override void Dispose(bool disposing)
		{
			descriptionElement = null;

			base.Dispose(disposing);
		}

		protected override void ActivateFirstElement()
		{
			if (isNew)
				FocusElement(descriptionElement);
		}

		/// <summary>
		/// Only the description comes from the form; the other fields are copied from the loaded
		/// document, so the description is the only field the form can change.
		/// </summary>
		Document GetDocument()
		{
			var inputDoc = new Document();
			inputDoc.Guid = document.Guid;
			inputDoc.Description = descriptionElement.Text;
			inputDoc.DateTime = document.DateTime;
			inputDoc.FileType = document.FileType;
			inputDoc.Keywords = document.Keywords;
			return inputDoc;
		}

		public override bool Modified
		{
			get
			{
				return IsDifferent(document, GetDocument());
			}
		}

		public override async Task<bool> Save()
		{
			bool isDifferent;
			// Unchanged input counts as a successful save and sends no request.
			var inputDocument = (Document)GetDifferences(document, GetDocument(), isNew, out isDifferent);

			if (!isDifferent)
				return true;

			var request = new DocumentsActionsRequest()
			{
				Kind = isNew ? DocumentsActionsRequestKinds.NewDocument : DocumentsActionsRequestKinds.EditDocument,
				Parent = isNew ? document.Category.Guid : null,
				Document = inputDocument
			};
			DocumentsActionsResponse response = await Client.PostOrGetAsync<DocumentsActionsResponse>(request);

			if (response.Ok)
			{
				if (response.Document != null)
					await Refreshs.InvokeRefreshDocument(response.Document, response.ShowForContactsAndContactPersons, response.ShowForCategories);
				return true;
			}
			// Kept so the caller can show why the server refused the save.
			saveErrorMessage = response.Error;
			return false;
		}
	}
}
