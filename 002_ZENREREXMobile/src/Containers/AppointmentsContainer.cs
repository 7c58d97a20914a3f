/*
 * Shows the open appointments of one contact or contact person and keeps every open instance in
 * step with appointment changes. Static handlers, subscribed once for the type, get refresh and
 * remove notices and pass them to each container from GetContainers. Each instance then adds,
 * refreshes or removes the appointment in its own list. Selection options and deletion both work
 * on the Appointment objects behind the selected rows.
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
	/// The open appointments of one contact or contact person.
	/// </summary>
	public class AppointmentsContainer : ElementListContainer<AppointmentsList>
	{
		private ContactOrContactPerson contactOrContactPerson;

		/// <summary>
		/// Subscribed once per type; each change is forwarded to every open appointments list.
		/// </summary>
		static AppointmentsContainer()
		{
			Refreshs.RefreshAppointment += RefreshAppointment;
			Refreshs.RemoveAppointment += RemoveAppointment;
		}

		public AppointmentsContainer(ContactOrContactPerson contactOrContactPerson)
		{
			// A null contact is logged as the text null, and a contact without a Guid as the empty
			// Guid.
			Analytics.TrackEvent(nameof(AppointmentsContainer), new Dictionary<string, string> { { "contactOrContactPerson", contactOrContactPerson != null ? (contactOrContactPerson.Guid ?? Guid.Empty).ToString() : "null" } });

			this.contactOrContactPerson = contactOrContactPerson;

			Title = Localization.GetString("Appointments");
		}

		protected override AppointmentsList CreateElementList()
		{
			return new AppointmentsList(contactOrContactPerson);
		}

		protected override void SetActions()
		{
			base.SetActions();

			if (Features.AddAppointments && !List.Selecting)
				SetAddAction(HandleAddAction);
		}

		/// <summary>
		/// The contact takes part in the new appointment.
		/// </summary>
		private async System.Threading.Tasks.Task HandleAddAction()
		{
			await Appointment.New(contactOrContactPerson);
		}

		protected override OptionsMenu.Options GetOptionsForSelectedElements()
		{
			OptionsMenu.Options options = base.GetOptionsForSelectedElements();

			List<IElement> selectedElements = List.SelectedElements;
			if (selectedElements.Count > 0)
			{
				// The base may return null; a new options list is made only when rows are
				// selected, so with no selection null can still come back.
				if (options == null)
					options = new OptionsMenu.Options();

				Appointments appointments = new Appointments();
				foreach (IElement element in selectedElements)
				{
					// Rows that are not appointment rows are skipped, so the appointment options
					// act only on appointments.
					if (element is AppointmentElement)
						appointments.Add(((AppointmentElement)element).Appointment);
				}

				// The appointments' own options are added after the base options.
				OptionsMenu.Options appointmentsOptions = appointments.GetOptions(List);
				if (appointmentsOptions != null)
				{
					foreach (OptionsMenu.Option option in appointmentsOptions)
						options.Add(option);
				}
			}

			return options;
		}

		protected override async System.Threading.Tasks.Task DeleteElements(List<IDeletableElement> elements)
		{
			Appointments appointments = new Appointments();
			foreach (IDeletableElement element in elements)
			{
				// Each appointment is deleted once, even if several rows show it.
				if (element.CanDelete && element is AppointmentElement && !appointments.Contains(((AppointmentElement)element).Appointment))
					appointments.Add(((AppointmentElement)element).Appointment);
			}

			// The deletion is wrapped in BeginUpdates and EndUpdates, and finally makes EndUpdates
			// run even when Delete throws.
			List.BeginUpdates();
			try
			{
				await appointments.Delete();
			}
			finally
			{
				List.EndUpdates();
			}
		}


		private static async System.Threading.Tasks.Task RefreshAppointment(Appointment appointment, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons, List<Guid> showForResources)
		{
			// A null appointment, or one with a missing or empty Guid, is ignored by every
			// container.
			if (appointment == null || appointment.Guid == null || appointment.Guid.Value == Guid.Empty)
				return;

			// Containers are updated one after another; each list update is awaited before the
			// next container starts.
			foreach (AppointmentsContainer container in GetContainers())
				await container.DoRefreshAppointment(appointment, showForContactsAndContactPersons);
		}

		private async System.Threading.Tasks.Task DoRefreshAppointment(Appointment appointment, List<Guid> showForContactsAndContactPersons)
		{
			// A container whose list is not created or not loaded yet is skipped.
			if (List == null || List.Elements == null)
				return;

			// The list holds only appointments that are not done, so a done one leaves it.
			bool show = appointment.Done != true && contactOrContactPerson != null && contactOrContactPerson.Guid != null && showForContactsAndContactPersons != null && showForContactsAndContactPersons.Contains(contactOrContactPerson.Guid.Value);

			// Example: an open appointment whose list of contacts holds this contact's Guid is
			// added when missing and refreshed when present. The same appointment once it is done,
			// or once it no longer lists this contact, is removed if the list has it.
			if (show)
			{
				if (!List.ContainsAppointment(appointment))
					await List.AddAppointment(appointment);
				else
					await List.RefreshAppointment(appointment);
			}
			else if (List.ContainsAppointment(appointment))
			{
				await List.RemoveAppointment(appointment);
			}
		}

		private static async System.Threading.Tasks.Task RemoveAppointment(Guid appointment)
		{
			// The empty Guid names no appointment, so it is ignored.
			if (appointment == Guid.Empty)
				return;

			foreach (AppointmentsContainer container in GetContainers())
			{
				if (container.List != null && container.List.Elements != null)
					await container.List.RemoveAppointment(appointment);
			}
		}
	}
}
