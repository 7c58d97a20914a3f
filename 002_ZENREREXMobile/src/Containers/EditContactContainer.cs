/*
 * Hosts the contact editing form for several cases: editing a contact or contact person, creating
 * a contact in a category, or creating a contact person or sub-contact under an existing contact.
 * The constructor logs all inputs, picks the title and stores them for CreateElementList. Closing
 * and the options menu both delegate to the list.
 */
using Android.Content;
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Text;

namespace ZENREREX.Mobile.Containers
{
	public class EditContactContainer : EditElementListContainer<EditContactGroupedList>
	{
		private ContactBase contact;
		private ContactsCategory categoryForNewContact;
		private Contact contactForNewContactPersonOrSubContact;
		private bool createNewContactPerson;

		public EditContactContainer(ContactBase contact) : this(contact, null, null, false) { }
		/// <summary>
		/// A true flag creates a contact person under the given contact, and false creates a
		/// sub-contact.
		/// </summary>
		public EditContactContainer(Contact contactForNewContactPersonOrSubContact, bool createNewContactPerson) : this(null, null, contactForNewContactPersonOrSubContact, createNewContactPerson) { }
		public EditContactContainer(ContactsCategory categoryForNewContact) : this(null, categoryForNewContact, null, false) { }

		private EditContactContainer(ContactBase contact, ContactsCategory categoryForNewContact, Contact contactForNewContactPersonOrSubContact, bool createNewContactPerson)
		{
			Analytics.TrackEvent(nameof(EditContactContainer), new Dictionary<string, string> {
				{ nameof(contact), contact?.Guid.GetValueOrDefault().ToString() ?? "null" },
				{ nameof(categoryForNewContact), categoryForNewContact?.Guid.GetValueOrDefault().ToString() ?? "null" },
				{ nameof(contactForNewContactPersonOrSubContact), contactForNewContactPersonOrSubContact?.Guid.GetValueOrDefault().ToString() ?? "null" },
				{ nameof(createNewContactPerson), createNewContactPerson.ToString() }
			});

			// An existing contact takes precedence. With no contact, a parent and a false flag,
			// the title is "NewSubContact". A category alone gives "NewContact".
			if (contact == null)
			{
				if (contactForNewContactPersonOrSubContact != null)
				{
					if (createNewContactPerson)
						Title = Localization.GetString("NewContactPerson");
					else
						Title = Localization.GetString("NewSubContact");
				}
				else
					Title = Localization.GetString("NewContact");
			}
			else if (contact is ContactPerson)
				Title = Localization.GetString("EditContactPerson");
			else
				Title = Localization.GetString("EditContact");

			this.contact = contact;
			this.categoryForNewContact = categoryForNewContact;
			this.contactForNewContactPersonOrSubContact = contactForNewContactPersonOrSubContact;
			this.createNewContactPerson = createNewContactPerson;
		}

		protected override EditContactGroupedList CreateElementList() => new EditContactGroupedList(contact, categoryForNewContact, contactForNewContactPersonOrSubContact, createNewContactPerson);

		/// <summary>
		/// The list is notified before the base close runs; List is null if the list was never
		/// created.
		/// </summary>
		public override void Closed()
		{
			if (List != null)
				List.Closed();

			base.Closed();
		}

		protected override Core.UI.OptionsMenu.Options GetOptions() => List.GetOptions();
	}
}
