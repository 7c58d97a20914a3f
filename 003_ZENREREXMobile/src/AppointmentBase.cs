/*
 * Shared base for full and list appointments: schedule fields, per-user state flags, and the type
 * and Guid the reminder, task and project link interfaces read. Show, Edit and New-style actions
 * go out through static events, while MarkAsDone, MarkAsNotDone, ChangeState and Delete wrap this
 * single appointment in an Appointments collection and await that collection's result. HasAlarms
 * and IsRecurring prefer the flags of an AppointmentForList and otherwise inspect a full
 * Appointment. TextForElement builds the line shown in lists from dates, times, assignee, subject,
 * type and participant state.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Linq;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile
{
	public partial class AppointmentBase : ObjectWithImageBase, IReminderLinkedObject, ITaskLinkedObject, IProjectLinkedObject
	{
		/// <summary>
		/// Raised by Show; showForElement is passed through, and is null from the parameterless
		/// Show.
		/// </summary>
		public delegate Task ShowAppointmentEventHandler(AppointmentBase appointment, IElement showForElement);
		public static event ShowAppointmentEventHandler ShowAppointment;

		/// <summary>
		/// Raised by Edit with this appointment.
		/// </summary>
		public delegate Task EditAppointmentEventHandler(AppointmentBase appointment);
		public static event EditAppointmentEventHandler EditAppointment;
		
		public AppointmentTypes? Type { get; set; }
		
		public bool? AllDay { get; set; }

		public TimeSpan? TravelTime { get; set; }
		
		public DateTime? Start { get; set; }
		
		public DateTime? End { get; set; }

		public bool? Done { get; set; }
		
		public string Subject { get; set; }

		[IgnoreDifference()]
		public string Color { get; set; }

		[IgnoreDifference()]
		public bool? IsVirtual { get; set; }
		
		[IgnoreDifference()]
		public bool? IsPrivate { get; set; }
		
		[IgnoreDifference()]
		public AppointmentParticipantStates? State { get; set; }

		[IgnoreDifference()]
		public bool? IsAffectedUser { get; set; }
		
		[IgnoreDifference()]
		public AppointmentParticipantStates? StateOfUser { get; set; }

		[IgnoreDifference()]
		public bool? CanModify { get; set; }
		
		[IgnoreDifference()]
		public bool? CanDelete { get; set; }

		[System.Runtime.Serialization.IgnoreDataMember()]
		public bool HasStartTime { get { return Start == null ? false : Start.Value.Hour != 0 || Start.Value.Minute != 0; }}

		[System.Runtime.Serialization.IgnoreDataMember()]
		public bool HasAlarms
		{
			get
			{
				// A list row answers from its own flag when that flag is set.
				if (this is AppointmentForList && (this as AppointmentForList).HasAlarms != null)
					return (this as AppointmentForList).HasAlarms.Value;

				// A full appointment has alarms when at least one non-null alarm has Reminded null
				// or false; alarms already reminded do not count.
				if (this is Appointment && (this as Appointment).Alarms != null && (this as Appointment).Alarms.Count > 0)
					foreach (Alarm alarm in (this as Appointment).Alarms)
						if (alarm != null && (alarm.Reminded == null || alarm.Reminded.Value == false))
							return true;

				return false;
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember()]
		public bool IsRecurring
		{
			get
			{
				// A list row's own flag wins; otherwise RecurrenceRules must hold text after
				// trimming.
				if (this is AppointmentForList && (this as AppointmentForList).IsRecurring != null)
					return (this as AppointmentForList).IsRecurring.Value;

				if (this is Appointment && (this as Appointment).RecurrenceRules != null &&  Text.Trim((this as Appointment).RecurrenceRules).Length > 0)
					return true;

				return false;
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember()]
		ReminderLinkedObjectTypes IReminderLinkedObject.Type { get { return ReminderLinkedObjectTypes.Appointment; }}
		
		[System.Runtime.Serialization.IgnoreDataMember()]
		Guid IReminderLinkedObject.Guid { get { return Guid == null ? System.Guid.Empty : Guid.Value; }}

		[System.Runtime.Serialization.IgnoreDataMember()]
		TaskLinkedObjectTypes ITaskLinkedObject.Type { get { return TaskLinkedObjectTypes.Appointment; }}
		
		[System.Runtime.Serialization.IgnoreDataMember()]
		Guid ITaskLinkedObject.Guid { get { return Guid == null ? System.Guid.Empty : Guid.Value; }}

		[System.Runtime.Serialization.IgnoreDataMember()]
		ProjectLinkedObjectTypes IProjectLinkedObject.Type { get { return ProjectLinkedObjectTypes.Appointment; }}
		
		[System.Runtime.Serialization.IgnoreDataMember()]
		Guid IProjectLinkedObject.Guid { get { return Guid == null ? System.Guid.Empty : Guid.Value; }}

		public async Task Show()
		{
			await Show(null);
		}

		public async Task Show(IElement showForElement)
		{
			if (ShowAppointment != null)
				await ShowAppointment(this, showForElement);
		}

		public async Task Edit()
		{
			if (EditAppointment != null)
				await EditAppointment(this);
		}

		/// <summary>
		/// The collection does the work; this returns its result.
		/// </summary>
		public async Task<bool> MarkAsDone()
		{
			Appointments appointments = new Appointments();
			appointments.Add(this);
			return await appointments.MarkAsDone();
		}

		public async Task<bool> MarkAsNotDone()
		{
			Appointments appointments = new Appointments();
			appointments.Add(this);
			return await appointments.MarkAsNotDone();
		}

		public async Task<bool> ChangeState(AppointmentParticipantStates state)
		{
			Appointments appointments = new Appointments();
			appointments.Add(this);
			return await appointments.ChangeState(state);
		}

		public async Task<bool> Delete()
		{
			Appointments appointments = new Appointments();
			appointments.Add(this);
			return await appointments.Delete();
		}

		public override string ToString()
		{
			return ToString(false);
		}

		/// <summary>
		/// A start with a time gets the time from Text.TimeToString and ": " before the trimmed
		/// subject; otherwise only the subject is returned.
		/// </summary>
		public string ToString(bool includeTime)
		{
			if (HasStartTime)
				return Text.TimeToString(Start.Value) + ": " + Text.Trim(Subject);

			return Text.Trim(Subject);
		}

		[System.Runtime.Serialization.IgnoreDataMember()]
		public string TextForElement
		{
			get
			{	
				// Only a full Appointment gets the built text; other kinds return Subject
				// untrimmed.
				if (this is Appointment)
				{
					Appointment appointment = this as Appointment;
					
					StringBuilder description = new StringBuilder(String.Empty, 128);
					
					// Missing Start or End count as DateTime default values. When End falls on a
					// later calendar day, the start date opens the text.
					if (appointment.End.GetValueOrDefault().Date > appointment.Start.GetValueOrDefault().Date)
						description.Append(Text.DateToString(appointment.Start.GetValueOrDefault(), true));

					if (appointment.End.GetValueOrDefault().Date > appointment.Start.GetValueOrDefault().Date)
					{
						// A timed multi-day entry reads "start date start time-end date end time".
						if (appointment.AllDay.GetValueOrDefault() == false)
						{
							description.Append(' ');
							description.Append(appointment.Start.GetValueOrDefault().ToShortTimeString());
							description.Append('-');
							description.Append(Text.DateToString(appointment.End.GetValueOrDefault(), true));
							description.Append(' ');
							description.Append(appointment.End.GetValueOrDefault().ToShortTimeString());
						}
						else
						{
							// An all-day multi-day entry reads "start date-end date", with no
							// times.
							description.Append('-');
							description.Append(Text.DateToString(appointment.End.GetValueOrDefault(), true));
						}
					}
					else if (appointment.AllDay.GetValueOrDefault() == false)
					{
						// Same-day timed entries show "start-end", or just the start time when End
						// is not after Start. Same-day all-day entries add no time text.
						if (appointment.End.GetValueOrDefault() > appointment.Start.GetValueOrDefault())
						{
							description.Append(appointment.Start.GetValueOrDefault().ToShortTimeString());
							description.Append('-');
							description.Append(appointment.End.GetValueOrDefault().ToShortTimeString());
						}
						else
							description.Append(appointment.Start.GetValueOrDefault().ToShortTimeString());
					}

					// ": " is added only after date or time text, so an all-day same-day entry
					// starts with the subject.
					if (description.Length > 0)
						description.Append(": ");

					// The assignee's name is shown only when it is someone other than the
					// signed-in user.
					if (appointment.AssignedTo != null && appointment.AssignedTo.Guid != null && appointment.AssignedTo.Guid.Value != Client.User.Guid)
					{
						description.Append(appointment.AssignedTo.ToString());
						description.Append(": ");
					}
					
					description.Append(Text.Trim(appointment.Subject));
					// Tentative and Free get a localized suffix in parentheses; other types get
					// none.
					switch (appointment.Type.GetValueOrDefault())
					{
						case AppointmentTypes.Tentative:
							description.Append(" (");
							description.Append(Localization.GetString(null, "Appointment.Tentative"));
							description.Append(")");
							break;
						case AppointmentTypes.Free:
							description.Append(" (");
							description.Append(Localization.GetString(null, "Appointment.Free"));
							description.Append(")");
							break;
					}

					// Conditional, declined and unconfirmed states are put in front, after the
					// rest is built. Example: a declined same-day 09:00 to 10:00 appointment with
					// subject "Call" gives "<Declined text>: 09:00-10:00: Call", with times shown
					// in the current culture's short time format.
					if (appointment.State != null && appointment.State != AppointmentParticipantStates.Accepted)
						switch (appointment.State.Value)
						{
							case AppointmentParticipantStates.AcceptedConditionally:
								if (description.Length > 0)
									description.Insert(0, ": ");
								
								description.Insert(0, Localization.GetString(null, "Appointment.StateAcceptedConditionally"));
								break;
							case AppointmentParticipantStates.Declined:
								if (description.Length > 0)
									description.Insert(0, ": ");
								
								description.Insert(0, Localization.GetString(null, "Appointment.StateDeclined"));
								break;
							case AppointmentParticipantStates.Unconfirmed:
								if (description.Length > 0)
									description.Insert(0, ": ");
								
								description.Insert(0, Localization.GetString(null, "Appointment.StateUnconfirmed"));
								break;
						}

					return description.ToString();
				}

				return Subject;
			}
		}
	}
}
