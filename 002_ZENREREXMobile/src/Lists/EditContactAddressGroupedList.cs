/*
 * Builds and saves an edit form for one address of a contact or contact person. The form needs the
 * address types, the countries and, for a new address, a default country. These come from an
 * optional parent EditContactGroupedList that caches them, or else from a ContactsRequest, whose
 * results are written back into that cache. An existing address is used as the baseline as given.
 * A new one is created here with its own Guid, its owner and the default country. Save either
 * passes the edited snapshot to the parent form or, with no parent, diffs it and posts it to the
 * server.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Server;
using static ZENREREX.Core.Device;
using static ZENREREX.Core.UI.Color;
using static ZENREREX.Mobile.Client;
using static ZENREREX.Core.Localization;

namespace ZENREREX.Mobile.Lists
{
	public class EditContactAddressGroupedList : EditGroupedList
	{
		/// <summary>
		/// May be null. The form then loads its own lookup lists and saves straight to the server
		/// instead of through the parent.
		/// </summary>
		private EditContactGroupedList editContactGroupedList;

		private Address addressToLoad;
		private ContactOrContactPerson contactOrContactPersonForNewAddress;
		private Address address;

		private bool isNew;

		private PickerEditElement typeElement;
		private TextEditElement streetElement;
		private TextEditElement zipElement;
		private TextEditElement cityElement;
		private PickerEditElement countryElement;
		private LabelWithSwitchElement isDefaultElement;

		public EditContactAddressGroupedList(EditContactGroupedList editContactGroupedList, Address address, ContactOrContactPerson contactOrContactPersonForNewAddress)
		{
			this.editContactGroupedList         = editContactGroupedList;
			this.addressToLoad                  = address;
			this.contactOrContactPersonForNewAddress = contactOrContactPersonForNewAddress;
			isNew                               = address == null;
		}

		protected override async Task<List<IElement>> GetElements()
		{
			List<AddressType> addressTypes;
			List<Country>     countries;
			Country           countryForNewAddress;

			if (addressToLoad != null)
			{
				// For an existing address, the cache is used only if both lists are present;
				// otherwise one request keyed by the address Guid fetches both.
				if (editContactGroupedList == null || editContactGroupedList.addressTypes == null || editContactGroupedList.countries == null)
				{
					ContactsResponse response = await GetAsync(new ContactsRequest()
					                                           {
						                                           Kind = ContactsRequestKinds.NewAddress,
						                                           Guid = addressToLoad.Guid
					                                           });

					// Filling the parent's cache lets later address forms under the same parent
					// skip the request.
					if (editContactGroupedList != null)
					{
						editContactGroupedList.addressTypes = response.AddressTypes;
						editContactGroupedList.countries    = response.Countries;
					}

					addressTypes = response.AddressTypes;
					countries    = response.Countries;
				}
				else
				{
					addressTypes = editContactGroupedList.addressTypes;
					countries    = editContactGroupedList.countries;
				}

				// The passed address itself is the baseline for Modified and Save.
				address = addressToLoad;
			}
			else
			{
				// A new address also needs the default country, so a missing value in any of the
				// three cached items triggers a request keyed by the owner's Guid.
				if (editContactGroupedList == null || editContactGroupedList.addressTypes == null || editContactGroupedList.countries == null || editContactGroupedList.countryForNewAddresses == null)
				{
					ContactsResponse response = await GetAsync(new ContactsRequest()
					                                           {
						                                           Kind   = ContactsRequestKinds.NewAddress,
						                                           Parent = contactOrContactPersonForNewAddress.Guid
					                                           });

					if (editContactGroupedList != null)
					{
						editContactGroupedList.addressTypes = response.AddressTypes;
						editContactGroupedList.countries    = response.Countries;

						// The cache is filled only when the response carries an address.
						if (response.Address != null)
						{
							editContactGroupedList.countryForNewAddresses = response.Address.Country;
						}
					}

					addressTypes         = response.AddressTypes;
					countries            = response.Countries;
					// Without an address in the response, the new address starts with no country.
					countryForNewAddress = response.Address?.Country;
				}
				else
				{
					addressTypes         = editContactGroupedList.addressTypes;
					countries            = editContactGroupedList.countries;
					countryForNewAddress = editContactGroupedList.countryForNewAddresses;
				}

				address = new Address();
				// The Guid is made on the client so the baseline and every snapshot from
				// GetAddress share one identity.
				address.Guid = Guid.NewGuid();
				address.ContactOrContactPerson = contactOrContactPersonForNewAddress;
				address.Country = countryForNewAddress;
			}

			List<IElement> elements = new List<IElement>();

			if (address != null)
			{
				elements.Add(new HeaderElement(GetString("General")));

				// The type may stay empty, while the country picker below does not allow a null
				// value.
				typeElement = new PickerEditElement("", address.Type, addressTypes)
				              {
					              ShowText                 = false,
					              AllowNullValue           = true,
					              PlaceHolderText          = GetString("Address.Type"),
					              TextEditHorizontalAlignment = HorizontalAlignments.Left
				              };
				elements.Add(typeElement);

				streetElement = new TextEditElement(Core.Text.Trim(address.Street), false, GetString("Address.Street"));
				elements.Add(streetElement);

				zipElement = new TextEditElement(Core.Text.Trim(address.Zip), false, GetString("Address.Zip"));
				elements.Add(zipElement);

				cityElement = new TextEditElement(Core.Text.Trim(address.City), false, GetString("Address.City"));
				elements.Add(cityElement);

				countryElement = new PickerEditElement("", address.Country, countries)
				                      {
					                      ShowText                 = false,
					                      AllowNullValue           = false,
					                      PlaceHolderText          = GetString("Address.Country"),
					                      TextEditHorizontalAlignment = HorizontalAlignments.Left
				                      };
				elements.Add(countryElement);

				// A stored IsDefault that is null or false both show the switch off.
				isDefaultElement = new LabelWithSwitchElement(GetString("Default"), ForegroundGray, address.IsDefault == true);
				elements.Add(isDefaultElement);
			}

			return elements;
		}
		protected override void Dispose(bool disposing)
		{
			typeElement     = null;
			streetElement   = null;
			zipElement      = null;
			cityElement     = null;
			countryElement  = null;
			isDefaultElement = null;

			base.Dispose(disposing);
		}

		protected override void ActivateFirstElement()
		{
			if (isNew)
			{
				// Only a new address gets automatic focus, on the street field.
				FocusElement(streetElement);
			}
		}

		/// <summary>
		/// The snapshot copies Guid, Type, Street, Zip, City, Country and IsDefault but not the
		/// owner, so Save takes the parent Guid from the baseline. Picker values of the wrong type,
		/// or none, become null.
		/// </summary>
		private Address GetAddress()
		{
			Address newAddress = new Address();

			newAddress.Guid = address.Guid;

			if (typeElement.Value is AddressType type)
			{
				newAddress.Type = type;
			}
			else
			{
				newAddress.Type = null;
			}

			newAddress.Street = streetElement.Text;
			newAddress.Zip    = zipElement.Text;
			newAddress.City   = cityElement.Text;

			if (countryElement.Value is Country country)
			{
				newAddress.Country = country;
			}
			else
			{
				newAddress.Country = null;
			}

			newAddress.IsDefault = isDefaultElement.SwitchValue;

			return newAddress;
		}

		public override bool Modified
		{
			get
			{
				return IsDifferent(address, GetAddress());
			}
		}
		public override async Task<bool> Save()
		{
			if (editContactGroupedList != null)
			{
				// Here the parent form gets the snapshot and the isNew flag. No server request is
				// made, and true is always returned.
				editContactGroupedList.AddressChanged(GetAddress(), isNew);
				return true;
			}
			else
			{
				bool     hasDifferences = false;
				Address  changes        = (Address)GetDifferences(address, GetAddress(), isNew, out hasDifferences);

				// No differences means success without a request.
				if (!hasDifferences) return true;

				var response = await PostOrGetAsync(new ContactsActionsRequest()
				                                    {
					                                    Kind    = isNew ? ContactsActionsRequestKinds.NewAddress : ContactsActionsRequestKinds.UpdateAddress,
					                                    Parent  = isNew ? address.ContactOrContactPerson.Guid : null,
					                                    Address = changes
				                                    });

				if (response.Ok)
				{
					return true;
				}
				else
				{
					// Keeps the server's error text and reports failure.
					saveErrorMessage = response.Error;
					return false;
				}
			}
		}
	}
}
