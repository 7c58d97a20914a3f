/*
 * One participant of an appointment: a user or group, a resource, or a contact, stored by type and
 * Guid with an attendance state. Each new participant gets a new Guid.
 */
using System;

using ZENREREX.Core;

namespace ZENREREX.Mobile
{
	public partial class AppointmentParticipant : ObjectBase
	{
		public AppointmentParticipant() : base()
		{
			Guid = System.Guid.NewGuid();
		}

		/// <summary>
		/// participant must not be null. The matching typed property is filled by runtime class,
		/// and a contact is kept only if it is a ContactForList.
		/// </summary>
		public AppointmentParticipant(IAppointmentParticipant participant) : this()
		{
			ParticipantType = participant.Type;
			ParticipantGuid = participant.Guid;
			
			if (participant is UserBase)
				UserOrGroup = (UserBase)participant;
			if (participant is AppointmentsResource)
				Resource = (AppointmentsResource)participant;
			if (participant is ContactBase && participant is ContactForList)
				ContactOrContactPerson = (ContactForList)participant;
		}

		/// <summary>
		/// Not serialized; restored by Appointment.LinkSubEntries.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember()]
		public Appointment Appointment { get; set; }
	
		public AppointmentParticipantTypes? ParticipantType { get; set; }

		public Guid? ParticipantGuid { get; set; }

		public AppointmentParticipantStates? State { get; set; }

		[IgnoreDifference()]
		public UserBase UserOrGroup { get; set; }

		[IgnoreDifference()]
		public ContactForList ContactOrContactPerson { get; set; }
		
		[IgnoreDifference()]
		public AppointmentsResource Resource { get; set; }
	}
}
