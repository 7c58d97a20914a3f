/*
 * Builds an email compose form as a list of elements from a draft that the server returns, then
 * lets the user change the sender account, recipients, attachments, subject, text, signature and
 * template, and save or send the result. GetElements must run first: it stores the fetched message
 * and creates the element fields that every other method reads. Signature, template and account
 * changes are each posted to the server as an action request, and any HTML the server returns is
 * reloaded into the preview element. Save and Send both upload newly added attachments through
 * PostAttachments before posting the form contents keyed by the draft's Guid. After a successful
 * post they refresh the affected message views and close the container.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace ZENREREX.Mobile.Lists
{
    /// <summary>
    /// Composition list whose content and later refresh behaviour depend on the kind, original
    /// message and text flag passed to the constructor.
    /// </summary>
    public class EditEmailGroupedList : EditGroupedList
    {
        /// <summary>
        /// Chooses the server request kind in GetElements, whether the plain text is prefilled, and
        /// which views are refreshed after Save or Send.
        /// </summary>
        private EditEmailContainer.Kinds kind;
        /// <summary>
        /// Read only when kind is not New: its Guid identifies the source message in the fetch
        /// request and in the refresh after Save or Send.
        /// </summary>
        private MessageBase originalMessage;
        /// <summary>
        /// Only has an effect when kind is New, where it makes the text box start with the fetched
        /// plain text instead of empty.
        /// </summary>
        protected bool useTextForNewMessage;

        /// <summary>
        /// Draft returned by the server in GetElements; it stays null until that call completes.
        /// </summary>
        protected Message message;
        /// <summary>
        /// May be null in the server response, in which case no account picker is built and
        /// emailAccountElement stays null.
        /// </summary>
        private List<EmailAccount> emailAccounts;
        private EmailAccountPickerElement emailAccountElement;
        internal RecipientsElement toRecipientsElement;
        internal RecipientsElement ccRecipientsElement;
        internal RecipientsElement bccRecipientsElement;
        private HeaderElement attachmentsHeaderElement;
        private TextEditElement subjectElement;
        private TextEditElement textElement;
        private MessageHtmlElement messageHtmlElement;
        /// <summary>
        /// Null until a signature is chosen; Save and Send pass whatever is stored here.
        /// </summary>
        private EmailSignature currentSignature;
        private EmailTemplate currentTemplate;

        public EditEmailGroupedList(EditEmailContainer.Kinds kind, MessageBase originalMessage, bool useTextForNewMessage)
        {
            this.kind = kind;
            this.originalMessage = originalMessage;
            this.useTextForNewMessage = useTextForNewMessage;
        }

        public Message Message
        {
            get
            {
                return this.message;
            }
        }

        /// <summary>
        /// The Cc element's presence stands for both Cc and Bcc, because the show and hide handlers
        /// always add or remove them together.
        /// </summary>
        private bool CcBccVisible
        {
            get
            {
                return this.ContainsElement(this.ccRecipientsElement);
            }
        }

        /// <summary>
        /// Fetches the draft and the account list, then returns elements in display order:
        /// sender/recipients header, optional account picker, To, optional Cc and Bcc, attachments
        /// header and attachments, message header, subject, text and HTML preview.
        /// </summary>
        protected override async Task<List<IElement>> GetElements()
        {
            var result = new List<IElement>();
            // Each editor kind maps to the request kind of the same name; any other value throws
            // before the server is contacted.
            MessagesRequestKinds requestKind;
            switch (this.kind)
            {
                case EditEmailContainer.Kinds.New:
                    requestKind = MessagesRequestKinds.Edit_New;
                    break;
				case EditEmailContainer.Kinds.Edit:
					requestKind = MessagesRequestKinds.Edit_Edit;
					break;
                case EditEmailContainer.Kinds.Reply:
                    requestKind = MessagesRequestKinds.Edit_Reply;
                    break;
                case EditEmailContainer.Kinds.ReplyToAll:
                    requestKind = MessagesRequestKinds.Edit_ReplyToAll;
                    break;
                case EditEmailContainer.Kinds.ReplyWithAttachments:
                    requestKind = MessagesRequestKinds.Edit_ReplyWithAttachments;
                    break;
                case EditEmailContainer.Kinds.Forward:
                    requestKind = MessagesRequestKinds.Edit_Forward;
                    break;
                case EditEmailContainer.Kinds.ReSend:
                    requestKind = MessagesRequestKinds.Edit_ReSend;
                    break;
                default:
                    throw new Exception("Unknown request kind.");
            }
            // New sends a null Guid, so the original message is never read for a new draft; all
            // other kinds pass the original's Guid. The settings flag asks the server whether to
            // apply the default template.
            var request = new MessagesRequest { Kind = requestKind, Guid = this.kind == EditEmailContainer.Kinds.New ? null : this.originalMessage.Guid, UseDefaultTemplate = Settings.Messages.UseDefaultTemplate };
            var response = await Client.GetAsync(request);
            this.message = response.Message;
            this.emailAccounts = response.EmailAccounts;
            // Runs after the message and accounts are stored but before any element reads them, so
            // an override can adjust the message first.
            this.OnMessageReceived();

            result.Add(new HeaderElement(Localization.GetString("Message.SenderRecipients")));

            if (this.emailAccounts != null)
            {
                EmailAccount emailAccount = null;
                if (this.message.EmailAccount != null)
                {
                    emailAccount = this.message.EmailAccount;
                }
                else
                {
                    foreach (var it in this.emailAccounts)
                    {
                        if (Text.Trim(it.EmailAddress).ToLower() == Text.Trim(this.message.From.EmailAddress).ToLower())
                        {
                            emailAccount = it;
                            break;
                        }
                    }
                }
                this.emailAccountElement = new EmailAccountPickerElement(this.emailAccounts, emailAccount);
                // Picking another account posts SetEmailAccount; a message without a Guid sends
                // Guid.Empty. The preview is reloaded only when the response is OK and carries
                // HTML, otherwise it is left as it was.
                this.emailAccountElement.ValueChanged += async (sender, e) =>
                {
                    var emailAccountActionRequest = new EditEmailActionRequest
                    {
                        Kind = EditEmailActions.SetEmailAccount,
                        Guid = this.message.Guid.HasValue ? this.message.Guid.GetValueOrDefault() : Guid.Empty,
                        EmailAccount = this.emailAccountElement.SelectedAccount
                    };
                    var emailAccountActionResponse = await Client.PostOrGetAsync(emailAccountActionRequest);
                    if (emailAccountActionResponse.Ok)
                    {
                        if (emailAccountActionResponse.HtmlText != null)
                        {
                            this.messageHtmlElement.LoadHtml(emailAccountActionResponse.HtmlText);
                        }
                    }
                };
                result.Add(this.emailAccountElement);
            }

            this.toRecipientsElement = new RecipientsElement(RecipientsElement.Kinds.To, this.message.To);
            result.Add(this.toRecipientsElement);

            // Both elements are created even when not shown, so the Show Cc/Bcc handler can insert
            // them later and ContainsElement has a real object to test.
            this.ccRecipientsElement = new RecipientsElement(RecipientsElement.Kinds.Cc, this.message.Cc);
            this.bccRecipientsElement = new RecipientsElement(RecipientsElement.Kinds.Bcc, this.message.Bcc);

            // Cc and Bcc are shown together as soon as either list has at least one entry.
            if (this.message.Cc != null && this.message.Cc.Count > 0 ||
                this.message.Bcc != null && this.message.Bcc.Count > 0)
            {
                result.Add(this.ccRecipientsElement);
                result.Add(this.bccRecipientsElement);
            }

            this.attachmentsHeaderElement = new HeaderElement(Localization.GetString("Attachments"));
            result.Add(this.attachmentsHeaderElement);
            if (this.message.HasAttachments)
            {
                // Each attachment element is tagged with its attachment so the remove handler can
                // take exactly that object out of the message's list.
                foreach (var attachment in this.message.Attachments)
                {
                    var attachmentElement = new MessageAttachmentElement(attachment);
                    attachmentElement.Tag = attachment;
                    attachmentElement.CanRemove = true;
                    attachmentElement.OnRemove += async (Element el) =>
                    {
                        this.message.Attachments.Remove((MessageAttachment)el.Tag);
                        return true;
                    };
                    result.Add(attachmentElement);
                }
            }

            result.Add(new HeaderElement(Localization.GetString("Message")));

            this.subjectElement = new TextEditElement(this.message.Subject, false, Localization.GetString("Subject"));
            result.Add(this.subjectElement);

            // Only Edit, and New with the text flag, start with the fetched plain text; every
            // other kind starts with an empty text box, while the fetched HTML still goes to the
            // preview below.
            if (this.kind == EditEmailContainer.Kinds.Edit || (this.kind == EditEmailContainer.Kinds.New && this.useTextForNewMessage))
            {
                this.textElement = new TextEditElement(this.message.PlainText, true, Localization.GetString("Text"));
            }
            else
            {
                this.textElement = new TextEditElement("", true, Localization.GetString("Text"));
            }
            result.Add(this.textElement);

            // Holds the server-rendered HTML; signature, template and account changes replace its
            // content with HTML returned by the server.
            this.messageHtmlElement = new MessageHtmlElement(this.message.HtmlText);
            result.Add(this.messageHtmlElement);

            return result;
        }

        /// <summary>
        /// Empty hook for subclasses, called once per GetElements right after the server response
        /// is stored.
        /// </summary>
        protected virtual void OnMessageReceived()
        {
        }

        /// <summary>
        /// Focuses the first field that still needs input: To when it has no recipients, else
        /// Subject when blank after trimming, else the body text. A reply with To filled and
        /// subject "Re: x" lands in the text box.
        /// </summary>
        protected override void ActivateFirstElement()
        {
            if (this.toRecipientsElement.Recipients == null || this.toRecipientsElement.Recipients.Count == 0)
            {
                this.FocusElement(this.toRecipientsElement);
            }
            else if (Text.Trim(this.subjectElement.Text).Length == 0)
            {
                this.FocusElement(this.subjectElement);
            }
            else
            {
                this.FocusElement(this.textElement);
            }
        }

		/// <summary>
		/// Menu shows Hide or Show Cc/Bcc depending on the current state, and offers Switch
		/// Template only when the server build is at least 156.
		/// </summary>
		internal OptionsMenu.Options GetOptions()
		{
			var result = new OptionsMenu.Options();
			result.Add(Localization.GetString("Send"), HandleSendAction);
			result.Add(Localization.GetString("Save"), HandleSaveAction);
			if (this.ContainsElement(this.ccRecipientsElement))
			{
				result.Add(Localization.GetString("Message.HideCcBcc"), HandleHideCcBccAction);
			}
			else
			{
				result.Add(Localization.GetString("Message.ShowCcBcc"), HandleShowCcBccAction);
			}
			result.Add(Localization.GetString("Message.SwitchSignature") + "...", HandleSwitchSignatureAction);
            if (Client.ServerBuild >= 156)
            {
                result.Add(Localization.GetString("Message.SwitchTemplate") + "...", HandleSwitchTemplateAction);
            }
			return result;
		}

		async Task HandleSendAction()
		{
			Device.HideKeyboard(this);
			await Send();
		}

		async Task HandleSaveAction()
		{
			Device.HideKeyboard(this);
			await Save();
		}

		/// <summary>
		/// Hidden Cc and Bcc elements keep their recipients, but Save and Send then post null for
		/// both because CcBccVisible is false.
		/// </summary>
		private async Task HandleHideCcBccAction()
		{
			if (this.ContainsElement(this.ccRecipientsElement))
			{
				this.RemoveElement(this.ccRecipientsElement);
			}
			if (this.ContainsElement(this.bccRecipientsElement))
			{
				this.RemoveElement(this.bccRecipientsElement);
			}
		}

		/// <summary>
		/// Inserts Cc after To and Bcc after Cc so the order stays To, Cc, Bcc; each check prevents
		/// inserting an element twice.
		/// </summary>
		private async Task HandleShowCcBccAction()
		{
			if (!this.ContainsElement(this.ccRecipientsElement))
			{
				this.AddElement(this.ccRecipientsElement, this.toRecipientsElement);
			}
			if (!this.ContainsElement(this.bccRecipientsElement))
			{
				this.AddElement(this.bccRecipientsElement, this.ccRecipientsElement);
			}
		}

		/// <summary>
		/// Requires an EmailAccount in the picker, because signatures are listed per account;
		/// without one the user only gets a dialog.
		/// </summary>
		private async Task HandleSwitchSignatureAction()
		{
			if (!(this.emailAccountElement.Value is EmailAccount))
			{
				await MessageDialog.Show(Localization.GetString("Message.NoEmailAccountSelected"));
				return;
			}

			var listSignaturesActionRequest = new EditEmailActionRequest
			{
				Kind = EditEmailActions.ListSignatures,
				Guid = this.message.Guid.HasValue ? this.message.Guid.GetValueOrDefault() : Guid.Empty,
				EmailAccount = (EmailAccount)this.emailAccountElement.Value
			};
			var listSignaturesActionResponse = await Client.PostOrGetAsync(listSignaturesActionRequest);

			var result = new OptionsMenu.Options();
			// The no-signature entry is always first and is sent as an EmailSignature with
			// Guid.Empty. The menu still opens with only this entry when listing fails.
			result.Add(Localization.GetString("Message.NoSignature"), async () =>
				{
					var signature = new EmailSignature();
					signature.Guid = Guid.Empty;
					await this.SetSignature(signature);
				});

			if (listSignaturesActionResponse.Ok)
			{
				if (listSignaturesActionResponse.Signatures != null)
				{	
					foreach (var signature in listSignaturesActionResponse.Signatures)
					{
						// Each menu entry's closure holds its own signature, so choosing an entry
						// sets exactly that one.
						var finalSignature = signature;
						result.Add(finalSignature.Name, async () =>
							{
								await this.SetSignature(finalSignature);
							});
					}
				}
			}

			OptionsMenu.Show(result);
		}

		/// <summary>
		/// Posts the chosen signature and reloads the preview when the server returns HTML. The
		/// signature is stored for Save and Send even when the response is not OK.
		/// </summary>
		private async Task SetSignature(EmailSignature signature)
		{
			var setSignatureActionRequest = new EditEmailActionRequest
			{
				Kind = EditEmailActions.SetSignature,
				Guid = this.message.Guid.HasValue ? this.message.Guid.GetValueOrDefault() : Guid.Empty,
				Signature = signature
			};
			var setSignatureActionResponse = await Client.PostOrGetAsync(setSignatureActionRequest);
			
			if (setSignatureActionResponse.Ok)
			{
				if (setSignatureActionResponse.HtmlText != null)
				{
					this.messageHtmlElement.LoadHtml(setSignatureActionResponse.HtmlText);
				}
			}
			this.currentSignature = signature;
		}

		private async Task HandleSwitchTemplateAction()
		{
			// Lists templates for the account currently in the picker, following the same pattern
			// as the signature menu, with an empty-Guid No Template entry first.
			var listSignaturesActionRequest = new EditEmailActionRequest
			{
				Kind = EditEmailActions.ListTemplates,
				Guid = this.message.Guid.HasValue ? this.message.Guid.GetValueOrDefault() : Guid.Empty,
				EmailAccount = (EmailAccount)this.emailAccountElement.Value
			};
			var listTemplatesActionResponse = await Client.PostOrGetAsync(listSignaturesActionRequest);

			var result = new OptionsMenu.Options();
			result.Add(Localization.GetString("Message.NoTemplate"), async () =>
				{
					var template = new EmailTemplate();
					template.Guid = Guid.Empty;
					await this.SetTemplate(template);
				});

			if (listTemplatesActionResponse.Ok)
			{
				if (listTemplatesActionResponse.Templates != null)
				{	
					foreach (var template in listTemplatesActionResponse.Templates)
					{
						var finalTemplate = template;
						result.Add(finalTemplate.Name, async () =>
							{
								await this.SetTemplate(finalTemplate);
							});
					}
				}
			}

			OptionsMenu.Show(result);
		}

		/// <summary>
		/// Posts the chosen template, reloads the preview from any returned HTML, and records the
		/// template whatever the response.
		/// </summary>
		private async Task SetTemplate(EmailTemplate template)
		{
			var setTemplateActionRequest = new EditEmailActionRequest
			{
				Kind = EditEmailActions.SetTemplate,
				Guid = this.message.Guid.HasValue ? this.message.Guid.GetValueOrDefault() : Guid.Empty,
				Template = template
			};
			var setTemplateActionResponse = await Client.PostOrGetAsync(setTemplateActionRequest);
			
			if (setTemplateActionResponse.Ok)
			{
				if (setTemplateActionResponse.HtmlText != null)
				{
					this.messageHtmlElement.LoadHtml(setTemplateActionResponse.HtmlText);
				}
			}
			this.currentTemplate = template;
		}

        /// <summary>
        /// Pending attachments are uploaded first; if an upload fails, PostAttachments has already
        /// shown a dialog and nothing is saved. Account is null when there is no picker, and Cc/Bcc
        /// are null when hidden.
        /// </summary>
        public async Task Save()
		{
			bool ok = await this.PostAttachments();
			if (!ok)
			{
				return;
			}

			var saveMessageActionRequest = new EditEmailActionRequest
			{
				Kind = EditEmailActions.Save,
				Guid = this.message.Guid.HasValue ? this.message.Guid.GetValueOrDefault() : Guid.Empty,
                EmailAccount = this.emailAccountElement != null ? this.emailAccountElement.SelectedAccount : null,
				Signature = this.currentSignature,
				To = this.toRecipientsElement.Recipients,
				Cc = this.CcBccVisible ? this.ccRecipientsElement.Recipients : null,
				Bcc = this.CcBccVisible ? this.bccRecipientsElement.Recipients : null,
				Subject = this.subjectElement.Text,
				Text = this.textElement.Text
            };
            var saveMessageActionResponse = await Client.PostOrGetAsync(saveMessageActionRequest);
            // On a failed response the editor stays open and no message is shown.
            if (saveMessageActionResponse.Ok)
            {
				// For edits, replies and forwards, the original message is refreshed if it has a
				// Guid; for New, the saved draft is added to the drafts category and that category
				// is recounted.
				if (this.kind != EditEmailContainer.Kinds.New)
				{
					if (this.originalMessage.Guid.HasValue)
					{
						await Refreshs.InvokeRefreshMessage((Guid)this.originalMessage.Guid);
					}
				}
				else
				{
					// The cast relies on the draft Guid assigned by the server when GetElements
					// fetched the new message.
					await Refreshs.InvokeAddMessageToCategory((Guid)this.message.Guid, Client.MessagesSpecialCategoryDrafts);
					await Refreshs.InvokeRecountMessagesCategory(Client.MessagesSpecialCategoryDrafts);
				}
				var container = this.GetContainer();
				if (container != null)
				{
					await container.Close();
				}
			}
		}

		/// <summary>
		/// Validates in order and stops at the first failure: at least one To address that is not
		/// blank after trimming, then every To address, then Cc and Bcc only while shown.
		/// Attachments upload only after validation passes.
		/// </summary>
		public async Task Send()
		{
			var to = this.toRecipientsElement.Recipients;
			bool foundRecipient = false;
			if (to != null)
			{
				foreach (var recipient in to)
				{
					if (Text.Trim(recipient.EmailAddress).Length > 0)
					{
						foundRecipient = true;
						break;
					}
				}
			}
			if (!foundRecipient)
			{
				await MessageDialog.Show(Localization.GetString("Message.SpecifyAtLeastOneRecipient"));
				return;
			}

			// The To list cannot be null here, because the check above returned early in that
			// case, so this flag enters the loop as true.
			bool allRecipientsValid = false;
			to = this.toRecipientsElement.Recipients;
			if (to != null)
			{
				allRecipientsValid = true;
				foreach (var recipient in to)
				{
					if (!Email.IsValidEmailAddress(recipient.EmailAddress))
					{
						allRecipientsValid = false;
						break;
					}
				}
			}
			// A null Cc or Bcc list counts as valid; the Bcc check is skipped once any earlier
			// address has failed.
			if (allRecipientsValid && this.CcBccVisible)
			{
				to = this.ccRecipientsElement.Recipients;
				if (to != null)
				{
					foreach (var recipient in to)
					{
						if (!Email.IsValidEmailAddress(recipient.EmailAddress))
						{
							allRecipientsValid = false;
							break;
						}
					}
				}
			}
			if (allRecipientsValid && this.CcBccVisible)
			{
				to = this.bccRecipientsElement.Recipients;
				if (to != null)
				{
					foreach (var recipient in to)
					{
						if (!Email.IsValidEmailAddress(recipient.EmailAddress))
						{
							allRecipientsValid = false;
							break;
						}
					}
				}
			}
			if (!allRecipientsValid)
			{
				await MessageDialog.Show(Localization.GetString("Message.OneOrMoreInvalidRecipients"));
				return;
			}

			// Uploads run only after every recipient passed, so invalid input never triggers an
			// upload.
			bool ok = await this.PostAttachments();
			if (!ok)
			{
				return;
			}

			var actionRequest = new EditEmailActionRequest
			{
				Kind = EditEmailActions.Send,
				Guid = this.message.Guid.HasValue ? this.message.Guid.GetValueOrDefault() : Guid.Empty,
				EmailAccount = this.emailAccountElement != null ? this.emailAccountElement.SelectedAccount : null,
				Signature = this.currentSignature,
				To = this.toRecipientsElement.Recipients,
				Cc = this.CcBccVisible ? this.ccRecipientsElement.Recipients : null,
				Bcc = this.CcBccVisible ? this.bccRecipientsElement.Recipients : null,
				Subject = this.subjectElement.Text,
				Text = this.textElement.Text
            };
            var actionResponse = await Client.PostOrGetAsync(actionRequest);
            // Unlike Save, a successful send does not touch the drafts category; it only refreshes
            // the original message when there is one, then closes the editor.
            if (actionResponse.Ok)
            {
				if (this.kind != EditEmailContainer.Kinds.New)
				{
					if (this.originalMessage.Guid.HasValue)
					{
						await Refreshs.InvokeRefreshMessage((Guid)this.originalMessage.Guid);
					}
				}
				var container = this.GetContainer();
				if (container != null)
				{
					await container.Close();
				}
            }
		}

		/// <summary>
		/// Returns true without uploading anything when the server build is below 131, when there
		/// are no attachments, or when none is marked Added. Otherwise it uploads each Added
		/// attachment in list order under one progress dialog, and the first failure shows a dialog
		/// and returns false.
		/// </summary>
		private async Task<bool> PostAttachments()
		{
            if (Client.ServerBuild >= 131)
            {
				if (this.message.Attachments != null)
				{
					bool someToUpload = false;
					foreach (var attachment in this.message.Attachments)
					{
						if (attachment.ModificationType == ModificationTypes.Added)
						{
							someToUpload = true;
                            break;
						}
					}
					if (someToUpload)
					{
						// The using block disposes the progress dialog both on normal completion
						// and on the early return after a failed upload.
						using (var progress = new ZENREREX.Core.UI.ProgressDialog(this.GetContainer().Activity))
						{
							progress.Title = Localization.GetString("EditEmail.Uploading") + "...";
							progress.Message = Localization.GetString("EditEmail.UploadingAttachment") + "...";
							progress.Indeterminate = true;
							progress.Show();

                    		foreach (var attachment in this.message.Attachments)
                    		{
								if (attachment.ModificationType == ModificationTypes.Added)
								{
									progress.Message = Localization.GetString("EditEmail.UploadingAttachment") + ": " + attachment.FileName + "...";
									// URL-encoding turns a "|" in the file name into "%7c", so the
									// pipe-separated string of message Guid, attachment Guid and
									// name keeps exactly three parts.
									string name = System.Web.HttpUtility.UrlEncode(attachment.FileName);
		                            var uploadResponse = await Client.PostAsync(new EditEmailActionRequest(), attachment.TempFileName, this.message.Guid.Value.ToString() + "|" + attachment.Guid.ToString() + "|" + name, progress);
		                            // Treats a null response the same as a not-OK one.
		                            if (uploadResponse == null || !uploadResponse.Ok)
		                            {
                                        await MessageDialog.Show(Localization.GetString("Message.FailedToUploadAttachment") + ": " + attachment.FileName);
                                        return false;
		                            }
								}
							}
						}
                    }
                }
            }
            return true;
		}

		internal bool ContainsRecipient(Recipient recipient)
		{
			if (this.toRecipientsElement != null && this.toRecipientsElement.Recipients != null && this.toRecipientsElement.Recipients.Count > 0)
			{
				foreach (var it in this.toRecipientsElement.Recipients)
				{
					if (it.EmailAddress == recipient.EmailAddress)
					{
						return true;
					}
				}
			}
			if (this.ccRecipientsElement != null && this.ccRecipientsElement.Recipients != null && this.ccRecipientsElement.Recipients.Count > 0)
			{
				foreach (var it in this.ccRecipientsElement.Recipients)
				{
					if (it.EmailAddress == recipient.EmailAddress)
					{
						return true;
					}
				}
			}
			if (this.bccRecipientsElement != null && this.bccRecipientsElement.Recipients != null && this.bccRecipientsElement.Recipients.Count > 0)
			{
				foreach (var it in this.bccRecipientsElement.Recipients)
				{
					if (it.EmailAddress == recipient.EmailAddress)
					{
						return true;
					}
				}
			}
			return false;
		}

		internal void AddRecipient(Recipient recipient)
		{
			// Adding without a kind always targets the To field.
			AddRecipient(recipient, RecipientsElement.Kinds.To);
		}

		/// <summary>
		/// Does nothing for an unmatched kind, when the chosen element is null (before GetElements
		/// or after Dispose), or when the address already appears in any field. Otherwise it
		/// assigns a new list made of the existing entries plus the recipient, leaving the old list
		/// object unchanged.
		/// </summary>
		internal void AddRecipient(Recipient recipient, RecipientsElement.Kinds kind)
		{
			RecipientsElement recipientsElement = null;
			switch (kind)
			{
				case RecipientsElement.Kinds.To:
					recipientsElement = this.toRecipientsElement;
					break;
				case RecipientsElement.Kinds.Cc:
					recipientsElement = this.ccRecipientsElement;
					break;
				case RecipientsElement.Kinds.Bcc:
					recipientsElement = this.bccRecipientsElement;
					break;
			}
			if (recipientsElement == null)
			{
				return;
			}

			if (this.ContainsRecipient(recipient))
			{
				return;
			}

			var updatedList = new List<Recipient>();
			if (recipientsElement.Recipients != null)
			{
				foreach (var it in recipientsElement.Recipients)
				{
					updatedList.Add(it);
				}
			}
			updatedList.Add(recipient);
			recipientsElement.Recipients = updatedList;
		}

		internal void AddAttachment(MessageAttachment attachment)
		{
			// Marking the attachment Added with a fresh Guid is what makes PostAttachments upload
			// it and include that Guid in the upload string.
			attachment.ModificationType = ModificationTypes.Added;
			attachment.Guid = Guid.NewGuid();
			attachment.Message = this.message;
			if (this.message.Attachments == null)
			{
				this.message.Attachments = new List<MessageAttachment>();
			}
			this.message.Attachments.Add(attachment);

			var attachmentElement = new MessageAttachmentElement(attachment);
			attachmentElement.Tag = attachment;
			attachmentElement.CanRemove = true;
			attachmentElement.OnRemove += async (Element el) =>
			{
				this.message.Attachments.Remove((MessageAttachment)el.Tag);
				return true;
			};

			// The new element goes after the last attachment element already in the list, or after
			// the attachments header when there is none, so attachments appear in the order they
			// were added.
			IElement elementToAddAfter = null;
			foreach (var element in this.Elements)
			{
				if (element is MessageAttachmentElement)
				{
					elementToAddAfter = element;
				}
			}
			if (elementToAddAfter == null)
			{
				elementToAddAfter = this.attachmentsHeaderElement;
			}
			this.AddElement(attachmentElement, elementToAddAfter, animated: true);
		}

        /// <summary>
        /// Clears the element references before base disposal; afterwards AddRecipient returns
        /// early and ContainsRecipient returns false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.emailAccountElement = null;
            this.toRecipientsElement = null;
			this.ccRecipientsElement = null;
            this.bccRecipientsElement = null;
            this.attachmentsHeaderElement = null;
            this.subjectElement = null;
            this.textElement = null;
            this.messageHtmlElement = null;

            base.Dispose(disposing);
        }
    }
}
