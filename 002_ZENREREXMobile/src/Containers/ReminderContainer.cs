using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
	/// <summary>
	/// Details of one reminder; all open instances follow refresh and remove notifications for
	/// the reminder whose Guid matches their own.
	/// </summary>
	public class ReminderContainer : ElementListContainer<ReminderGroupedList>
	{
		private ReminderBase reminder;

		/// <summary>
		/// Subscribed once per type; the handlers reach every open reminder view through
		/// GetContainers.
		/// </summary>
		static ReminderContainer()
		{
			Refreshs.RefreshReminder += RefreshReminder;
			Refreshs.RemoveReminder += RemoveReminder;
		}

		public ReminderContainer(ReminderBase reminder)
		{
			Analytics.TrackEvent(nameof(ReminderContainer), new Dictionary<string, string> { { "reminder", reminder != null ? (reminder.Guid ?? Guid.Empty).ToString() : "null" } });

			this.reminder = reminder;

			Title = Localization.GetString("Reminder");

			DisableSelection = true;
		}

		protected override ReminderGroupedList CreateElementList()
		{
			return new ReminderGroupedList(reminder);
		}

		protected override void SetActions()
		{
			base.SetActions();

			// Edit is offered once the reminder is loaded; a null CanModify counts as false.
			if (List != null && List.Reminder != null && Features.ModifyReminders)
				SetEditAction(HandleEditAction, List.Reminder.CanModify ?? false);
		}

		private async System.Threading.Tasks.Task HandleEditAction()
		{
			await reminder.Edit();
		}

		protected override OptionsMenu.Options GetOptions()
		{
			return List.GetOptions(this);
		}


		private static async System.Threading.Tasks.Task RefreshReminder(Reminder reminder, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
		{
			if (reminder == null || reminder.Guid == null || reminder.Guid.Value == Guid.Empty)
				return;

			foreach (ReminderContainer container in GetContainers())
				await container.DoRefreshReminder(reminder);
		}

		private async System.Threading.Tasks.Task DoRefreshReminder(Reminder reminder)
		{
			if (List == null || List.Elements == null)
				return;

			if (this.reminder != null && this.reminder.Guid == reminder.Guid)
			{
				// Kept first, so a later edit acts on the newest data.
				this.reminder = reminder;
				await List.RefreshReminder(reminder);
			}
		}

		private static async System.Threading.Tasks.Task RemoveReminder(Guid reminder)
		{
			if (reminder == Guid.Empty)
				return;

			foreach (ReminderContainer container in GetContainers())
				await container.DoRemoveReminder(reminder);
		}

		private async System.Threading.Tasks.Task DoRemoveReminder(Guid reminder)
		{
			// A deleted reminder cannot be shown any more, so its view closes.
			if (this.reminder != null && this.reminder.Guid == reminder)
				await Close();
		}
	}
}
