using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Webkit;
using ZENREREX.Core;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Containers;

namespace ZENREREX.Mobile.Containers
{
	/// <summary>
	/// Class used to display an ZENREREX object to the user.
	/// </summary>
	public class FileContainer : WebViewContainer
	{
		private ISavable obj;
		private string fileName;
		private bool deleteFileOnClose;
		private bool hideActions;
		private string tempFileName;
		private string tempFileNameInOriginalFormat;
		private string originalFileType;
		private string actualFileType;

		/// <summary>
		/// Live containers reached by the static refresh handlers. All access is under
		/// containersSyncRoot; instances join on construction and leave in Closed.
		/// </summary>
		private static List<FileContainer> containers = new List<FileContainer>();
		private static object containersSyncRoot = new object();

		/// <summary>
		/// Runs once per process, so one handler pair serves every open container through the
		/// static list.
		/// </summary>
		static FileContainer()
		{
			Refreshs.RemoveDocument += RemoveDocument;
			Refreshs.RemoveDocumentFromCategory += RemoveDocumentFromCategory;
		}

		/// <summary>
		/// Creates a new instance of FileContainer.
		/// </summary>
		/// <param name="obj">The ZENREREX object aissociated with this file container.</param>
		public FileContainer(ISavable obj)
			: this(obj, false)
		{
		}

		private Guid originalCategoryGuid = Guid.Empty;

		/// <summary>
		/// Creates a new instance of FileContainer.
		/// </summary>
		/// <param name="obj">The ZENREREX object aissociated with this file container.</param>
		/// <param name="forceOpenInOriginalFormat">Forces opening the original file instead of the possibly converted version.</param>
		public FileContainer(ISavable obj, bool forceOpenInOriginalFormat)
		{
			Microsoft.AppCenter.Analytics.Analytics.TrackEvent("FileContainer");
			AddContainer(this);

			this.obj = obj;
			// Stored on the shared object itself; the one-argument constructor always resets it to
			// false.
			this.obj.OpenInOriginalFormat = forceOpenInOriginalFormat;
			if (obj is DocumentBase)
			{
				originalCategoryGuid = ((DocumentBase)obj).CategoryGuid ?? Guid.Empty;
			}
			else
			{
				originalCategoryGuid = Guid.Empty;
			}

			ignoreTitleFromWebPage = true;
			Title = obj.FileName;
		}

		/// <summary>
		/// Creates a new instance of FileContainer.
		/// </summary>
		/// <param name="fileName">The file name for this file container.</param>
		public FileContainer(string fileName)
		{
			Microsoft.AppCenter.Analytics.Analytics.TrackEvent("FileContainer");
			AddContainer(this);
			this.fileName = fileName;
			ignoreTitleFromWebPage = true;
			Title = Path.GetFileName(fileName);
		}

		//===========================================================================

		/// <summary>
		/// Gets the ZENREREX object aissociated with this file container.
		/// </summary>
		public ISavable Object
		{
			get
			{
				return obj;
			}
		}

		/// <summary>
		/// Gets the file name for this file container.
		/// </summary>
		public string FileName
		{
			get
			{
				return fileName;
			}
		}

		/// <summary>
		/// Gets or sets if the file name for this file container should be deleted if it is closed.
		/// </summary>
		public bool DeleteFileOnClose
		{
			get
			{
				return deleteFileOnClose;
			}
			set
			{
				deleteFileOnClose = value;
			}
		}

		/// <summary>
		/// Gets or sets if the file container should hide actions.
		/// </summary>
		public bool HideActions
		{
			get
			{
				return hideActions;
			}
			set
			{
				hideActions = value;
			}
		}

		//===========================================================================

		/// <summary>
		/// This method is called when the file container is about to be opened.
		/// </summary>
		public override void WillBeOpened()
		{
			base.WillBeOpened();
			// The download or copy blocks, so it runs off the UI thread; the browser update is
			// posted back in LoadData.
			ThreadPool.QueueUserWorkItem(delegate(object a)
			{
				LoadData();
			});
		}

		/// <summary>
		/// This method is called when the file container has been closed.
		/// </summary>
		public override void Closed()
		{
			base.Closed();
			RemoveContainer(this);

			// Deletes the caller's source file only when asked. The temp copies are removed in
			// Dispose instead.
			if (deleteFileOnClose)
			{
				try
				{
					File.Delete(fileName);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Returns a new unique path in the temp directory on every call, e.g. type "pdf" gives
		/// tempDir + guid + ".pdf". originalFormat only selects the download URL; it does not
		/// affect attachment copies or the fileName path.
		/// </summary>
		private string SaveObjectToTempFile(bool originalFormat)
		{
			string result;

			// Do we have a savable object?
			if (obj != null)
			{
				string tempDir = ZENREREX.Core.IO.TempDirectory;
				string fileType = Text.Trim(obj.FileType).ToLower();
				if (fileType.Length > 0)
				{
					result = tempDir + Guid.NewGuid().ToString() + "." + fileType;
				}
				else
				{
					result = tempDir + Guid.NewGuid().ToString();
				}

				// Is it an attachment?
				if ((obj is MessageAttachment) && (((MessageAttachment)obj).TempFileName != null))
				{
					File.Copy(((MessageAttachment)obj).TempFileName, result);
				}
				else
				{
					string serverMimeType;
					if (Network.DownloadFile(originalFormat ? obj.UrlInOriginalFormat : obj.Url, result, out serverMimeType))
					{
						if ((!originalFormat) && (serverMimeType != null))
						{
							// Get the file type from the mime type returned by the server.
							string serverFileType = Network.GetFileTypeFromMimeType(serverMimeType);
							if (serverFileType != null)
							{
								// Is the file from the server the document as we expected?
								if ((serverFileType != fileType))
								{
									// No -> get the file type from the mime type and rename the temporary file.
									string newResult = tempDir + Guid.NewGuid().ToString() + "." + serverFileType;
									File.Move(result, newResult);
									result = newResult;
									fileType = serverFileType;
								}
							}
						}
					}
				}
			}
			else
			{
				string tempDir = ZENREREX.Core.IO.TempDirectory;
				string fileType = Text.Trim(Path.GetExtension(fileName)).ToLower();
				// Path.GetExtension includes the leading dot, so "x.PDF" yields "pdf" after
				// lowering and stripping; a lone dot yields no type.
				if (fileType.StartsWith("."))
				{
					if (fileType.Length > 1)
					{
						fileType = fileType.Substring(1);
					}
					else
					{
						fileType = "";
					}
				}
				if (fileType.Length > 0)
				{
					result = tempDir + Guid.NewGuid().ToString() + "." + fileType;
				}
				else
				{
					result = tempDir + Guid.NewGuid().ToString();
				}
				File.Copy(fileName, result);
			}

			return result;
		}

		/// <summary>
		/// originalFileType comes from the object's metadata or the file name, and actualFileType
		/// from the temp file's extension. When they differ, the extra e-mail option is offered and
		/// the attachment is renamed.
		/// </summary>
		private void LoadData()
		{
			// Get the file type of the object.
			string objFileType;
			if (obj != null)
			{
				objFileType = Text.Trim(obj.FileType).ToLower();
			}
			else
			{
				objFileType = Text.Trim(Path.GetExtension(fileName)).ToLower();
				if (objFileType.StartsWith("."))
				{
					if (objFileType.Length > 1)
					{
						objFileType = objFileType.Substring(1);
					}
					else
					{
						objFileType = "";
					}
				}
			}
			originalFileType = objFileType;

			// Get a temporary file name.
			tempFileName = SaveObjectToTempFile((obj != null) && obj.OpenInOriginalFormat);

			// Get the actual file type.
			string actualFileType = Text.Trim(Path.GetExtension(tempFileName)).ToLower();
			if (actualFileType.StartsWith("."))
			{
				if (actualFileType.Length > 1)
				{
					actualFileType = actualFileType.Substring(1);
				}
				else
				{
					actualFileType = "";
				}
			}
			this.actualFileType = actualFileType;

			// Runs on a pool thread, so it polls until the base class sets opened before touching
			// webView. If the container was disposed meanwhile, nothing is loaded.
			while (!opened)
			{
				Thread.Sleep(100);
			}
			if ((!disposed) && File.Exists(tempFileName))
			{
				// Give the browser the new document. Do it on the GUI thread.
				App.RunOnUIThread(delegate()
				{
					// Get the mime type of the object.
					string mimeType = Network.GetMimeTypeFromFileName(tempFileName);
					// Plain text has no layout of its own, so overview mode is turned off and the
					// view zooms in to keep it readable.
					if (mimeType == "text/plain")
					{
						// Disable the overview mode and zoom in.
						webView.Settings.LoadWithOverviewMode = false;
						webView.Settings.DefaultZoom = WebSettings.ZoomDensity.Close;
					}

					if ((mimeType == null) || mimeType.StartsWith("text/"))
					{
						// Read the text from the file.
						string data = File.ReadAllText(tempFileName);

						// Give the data to the browser.
						webView.LoadDataWithBaseURL(new Uri(tempFileName).AbsoluteUri, data, mimeType, null, null);
					}
					else
					{
						// Give the raw bytes to the browser.
						webView.LoadData(Convert.ToBase64String(File.ReadAllBytes(tempFileName)), mimeType, "base64");
					}
				});
			}
		}

		//===========================================================================

		/// <summary>
		/// This method is called when the actions should be set.
		/// </summary>
		protected override void SetActions()
		{
			base.SetActions();

			if (isModal)
			{
				// This container has been opened modally.
				// Set the cancel action to close this container.
				SetCancelAction(HandleCancelAction);
			}
		}

		private async Task HandleCancelAction()
		{
			// Close this file container.
			await Close();
		}

		/// <summary>
		/// Releases all resources used by this object.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// Deletion failures are ignored so a missing or locked temp file does not stop base
			// disposal.
			if (tempFileName != null)
			{
				try
				{
					File.Delete(tempFileName);
				}
				catch
				{
				}
			}

			if (tempFileNameInOriginalFormat != null)
			{
				try
				{
					File.Delete(tempFileNameInOriginalFormat);
				}
				catch
				{
				}
			}

			base.Dispose(disposing);
		}

		protected override Options GetOptions()
		{
			Options result = new Options();

			if (!hideActions)
			{
				Options objectOptions = null;
				bool otherActionsAdded = false;
				if (obj is DocumentBase)
				{
					objectOptions = ((DocumentBase)obj).GetOptions(this, null, null, true, true, true, true);
					otherActionsAdded = true;
				}
				else if (obj is MessageAttachment)
				{
					objectOptions = ((MessageAttachment)obj).GetOptions(null);
					otherActionsAdded = true;
				}
				if (objectOptions != null)
				{
					foreach (Option option in objectOptions)
					{
						result.Add(option);
					}
				}

				if (Features.NewEmails)
				{
					// Offered only for objects that brought no actions of their own, and only when
					// Client.ServerBuild is at least 131.
					if ((!otherActionsAdded) && (Client.ServerBuild >= 131))
					{
						result.Add(Localization.GetString("SendByEmail") + "...", HandleSendByEmailAction);
						// The second option appears only when the displayed file's type differs
						// from the original.
						if (actualFileType != originalFileType)
						{
							result.Add(Localization.GetString("SendByEmailInOriginalFormat") + "...", HandleSendByEmailInOriginalFormatAction);
						}
					}
				}
			}

			return result;
		}

		private async Task HandleSendByEmailAction()
		{
			await SendByEmail(false);
		}

		private async Task HandleSendByEmailInOriginalFormatAction()
		{
			await SendByEmail(true);
		}

		private async Task SendByEmail(bool originalFormat)
		{
			string fileToAttachIconHash;
			string fileToAttachTempFileName;

			// Get the file name of the file to attach.
			string fileToAttachName;
			if (obj != null)
			{
				fileToAttachName = obj.FileName;
				if ((!originalFormat) && (actualFileType != originalFileType))
				{
					// Rename the document to the actual format of the file to attach.
					if ((originalFileType != null) && (originalFileType.Length > 0))
					{
						// Original file type is known.
						int i = fileToAttachName.IndexOf("." + originalFileType, StringComparison.InvariantCultureIgnoreCase);
						if (i != -1)
						{
							fileToAttachName = fileToAttachName.Substring(0, i) + "." + actualFileType.ToUpper();
						}
					}
					else if ((actualFileType != null) && (actualFileType.Length > 0))
					{
						// Original file type is unknown.
						fileToAttachName = fileToAttachName + "." + actualFileType;
					}
				}

				if (obj is ObjectWithImageBase)
				{
					fileToAttachIconHash = ((ObjectWithImageBase)obj).IconHash;
				}
				else
				{
					fileToAttachIconHash = Client.IconHashFromName("Document");
				}
			}
			else
			{
				fileToAttachName = fileName;
				fileToAttachIconHash = Client.IconHashFromName("Document");
			}

			fileToAttachName = Path.GetFileName(fileToAttachName);

			if (originalFormat)
			{
				// The original-format file is fetched lazily on first request and reused
				// afterwards; Dispose deletes it.
				if (tempFileNameInOriginalFormat == null)
				{
					tempFileNameInOriginalFormat = SaveObjectToTempFile(true);
				}
				fileToAttachTempFileName = tempFileNameInOriginalFormat;
			}
			else
			{
				fileToAttachTempFileName = tempFileName;
			}

			// Copy the file to attach to the temp folder (because it will be deleted when the document is closed).
			string tempFile = ZENREREX.Core.IO.TempDirectory + Guid.NewGuid().ToString();
			File.Copy(fileToAttachTempFileName, tempFile);

			// Create an email
			MessageAttachment attachment = new MessageAttachment();
			attachment.IconHash = fileToAttachIconHash;
			attachment.FileName = fileToAttachName;
			attachment.TempFileName = tempFile;
			await Message.New(attachment);
		}

		private static void AddContainer(FileContainer container)
		{
			if (container == null)
			{
				return;
			}
			lock (containersSyncRoot)
			{
				if (!containers.Contains(container))
				{
					containers.Add(container);
				}
			}
		}

		private static void RemoveContainer(FileContainer container)
		{
			if (container == null)
			{
				return;
			}
			lock (containersSyncRoot)
			{
				if (containers.Contains(container))
				{
					containers.Remove(container);
				}
			}
		}

		/// <summary>
		/// Returns a list of all open file containers. This method is thread-safe.
		/// </summary>
		/// <returns>A list of all open file containers.</returns>
		protected static List<FileContainer> GetContainers()
		{
			List<FileContainer> result = new List<FileContainer>();
			lock (containersSyncRoot)
			{
				foreach (FileContainer container in containers)
				{
					result.Add(container);
				}
			}
			return result;
		}

		// Refreshing the client.

		private static async Task RemoveDocument(Guid document)
		{
			if (document == Guid.Empty)
			{
				return;
			}
			// Iterates a snapshot from GetContainers because Close leads to Closed, which calls
			// RemoveContainer and would otherwise change the list while it is being enumerated.
			foreach (FileContainer container in GetContainers())
			{
				await container.DoRemoveDocument(document);
			}
		}

		private async Task DoRemoveDocument(Guid document)
		{
			if (document == Guid.Empty)
			{
				return;
			}

			if (!(obj is DocumentBase))
			{
				return;
			}
			DocumentBase documentObj = (DocumentBase)obj;
			if (documentObj.Guid == document)
			{
				await Close();
			}
		}

		private static async Task RemoveDocumentFromCategory(Guid document, Guid category)
		{
			if ((document == Guid.Empty) || (category == Guid.Empty))
			{
				return;
			}
			foreach (FileContainer container in GetContainers())
			{
				await container.DoRemoveDocumentFromCategory(document, category);
			}
		}

		private async Task DoRemoveDocumentFromCategory(Guid document, Guid category)
		{
			if ((document == Guid.Empty) || (category == Guid.Empty))
			{
				return;
			}

			if (!(obj is DocumentBase))
			{
				return;
			}
			DocumentBase documentObj = (DocumentBase)obj;
			// Compares against the category captured at construction, not the current one. A
			// document that had no category stored Guid.Empty, and an empty category returns early
			// above, so such a container never closes here.
			if ((documentObj.Guid == document) && (originalCategoryGuid == category))
			{
				await Close();
			}
		}
	}
}
