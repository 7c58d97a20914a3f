/*
 * Shows a screen for editing an existing email address or adding one to a contact or contact
 * person. The two public constructors choose the mode by which argument they get, and both call a
 * private constructor. That constructor logs an analytics event, sets the title and keeps the
 * parent contact list, the email address and the new-address owner. When the base class asks for
 * its element list, CreateElementList builds an EditContactEmailAddressGroupedList from those
 * three stored values.
 */
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
    public class EditContactEmailAddressContainer : EditElementListContainer<EditContactEmailAddressGroupedList>
    {
        private EditContactGroupedList editContactGroupedList;

        private EmailAddress emailAddress;

        private ContactOrContactPerson contactOrContactPersonForNewEmailAddress;

        public EditContactEmailAddressContainer(EditContactGroupedList editContactGroupedList, EmailAddress emailAddress)
            : this(editContactGroupedList, emailAddress, null)
        {
        }

        public EditContactEmailAddressContainer(EditContactGroupedList editContactGroupedList, ContactOrContactPerson contactOrContactPersonForNewEmailAddress)
            : this(editContactGroupedList, null, contactOrContactPersonForNewEmailAddress)
        {
        }

        private EditContactEmailAddressContainer(EditContactGroupedList editContactGroupedList, EmailAddress emailAddress, ContactOrContactPerson contactOrContactPersonForNewEmailAddress)
        {
            // The analytics property holds the email address Guid, falls back to System.Guid.Empty
            // when that Guid is null, and is the string "null" when creating a new address.
            Analytics.TrackEvent("EditContactEmailAddressContainer", new Dictionary<string, string> { { "emailAddress", emailAddress != null ? (emailAddress.Guid ?? System.Guid.Empty).ToString() : "null" } });
            // The title depends only on whether an email address was passed, not on the owner
            // argument.
            if (emailAddress == null)
            {
                Title = Localization.GetString("NewEmailAddress");
            }
            else
            {
                Title = Localization.GetString("EditEmailAddress");
            }
            this.editContactGroupedList = editContactGroupedList;
            this.emailAddress = emailAddress;
            this.contactOrContactPersonForNewEmailAddress = contactOrContactPersonForNewEmailAddress;
        }

        protected override EditContactEmailAddressGroupedList CreateElementList()
        {
            // The owner is null when editing, and the email address is null when creating, if the
            // matching public constructor was used.
            return new EditContactEmailAddressGroupedList(editContactGroupedList, emailAddress, contactOrContactPersonForNewEmailAddress);
        }
    }
}
