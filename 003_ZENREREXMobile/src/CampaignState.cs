using System.Runtime.Serialization;

namespace ZENREREX.Mobile
{
    ///<summary>Repesents a CRM campaign state at a certain time.</summary>
    ///<remarks>Is included in <see cref="ZENREREX.Mobile.Campaign"/>.</remarks>
    public class CampaignState : ObjectBase
    {
        /// <summary>
        /// Not serialized; set by Campaign.LinkSubEntries after loading, and null until then.
        /// </summary>
        [IgnoreDataMember]
        public Campaign Campaign { get; set; }

        [Association]
        public CampaignsState State { get; set; }

        public override string ToString()
        {
            // A state without a linked CampaignsState shows as an empty string.
            if (State != null) return State.ToString();
            return "";
        }
    }
}
