/*
 * Hosts the appointment editing form. Each constructor records either an existing appointment or
 * seed values for a new one, logs an analytics event and sets the title. The base class later
 * calls CreateElementList, which hands every stored value to EditAppointmentGroupedList. Cancel,
 * done and save come from EditElementListContainer, and this class adds an add action whose menu
 * entries call handlers on the list.
 */
using Android.Content;
using ZENREREX.Core;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Lists;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZENREREX.Mobile.Containers
{
	public class EditAppointmentContainer : EditElementListContainer<EditAppointmentGroupedList>
	{
		/// <summary>
		/// When null, a new appointment is being created and the seed fields below are used; the
		/// editing constructor leaves them at DateTime.MinValue and null.
		/// </summary>
		private AppointmentBase appointment;
		private DateTime dateTimeForNewAppointment;
		private UserBase assignedToForNewAppointment;
		private string descriptionForNewAppointment;
		private List<IAppointmentParticipant> participantsForNewAppointment;
		private List<IAppointmentLinkedObject> linkedObjectsForNewAppointment;

		public EditAppointmentContainer(AppointmentBase appointment) : this(appointment, DateTime.MinValue, null, null, null, null) { }
		public EditAppointmentContainer(DateTime dateTimeForNewAppointment, UserBase assignedToForNewAppointment, string descriptionForNewAppointment, List<IAppointmentParticipant> participantsForNewAppointment, List<IAppointmentLinkedObject> linkedObjectsForNewAppointment) :
			this(null, dateTimeForNewAppointment, assignedToForNewAppointment, descriptionForNewAppointment, participantsForNewAppointment, linkedObjectsForNewAppointment) { }

		/// <summary>
		/// Both public constructors end up here, so tracking, the title and field storage happen in
		/// one place.
		/// </summary>
		private EditAppointmentContainer(AppointmentBase appointment, DateTime dateTimeForNewAppointment, UserBase assignedToForNewAppointment, string descriptionForNewAppointment, List<IAppointmentParticipant> participantsForNewAppointment, List<IAppointmentLinkedObject> linkedObjectsForNewAppointment)
		{
			// Logs the appointment's Guid, or "null" for a new appointment; an appointment without
			// a Guid logs the default Guid's string.
			Analytics.TrackEvent(nameof(EditAppointmentContainer), new Dictionary<string, string> {
				{ nameof(appointment), appointment?.Guid.GetValueOrDefault().ToString() ?? "null" }
			});

			if (appointment == null)
				Title = Localization.GetString("NewAppointment");
			else
				Title = Localization.GetString("EditAppointment");

			this.appointment = appointment;
			this.dateTimeForNewAppointment = dateTimeForNewAppointment;
			this.assignedToForNewAppointment = assignedToForNewAppointment;
			this.descriptionForNewAppointment = descriptionForNewAppointment;
			this.participantsForNewAppointment = participantsForNewAppointment;
			this.linkedObjectsForNewAppointment = linkedObjectsForNewAppointment;
		}

		/// <summary>
		/// Values are passed through unchanged, so the list decides how the seeds shape a new
		/// appointment.
		/// </summary>
		protected override EditAppointmentGroupedList CreateElementList() => new EditAppointmentGroupedList(appointment, dateTimeForNewAppointment, assignedToForNewAppointment, descriptionForNewAppointment, participantsForNewAppointment, linkedObjectsForNewAppointment);

		protected override void SetActions()
		{
			base.SetActions();

			// The base call runs first so that cancel and done are registered before the add
			// action is set.
			SetAddAction(new Func<Task>(HandleAddAction));
		}

		private async Task HandleAddAction()
		{
			// add user group or resource or contact or contact person

			var options = new Options
			{
				{ $"{Localization.GetString("UserGroupOrResource")}...", List.HandleAddUserGroupOrResourceAction },
				{ $"{Localization.GetString("ContactOrContactPerson")}...", List.HandleAddContactOrContactPersonAction }
			};

			// The menu is shown through Task.Run, off the calling thread; the chosen entry runs
			// its handler on List.
			await Task.Run(() => ShowOptionsMenuForAction(options));
		}
	}
}
