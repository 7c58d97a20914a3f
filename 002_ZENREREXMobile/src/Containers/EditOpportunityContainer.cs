/*
 * Backs the screen for editing an opportunity, either an existing one or a new one started from a
 * contact or contact person. The constructor logs an analytics event, chooses the page title and
 * stores both values. CreateElementList passes those stored values to EditOpportunityGroupedList,
 * which builds the editable fields.
 */
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using ZENREREX.Core;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
	public class EditOpportunityContainer : EditElementListContainer<EditOpportunityGroupedList>
    {
        private OpportunityBase opportunity;
        private ContactBase contactOrContactPersonForNewOpportunity;

        public EditOpportunityContainer(ContactBase contactOrContactPersonForNewOpportunity) : this(null, contactOrContactPersonForNewOpportunity) {}

        public EditOpportunityContainer(OpportunityBase opportunity) : this(opportunity, null) { }

        /// <summary>
        /// Each public constructor passes null for the argument it does not take, so only one of
        /// the two is supplied.
        /// </summary>
        private EditOpportunityContainer(OpportunityBase opportunity, ContactBase contactOrContactPersonForNewOpportunity)
        {
            // The event's property holds the opportunity's Guid, or the text "null" when a new
            // opportunity is being created.
            Analytics.TrackEvent($"{nameof(EditOpportunityContainer)}", new Dictionary<string, string> {{"opportunity", opportunity == null ? "null" : opportunity.Guid.GetValueOrDefault().ToString()}});
            // A null opportunity means creation mode, which selects the "NewOpportunity" title.
            if (opportunity == null)
            {
                this.Title = Localization.GetString("NewOpportunity");
            }
            else
            {
                this.Title = Localization.GetString("EditOpportunity");
            }

            this.opportunity = opportunity;
            this.contactOrContactPersonForNewOpportunity = contactOrContactPersonForNewOpportunity;
        }


        protected override EditOpportunityGroupedList CreateElementList()
        {
            return new EditOpportunityGroupedList(opportunity, contactOrContactPersonForNewOpportunity);
        }
    }
}
