/*
 * Shows and maintains the reminders of one contact or contact person. The static constructor
 * subscribes to the global reminder refresh and remove notifications. Their handlers walk every
 * open container from GetContainers and add, refresh or drop rows in each loaded list. The add
 * action creates a reminder for the stored contact, selected rows offer the options of their
 * reminders, and deletion removes each chosen reminder once while the list's updates are
 * bracketed.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
	/// <summary>
	/// The reminders of one contact or contact person, grouped by day.
	/// </summary>
	public class RemindersContainer : ElementListContainer<RemindersList>
	{
		private ContactOrContactPerson contactOrContactPerson;

		/// <summary>
		/// Subscribed once per type; each change is forwarded to every open reminders list.
		/// </summary>
		static RemindersContainer()
		{
			Refreshs.RefreshReminder += RefreshReminder;
			Refreshs.RemoveReminder += RemoveReminder;
		}

		public RemindersContainer(ContactOrContactPerson contactOrContactPerson)
		{
			Analytics.TrackEvent(nameof(RemindersContainer), new Dictionary<string, string> { { "contactOrContactPerson", contactOrContactPerson != null ? (contactOrContactPerson.Guid ?? Guid.Empty).ToString() : "null" } });

			this.contactOrContactPerson = contactOrContactPerson;

			Title = Localization.GetString("Reminders");
		}

		protected override RemindersList CreateElementList()
		{
			return new RemindersList(contactOrContactPerson);
		}

		protected override void SetActions()
		{
			base.SetActions();

			// The add button is left out while the list is in selection mode or when the feature
			// is switched off.
			if (Features.AddReminders && !List.Selecting)
				SetAddAction(HandleAddAction);
		}

		/// <summary>
		/// The new reminder is linked to this contact.
		/// </summary>
		private async System.Threading.Tasks.Task HandleAddAction()
		{
			await Reminder.New(contactOrContactPerson);
		}

		protected override OptionsMenu.Options GetOptionsForSelectedElements()
		{
			OptionsMenu.Options options = base.GetOptionsForSelectedElements();

			List<IElement> selectedElements = List.SelectedElements;
			if (selectedElements.Count > 0)
			{
				if (options == null)
					options = new OptionsMenu.Options();

				// Rows that are not ReminderElement are skipped, so the options cover only the
				// reminders among the selection.
				Reminders reminders = new Reminders();
				foreach (IElement element in selectedElements)
				{
					if (element is ReminderElement)
						reminders.Add(((ReminderElement)element).Reminder);
				}

				OptionsMenu.Options remindersOptions = reminders.GetOptions(List);
				if (remindersOptions != null)
				{
					foreach (OptionsMenu.Option option in remindersOptions)
						options.Add(option);
				}
			}

			return options;
		}

		protected override async System.Threading.Tasks.Task DeleteElements(List<IDeletableElement> elements)
		{
			Reminders reminders = new Reminders();
			foreach (IDeletableElement element in elements)
			{
				// Each reminder is deleted once, even if several rows show it.
				if (element.CanDelete && element is ReminderElement && !reminders.Contains(((ReminderElement)element).Reminder))
					reminders.Add(((ReminderElement)element).Reminder);
			}

			// BeginUpdates and EndUpdates are kept paired: the finally block runs EndUpdates even
			// when Delete throws.
			List.BeginUpdates();
			try
			{
				await reminders.Delete();
			}
			finally
			{
				List.EndUpdates();
			}
		}


		private static async System.Threading.Tasks.Task RefreshReminder(Reminder reminder, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
		{
			// A null reminder or one without a usable Guid is ignored, so the per-container code
			// can rely on the Guid.
			if (reminder == null || reminder.Guid == null || reminder.Guid.Value == Guid.Empty)
				return;

			// Only the contact list of the change is passed on, because a contact's reminder list
			// is decided by the contacts alone.
			foreach (RemindersContainer container in GetContainers())
				await container.DoRefreshReminder(reminder, showForContactsAndContactPersons);
		}

		private async System.Threading.Tasks.Task DoRefreshReminder(Reminder reminder, List<Guid> showForContactsAndContactPersons)
		{
			// A container whose list has not loaded its elements is skipped.
			if (List == null || List.Elements == null)
				return;

			// Example: a reminder shown for contacts A and B is added to or refreshed in A's list;
			// if a later change drops B, B's list removes it. A null contact list or a container
			// without a contact Guid means not shown.
			bool show = contactOrContactPerson != null && contactOrContactPerson.Guid != null && showForContactsAndContactPersons != null && showForContactsAndContactPersons.Contains(contactOrContactPerson.Guid.Value);

			// Added when newly visible, refreshed when already listed, removed when it no longer
			// belongs to this contact.
			if (show)
			{
				if (!List.ContainsReminder(reminder))
					await List.AddReminder(reminder);
				else
					await List.RefreshReminder(reminder);
			}
			else if (List.ContainsReminder(reminder))
			{
				await List.RemoveReminder(reminder);
			}
		}

		private static async System.Threading.Tasks.Task RemoveReminder(Guid reminder)
		{
			if (reminder == Guid.Empty)
				return;

			foreach (RemindersContainer container in GetContainers())
			{
				// Lists not loaded yet are skipped; every loaded list gets the Guid, whether or
				// not it shows that reminder.
				if (container.List != null && container.List.Elements != null)
					await container.List.RemoveReminder(reminder);
			}
		}
	}
}
