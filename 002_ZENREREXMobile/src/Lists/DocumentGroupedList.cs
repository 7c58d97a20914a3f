/*
 * Shows one document as a grouped list: on a normal reload it fetches the document by Guid from
 * the server, then builds a General section with title and date, an optional category row, a
 * contact section and a keyword section. RefreshDocument lets a caller hand over an already loaded
 * document and rebuild the rows without a request, by raising a flag that GetElements checks.
 * GetOptions builds the options menu from whichever document was fetched or handed over last.
 */
using System;
using System.Collections.Generic;
using ZENREREX.Core.UI;
using System.Threading.Tasks;
using ZENREREX.Mobile.Elements;
using UIImage = ZENREREX.Core.UI.Image;
using Core = ZENREREX.Core;
using ServiceStack;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile.Lists
{
	public class DocumentGroupedList : GroupedList
	{
		DocumentBase documentToLoad;
		bool includeCategory;
		Document document;
		/// <summary>
		/// True only while ReloadElementsWithoutLoadingData runs, so GetElements reuses the
		/// document field instead of fetching.
		/// </summary>
		bool doNotLoadData;

		public DocumentGroupedList(DocumentBase document, bool includeCategory)
		{
			this.documentToLoad = document;
			this.includeCategory = includeCategory;
		}
		
		public Document Document
		{
			get
			{
				return document;
			}
		}

		public async Task RefreshDocument(Document document)
		{
			this.document = document;

			await this.ReloadElementsWithoutLoadingData();
		}

		private async Task ReloadElementsWithoutLoadingData()
		{
			doNotLoadData = true;

			try
			{
				await base.ReloadElements(false, false, true, true);
			}
			finally
			{
				doNotLoadData = false;
			}
		}

		protected override async Task<List<IElement>> GetElements()
		{
			if (!doNotLoadData)
			{
				// This replaces any document set earlier through RefreshDocument.
				DocumentsResponse response = await Client.GetAsync(new DocumentsRequest() { Kind = DocumentsRequestKinds.WithoutDependeciesByGuid, Guid = documentToLoad.Guid });

				document = response.Document;
			}

			List<IElement> elements = new List<IElement>();

			// With no document the list comes back empty.
			if (document != null)
			{
				document.LinkSubEntries();

				elements.Add(new HeaderElement(Core.Localization.GetString("General")));
				elements.Add(new GroupedListsTitleElement(Client.ImageFromName("Document"), document.Description, Core.Localization.GetString("NoDescription"), 
					document.DateTime.HasValue ? Core.Text.DateTimeToString(document.DateTime.Value, true) : ""));

				if (includeCategory && document.Category != null)
				{
					elements.Add(new ImageLabelWithRightLabelElement(document.Category.Image, Core.Localization.GetString("Category"), document.Category.ToString())
					{
						Clickable = false, RightTextShowCompletely = false, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground
					});
				}

				elements.Add(new HeaderElement(""));

				if (document.ContactOrContactPerson != null)
				{
					elements.Add(new HeaderElement(Core.Localization.GetString("ContactOrContactPerson")));
					elements.Add(new ContactOrContactPersonElement(document.ContactOrContactPerson));
				}

				if (document.Keywords != null && document.Keywords.Count > 0)
				{
					elements.Add(new HeaderElement(Core.Localization.GetString("Keywords")));

					foreach (var keyword in document.Keywords)
					{
						var element = new LabelElement(keyword.ToString());
						elements.Add(element);
					}
				}
			}

			return elements;
		}

		internal Core.UI.OptionsMenu.Options GetOptions(DocumentContainer container)
		{
			// Before the first load or refresh there is no document, so callers get null instead
			// of a menu.
			if (document == null)
			{
				return null;
			}

			return document.GetOptions(this.GetContainer() as Container, null, this, false, true, true, false);
		}
	}
}
