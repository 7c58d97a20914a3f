/*
 * Represents a full appointment with its assignment, recurrence, alarms, participants and links,
 * plus static New overloads for starting a new appointment. Every New overload fills in defaults
 * and funnels into the five-argument New, which awaits the NewAppointment handler if one is
 * assigned. Participants and links point back to their appointment only after LinkSubEntries runs,
 * because that back reference is excluded from serialization.
 */
using System;

using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile
{
	public partial class Appointment : AppointmentBase
	{
		/// <summary>
		/// Signature the UI layer implements to open a new appointment prefilled with a time,
		/// assignee, description, participants and linked objects.
		/// </summary>
		public delegate Task NewAppointmentEventHandler(DateTime dateTime, UserBase assignedTo, string description, List<IAppointmentParticipant> participants, List<IAppointmentLinkedObject> linkedObjects);
		/// <summary>
		/// A plain static field, not an event, so assigning a handler replaces any earlier one
		/// instead of adding to it.
		/// </summary>
		public static NewAppointmentEventHandler NewAppointment;

		[ZENREREX.Mobile.Association()]
		public UserBase AssignedTo { get; set; }
		
		[ZENREREX.Mobile.Association()]
		public UserBase CreatedBy { get; set; }

		[ZENREREX.Mobile.Association()]
		public AppointmentsCategory Category { get; set; }

		/// <summary>
		/// Excluded from difference checks, like the other IgnoreDifference members.
		/// </summary>
		[IgnoreDifference()]
		public bool? NotOrganizer { get; set; }

		public string Locality { get; set; }
		
		public string RecurrenceRules { get; set; }
		
		public ReminderForList Reminder { get; set; }

		public List<Alarm> Alarms { get; set; }
		
		public string Notes { get; set; }
		
		public string PersonalNotes { get; set; }

		public List<AppointmentParticipant> Participants { get; set; }

		public List<AppointmentLink> Links { get; set; }

		/// <summary>
		/// A time of exactly 00:00 counts as no end time: an End at 17:30 gives true, one at 00:00
		/// gives false. Seconds are not looked at.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember()]
		public bool HasEndTime { get { return End == null ? false : End.Value.Hour != 0 || End.Value.Minute != 0; }}

		/// <summary>
		/// Turns the stored RecurrenceRules text into display text through Client, not saved with
		/// the data.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember()]
		public string RecurrenceRulesString { get { return Client.GenerateRecurrenceRulesString(RecurrenceRules); }}

		/// <summary>
		/// Call after loading an appointment, since the Appointment back reference on each
		/// participant and link is not serialized and stays null until set here. Null lists are
		/// skipped.
		/// </summary>
		public void LinkSubEntries()
		{
			if (Participants != null)
				foreach (AppointmentParticipant participant in Participants)
					participant.Appointment = this;

			if (Links != null)
				foreach (AppointmentLink link in Links)
					link.Appointment = this;
		}

		/// <summary>
		/// Overloads without a dateTime pass DateTime.MinValue; those without an assignee pass
		/// Client.User.
		/// </summary>
		public static async Task New()
		{
			await New(DateTime.MinValue, Client.User);
		}
		
		public static async Task New(DateTime dateTime)
		{
			await New(dateTime, Client.User);
		}

		public static async Task New(IAppointmentParticipant participant)
		{
			// A single participant is wrapped in a one-item list, or passed as null when missing;
			// Client.User is then filled in by the list overload.
			await New(DateTime.MinValue, participant != null ? new List<IAppointmentParticipant>() { participant } : null);
		}

		public static async Task New(DateTime dateTime, IAppointmentParticipant participant)
		{
			await New(dateTime, participant != null ? new List<IAppointmentParticipant>() { participant } : null);
		}

		public static async Task New(List<IAppointmentParticipant> participants)
		{
			await New(DateTime.MinValue, Client.User, participants);
		}
		
		public static async Task New(DateTime dateTime, List<IAppointmentParticipant> participants)
		{
			await New(dateTime, Client.User, participants);
		}

		public static async Task New(UserBase assignedTo)
		{
			// No description, participants or linked objects are given, so null is passed for
			// each.
			await New(DateTime.MinValue, assignedTo, null, null, null);
		}
		
		public static async Task New(DateTime dateTime, UserBase assignedTo)
		{
			await New(dateTime, assignedTo, null, null, null);
		}

		public static async Task New(UserBase assignedTo, IAppointmentParticipant participant)
		{
			await New(DateTime.MinValue, assignedTo, participant != null ? new List<IAppointmentParticipant>() { participant } : null);
		}

		public static async Task New(DateTime dateTime, UserBase assignedTo, IAppointmentParticipant participant)
		{
			await New(dateTime, assignedTo, participant != null ? new List<IAppointmentParticipant>() { participant } : null);
		}

		public static async Task New(UserBase assignedTo, List<IAppointmentParticipant> participants)
		{
			await New(DateTime.MinValue, assignedTo, null, participants, null);
		}
		
		public static async Task New(DateTime dateTime, UserBase assignedTo, List<IAppointmentParticipant> participants)
		{
			await New(dateTime, assignedTo, null, participants, null);
		}

		public static async Task New(string description)
		{
			await New(DateTime.MinValue, Client.User, description);
		}
		
		public static async Task New(DateTime dateTime, string description)
		{
			await New(dateTime, Client.User, description);
		}

		public static async Task New(UserBase assignedTo, string description)
		{
			await New(DateTime.MinValue, assignedTo, description, null, null);
		}
		
		public static async Task New(DateTime dateTime, UserBase assignedTo, string description)
		{
			await New(dateTime, assignedTo, description, null, null);
		}

		public static async Task New(IAppointmentLinkedObject linkedObject)
		{
			// Passes through the single-linked-object overload below, which wraps the object in a
			// list.
			await New(DateTime.MinValue, Client.User, linkedObject);
		}

		public static async Task New(DateTime dateTime, IAppointmentLinkedObject linkedObject)
		{
			await New(dateTime, Client.User, linkedObject);
		}

		public static async Task New(UserBase assignedTo, IAppointmentLinkedObject linkedObject)
		{
			// A null linkedObject becomes a null list rather than a list holding null.
			await New(DateTime.MinValue, assignedTo, null, null, linkedObject != null ? new List<IAppointmentLinkedObject>() { linkedObject } : null);
		}

		public static async Task New(DateTime dateTime, UserBase assignedTo, IAppointmentLinkedObject linkedObject)
		{
			await New(dateTime, assignedTo, null, null, linkedObject != null ? new List<IAppointmentLinkedObject>() { linkedObject } : null);
		}

		public static async Task New(List<IAppointmentLinkedObject> linkedObjects)
		{
			await New(DateTime.MinValue, Client.User, linkedObjects);
		}
		
		public static async Task New(DateTime dateTime, List<IAppointmentLinkedObject> linkedObjects)
		{
			await New(dateTime, Client.User, linkedObjects);
		}

		public static async Task New(UserBase assignedTo, List<IAppointmentLinkedObject> linkedObjects)
		{
			await New(DateTime.MinValue, assignedTo, null, null, linkedObjects);
		}
		
		public static async Task New(DateTime dateTime, UserBase assignedTo, List<IAppointmentLinkedObject> linkedObjects)
		{
			await New(dateTime, assignedTo, null, null, linkedObjects);
		}

		public static async Task New(string description, IAppointmentLinkedObject linkedObject)
		{
			// Passes through the overload that takes dateTime, assignee, description and one
			// linked object.
			await New(DateTime.MinValue, Client.User, description, linkedObject);
		}
		
		public static async Task New(DateTime dateTime, string description, IAppointmentLinkedObject linkedObject)
		{
			await New(dateTime, Client.User, description, linkedObject);
		}
		
		public static async Task New(UserBase assignedTo, string description, IAppointmentLinkedObject linkedObject)
		{
			await New(DateTime.MinValue, assignedTo, description, null, linkedObject != null ? new List<IAppointmentLinkedObject>() { linkedObject } : null);
		}
		
		public static async Task New(DateTime dateTime, UserBase assignedTo, string description, IAppointmentLinkedObject linkedObject)
		{
			await New(dateTime, assignedTo, description, null, linkedObject != null ? new List<IAppointmentLinkedObject>() { linkedObject } : null);
		}
		
		public static async Task New(string description, List<IAppointmentLinkedObject> linkedObjects)
		{
			// The participants argument is passed as null to select the five-argument overload.
			await New(DateTime.MinValue, Client.User, description, null, linkedObjects);
		}
		
		public static async Task New(DateTime dateTime, string description, List<IAppointmentLinkedObject> linkedObjects)
		{
			await New(dateTime, Client.User, description, null, linkedObjects);
		}
		
		public static async Task New(UserBase assignedTo, string description, List<IAppointmentParticipant> participants, List<IAppointmentLinkedObject> linkedObjects)
		{
			await New(DateTime.MinValue, assignedTo, description, participants, linkedObjects);
		}
		
		/// <summary>
		/// Final target of every overload. With no handler assigned the call completes without
		/// doing anything.
		/// </summary>
		public static async Task New(DateTime dateTime, UserBase assignedTo, string description, List<IAppointmentParticipant> participants, List<IAppointmentLinkedObject> linkedObjects)
		{
			if (NewAppointment != null)
				await NewAppointment(dateTime, assignedTo, description, participants, linkedObjects);
		}
	}
}
