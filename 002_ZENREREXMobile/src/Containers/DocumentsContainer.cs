/*
 * Shows a list of documents, either for one document category or for one contact or contact
 * person, and lets the user add documents to it. Adding runs from an options menu through the
 * camera or photo-library handlers into UploadFile. UploadFile turns a local path or a web address
 * into a temporary local file, asks for a description, creates the document record on the server,
 * then uploads the file's bytes. The static constructor subscribes static handlers to the Refreshs
 * events, and each handler walks GetContainers, casting every entry to DocumentsContainer and
 * updating its list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Graphics;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Syncfusion.SfPdfViewer.Android;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Lists;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using Java.IO;

namespace ZENREREX.Mobile.Containers
{
	//####################################################################################

	public class DocumentsContainer: ElementListContainer<DocumentsList>
	{
		/// <summary>
		/// Stays null for containers built for a contact. Its Guid is the upload parent when no
		/// contact is set.
		/// </summary>
		private DocumentsCategory category;
		/// <summary>
		/// When set, this takes precedence over category when building the list, choosing the
		/// upload parent and deciding document visibility.
		/// </summary>
		private ContactOrContactPerson contactOrContactPerson;

		//================================================================================

		static DocumentsContainer()
		{
			// A static constructor runs once per type, so each handler is subscribed once no
			// matter how many containers exist. Each handler then fans out to every container
			// itself.
			Refreshs.RefreshDocumentsCategory += RefreshCategory;
			Refreshs.RefreshDocumentsCategoryContents += RefreshCategoryContents;
			Refreshs.RefreshDocument += RefreshDocument;
			Refreshs.RemoveDocument += RemoveDocument;
			Refreshs.RemoveDocumentFromCategory += RemoveDocumentFromCategory;
		}

		//================================================================================

		public DocumentsContainer(): this((DocumentsCategory)null) {}

		//--------------------------------------------------------------------------------

		public DocumentsContainer(DocumentsCategory category)
		{
			string eventID = "DocumentsContainer";
			// The category is logged as the text "null" when absent, and as the empty Guid when
			// the category has no Guid.
			Microsoft.AppCenter.Analytics.Analytics.TrackEvent(eventID, new Dictionary<string, string> {
				{ "category", category == null ? "null" : (category.Guid ?? Guid.Empty).ToString() }
			});
			
			this.category = category;

			// A category whose Guid is empty gets the generic title. A null Guid does not equal
			// Guid.Empty, so such a category shows its own Name.
			if (category == null || category.Guid == Guid.Empty)
				this.Title = Localization.GetString("Documents");
			else
				this.Title = category.Name;
		}

		//--------------------------------------------------------------------------------

		public DocumentsContainer(ContactOrContactPerson contactOrContactPerson)
		{
			// category stays null here, so category-based refreshes skip this container.
			this.contactOrContactPerson = contactOrContactPerson;
			this.Title = Localization.GetString("Documents");
		}

		//--------------------------------------------------------------------------------

		public DocumentsCategory Category { get { return category; } }
		public ContactOrContactPerson ContactOrContactPerson { get { return contactOrContactPerson; } }

		//--------------------------------------------------------------------------------

		protected override DocumentsList CreateElementList()
		{
			if (contactOrContactPerson != null)
				return new DocumentsList(contactOrContactPerson);
			else
				return new DocumentsList(category);
		}

		//--------------------------------------------------------------------------------

		protected override void SetActions()
		{
			base.SetActions();
			// No add action is offered while the list is in selection mode.
			if (!List.Selecting)
			{
				// CanAdd is compared with true, so a null CanAdd blocks adding. A contact only
				// qualifies with a non-null, non-empty Guid.
				if ((category != null && category.CanAdd == true) || (contactOrContactPerson != null && contactOrContactPerson.Guid != null && contactOrContactPerson.Guid.Value != Guid.Empty))
				{
					// In tablet mode a non-detail container leaves out its add action when the
					// current detail pane already holds a DocumentsContainer.
					if (!Global.UseTabletMode || isDetail || !(MainActivity.Instance.CurrentDetailContainer is DocumentsContainer))
						SetAddAction(HandleAddAction);
				}
			}
		}

		//--------------------------------------------------------------------------------

		private async Task HandleAddAction()
		{
			// Options can stay empty when the feature is off or media is unsupported. The menu is
			// still shown at the end.
			var options = new Options();
			if (Features.AddDocuments && CrossMedia.IsSupported)
			{
				await CrossMedia.Current.Initialize();
				PermissionStatus cameraStatus;
				if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
				{
					cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
					var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
					// The option is only disabled when a permission is explicitly Denied. Other
					// statuses leave it enabled, and the handler requests the permissions itself.
					options.Add(Localization.GetString("AddDocument.PictureFromCamera") + "...", HandleAddPictureFromCamera, cameraStatus != PermissionStatus.Denied && storageStatus != PermissionStatus.Denied);
				}
				if (CrossMedia.Current.IsPickPhotoSupported)
				{
					// cameraStatus is reused here to hold the Photos permission status.
					cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
					var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
					options.Add(Localization.GetString("AddDocument.PictureFromPhotos") + "...", HandleAddPictureFromLibrary, cameraStatus != PermissionStatus.Denied && storageStatus != PermissionStatus.Denied);
				}
			}
			ShowOptionsMenuForAction(options);
		}

		//--------------------------------------------------------------------------------

		private async Task HandleAddPictureFromCamera()
		{
			// A new Guid gives each photo a unique file name. UploadFile later recognises such
			// names and replaces them with a localized "unknown" description unless the path is in
			// the Pictures folder.
			string name = System.Guid.NewGuid().ToString() + ".jpg";
			await CrossMedia.Current.Initialize();

			if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
				return;

			// The flag is raised before leaving the app for the camera. The finally block resets
			// it even if a permission check or the capture throws.
			Application.DoNotRequireLoginOnReactivation = true;
			try
			{
				//Permission check
				var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
				var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
				// Both permissions are requested together if either is missing, and the request
				// results replace both statuses.
				if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
				{
					var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
					cameraStatus = results[Permission.Camera];
					storageStatus = results[Permission.Storage];
				}

				// If either permission is still not granted, the method ends silently with no
				// message.
				if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
				{
					var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { Name = name });
					// A null file means no photo came back, so nothing is uploaded.
					if (file != null)
						await UploadMediaFile(file);
				}
			}
			finally
			{
				Application.DoNotRequireLoginOnReactivation = false;
			}
		}

		//--------------------------------------------------------------------------------

		private async Task HandleAddPictureFromLibrary()
		{
			await CrossMedia.Current.Initialize();
			
			if (!CrossMedia.Current.IsPickPhotoSupported)
				return;

			// The flag is handled as in the camera handler, and reset in finally.
			Application.DoNotRequireLoginOnReactivation = true;
			try
			{
				//Permission check
				var photosStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
				var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
				if (photosStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
				{
					var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Photos, Permission.Storage });
					photosStatus = results[Permission.Photos];
					storageStatus = results[Permission.Storage];
				}

				if (photosStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
				{
					// The library path follows the same request-then-check pattern as the camera,
					// using the Photos permission instead of Camera.
					var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions());
					if (file != null)
						await UploadMediaFile(file);
				}
			}
			finally
			{
				Application.DoNotRequireLoginOnReactivation = false;
			}
		}

		private async Task UploadMediaFile(MediaFile file)
		{
			// The parent is the contact's Guid if a contact is set, otherwise the category's Guid.
			await UploadFile(file.Path, contactOrContactPerson != null ? contactOrContactPerson.Guid.Value : category.Guid.Value);
		}

		//--------------------------------------------------------------------------------

		internal static async Task UploadFile(string fileName, Guid categoryOrContact)
		{
			// External callers pass their own file, and it is never deleted: local files are
			// copied to the temp directory first, and only that copy is removed.
			await UploadFile(fileName, categoryOrContact, false);
		}

		//--------------------------------------------------------------------------------

		private static async Task UploadFile(string fileName, Guid categoryOrContact, bool deleteFileAfterwards)
		{
			// The finally block deletes whatever fileName holds at that point, which after the
			// copy step is the temporary copy, not the caller's file.
			try
			{
				// now is taken once, so the picture description and Document.DateTime show the
				// same time.
				DateTime now = DateTime.Now;

				if (fileName.StartsWith("file://") || fileName.StartsWith("http://") || fileName.StartsWith("https://"))
				{
					fileName = System.Web.HttpUtility.UrlDecode(fileName);
					if (fileName.StartsWith("file://")) fileName = fileName.Substring("file://".Length);
				}

				if (fileName.Contains("dropbox.com/") && fileName.Contains("?dl=0"))
				{
					// On Dropbox share links, dl=1 asks for the file itself instead of the preview
					// page.
					fileName = fileName.Replace("?dl=0", "?dl=1");
				}
				
				
				if (fileName.StartsWith("http://") || fileName.StartsWith("https://"))
				{
					// A remote file is downloaded to the temp directory, and the method calls
					// itself with deleteFileAfterwards true so the download is removed. This outer
					// call returns without deleting anything, since its flag is still false.
					using (var progress = new ProgressDialog(MainActivity.Instance))
					{
						progress.Title = Localization.GetString("AddDocument.Downloading") + "...";
						progress.Message = Localization.GetString("AddDocument.DownloadingFile") + "...";
						progress.Indeterminate = true;
						progress.Show();

						string tempFileName = IO.TempDirectory + global::System.IO.Path.GetFileName(fileName);
						// The query string is cut from the temp name. Example: "report.pdf?dl=1"
						// becomes "report.pdf".
						if (tempFileName.Contains("?")) tempFileName = tempFileName.Substring(0, tempFileName.IndexOf("?"));
						var downloadOk = await Network.DownloadFileAsync(fileName, tempFileName, progress);
						if (downloadOk)
						{
							await UploadFile(tempFileName, categoryOrContact, true);
						}
						// It returns whether or not the download worked. A failed download uploads
						// nothing and shows no message here.
						return;
					}
				}


				var hasDescription = false;
				string description;
				// Files under the app's Pictures folder get a localized prefix plus the capture
				// time as their description. Other files use their name without its extension.
				if (fileName.Contains("com.zenrerex.android/files/Pictures"))
				{
					description = Localization.GetString("AddDocument.PictureOf") + " " + Text.DateTimeToString(now);
					hasDescription = true;
				}
				else
					description = System.IO.Path.GetFileNameWithoutExtension(fileName);
				// If the path does not exist as a local file, no dialog appears and nothing is
				// uploaded.
				if (System.IO.File.Exists(fileName))
				{
					// Files outside the temp directory are copied there first. A file already in
					// the temp directory is used as is and deleted afterwards.
					if (!deleteFileAfterwards)
					{
						var newFileName = IO.TempDirectory + global::System.IO.Path.GetFileName(fileName);
						if (fileName != newFileName)
						{
							// File.Copy does not overwrite here, so it throws if a file of that
							// name is already in the temp directory. The flag is still false at
							// that point, so the finally block deletes nothing.
							System.IO.File.Copy(fileName, newFileName);
							fileName = newFileName;
						}

						deleteFileAfterwards = true;
					}

					// The extension is upper-cased without its dot. Example: "scan.pdf" gives
					// "PDF", and a file with no extension gives "".
					string fileType = System.IO.Path.GetExtension(fileName).ToUpper();
					if (fileType.Length > 0 && fileType[0] == '.') fileType = fileType.Substring(1);


					if (!hasDescription)
					{
						try
						{
							// If the bare file name parses as a Guid, the description becomes a
							// localized "unknown". A parse failure is swallowed and the file-name
							// description is kept.
							new Guid(System.IO.Path.GetFileNameWithoutExtension(fileName));
							description = Localization.GetStringLower("Unknown");
						}
						catch
						{
						}
					}
					
					var result = await InputDialog.Show(Localization.GetString("AddDocument.ModifyDescription"), "", description, TextEdit.Kinds.SingleLine);
					// Any answer other than Yes abandons the upload, and the finally block still
					// removes the temp file.
					if (result.DialogResult == InputDialog.DialogResult.Yes)
					{
						description = result.Text;
						using (var progress = new ProgressDialog(MainActivity.Instance))
						{
							progress.Title = Localization.GetString("AddDocument.Uploading") + "...";
							progress.Message = Localization.GetString("AddDocument.UploadingFile") + "...";
							progress.Indeterminate = true;
							progress.Show();

							Document document = new Document();
							document.Guid = Guid.NewGuid();
							document.DateTime = now;
							document.Description = description;
							document.FileType = fileType;
							// The record is created under the parent first. The file bytes are
							// posted only if that succeeds, keyed by the document's Guid as a
							// string.
							var response = await Client.PostOrGetAsync(new DocumentsActionsRequest { Kind = DocumentsActionsRequestKinds.NewDocument, Parent = categoryOrContact, Document = document });
							if (response.Ok)
							{
								var postResponse = await Client.PostAsync(new DocumentsActionsRequest(), fileName, document.Guid.Value.ToString(), progress);
								if (postResponse != null && postResponse.Ok)
								{
									// The server's copy of the document and its visibility lists
									// go to every container through the refresh event.
									await Refreshs.InvokeRefreshDocument(response.Document, response.ShowForContactsAndContactPersons, response.ShowForCategories);
								}
							}
						}
					}
				}
			}
			finally
			{
				if (deleteFileAfterwards)
				{
					try
					{
						System.IO.File.Delete(fileName);
					}
					catch
					{
					}
				}
			}
		}

		//--------------------------------------------------------------------------------

		protected override Options GetOptions()
		{
			return List.GetOptions(this);
		}

		//--------------------------------------------------------------------------------

		protected override Options GetOptionsForSelectedElements()
		{
			// The base options are kept, and document options are appended only when something is
			// selected. Selected elements that are not DocumentElement do not affect which
			// documents the options cover.
			var result = base.GetOptionsForSelectedElements();
			var selectedElements = this.List.SelectedElements;
			if (selectedElements.Count > 0)
			{
				if (result == null) result = new Options();
				
				var documents = new Documents();
				
				foreach (IElement element in selectedElements)
				{
					if (element is DocumentElement)
						documents.Add(((DocumentElement)element).Document);
				}

				var documentOptions = documents.GetOptions(List);
				if (documentOptions != null)
				{
					foreach (var option in documentOptions)
						result.Add(option);
				}
			}
			return result;
		}

		//--------------------------------------------------------------------------------

		protected override async Task DeleteElements(List<IDeletableElement> elements)
		{
			// Only deletable document elements are collected, and each Document is added once.
			var documents = new Documents();
			foreach (var element in elements)
			{
				if (element.CanDelete)
				{
					if (element is DocumentElement && !documents.Contains(((DocumentElement)element).Document))
						documents.Add(((DocumentElement)element).Document);
				}
			}

			// BeginUpdates is paired with EndUpdates in finally, so the list leaves update mode
			// even if deletion throws.
			List.BeginUpdates();
			try
			{
				await documents.Delete();
			}
			finally
			{
				List.EndUpdates();
			}
		}
		

		//--------------------------------------------------------------------------------

		private static async Task RefreshCategory(DocumentsCategory category)
		{
			// An absent category or a null or empty Guid is ignored before any container is
			// visited.
			if (category == null || category.Guid == null || category.Guid.Value == Guid.Empty) return;

			foreach (var container in GetContainers())
			{
				// Containers are awaited one after another, not in parallel.
				await ((DocumentsContainer)container).DoRefreshCategory(category);
			}
		}

		//--------------------------------------------------------------------------------

		private async Task DoRefreshCategory(DocumentsCategory category)
		{
			if (category == null || category.Guid == null || category.Guid.Value == Guid.Empty) return;

			if (List == null || List.Elements == null) return;

			foreach (var element in List.Elements)
			{
				// Matching category rows get the new category object, and only those rows are
				// refreshed.
				if (element is CategoryElement && ((CategoryElement)element).Category != null && ((CategoryElement)element).Category.Guid == category.Guid)
				{
					((CategoryElement)element).Category = category;
					await List.RefreshElementAsync(element);
				}
			}
		}

		//--------------------------------------------------------------------------------

		private static async Task RefreshCategoryContents(Guid category)
		{
			foreach (var container in GetContainers())
			{
				// Only containers whose category Guid equals the given one reload. Contact
				// containers have no category and are skipped, and an empty Guid matches none.
				if (category != Guid.Empty && ((DocumentsContainer)container).Category != null && ((DocumentsContainer)container).Category.Guid == category)
					await ((DocumentsContainer)container).List.ReloadElements();
			}
		}

		//--------------------------------------------------------------------------------

		private static async Task RefreshDocument(Document document, List<Guid> showForContactsAndContactPersons, List<Guid> showForCategories)
		{
			if (document == null || document.Guid == null || document.Guid.Value == Guid.Empty) return;

			foreach (var container in GetContainers())
			{
				await ((DocumentsContainer)container).DoRefreshDocument(document, showForContactsAndContactPersons, showForCategories);
			}
		}

		//--------------------------------------------------------------------------------

		private async Task DoRefreshDocument(Document document, List<Guid> showForContactsAndContactPersons, List<Guid> showForCategories)
		{
			if (document == null || document.Guid == null || document.Guid.Value == Guid.Empty) return;

			if (List == null || List.Elements == null) return;

			bool show;
			// Contact containers check the contact list and category containers check the category
			// list. A container with neither treats the document as hidden, so it is removed if
			// present.
			if (contactOrContactPerson != null && contactOrContactPerson.Guid != null)
			{
				show = showForContactsAndContactPersons != null && showForContactsAndContactPersons.Contains(contactOrContactPerson.Guid.Value);
			}
			else if (category != null && category.Guid != null)
			{
				show = showForCategories != null && showForCategories.Contains(category.Guid.Value);
			}
			else
				show = false;

			// A visible document is added if absent and refreshed if present. A hidden one is
			// removed only if the list holds it.
			if (show)
			{
				if (!List.ContainsDocument(document))
					await List.AddDocument(document);
				else
					await List.RefreshDocument(document);
			}
			else
			{
				if (List.ContainsDocument(document))
					await List.RemoveDocument(document);
			}
		}

		//--------------------------------------------------------------------------------

		private static async Task RemoveDocument(Guid document)
		{
			if (document == Guid.Empty) return;

			foreach (var container in GetContainers())
			{
				await ((DocumentsContainer)container).DoRemoveDocument(document);
			}
		}

		//--------------------------------------------------------------------------------

		private static async Task RemoveDocumentFromCategory(Guid document, Guid category)
		{
			if (document == Guid.Empty) return;
			if (category == Guid.Empty) return;


			foreach (var container in GetContainers())
			{
				// Only containers showing exactly this category drop the document. Contact
				// containers and other categories keep it.
				if ((((DocumentsContainer)container).Category != null) && (((DocumentsContainer)container).Category.Guid != null) && (((DocumentsContainer)container).Category.Guid.Value == category))
					await ((DocumentsContainer)container).DoRemoveDocument(document);
			}
		}

		//--------------------------------------------------------------------------------

		private async Task DoRemoveDocument(Guid document)
		{
			if (document == Guid.Empty) return;

			// A container whose list is not built yet, or has no elements, is skipped.
			if (List == null || List.Elements == null) return;

			await List.RemoveDocument(document);
		}
	}

	//####################################################################################
}
