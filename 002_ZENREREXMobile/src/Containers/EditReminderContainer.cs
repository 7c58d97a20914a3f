/*
 * Sets up the screen for editing an existing reminder or creating a new one. Each public
 * constructor fills in only its own inputs and passes defaults for the rest. The private
 * constructor logs an analytics event, picks the localized title and stores all four values.
 * CreateElementList later hands these values to EditReminderGroupedList.
 */
using System;

using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
	public class EditReminderContainer : EditElementListContainer<EditReminderGroupedList>
	{
		#region Constructors

		/// <summary>
		/// Edits an existing reminder, so the new-reminder inputs are DateTime.MinValue and null.
		/// </summary>
		public EditReminderContainer(ReminderBase reminder)
			: this(reminder, DateTime.MinValue, null, null)
		{
		}

		/// <summary>
		/// Creates a new reminder, so the reminder is null and the list builds from the given date,
		/// description and linked object.
		/// </summary>
		public EditReminderContainer(DateTime dateTimeForNewReminder, string descriptionForNewReminder, IReminderLinkedObject linkedObjectForNewReminder)
			: this(null, dateTimeForNewReminder, descriptionForNewReminder, linkedObjectForNewReminder)
		{
		}

		EditReminderContainer(ReminderBase reminder, DateTime dateTimeForNewReminder, string descriptionForNewReminder, IReminderLinkedObject linkedObjectForNewReminder)
		{
			// A reminder whose Guid is null is logged as Guid.Empty, not as "null".
			Microsoft.AppCenter.Analytics.Analytics.TrackEvent(nameof(EditReminderContainer), new System.Collections.Generic.Dictionary<string, string> { { "reminder", (reminder == null ? "null" : reminder.Guid.GetValueOrDefault(Guid.Empty).ToString()) } });

			if (reminder == null)
				Title = ZENREREX.Core.Localization.GetString("NewReminder");
			else
				Title = ZENREREX.Core.Localization.GetString("EditReminder");

			// These fields must be set here because CreateElementList reads them when the list is
			// built.
			this.reminder = reminder;
			this.dateTimeForNewReminder = dateTimeForNewReminder;
			this.descriptionForNewReminder = descriptionForNewReminder;
			this.linkedObjectForNewReminder = linkedObjectForNewReminder;
		}

		#endregion

		#region Protected Methods

		protected override EditReminderGroupedList CreateElementList()
		{
			return new EditReminderGroupedList(reminder, dateTimeForNewReminder, descriptionForNewReminder, linkedObjectForNewReminder);
		}

		#endregion

		#region Fields

		private ReminderBase reminder;
		private DateTime dateTimeForNewReminder;
		private string descriptionForNewReminder;
		private IReminderLinkedObject linkedObjectForNewReminder;

		#endregion
	}
}
