/*
 * Holds the campaign data shared by the list and full campaign types. Show and Edit raise static
 * events that a UI layer handles, and they do nothing when there is no subscriber. Delete wraps
 * this campaign in a one-item Campaigns list, so single and bulk deletion share the same
 * confirmation dialog and server request. The explicit interface members let a campaign be linked
 * from reminders, appointments and tasks. Each reports the Campaign type and its Guid, or
 * Guid.Empty when the Guid is null.
 */
using ZENREREX.Mobile.Server;
using System.Runtime.Serialization;
using MessageDialog = ZENREREX.Core.UI.MessageDialog;

namespace ZENREREX.Mobile
{
    ///<summary>Represents a basic campaign in CRM.</summary>
    public class CampaignBase : ObjectWithImageBase, IReminderLinkedObject, IAppointmentLinkedObject, ITaskLinkedObject
    {
        public delegate Task ShowCampaignEventHandler(CampaignBase campaign, Core.UI.IElement showForElement);
        public static event ShowCampaignEventHandler ShowCampaign;

        public delegate Task EditCampaignEventHandler(CampaignBase campaign);
        public static event EditCampaignEventHandler EditCampaign;

        public string Name { get; set; }

        [IgnoreDifference]
        public bool? CanModify { get; set; }

        [IgnoreDifference]
        public bool? CanDelete { get; set; }

        [IgnoreDataMember]
        ReminderLinkedObjectTypes IReminderLinkedObject.Type => ReminderLinkedObjectTypes.Campaign;

        [IgnoreDataMember]
        Guid IReminderLinkedObject.Guid => Guid ?? System.Guid.Empty;

        [IgnoreDataMember]
        AppointmentLinkedObjectTypes IAppointmentLinkedObject.Type => AppointmentLinkedObjectTypes.Campaign;

        [IgnoreDataMember]
        Guid IAppointmentLinkedObject.Guid => Guid ?? System.Guid.Empty;

        [IgnoreDataMember]
        TaskLinkedObjectTypes ITaskLinkedObject.Type => TaskLinkedObjectTypes.Campaign;

        [IgnoreDataMember]
        Guid ITaskLinkedObject.Guid => Guid ?? System.Guid.Empty;

        public async Task Show()
        {
            await Show(null);
        }
        /// <summary>
        /// The element is passed to the handler exactly as given; the parameterless overload sends
        /// null.
        /// </summary>
        public async Task Show(Core.UI.IElement showForElement)
        {
            if (ShowCampaign != null) await ShowCampaign(this, showForElement);
        }

        public async Task Edit()
        {
            if (EditCampaign != null) await EditCampaign(this);
        }

        public async Task<bool> Delete()
        {
            var campaigns = new Campaigns();
            campaigns.Add(this);

            // Returns the list's result: false when the user declines or the server does not
            // report Ok.
            return await campaigns.Delete();
        }

        public override string ToString()
        {
            return Core.Text.Trim(Name);
        }

    }
}
