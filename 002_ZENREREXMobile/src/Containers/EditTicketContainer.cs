/*
 * Backs the screen for editing a ticket, either an existing one or a new one started from a
 * contact or contact person. The constructor logs an analytics event, chooses the title and stores
 * both values. CreateElementList passes those values to EditTicketGroupedList.
 */
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
	public class EditTicketContainer : EditElementListContainer<EditTicketGroupedList>
    {
        private TicketBase ticket;
        private ContactBase contactOrContactPersonForNewTicket;

        public EditTicketContainer(ContactBase contactOrContactPersonForNewTicket) : this(null, contactOrContactPersonForNewTicket) { }

        public EditTicketContainer(TicketBase ticket) : this(ticket, null) { }

        /// <summary>
        /// Each public constructor passes null for the argument it does not take.
        /// </summary>
        private EditTicketContainer(TicketBase ticket, ContactBase contactOrContactPersonForNewTicket)
        {
            // For a new ticket the event property is the text "null" instead of a Guid.
            Analytics.TrackEvent($"{nameof(EditTicketContainer)}", new Dictionary<string, string> { { "ticket", ticket == null ? "null" : ticket.Guid.GetValueOrDefault().ToString() } });
            if (ticket == null)
            {
                this.Title = Localization.GetString("NewTicket");
            }
            else
            {
                this.Title = Localization.GetString("EditTicket");
            }

            this.ticket = ticket;
            this.contactOrContactPersonForNewTicket = contactOrContactPersonForNewTicket;
        }


        /// <summary>
        /// Either argument may be null here, matching whichever constructor was used.
        /// </summary>
        protected override EditTicketGroupedList CreateElementList()
        {
            return new EditTicketGroupedList(ticket, contactOrContactPersonForNewTicket);
        }
    }
}
