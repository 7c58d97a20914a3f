/*
 * Shows one appointment as a non-selectable grouped list and keeps it in step with app-wide
 * appointment notifications. The static constructor subscribes two static handlers. Each handler
 * drops ids that cannot be matched, then forwards to every container returned by GetContainers.
 * Each container compares the Guid with its own appointment: it refreshes its list, or closes when
 * the appointment is done or removed. The edit action is offered only when the list holds an
 * appointment and modifying appointments is enabled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;

using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
	public class AppointmentContainer : ElementListContainer<Lists.AppointmentGroupedList>
	{
		#region Constructors

		private AppointmentBase appointment;

		/// <summary>
		/// Runs once for the type, so the two handlers are added only once however many containers
		/// are created; they reach instances through GetContainers.
		/// </summary>
		static AppointmentContainer()
		{
			Refreshs.RefreshAppointment += RefreshAppointment;
			Refreshs.RemoveAppointment += RemoveAppointment;
		}

		public AppointmentContainer(AppointmentBase appointment)
		{
			// A null appointment is logged as "null" and a null Guid as Guid.Empty, so tracking
			// never dereferences missing data.
			Analytics.TrackEvent("AppointmentContainer", new Dictionary<string, string> { { "appointment", appointment == null ? "null" : $"{appointment.Guid ?? Guid.Empty}" } });

			this.appointment = appointment;

			Title = Localization.GetString("Appointment");

			DisableSelection = true;
		}

		public AppointmentBase Appointment => appointment;

		#endregion Constructors

		#region Methods

		protected override AppointmentGroupedList CreateElementList()
		{
			return new AppointmentGroupedList(appointment);
		}

		protected override void SetActions()
		{
			base.SetActions();

			// CanModify is nullable; null is treated as not modifiable and is passed as the edit
			// action's enabled state.
			if (List != null && List.Appointment != null && Features.ModifyAppointments)
			{ SetEditAction(HandleEditAction, ((AppointmentBase)List.Appointment).CanModify ?? false); }
		}

		private async Task HandleEditAction()
		{
			// Uses the field, which DoRefreshAppointment may have swapped for a newer instance of
			// the same appointment.
			await appointment.Edit();
		}

		protected override Options GetOptions() { return List.GetOptions(this); }

		#endregion Methods

		#region Refreshs

		private static async Task RefreshAppointment(Appointment appointment, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons, List<Guid> showForResources)
		{
			// Appointments without a real Guid cannot be matched to a container, so nothing is
			// forwarded; containers are awaited one after another.
			if (appointment == null || !appointment.Guid.HasValue || appointment.Guid.Value == Guid.Empty) { return; }
			foreach (AppointmentContainer list in GetContainers()) { await list.DoRefreshAppointment(appointment); }
		}

		private async Task DoRefreshAppointment(Appointment appointment)
		{
			if (appointment == null || !appointment.Guid.HasValue || appointment.Guid.Value == Guid.Empty) { return; }
			if (List == null || List.Elements == null) { return; }
			// Only the container showing the same Guid reacts. The field is replaced first so
			// later edits use the new data; Done == true closes the view, while false or null
			// refreshes the list.
			if (this.appointment != null && this.appointment.Guid == appointment.Guid)
			{
				this.appointment = appointment;
				if (appointment.Done == true) { await Close(); }
				else { await List.RefreshAppointment(appointment); }
			}
		}

		private static async Task RemoveAppointment(Guid appointment)
		{
			if (appointment == Guid.Empty) { return; }
			foreach (AppointmentContainer list in GetContainers()) { await list.DoRemoveAppointment(appointment); }
		}

		private async Task DoRemoveAppointment(Guid appointment)
		{
			if (appointment == Guid.Empty) { return; }
			// A removed appointment closes only the container whose appointment has that Guid.
			if (this.appointment != null && this.appointment.Guid == appointment) { await Close(); }
		}

		#endregion Refreshs
	}
}
