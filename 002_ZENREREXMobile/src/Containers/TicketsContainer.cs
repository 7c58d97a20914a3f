/*
 * Lists tickets in two tabs, Active and Closed. Without a contact it shows the signed-in user's
 * tickets; with a contact it shows that contact's tickets. It offers adding, options for the
 * selected tickets and batch deletion. Like the single-ticket screen, its static constructor hooks
 * the Refreshs events once, and the static handlers forward to every open TicketsList container.
 * On a refresh each container decides whether the ticket belongs to it by checking the visibility
 * lists, then adds, refreshes or removes the row.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Microsoft.AppCenter.Analytics;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
    public class TicketsContainer : TabbedElementListContainer<TicketsList>
    {
        #region Private Fields

        private Contact contact;

        #endregion

        #region Static Initializations

        static TicketsContainer()
        {
            Refreshs.RefreshTicket += RefreshTicket;
            Refreshs.RemoveTicket += RemoveTicket;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Without a contact, DoRefreshTicket checks the signed-in user's Guid for visibility.
        /// </summary>
        public TicketsContainer() : this(null)
        {
        }

        public TicketsContainer(Contact contact)
        {
            Analytics.TrackEvent(nameof(TicketsContainer), new Dictionary<string, string>
            {
                ["contact"] = contact != null ? contact.Guid.ToString() : "null"
            });

            this.contact = contact;
            this.Title = Localization.GetString("Tickets");
        }

        #endregion

        #region Public Properties

        public new Contact Contact => contact;

        /// <summary>
        /// Tab order matters: index 0 is Active and index 1 is Closed, matching the switch in
        /// OnSelectedTabIndexChanged.
        /// </summary>
        public override string[] Tabs => new string[] { Localization.GetString("Tickets.Active"), Localization.GetString("Tickets.Closed") };

        #endregion

        #region Public Methods

        protected override void OnSelectedTabIndexChanged()
        {
            base.OnSelectedTabIndexChanged();

            // Selecting tab 1 sets List.Done to true. Any index other than 0 or 1 leaves Done as
            // it was.
            switch (SelectedTabIndex)
            {
                case 0: List.Done = false; break;
                case 1: List.Done = true; break;
            }
        }

        #endregion

        #region Protected Methods

        protected override TicketsList CreateElementList()
        {
            return new TicketsList(contact);
        }

        protected override void SetActions()
        {
            base.SetActions();

            if (Features.AddTickets)
            {
                // The second argument is true only on a contact screen.
                SetAddAction(HandleAddAction, contact != null);
            }
        }

        private async Task HandleAddAction()
        {
            // Passes the contact, which is null on the general tickets screen.
            await Ticket.New(contact);
        }

        /// <summary>
        /// Merges the base options with the options built from the selected tickets. With nothing
        /// selected, the base result is returned as it is, which may be null.
        /// </summary>
        protected override Options GetOptionsForSelectedElements()
        {
            var options = base.GetOptionsForSelectedElements();
            var elements = List.SelectedElements;

            if (elements.Count > 0)
            {
                if (options == null)
                {
                    options = new Options();
                }

                // Only TicketElement rows contribute. Other selected elements are skipped, so
                // selecting only non-ticket rows adds no ticket options.
                Tickets tickets = new Tickets();

                foreach (var element in elements)
                {
                    if (element is TicketElement)
                    {
                        tickets.Add(((TicketElement)element).Ticket);
                    }
                }

                var o = tickets.GetOptions();

                if (o != null)
                {
                    foreach (var option in o)
                    {
                        options.Add(option);
                    }
                }
            }

            return options;
        }

        /// <summary>
        /// Collects only rows that allow deletion and are tickets, and skips a ticket that is
        /// already collected. The tickets are then deleted in one call.
        /// </summary>
        protected override async Task DeleteElements(List<IDeletableElement> elements)
        {
            Tickets tickets = new Tickets();

            foreach (IDeletableElement element in elements)
            {
                if (element.CanDelete && element is TicketElement && !tickets.Contains(((TicketElement)element).Ticket))
                {
                    tickets.Add(((TicketElement)element).Ticket);
                }
            }

            // The try/finally ensures EndUpdates runs even if the delete throws, so the list never
            // stays in update mode.
            List.BeginUpdates();

            try
            {
                await tickets.Delete();
            }
            finally
            {
                List.EndUpdates();
            }
        }

        #endregion

        #region Static Private Methods

        private static async Task RefreshTicket(Ticket ticket, List<Guid> showForUsersAndGroups, List<Guid> showForContacts)
        {
            if (ticket == null || ticket.Guid == null || ticket.Guid == Guid.Empty)
            {
                return;
            }

            foreach (TicketsContainer container in ElementListContainer<TicketsList>.GetContainers())
            {
                await container.DoRefreshTicket(ticket, showForUsersAndGroups, showForContacts);
            }
        }

        private async Task DoRefreshTicket(Ticket ticket, List<Guid> showForUsersAndGroups, List<Guid> showForContacts)
        {
            if (ticket == null || ticket.Guid == null || ticket.Guid == Guid.Empty)
            {
                return;
            }

            // dont refresh, if elements have not been initialized yet
            if (List == null || List.Elements == null)
            {
                return;
            }

            bool show;

            // On a contact screen, the contact's Guid decides visibility. Example: contact Guid G
            // is shown only if showForContacts contains G. A null showForContacts means hidden.
            if (contact != null && contact.Guid != null)
            {
                show = (showForContacts != null && showForContacts.Contains((Guid)contact.Guid));
            }
            else
            {
                // Example: the user's Guid U is missing from showForUsersAndGroups. Show is false,
                // so a ticket that is already listed gets removed.
                show = (showForUsersAndGroups != null && showForUsersAndGroups.Contains((Guid)Client.User.Guid));
            }

            if (show)
            {
                // A visible ticket that is not yet listed is added. One that is already listed is
                // refreshed in place, so it never appears twice.
                if (!List.ContainsTicket(ticket))
                {
                    await List.AddTicket(ticket);
                }
                else
                {
                    await List.RefreshTicket(ticket);
                }
            }
            else
            {
                if (List.ContainsTicket(ticket))
                {
                    await List.RemoveTicket(ticket);
                }
            }
        }

        private static async Task RemoveTicket(Guid ticket)
        {
            if (ticket == Guid.Empty)
            {
                return;
            }

            foreach (TicketsContainer container in ElementListContainer<TicketsList>.GetContainers())
            {
                await container.DoRemoveTicket(ticket);
            }
        }

        private async Task DoRemoveTicket(Guid ticket)
        {
            if (ticket == Guid.Empty)
            {
                return;
            }

            // dont refresh, if elements have not been initialized yet
            if (List == null || List.Elements == null)
            {
                return;
            }

            // Unlike the single-ticket screen, this one removes the row and stays open. The Guid
            // is passed whether or not the list contains it.
            await List.RemoveTicket(ticket);
        }

        #endregion
    }
}
