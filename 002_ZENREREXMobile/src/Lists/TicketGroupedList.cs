/*
 * Shows one ticket's details as a grouped list. GetElements fetches the ticket from the server by
 * the Guid of the TicketBase given at construction, stores it, and builds header, title, assignee,
 * creator, closed-state and contact rows from it. RefreshTicket swaps in a ticket supplied by the
 * caller and rebuilds the rows without a fetch. It does this through the doNotLoadData flag that
 * ReloadElementsWithoutLoadingData sets around the base reload. GetOptions reads the same stored
 * ticket, so it yields null until a load has produced one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using ZENREREX.Mobile.Containers;

namespace ZENREREX.Mobile.Lists
{
    public class TicketGroupedList : GroupedList
    {
        private TicketBase ticketToLoad;
        private Ticket ticket;
        /// <summary>
        /// When true, GetElements reuses the stored ticket instead of asking the server. It is set
        /// only for the duration of ReloadElementsWithoutLoadingData.
        /// </summary>
        private bool doNotLoadData;


        public TicketGroupedList(TicketBase ticket)
        {
            this.ticketToLoad = ticket;
        }


        public Ticket Ticket
        {
            get
            {
                return this.ticket;
            }
        }


        /// <summary>
        /// The ticket is stored before the reload, so the reload renders the given ticket rather
        /// than refetching the one passed to the constructor.
        /// </summary>
        public async Task RefreshTicket(Ticket ticket)
        {
            this.ticket = ticket;
            await this.ReloadElementsWithoutLoadingData();
        }


        private async Task ReloadElementsWithoutLoadingData()
        {
            this.doNotLoadData = true;
            try
            {
                await base.ReloadElements(false, false, true, true);
            }
            finally
            {
                // Cleared in finally so a reload that throws cannot leave every later reload
                // skipping the server request.
                this.doNotLoadData = false;
            }
        }


        protected override async Task<List<IElement>> GetElements()
        {
            if (!this.doNotLoadData)
            {
                var response = await Client.GetAsync<TicketsResponse>(new TicketsRequest()
                {
                    Kind = TicketsRequestKinds.Ticket,
                    Guid = this.ticketToLoad.Guid
                });
                // A null Ticket in the response leaves the element list empty instead of failing
                // in the row building below.
                this.ticket = response.Ticket;
            }

            var elements = new List<IElement>();
            if (this.ticket != null)
            {
                this.ticket.LinkSubEntries();
                elements.Add(new HeaderElement(Localization.GetString("General")));
                // The date column is an empty string when the ticket has no DateTime value.
                elements.Add(new Elements.GroupedListsTitleElement(Client.ImageFromName("Ticket"), this.ticket.ToString(), Localization.GetString("NoDescription"), this.ticket.DateTime.HasValue ? Global.DateTimeToString(this.ticket.DateTime.Value, true) : ""));
                if (this.ticket.AssignedTo != null)
                    elements.Add(new Elements.UserOrGroupElement(Client.ImageFromName("UserGroup"), Localization.GetString("AssignedTo"), this.ticket.AssignedTo) { TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });
                // The creator row is skipped when it is null or when != finds it equal to
                // AssignedTo, so one person is not listed twice.
                if (this.ticket.CreatedBy != null && this.ticket.CreatedBy != this.ticket.AssignedTo)
                    elements.Add(new Elements.UserOrGroupElement(Client.ImageFromName("User"), Localization.GetString("CreatedBy"), this.ticket.CreatedBy) { TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });
                // A null Closed counts as open. The switch only displays the state, being neither
                // clickable nor enabled.
                if (this.ticket.Closed.GetValueOrDefault())
                    elements.Add(new ImageLabelWithSwitchElement(null, Localization.GetString("Ticket.Closed"), true) { Clickable = false, TextColor = Color.ForegroundGray, SwitchEnabled = false });
                // An empty-titled header ends the general section before the optional contact
                // section.
                elements.Add(new HeaderElement(""));
                if (this.ticket.ContactOrContactPerson != null)
                {
                    elements.Add(new HeaderElement(Localization.GetString("Contact")));
                    elements.Add(new Elements.ContactOrContactPersonElement(this.ticket.ContactOrContactPerson));
                }
            }
            return elements;
        }


        internal OptionsMenu.Options GetOptions(TicketContainer container)
        {
            // Null until GetElements or RefreshTicket has stored a ticket.
            if (this.ticket == null)
                return null;
            return this.ticket.GetOptions(this, true, false);
        }
    }
}
