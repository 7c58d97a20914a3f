/*
 * Presents opportunities in two tabs, active and closed, scoped either to one contact or contact
 * person or, with no scope, to the current user. The list stays current through the shared
 * Refreshs opportunity events, which are hooked once by the static constructor. A static handler
 * forwards each event to every container from GetContainers. Each container then compares the
 * event's visibility Guid lists with its own scope and adds, refreshes or removes the opportunity
 * in its OpportunitiesList. The same events are also hooked by the single-opportunity container,
 * so one change reaches both kinds of view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;
using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
    public class OpportunitiesContainer : TabbedElementListContainer<OpportunitiesList>
    {
        /// <summary>
        /// Null when the list belongs to the current user. The field decides both what the list is
        /// created with and which visibility list is consulted on refresh.
        /// </summary>
        ContactOrContactPerson contactOrContactPerson;

        /// <summary>
        /// Runs once for the type, before its first use, so each event gets exactly one handler
        /// from this class regardless of how many containers exist.
        /// </summary>
        static OpportunitiesContainer()
        {
            Refreshs.RefreshOpportunity += RefreshOpportunity;
            Refreshs.RemoveOpportunity += RemoveOpportunity;
        }

        public OpportunitiesContainer() :
            this(null)
        {
        }

        public OpportunitiesContainer(ContactOrContactPerson contactOrContactPerson)
        {
            // Sends an analytics event naming the scoping contact's Guid, or the text "null" when
            // the container is unscoped.
            Analytics.TrackEvent(nameof(OpportunitiesContainer), new Dictionary<string, string>
            {
                {nameof(contactOrContactPerson), contactOrContactPerson != null ? contactOrContactPerson.Guid.GetValueOrDefault().ToString() : "null"},
            });

            this.contactOrContactPerson = contactOrContactPerson;
            Title = Localization.GetString("Opportunities");
        }

        public ContactOrContactPerson ContactOrContactPerson { get { return contactOrContactPerson; } }

        /// <summary>
        /// The label order fixes the meaning of SelectedTabIndex: 0 means active and 1 means
        /// closed.
        /// </summary>
        public override string[] Tabs
        {
            get { return new[] { Localization.GetString("Opportunities.Active"), Localization.GetString("Opportunities.Closed"), }; }
        }

        protected override void OnSelectedTabIndexChanged()
        {
            base.OnSelectedTabIndexChanged();

            // Tab 0 shows opportunities not done and tab 1 shows done ones. An index outside 0 and
            // 1 changes nothing.
            switch (SelectedTabIndex)
            {
                case 0:
                    List.Done = false;
                    break;
                case 1:
                    List.Done = true;
                    break;
            }
        }

        protected override OpportunitiesList CreateElementList()
        {
            // Handed the container's scope unchanged, including null.
            return new OpportunitiesList(contactOrContactPerson);
        }

        protected override void SetActions()
        {
            base.SetActions();

            // The add action exists only while the AddOpportunities feature is enabled.
            if (Features.AddOpportunities)
            {
                SetAddAction(HandleAddAction, true);
            }
        }

        private async Task HandleAddAction()
        {
            // With a scope, the new opportunity is started for that contact; without one, the
            // parameterless New is used.
            if (contactOrContactPerson != null)
            {
                await Opportunity.New(contactOrContactPerson);
            }
            else
            {
                await Opportunity.New();
            }
        }

        /// <summary>
        /// Builds the options for the current selection by adding the group options of every
        /// selected OpportunityElement to the base options. An empty selection returns the base
        /// options untouched, possibly null. A non-empty selection always yields a non-null
        /// Options, even if neither source adds anything.
        /// </summary>
        protected override Options GetOptionsForSelectedElements()
        {
            Options options = base.GetOptionsForSelectedElements();

            List<IElement> selectedElements = List.SelectedElements;
            if (selectedElements.Count > 0)
            {
                if (options == null)
                {
                    options = new Options();
                }

                Opportunities opportunitiess = new Opportunities();
                foreach (IElement selectedElement in selectedElements)
                {
                    if (selectedElement is OpportunityElement)
                    {
                        opportunitiess.Add(((OpportunityElement)selectedElement).Opportunity);
                    }
                }

                Options selectedOptions = opportunitiess.GetOptions();
                if (selectedOptions != null)
                {
                    foreach (Option option in selectedOptions)
                    {
                        options.Add(option);
                    }
                }
            }

            return options;
        }

        protected override async Task DeleteElements(List<IDeletableElement> elements)
        {
            Opportunities opportunities = new Opportunities();
            foreach (IDeletableElement element in elements)
            {
                // Skips elements that cannot be deleted, elements of other kinds and opportunities
                // already collected. Three selected rows pointing at two distinct opportunities
                // delete two.
                if (element.CanDelete && element is OpportunityElement && !opportunities.Contains(((OpportunityElement)element).Opportunity))
                {
                    opportunities.Add(((OpportunityElement)element).Opportunity);
                }
            }

            // The try/finally pairs every BeginUpdates with an EndUpdates, even when Delete fails.
            List.BeginUpdates();
            try
            {
                await opportunities.Delete();
            }
            finally
            {
                List.EndUpdates();
            }
        }

        /// <summary>
        /// Ignores events whose opportunity is null or has no Guid or an empty one. Otherwise it
        /// awaits the containers sequentially, so a slow list delays the ones after it.
        /// </summary>
        static async Task RefreshOpportunity(Opportunity opportunity, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
        {
            if ((opportunity == null) || !opportunity.Guid.HasValue || (opportunity.Guid.Value == Guid.Empty))
            {
                return;
            }

            foreach (OpportunitiesContainer container in GetContainers())
            {
                await container.DoRefreshOpportunity(opportunity, showForUsersAndGroups, showForContactsAndContactPersons);
            }
        }

        async Task DoRefreshOpportunity(Opportunity opportunity, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
        {
            if ((opportunity == null) || !opportunity.Guid.HasValue || (opportunity.Guid.Value == Guid.Empty))
            {
                return;
            }

            // A container that has not built its list, or whose list has no elements collection
            // yet, does nothing.
            if ((List == null) || (List.Elements == null))
            {
                return;
            }

            bool showOpportunity;
            // A scoped container with a Guid checks that Guid against
            // showForContactsAndContactPersons. Every other container checks the current user's
            // Guid, which must be set, against showForUsersAndGroups. A null list means not shown.
            // Example: an unscoped container whose user U appears in showForUsersAndGroups gets
            // true.
            if ((contactOrContactPerson != null) && (contactOrContactPerson.Guid != null))
            {
                showOpportunity = (showForContactsAndContactPersons != null) && showForContactsAndContactPersons.Contains(contactOrContactPerson.Guid.Value);
            }
            else
            {
                showOpportunity = (showForUsersAndGroups != null) && showForUsersAndGroups.Contains(Client.User.Guid.Value);
            }

            // When shown, the opportunity is added if missing or refreshed if present. When not
            // shown, it is taken out only if the list holds it.
            if (showOpportunity)
            {
                if (!List.ContainsOpportunity(opportunity))
                {
                    await List.AddOpportunity(opportunity);
                }
                else
                {
                    await List.RefreshOpportunity(opportunity);
                }
            }
            else if (List.ContainsOpportunity(opportunity))
            {
                await List.RemoveOpportunity(opportunity);
            }
        }

        /// <summary>
        /// Empty Guids are dropped before any container is visited.
        /// </summary>
        static async Task RemoveOpportunity(Guid opportunity)
        {
            if (opportunity == Guid.Empty)
            {
                return;
            }

            foreach (OpportunitiesContainer container in GetContainers())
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

            if ((List == null) || (List.Elements == null))
            {
                return;
            }

            // The Guid goes to the list without a ContainsOpportunity check.
            await List.RemoveOpportunity(opportunity);
        }
    }
}
