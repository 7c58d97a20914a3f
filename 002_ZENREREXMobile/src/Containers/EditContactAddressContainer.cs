/*
 * Shows a screen for editing one existing address or creating a new one. One public constructor
 * takes the address and the other takes the owner of a new address. Both call a private
 * constructor that logs an analytics event, picks a localized title and stores the values. The
 * base class later calls CreateElementList, which passes the stored values to the grouped list
 * that builds the form.
 */
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
    public class EditContactAddressContainer : EditElementListContainer<EditContactAddressGroupedList>
    {
        private EditContactGroupedList editContactGroupedList;

        private Address address;

        private ContactOrContactPerson contactOrContactPersonForNewAddress;

        public EditContactAddressContainer(EditContactGroupedList editContactGroupedList, Address address)
            : this(editContactGroupedList, address, null)
        {
        }

        public EditContactAddressContainer(EditContactGroupedList editContactGroupedList, ContactOrContactPerson contactOrContactPersonForNewAddress)
            : this(editContactGroupedList, null, contactOrContactPersonForNewAddress)
        {
        }

        private EditContactAddressContainer(EditContactGroupedList editContactGroupedList, Address address, ContactOrContactPerson contactOrContactPersonForNewAddress)
        {
            // The event property is the address Guid, or System.Guid.Empty if the address has no
            // Guid, or the literal "null" when no address was given.
            Analytics.TrackEvent("EditContactAddressContainer", new Dictionary<string, string> { { "address", address != null ? (address.Guid ?? System.Guid.Empty).ToString() : "null" } });
            // A null address means new-address mode, so the title says "NewAddress" rather than
            // "EditAddress".
            if (address == null)
            {
                Title = Localization.GetString("NewAddress");
            }
            else
            {
                Title = Localization.GetString("EditAddress");
            }
            this.editContactGroupedList = editContactGroupedList;
            this.address = address;
            this.contactOrContactPersonForNewAddress = contactOrContactPersonForNewAddress;
        }

        protected override EditContactAddressGroupedList CreateElementList()
        {
            // Each public constructor sets only one of address and the new-address owner, leaving
            // the other null, and the list receives both along with the parent contact list.
            return new EditContactAddressGroupedList(editContactGroupedList, address, contactOrContactPersonForNewAddress);
        }
    }
}
