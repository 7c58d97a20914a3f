/*
 * A dated entry in a campaign's history that can be the target of a reminder or a project link;
 * its display text combines its date and state.
 */
using System.Runtime.Serialization;

namespace ZENREREX.Mobile
{
    ///<summary>Represents an entry in the history of a CRM campaign.</summary>
    public class CampaignHistoryEntry : ObjectWithImageBase, IReminderLinkedObject, IProjectLinkedObject
    {
        public DateTime? DateTime { get; set; }

        [Association]
        public CampaignsState State { get; set; }

        public string Notes { get; set; }

        [IgnoreDifference]
        public bool? CanModify { get; set; }

        [IgnoreDifference]
        public bool? CanDelete { get; set; }

        [IgnoreDataMember]
        ReminderLinkedObjectTypes IReminderLinkedObject.Type => ReminderLinkedObjectTypes.CampaignHistoryEntry;

        [IgnoreDataMember]
        Guid IReminderLinkedObject.Guid => Guid ?? System.Guid.Empty;

        [IgnoreDataMember]
        ProjectLinkedObjectTypes IProjectLinkedObject.Type => ProjectLinkedObjectTypes.CampaignHistoryEntry;

        [IgnoreDataMember]
        Guid IProjectLinkedObject.Guid => Guid ?? System.Guid.Empty;

        public override string ToString()
        {
            // A date in year 1900 or earlier counts as unset. With state "Open", an entry dated
            // 1900-01-01 shows only "Open", while a later date shows as the formatted date, a
            // colon and "Open". With neither a usable date nor a state, the text is empty.
            if (DateTime.HasValue && DateTime.Value.Year > 1900)
            {
                if (State != null) return Core.Text.DateTimeToString(DateTime.Value) + ": " + State.ToString();
                return Core.Text.DateTimeToString(DateTime.Value);
            }
            if (State != null) return State.ToString();
            return "";
        }
    }
}
