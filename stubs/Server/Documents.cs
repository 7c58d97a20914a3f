// Replacement for the CRM server: the documents module (categories, documents of a category or contact, templates, saves, moves, deletes, uploads) and the ZIP archive listing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Server.Stub
{
	/// <summary>
	/// Serves the documents requests from the session's Store. Reads give the category tree, whose
	/// default is the first category without a SpecialCategory, or a page of the documents of a
	/// category, or of a contact and the persons Contacts.PersonsOf gives for it, newest first
	/// within any grouping by category name or keywords. Saves, moves and deletes change the stored
	/// documents, and an upload goes into Store.Files as Base64 under the Guid of an existing
	/// document. Refresh and saves answer through Show; failures set Ok to false with a message.
	/// The ZIP handler lists named entries, or none when the data is not an archive.
	/// </summary>
	public static class Documents
	{
		public static DocumentsResponse Handle(DocumentsRequest request, Session session)
		{
			Store store = session.Store;
			var response = new DocumentsResponse();
			Document document = store.Find<Document>(request.Guid);
			switch (request.Kind)
			{
				case DocumentsRequestKinds.GetCategories:
					response.Categories = Model.Tree(store.DocumentsCategories);
					response.DefaultCategory = response.Categories.FirstOrDefault(c => c.SpecialCategory == null);
					break;
				case DocumentsRequestKinds.GetCategory:
					Model.Tree(store.DocumentsCategories);
					response.Category = store.Find<DocumentsCategory>(request.Guid);
					break;
				case DocumentsRequestKinds.Category:
				case DocumentsRequestKinds.Contact:
					var who = new HashSet<Guid?>(Contacts.PersonsOf(store, request.Parent).Select(p => p.Guid)) { request.Parent };
					IEnumerable<DocumentForList> documents = store.Documents.Where(d => request.Kind == DocumentsRequestKinds.Category ? d.CategoryGuid == request.Parent : who.Contains(d.ContactOrContactPerson?.Guid))
						.Select(Views.DocumentForList).OrderByDescending(d => d.DateTime);
					if (request.GroupByCategory == true)
					{
						documents = documents.OrderBy(d => d.CategoryName);
					}
					else if (request.GroupByKeywords == true)
					{
						documents = documents.OrderBy(d => string.IsNullOrEmpty(d.Keywords)).ThenBy(d => d.Keywords);
					}
					response.Documents = Model.Page(documents, request.PagingOffset, request.PagingLimit);
					break;
				case DocumentsRequestKinds.GetDocumentForList:
					response.DocumentForList = document != null ? Views.DocumentForList(document) : null;
					break;
				case DocumentsRequestKinds.WithoutDependeciesByGuid:
					response.Document = document != null ? Views.Rights(Model.Copy<Document>(document)) : null;
					break;
				case DocumentsRequestKinds.GetOptionsForEditDocument:
					if (document != null)
					{
						// The form edits the description and shows the keywords; a contact sent along would come back as cleared.
						response.Document = Views.Rights(Model.Copy<Document>(document));
						response.Document.ContactOrContactPerson = null;
					}
					else
					{
						object parent = store.Find(request.Parent);
						Guid? category = parent is DocumentsCategory ? request.Parent : store.DocumentsCategories.FirstOrDefault(c => c.SpecialCategory == null)?.Guid;
						response.Document = Views.Rights(new Document
						{
							Guid = Guid.NewGuid(),
							DateTime = DateTime.Now,
							CategoryGuid = category,
							Category = Views.Ref<DocumentsCategory>(store, category),
							ContactOrContactPerson = parent is ContactOrContactPerson ? Views.Ref<ContactForList>(store, request.Parent) : null
						});
					}
					break;
			}
			return response;
		}

		public static DocumentsActionsResponse Handle(DocumentsActionsRequest request, Session session, Upload upload)
		{
			Store store = session.Store;
			var response = new DocumentsActionsResponse { Ok = true };
			List<Guid> guids = request.Guids ?? new List<Guid>();
			if (upload != null)
			{
				// The file of a document just created with NewDocument, sent under the document's Guid.
				Document uploaded = Guid.TryParse(upload.FileName, out Guid guid) ? store.Find<Document>(guid) : null;
				if (uploaded == null)
				{
					response.Ok = false;
					response.Error = "The document does not exist.";
					return response;
				}
				store.Files[guid] = Convert.ToBase64String(upload.Data);
				uploaded.Size = upload.Data.Length;
				uploaded.NotAvailable = false;
				return response;
			}
			switch (request.Kind)
			{
				case DocumentsActionsRequestKinds.Refresh:
					Show(store, response, store.Find<Document>(guids.FirstOrDefault()));
					break;
				case DocumentsActionsRequestKinds.NewDocument:
				case DocumentsActionsRequestKinds.EditDocument:
					if (request.Document == null)
					{
						response.Ok = false;
						response.Error = "No document to save.";
						break;
					}
					Document document = store.Save(store.Documents, request.Document, request.Kind == DocumentsActionsRequestKinds.EditDocument, out bool newDocument);
					if (newDocument)
					{
						object parent = store.Find(request.Parent);
						if (parent is ContactOrContactPerson)
						{
							document.ContactOrContactPerson = Views.Ref<ContactForList>(store, request.Parent);
						}
						document.CategoryGuid = parent is DocumentsCategory ? request.Parent : document.Category?.Guid ?? store.DocumentsCategories.FirstOrDefault(c => c.SpecialCategory == null)?.Guid;
						document.DateTime = document.DateTime ?? DateTime.Now;
						document.NotAvailable = !store.Files.ContainsKey(document.Guid.Value);
					}
					document.CategoryGuid = document.Category?.Guid ?? document.CategoryGuid;
					document.Category = Views.Ref<DocumentsCategory>(store, document.CategoryGuid);
					Show(store, response, document);
					break;
				case DocumentsActionsRequestKinds.Move:
					DocumentsCategory target = store.Find<DocumentsCategory>(request.Parent);
					if (target == null)
					{
						response.Ok = false;
						response.Reason = "The category does not exist.";
						break;
					}
					foreach (Document moved in guids.Select(g => store.Find<Document>(g)).Where(d => d != null))
					{
						moved.CategoryGuid = target.Guid;
						moved.Category = Views.Ref<DocumentsCategory>(store, target.Guid);
					}
					break;
				case DocumentsActionsRequestKinds.Delete:
					store.Remove(store.Documents, d => guids.Contains(d.Guid ?? Guid.Empty));
					guids.ForEach(g => store.Files.Remove(g));
					break;
			}
			return response;
		}

		/// <summary>
		/// The entries of the ZIP archive that a document or an attachment is.
		/// </summary>
		public static ZipResponse Handle(ZipRequest request, Session session)
		{
			var response = new ZipResponse { Entries = new List<ZipEntry>() };
			byte[] data = Downloads.File(session.Store, request.Guid);
			if (data != null)
			{
				try
				{
					using (var archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
					{
						response.Entries.AddRange(archive.Entries.Where(e => e.Name.Length > 0).Select(e => new ZipEntry { Guid = request.Guid, FileName = e.FullName }));
					}
				}
				catch (InvalidDataException)
				{
				}
			}
			return response;
		}

		private static void Show(Store store, DocumentsActionsResponse response, Document document)
		{
			if (document == null)
			{
				response.Ok = false;
				response.Error = "The document does not exist.";
				return;
			}
			response.Document = Views.Rights(Model.Copy<Document>(document));
			response.ShowForCategories = document.CategoryGuid != null ? new List<Guid> { document.CategoryGuid.Value } : new List<Guid>();
			response.ShowForContactsAndContactPersons = document.ContactOrContactPerson?.Guid != null ? new List<Guid> { document.ContactOrContactPerson.Guid.Value } : new List<Guid>();
		}
	}
}
