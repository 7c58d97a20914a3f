using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Lists;
using ZENREREX.Mobile.Elements;
using static ZENREREX.Core.UI.OptionsMenu;
using System.ComponentModel;
#if __ANDROID_29__
using AndroidX.Core.Content;

#else
using Android.Support.V4.Content;
#endif
using Plugin.CurrentActivity;

namespace ZENREREX.Mobile.Containers
{
	public class MessagesContainer: ElementListContainer<MessagesList>
	{
		static MessagesContainer()
		{
			Refreshs.RecountMessagesCategory += Refreshs_RecountCategory;
			Refreshs.RefreshMessagesCategory += Refreshs_RefreshCategory;
			Refreshs.RefreshMessagesCategoryContents += Refreshs_RefreshCategoryContents;
			Refreshs.RefreshMessage += Refreshs_RefreshMessage;
			Refreshs.MessageMarkedAsRead += Refreshs_MessageMarkedAsRead;
			Refreshs.MessageMarkedAsUnread += Refreshs_MessageMarkedAsUnread;
            Refreshs.RemoveMessage += Refreshs_RemoveMessage;
			Refreshs.AddMessageToCategory += Refreshs_AddMessageToCategory;
			Refreshs.RemoveMessageFromCategory += Refreshs_RemoveMessageFromCategory;
		}

        public MessagesContainer()
			: this((MessagesCategory)null)
		{
		}

		public MessagesContainer(MessagesCategory category)
		{
			Microsoft.AppCenter.Analytics.Analytics.TrackEvent("MessagesContainer",
				new Dictionary<string, string>()
				{
					{ "category", category == null ? "null" : (category.Guid ?? Guid.Empty).ToString() }
				});

			this.category = category;

			if (this.category == null || this.category.Guid == null || this.category.Guid == Guid.Empty)
				this.Title = Localization.GetString("Messages");
			else
				this.Title = category.Name;
		}

		public MessagesContainer(ContactOrContactPerson contactOrContactPerson)
		{
			this.contactOrContactPerson = contactOrContactPerson;
			this.Title = Localization.GetString("Messages");
		}

		MessagesCategory category;
		public MessagesCategory Category
		{
			get { return category; }
		}

		ContactOrContactPerson contactOrContactPerson;
		public ContactOrContactPerson ContactOrContactPerson
		{
			get { return contactOrContactPerson; }
		}

		protected override MessagesList CreateElementList()
		{
			if (contactOrContactPerson != null)
				return new MessagesList(contactOrContactPerson);
				
			return new MessagesList(category);
		}

		protected override void SetActions()
		{
			base.SetActions();

			if (!List.Selecting)
			{
				if (!Global.UseTabletMode || isDetail || !(MainActivity.Instance.CurrentDetailContainer is MessagesContainer))
					SetNewEmailAction(HandleNewEmailAction);
			}
		}

		private async Task HandleNewEmailAction()
		{
			if (category != null && category.Guid != null && category.Guid != Guid.Empty && (category.Owner == null || category.Owner == Guid.Empty))
			{
				Options options = new Options();
				options.Add(new Option(Localization.GetString("NewEmail.ToThisCategory") + "...", async () => await Message.New(new Recipient(category))));
				options.Add(new Option(Localization.GetString("NewEmail.ToOtherRecipient") + "...", async () => await Message.New()));
				ShowOptionsMenuForAction(options);
			}
			else
				await Message.New();
		}

		protected override Options GetOptionsForSelectedElements()
		{
			Options options = base.GetOptionsForSelectedElements();

			List<IElement> selectedElements = List.SelectedElements;

			if (selectedElements.Count > 0)
			{
				if (options == null)
					options = new Options();

				Messages messages = new Messages();

				foreach (IElement element in selectedElements)
				{
					if (element is MessageElement)
						messages.Add(((MessageElement)element).Message);
				}

				Options messagesOptions = messages.GetOptions(List);

				if (messagesOptions != null)
				{
					foreach (Option option in messagesOptions)
						options.Add(option);
				}
			}

			return options;
		}

		protected async override Task DeleteElements(List<IDeletableElement> elements)
		{
			Messages messages = new Messages();

			foreach (IDeletableElement element in elements)
			{
                if (!element.CanDelete)
					continue;

				if (element is MessageElement && !messages.Contains(((MessageElement)element).Message))
					messages.Add(((MessageElement)element).Message);
			}

			List.BeginUpdates();

			try
			{
				await messages.Delete();
			}
			finally
			{
				List.EndUpdates();
			}
		}

		static async Task Refreshs_RecountCategory(MessagesCategory category)
		{
			if (category == null || category.Guid == null || category.Guid == Guid.Empty)
				return;

			foreach (MessagesContainer messagesContainer in GetContainers())
				await messagesContainer.DoRecountCategory(category);
		}

		async Task DoRecountCategory(MessagesCategory category)
		{
			if (category == null || category.Guid == null || category.Guid == Guid.Empty)
				return;

			if (List == null || List.Elements == null)
				return;

			foreach (IElement element in List.Elements)
			{
				if (element is CategoryElement && ((CategoryElement)element).Category != null)
				{
					if (((CategoryElement)element).Category.Guid == category.Guid)
					{
						((CategoryElement)element).Category = category;
						await List.RefreshElementAsync(element);
					}
				}
			}
		}
			
		static async Task Refreshs_RefreshCategory(MessagesCategory category)
		{
			if (category == null || category.Guid == null || category.Guid == Guid.Empty)
				return;

			foreach (MessagesContainer messagesContainer in GetContainers())
				await messagesContainer.DoRefreshCategory(category);
		}

		async Task DoRefreshCategory(MessagesCategory category)
		{
			if (category == null || category.Guid == null || category.Guid == Guid.Empty)
				return;

			if (List == null || List.Elements == null)
				return;

			foreach (IElement element in List.Elements)
			{
				if (element is CategoryElement && ((CategoryElement)element).Category != null)
				{
					if (((CategoryElement)element).Category.Guid == category.Guid)
					{
						((CategoryElement)element).Category = category;
						await List.RefreshElementAsync(element);
					}
				}
			}
		}

		static async Task Refreshs_RefreshCategoryContents(Guid category)
		{
			if (category == Guid.Empty)
				return;

			foreach (MessagesContainer messagesContainer in GetContainers())
			{
				if (messagesContainer.Category != null && messagesContainer.Category.Guid == category)
					await messagesContainer.List.ReloadElements();
			}
		}

		static async Task Refreshs_RefreshMessage(Message message, List<Guid> showForCategories, List<Guid> showForContactsAndContactPersons)
		{
			if (message == null || message.Guid == null || message.Guid == Guid.Empty)
				return;

			foreach (MessagesContainer messagesContainer in GetContainers())
				await messagesContainer.DoRefreshMessage(message, showForCategories, showForContactsAndContactPersons);
		}

		private async Task DoRefreshMessage(Message message, List<Guid> showForCategories, List<Guid> showForContactsAndContactPersons)
		{
			if (message == null || message.Guid == null || message.Guid == Guid.Empty)
				return;

			if (List == null || List.Elements == null)
				return;

			bool show = contactOrContactPerson != null && contactOrContactPerson.Guid != null ? showForContactsAndContactPersons != null && showForContactsAndContactPersons.Contains((Guid)contactOrContactPerson.Guid) :
				category != null && showForCategories != null && category.Guid != null && showForCategories.Contains((Guid)category.Guid);

			if (show)
			{
				if (!List.ContainsMessage(message))
					await List.AddMessage(message);
				else
					await List.RefreshMessage(message);
			}
			else
			{
				if (List.ContainsMessage(message))
					await List.RemoveMessage(message);
			}
		}

		static async Task Refreshs_MessageMarkedAsRead(Guid message)
		{
			if (message == Guid.Empty)
				return;

			foreach (MessagesContainer messagesContainer in GetContainers())
				await messagesContainer.DoMessageMarkedAsRead(message);
		}

		private async Task DoMessageMarkedAsRead(Guid message)
		{
			if (message == Guid.Empty)
				return;

			if (List == null || List.Elements == null)
				return;

			bool refreshed = false;

			foreach (IElement element in this.List.Elements)
			{
				if (element is MessageElement && ((MessageElement)element).Message != null && ((MessageElement)element).Message.Guid == message)
				{
					refreshed = true;
					((MessageElement)element).Message.Read = true;
					await List.RefreshElementAsync(element);
					break;
				}
			}

			if (refreshed)
				((IElementListContainer)this).EndSelection();
		}

		static async Task Refreshs_MessageMarkedAsUnread(Guid message)
		{
			if (message == Guid.Empty)
				return;

			foreach (MessagesContainer messagesContainer in GetContainers())
				await messagesContainer.DoMessageMarkedAsUnread(message);
		}

		private async Task DoMessageMarkedAsUnread(Guid message)
		{
			if (message == Guid.Empty)
				return;

			if (List == null || List.Elements == null)
				return;

			bool refreshed = false;

			foreach (IElement element in this.List.Elements)
			{
				if (element is MessageElement && ((MessageElement)element).Message != null && ((MessageElement)element).Message.Guid == message)
				{
					refreshed = true;
					((MessageElement)element).Message.Read = false;
					await List.RefreshElementAsync(element);
					break;
				}
			}

			if (refreshed)
				((IElementListContainer)this).EndSelection();
		}

		static async Task Refreshs_RemoveMessage(Guid message)
	{
		if (message == Guid.Empty)
			return;

		foreach (MessagesContainer messagesContainer in GetContainers())
			await messagesContainer.DoRemoveMessage(message);
	}

		private async Task DoRemoveMessage(Guid message)
		{
			if (message == Guid.Empty)
				return;

			if (List == null || List.Elements == null)
				return;

			await List.RemoveMessage(message);
		}

		static async Task Refreshs_AddMessageToCategory(MessageBase message, Guid category)
		{
			if (message == null || message.Guid == null || message.Guid == Guid.Empty)
				return;

			if (category == Guid.Empty)
				return;

			foreach (MessagesContainer messagesContainer in GetContainers())
			{
				if (messagesContainer.Category != null && messagesContainer.Category.Guid != null && messagesContainer.Category.Guid == category)
					await messagesContainer.DoAddMessage(message);
			}
		}

		private async Task DoAddMessage(MessageBase message)
		{
			if (message == null || message.Guid == null || message.Guid == Guid.Empty)
				return;

			if (List == null || List.Elements == null)
				return;

			if (!List.ContainsMessage(message))
				await List.AddMessage(message);
		}

		static async Task Refreshs_RemoveMessageFromCategory(Guid message, Guid category)
		{
			if (message == Guid.Empty)
				return;

			if (category == Guid.Empty)
				return;

			foreach (MessagesContainer messagesContainer in GetContainers())
			{
				if (messagesContainer.Category != null && messagesContainer.Category.Guid != null && messagesContainer.Category.Guid == category)
					await messagesContainer.DoRemoveMessage(message);
			}
		}
	}
}
