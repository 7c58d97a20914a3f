/*
 * Builds the detail screen for one contact or contact person as a flat list of header and row
 * elements for the GroupedList base. GetElements fetches the record by the constructor's Guid and
 * keeps it in contactOrContactPerson, which every other method and click handler reads. The public
 * refresh methods change that in-memory record, either by replacing it or by copying fresh
 * first/last-contact values from the server. They then rebuild the rows through
 * ReloadElementsWithoutLoadingData, which sets doNotLoadData so the rebuild reuses the record
 * instead of fetching it again. GetOptions returns null until a record has been loaded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile.Lists {
  /// <summary>
  /// Detail list for a Contact or ContactPerson. The three include flags decide whether the
  /// category row, the owning contact of a person and the parent of a sub-contact are shown.
  /// </summary>
  public class ContactGroupedList : GroupedList {
    /// <summary>
    /// Record passed to the constructor. Only its Guid is used, as the key of the server fetch in
    /// GetElements.
    /// </summary>
    private ContactBase contactToLoad;
    private bool includeCategory;
    /// <summary>
    /// The loaded record that every section and click handler reads. It is null until the first
    /// fetch returns a Contact or ContactPerson, and it can later be swapped by RefreshContact. The
    /// click lambdas read this field when clicked, not when built, so they always act on the
    /// current record.
    /// </summary>
    private ContactOrContactPerson contactOrContactPerson;
    /// <summary>
    /// True only while ReloadElementsWithoutLoadingData is running. GetElements reads it to skip
    /// its server fetch.
    /// </summary>
    private bool doNotLoadData;
    /// <summary>
    /// These initializers are always overwritten by the only constructor, so the true defaults
    /// never take effect.
    /// </summary>
    private bool includeContactForContactPerson = true;
    private bool includeParentContactForSubContact = true;

    public ContactGroupedList(ContactBase contact, bool includeCategory, bool includeContactForContactPerson, bool includeParentContactForSubContact) {
      this.contactToLoad = contact;
      this.includeCategory = includeCategory;
      this.includeContactForContactPerson = includeContactForContactPerson;
      this.includeParentContactForSubContact = includeParentContactForSubContact;
    }

    public ContactOrContactPerson ContactOrContactPerson {
      get {
        return this.contactOrContactPerson;
      }
    }

    /// <summary>
    /// Replaces the shown record with one the caller already holds, for example after an edit. It
    /// rebuilds the rows from that object without asking the server.
    /// </summary>
    public async Task RefreshContact(ContactOrContactPerson contactOrContactPerson) {
      this.contactOrContactPerson = contactOrContactPerson;

      await this.ReloadElementsWithoutLoadingData();
    }

    /// <summary>
    /// Called when a history entry changes. It re-queries the first and last contact dates only
    /// when the entry belongs to the shown record. Otherwise nothing happens, including when no
    /// record is loaded yet.
    /// </summary>
    public async Task RefreshHistoryEntry(HistoryEntry historyEntry) {
      // Check if the updated HistoryEntry is linked to the current ContactOrContactPerson.
      // If this is the case we load the first and last contact attributes again and refresh the list.
      if (this.contactOrContactPerson != null) {
        // First case: a Contact is shown and the entry's Contact has the same Guid, or a
        // ContactPerson is shown and the entry's ContactPerson has the same Guid. The `is
        // ContactPerson` test picks which of the entry's two links to compare.
        if ((!(this.contactOrContactPerson is ContactPerson) && (historyEntry.Contact != null) && (historyEntry.Contact.Guid == this.contactOrContactPerson.Guid)) || ((this.contactOrContactPerson is ContactPerson) && (historyEntry.ContactPerson != null) && (historyEntry.ContactPerson.Guid == this.contactOrContactPerson.Guid))) {
          await this.RefreshFirstAndLastContact();
        }
        // If the updated HistoryEntry contains the current Contact as Contact we load contact person first and last contact if the current Contact is the Contact of the Contact person
        else if ((this.contactOrContactPerson is ContactPerson) && (historyEntry.Contact != null) && (historyEntry.ContactPerson == null)) {
          // Guid.Empty marks "contact of this person not known yet". It also makes the later
          // comparison fail when neither lookup finds a contact.
          Guid contactGuid = Guid.Empty;
          if (this.contactOrContactPerson is ContactPerson && ((ContactPerson)this.contactOrContactPerson).Contact != null) {
            // The Guid is nullable, so a contact without a Guid also falls back to Guid.Empty and
            // triggers the server lookup below.
            contactGuid = ((ContactPerson)this.contactOrContactPerson).Contact.Guid ?? Guid.Empty;
          }
          if (contactGuid == Guid.Empty) {
            // The loaded person has no usable Contact link, so the person is fetched again to
            // learn which contact it belongs to. This costs one extra round trip per changed
            // entry.
            ContactsResponse response = await Client.GetAsync(new ContactsRequest() { Kind = ContactsRequestKinds.ContactPerson, Guid = this.contactOrContactPerson.Guid });
            if (response.ContactPerson != null && response.ContactPerson.Contact != null) {
              contactGuid = response.ContactPerson.Contact.Guid ?? Guid.Empty;
            }
          }
          // Refreshes only when the person's contact is the entry's contact. For example, a person
          // under contact A is not refreshed for an entry on contact B.
          if (contactGuid == historyEntry.Contact.Guid) {
            await this.RefreshFirstAndLastContact();
          }
        }
      }
    }

    /// <summary>
    /// Called after a history entry is deleted. The two dates only need a refresh when the deleted
    /// entry is the one they point to, matched by Guid.
    /// </summary>
    public async Task RemoveHistoryEntry(Guid historyEntry) {
      // Check if the deleted HistoryEntry is used as the first or last contact. In this case we have to retrieve the first and last contact again.
      if (this.contactOrContactPerson.FirstContactGuid == historyEntry || this.contactOrContactPerson.LastContactGuid == historyEntry) {
        await this.RefreshFirstAndLastContact();
      }
    }

    /// <summary>
    /// Fetches the current record again but copies only the four first/last-contact fields into the
    /// existing object. Other values and any references to that object stay as they are. The rows
    /// are then rebuilt from memory.
    /// </summary>
    private async Task RefreshFirstAndLastContact() {
      ContactsResponse response = await Client.GetAsync(new ContactsRequest() { Kind = ContactsRequestKinds.ContactPerson, Guid = this.contactOrContactPerson.Guid });
      // The response carries either a ContactPerson or a Contact. ContactPerson wins when both are
      // set, the reverse of the preference in GetElements.
      ContactOrContactPerson contactOrContactPerson = response.ContactPerson != null ? (ContactOrContactPerson)response.ContactPerson : response.Contact;
      this.contactOrContactPerson.FirstContact = contactOrContactPerson.FirstContact;
      this.contactOrContactPerson.FirstContactGuid = contactOrContactPerson.FirstContactGuid;
      this.contactOrContactPerson.LastContact = contactOrContactPerson.LastContact;
      this.contactOrContactPerson.LastContactGuid = contactOrContactPerson.LastContactGuid;

      await this.ReloadElementsWithoutLoadingData();
    }

    /// <summary>
    /// Rebuilds the rows while doNotLoadData is set. If the base reload builds the rows through
    /// GetElements, the existing record is reused instead of being fetched.
    /// </summary>
    private async Task ReloadElementsWithoutLoadingData() {
      this.doNotLoadData = true;
      try {
        // The four flags are passed to the base reload as they stand. Their meaning is defined in
        // GroupedList.
        await base.ReloadElements(false, false, true, true);
      } finally {
        // Cleared in finally so that a failed rebuild does not leave later normal reloads stuck on
        // stale data.
        this.doNotLoadData = false;
      }
    }

    /// <summary>
    /// Builds the row list in a fixed order: General, Associated, address, phone, email, website,
    /// Information, bank, notes, then Further Data links. Each section is added only when it has
    /// data or its feature flag is on. When no record is loaded, an empty list is returned.
    /// </summary>
    protected override async Task<List<IElement>> GetElements() {
      if (this.doNotLoadData == false) {
        // The request always uses the ContactPerson kind, keyed by the constructor's Guid. The
        // server answers with whichever of Contact or ContactPerson the Guid matches.
        ContactsResponse response = await Client.GetAsync(new ContactsRequest() { Kind = ContactsRequestKinds.ContactPerson, Guid = this.contactToLoad.Guid });
        // Contact is preferred. If the response has neither, the field becomes null and the list
        // below stays empty.
        if (response.Contact != null)
          this.contactOrContactPerson = response.Contact;
        else
          this.contactOrContactPerson = response.ContactPerson;
      }

      var elements = new List<IElement>();
      if (this.contactOrContactPerson != null) {
        var container = this.GetContainer();
        // The hosting container's title follows the record's display text, so a reload after an
        // edit also updates the title.
        if (container != null)
          container.Title = this.contactOrContactPerson.ToString();

        // Called before any row reads the record, so the sub-entries used below are linked first.
        this.contactOrContactPerson.LinkSubEntries();

        elements.Add(new HeaderElement(Localization.GetString("General")));
        // The last argument is the localized text shown when the record has no name information.
        elements.Add(new GroupedListsTitleElement(this.contactOrContactPerson.Image, this.contactOrContactPerson.ToString(), Localization.GetString("Contact.NoNameInformation")));

        if (this.contactOrContactPerson is Contact) {
          // Only a non-blank warning gets a row. It is shown in red with the icon aligned to the
          // top, so long multi-line warnings keep the icon on their first line.
          if (Text.Trim(((Contact)this.contactOrContactPerson).Warning).Length > 0) {
            elements.Add(new ImageLabelElement(Client.ImageFromName("Warning"), ((Contact)this.contactOrContactPerson).Warning) {
              Clickable = false,
              MultiLine = true,
              TextColor = Core.UI.Color.Red,
              ImageVerticalAlignment = VerticalAlignments.Top
            });
          }
          if (((Contact)this.contactOrContactPerson).AssignedTo != null) {
            elements.Add(new UserOrGroupElement(Client.ImageFromName("UserGroup"), Localization.GetString("AssignedTo"), ((Contact)this.contactOrContactPerson).AssignedTo) {
              TextColor = Core.UI.Color.ForegroundGray,
              RightTextColor = Core.UI.Color.Foreground,
              Selectable = false
            });
          }
          // Ensures the single Category row below is used only when there is no Categories list
          // row. A contact never shows both.
          bool categoryAdded = false;
          if (((Contact)this.contactOrContactPerson).Categories != null && ((Contact)this.contactOrContactPerson).Categories.Count > 0) {
            ImageLabelElement categoriesElement = new ImageLabelElement(Client.ImageFromName("Categories"), Localization.GetString("Categories")) {
              Clickable = true,
              TextColor = Core.UI.Color.Foreground
            };
            // The handler casts the field at click time. If the record has since been replaced by
            // a ContactPerson, the cast would fail, so this row relies on the record staying a
            // Contact.
            categoriesElement.Clicked += async (a, c) => {
              await Global.ShowContainerForElement(new ContactCategoriesContainer((Contact) this.contactOrContactPerson), categoriesElement);
            };
            elements.Add(categoriesElement);
            categoryAdded = true;
          }
          // The single category appears only if the constructor asked for it, a category exists
          // and no Categories row was added.
          if (this.includeCategory && ((Contact)this.contactOrContactPerson).Category != null && categoryAdded == false) {
            elements.Add(new ImageLabelWithRightLabelElement(((Contact)this.contactOrContactPerson).Category.Image, Localization.GetString("Category"), ((Contact)this.contactOrContactPerson).Category.ToString()) {
              Clickable = false,
              RightTextShowCompletely = false,
              TextColor = Core.UI.Color.ForegroundGray,
              RightTextColor = Core.UI.Color.Foreground,
              RightTextMultiLine = true
            });
          }
        }
        elements.Add(new HeaderElement(Localization.GetString("Associated")));
        // A person's owning contact is shown only when it is loaded and
        // includeContactForContactPerson is set.
        if (this.contactOrContactPerson is ContactPerson && this.includeContactForContactPerson && ((ContactPerson)this.contactOrContactPerson).Contact != null) {
          var contactOrContactPersonElement = new ContactOrContactPersonElement(((ContactPerson)this.contactOrContactPerson).Contact) {
            Selectable = false
          };
          // The hint is built from position and department, or falls back to the generic
          // AssociatedContact text. Example: Position "Manager" and Department "Sales" give
          // "Manager, Sales".
          if (((ContactPerson)this.contactOrContactPerson).Position != null) {
            if (Text.Trim(((ContactPerson)this.contactOrContactPerson).Department).Length > 0)
              contactOrContactPersonElement.Hint = ((ContactPerson)this.contactOrContactPerson).Position.ToString() + ", " + ((ContactPerson)this.contactOrContactPerson).Department;
            else
              contactOrContactPersonElement.Hint = ((ContactPerson)this.contactOrContactPerson).Position.ToString();
          } else if (Text.Trim(((ContactPerson)this.contactOrContactPerson).Department).Length > 0) {
            contactOrContactPersonElement.Hint = ((ContactPerson)this.contactOrContactPerson).Department;
          } else {
            contactOrContactPersonElement.Hint = Localization.GetString("ContactPerson.AssociatedContact");
          }
          // A null Active counts as inactive. Inactive takes precedence over default, so a person
          // who is both is only marked inactive.
          if (!((ContactPerson)this.contactOrContactPerson).Active.GetValueOrDefault()) {
            // The generic fallback hint is replaced outright. Any specific hint gets a suffix
            // instead. Example: "Manager, Sales" becomes "Manager, Sales (inactive)", with the
            // localized word lowercased.
            if (contactOrContactPersonElement.Hint == Localization.GetString("ContactPerson.AssociatedContact"))
              contactOrContactPersonElement.Hint = Localization.GetString("ContactPerson.InActive");
            else
              contactOrContactPersonElement.Hint = contactOrContactPersonElement.Hint + " (" + Localization.GetString("ContactPerson.InActive").ToLower() + ")";
          } else if (((ContactPerson)this.contactOrContactPerson).IsDefault.GetValueOrDefault()) {
            if (contactOrContactPersonElement.Hint == Localization.GetString("ContactPerson.AssociatedContact"))
              contactOrContactPersonElement.Hint = Localization.GetString("ContactPerson.DefaultContactPerson");
            else
              contactOrContactPersonElement.Hint = contactOrContactPersonElement.Hint + " (" + Localization.GetString("ContactPerson.DefaultContactPerson") + ")";
          }
          elements.Add(contactOrContactPersonElement);
        }
        // A sub-contact shows its parent contact when includeParentContactForSubContact allows it.
        if (this.contactOrContactPerson is Contact && this.includeParentContactForSubContact && ((Contact)this.contactOrContactPerson).Parent != null) {
          var contactOrContactPersonElement = new ContactOrContactPersonElement(((Contact)this.contactOrContactPerson).Parent) {
            Selectable = false,
            Hint = Localization.GetString("Contact.ParentContact")
          };
          elements.Add(contactOrContactPersonElement);
        }
        if (this.contactOrContactPerson is Contact) {
          if (((Contact)this.contactOrContactPerson).DefaultContactPerson != null) {
            // The default contact person's row is told not to include its contact, because that
            // contact is the record already shown on this screen.
            elements.Add(new ContactPersonElement(((Contact)this.contactOrContactPerson).DefaultContactPerson) {
              includeContactForContactPerson = false
            });
          }
          // The label reads "all contact persons" when a default person is listed above, since the
          // linked list also contains that default person.
          if (((Contact)this.contactOrContactPerson).HasOtherContactPersons.GetValueOrDefault()) {
            ImageLabelElement otherContactPersonsElement = new ImageLabelElement(Client.ImageFromName("ContactPersons"), ((Contact)this.contactOrContactPerson).DefaultContactPerson != null ? Localization.GetString("Contact.AllContactPersons") : Localization.GetString("Contact.ContactPersons"));
            otherContactPersonsElement.Clicked += async (sender, e) => {
              e.Handled = true;
              // The second argument is true here and false for the previous contact persons row
              // below. It selects which set the ContactPersonsContainer lists.
              var container = new ContactPersonsContainer((Contact)this.contactOrContactPerson, true);
              await container.Show();
            };
            elements.Add(otherContactPersonsElement);
          }
          if (((Contact)this.contactOrContactPerson).HasInactiveContactPersons.GetValueOrDefault()) {
            // Previous contact persons have no icon.
            ImageLabelElement prevContactPersonsElement = new ImageLabelElement(null, Localization.GetString("Contact.PreviousContactPersons"));
            prevContactPersonsElement.Clicked += async (sender, e) => {
              e.Handled = true;
              var container = new ContactPersonsContainer((Contact)this.contactOrContactPerson, false);
              await container.Show();
            };
            elements.Add(prevContactPersonsElement);
          }
          // Sub-contacts open a ContactsContainer scoped to this contact.
          if (((Contact)this.contactOrContactPerson).HasSubContacts.GetValueOrDefault()) {
            ImageLabelElement subContactsElement = new ImageLabelElement(Client.ImageFromName("SubContacts"), Localization.GetString("SubContacts"));
            subContactsElement.Clicked += async (sender, e) => {
              e.Handled = true;
              var container = new ContactsContainer((Contact)this.contactOrContactPerson);
              await container.Show();
            };
            elements.Add(subContactsElement);
          }
        }
        // Relationships apply to both Contact and ContactPerson, so this check sits outside the
        // Contact-only block.
        if (this.contactOrContactPerson.HasRelationships.GetValueOrDefault()) {
          ImageLabelElement relationships = new ImageLabelElement(Client.ImageFromName("Relationship"), Localization.GetString("Relationships"));
          relationships.Clicked += async (sender, e) => {
            e.Handled = true;
            var container = new RelationshipsContainer(this.contactOrContactPerson);
            await container.Show();
          };
          elements.Add(relationships);
        }
        if (this.contactOrContactPerson is Contact) {
          // A Contact can have several addresses. The header is added whenever the list is
          // non-empty, even if every address turns out to be empty and is skipped.
          if (((Contact)this.contactOrContactPerson).Addresses != null && ((Contact)this.contactOrContactPerson).Addresses.Count > 0) {
            elements.Add(new HeaderElement(Localization.GetString("Addresses")));
            foreach (Address address in (((Contact)this.contactOrContactPerson).Addresses))
              if (address.IsEmpty == false)
                elements.Add(new AddressElement(address));
          }
        } else if (this.contactOrContactPerson is ContactPerson && ((ContactPerson)this.contactOrContactPerson).Address != null && ((ContactPerson)this.contactOrContactPerson).Address.IsEmpty == false) {
          elements.Add(new HeaderElement(Localization.GetString("Address")));
          elements.Add(new AddressElement(((ContactPerson)this.contactOrContactPerson).Address));
        }
        if (this.contactOrContactPerson.PhoneNumbers != null && this.contactOrContactPerson.PhoneNumbers.Count > 0) {
          elements.Add(new HeaderElement(Localization.GetString("PhoneNumbers")));
          // Phone numbers and email addresses follow the same rule as contact addresses: empty
          // entries are skipped, but the header depends only on the list count.
          foreach (PhoneNumber phoneNuber in (this.contactOrContactPerson.PhoneNumbers))
            if (phoneNuber.IsEmpty == false)
              elements.Add(new PhoneNumberElement(phoneNuber));
        }
        if (this.contactOrContactPerson.EmailAddresses != null && this.contactOrContactPerson.EmailAddresses.Count > 0) {
          elements.Add(new HeaderElement(Localization.GetString("EmailAddresses")));
          foreach (EmailAddress emailAddress in (this.contactOrContactPerson.EmailAddresses))
            if (emailAddress.IsEmpty == false)
              elements.Add(new EmailAddressElement(emailAddress));
        }
        if (Text.Trim(this.contactOrContactPerson.Website).Length > 0) {
          elements.Add(new HeaderElement(Localization.GetString("Website")));
          elements.Add(new WebsiteElement(this.contactOrContactPerson.Website));
        }
        elements.Add(new HeaderElement(Localization.GetString("Information")));
        // Icon name for the next Information row. The first row of a group shows the named icon.
        // Each later row switches to the "Empty" icon so the rows stay aligned under a single
        // icon.
        string information = "Information";
        if (this.contactOrContactPerson is Contact) {
          if (Text.Trim(((Contact)this.contactOrContactPerson).CustomerNo).Length > 0) {
            elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName(information), Localization.GetString("Contact.CustomerNo"), ((Contact)this.contactOrContactPerson).CustomerNo) {
              Clickable = false,
              TextColor = Core.UI.Color.ForegroundGray,
              RightTextColor = Core.UI.Color.Foreground
            });
            // Example: with both a customer number and a vendor number, the customer row gets the
            // "Information" icon and the vendor row gets "Empty".
            information = "Empty";
          }
          if (Text.Trim(((Contact)this.contactOrContactPerson).VendorNo).Length > 0) {
            elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName(information), Localization.GetString("Contact.VendorNo"), ((Contact)this.contactOrContactPerson).VendorNo) {
              Clickable = false,
              TextColor = Core.UI.Color.ForegroundGray,
              RightTextColor = Core.UI.Color.Foreground
            });
            information = "Empty";
          }
        }
        // A new icon group starts here. The first of the first/last-contact rows shows the
        // "HistoryEntry" icon, and the second gets "Empty".
        information = "HistoryEntry";
        // Dates in year 1900 or earlier are treated as unset and produce no row. The same filter
        // applies to last contact, birthday and anniversary.
        if (this.contactOrContactPerson.FirstContact != null && ((DateTime)this.contactOrContactPerson.FirstContact).Year > 1900) {
          ImageLabelWithRightLabelElement element = new ImageLabelWithRightLabelElement(Client.ImageFromName(information), Localization.GetString("Contact.FirstContact"), Text.DateTimeToString((DateTime)this.contactOrContactPerson.FirstContact)) {
            TextColor = Core.UI.Color.ForegroundGray,
            RightTextColor = Core.UI.Color.Foreground
          };
          // The row opens the history entry only when a non-empty Guid is known. Otherwise it is
          // shown but not clickable. RemoveHistoryEntry compares against this Guid.
          if (this.contactOrContactPerson.FirstContactGuid != null && this.contactOrContactPerson.FirstContactGuid != Guid.Empty) {
            element.Clicked += async (a, c) => {
              // The entry is opened from its Guid alone.
              var container = new HistoryEntryBase() { Guid = ((Guid)this.contactOrContactPerson.FirstContactGuid) };
              await container.Show();
            };
          } else {
            element.Clickable = false;
          }
          elements.Add(element);
          information = "Empty";
        }
        if (this.contactOrContactPerson.LastContact != null && ((DateTime)this.contactOrContactPerson.LastContact).Year > 1900) {
          ImageLabelWithRightLabelElement element = new ImageLabelWithRightLabelElement(Client.ImageFromName(information), Localization.GetString("Contact.LastContact"), Text.DateTimeToString((DateTime)this.contactOrContactPerson.LastContact)) {
            TextColor = Core.UI.Color.ForegroundGray,
            RightTextColor = Core.UI.Color.Foreground
          };
          if (this.contactOrContactPerson.LastContactGuid != null && this.contactOrContactPerson.LastContactGuid != Guid.Empty) {
            element.Clicked += async (a, c) => {
              var container = new HistoryEntryBase() { Guid = ((Guid)this.contactOrContactPerson.LastContactGuid) };
              await container.Show();
            };
          } else {
            element.Clickable = false;
          }
          elements.Add(element);
          information = "Empty";
        }
        if (this.contactOrContactPerson.Birthday != null && ((DateTime)this.contactOrContactPerson.Birthday).Year > 1900) {
          elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Birthday"), Localization.GetString("Birthday"), Text.DateToString((DateTime)this.contactOrContactPerson.Birthday)) {
            Clickable = false,
            TextColor = Core.UI.Color.ForegroundGray,
            RightTextColor = Core.UI.Color.Foreground
          });
        }
        // Anniversary and match code rows depend on a server-version check through
        // Client.ZENREREXVersionGreaterOrEqual. Against an older server they are never added, even
        // if the record has values.
        if (Client.ZENREREXVersionGreaterOrEqual("5.5")) {
          if (this.contactOrContactPerson.Anniversary != null && ((DateTime)this.contactOrContactPerson.Anniversary).Year > 1900) {
            elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Appointment"), Localization.GetString("Anniversary"),  Text.DateToString((DateTime)this.contactOrContactPerson.Anniversary)) {
              Clickable = false,
              TextColor = Core.UI.Color.ForegroundGray,
              RightTextColor = Core.UI.Color.Foreground
            });
          }
        }
        // The match code is trimmed both for the emptiness test and for display.
        if (Client.ZENREREXVersionGreaterOrEqual("5.5") && this.contactOrContactPerson.MatchCode != null && Text.Trim(this.contactOrContactPerson.MatchCode).Length > 0) {
          elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Empty"), Localization.GetString("MatchCode"), Text.Trim(this.contactOrContactPerson.MatchCode)) {
            Clickable = false,
            TextColor = Core.UI.Color.ForegroundGray,
            RightTextColor = Core.UI.Color.Foreground
          });
        }
        if (this.contactOrContactPerson is Contact) {
          Contact contact = (Contact)this.contactOrContactPerson;
          // The bank section appears only when an account or IBAN is set. Bank id, name and BIC
          // rows are added only inside this block, so they are not shown on their own.
          if (Text.Trim(contact.BankAccount).Length > 0 || Text.Trim(contact.BankIBAN).Length > 0) {
            elements.Add(new HeaderElement(Localization.GetString("Contact.BankInformation")));
            if (Text.Trim(contact.BankAccount).Length > 0) {
              elements.Add(new LabelWithRightLabelElement(Localization.GetString("Contact.BankAccount"), contact.BankAccount) {
                Clickable = false,
                TextColor = Core.UI.Color.ForegroundGray,
                RightTextColor = Core.UI.Color.Foreground
              });
            }
            if (Text.Trim(contact.BankId).Length > 0) {
              elements.Add(new LabelWithRightLabelElement(Localization.GetString("Contact.BankId"), contact.BankId) {
                Clickable = false,
                TextColor = Core.UI.Color.ForegroundGray,
                RightTextColor = Core.UI.Color.Foreground
              });
            }
            if (Text.Trim(contact.BankName).Length > 0) {
              elements.Add(new LabelWithRightLabelElement(Localization.GetString("Contact.BankName"), contact.BankName) {
                Clickable = false,
                TextColor = Core.UI.Color.ForegroundGray,
                RightTextColor = Core.UI.Color.Foreground
              });
            }
            if (Text.Trim(contact.BankIBAN).Length > 0) {
              elements.Add(new LabelWithRightLabelElement(Localization.GetString("Contact.BankIBAN"), contact.BankIBAN) {
                Clickable = false,
                TextColor = Core.UI.Color.ForegroundGray,
                RightTextColor = Core.UI.Color.Foreground
              });
            }
            if (Text.Trim(contact.BankBIC).Length > 0) {
              elements.Add(new LabelWithRightLabelElement(Localization.GetString("Contact.BankBIC"), contact.BankBIC) {
                Clickable = false,
                TextColor = Core.UI.Color.ForegroundGray,
                RightTextColor = Core.UI.Color.Foreground
              });
            }
          }
        }
        if (Text.Trim(this.contactOrContactPerson.Notes).Length > 0) {
          elements.Add(new HeaderElement(Localization.GetString("Notes")));
          // Height.None as the maximum height lets the notes row grow to show the full multi-line
          // text.
          elements.Add(new LabelElement(this.contactOrContactPerson.Notes, multiLine: true) { Clickable = false, MaximumHeight = Core.UI.Height.None });
        }

        // Properties is always offered. The rows after it appear only when their Features flag is
        // set.
        elements.Add(new HeaderElement(Localization.GetString("FurtherData")));
        ImageLabelElement propertiesElement = new ImageLabelElement(Client.ImageFromName("Properties"), Localization.GetString("Properties"));
        propertiesElement.Clicked += async (sender, e) => {
          e.Handled = true;
          var container = new ContactPropertiesContainer(this.contactOrContactPerson);
          await container.Show();
        };
        elements.Add(propertiesElement);
        if (Features.ContactsHistoryEntries) {
          // Each link row below follows the same pattern. It marks the click as handled and opens
          // a container scoped to the current record.
          ImageLabelElement historyElement = new ImageLabelElement(Client.ImageFromName("HistoryEntry"), Localization.GetString("History"));
          historyElement.Clicked += async (sender, e) => {
            e.Handled = true;
            var container = new ContactHistoryContainer(this.contactOrContactPerson);
            await container.Show();
          };
          elements.Add(historyElement);
        }
        if (Features.ContactsMessages) {
          ImageLabelElement messagesElement = new ImageLabelElement(Client.ImageFromName("Email"), Localization.GetString("Messages"));
          messagesElement.Clicked += async (sender, e) => {
            e.Handled = true;
            var container = new MessagesContainer(this.contactOrContactPerson);
            await container.Show();
          };
          elements.Add(messagesElement);
        }
        if (Features.ContactsDocuments) {
          ImageLabelElement documentsElement = new ImageLabelElement(Client.ImageFromName("Document"), Localization.GetString("Documents"));
          documentsElement.Clicked += async (sender, e) => {
            e.Handled = true;
            var container = new DocumentsContainer(this.contactOrContactPerson);
            await container.Show();
          };
          elements.Add(documentsElement);
        }
        if (Features.ContactsAppointments) {
          ImageLabelElement appointmentsElement = new ImageLabelElement(Client.ImageFromName("Appointment"), Localization.GetString("Appointments"));
          appointmentsElement.Clicked += async (sender, e) => {
            e.Handled = true;
            var container = new AppointmentsContainer(this.contactOrContactPerson);
            await container.Show();
          };
          elements.Add(appointmentsElement);
        }
        if (Features.ContactsReminders) {
          ImageLabelElement remindersElement = new ImageLabelElement(Client.ImageFromName("Reminder"), Localization.GetString("Reminders"));
          remindersElement.Clicked += async (sender, e) => {
            e.Handled = true;
            var container = new RemindersContainer(this.contactOrContactPerson);
            await container.Show();
          };
          elements.Add(remindersElement);
        }
        if (Features.ContactsTasks) {
          ImageLabelElement tasksElement = new ImageLabelElement(Client.ImageFromName("Task"), Localization.GetString("Tasks"));
          tasksElement.Clicked += async (sender, e) => {
            e.Handled = true;
            var container = new TasksContainer(this.contactOrContactPerson);
            await container.Show();
          };
          elements.Add(tasksElement);
        }
        if (Features.ContactsCampaigns) {
          ImageLabelElement campaignsElement = new ImageLabelElement(Client.ImageFromName("Campaign"), Localization.GetString("Campaigns"));
          campaignsElement.Clicked += async (sender, e) => {
            e.Handled = true;
            var container = new CampaignsContainer(this.contactOrContactPerson);
            await container.Show();
          };
          elements.Add(campaignsElement);
        }
        if (Features.ContactsOpportunities) {
          ImageLabelElement opportunitiesElement = new ImageLabelElement(Client.ImageFromName("Opportunity"), Localization.GetString("Opportunities"));
          opportunitiesElement.Clicked += async (sender, e) => {
            e.Handled = true;
            var container = new OpportunitiesContainer(this.contactOrContactPerson);
            await container.Show();
          };
          elements.Add(opportunitiesElement);
        }
        if (Features.ContactsOffers) {
          ImageLabelElement offersElement = new ImageLabelElement(Client.ImageFromName("Offer"), Localization.GetString("Offers"));
          offersElement.Clicked += async (sender, e) => {
            e.Handled = true;
            var container = new OffersContainer(this.contactOrContactPerson);
            await container.Show();
          };
          elements.Add(offersElement);
        }
        if (Features.ContactsOrders) {
          ImageLabelElement ordersElement = new ImageLabelElement(Client.ImageFromName("Order"), Localization.GetString("Orders"));
          ordersElement.Clicked += async (sender, e) => {
            e.Handled = true;
            var container = new OrdersContainer(this.contactOrContactPerson);
            await container.Show();
          };
          elements.Add(ordersElement);
        }
        if (Features.ContactsProjects) {
          ImageLabelElement projectsElement = new ImageLabelElement(Client.ImageFromName("Project"), Localization.GetString("Projects"));
          projectsElement.Clicked += async (sender, e) => {
            e.Handled = true;
            var container = new ProjectsContainer(this.contactOrContactPerson);
            await container.Show();
          };
          elements.Add(projectsElement);
        }
        // Tickets are offered only for a Contact, because TicketsContainer takes a Contact.
        if (this.contactOrContactPerson is Contact && Features.ContactsTickets) {
          ImageLabelElement ticketsElement = new ImageLabelElement(Client.ImageFromName("Ticket"), Localization.GetString("Tickets"));
          ticketsElement.Clicked += async (sender, e) => {
            e.Handled = true;
            var container = new TicketsContainer((Contact)this.contactOrContactPerson);
            await container.Show();
          };
          elements.Add(ticketsElement);
        }
        

        if (this.contactOrContactPerson is Contact && Features.ContactsERP) {
          // The ERP row appears only when the record reports ERP data. The data itself is not part
          // of the detail fetch.
          if (((Contact)this.contactOrContactPerson).HasERPData.GetValueOrDefault()) {
            ImageLabelElement erpElement = new ImageLabelElement(Client.ImageFromName("ERP"), Localization.GetString("ERP"));
            erpElement.Clicked += async (sender, e) => {
              e.Handled = true;

              // The ERP data is fetched only when the row is clicked, inside
              // App.RunWithNetworkOperation. If the server returns no ERP data, nothing is shown.
              App.RunWithNetworkOperation(async () => {
                ContactsResponse response = await Client.GetAsync(new ContactsRequest() { Kind = ContactsRequestKinds.ERPData, Guid = this.contactOrContactPerson.Guid });
                if (response.ERPData != null) {
                  var container = new ContactERPContainer(response.ERPData);
                  await container.Show();
                }
              });
            };
            elements.Add(erpElement);
          }

        }

      }
      return elements;
    }

    /// <summary>
    /// Passes this list to the record's own options menu with copy-as-link, move and delete enabled
    /// but edit disabled. It returns null while no record is loaded, so callers must handle a
    /// missing menu.
    /// </summary>
    internal OptionsMenu.Options GetOptions(ContactContainer container) {
      if(this.contactOrContactPerson == null) {
        return null;
      }

      return this.contactOrContactPerson.GetOptions(null, this, includeCopyAsLink: true, includeMove: true, includeDelete: true, includeEdit: false);
    }
  }
}
