/*
 * Holds the contact data shared by list entries, contacts and contact persons. Show and Edit raise
 * static events that a UI layer handles, and they do nothing without a subscriber. CopyAsLink,
 * Move and Delete each wrap this contact in a one-item Contacts list and return that list's
 * result, so single and bulk actions run through the same code. The explicit interface members let
 * a contact serve as a reminder or task link, an appointment participant and a project
 * participant. Each reports the ContactOrContactPerson type and its Guid, or Guid.Empty when the
 * Guid is null.
 */
using ZENREREX.Mobile.Server;
using System.Runtime.Serialization;
using MessageDialog = ZENREREX.Core.UI.MessageDialog;

namespace ZENREREX.Mobile
{
    ///<summary>Represents a basic contact in CRM.</summary>
    public class ContactBase : ObjectWithImageBase, IReminderLinkedObject, IAppointmentParticipant, ITaskLinkedObject, IProjectParticipant
    {
        public delegate Task ShowContactEventHandler(ContactBase contact, Core.UI.IElement showForElement);
        public static event ShowContactEventHandler ShowContact;

        public delegate Task EditContactEventHandler(ContactBase contact);
        public static event EditContactEventHandler EditContact;

        [IgnoreDifference]
        public Guid? CategoryGuid { get; set; }

        [IgnoreDifference]
        public ContactKinds? Kind { get; set; }

        [IgnoreDifference]
        public bool? IsLink { get; set; }

        [IgnoreDifference]
        public Guid? IsLinkInCategory { get; set; }

        public string Name { get; set; }

        [IgnoreDifference]
        public bool? HasWarning { get; set; }

        [IgnoreDifference]
        public bool? CanMove { get; set; }

        [IgnoreDifference]
        public bool? CanModify { get; set; }

        [IgnoreDifference]
        public bool? CanDelete { get; set; }

        [IgnoreDataMember]
        ReminderLinkedObjectTypes IReminderLinkedObject.Type => ReminderLinkedObjectTypes.ContactOrContactPerson;

        /// <summary>
        /// A null Guid maps to Guid.Empty instead of throwing, so readers going through the
        /// interface always get a value.
        /// </summary>
        [IgnoreDataMember]
        Guid IReminderLinkedObject.Guid => Guid ?? System.Guid.Empty;

        [IgnoreDataMember]
        AppointmentParticipantTypes IAppointmentParticipant.Type => AppointmentParticipantTypes.ContactOrContactPerson;

        [IgnoreDataMember]
        Guid IAppointmentParticipant.Guid => Guid ?? System.Guid.Empty;

        [IgnoreDataMember]
        TaskLinkedObjectTypes ITaskLinkedObject.Type => TaskLinkedObjectTypes.ContactOrContactPerson;

        [IgnoreDataMember]
        Guid ITaskLinkedObject.Guid => Guid ?? System.Guid.Empty;

        [IgnoreDataMember]
        ProjectParticipantTypes IProjectParticipant.Type => ProjectParticipantTypes.ContactOrContactPerson;

        [IgnoreDataMember]
        Guid IProjectParticipant.Guid => Guid ?? System.Guid.Empty;

        public async Task Show()
        {
            await Show(null);
        }
        /// <summary>
        /// The element is passed to the handler as given; the parameterless overload sends null.
        /// </summary>
        public async Task Show(Core.UI.IElement showForElement)
        {
            if (ShowContact != null) await ShowContact(this, showForElement);
        }

        public async Task Edit()
        {
            if (EditContact != null) await EditContact(this);
        }

        /// <summary>
        /// The category Guid is passed unchanged to the list action, which does the request.
        /// </summary>
        public async Task<bool> CopyAsLink(Guid category)
        {
            var contacts = new Contacts();
            contacts.Add(this);

            return await contacts.CopyAsLink(category);
        }

        public async Task<bool> Move(Guid category)
        {
            var contacts = new Contacts();
            contacts.Add(this);

            return await contacts.Move(category);
        }

        public async Task<bool> Delete()
        {
            var contacts = new Contacts();
            contacts.Add(this);

            return await contacts.Delete();
        }

        public override string ToString()
        {
            return Core.Text.Trim(Name);
        }
    }
}
