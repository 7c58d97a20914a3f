/*
 * Links a contact or contact person to a campaign and can be the target of a reminder; its text is
 * the campaign, a colon and the contact.
 */
using System.Runtime.Serialization;

namespace ZENREREX.Mobile
{
    ///<summary>Represents a member of a CRM campaign.</summary>
    public class CampaignMember : ObjectWithImageBase, IReminderLinkedObject
    {
        [Association]
        public CampaignForList Campaign { get; set; }

        [Association]
        public ContactForList ContactOrContactPerson { get; set; }

        [IgnoreDifference]
        public bool? CanModify { get; set; }

        [IgnoreDifference]
        public bool? CanDelete { get; set; }

        [IgnoreDataMember]
        ReminderLinkedObjectTypes IReminderLinkedObject.Type => ReminderLinkedObjectTypes.CampaignMember;

        [IgnoreDataMember]
        Guid IReminderLinkedObject.Guid => Guid ?? System.Guid.Empty;

        public override string ToString()
        {
            // Both associations must be set: a null Campaign or ContactOrContactPerson throws
            // here.
            return Campaign.ToString() + ": " + ContactOrContactPerson.ToString();
        }

    }
}
