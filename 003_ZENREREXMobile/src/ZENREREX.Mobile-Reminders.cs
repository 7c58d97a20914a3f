/*
 * Runs batch actions on a list of reminders. Each action gathers the Guids of the reminders it
 * holds and sends one request of the matching kind through Client.PostOrGetAsync. Only when the
 * response reports Ok does it ask Refreshs to refresh or remove each affected reminder locally.
 * Reminders whose Guid is null are left out of both the request and the local update. An empty
 * list returns false before contacting the server, and a response that is not Ok returns false
 * with no local change.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile
	{
	public class Reminders : List<ReminderBase>
		{
		public Reminders()
			: base()
			{
			}

		public async Task<bool> Advance()
			{
			// An empty list gives false and sends no request.
			if (Count == 0)
				return false;

			List<Guid> guids = new List<Guid>();
			foreach (Mobile.ReminderBase reminder in this)
				{
				if (reminder.Guid != null)
					guids.Add((Guid)reminder.Guid);
				}

			Server.RemindersActionsResponse response = await Client.PostOrGetAsync<Server.RemindersActionsResponse>(new Mobile.Server.RemindersActionsRequest() {Kind = Server.RemindersActionsRequestKinds.Advance, Guids = guids});
			if (response.Ok)
				{
				foreach (Mobile.ReminderBase reminder in this)
					{
					if (reminder.Guid != null)
						{
						// Advanced birthday reminders are removed from local views. Every other
						// reminder with a Guid is refreshed in place.
						if (reminder.IsBirthday == true)
							await Refreshs.InvokeRemoveReminder((Guid)reminder.Guid);
						else
							await Refreshs.InvokeRefreshReminder((Guid)reminder.Guid);
						}
					}

				return true;
				}
			else
				return false;			
			}

		/// <summary>
		/// Hides birthday reminders without asking the user, and leaves non-birthday reminders
		/// untouched.
		/// </summary>
		public async Task<bool> HideBirthdays()
			{
			if (Count == 0)
				return false;

			List<Guid> guids = new List<Guid>();
			foreach (Mobile.ReminderBase reminder in this)
				{
				// Only reminders with IsBirthday == true take part; a null IsBirthday counts as
				// not a birthday. If no birthday reminder has a Guid, the request still goes out
				// with an empty Guid list.
				if (reminder.IsBirthday == true)
					{
					if (reminder.Guid != null)
						guids.Add((Guid)reminder.Guid);
					}
				}

			Server.RemindersActionsResponse response = await Client.PostOrGetAsync<Server.RemindersActionsResponse>(new Mobile.Server.RemindersActionsRequest() {Kind = Server.RemindersActionsRequestKinds.HideBirthdays, Guids = guids});
			if (response.Ok)
				{
				foreach (Mobile.ReminderBase reminder in this)
					{
					if (reminder.IsBirthday == true)
						{
						if (reminder.Guid != null)
							await Refreshs.InvokeRemoveReminder((Guid)reminder.Guid);
						}
					}

				return true;
				}
			else
				return false;			
			}

		public async Task<bool> Delete()
			{
			if (Count == 0)
				return false;

			List<Guid> guids = new List<Guid>();
			foreach (Mobile.ReminderBase reminder in this)
				{
				if (reminder.Guid != null)
					guids.Add((Guid)reminder.Guid);
				}

			bool deleteConfirmed;
			string header, message;
			// Picks the singular texts for exactly one reminder and the plural texts otherwise.
			// Count here includes reminders with a null Guid.
			if (Count == 1)
				{
				header = Localization.GetString((System.Reflection.Assembly)null, "DeleteReminder");
				message = Localization.GetString((System.Reflection.Assembly)null, "ConfirmDeleteReminder");
				}
			else
				{
				header = Localization.GetString((System.Reflection.Assembly)null, "DeleteReminders");
				message = Localization.GetString((System.Reflection.Assembly)null, "ConfirmDeleteReminders");
				}
			if (await MessageDialog.Show(header, message, MessageDialog.DialogButtons.OkCancel) == MessageDialog.DialogResult.Ok)
				deleteConfirmed = true;
			else
				deleteConfirmed = false;
			// Cancelling the dialog returns false before any request is sent.
			if (deleteConfirmed == true)
				{
				Server.RemindersActionsResponse response = await Client.PostOrGetAsync<Server.RemindersActionsResponse>(new Mobile.Server.RemindersActionsRequest() {Kind = Server.RemindersActionsRequestKinds.Delete, Guids = guids});
				if (response.Ok)
					{
					foreach (Mobile.ReminderBase reminder in this)
						{
						if (reminder.Guid != null)
							await Refreshs.InvokeRemoveReminder((Guid)reminder.Guid);
						}

					return true;
					}
				else
					return false;			
				}
			else
				return false;
			}
		}
	}
