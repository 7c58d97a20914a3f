/*
 * A full campaign with an assignee, a closed flag and a state list; creating a new one is handed
 * to the static NewCampaign delegate.
 */
namespace ZENREREX.Mobile
{
    ///<summary>Represents a campaign in CRM.</summary>
    public class Campaign : CampaignBase
    {
        public delegate Task NewCampaignEventHandler();
        public static NewCampaignEventHandler NewCampaign;

        [Association]
        public UserBase AssignedTo { get; set; }

        public bool? Closed { get; set; }

        public List<CampaignState> States { get; set; }

        /// <summary>
        /// Sets each state's Campaign back-reference, which is excluded from serialized data; does
        /// nothing when States is null.
        /// </summary>
        public void LinkSubEntries()
        {
            if (States != null)
            {
                foreach (var state in States)
                {
                    state.Campaign = this;
                }
            }
        }

        public static async Task New()
        {
            // With no handler set, New does nothing.
            if (NewCampaign != null) await NewCampaign();
        }
    }
}
