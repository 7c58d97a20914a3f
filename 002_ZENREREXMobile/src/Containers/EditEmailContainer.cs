/*
 * Drives a mobile email editor screen for new, draft, reply, forward and resend messages. The
 * constructor logs an analytics event, keeps the source message for every kind except New, and
 * picks the title from the kind. CreateElementList later passes the kind, the message and
 * useTextForNewMessage to the grouped list. The add action opens an options menu whose handlers
 * show selection screens or camera and library pickers, then add recipients or attachments to that
 * list. lastFocusedElement, captured when the menu opens, decides whether a recipient goes to To,
 * Cc or Bcc and which element is refocused. Cancelling and closing each post a request to the
 * server using the message's Guid.
 */
using System;
using ZENREREX.Core;
using System.Threading.Tasks;
using System.Text;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using static ZENREREX.Core.IO;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;

namespace ZENREREX.Mobile.Containers
{
	public class EditEmailContainer : EditElementListContainer<EditEmailGroupedList>
	{
		/// <summary>
		/// Set once in the constructor; it decides the title and is handed to the list when
		/// CreateElementList runs.
		/// </summary>
		private Kinds kind;
		/// <summary>
		/// Null for Kinds.New even when a message was passed in, so a new mail never starts from an
		/// existing message.
		/// </summary>
		private MessageBase originalMessage;
		/// <summary>
		/// Not assigned in this class; whatever value it holds when CreateElementList runs is what
		/// the list receives.
		/// </summary>
		protected bool useTextForNewMessage;
		/// <summary>
		/// Captured before a modal selection screen takes focus; the selection handlers compare it
		/// with the Cc and Bcc elements to choose the recipient field and to refocus it afterwards.
		/// </summary>
		IFocusableElement lastFocusedElement;

		public EditEmailContainer(MessageBase message) : this(message, Kinds.Edit)
		{
		}

		public EditEmailContainer(MessageBase message, Kinds kind) : base()
		{
			{
				var analyticsProperties = new Dictionary<string, string>();
				// A null message is logged as the text null, and a message whose Guid is null is
				// logged as Guid.Empty.
				analyticsProperties.Add("message", message != null ? (message.Guid ?? Guid.Empty).ToString() : "null");
				analyticsProperties.Add("kind", kind.ToString());
				Analytics.TrackEvent("EditEmailContainer", analyticsProperties);
			}

			this.kind = kind;
			if (this.kind == Kinds.New)
			{
				originalMessage = null;
			}
			else
			{
				originalMessage = message;
			}

			switch (this.kind)
			{
			case Kinds.New:
				Title = Localization.GetString("NewEmail");
				break;

			case Kinds.Edit:
				Title = Localization.GetString("EditDraft");
				break;

			case Kinds.Reply:
				Title = Localization.GetString("Reply");
				break;

			case Kinds.ReplyToAll:
				Title = Localization.GetString("ReplyToAll2");
				break;

			// Shares the plain Reply title; the difference reaches the list only through kind.
			case Kinds.ReplyWithAttachments:
				Title = Localization.GetString("Reply");
				break;

			case Kinds.Forward:
				Title = Localization.GetString("Forward");
				break;

			case Kinds.ReSend:
				Title = Localization.GetString("ReSend");
				break;

			// Reached by a Kinds value outside the declared members, for example an integer cast
			// to Kinds.
			default:
				throw new Exception("Unknown kind.");
			}
		}

		protected override EditEmailGroupedList CreateElementList()
		{
			return new EditEmailGroupedList(kind, originalMessage, useTextForNewMessage);
		}

		/// <summary>
		/// The add action is registered only when the server build is 131 or higher, and Done is
		/// set to null after the base actions have been set.
		/// </summary>
		protected override void SetActions()
		{
			base.SetActions();

			//Add action
			if (Client.ServerBuild >= 131)
			{
				SetAddAction(HandleAddAction);
			}

			SetCancelAction(HandleCancelAction);
			SetDoneAction(null);
		}

		async Task HandleAddAction()
		{
			// Read first, before the menu or any selection screen can move focus.
			lastFocusedElement = List.FocusedElement;

			var options = new OptionsMenu.Options();

			options.Add(Localization.GetString("ContactOrContactPerson") + "...", HandleAddContactOrContactPersonAction);
			options.Add(Localization.GetString("UserOrGroup") + "...", HandleAddUserOrGroupAction);
			options.Add(Localization.GetString("PublicCategory") + "...", HandleAddPublicCategoryAction);

			// Picture entries need the same server build as the add action plus media support; the
			// plugin is initialised before its capability flags are read.
			if (Client.ServerBuild >= 131 && CrossMedia.IsSupported)
			{
				await CrossMedia.Current.Initialize();

				if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
				{
					var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
					var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

					// The third argument is false only when either permission is Denied, so a
					// permission that has not been asked yet still counts as usable here.
					options.Add(Localization.GetString("EditEmail.PictureFromCamera") + "...", HandleAddPictureFromCamera, cameraStatus != PermissionStatus.Denied && storageStatus != PermissionStatus.Denied);
				}

				if (CrossMedia.Current.IsPickPhotoSupported)
				{
					// This variable holds the Photos permission status despite its name.
					var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
					var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

					options.Add(Localization.GetString("EditEmail.PictureFromPhotos") + "...", HandleAddPictureFromLibrary, cameraStatus != PermissionStatus.Denied && storageStatus != PermissionStatus.Denied);
				}
			}

			await Task.Run(() =>
			{
				ShowOptionsMenuForAction(options);
			});
		}

		/// <summary>
		/// The handler is attached before ShowModal so that a selection made in the modal screen
		/// reaches it.
		/// </summary>
		async Task HandleAddContactOrContactPersonAction()
		{
			var container = new SelectContactOrContactPersonContainer();

			container.ContactOrContactPersonSelected += async (ContactBase contactOrContactPerson) =>
			{
				// Defaults to To; if focus was on neither Cc nor Bcc, or nothing was focused, the
				// recipient goes to To.
				var kind = RecipientsElement.Kinds.To;
				if (lastFocusedElement == List.ccRecipientsElement)
				{
					kind = RecipientsElement.Kinds.Cc;
				}
				if (lastFocusedElement == List.bccRecipientsElement)
				{
					kind = RecipientsElement.Kinds.Bcc;
				}

				await Task.Run(() =>
				{
					// The recipient is added on the UI thread, and the refocus is queued 100 ms
					// later so that it follows the add.
					App.RunOnUIThread(delegate
					{
						var recipient = new Recipient(contactOrContactPerson);
						List.AddRecipient(recipient, kind);
					});

					if (lastFocusedElement != null)
					{
						App.RunOnUIThreadDelayed(delegate
						{
							List.FocusElement(lastFocusedElement);
						}, 100);
					}
				});
			};

			await container.ShowModal();
		}

		async Task HandleAddUserOrGroupAction()
		{
			var container = new SelectUserOrGroupContainer(SelectUserOrGroupContainer.Kinds.UsersAndGroups);

			container.IncludeUserOrGroup += delegate (UserBase userOrGroup)
			{
				//User is already added as recipient?				
				bool found = false;

				// Returns true only for a user or group that is not already a UserOrGroup
				// recipient with the same Guid in To, Cc or Bcc; each later list is scanned only
				// while nothing has been found.
				if (List.toRecipientsElement != null && List.toRecipientsElement.Recipients != null && List.toRecipientsElement.Recipients.Count > 0)
				{
					foreach (var recipient in List.toRecipientsElement.Recipients)
					{
						var x = recipient.Kind;
						var y = RecipientKinds.UserOrGroup;

						if (x.HasValue && x.HasValue == true && x.Value == y)
						{
							var xx = recipient.Guid;
							var yy = userOrGroup.Guid;

							if (xx == yy)
							{
								found = true;
								break;
							}
						}
					}
				}

				if (found == false && List.ccRecipientsElement != null && List.ccRecipientsElement.Recipients != null && List.ccRecipientsElement.Recipients.Count > 0)
				{
					foreach (var recipient in List.ccRecipientsElement.Recipients)
					{
						var x = recipient.Kind;
						var y = RecipientKinds.UserOrGroup;

						if (x.HasValue && x.HasValue == true && x.Value == y)
						{
							var xx = recipient.Guid;
							var yy = userOrGroup.Guid;

							if (xx == yy)
							{
								found = true;
								break;
							}
						}
					}
				}

				if (found == false && List.bccRecipientsElement != null && List.bccRecipientsElement.Recipients != null && List.bccRecipientsElement.Recipients.Count > 0)
				{
					foreach (var recipient in List.bccRecipientsElement.Recipients)
					{
						var x = recipient.Kind;
						var y = RecipientKinds.UserOrGroup;

						if (x.HasValue && x.HasValue == true && x.Value == y)
						{
							var xx = recipient.Guid;
							var yy = userOrGroup.Guid;

							if (xx == yy)
							{
								found = true;
								break;
							}
						}
					}
				}

				// Also rejects Client.User, so the current user cannot be offered even when absent
				// from all three lists; for example, a group already present in Cc returns false.
				return !found && userOrGroup != Client.User;
			};
			container.UserOrGroupSelected += async (UserBase userOrGroup) =>
			{
				var kind = RecipientsElement.Kinds.To;
				if (lastFocusedElement == List.ccRecipientsElement)
				{
					kind = RecipientsElement.Kinds.Cc;
				}
				if (lastFocusedElement == List.bccRecipientsElement)
				{
					kind = RecipientsElement.Kinds.Bcc;
				}

				await Task.Run(() =>
				{
					App.RunOnUIThread(delegate
					{
						var recipient = new Recipient(userOrGroup);
						List.AddRecipient(recipient, kind);
					});

					if (lastFocusedElement != null)
					{
						App.RunOnUIThreadDelayed(delegate
						{
							List.FocusElement(lastFocusedElement);
						}, 100);
					}
				});
			};

			await container.ShowModal();
		}

		async Task HandleAddPublicCategoryAction()
		{
			var container = new SelectCategoryContainer(SelectCategoryContainer.Kinds.Messages, true, SelectCategoryContainer.Types.Add);

			container.IncludeCategory += delegate (ICategory category)
			{
				//Category is already added as recipient?				
				bool found = false;

				// Same scan as for users, but it matches Category recipients and has no check
				// against the current user.
				if (List.toRecipientsElement != null && List.toRecipientsElement.Recipients != null && List.toRecipientsElement.Recipients.Count > 0)
				{
					foreach (var recipient in List.toRecipientsElement.Recipients)
					{
						var x = recipient.Kind;
						var y = RecipientKinds.Category;

						if (x.HasValue && x.HasValue == true && x.Value == y)
						{
							var xx = recipient.Guid;
							var yy = category.Guid;

							if (xx == yy)
							{
								found = true;
								break;
							}
						}
					}
				}

				if (found == false && List.ccRecipientsElement != null && List.ccRecipientsElement.Recipients != null && List.ccRecipientsElement.Recipients.Count > 0)
				{
					foreach (var recipient in List.ccRecipientsElement.Recipients)
					{
						var x = recipient.Kind;
						var y = RecipientKinds.Category;

						if (x.HasValue && x.HasValue == true && x.Value == y)
						{
							var xx = recipient.Guid;
							var yy = category.Guid;

							if (xx == yy)
							{
								found = true;
								break;
							}
						}
					}
				}

				if (found == false && List.bccRecipientsElement != null && List.bccRecipientsElement.Recipients != null && List.bccRecipientsElement.Recipients.Count > 0)
				{
					foreach (var recipient in List.bccRecipientsElement.Recipients)
					{
						var x = recipient.Kind;
						var y = RecipientKinds.Category;

						if (x.HasValue && x.HasValue == true && x.Value == y)
						{
							var xx = recipient.Guid;
							var yy = category.Guid;

							if (xx == yy)
							{
								found = true;
								break;
							}
						}
					}
				}

				return !found;
			};
			container.CategorySelected += async (ICategory category) =>
			{
				// Only MessagesCategory selections are added; a category of any other type is
				// silently ignored.
				if (category is MessagesCategory)
				{
					var kind = RecipientsElement.Kinds.To;
					if (lastFocusedElement == List.ccRecipientsElement)
					{
						kind = RecipientsElement.Kinds.Cc;
					}
					if (lastFocusedElement == List.bccRecipientsElement)
					{
						kind = RecipientsElement.Kinds.Bcc;
					}

					await Task.Run(() =>
					{
						App.RunOnUIThread(delegate
						{
							var recipient = new Recipient((MessagesCategory)category);
							List.AddRecipient(recipient, kind);
						});

						if (lastFocusedElement != null)
						{
							App.RunOnUIThreadDelayed(delegate
							{
								List.FocusElement(lastFocusedElement);
							}, 100);
						}
					});
				}
			};

			await container.ShowModal();
		}

		async Task HandleAddPictureFromCamera()
		{
			// A fresh Guid name gives each capture its own file name.
			string name = Guid.NewGuid().ToString() + ".jpg";

			await CrossMedia.Current.Initialize();

			if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
				return;

			// Set before any permission prompt or camera screen and reset in finally, so the flag
			// is cleared even when a request or the capture throws.
			Application.DoNotRequireLoginOnReactivation = true; //Do not require login now

			try
			{
				var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
				var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

				// Permissions are requested only if either one is not yet granted; the results
				// replace both statuses, and nothing is captured unless both end up Granted.
				if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
				{
					var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });

					cameraStatus = results[Permission.Camera];
					storageStatus = results[Permission.Storage];
				}

				if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
				{
					var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
					{
						Name = name
					});

					// A null result adds nothing.
					if (file != null)
					{
						await AddMediaFileAttachment(file);
					}
				}
			}
			finally
			{
				Application.DoNotRequireLoginOnReactivation = false; //Reset
			}
		}

		async Task HandleAddPictureFromLibrary()
		{
			await CrossMedia.Current.Initialize();

			if (!CrossMedia.Current.IsPickPhotoSupported)
				return;

			Application.DoNotRequireLoginOnReactivation = true; //Do not require login now

			try
			{
				var photosStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
				var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

				// Same request pattern as the camera path, using Photos instead of Camera.
				if (photosStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
				{
					var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Photos, Permission.Storage });

					photosStatus = results[Permission.Photos];
					storageStatus = results[Permission.Storage];
				}

				if (photosStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
				{
					var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions());

					if (file != null)
					{
						await AddMediaFileAttachment(file);
					}
				}
			}
			finally
			{
				Application.DoNotRequireLoginOnReactivation = false; //Reset
			}
		}

		async Task AddMediaFileAttachment(MediaFile file)
		{
			// Passes false so the picked or captured file is copied first, and only the copy is
			// deleted afterwards.
			await AddFileAttachment(file.Path, false);
		}

		/// <summary>
		/// Turns a local path or URL into a MessageAttachment. A URL is downloaded into
		/// TempDirectory and the method calls itself with that file and true. A local file is
		/// copied so that the finally block removes only a copy. Then the user confirms a name, and
		/// a second Guid-named temp copy is attached.
		/// </summary>
		async Task AddFileAttachment(string fileName, bool deleteFileAfterwards)
		{
			try
			{
				if (fileName.StartsWith(@"file://") || fileName.StartsWith(@"http://") || fileName.StartsWith(@"https://"))
				{
					// Decodes escapes for file and http(s) paths, for example %20 becomes a space,
					// before the download check and the download name below.
					fileName = System.Web.HttpUtility.UrlDecode(fileName);
				}

				if (fileName.Contains("dropbox.com/") && fileName.Contains("?dl=0"))
				{
					// Switches the dl query value from 0 to 1 on dropbox.com links before the
					// download branch.
					fileName = fileName.Replace("?dl=0", "?dl=1");
				}

				//Download file?
				if (fileName.StartsWith(@"http://") || fileName.StartsWith(@"https://"))
				{
					using (var progress = new ProgressDialog (MainActivity.Instance))
					{
						progress.Title = Localization.GetString("EditEmail.Downloading") + "...";
						progress.Message = Localization.GetString("EditEmail.DownloadingFile") + "...";
						progress.Indeterminate = true;
						progress.Show();

						// The download name is the last path segment inside TempDirectory with any
						// query removed, for example a URL ending in report.pdf?dl=1 gives
						// TempDirectory plus report.pdf.
						var downloadFileName = TempDirectory + System.IO.Path.GetFileName(fileName);
						if (downloadFileName.Contains("?"))
						{
							downloadFileName = downloadFileName.Substring(0, downloadFileName.IndexOf("?"));
						}

						var result = await ZENREREX.Core.Network.DownloadFileAsync(fileName, downloadFileName, progress);
						// Only a true result recurses, with deleteFileAfterwards set so that the
						// downloaded file is removed afterwards. Either way the method returns
						// here, and with a false flag the finally block deletes nothing for the
						// URL.
						if (result == true)
						{
							await AddFileAttachment(downloadFileName, true);
						}
						return;
					}
				}

				//Get name
				bool isPicture = false;
				string name;
				if (fileName.Contains("com.zenrerex.android/files/Pictures"))
				{
					name = Localization.GetString("EditEmail.Picture");
					isPicture = true;
				}
				else
				{
					name = System.IO.Path.GetFileNameWithoutExtension(fileName);
				}

				//Check if file exists
				if (System.IO.File.Exists(fileName))
				{
					//Copy file
					if (deleteFileAfterwards == false)
					{
						// When the file already sits at its temp path, no copy is made, and that
						// file itself is deleted in finally.
						string tempFileName = TempDirectory + System.IO.Path.GetFileName(fileName);
						if (fileName != tempFileName)
						{
							System.IO.File.Copy(fileName, tempFileName);
							fileName = tempFileName;
						}
						deleteFileAfterwards = true;
					}

					//Get extension
					string extension = System.IO.Path.GetExtension(fileName).ToUpper();
					if (extension.Length > 0 && extension[0] == '.')
					{
						extension = extension.Substring(1);
					}

					//Modify name?
					if (isPicture == false)
					{
						try
						{
							// Any file name that parses as a Guid, such as the camera captures
							// named above, is replaced by the lower-case Unknown text; a parse
							// failure is swallowed and the name is kept.
							var id = new Guid(System.IO.Path.GetFileNameWithoutExtension(fileName));
							if (id == Guid.Empty || id != Guid.Empty)
							{
								name = Localization.GetStringLower("Unknown");
							}
						}
						catch
						{
						}
					}

					// Cancelling the dialog attaches nothing, but the finally block still removes
					// the working copy.
					var result = await InputDialog.Show(Localization.GetString("EditEmail.ModifyFileName"), "", name, TextEdit.Kinds.Default, InputDialog.DialogButtons.OkCancel);
					if (result.DialogResult == InputDialog.DialogResult.Ok)
					{
						name = result.Text;

						// A second copy with a Guid name is attached because the working copy is
						// deleted in finally as soon as this method returns.
						string tempFileName = TempDirectory + Guid.NewGuid().ToString();
						System.IO.File.Copy(fileName, tempFileName);

						var attachment = new MessageAttachment();
						// Every attachment gets the Picture icon, whatever its extension.
						attachment.IconHash = Client.IconHashFromName("Picture");
						attachment.FileName = name + "." + extension;
						attachment.TempFileName = tempFileName;

						List.AddAttachment(attachment);
					}
				}
			}
			finally
			{
				// Runs even when an earlier step throws or the file did not exist; any delete
				// error is swallowed.
				if (deleteFileAfterwards == true)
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

		protected override async Task HandleCancelAction()
		{
			// Only a Yes answer posts the cancel request, and the screen closes only if the server
			// answers Ok; a No or a failed response leaves the editor open.
			Device.HideKeyboard(List);

			//Discard changes?
			if (await MessageDialog.Show(Localization.GetString("Cancel"), Localization.GetString("DiscardChanges"), MessageDialog.DialogButtons.YesNo) == MessageDialog.DialogResult.Yes)
			{
				var request = new EditEmailActionRequest();
				request.Kind = EditEmailActions.Cancel;
				// A message without a Guid is sent as Guid.Empty.
				request.Guid = list.Message.Guid ?? Guid.Empty;
				var response = await Client.PostOrGetAsync(request);
				if (response.Ok == true)
				{
					await Close();
				}
			}
		}

		protected override OptionsMenu.Options GetOptions()
		{
			return List.GetOptions();
		}

		public override void Closed()
		{
			// A null Guid is not equal to Guid.Empty, so such a message still sends the request,
			// carrying Guid.Empty. The response is not inspected before base.Closed runs.
			if (list.Message != null)
			{
				Guid? guid = list.Message.Guid;
				if (guid != Guid.Empty)
				{
					//Mark as read
					var response = Client.PostOrGet(new MessagesActionsRequest()
					{
						Kind = MessagesActionsRequestKinds.UnmarkAsUnread,
						Guids = new List<Guid>() { list.Message.Guid ?? Guid.Empty }
					});
				}
			}

			base.Closed();
		}

		/// <summary>
		/// Each value selects a title in the constructor and is passed to the list, where the
		/// editor's behaviour for that kind is set up.
		/// </summary>
		public enum Kinds
		{
			New,
			Edit,
			Reply,
			ReplyToAll,
			ReplyWithAttachments,
			Forward,
			ReSend
		}
	}
}
