// Replacement for the CRM server: the messages module (folders with counts, messages, the e-mail editor's drafts and actions, attachments, annotations, processing states, recipients).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Server.Stub
{
	public static class Messages
	{
		public static MessagesResponse Handle(MessagesRequest request, Session session)
		{
			Store store = session.Store;
			var response = new MessagesResponse();
			Message message = store.Find<Message>(request.Guid);
			switch (request.Kind)
			{
				case MessagesRequestKinds.GetCategories:
					response.Categories = Model.Tree(store.MessagesCategories).Select(c => Counted(store, c)).ToList();
					response.DefaultCategory = response.Categories.FirstOrDefault(c => c.SpecialCategory == MessagesSpecialCategories.Inbound);
					if (request.IncludeUsers == true)
					{
						response.Users = store.Users.Select(u => Model.Copy<User>(u)).ToList();
					}
					break;
				case MessagesRequestKinds.GetCategory:
					Model.Tree(store.MessagesCategories);
					MessagesCategory category = store.Find<MessagesCategory>(request.Guid);
					response.Category = category != null ? Counted(store, category) : null;
					break;
				case MessagesRequestKinds.Query:
					MessagesCategory folder = store.Find<MessagesCategory>(request.Parent);
					response.Messages = List(store, store.Messages.Where(m => folder != null && In(store, m, folder)), request);
					break;
				case MessagesRequestKinds.Contact:
					var who = new HashSet<Guid?>(Contacts.PersonsOf(store, request.Parent).Select(p => p.Guid)) { request.Parent };
					response.Messages = List(store, store.Messages.Where(m => who.Contains(m.ContactOrContactPerson?.Guid) || who.Contains(m.LinkedContactOrContactPerson?.Guid)), request);
					break;
				case MessagesRequestKinds.RemovePaging:
					store.Pagings.Remove(request.PagingGuid ?? Guid.Empty);
					break;
				case MessagesRequestKinds.GetMessageForList:
					response.MessageForList = message != null ? Views.MessageForList(store, message, request.IncludePreview == true) : null;
					break;
				case MessagesRequestKinds.Message:
				case MessagesRequestKinds.GetMessageAndAnnotatedMessagesFromTask:
					response.Message = message != null ? Full(store, session, message) : null;
					break;
				case MessagesRequestKinds.Edit_Edit:
				case MessagesRequestKinds.Edit_New:
				case MessagesRequestKinds.Edit_Reply:
				case MessagesRequestKinds.Edit_ReplyToAll:
				case MessagesRequestKinds.Edit_ReplyWithAttachments:
				case MessagesRequestKinds.Edit_Forward:
				case MessagesRequestKinds.Edit_ReSend:
					response.Message = Draft(store, session, request.Kind, message, request.UseDefaultTemplate == true);
					response.EmailAccounts = store.EmailAccounts;
					break;
				case MessagesRequestKinds.GetMessageHeaders:
					response.Headers = message != null ? Headers(message) : null;
					break;
				case MessagesRequestKinds.GetMessageSource:
					response.Source = message != null ? Headers(message) + "Content-Type: text/html; charset=utf-8\r\n\r\n" + (message.HtmlText ?? WebUtility.HtmlEncode(message.PlainText ?? "")) : null;
					break;
			}
			return response;
		}

		public static MessagesActionsResponse Handle(MessagesActionsRequest request, Session session)
		{
			Store store = session.Store;
			var response = new MessagesActionsResponse { Ok = true };
			List<Guid> guids = request.Guids ?? new List<Guid>();
			List<Message> messages = guids.Select(g => store.Find<Message>(g)).Where(m => m != null).ToList();
			var recount = new HashSet<Guid>(messages.SelectMany(m => CategoriesOf(store, m)));
			switch (request.Kind)
			{
				case MessagesActionsRequestKinds.Refresh:
					Message refreshed = messages.FirstOrDefault();
					if (refreshed == null)
					{
						response.Ok = false;
						return response;
					}
					response.Message = Full(store, session, refreshed);
					response.ShowForCategories = CategoriesOf(store, refreshed).ToList();
					response.ShowForContactsAndContactPersons = new[] { refreshed.ContactOrContactPerson?.Guid, refreshed.LinkedContactOrContactPerson?.Guid }.Where(g => g != null).Select(g => g.Value).ToList();
					return response;
				case MessagesActionsRequestKinds.UnmarkAsUnread:
				case MessagesActionsRequestKinds.MarkAsRead:
				case MessagesActionsRequestKinds.MarkAsUnread:
					bool read = request.Kind != MessagesActionsRequestKinds.MarkAsUnread;
					response.MessagesIconHashes = new Dictionary<Guid, string>();
					foreach (Message m in messages)
					{
						m.Read = read;
						m.IconHash = Views.MessageIcon(m);
						response.MessagesIconHashes[m.Guid.Value] = m.IconHash;
					}
					break;
				case MessagesActionsRequestKinds.MarkAsTrusted:
				case MessagesActionsRequestKinds.MarkAsNotTrusted:
					messages.ForEach(m => m.Trusted = request.Kind == MessagesActionsRequestKinds.MarkAsTrusted);
					break;
				case MessagesActionsRequestKinds.Move:
					MessagesCategory target = store.Find<MessagesCategory>(request.Parent);
					if (target == null || target.SpecialCategory == MessagesSpecialCategories.Unread || target.SpecialCategory == MessagesSpecialCategories.Processing)
					{
						response.Ok = false;
						response.Reason = "Messages cannot be moved into this folder.";
						return response;
					}
					messages.ForEach(m => store.MessageFolders[m.Guid.Value] = target.Guid.Value);
					break;
				case MessagesActionsRequestKinds.Delete:
					Guid deleted = Special(store, MessagesSpecialCategories.Deleted);
					foreach (Message m in messages)
					{
						if (Folder(store, m) == deleted)
						{
							store.Remove(store.Messages, x => x == m);
							store.MessageFolders.Remove(m.Guid.Value);
						}
						else
						{
							store.MessageFolders[m.Guid.Value] = deleted;
						}
					}
					break;
				case MessagesActionsRequestKinds.Approve:
					messages.ForEach(m => store.MessageFolders[m.Guid.Value] = Special(store, MessagesSpecialCategories.Sent));
					break;
				case MessagesActionsRequestKinds.MarkAsInProgress:
				case MessagesActionsRequestKinds.MarkAsDone:
				case MessagesActionsRequestKinds.MarkAsNotProcessing:
					foreach (Message m in messages)
					{
						// Not processing is no state at all.
						m.ProcessingState = request.Kind == MessagesActionsRequestKinds.MarkAsInProgress ? MessageProcessingStates.InProgress : request.Kind == MessagesActionsRequestKinds.MarkAsDone ? MessageProcessingStates.Done : (MessageProcessingStates?)null;
						m.ProcessedBy = m.ProcessingState == null ? null : Views.Ref<UserBase>(store, session.User.Guid);
						m.ProcessingNotes = request.Kind == MessagesActionsRequestKinds.MarkAsInProgress ? request.Text : m.ProcessingNotes;
						m.IconHash = Views.MessageIcon(m);
					}
					break;
				case MessagesActionsRequestKinds.AddMessageAnnotation:
				case MessagesActionsRequestKinds.UpdateAnnotation:
					if (request.Annotation == null)
					{
						response.Ok = false;
						return response;
					}
					MessageAnnotation annotation = store.Messages.SelectMany(m => m.Annotations ?? new List<MessageAnnotation>()).FirstOrDefault(a => a.Guid == request.Annotation.Guid);
					if (annotation != null)
					{
						store.Patch(annotation, request.Annotation);
					}
					else
					{
						Message annotated = store.Find<Message>(request.Parent);
						if (annotated == null)
						{
							response.Ok = false;
							return response;
						}
						annotation = new MessageAnnotation { Guid = request.Annotation.Guid ?? Guid.NewGuid(), UserName = session.User.Name, DateTime = DateTime.Now };
						store.Patch(annotation, request.Annotation);
						(annotated.Annotations ?? (annotated.Annotations = new List<MessageAnnotation>())).Add(annotation);
					}
					response.Annotation = Annotation(annotation, session);
					return response;
				case MessagesActionsRequestKinds.DeleteAnnotations:
					store.Messages.ForEach(m => m.Annotations?.RemoveAll(a => guids.Contains(a.Guid ?? Guid.Empty)));
					return response;
				case MessagesActionsRequestKinds.DeleteAttachments:
					store.Messages.Concat(store.Drafts.Values).ToList().ForEach(m => m.Attachments?.RemoveAll(a => guids.Contains(a.Guid ?? Guid.Empty)));
					guids.ForEach(g => store.Files.Remove(g));
					return response;
				case MessagesActionsRequestKinds.NewShortMessage:
					string text = request.Text ?? "";
					var shortMessage = new Message
					{
						Guid = Guid.NewGuid(),
						Kind = MessageKinds.ShortMessage,
						IconHash = "ShortMessage",
						DateTime = DateTime.Now,
						Incoming = true,
						Read = false,
						Subject = text.Split('\n')[0].Trim(),
						PlainText = text,
						From = Recipient(session.User),
						To = guids.Select(g => store.Find<UserBase>(g)).Where(u => u != null).Select(Recipient).ToList(),
						LinkedMessage = Views.Ref<MessageForList>(store, request.Parent)
					};
					// Each recipient (a group's members) gets the message in the inbox of his own.
					var inboxes = guids.SelectMany(g => store.GroupMembers.TryGetValue(g, out List<Guid> members) ? members : new List<Guid> { g })
						.Select(g => store.Find<User>(g)).Where(u => u != null)
						.Select(u => u.SpecialMessageCategoryInbound != Guid.Empty ? u.SpecialMessageCategoryInbound : Special(store, MessagesSpecialCategories.Inbound)).Distinct();
					foreach (Guid inbox in inboxes.ToList())
					{
						var received = Model.Copy<Message>(shortMessage);
						received.Guid = Guid.NewGuid();
						store.Add(store.Messages, received);
						store.MessageFolders[received.Guid.Value] = inbox;
						messages.Add(received);
					}
					break;
				case MessagesActionsRequestKinds.AssignToContact:
				case MessagesActionsRequestKinds.AssignToAdditionalContact:
				case MessagesActionsRequestKinds.AssignToOtherContact:
					ContactForList contact = Views.Ref<ContactForList>(store, request.Parent);
					if (contact == null)
					{
						response.Ok = false;
						return response;
					}
					if (request.AssignAllMessagesToContact == true)
					{
						var senders = new HashSet<string>(messages.Select(m => m.From?.EmailAddress).Where(e => e != null), StringComparer.OrdinalIgnoreCase);
						messages.AddRange(store.Messages.Where(m => m.From?.EmailAddress != null && senders.Contains(m.From.EmailAddress) && !messages.Contains(m)));
					}
					foreach (Message m in messages)
					{
						if (request.Kind == MessagesActionsRequestKinds.AssignToAdditionalContact)
							m.LinkedContactOrContactPerson = contact;
						else
							m.ContactOrContactPerson = contact;
					}
					return response;
				case MessagesActionsRequestKinds.FileToHistoryEntries:
					foreach (Message m in messages)
					{
						if (m.ContactOrContactPerson == null)
						{
							response.Ok = false;
							response.Reason = "Only messages assigned to a contact can be filed.";
							continue;
						}
						store.Add(store.HistoryEntries, new HistoryEntry
						{
							Kind = HistoryEntryKinds.Email,
							DateTime = m.DateTime,
							Subject = m.Subject,
							Notes = m.PlainText ?? Views.Preview(null, m.HtmlText),
							Contact = m.ContactOrContactPerson,
							User = Views.Ref<UserBase>(store, session.User.Guid),
							Message = Views.MessageForList(store, m, false)
						});
						store.MessageFolders.Remove(m.Guid.Value);
					}
					break;
				case MessagesActionsRequestKinds.ChangeParticipantState:
					foreach (Message m in messages)
					{
						m.ParticipantState = request.ParticipantState;
						Appointment appointment = store.Find<Appointment>(m.LinkedAppointment?.Guid);
						if (appointment != null && request.ParticipantState != null)
						{
							Calendar.SetState(appointment, session.User.Guid.Value, request.ParticipantState.Value);
							response.AppointmentGuid = appointment.Guid;
						}
					}
					return response;
			}
			recount.UnionWith(messages.SelectMany(m => CategoriesOf(store, m)));
			response.RecountedCategories = recount.ToList();
			return response;
		}

		public static EditEmailActionResponse Handle(EditEmailActionRequest request, Session session, Upload upload)
		{
			Store store = session.Store;
			var response = new EditEmailActionResponse { Ok = true };
			if (upload != null)
			{
				// "{message}|{attachment}|{url-encoded file name}"
				string[] parts = upload.FileName.Split('|');
				Message owner = parts.Length == 3 && Guid.TryParse(parts[0], out Guid messageGuid) ? Find(store, messageGuid) : null;
				if (owner == null || !Guid.TryParse(parts[1], out Guid attachmentGuid))
				{
					response.Ok = false;
					return response;
				}
				string fileName = WebUtility.UrlDecode(parts[2]);
				// An attachment or a document sent by e-mail comes as "A:{guid}" or "D:{guid}": it takes that one's file.
				string reference = upload.Data.Length == 38 ? System.Text.Encoding.ASCII.GetString(upload.Data) : "";
				string data = (reference.StartsWith("A:") || reference.StartsWith("D:")) && Guid.TryParse(reference.Substring(2), out Guid source) && store.Files.TryGetValue(source, out string file) ? file : Convert.ToBase64String(upload.Data);
				var attachments = owner.Attachments ?? (owner.Attachments = new List<MessageAttachment>());
				attachments.RemoveAll(a => a.Guid == attachmentGuid);
				attachments.Add(new MessageAttachment { Guid = attachmentGuid, FileName = fileName, IconHash = "Attachment" });
				store.Files[attachmentGuid] = data;
				return response;
			}
			Message draft = Find(store, request.Guid);
			if (draft == null)
			{
				response.Ok = request.Kind == EditEmailActions.Cancel || request.Kind == EditEmailActions.ListSignatures || request.Kind == EditEmailActions.ListTemplates;
			}
			switch (request.Kind)
			{
				case EditEmailActions.Cancel:
					if (store.Drafts.Remove(request.Guid) && draft.Attachments != null)
					{
						draft.Attachments.ForEach(a => store.Files.Remove(a.Guid ?? Guid.Empty));
					}
					break;
				case EditEmailActions.Save:
				case EditEmailActions.Send:
					if (draft == null) break;
					draft.EmailAccount = Views.Ref<EmailAccount>(store, request.EmailAccount?.Guid) ?? draft.EmailAccount;
					draft.To = request.To ?? new List<Recipient>();
					draft.Cc = request.Cc;
					draft.Bcc = request.Bcc;
					draft.Subject = request.Subject;
					draft.PlainText = request.Text;
					if (request.Signature != null)
					{
						store.EmailChoices[draft.Guid.Value] = (store.EmailChoices.GetValueOrDefault(draft.Guid.Value).Template, request.Signature.Guid ?? Guid.Empty);
					}
					draft.HtmlText = "<p>" + WebUtility.HtmlEncode(request.Text ?? "").Replace("\n", "<br/>") + "</p>" + Body(store, draft);
					draft.DateTime = DateTime.Now;
					if (store.Drafts.Remove(request.Guid))
					{
						store.Add(store.Messages, draft);
					}
					// Send only files the draft in the Sent folder (or in Drafts on Save) and
					// delivers nothing: no mail leaves through the chosen account, unlike a real
					// mail server, which transmits the message to its recipients.
					store.MessageFolders[draft.Guid.Value] = Special(store, request.Kind == EditEmailActions.Send ? MessagesSpecialCategories.Sent : MessagesSpecialCategories.Drafts);
					break;
				case EditEmailActions.SetEmailAccount:
					if (draft != null) draft.EmailAccount = Views.Ref<EmailAccount>(store, request.EmailAccount?.Guid);
					break;
				case EditEmailActions.ListSignatures:
					response.Signatures = store.EmailSignatures;
					break;
				case EditEmailActions.ListTemplates:
					response.Templates = store.EmailTemplates;
					break;
				case EditEmailActions.SetSignature:
				case EditEmailActions.SetTemplate:
					if (draft == null) break;
					var chosen = store.EmailChoices.GetValueOrDefault(draft.Guid.Value);
					store.EmailChoices[draft.Guid.Value] = request.Kind == EditEmailActions.SetSignature ? (chosen.Template, request.Signature?.Guid ?? Guid.Empty) : (request.Template?.Guid ?? Guid.Empty, chosen.Signature);
					response.HtmlText = Body(store, draft);
					break;
			}
			return response;
		}

		public static RecipientsResponse Handle(RecipientsRequest request, Session session)
		{
			Store store = session.Store;
			string pattern = request.SearchPattern ?? "";
			var recipients = store.Users.Where(u => Model.Contains(u.Name, pattern) || Model.Contains(u.EmailAddress, pattern)).Select(u => Recipient(u)).ToList();
			recipients.AddRange(store.UserGroups.Where(g => Model.Contains(g.Name, pattern)).Select(g => Recipient(g)));
			foreach (ContactOrContactPerson contact in store.Contacts.Cast<ContactOrContactPerson>().Concat(store.ContactPersons))
			{
				foreach (EmailAddress address in contact.EmailAddresses ?? new List<EmailAddress>())
				{
					if (Model.Contains(contact.Name, pattern) || Model.Contains(contact.Name2, pattern) || Model.Contains(address.Email, pattern))
					{
						recipients.Add(new Recipient
						{
							Kind = RecipientKinds.Contact,
							Guid = contact.Guid,
							Name = contact.Name,
							Name2 = contact.Name2,
							ContactName = (contact as ContactPerson)?.Contact?.Name,
							IsPerson = contact is ContactPerson,
							EmailAddress = address.Email
						});
					}
				}
			}
			return new RecipientsResponse { Recipients = recipients };
		}

		public static Recipient Recipient(UserBase user)
		{
			return new Recipient { Kind = user is UserGroup ? RecipientKinds.Group : RecipientKinds.User, Guid = user.Guid, Name = user.Name, EmailAddress = (user as User)?.EmailAddress };
		}

		private static List<MessageForList> List(Store store, IEnumerable<Message> messages, MessagesRequest request)
		{
			return Model.Page(store, request.PagingGuid, messages.OrderByDescending(m => m.DateTime).Select(m => Views.MessageForList(store, m, request.IncludePreview == true)), request.PagingOffset, request.PagingLimit);
		}

		private static Message Find(Store store, Guid guid)
		{
			return store.Drafts.TryGetValue(guid, out Message draft) ? draft : store.Find<Message>(guid);
		}

		public static Guid Special(Store store, MessagesSpecialCategories special)
		{
			return store.MessagesCategories.FirstOrDefault(c => c.SpecialCategory == special)?.Guid ?? Guid.Empty;
		}

		private static Guid Folder(Store store, Message message)
		{
			return store.MessageFolders.TryGetValue(message.Guid ?? Guid.Empty, out Guid folder) ? folder : Guid.Empty;
		}

		/// <summary>
		/// A message is in its own folder, in Unread while unread (and not deleted, spam, sent or a draft), and in
		/// Processing while in progress.
		/// </summary>
		private static bool In(Store store, Message message, MessagesCategory category)
		{
			Guid folder = Folder(store, message);
			switch (category.SpecialCategory)
			{
				case MessagesSpecialCategories.Unread:
					var closed = new[] { MessagesSpecialCategories.Deleted, MessagesSpecialCategories.Spam, MessagesSpecialCategories.Sent, MessagesSpecialCategories.Drafts, MessagesSpecialCategories.Outbound };
					return message.Read != true && folder != Guid.Empty && !closed.Any(c => Special(store, c) == folder);
				case MessagesSpecialCategories.Processing:
					return message.ProcessingState == MessageProcessingStates.InProgress && folder != Special(store, MessagesSpecialCategories.Deleted);
				default:
					return folder == category.Guid;
			}
		}

		/// <summary>
		/// The message's folder and what the user may do with it, worked out from its folder, kind, recipients and contact.
		/// </summary>
		public static T Flags<T>(Store store, Message message, T result) where T : MessageBase
		{
			Guid folder = Folder(store, message);
			result.CategoryGuid = folder == Guid.Empty ? (Guid?)null : folder;
			result.HasContact = message.ContactOrContactPerson != null;
			result.CanReplyToAll = (message.To?.Count ?? 0) + (message.Cc?.Count ?? 0) > 1;
			result.CanApprove = folder != Guid.Empty && folder == Special(store, MessagesSpecialCategories.Approve);
			result.CanBeAssignedToContact = !result.HasContact;
			result.CanBeAssignedToAdditionalContact = result.CanBeAssignedToOtherContact = result.HasContact;
			// A message filed to history has left its folder.
			result.CanBeFiledToHistoryEntry = result.HasContact == true && folder != Guid.Empty;
			result.CanReSend = message.Kind == MessageKinds.Email && message.Incoming == false && folder == Special(store, MessagesSpecialCategories.Sent);
			if (result is Message full)
			{
				full.HasHeaders = message.Kind == MessageKinds.Email;
				full.CanAcceptOrDecline = message.IsCalendarMessage == true && message.LinkedAppointment != null;
				full.PlainText = full.PlainText ?? Views.Preview(null, full.HtmlText);
				full.HtmlText = full.HtmlText ?? "<p>" + WebUtility.HtmlEncode(full.PlainText).Replace("\n", "<br/>") + "</p>";
			}
			return Views.Rights(result);
		}

		/// <summary>
		/// The message with its flags and its annotations as the user sees them.
		/// </summary>
		private static Message Full(Store store, Session session, Message message)
		{
			Message result = Flags(store, message, Model.Copy<Message>(message));
			result.Annotations = message.Annotations?.Select(a => Annotation(a, session)).ToList();
			return result;
		}

		/// <summary>
		/// The annotation with the rights the user has on it: its author may modify and delete it.
		/// </summary>
		private static MessageAnnotation Annotation(MessageAnnotation annotation, Session session)
		{
			var result = Model.Copy<MessageAnnotation>(annotation);
			result.CanModify = result.CanDelete = annotation.UserName == session.User.Name;
			return result;
		}

		private static IEnumerable<Guid> CategoriesOf(Store store, Message message)
		{
			return store.MessagesCategories.Where(c => In(store, message, c)).Select(c => c.Guid.Value);
		}

		/// <summary>
		/// The folder with its count: unread messages, or all of them in the folders of one's own messages.
		/// </summary>
		private static MessagesCategory Counted(Store store, MessagesCategory category)
		{
			var result = Model.Copy<MessagesCategory>(category);
			var all = new[] { MessagesSpecialCategories.Drafts, MessagesSpecialCategories.Outbound, MessagesSpecialCategories.Approve, MessagesSpecialCategories.Processing };
			bool countAll = category.SpecialCategory != null && all.Contains(category.SpecialCategory.Value);
			result.Count = store.Messages.Count(m => In(store, m, category) && (countAll || m.Read != true));
			result.IconHash = result.IconHash ?? "Category";
			return result;
		}

		private static Message Draft(Store store, Session session, MessagesRequestKinds kind, Message source, bool useDefaultTemplate)
		{
			if (kind == MessagesRequestKinds.Edit_Edit && source != null)
			{
				if (!store.EmailChoices.ContainsKey(source.Guid.Value))
				{
					return source;
				}
				// A message written in the editor shows below its text what was chosen for it, not the text again.
				Message edited = Model.Copy<Message>(source);
				edited.HtmlText = Body(store, source);
				return edited;
			}
			EmailAccount account = store.EmailAccounts.FirstOrDefault(a => a.CanSend != false);
			var draft = new Message
			{
				Guid = Guid.NewGuid(),
				Kind = MessageKinds.Email,
				Incoming = false,
				Read = true,
				DateTime = DateTime.Now,
				IconHash = "Email",
				From = new Recipient { Kind = RecipientKinds.User, Guid = session.User.Guid, Name = session.User.Name, EmailAddress = account?.EmailAddress ?? session.User.EmailAddress },
				EmailAccount = account,
				To = new List<Recipient>(),
				Attachments = new List<MessageAttachment>()
			};
			if (source != null && kind != MessagesRequestKinds.Edit_New)
			{
				string subject = source.Subject ?? "";
				switch (kind)
				{
					case MessagesRequestKinds.Edit_Reply:
					case MessagesRequestKinds.Edit_ReplyToAll:
					case MessagesRequestKinds.Edit_ReplyWithAttachments:
						draft.To.Add(source.Incoming == false ? source.To?.FirstOrDefault() ?? source.From : source.From);
						if (kind == MessagesRequestKinds.Edit_ReplyToAll)
						{
							draft.To.AddRange((source.To ?? new List<Recipient>()).Where(r => r.EmailAddress != draft.From.EmailAddress && !draft.To.Any(t => t.EmailAddress == r.EmailAddress)));
							draft.Cc = source.Cc;
						}
						draft.Subject = subject.StartsWith("RE:", StringComparison.OrdinalIgnoreCase) ? subject : "RE: " + subject;
						break;
					case MessagesRequestKinds.Edit_Forward:
						draft.Subject = subject.StartsWith("FW:", StringComparison.OrdinalIgnoreCase) ? subject : "FW: " + subject;
						break;
					default:
						draft.To = source.To ?? new List<Recipient>();
						draft.Cc = source.Cc;
						draft.Bcc = source.Bcc;
						draft.Subject = subject;
						break;
				}
				draft.To.RemoveAll(r => r == null);
				if (kind == MessagesRequestKinds.Edit_ReSend)
				{
					// The message sent again keeps its text as the draft's own, below what is typed.
					store.EmailTexts[draft.Guid.Value] = source.HtmlText ?? WebUtility.HtmlEncode(source.PlainText ?? "");
				}
				draft.PlainText = kind == MessagesRequestKinds.Edit_ReSend ? source.PlainText ?? Views.Preview(null, source.HtmlText) : null;
				draft.LinkedMessage = kind == MessagesRequestKinds.Edit_ReSend ? null : Views.Ref<MessageForList>(store, source.Guid);
				draft.ContactOrContactPerson = source.ContactOrContactPerson;
				if (kind == MessagesRequestKinds.Edit_ReplyWithAttachments || kind == MessagesRequestKinds.Edit_Forward || kind == MessagesRequestKinds.Edit_ReSend)
				{
					foreach (MessageAttachment attachment in source.Attachments ?? new List<MessageAttachment>())
					{
						var copy = Model.Copy<MessageAttachment>(attachment);
						copy.Guid = Guid.NewGuid();
						if (store.Files.TryGetValue(attachment.Guid ?? Guid.Empty, out string data))
						{
							store.Files[copy.Guid.Value] = data;
						}
						draft.Attachments.Add(copy);
					}
				}
			}
			bool fresh = kind != MessagesRequestKinds.Edit_ReSend;
			Guid template = useDefaultTemplate && fresh ? store.EmailTemplates.FirstOrDefault(t => t.IsDefault == true)?.Guid ?? Guid.Empty : Guid.Empty;
			store.EmailChoices[draft.Guid.Value] = (template, fresh ? store.EmailSignatures.FirstOrDefault(s => s.IsDefault == true)?.Guid ?? Guid.Empty : Guid.Empty);
			draft.HtmlText = Body(store, draft);
			store.Drafts[draft.Guid.Value] = draft;
			return draft;
		}

		/// <summary>
		/// The e-mail's HTML below the text typed in the editor: the chosen template (else the draft's own text), the
		/// chosen signature and the quoted message.
		/// </summary>
		private static string Body(Store store, Message draft)
		{
			var chosen = store.EmailChoices.GetValueOrDefault(draft.Guid.Value);
			string Html(Guid guid) => store.EmailTexts.TryGetValue(guid, out string html) ? html : "";
			return (chosen.Template != Guid.Empty ? Html(chosen.Template) : Html(draft.Guid.Value)) + Html(chosen.Signature) + Quoted(store.Find<Message>(draft.LinkedMessage?.Guid));
		}

		/// <summary>
		/// The message quoted below a reply or forward.
		/// </summary>
		private static string Quoted(Message message)
		{
			if (message == null || message.HtmlText == null && message.PlainText == null)
			{
				return "";
			}
			return "<hr/><p>" + WebUtility.HtmlEncode(message.From?.Name ?? message.From?.EmailAddress ?? "") + ", " + message.DateTime?.ToString("g") + "</p><blockquote>" + (message.HtmlText ?? WebUtility.HtmlEncode(message.PlainText)) + "</blockquote>";
		}

		public static string Headers(Message message)
		{
			string Addresses(List<Recipient> recipients)
			{
				return string.Join(", ", (recipients ?? new List<Recipient>()).Select(r => r.Name != null ? "\"" + r.Name + "\" <" + r.EmailAddress + ">" : "<" + r.EmailAddress + ">"));
			}
			var headers = new System.Text.StringBuilder();
			headers.Append("From: " + Addresses(new List<Recipient> { message.From ?? new Recipient() }) + "\r\n");
			headers.Append("To: " + Addresses(message.To) + "\r\n");
			if (message.Cc != null && message.Cc.Count > 0) headers.Append("Cc: " + Addresses(message.Cc) + "\r\n");
			headers.Append("Subject: " + message.Subject + "\r\n");
			headers.Append("Date: " + (message.DateTime ?? DateTime.Now).ToString("r") + "\r\n");
			headers.Append("Message-ID: <" + message.Guid?.ToString("N") + "@zenrerex.local>\r\n");
			headers.Append("MIME-Version: 1.0\r\n");
			return headers.ToString();
		}
	}
}
