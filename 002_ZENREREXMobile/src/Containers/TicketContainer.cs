/*
 * Shows one ticket as a grouped list and keeps the open screen in step with later changes to that
 * ticket. The static constructor subscribes two static handlers to the Refreshs events, and each
 * handler forwards to every container returned by
 * ElementListContainer<TicketGroupedList>.GetContainers(). A refresh that carries the same Guid
 * replaces the stored ticket. The screen then closes if that ticket is closed, or otherwise
 * refreshes the list. A removal of the same Guid closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Microsoft.AppCenter.Analytics;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Controls;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
    public class TicketContainer : ElementListContainer<TicketGroupedList>
    {
        #region Private Fields

        private TicketBase ticket;

        #endregion

        #region Static Initializations

        /// <summary>
        /// A static constructor runs once per type, so the event subscriptions happen once rather
        /// than once per opened screen. The handlers are static, so the events hold no reference to
        /// any single instance.
        /// </summary>
        static TicketContainer()
        {
            Refreshs.RefreshTicket += RefreshTicket;
            Refreshs.RemoveTicket += RemoveTicket;
        }

        #endregion

        #region Constructors

        public TicketContainer(TicketBase ticket)
        {
            // Logs the ticket Guid, or the text "null" when no ticket was passed.
            Analytics.TrackEvent(nameof(TicketContainer), new Dictionary<string, string>
            {
                ["ticket"] = ticket != null ? ticket.Guid.ToString() : "null"
            });

            this.ticket = ticket;
            this.Title = Localization.GetString("Ticket");

            // A single-ticket screen turns off multi-selection.
            DisableSelection = true;
        }

        #endregion

        #region Public Properties

        public new TicketBase Ticket => ticket;

        #endregion

        #region Protected Methods

        protected override TicketGroupedList CreateElementList()
        {
            return new TicketGroupedList(ticket);
        }

        protected override void SetActions()
        {
            base.SetActions();

            // The edit action is offered only when the list already has a ticket and the
            // ModifyTickets feature is on. A CanModify of null is passed as false.
            if (List != null && List.Ticket != null && Features.ModifyTickets)
            {
                SetEditAction(HandleEditAction, ((TicketBase)List.Ticket).CanModify ?? false);
            }
        }

        private async Task HandleEditAction()
        {
            // Uses the field, which DoRefreshTicket may have replaced, so the edit works on the
            // most recently received copy of the ticket.
            await ticket.Edit();
        }

        protected override Options GetOptions()
        {
            return List.GetOptions(this);
        }

        #endregion

        #region Static Private Methods

        /// <summary>
        /// The two visibility lists are ignored here: a single-ticket screen reacts only to a Guid
        /// match. Containers are awaited one after another, not in parallel.
        /// </summary>
        private static async Task RefreshTicket(Ticket ticket, List<Guid> showForUsersAndGroups, List<Guid> showForContacts)
        {
            if (ticket == null || ticket.Guid == null || ticket.Guid == Guid.Empty)
            {
                return;
            }

            foreach (TicketContainer container in ElementListContainer<TicketGroupedList>.GetContainers())
            {
                await container.DoRefreshTicket(ticket);
            }
        }

        private async Task DoRefreshTicket(Ticket ticket)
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

            // is it this ticket?
            if (this.ticket != null && this.ticket.Guid == ticket.Guid)
            {
                // Storing the new object keeps HandleEditAction and later comparisons working on
                // current data.
                this.ticket = ticket;

                // Closed is nullable, and null counts as not closed, so the list is refreshed
                // rather than the screen closed.
                if (ticket.Closed.GetValueOrDefault())
                {
                    await Close();
                }
                else
                {
                    await List.RefreshTicket(ticket);
                }
            }
        }

        /// <summary>
        /// An empty Guid matches no ticket, so it is ignored before any container is visited.
        /// </summary>
        private static async Task RemoveTicket(Guid ticket)
        {
            if (ticket == Guid.Empty)
            {
                return;
            }

            foreach (TicketContainer container in ElementListContainer<TicketGroupedList>.GetContainers())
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

            // is it this ticket?
            if (this.ticket != null && this.ticket.Guid == ticket)
            {
                // The removed ticket is the one on screen, so the whole screen closes. Nothing is
                // removed from the list.
                await Close();
            }
        }

        #endregion
    }
}
