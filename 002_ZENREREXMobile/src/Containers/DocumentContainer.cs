/*
 * Shows one document as a grouped element list and keeps open views in step with app-wide document
 * events. Static handlers, subscribed in the static constructor, receive refresh and removal
 * events and pass them to each DocumentContainer from GetContainers. Each instance then compares
 * the event's Guid with its own document and either swaps in the new document and refreshes its
 * list, or closes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZENREREX.Mobile.Containers
{
	public class DocumentContainer : ElementListContainer<Lists.DocumentGroupedList>
	{
		private DocumentBase document;
		/// <summary>
		/// The handlers are subscribed once for the type, not per instance, so each event runs one
		/// static handler, which then visits the containers itself.
		/// </summary>
		static DocumentContainer()
		{
			Refreshs.RefreshDocument += Refreshs_RefreshDocument;
			Refreshs.RemoveDocument += Refreshs_RemoveDocument;
			Refreshs.RemoveDocumentFromCategory += Refreshs_RemoveDocumentFromCategory;
		}

		public DocumentContainer(DocumentBase document) : this(document, true)
		{

		}

		/// <summary>
		/// This is set at construction and not updated on refresh, so a category removal still
		/// matches the category the view was opened under.
		/// </summary>
		private Guid originalCategoryGuid = Guid.Empty;
		private bool includeCategory = true;
		public DocumentContainer(DocumentBase document, bool includeCategory)
		{
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("DocumentContainer", new Dictionary<string, string> { { "document", document != null ? (document.Guid ?? Guid.Empty).ToString() : "null" }, { "includeCategory", includeCategory.ToString() } });
			this.document = document;
			this.originalCategoryGuid = document.CategoryGuid ?? Guid.Empty;
			this.includeCategory = includeCategory;
            this.Title = Core.Localization.GetString("Document");
			DisableSelection = true;
		}

		protected override Lists.DocumentGroupedList CreateElementList()
		{
			return new Lists.DocumentGroupedList(document, includeCategory);
		}

		protected override void SetActions()
		{
			base.SetActions();

			if (List != null && List.Document != null && Features.ModifyDocuments)
			{
				// A null CanModify is passed as false.
				SetEditAction(HandleEditAction, List.Document.CanModify.GetValueOrDefault());
			}
		}

		private async Task HandleEditAction()
		{
			await document.Edit();
		}

		protected override Core.UI.OptionsMenu.Options GetOptions()
		{
			return List.GetOptions(this);
		}

		private static async Task Refreshs_RefreshDocument(Document document, System.Collections.Generic.List<Guid> showForContactsAndContactPersons, System.Collections.Generic.List<Guid> showForCategories)
		{
			// Events with a missing or empty Guid are ignored before any container is visited.
			if (document != null && document.Guid != null && document.Guid.Value != Guid.Empty)
			{
				foreach (DocumentContainer container in GetContainers())
				{
					await container.DoRefreshDocument(document);
				}
			}
		}

		private async Task DoRefreshDocument(Document document)
		{
			if (document != null && document.Guid != null && document.Guid.Value != Guid.Empty && List != null && List.Elements != null)
			{
				if (this.document != null && this.document.Guid == document.Guid)
				{
					// The field is replaced before the list refresh, so later Guid checks and
					// HandleEditAction use the new instance, while originalCategoryGuid keeps its
					// old value.
					this.document = document;

					await List.RefreshDocument(document);
				}
			}
		}

		private static async Task Refreshs_RemoveDocument(Guid document)
		{
			if (document != Guid.Empty)
			{
				foreach (DocumentContainer container in GetContainers())
				{
					await container.DoRemoveDocument(document);
				}
			}
		}

		private async Task DoRemoveDocument(Guid document)
		{
			if (document != Guid.Empty)
			{
				if (this.document != null && this.document.Guid == document)
				{
					await Close();
				}
			}
		}

		private static async Task Refreshs_RemoveDocumentFromCategory(Guid document, Guid category)
		{
			if (document != Guid.Empty && category != Guid.Empty)
			{
				foreach (DocumentContainer container in GetContainers())
				{
					await container.DoRemoveDocumentFromCategory(document, category);
				}
			}
		}

		private async Task DoRemoveDocumentFromCategory(Guid document, Guid category)
		{
			if (document != Guid.Empty && category != Guid.Empty)
			{
				// Both Guids must match: a view opened from category A closes when its document is
				// removed from A, but stays open when the document is removed from category B.
				if (this.document != null && this.document.Guid == document && originalCategoryGuid == category)
				{
					await Close();
				}
			}
		}
	}
}
