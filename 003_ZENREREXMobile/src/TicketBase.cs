/*
 * Ticket model shared by the list and detail types, holding a number, a time and a text. It
 * reports itself as a ticket to the reminder, appointment, task and project link interfaces.
 * Showing and editing are handed to whatever handlers subscribe to the static ShowTicket and
 * EditTicket events. Deleting one ticket goes through the Tickets collection, so it uses the same
 * confirmation dialog and server request as deleting several.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace ZENREREX.Mobile
{
	public class TicketBase: ObjectWithImageBase, IReminderLinkedObject, IAppointmentLinkedObject, ITaskLinkedObject, IProjectLinkedObject
	{
		public string TicketNo { get; set; }
		public DateTime? DateTime { get; set; }
		public string Text { get; set; }
		[IgnoreDifference] public bool? CanModify { get; set; }
		[IgnoreDifference] public bool? CanDelete { get; set; }

		/// <summary>
		/// The explicit interface members are marked IgnoreDataMember to keep them out of
		/// data-contract serialization. Each Guid member turns a missing Guid into Guid.Empty.
		/// </summary>
		[IgnoreDataMember] ReminderLinkedObjectTypes IReminderLinkedObject.Type { 
			get { return ReminderLinkedObjectTypes.Ticket; }
		}

		[IgnoreDataMember] Guid IReminderLinkedObject.Guid {
			get { return Guid ?? System.Guid.Empty; }
		}

		[IgnoreDataMember] AppointmentLinkedObjectTypes IAppointmentLinkedObject.Type { 
			get { return AppointmentLinkedObjectTypes.Ticket; }
		}

		[IgnoreDataMember] Guid IAppointmentLinkedObject.Guid { 
			get { return Guid ?? System.Guid.Empty; }
		}

		[IgnoreDataMember] TaskLinkedObjectTypes ITaskLinkedObject.Type {
			get { return TaskLinkedObjectTypes.Ticket; }
		}

		[IgnoreDataMember] Guid ITaskLinkedObject.Guid {
			get { return Guid ?? System.Guid.Empty; }
		}

		[IgnoreDataMember] ProjectLinkedObjectTypes IProjectLinkedObject.Type {
			get { return ProjectLinkedObjectTypes.Ticket; }
		}

		[IgnoreDataMember] Guid IProjectLinkedObject.Guid {
			get { return Guid ?? System.Guid.Empty; }
		}

		public delegate Task ShowTicketEventHandler (TicketBase ticket, IElement showForElement);
		public static event ShowTicketEventHandler ShowTicket;

		public async Task Show ()
		{
			await Show (null);
		}

		public async Task Show (IElement showForElement)
		{
			// With no subscriber to this event, or to EditTicket below, the method does nothing
			// and finishes at once; Show() passes a null element.
			if (ShowTicket != null)
				await ShowTicket (this, showForElement);
		}

		public delegate Task EditTicketEventHandler (TicketBase ticket);
		public static event EditTicketEventHandler EditTicket;

		public async Task Edit ()
		{
			if (EditTicket != null)
				await EditTicket (this);
		}

		public async Task<bool> Delete ()
		{
			// A one-element list makes Tickets.Delete choose the singular caption and message.
			Tickets list = new Tickets ();
			list.Add (this);
			bool res = await list.Delete ();
			return res;
		}

		public override string ToString ()
		{
			string ticketNo = ZENREREX.Core.Text.Trim (TicketNo);
			string text = ZENREREX.Core.Text.Trim (Text);

			// For example, trimmed values "T-7" and "Printer" give "T-7: Printer", and an empty
			// number gives only the text.
			if (ticketNo.Length > 0) {
				if (text.Length > 0)
					return ticketNo + ": " + text;
				else
					return ticketNo;
			} else
				return text;
		}
	}
}
