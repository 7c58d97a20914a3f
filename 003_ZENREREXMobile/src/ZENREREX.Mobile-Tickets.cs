/*
 * Models a mobile ticket with its contact, assigned and creating users, and a closed flag. Its
 * static New hands ticket creation to whatever NewTicket handler is assigned. NewTicket is a plain
 * field, so assignment replaces the handler, and with none set New does nothing.
 */
using System;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile
	{
	public class Ticket : TicketBase
		{
		public delegate System.Threading.Tasks.Task NewTicketEventHandler(ContactBase contactOrContactPerson);
		public static NewTicketEventHandler NewTicket;

		[Association]
		public ContactForList ContactOrContactPerson {get; set;}

		[Association]
		public UserBase AssignedTo {get; set;}

		[Association]
		public UserBase CreatedBy {get; set;}

		public bool? Closed {get; set;}

		public void LinkSubEntries()
			{
			}

		public static async System.Threading.Tasks.Task New()
			{
			// Passes a null contact, so a NewTicket handler has to accept null.
			await New(null);
			}

		public static async System.Threading.Tasks.Task New(ContactBase contactOrContactPerson)
			{
			if (NewTicket != null)
				await NewTicket(contactOrContactPerson);
			}
		}
	}
