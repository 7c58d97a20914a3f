/*
 * Shows a single opportunity as a grouped list with selection turned off, and follows the shared
 * opportunity refresh and remove events for that one record. The static constructor hooks the same
 * Refreshs events as the list container. Their handlers pass each event to every container from
 * GetContainers, and each container matches the incoming opportunity against its own by Guid. A
 * matching refresh replaces the stored opportunity and then either closes the view, when the
 * opportunity is now closed, or refreshes the list. A matching removal closes the view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Lists;
using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
    public class OpportunityContainer : ElementListContainer<OpportunityGroupedList>
    {
        /// <summary>
        /// Replaced by DoRefreshOpportunity on a matching event, so the edit action and later Guid
        /// checks use the newest instance received.
        /// </summary>
        OpportunityBase opportunity;

        static OpportunityContainer()
        {
            Refreshs.RefreshOpportunity += RefreshOpportunity;
            Refreshs.RemoveOpportunity += RemoveOpportunity;
        }

        public OpportunityContainer(OpportunityBase opportunity)
        {
            Analytics.TrackEvent(nameof(OpportunityContainer), new Dictionary<string, string>
            {
                {nameof(opportunity), opportunity != null ? opportunity.Guid.GetValueOrDefault().ToString() : "null"},
            });

            this.opportunity = opportunity;
            Title = Localization.GetString("Opportunity");
            DisableSelection = true;
        }

        public OpportunityBase Opportunity { get { return opportunity; } }

        protected override OpportunityGroupedList CreateElementList()
        {
            return new OpportunityGroupedList(opportunity);
        }

        protected override void SetActions()
        {
            base.SetActions();

            // The edit action needs a built list holding an opportunity and the
            // ModifyOpportunities feature. Its flag comes from CanModify, with an unset value
            // counting as false.
            if ((List != null) && (List.Opportunity != null) && Features.ModifyOpportunities)
            {
                SetEditAction(HandleEditAction, List.Opportunity.CanModify.GetValueOrDefault());
            }
        }

        private async Task HandleEditAction()
        {
            await opportunity.Edit();
        }

        protected override Options GetOptions()
        {
            // Options are supplied by the list, which is given this container.
            return List.GetOptions(this);
        }

        /// <summary>
        /// The visibility lists are not passed on; a detail view follows its opportunity by Guid
        /// alone.
        /// </summary>
        static async Task RefreshOpportunity(Opportunity opportunity, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
        {
            if ((opportunity == null) || !opportunity.Guid.HasValue || (opportunity.Guid.Value == Guid.Empty))
            {
                return;
            }

            foreach (OpportunityContainer container in GetContainers())
            {
                await container.DoRefreshOpportunity(opportunity);
            }
        }

        async Task DoRefreshOpportunity(Opportunity opportunity)
        {
            if ((opportunity == null) || !opportunity.Guid.HasValue || (opportunity.Guid.Value == Guid.Empty))
            {
                return;
            }

            if ((List == null) || (List.Elements == null))
            {
                return;
            }

            // A stored opportunity without a Guid never matches, since a null Guid? is unequal to
            // any value.
            if ((this.opportunity != null) && (this.opportunity.Guid == opportunity.Guid))
            {
                this.opportunity = opportunity;

                // An unset Closed counts as open, so the list is refreshed instead of the view
                // being closed.
                if (opportunity.Closed.GetValueOrDefault(false))
                {
                    await Close();
                }
                else
                {
                    await List.RefreshOpportunity(opportunity);
                }
            }
        }

        static async Task RemoveOpportunity(Guid opportunity)
        {
            if (opportunity == Guid.Empty)
            {
                return;
            }

            foreach (OpportunityContainer container in GetContainers())
            {
                await container.DoRemoveOpportunity(opportunity);
            }
        }

        async Task DoRemoveOpportunity(Guid opportunity)
        {
            if (opportunity == Guid.Empty)
            {
                return;
            }

            // This path has no list check, so a matching removal closes the view even before its
            // list exists.
            if ((this.opportunity != null) && (this.opportunity.Guid == opportunity))
            {
                await Close();
            }
        }
    }
}
