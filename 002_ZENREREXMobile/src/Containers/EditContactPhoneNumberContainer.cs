/*
 * Opens the editor for a single phone number, either an existing one or a new one for a given
 * contact or contact person. The public constructors pass null for the argument they don't take
 * into one private constructor. That constructor records an analytics event with the number's
 * Guid, sets the screen title and saves its inputs. CreateElementList, called by the
 * EditElementListContainer base, forwards the saved parent list, phone number and owner to the
 * grouped list that does the editing.
 */
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
    public class EditContactPhoneNumberContainer : EditElementListContainer<EditContactPhoneNumberGroupedList>
    {
        private EditContactGroupedList editContactGroupedList;

        private PhoneNumber phoneNumber;

        private ContactOrContactPerson contactOrContactPersonForNewPhoneNumber;

        public EditContactPhoneNumberContainer(EditContactGroupedList editContactGroupedList, PhoneNumber phoneNumber)
            : this(editContactGroupedList, phoneNumber, null)
        {
        }

        public EditContactPhoneNumberContainer(EditContactGroupedList editContactGroupedList, ContactOrContactPerson contactOrContactPersonForNewPhoneNumber)
            : this(editContactGroupedList, null, contactOrContactPersonForNewPhoneNumber)
        {
        }

        private EditContactPhoneNumberContainer(EditContactGroupedList editContactGroupedList, PhoneNumber phoneNumber, ContactOrContactPerson contactOrContactPersonForNewPhoneNumber)
        {
            // An existing number with no Guid is logged with System.Guid.Empty, and a missing
            // number is logged as "null".
            Analytics.TrackEvent("EditContactPhoneNumberContainer", new Dictionary<string, string> { { "phoneNumber", phoneNumber != null ? (phoneNumber.Guid ?? System.Guid.Empty).ToString() : "null" } });
            // If phoneNumber is null the screen is in creation mode and gets the "NewPhoneNumber"
            // title, otherwise "EditPhoneNumber".
            if (phoneNumber == null)
            {
                Title = Localization.GetString("NewPhoneNumber");
            }
            else
            {
                Title = Localization.GetString("EditPhoneNumber");
            }
            this.editContactGroupedList = editContactGroupedList;
            this.phoneNumber = phoneNumber;
            this.contactOrContactPersonForNewPhoneNumber = contactOrContactPersonForNewPhoneNumber;
        }

        protected override EditContactPhoneNumberGroupedList CreateElementList()
        {
            // Both the number and the owner are passed through even though the public constructors
            // leave one of them null.
            return new EditContactPhoneNumberGroupedList(editContactGroupedList, phoneNumber, contactOrContactPersonForNewPhoneNumber);
        }
    }
}
