/*
 * Builds the edit form for a ticket. The ticket is fetched either by its guid or, for a new
 * ticket, as a template under a contact. The form shows the ticket number, description, assignee
 * and the linked contact. GetElements must run first, because it sets the baseline ticket and the
 * element fields. GetTicket rebuilds a ticket from just the number, text and assignee. Modified
 * compares that ticket with the baseline, while Save posts the differences and then refreshes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile.Lists
{
	public class EditTicketGroupedList : EditGroupedList
	{
		private TicketBase ticketToLoad;
		private ContactBase contactForNewTicket;

		/// <summary>
		/// Baseline ticket from the server; a null value leaves the form empty and makes Modified
		/// false and Save a no-op.
		/// </summary>
		private Ticket ticket;
		private bool isNew;

		private TextEditElement ticketNoElement;
		private TextEditElement textElement;
		private PickerEditElement assignedToElement;

		public EditTicketGroupedList(TicketBase ticket, ContactBase contactForNewTicket)
		{
			ticketToLoad = ticket;
			this.contactForNewTicket = contactForNewTicket;

			isNew = ticket == null;
		}

		protected override async Task<List<IElement>> GetElements()
		{
			List<UserBase> assignedToValues;

			if (ticketToLoad != null)
			{
				var response = await Client.GetAsync(new TicketsRequest() { Kind = TicketsRequestKinds.GetTicketEdit, Guid = ticketToLoad.Guid });

				ticket = response.Ticket;
				assignedToValues = response.AssignedToValues;
			}
			else
			{
				// For a new ticket the request names the contact as parent, and the server returns
				// the template.
				var response = await Client.GetAsync(new TicketsRequest() { Kind = TicketsRequestKinds.GetTicketEdit, Parent = contactForNewTicket.Guid });

				ticket = response.Ticket;
				assignedToValues = response.AssignedToValues;
			}

			var elements = new List<IElement>();

			if (ticket != null)
			{
				ticket.LinkSubEntries();

				elements.Add(new HeaderElement(Localization.GetString("General")));

				ticketNoElement = new TextEditElement(Text.Trim(ticket.TicketNo), false, Localization.GetString("Ticket.TicketNo"));
				elements.Add(ticketNoElement);

				textElement = new TextEditElement(Text.Trim(ticket.Text), false, Localization.GetString("Description"));
				elements.Add(textElement);

				// Unlike the task form, this picker does not set AllowNullValue.
				assignedToElement = new PickerEditElement(Localization.GetString("AssignedTo"), ticket.AssignedTo, assignedToValues);
				assignedToElement.Image = Client.ImageFromName("UserGroup");
				assignedToElement.TextColor = Color.ForegroundGray;
				elements.Add(assignedToElement);

				elements.Add(new HeaderElement(Localization.GetString("Contact")));

				// The contact is only shown; GetTicket does not read it back.
				elements.Add(new ContactOrContactPersonElement(ticket.ContactOrContactPerson));
			}

			return elements;
		}

		protected override void Dispose(bool disposing)
		{
			ticketNoElement = null;
			textElement = null;
			assignedToElement = null;

			base.Dispose(disposing);
		}

		protected override void ActivateFirstElement()
		{
			// New tickets start with focus on the description, not the ticket number.
			if (isNew)
				FocusElement(textElement);
		}

		/// <summary>
		/// Only guid, ticket number, text and assignee are set; a non-user picker value becomes a
		/// null assignee.
		/// </summary>
		private Ticket GetTicket()
		{
			Ticket ticket = new Ticket();
			ticket.Guid = this.ticket.Guid;
			ticket.TicketNo = ticketNoElement.Text;
			ticket.Text = textElement.Text;

			if (assignedToElement.Value is UserBase)
				ticket.AssignedTo = (UserBase)assignedToElement.Value;
			else
				ticket.AssignedTo = null;

			return ticket;
		}

		public override bool Modified
		{
			get { return ticket != null && IsDifferent(ticket, GetTicket()); }
		}

		public override async Task<bool> Save()
		{
			bool changes;
			// No loaded ticket or no differences means no request is sent, and true is returned.
			if (ticket == null)
				return true;
			var ticketForSave = (Ticket)GetDifferences(ticket, GetTicket(), isNew, out changes);
			if (!changes)
				return true;

			// Adding and changing differ only in the request kind; no parent is sent.
			var response = await Client.PostOrGetAsync(new TicketsActionsRequest() { Kind = isNew ? TicketsActionsRequestKinds.AddTicket : TicketsActionsRequestKinds.ChangeTicket, Ticket = ticketForSave });

			if (response.Ok)
			{
				if (response.Ticket != null)
					await Refreshs.InvokeRefreshTicket(response.Ticket, response.ShowForUsersAndGroups, response.ShowForContacts);
				return true;
			}
			else
			{
				// The server's error is kept in saveErrorMessage for display when false is
				// returned.
				saveErrorMessage = response.Error;
				return false;
			}
		}
	}
}
