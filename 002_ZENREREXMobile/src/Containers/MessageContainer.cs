/*
 * Shows one message in a grouped element list and keeps every open instance in step with app-wide
 * message events. The static constructor hooks handlers to Refreshs events. Each handler rejects
 * an empty identifier, walks GetContainers() and awaits an instance method that acts only when the
 * Guid matches that container's message, its starting category or an element in its list. Opening
 * a container marks an unread message as read after a short delay. The options menu can add email
 * header and source views, which write the server's text to a temp file and show it in a
 * FileContainer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;
using ZENREREX.Mobile.Server;
using Microsoft.AppCenter.Analytics;
using ServiceStack.ServiceHost;

namespace ZENREREX.Mobile.Containers
{
	public class MessageContainer : ElementListContainer<MessageGroupedList>
	{
		/// <summary>
		/// Runs once before the first instance exists, so each handler is attached a single time
		/// however many containers open; the handlers are static and reach instances through
		/// GetContainers.
		/// </summary>
		static MessageContainer()
		{
			Refreshs.RefreshMessage += RefreshMessage;
			Refreshs.MessageMarkedAsRead += MessageMarkedAsRead;
			Refreshs.MessageMarkedAsUnread += MessageMarkedAsUnread;
			Refreshs.RemoveMessage += RemoveMessage;
			Refreshs.RemoveMessageFromCategory += RemoveMessageFromCategory;
			Refreshs.RemoveMessageAttachment += RemoveMessageAttachment;
			Refreshs.RemoveMessageAnnotation += RemoveMessageAnnotation;
		}

		public MessageContainer(MessageBase message) : this(message, true)
		{
		}

		private MessageBase message = null;
		/// <summary>
		/// Captured at construction and never updated, so a later RefreshMessage that swaps
		/// this.message does not change which category removal closes this container.
		/// </summary>
		private Guid originalCategoryGuid = Guid.Empty;
		private bool includeCategory = true;

		public MessageContainer(MessageBase message, bool includeCategory)
		{
			// A message without a Guid is logged as the empty Guid's text.
			Analytics.TrackEvent("MessageContainer", new Dictionary<string, string>{{"message", message != null ? (message.Guid ?? Guid.Empty).ToString() : "null"}});

			Title = Localization.GetString("Message");
			this.DisableSelection = true;
			this.message = message;
			this.originalCategoryGuid = message.CategoryGuid ?? Guid.Empty;
			this.includeCategory = includeCategory;
		}

		public override void Opened()
		{
			base.Opened();

			// Both false and null count as unread here.
			if (message.Read != true)
			{
				// After MarkAsRead, the list's copy is updated only when its Read value differs,
				// and DisplayActions then redraws the actions so they reflect the new read state.
				App.RunOnUIThreadDelayed(async () =>
				{
					await message.MarkAsRead();

					if (this.List != null && this.List.Message != null && this.List.Message.Read != message.Read)
					{
						this.List.Message.Read = message.Read;
						DisplayActions();
					}
				}, 100, false);
			}
		}

		protected override MessageGroupedList CreateElementList()
		{
			return new MessageGroupedList(this.message, this.includeCategory);
		}

		protected override Options GetOptions()
		{
			// The list supplies the base options; when it returns null, nothing is added and null
			// is returned.
			var options = this.List.GetOptions(this);

			if (options != null)
			{
				// Email-only extras, offered from server build 165 onward.
				if (message.Kind == MessageKinds.Email && Client.ServerBuild >= 165)
				{
					// On build 165 headers are always offered; from 166 they are hidden only when
					// HasHeaders is explicitly false, so build 170 with HasHeaders null still
					// shows them.
					if (Client.ServerBuild < 166 || (List.Message != null && List.Message.HasHeaders != false))
					{
						options.Add(Localization.GetString("Message.ShowEmailHeaders"), HandleShowHeadersAction, true);
					}

					options.Add(Localization.GetString("Message.ShowEmailSource"), HandleShowSourceAction, true);
				}
			}

			return options;
		}

		private async Task HandleShowHeadersAction()
		{
			var response = await Client.GetAsync(new MessagesRequest()
				{
					Kind = MessagesRequestKinds.GetMessageHeaders,
					Guid = message.Guid
				});

			if (response.Headers != null)
			{
				// A fresh Guid keeps the temp name unique; headers are saved as .txt, while source
				// below uses .html. DeleteFileOnClose removes the file when the viewer closes. If
				// the response has no headers, nothing is shown.
				string file = IO.TempDirectory + Guid.NewGuid().ToString() + ".txt";

				using (var stream = new System.IO.StreamWriter(file))
				{
					stream.WriteLine(response.Headers);
					stream.Flush();
					stream.Close();
				}

				var container = new FileContainer(file);
				container.Title = Localization.GetString("Message.EmailHeadersTitle");
				container.HideActions = true;
				container.DeleteFileOnClose = true;

				await container.Show();
			}
		}

		private async Task HandleShowSourceAction()
		{
			var response = await Client.GetAsync(new MessagesRequest()
			{
				Kind = MessagesRequestKinds.GetMessageSource,
				Guid = message.Guid
			});

			if (response.Source != null)
			{
				string file = IO.TempDirectory + Guid.NewGuid().ToString() + ".html";

				using (var stream = new System.IO.StreamWriter(file))
				{
					stream.WriteLine(response.Source);
					stream.Flush();
					stream.Close();
				}

				var container = new FileContainer(file);
				container.Title = Localization.GetString("Message.EmailSourceTitle");
				container.HideActions = true;
				container.DeleteFileOnClose = true;

				await container.Show();
			}
		}

		private static async Task RefreshMessage(Message message, List<Guid> showForCategories, List<Guid> showForContactsAndContactPersons)
		{
			// Drops a null message or one whose Guid is missing or empty before any container is
			// visited.
			if (message == null || message.Guid == null || message.Guid.Value == Guid.Empty)
			{
				return;
			}

			foreach (MessageContainer container in GetContainers())
			{
				await container.DoRefreshMessage(message);
			}
		}

		private async Task DoRefreshMessage(Message message)
		{
			if (message == null || message.Guid == null || message.Guid == Guid.Empty)
			{
				return;
			}

			if (List == null || List.Elements == null)
			{
				return;
			}

			// The incoming message replaces the stored one, so later option and read-state checks
			// use the fresh copy.
			if (this.message != null && this.message.Guid == message.Guid)
			{
				this.message = message;
				await List.RefreshMessage(message);
			}
		}

		private static async Task MessageMarkedAsRead(Guid message)
		{
			if (message == Guid.Empty)
			{
				return;
			}

			foreach (MessageContainer container in GetContainers())
			{
				await container.DoMessageMarkedAsRead(message);
			}
		}

		private async Task DoMessageMarkedAsRead(Guid message)
		{
			if (message == Guid.Empty)
			{
				return;
			}

			if (List == null || List.Elements == null)
			{
				return;
			}

			// Updates both the stored flag and the list display so they agree with the event.
			if (this.message != null && this.message.Guid == message)
			{
				this.message.Read = true;
				await List.RefreshMessageRead(true);
			}
		}

		private static async Task MessageMarkedAsUnread(Guid message)
		{
			if (message == Guid.Empty)
			{
				return;
			}

			foreach (MessageContainer container in GetContainers())
			{
				await container.DoMessageMarkedAsUnread(message);
			}
		}

		private async Task DoMessageMarkedAsUnread(Guid message)
		{
			if (message == Guid.Empty)
			{
				return;
			}

			if (List == null || List.Elements == null)
			{
				return;
			}

			if (this.message != null && this.message.Guid == message)
			{
				this.message.Read = false;
				await List.RefreshMessageRead(false);
			}
		}

		private static async Task RemoveMessage(Guid message)
		{
			if (message == Guid.Empty)
			{
				return;
			}

			foreach (MessageContainer container in GetContainers())
			{
				await container.DoRemoveMessage(message);
			}
		}

		private async Task DoRemoveMessage(Guid message)
		{
			if (message == Guid.Empty)
			{
				return;
			}

			// A deleted message closes every container showing it.
			if (this.message != null && this.message.Guid != null && this.message.Guid == message)
			{
				await Close();
			}
		}

		private static async Task RemoveMessageFromCategory(Guid message, Guid category)
		{
			if (message == Guid.Empty || category == Guid.Empty)
			{
				return;
			}

			foreach (MessageContainer container in GetContainers())
			{
				await container.DoRemoveMessageFromCategory(message, category);
			}
		}

		private async Task DoRemoveMessageFromCategory(Guid message, Guid category)
		{
			if (message == Guid.Empty || category == Guid.Empty)
			{
				return;
			}

			// Closes only when the message leaves the category it was in when this container
			// opened, not a category it joined later.
			if (this.message != null && this.message.Guid != null && this.message.Guid == message && this.originalCategoryGuid == category)
			{
				await Close();
			}
		}

		private static async Task RemoveMessageAttachment(Guid attachment)
		{
			if (attachment == Guid.Empty)
			{
				return;
			}

			foreach (MessageContainer container in GetContainers())
			{
				await container.DoRemoveMessageAttachment(attachment);
			}
		}

		private async Task DoRemoveMessageAttachment(Guid attachment)
		{
			if (attachment == Guid.Empty)
			{
				return;
			}

			if (List == null || List.Elements == null)
			{
				return;
			}

			// At most one element is removed: the break exits right after the removal, so
			// enumeration does not continue over the changed collection.
			foreach (var element in List.Elements)
			{
				if (element is MessageAttachmentElement && ((MessageAttachmentElement)element).Attachment != null && ((MessageAttachmentElement)element).Attachment.Guid == attachment)
				{
					await List.RemoveElementAsync(element);
					break;
				}
			}
		}

		private static async Task RemoveMessageAnnotation(Guid annotation)
		{
			if (annotation == Guid.Empty)
			{
				return;
			}

			foreach (MessageContainer container in GetContainers())
			{
				await container.DoRemoveMessageAnnotation(annotation);
			}
		}

		private async Task DoRemoveMessageAnnotation(Guid annotation)
		{
			if (annotation == Guid.Empty)
			{
				return;
			}

			if (List == null || List.Elements == null)
			{
				return;
			}

			foreach (var element in List.Elements)
			{
				// Same single-removal pattern as for attachments, matched on the annotation's
				// Guid.
				if (element is MessageAnnotationElement && ((MessageAnnotationElement)element).Annotation != null && ((MessageAnnotationElement)element).Annotation.Guid == annotation)
				{
					await List.RemoveElementAsync(element);
					break;
				}
			}
		}
	}
}
