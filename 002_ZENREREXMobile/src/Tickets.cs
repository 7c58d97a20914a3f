/*
 * Builds context-menu options for one ticket and for a group of tickets. For one ticket, edit and
 * delete each need a feature flag, the caller's include flag and the ticket's own permission. The
 * reminder, appointment, task and project entries depend only on their feature flags. For a group,
 * the appointment and task entries pass every ticket along as a linked object, so one new item
 * refers to them all. Each entry runs its action only when chosen.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Webkit;
using Android.Graphics;
using Android.Media;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Server;
using ZENREREX.Mobile.Containers;


namespace ZENREREX.Mobile
{
	public static class TicketBase_Extensions
	{
		public static Options GetOptions (this TicketBase ticket, Lists.TicketGroupedList list, bool includeDelete, bool includeEdit)
		{
			Options options = new Options ();

			if (Features.ModifyTickets) {
				if (ticket.CanModify == true) {
					// includeEdit lets a caller hide editing, for example where an edit is already
					// in progress.
					if (includeEdit) {
						options.Add (Localization.GetString ("Edit") + "...", async () => {
							await ticket.Edit ();
						});
					}
				}
			}
			if (Features.AddReminders) {
				options.Add (Localization.GetString ("NewReminder") + "...", async () => {
					await Reminder.New (ticket);
				});
			}
			if (Features.AddAppointments) {
				options.Add (Localization.GetString ("NewAppointment") + "...", async () => {
					await Appointment.New (ticket);
				});
			}
			if (Features.AddTasks) {
				options.Add (Localization.GetString ("NewTask") + "...", async () => {
					// Fully qualified because Task alone would clash with
					// System.Threading.Tasks.Task imported above.
					await ZENREREX.Mobile.Complete.Task.New (ticket);
				});
			}
			if (Features.AddToProjects) {
				options.Add (Localization.GetString ("AssociateProject") + "...", async () => {
					await Project.Add (ticket);
				});
			}
			if (Features.DeleteTickets) {
				// Deletion needs all three conditions; the entry is added with two extra true
				// flags that no other entry here passes.
				if (includeDelete) {
					if (ticket.CanDelete == true) {
						options.Add (Localization.GetString ("Delete") + "...", async () => {
							await ticket.Delete ();
						}, true, true);
					}
				}
			}

			return options;
		}
	}

	public static class Tickets_Extensions
	{
		public static Options GetOptions (this Tickets tickets)
		{
			Options options = new Options ();

			if (Features.AddAppointments) {
				options.Add (Localization.GetString ("NewAppointment") + "...", async () => {
					List<IAppointmentLinkedObject> objects = new List<IAppointmentLinkedObject> ();
					foreach (TicketBase ticket in tickets) {
						objects.Add (ticket);
					}
					await Appointment.New (objects);
				});
			}
			if (Features.AddTasks) {
				options.Add (Localization.GetString ("NewTask") + "...", async () => {
					// Tickets are collected as task-linked objects, so the new task is linked to
					// each selected ticket.
					List<ITaskLinkedObject> objects = new List<ITaskLinkedObject> ();
					foreach (TicketBase ticket in tickets) {
						objects.Add (ticket);
					}
					await ZENREREX.Mobile.Complete.Task.New (objects);
				});
			}

			return options;
		}
	}
}
