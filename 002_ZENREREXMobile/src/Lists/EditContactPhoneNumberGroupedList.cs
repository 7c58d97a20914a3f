/*
 * Builds an edit form for one phone number, with a type picker, area code, number and a default
 * switch, either for an existing number or for a new one attached to a contact or contact person.
 * The list of phone number types comes from the parent edit list when it already holds one;
 * otherwise it is fetched from the server and, if a parent exists, stored there for later forms.
 * GetElements must run before Modified or Save, because both read the working number and the
 * element fields it creates. On save, a parent list receives the whole edited copy; without one,
 * only the differences are posted to the server.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile.Lists
{
	public class EditContactPhoneNumberGroupedList : EditGroupedList
	{
		/// <summary>
		/// Parent edit list, which may be null; when set, it caches the phone number types and
		/// takes saved changes in place of the server.
		/// </summary>
		EditContactGroupedList editContactGroupedList;
		PhoneNumber phoneNumberToLoad;
		ContactOrContactPerson contactOrContactPersonForNewPhoneNumber;

		/// <summary>
		/// Working phone number set by GetElements: either the loaded number or a fresh one with a
		/// new Guid.
		/// </summary>
		PhoneNumber phoneNumber;
		bool isNew;
		PickerEditElement typeElement;
		TextEditElement areaCodeElement;
		TextEditElement numberElement;
		LabelWithSwitchElement isDefaultElement;

		public EditContactPhoneNumberGroupedList(EditContactGroupedList editContactGroupedList, PhoneNumber phoneNumber, ContactOrContactPerson contactOrContactPersonForNewPhoneNumber)
		{
			this.editContactGroupedList = editContactGroupedList;
			phoneNumberToLoad = phoneNumber;
			this.contactOrContactPersonForNewPhoneNumber = contactOrContactPersonForNewPhoneNumber;
			// A null phone number means the form creates a new entry; this decides initial focus
			// and which request Save sends.
			isNew = (phoneNumber == null);
		}

		protected override async Task<List<IElement>> GetElements()
		{
			List<PhoneNumberType> phoneNumberTypes;

			if (phoneNumberToLoad != null)
			{
				if (editContactGroupedList == null || editContactGroupedList.phoneNumberTypes == null)
				{
					// An existing number asks for its options by its own Guid.
					ContactsResponse contactsResponse = await Client.GetAsync<ContactsResponse>(new ContactsRequest { Kind = ContactsRequestKinds.GetOptionsForPhoneNumber, Guid = phoneNumberToLoad.Guid });
					if (editContactGroupedList != null)
						editContactGroupedList.phoneNumberTypes = contactsResponse.PhoneNumberTypes;
					phoneNumberTypes = contactsResponse.PhoneNumberTypes;
				}
				else
				{
					phoneNumberTypes = editContactGroupedList.phoneNumberTypes;
				}
				phoneNumber = phoneNumberToLoad;
			}
			else
			{
				if (editContactGroupedList == null || editContactGroupedList.phoneNumberTypes == null)
				{
					// A new number has no saved Guid yet, so options are requested through the
					// parent contact's Guid.
					var contactsResponse = await Client.GetAsync<ContactsResponse>(new ContactsRequest { Kind = ContactsRequestKinds.GetOptionsForPhoneNumber, Parent = contactOrContactPersonForNewPhoneNumber.Guid });
					if (editContactGroupedList != null)
						editContactGroupedList.phoneNumberTypes = contactsResponse.PhoneNumberTypes;
					phoneNumberTypes = contactsResponse.PhoneNumberTypes;
				}
				else
				{
					phoneNumberTypes = editContactGroupedList.phoneNumberTypes;
				}

				phoneNumber = new PhoneNumber();
				phoneNumber.Guid = Guid.NewGuid();
				phoneNumber.ContactOrContactPerson = contactOrContactPersonForNewPhoneNumber;
			}

			var elements = new List<IElement>();

			if (phoneNumber != null)
			{
				elements.Add(new HeaderElement(Localization.GetString("General")));

				// AllowNullValue lets the type stay unset, which GetPhoneNumber turns into a null
				// Type.
				typeElement = new PickerEditElement("", phoneNumber.Type, phoneNumberTypes) { ShowText = false, AllowNullValue = true, PlaceHolderText = Localization.GetString("PhoneNumber.Type"), TextEditHorizontalAlignment = HorizontalAlignments.Left };
				elements.Add(typeElement);

				areaCodeElement = new TextEditElement(Text.Trim(phoneNumber.AreaCode), false, Localization.GetString("PhoneNumber.AreaCode"));
				elements.Add(areaCodeElement);

				numberElement = new TextEditElement(Text.Trim(phoneNumber.Number), false, Localization.GetString("PhoneNumber.Number"));
				elements.Add(numberElement);

				// A null IsDefault is shown as switched off.
				isDefaultElement = new LabelWithSwitchElement(Localization.GetString("Default"), Color.ForegroundGray, phoneNumber.IsDefault ?? false);
				elements.Add(isDefaultElement);
			}

			return elements;
		}

		protected override void Dispose(bool disposing)
		{
			typeElement = null;
			areaCodeElement = null;
			numberElement = null;
			isDefaultElement = null;

			base.Dispose(disposing);
		}

		protected override void ActivateFirstElement()
		{
			if (isNew)
				FocusElement(areaCodeElement);
		}

		/// <summary>
		/// Snapshots the current form values into a new PhoneNumber that keeps the working Guid, so
		/// comparisons and saves refer to the same entry.
		/// </summary>
		PhoneNumber GetPhoneNumber()
		{
			var inputPhoneNumber = new PhoneNumber();
			inputPhoneNumber.Guid = phoneNumber.Guid;
			if (typeElement.Value is PhoneNumberType)
				inputPhoneNumber.Type = (PhoneNumberType)typeElement.Value;
			else
			{
				inputPhoneNumber.Type = null;
			}
			inputPhoneNumber.AreaCode = areaCodeElement.Text;
			inputPhoneNumber.Number = numberElement.Text;
			inputPhoneNumber.IsDefault = isDefaultElement.SwitchValue;
			return inputPhoneNumber;
		}

		public override bool Modified
		{
			get
			{
				return IsDifferent(phoneNumber, GetPhoneNumber());
			}
		}

		public override async Task<bool> Save()
		{
			if (editContactGroupedList != null)
			{
				// With a parent list, nothing is sent to the server here and the save always
				// reports success.
				editContactGroupedList.PhoneNumberChanged(GetPhoneNumber(), isNew);
				return true;
			}
			else
			{
				bool isDifferent;
				// GetDifferences yields the object to send and flags whether anything changed;
				// unchanged input counts as a successful save without a request.
				var inputPhoneNumber = (PhoneNumber)GetDifferences(phoneNumber, GetPhoneNumber(), isNew, out isDifferent);

				if (!isDifferent)
					return true;

				var request = new ContactsActionsRequest()
				{
					Kind = isNew ? ContactsActionsRequestKinds.PhoneNumberForContact : ContactsActionsRequestKinds.EditPhoneNumberForContactOrContactPerson,
					Parent = isNew ? phoneNumber.ContactOrContactPerson.Guid : null,
					PhoneNumber = inputPhoneNumber,
				};
				ContactsActionsResponse response = await Client.PostOrGetAsync<ContactsActionsResponse>(request);

				if (response.Ok)
					return true;
				// Kept so the caller can show why the server refused the save.
				saveErrorMessage = response.Error;
				return false;
			}
		}
	}
}
