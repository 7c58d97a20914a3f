/*
 * Loads a contact or contact person from the server, or a blank template for a new record, and
 * turns it into an editable list of elements. It then rebuilds an edited copy of the record from
 * those elements. GetElements fills working lists of addresses, phone numbers and email addresses,
 * and the edit containers report changes back through AddressChanged, PhoneNumberChanged and
 * EmailAddressChanged, which update those lists and re-insert the matching element runs in place.
 * GetContactOrContactPerson reads every element into a fresh object. Modified and Save compare
 * that object against the loaded record. Closed sends an unlock request, and the option handlers
 * set flags that are read only when the copy is assembled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using static ZENREREX.Core.UI.TextEdit;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using ServiceStack.ServiceHost;

namespace ZENREREX.Mobile.Lists
{
	public class EditContactGroupedList : EditGroupedList
	{
		/// <summary>
		/// Record to reload by Guid; null means a new record is being created, which is how the
		/// constructor derives isNew.
		/// </summary>
		private ContactBase contactToLoad;
		/// <summary>
		/// Parent category for a new record; Save checks it before
		/// contactForNewContactPersonOrSubContact, while GetElements checks the contact first.
		/// </summary>
		private ContactsCategory categoryForNewContact;
		private Contact contactForNewContactPersonOrSubContact;
		private bool createNewContactPerson;
		/// <summary>
		/// The loaded record and the baseline for Modified and Save; after a successful save it is
		/// replaced by the record the server returns.
		/// </summary>
		private ContactOrContactPerson contactOrContactPerson;
		/// <summary>
		/// Starts true when no record was passed; Save sets it to false after the first successful
		/// save, so later saves send Update instead of New.
		/// </summary>
		internal bool isNew;
		private List<Salutation> salutations;
		private List<Title> titles;
		private List<UserBase> assignedToValues;
		private List<string> departmentValues;
		private List<ContactPersonPosition> positionValues;
		internal List<AddressType> addressTypes;
		internal List<Country> countries;
		internal Country countryForNewAddresses;
		internal List<PhoneNumberType> phoneNumberTypes;
		private PickerEditElement salutationElement;
		private PickerEditElement titleElement;
		private TextEditElement nameElement;
		private TextEditElement name2Element;
		private TextEditElement name3Element;
		private LabelWithSwitchElement isDefaultElement;
		private ImageLabelWithTextEditElement warningElement;
		private PickerEditElement assignedToElement;
		private PickerEditElement departmentElement;
		private PickerEditElement positionElement;
		private HeaderElement addressesHeaderElement;
		private ImageLabelElement addAddressElement;
		private HeaderElement phoneNumbersHeaderElement;
		private HeaderElement emailAddressesHeaderElement;
		private TextEditElement websiteElement;
		private TextEditElement notesElement;
		private LabelWithTextEditElement matchCodeElement;
		private DateTimeEditElement birthdayElement;
		private LabelWithSwitchElement showBirthdayInOverviewElement;
		private DateTimeEditElement anniversaryElement;
		/// <summary>
		/// Set by the option handlers, which clear each other; GetContactOrContactPerson reads them
		/// and copies the loaded Active value when neither is set.
		/// </summary>
		private bool markedAsInActive;
		private bool markedAsActive;
		/// <summary>
		/// Working lists edited by the change callbacks and the remove handlers; they are separate
		/// lists, so adding or removing entries leaves the loaded record's own lists untouched.
		/// </summary>
		private List<Address> addresses = new List<Address>();
		private List<PhoneNumber> phoneNumbers = new List<PhoneNumber>();
		private List<EmailAddress> emailAddresses = new List<EmailAddress>();
		/// <summary>
		/// Elements currently shown for each group, kept so the Reload methods can remove exactly
		/// those elements before rebuilding.
		/// </summary>
		private List<IElement> addressesElements = new List<IElement>();
		private List<IElement> phoneNumbersElements = new List<IElement>();
		private List<IElement> emailAddressesElements = new List<IElement>();
		
		/// <summary>
		/// Pass a null contact to create a new record; the parent then comes from
		/// categoryForNewContact or contactForNewContactPersonOrSubContact, and at least one of
		/// them must be non-null.
		/// </summary>
		public EditContactGroupedList
		(
		    ContactBase contact,
		    ContactsCategory categoryForNewContact,
		    Contact contactForNewContactPersonOrSubContact,
		    bool createNewContactPerson
		)
			: base()
		{
			this.contactToLoad = contact;
			this.categoryForNewContact = categoryForNewContact;
			this.contactForNewContactPersonOrSubContact = contactForNewContactPersonOrSubContact;
			this.createNewContactPerson = createNewContactPerson;
			isNew = contact == null;
		}
		
		/// <summary>
		/// Fetches the record plus the value lists for the pickers, fills the working lists, and
		/// returns the elements in display order; if the response holds neither a contact nor a
		/// contact person, an empty list is returned.
		/// </summary>
		protected override async Task<List<IElement>> GetElements()
		{
			ContactsResponse response;
			if (contactToLoad != null)
			{
				// Existing record: requested by Guid; the response carries either a Contact or a
				// ContactPerson.
				response = await Client.GetAsync(new ContactsRequest
				{
					Kind = ContactsRequestKinds.Single,
					Guid = contactToLoad.Guid
				});
				// If both were set, the Contact would win.
				if (response.Contact != null)
				{
					contactOrContactPerson = response.Contact;
				}
				else
				{
					contactOrContactPerson = response.ContactPerson;
				}
				salutations = response.Salutations;
				titles = response.Titles;
				assignedToValues = response.AssignedToValues;
				departmentValues = response.Departments;
				positionValues = response.Positions;
				
				addresses.Clear();
				// A contact keeps many addresses, a contact person only one, which is held here as
				// a one-entry list so the same code paths can handle both.
				if (contactOrContactPerson is Contact)
				{
					if (((Contact)contactOrContactPerson).Addresses != null &&
					    ((Contact)contactOrContactPerson).Addresses.Count > 0
					)
					{
						foreach (Address address in ((Contact)contactOrContactPerson).Addresses)
						{
							addresses.Add(address);
						}
					}
				}
				else if (contactOrContactPerson is ContactPerson && ((ContactPerson)contactOrContactPerson).Address != null)
				{
					addresses.Add(((ContactPerson)contactOrContactPerson).Address);
				}
				
				phoneNumbers.Clear();
				if (contactOrContactPerson.PhoneNumbers != null &&
				    contactOrContactPerson.PhoneNumbers.Count > 0
				)
				{
					foreach (PhoneNumber phoneNumber in contactOrContactPerson.PhoneNumbers)
					{
						phoneNumbers.Add(phoneNumber);
					}
				}
				
				emailAddresses.Clear();
				if (contactOrContactPerson.EmailAddresses != null &&
				    contactOrContactPerson.EmailAddresses.Count > 0
				)
				{
					foreach (EmailAddress emailAddress in contactOrContactPerson.EmailAddresses)
					{
						emailAddresses.Add(emailAddress);
					}
				}
			}
			else
			{
				// New record: the server is asked for a template under the parent, preferring the
				// contact over the category; CreateNewContactPerson is sent as true or null, never
				// false.
				response = await Client.GetAsync(new ContactsRequest
				{
					Kind = ContactsRequestKinds.Single,
					Parent =
						contactForNewContactPersonOrSubContact != null ?
						contactForNewContactPersonOrSubContact.Guid :
						categoryForNewContact.Guid,
					CreateNewContactPerson = createNewContactPerson ? true : (bool?)null
				});
				if (response.Contact != null)
				{
					contactOrContactPerson = response.Contact;
				}
				else
				{
					contactOrContactPerson = response.ContactPerson;
				}
				salutations = response.Salutations;
				titles = response.Titles;
				assignedToValues = response.AssignedToValues;
				departmentValues = response.Departments;
				positionValues = response.Positions;
				
				// A new record starts with empty lists, so every address, phone number and email
				// is added through the change callbacks and marked New.
				addresses.Clear();
				phoneNumbers.Clear();
				emailAddresses.Clear();
			}
			
			List<IElement> elements = new List<IElement>();
			if (contactOrContactPerson != null)
			{
				contactOrContactPerson.LinkSubEntries();
				
				elements.Add(new HeaderElement(Localization.GetString("General")));
				
				// Salutation picker with no label; its value decides whether the record is shown
				// as a person or a company.
				salutationElement =
					new PickerEditElement
						(
							"",
							contactOrContactPerson.Salutation,
							salutations
						)
						{
							ShowText = false,
							AllowNullValue = true,
							PlaceHolderText = Localization.GetString("Contact.Salutation"),
							TextEditHorizontalAlignment = HorizontalAlignments.Left
						};
				// Male or female salutation: the name fields get person placeholders, Name3 is
				// hidden and the title picker is inserted after the salutation. Any other value,
				// including none, switches to company placeholders, hides the title and re-inserts
				// Name3 after Name2. The handler only fires on a change, so the elements created
				// below already exist by then.
				salutationElement.ValueChanged += (sender, e) =>
				{
					if (salutationElement.Value is Salutation &&
					    ((Salutation)salutationElement.Value).Gender.HasValue &&
					    (
							((Salutation)salutationElement.Value).Gender.Value == ContactGenders.Male ||
							((Salutation)salutationElement.Value).Gender.Value == ContactGenders.Female
						)
					)
					{
						nameElement.PlaceHolderText = Localization.GetString("Contact.Name");
						name2Element.PlaceHolderText = Localization.GetString("Contact.FirstName");
						
						// name3Element stays null for contact persons, so every use is guarded.
						if (name3Element != null && ContainsElement(name3Element))
						{
							RemoveElement(name3Element);
						}
						
						if (!ContainsElement(titleElement))
						{
							AddElement(titleElement, salutationElement);
						}
					}
					else
					{
						nameElement.PlaceHolderText = Localization.GetString("Contact.Company");
						name2Element.PlaceHolderText = Localization.GetString("Contact.AdditionalName");
						
						if (ContainsElement(titleElement))
						{
							RemoveElement(titleElement);
						}
						
						if (name3Element != null && !ContainsElement(name3Element))
						{
							AddElement(name3Element, name2Element);
						}
					}
				};
				
				elements.Add(salutationElement);
				
				titleElement =
					new PickerEditElement
						(
							"",
							contactOrContactPerson.Title,
							titles
						)
						{
							ShowText = false,
							AllowNullValue = true,
							PlaceHolderText = Localization.GetString("Contact.Title"),
							TextEditHorizontalAlignment = HorizontalAlignments.Left
						};
				// Initial title visibility follows the same male/female rule as the salutation
				// handler.
				if (contactOrContactPerson.Salutation != null &&
				    contactOrContactPerson.Salutation.Gender != null &&
				    (
						contactOrContactPerson.Salutation.Gender == ContactGenders.Male ||
						contactOrContactPerson.Salutation.Gender == ContactGenders.Female
					)
				)
				{
					elements.Add(titleElement);
				}
				
				// The placeholder here depends on the record's Gender, not on the salutation's
				// gender as in the handler above.
				nameElement =
					new TextEditElement
						(
							contactOrContactPerson.Name,
							false,
							contactOrContactPerson.Gender != ContactGenders.None ?
							Localization.GetString("Contact.Name") :
							Localization.GetString("Contact.Company")
						);
				elements.Add(nameElement);
				
				name2Element =
					new TextEditElement
						(
							contactOrContactPerson.Name2,
							false,
							contactOrContactPerson.Gender != ContactGenders.None ?
							Localization.GetString("Contact.FirstName") :
							Localization.GetString("Contact.AdditionalName")
						);
				elements.Add(name2Element);
				
				if (contactOrContactPerson is Contact)
				{
					// Created for every contact even when hidden, so the salutation handler can
					// insert it later. It is added only when the salutation is not male or female.
					name3Element =
						new TextEditElement
							(
								((Contact)contactOrContactPerson).Name3,
								false,
								Localization.GetString("Contact.AdditionalName2")
							);
					if (contactOrContactPerson.Salutation != null &&
						contactOrContactPerson.Salutation.Gender != null &&
						(
							contactOrContactPerson.Salutation.Gender == ContactGenders.Male ||
							contactOrContactPerson.Salutation.Gender == ContactGenders.Female
						)
					)
					{
					}
					else
					{
						elements.Add(name3Element);
					}
				}
				
				// The default switch exists only on servers of build 160 or later; when it is
				// missing, GetContactOrContactPerson leaves IsDefault unset.
				if (contactOrContactPerson is ContactPerson && Client.ServerBuild >= 160)
				{
					isDefaultElement =
						new LabelWithSwitchElement
							(
								Localization.GetString("Default"),
								((ContactPerson)contactOrContactPerson).IsDefault ?? false
							);
					isDefaultElement.TextColor = Color.ForegroundGray;
					elements.Add(isDefaultElement);
				}
				
				if (contactOrContactPerson is Contact)
				{
					elements.Add(new HeaderElement(""));
					
					warningElement =
						new ImageLabelWithTextEditElement
							(
								Client.ImageFromName("Warning"),
								"",
								((Contact)contactOrContactPerson).Warning
							);
					warningElement.ShowText = false;
					warningElement.PlaceHolderText = Localization.GetString("Contact.Warning");
					warningElement.TextColor = Color.ForegroundGray;
					warningElement.TextEditTextColor = Color.Red;
					warningElement.AlignWithText = false;
					elements.Add(warningElement);
					
					assignedToElement =
						new PickerEditElement
							(
								Localization.GetString("AssignedTo"),
								((Contact)contactOrContactPerson).AssignedTo,
								assignedToValues
							)
							{
								AllowNullValue = true
							};
					assignedToElement.Image = Client.ImageFromName("UserGroup");
					assignedToElement.TextColor = Color.ForegroundGray;
					elements.Add(assignedToElement);
				}
				
				if (contactOrContactPerson is ContactPerson)
				{
					elements.Add(new HeaderElement(""));
					
					// Keeps the current department selectable. For example, "Sales" with a server
					// list of ["IT"] makes the list ["IT", "Sales"]; a blank department adds
					// nothing.
					if
					(
					    Text.Trim(((ContactPerson)contactOrContactPerson).Department).Length > 0 &&
					    !departmentValues.Contains(((ContactPerson)contactOrContactPerson).Department)
					)
					{
						departmentValues.Add(((ContactPerson)contactOrContactPerson).Department);
					}
					departmentElement =
						new PickerEditElement
							(
								Localization.GetString("ContactPerson.Department"),
								((ContactPerson)contactOrContactPerson).Department,
								departmentValues
							)
							{
								AllowNullValue = true
							};
					departmentElement.TextColor = Color.ForegroundGray;
					elements.Add(departmentElement);
					
					positionElement =
						new PickerEditElement
							(
								Localization.GetString("ContactPerson.Position"),
								((ContactPerson)contactOrContactPerson).Position,
								positionValues
							)
							{
								AllowNullValue = true
							};
					positionElement.TextColor = Color.ForegroundGray;
					elements.Add(positionElement);
				}
				
				elements.Add(new HeaderElement(Localization.GetString("Associated")));
				
				if (contactOrContactPerson is Contact)
				{
					ImageLabelElement el =
						new ImageLabelElement
							(
								Client.ImageFromName("ContactPersons"),
								Localization.GetString("Contact.ContactPersons")
							);
					// Opens the contact persons container with true; the entry for previous
					// contact persons below passes false.
					el.Clicked += (async (sender, e) =>
					{
						e.Handled = true;
						
						ContactPersonsContainer container =
							new ContactPersonsContainer
								(
									this,
									(Contact)contactOrContactPerson,
									true
								);
						await container.Show();
					});
					elements.Add(el);

					if (((Contact)contactOrContactPerson).HasInactiveContactPersons == true)
					{
						el =
							new ImageLabelElement
								(
									Client.ImageFromName("Empty"),
									Localization.GetString("Contact.PreviousContactPersons")
								);
						el.Clicked += (async (sender, e) =>
						{
							e.Handled = true;
							
							ContactPersonsContainer container =
								new ContactPersonsContainer
									(
										this,
										(Contact)contactOrContactPerson,
										false
									);
							await container.Show();
						});
						elements.Add(el);
					}
				}
				
				// Singular header for a contact person, who holds at most one address.
				if (contactOrContactPerson is ContactPerson)
				{
					addressesHeaderElement =
						new HeaderElement
							(
								Localization.GetString("Address")
							);
				}
				else
				{
					addressesHeaderElement =
						new HeaderElement
							(
								Localization.GetString("Addresses")
							);
				}
				elements.Add(addressesHeaderElement);
				// Passing the list makes AddAddresses append to it instead of inserting live
				// elements.
				AddAddresses(elements);
				addAddressElement =
					new ImageLabelElement
						(
							Client.ImageFromName("Add"),
							Localization.GetString("AddAddress")
						);
				addAddressElement.Clicked += (async (sender, e) =>
				{
					EditContactAddressContainer container = new EditContactAddressContainer(this, contactOrContactPerson);
					await container.ShowModal();
				});
				// A contact always gets the add row. A contact person gets it only when the first
				// address is missing or empty, for example when the address list is empty.
				if (!(contactOrContactPerson is ContactPerson) ||
				    addresses.Count == 0 ||
				    addresses[0] == null ||
				    addresses[0].IsEmpty
				)
				{
					elements.Add(addAddressElement);
				}
				
				// Phone numbers and email addresses have no per-type limit, so their add rows are
				// always present.
				phoneNumbersHeaderElement =
					new HeaderElement
						(
							Localization.GetString("PhoneNumbers")
						);
				elements.Add(phoneNumbersHeaderElement);
				AddPhoneNumbers(elements);
				ImageLabelElement addPhoneNumberElement = new ImageLabelElement(Client.ImageFromName("Add"), Localization.GetString("AddPhoneNumber"));
				addPhoneNumberElement.Clicked += (async (sender, e) =>
				{
					EditContactPhoneNumberContainer container = new EditContactPhoneNumberContainer(this, contactOrContactPerson);
					await container.ShowModal();
				});
				elements.Add(addPhoneNumberElement);
				
				emailAddressesHeaderElement =
					new HeaderElement
						(
							Localization.GetString("EmailAddresses")
						);
				elements.Add(emailAddressesHeaderElement);
				AddEmailAddresses(elements);
				ImageLabelElement addEmailAddressElement = new ImageLabelElement(Client.ImageFromName("Add"), Localization.GetString("AddEmailAddress"));
				addEmailAddressElement.Clicked += (async (sender, e) =>
				{
					EditContactEmailAddressContainer container = new EditContactEmailAddressContainer(this, contactOrContactPerson);
					await container.ShowModal();
				});
				elements.Add(addEmailAddressElement);
				
				elements.Add(new HeaderElement(Localization.GetString("Website")));
				
					websiteElement =
						new TextEditElement
							(
								contactOrContactPerson.Website,
								false,
								""
							)
							{
								Kind = Kinds.Url
							};
				elements.Add(websiteElement);
				
				elements.Add(new HeaderElement(Localization.GetString("Information")));
				
				// A null birthday is shown as DateTime.MinValue.
				birthdayElement =
					new DateTimeEditElement
						(
							Localization.GetString("Birthday"),
							contactOrContactPerson.Birthday ?? DateTime.MinValue,
							DateTimeEditElement.Kinds.Date,
							true,
							true
						);
				birthdayElement.Image = Client.ImageFromName("Birthday");
				birthdayElement.TextColor = Color.ForegroundGray;
				elements.Add(birthdayElement);
				
				// The show-in-overview switch needs server build 160. When it is absent,
				// GetContactOrContactPerson copies the loaded value, so this field never shows up
				// as a difference.
				if (Client.ServerBuild >= 160)
				{
					showBirthdayInOverviewElement =
						new LabelWithSwitchElement
							(
								Localization.GetString
								(
									"Contact.ShowBirthdayInOverview"
								),
								contactOrContactPerson.ShowBirthdayInOverview ?? false
							);
					showBirthdayInOverviewElement.HideEmptyImage = false;
					showBirthdayInOverviewElement.TextColor = Color.ForegroundGray;
					elements.Add(showBirthdayInOverviewElement);
				}
				
				// Anniversary and match code appear only on version 5.5 or later;
				// GetContactOrContactPerson uses the same check before reading them.
				if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
				{
					anniversaryElement =
						new DateTimeEditElement
							(
								Localization.GetString("Anniversary"),
								contactOrContactPerson.Anniversary ?? DateTime.MinValue,
								DateTimeEditElement.Kinds.Date,
								true,
								true
							);
					anniversaryElement.Image = Client.ImageFromName("Appointment");
					anniversaryElement.TextColor = Color.ForegroundGray;
					elements.Add(anniversaryElement);
					
					matchCodeElement =
						new LabelWithTextEditElement
							(
								Localization.GetString("MatchCode"),
								contactOrContactPerson.MatchCode
							);
					matchCodeElement.TextColor = Color.ForegroundGray;
					matchCodeElement.HideEmptyImage = false;
					matchCodeElement.TextEditHorizontalAlignment = HorizontalAlignments.Right;
					elements.Add(matchCodeElement);
				}
				
				elements.Add(new HeaderElement(Localization.GetString("Notes")));
				
				notesElement =
					new TextEditElement
						(
							contactOrContactPerson.Notes,
							true,
							""
						);
				notesElement.MaximumHeight = 0;
				elements.Add(notesElement);
			}
			return elements;
		}
		
		/// <summary>
		/// Drops the element references. The three element-tracking lists become null too, so the
		/// Reload and Add methods must not run after disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			salutationElement = null;
			titleElement = null;
			nameElement = null;
			name2Element = null;
			name3Element = null;
			isDefaultElement = null;
			warningElement = null;
			assignedToElement = null;
			departmentElement = null;
			positionElement = null;
			addressesHeaderElement = null;
			addressesElements = null;
			addAddressElement = null;
			phoneNumbersHeaderElement = null;
			phoneNumbersElements = null;
			emailAddressesHeaderElement = null;
			emailAddressesElements = null;
			websiteElement = null;
			notesElement = null;
			birthdayElement = null;
			showBirthdayInOverviewElement = null;
			anniversaryElement = null;
			 
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Places a temporary element after the header, removes the tracked address elements,
		/// inserts the rebuilt ones, and removes the temporary element last.
		/// </summary>
		private void ReloadAddresses()
		{
			Element dummy = new Element();
			AddElement(dummy, addressesHeaderElement, false);
			foreach (IElement element in addressesElements)
			{
				RemoveElement(element, false);
			}
			AddAddresses(null);
			RemoveElement(dummy, false);
		}
		
		/// <summary>
		/// Works in two modes. With a list (the first build), elements are appended to it. With
		/// null, each element is inserted live after the previous one, chaining previousElement so
		/// the shown order matches the list. Every address first gets its back-reference to the
		/// record.
		/// </summary>
		private void AddAddresses(List<IElement> elements)
		{
			foreach (Address address in addresses)
			{
				address.ContactOrContactPerson = contactOrContactPerson;
			}
			addressesElements.Clear();
			IElement previousElement = addressesHeaderElement;
			// Contacts show every non-empty address; contact persons show only the first.
			if (contactOrContactPerson is Contact)
			{
				foreach (Address address in addresses)
				{
					if (address != null && !address.IsEmpty)
					{
                        AddressElement addressElement = new AddressElement(address);
						addressElement.CanRemove = true;
                        // Removes the entry from the working list; the next
                        // GetContactOrContactPerson then omits it.
                        addressElement.OnRemove += (async (element) =>
						{
							addresses.Remove(addressElement.Address);
							if (contactOrContactPerson is ContactPerson)
							{
								if (addresses.Count == 0 || addresses[0] == null || addresses[0].IsEmpty)
								{
									if (!ContainsElement(addAddressElement))
									{
										AddElement(addAddressElement, addressesHeaderElement, false);
									}
								}
							}
							return true;
						});
                        addressElement.Clicked += (async (sender, e) =>
						{
							e.Handled = true;
							// Edits the address captured for this iteration.
							EditContactAddressContainer container = new EditContactAddressContainer(this, address);
							await container.ShowModal();
						});
						addressesElements.Add(addressElement);
						
						if (elements != null)
						{
                            elements.Add(addressElement);
						}
						else
						{
                            AddElement(addressElement, previousElement, false);
                            previousElement = addressElement;
						}
					}
				}
			}
			else if (contactOrContactPerson is ContactPerson && addresses.Count > 0 && addresses[0] != null && !addresses[0].IsEmpty)
			{
                // Single address of a contact person.
                AddressElement addressElement = new AddressElement(addresses[0]);
				addressElement.CanRemove = true;
                // When the only address is removed, the add row is restored under the header so a
                // new address can be entered.
                addressElement.OnRemove += (async (element) =>
				{
					addresses.Remove(addressElement.Address);
					if (contactOrContactPerson is ContactPerson)
					{
						if (addresses.Count == 0 || addresses[0] == null || addresses[0].IsEmpty)
						{
							if (!ContainsElement(addAddressElement))
							{
								AddElement(addAddressElement, addressesHeaderElement, false);
							}
						}
					}
					return true;
				});
                addressElement.Clicked += (async (sender, e) =>
				{
					e.Handled = true;
					// addresses[0] is read at click time, so the click opens whatever entry is
					// first by then.
					EditContactAddressContainer container = new EditContactAddressContainer(this, addresses[0]);
					await container.ShowModal();
				});
				addressesElements.Add(addressElement);
				
				if (elements != null)
				{
                    elements.Add(addressElement);
				}
				else
				{
                    AddElement(addressElement, previousElement, false);
                    previousElement = addressElement;
				}
			}
			// Live mode only: the add row is removed when a contact person now has an address.
			// Otherwise it is inserted after the last address element if it is not already shown.
			if (elements == null)
			{
				if (contactOrContactPerson is ContactPerson &&
				    addresses.Count > 0 &&
				    addresses[0] != null &&
				    !addresses[0].IsEmpty
				)
				{
				    if (ContainsElement(addAddressElement))
					{
					    RemoveElement(addAddressElement);
					}
				}
				else if (!ContainsElement(addAddressElement))
				{
					AddElement(addAddressElement, previousElement, false);
				}
			}
		}
		
		/// <summary>
		/// Removes the tracked phone elements and inserts fresh ones. Unlike addresses, no
		/// temporary element is used.
		/// </summary>
		private void ReloadPhoneNumbers()
		{
			foreach (IElement element in phoneNumbersElements)
			{
				RemoveElement(element, false);
			}
			AddPhoneNumbers(null);
		}
		
		/// <summary>
		/// Same two-mode build as AddAddresses, without any per-type limit.
		/// </summary>
		private void AddPhoneNumbers(List<IElement> elements)
		{
			foreach (PhoneNumber phoneNumber in phoneNumbers)
			{
				phoneNumber.ContactOrContactPerson = contactOrContactPerson;
			}
            phoneNumbersElements.Clear();
			IElement previousElement = phoneNumbersHeaderElement;
			foreach (PhoneNumber phoneNumber in phoneNumbers)
			{
				if (phoneNumber != null && !phoneNumber.IsEmpty)
				{
                    PhoneNumberElement phoneNumberElement = new PhoneNumberElement(phoneNumber);
                    phoneNumberElement.CanRemove = true;
                    // Only the working list is updated here.
                    phoneNumberElement.OnRemove += (async (element) =>
                    {
                        phoneNumbers.Remove(phoneNumberElement.PhoneNumber);
                        return true;
                    });
                    phoneNumberElement.Clicked += (async (sender, e) =>
                    {
                        e.Handled = true;
                        EditContactPhoneNumberContainer container = new EditContactPhoneNumberContainer(this, phoneNumber);
                        await container.ShowModal();
                    });
					phoneNumbersElements.Add(phoneNumberElement);

					if (elements != null)
					{
						elements.Add(phoneNumberElement);
					}
					else
					{
						AddElement(phoneNumberElement, previousElement, false);
						previousElement = phoneNumberElement;
					}
				}
			}
			// The element after the last phone element is the add-phone row. With no phone
			// numbers, previousElement is the header, so index + 1 still lands on that row.
			if (elements == null)
			{
				MakeElementVisible(Elements[Elements.IndexOf(previousElement) + 1]);
			}
		}
		
		/// <summary>
		/// Mirrors ReloadPhoneNumbers for email addresses.
		/// </summary>
		private void ReloadEmailAddresses()
		{
			foreach (IElement element in emailAddressesElements)
			{
				RemoveElement(element, false);
			}
			AddEmailAddresses(null);
		}
		
		/// <summary>
		/// Same two-mode build and scroll as AddPhoneNumbers.
		/// </summary>
		private void AddEmailAddresses(List<IElement> elements)
		{
			foreach (EmailAddress emailAddress in emailAddresses)
			{
				emailAddress.ContactOrContactPerson = contactOrContactPerson;
			}
			emailAddressesElements.Clear();
			IElement previousElement = emailAddressesHeaderElement;
			foreach (EmailAddress emailAddress in emailAddresses)
			{
				if (emailAddress != null && !emailAddress.IsEmpty)
				{
                    EmailAddressElement emailAddressElement = new EmailAddressElement(emailAddress);
                    emailAddressElement.CanRemove = true;
                    emailAddressElement.OnRemove += (async (element) =>
                    {
                        emailAddresses.Remove(emailAddressElement.EmailAddress);
                        return true;
                    });
                    emailAddressElement.Clicked += (async (sender, e) =>
					{
						e.Handled = true;
						EditContactEmailAddressContainer container = new EditContactEmailAddressContainer(this, emailAddress);
						await container.ShowModal();
					});
					emailAddressesElements.Add(emailAddressElement);

					if (elements != null)
					{
						elements.Add(emailAddressElement);
					}
					else
					{
						AddElement(emailAddressElement, previousElement, false);
						previousElement = emailAddressElement;
					}
				}
			}
			if (elements == null)
			{
				MakeElementVisible(Elements[Elements.IndexOf(previousElement) + 1]);
			}
		}
		
		/// <summary>
		/// Only new records move focus to the salutation picker; existing records open without
		/// focusing an element.
		/// </summary>
		protected override void ActivateFirstElement()
		{
			if (isNew)
			{
				FocusElement(salutationElement);
			}
		}
		
		/// <summary>
		/// Builds a new object of the loaded record's type from the current element values and the
		/// working lists. Both Modified and Save call it, and it changes no state.
		/// </summary>
		private ContactOrContactPerson GetContactOrContactPerson()
		{
			ContactOrContactPerson person;
			if (contactOrContactPerson is ContactPerson)
			{
				person = new ContactPerson();
			}
			else
			{
				person = new Contact();
			}
			person.Guid = contactOrContactPerson.Guid;
			if (salutationElement.Value is Salutation)
			{
				person.Salutation = (Salutation)salutationElement.Value;
			}
			else
			{
				person.Salutation = null;
			}
			// A hidden title is written as null even if a value was picked earlier.
			if (ContainsElement(titleElement) && titleElement.Value is Title)
			{
				person.Title = (Title)titleElement.Value;
			}
			else
			{
				person.Title = null;
			}
			person.Name = nameElement.Text;
			person.Name2 = name2Element.Text;
			if (person is ContactPerson && isDefaultElement != null)
			{
                ((ContactPerson)person).IsDefault = isDefaultElement.SwitchValue;
			}
			if (person is Contact)
			{
				// A hidden Name3 is written as an empty string.
				if (ContainsElement(name3Element))
				{
					((Contact)person).Name3 = name3Element.Text;
				}
				else
				{
					((Contact)person).Name3 = "";
				}
				((Contact)person).Warning = warningElement.TextEditText;
			}
			// The letter salutation has no element, so it is copied from the loaded record and
			// never differs.
			person.LetterSalutation = contactOrContactPerson.LetterSalutation;
			if (person is Contact)
			{
				((Contact)person).LetterSalutation2 = ((Contact)contactOrContactPerson).LetterSalutation2;
			}
			if (person is Contact)
			{
				// Non-user picker values, including none, become null.
				if (assignedToElement.Value is UserBase)
				{
					((Contact)person).AssignedTo = (UserBase)assignedToElement.Value;
				}
				else
				{
					((Contact)person).AssignedTo = null;
				}
			}
			if (person is ContactPerson)
			{
				if (departmentElement.Value is string)
				{
					((ContactPerson)person).Department = (string)departmentElement.Value;
				}
				else
				{
					((ContactPerson)person).Department = null;
				}
				if (positionElement.Value is ContactPersonPosition)
				{
					((ContactPerson)person).Position = (ContactPersonPosition)positionElement.Value;
				}
				else
				{
					((ContactPerson)person).Position = null;
				}
			}
			person.Website = websiteElement.Text;
			// Notes are trimmed after their line breaks are normalized, so trailing whitespace
			// alone does not count as a change.
			person.Notes = notesElement.Text != null ? Text.NormalizeLineBreaks(notesElement.Text).Trim() : null;
			// The birthday is always a non-null date with the time part dropped.
			person.Birthday = birthdayElement.DateTime.Date;
			
			if (showBirthdayInOverviewElement != null)
			{
				person.ShowBirthdayInOverview = showBirthdayInOverviewElement.SwitchValue;
			}
			else
			{
				person.ShowBirthdayInOverview = contactOrContactPerson.ShowBirthdayInOverview;
			}
			
            // anniversaryElement and matchCodeElement exist exactly when this same version check
            // passes in GetElements.
            if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
            {
                person.Anniversary = anniversaryElement.DateTime.Date;
				person.MatchCode = matchCodeElement.TextEditText;
            }
			
			// A contact gets a copy of the whole list. A contact person gets the first entry, or a
			// Delete-marked address carrying the old Guid when the list is now empty but the
			// loaded address was not. For example, removing the only address yields an Address
			// with ModificationType Delete.
			if (person is Contact)
			{
				((Contact)person).Addresses = new List<Address>();
				foreach (Address address in addresses)
				{
					((Contact)person).Addresses.Add(address);
				}
			}
			else if (addresses.Count > 0)
			{
				((ContactPerson)person).Address = addresses[0];
			}
			else if (((ContactPerson)contactOrContactPerson).Address != null && !((ContactPerson)contactOrContactPerson).Address.IsEmpty)
			{
				((ContactPerson)person).Address = new Address();
				((ContactPerson)person).Address.ModificationType = ModificationTypes.Delete;
				((ContactPerson)person).Address.Guid = ((ContactPerson)contactOrContactPerson).Address.Guid;
			}
			
			person.PhoneNumbers = new List<PhoneNumber>();
			foreach (PhoneNumber phoneNumber in phoneNumbers)
			{
				person.PhoneNumbers.Add(phoneNumber);
			}
			
			person.EmailAddresses = new List<EmailAddress>();
			foreach (EmailAddress emailAddress in emailAddresses)
			{
				person.EmailAddresses.Add(emailAddress);
			}
			
			// Copied unchanged from the loaded record; AssignedTo keeps the value chosen in the
			// picker above.
			person.Attributes = contactOrContactPerson.Attributes;
			// Fields without elements are copied from the loaded record so they never appear as
			// differences.
			if (person is Contact)
			{
				((Contact)person).Abc = ((Contact)contactOrContactPerson).Abc;
				((Contact)person).BankAccount = ((Contact)contactOrContactPerson).BankAccount;
				((Contact)person).BankBIC = ((Contact)contactOrContactPerson).BankBIC;
				((Contact)person).BankIBAN = ((Contact)contactOrContactPerson).BankIBAN;
				((Contact)person).BankId = ((Contact)contactOrContactPerson).BankId;
				((Contact)person).BankName = ((Contact)contactOrContactPerson).BankName;
				((Contact)person).CustomerNo = ((Contact)contactOrContactPerson).CustomerNo;
				((Contact)person).Employees = ((Contact)contactOrContactPerson).Employees;
				((Contact)person).FoundedIn = ((Contact)contactOrContactPerson).FoundedIn;
				((Contact)person).Industry = ((Contact)contactOrContactPerson).Industry;
				((Contact)person).LegalForm = ((Contact)contactOrContactPerson).LegalForm;
				((Contact)person).Origin = ((Contact)contactOrContactPerson).Origin;
				((Contact)person).State = ((Contact)contactOrContactPerson).State;
				((Contact)person).TradeRegister = ((Contact)contactOrContactPerson).TradeRegister;
				((Contact)person).TradeRegisterVerified = ((Contact)contactOrContactPerson).TradeRegisterVerified;
				((Contact)person).TurnOver = ((Contact)contactOrContactPerson).TurnOver;
				((Contact)person).Type = ((Contact)contactOrContactPerson).Type;
				((Contact)person).VatId = ((Contact)contactOrContactPerson).VatId;
				((Contact)person).VendorNo = ((Contact)contactOrContactPerson).VendorNo;
			}
			// An explicit mark from the options menu overrides the loaded Active value.
			if (person is ContactPerson)
			{
				if (markedAsInActive)
				{
				    ((ContactPerson)person).Active = false;
				}
				else if (markedAsActive)
				{
				    ((ContactPerson)person).Active = true;
				}
				else
				{
				    ((ContactPerson)person).Active = ((ContactPerson)contactOrContactPerson).Active;
				}
				((ContactPerson)person).ContactAddress = ((ContactPerson)contactOrContactPerson).ContactAddress;
				((ContactPerson)person).Responsibilities = ((ContactPerson)contactOrContactPerson).Responsibilities;
			}
			return person;
		}
		
		/// <summary>
		/// Rebuilds the edited copy on every read and compares it with the loaded record.
		/// </summary>
		public override bool Modified
		{
			get
			{
				return IsDifferent(contactOrContactPerson, GetContactOrContactPerson());
			}
		}
		
		/// <summary>
		/// Sends New or Update with the differences that GetDifferences returns. When nothing
		/// differs, it returns true without calling the server.
		/// </summary>
		public override async Task<bool> Save()
		{
			bool different;
		    ContactOrContactPerson person =
				(ContactOrContactPerson)GetDifferences
				(
				    contactOrContactPerson,
				    GetContactOrContactPerson(),
				    isNew,
				    out different
				);
			if (!different)
			{
				return true;
			}
			ContactsActionsRequest request = new ContactsActionsRequest();
			request.Kind = isNew ? ContactsActionsRequestKinds.New : ContactsActionsRequestKinds.Update;
			// A new record needs a parent: the category is checked first, then the contact.
			// Updates send none.
			request.Parent = isNew ? (categoryForNewContact != null ? categoryForNewContact.Guid : contactForNewContactPersonOrSubContact.Guid) : (Guid?)null;
			request.Contact = person is Contact ? (Contact)person : null;
			request.ContactPerson = person is ContactPerson ? (ContactPerson)person : null;
			ContactsActionsResponse response = await Client.PostOrGetAsync(request);
			// On success, other views are refreshed with the saved record, which then becomes the
			// new baseline, so Modified starts comparing against it.
			if (response.Ok)
			{
				if (response.Contact != null)
				{
					await Refreshs.InvokeRefreshContact((ContactOrContactPerson)response.Contact, response.ShowForCategories, response.ShowForCategoriesLinks, response.ShowForContacts);
				}
				else if (response.ContactPerson != null)
				{
					await Refreshs.InvokeRefreshContact((ContactOrContactPerson)response.ContactPerson, response.ShowForCategories, response.ShowForCategoriesLinks, response.ShowForContacts);
				}
				isNew = false;
				if (response.Contact != null)
				{
					contactOrContactPerson = response.Contact;
				}
				else if (response.ContactPerson != null)
				{
					contactOrContactPerson = response.ContactPerson;
				}
				return true;
			}
			else
			{
				// On failure, the server's error is kept in saveErrorMessage and false is
				// returned, leaving the baseline and isNew unchanged.
				saveErrorMessage = response.Error;
				return false;
			}
		}
		
		/// <summary>
		/// Unlocks the record on the server when it has a non-empty Guid. The call is synchronous
		/// and its Ok result is discarded, so a failed unlock goes unnoticed here.
		/// </summary>
		internal void Closed()
		{
			if (contactOrContactPerson != null &&
			    contactOrContactPerson.Guid != Guid.Empty
			)
			{
				_ = Client.PostOrGet(new ContactsActionsRequest
				                     {
				                         Kind = ContactsActionsRequestKinds.Unlock,
				                         Guids = new List<Guid>
				                         {
				                             contactOrContactPerson.Guid != null ? (Guid)contactOrContactPerson.Guid : Guid.Empty
				                         }
				                     }).Ok;
			}
		}
		
		/// <summary>
		/// Called with an address that was added or edited. A new address is marked New and
		/// appended; a contact person's list is cleared first, so it still holds only one. An
		/// edited one replaces the entry with the same Guid and is marked Update. With no match
		/// nothing is replaced, but the default handling and reload still run.
		/// </summary>
		internal void AddressChanged(Address address, bool isNew)
		{
			if (isNew)
			{
				if (contactOrContactPerson is ContactPerson)
				{
					addresses.Clear();
				}
				address.ModificationType = ModificationTypes.New;
				addresses.Add(address);
			}
			else
			{
				for (int i = 0; i < addresses.Count; i++)
				{
					if (addresses[i].Guid == address.Guid)
					{
						address.ModificationType = ModificationTypes.Update;
						addresses[i] = address;
						break;
					}
				}
			}
			// Only one default is kept. For example, with A marked default and B then saved as
			// default, A.IsDefault becomes false.
			if (address.IsDefault ?? false)
			{
				for (int i = 0; i < addresses.Count; i++)
				{
					if (addresses[i] != address)
					{
						if (addresses[i].IsDefault ?? false)
						{
							addresses[i].IsDefault = false;
						}
					}
				}
			}
			ReloadAddresses();
		}
		
		/// <summary>
		/// Same rules as AddressChanged, without the single-entry limit.
		/// </summary>
		internal void PhoneNumberChanged(PhoneNumber phoneNumber, bool isNew)
		{
			if (isNew)
			{
				phoneNumber.ModificationType = ModificationTypes.New;
				phoneNumbers.Add(phoneNumber);
			}
			else
			{
				for (int i = 0; i < phoneNumbers.Count; i++)
				{
					if (phoneNumbers[i].Guid == phoneNumber.Guid)
					{
						phoneNumber.ModificationType = ModificationTypes.Update;
						phoneNumbers[i] = phoneNumber;
						break;
					}
				}
			}
			if (phoneNumber.IsDefault ?? false)
			{
				for (int i = 0; i < phoneNumbers.Count; i++)
				{
					if (phoneNumbers[i] != phoneNumber)
					{
						if (phoneNumbers[i].IsDefault ?? false)
						{
							phoneNumbers[i].IsDefault = false;
						}
					}
				}
			}
			ReloadPhoneNumbers();
		}
		
		/// <summary>
		/// Same rules as AddressChanged, without the single-entry limit.
		/// </summary>
		internal void EmailAddressChanged(EmailAddress emailAddress, bool isNew)
		{
			if (isNew)
			{
				emailAddress.ModificationType = ModificationTypes.New;
				emailAddresses.Add(emailAddress);
			}
			else
			{
				for (int i = 0; i < emailAddresses.Count; i++)
				{
					if (emailAddresses[i].Guid == emailAddress.Guid)
					{
						emailAddress.ModificationType = ModificationTypes.Update;
						emailAddresses[i] = emailAddress;
						break;
					}
				}
			}
			if (emailAddress.IsDefault ?? false)
			{
				for (int i = 0; i < emailAddresses.Count; i++)
				{
					if (emailAddresses[i] != emailAddress)
					{
						if (emailAddresses[i].IsDefault ?? false)
						{
							emailAddresses[i].IsDefault = false;
						}
					}
				}
			}
			ReloadEmailAddresses();
		}
		
		/// <summary>
		/// Contact persons on build 160 or later get a single toggle. It is based on the loaded
		/// Active value, not on the marks, and a null Active offers MarkAsActive.
		/// </summary>
		internal Options GetOptions()
		{
			Options options = new Options();
			if (contactOrContactPerson is ContactPerson && Client.ServerBuild >= 160)
			{
				if (((ContactPerson)contactOrContactPerson).Active ?? false)
				{
					options.Add(Localization.GetString("ContactPerson.MarkAsInActive"), HandleMarkAsInActiveAction);
				}
				else
				{
					options.Add(Localization.GetString("ContactPerson.MarkAsActive"), HandleMarkAsActiveAction);
				}
			}
			return options;
		}
		
		/// <summary>
		/// Only sets the flag. The change reaches the server through Save, via
		/// GetContactOrContactPerson.
		/// </summary>
		private async Task HandleMarkAsInActiveAction()
		{
		    markedAsInActive = true;
		    markedAsActive = false;
		}
		
		/// <summary>
		/// Counterpart of HandleMarkAsInActiveAction; clears the opposite flag so only one mark
		/// applies.
		/// </summary>
		private async Task HandleMarkAsActiveAction()
		{
		    markedAsActive = true;
		    markedAsInActive = false;
		}
	}
}
