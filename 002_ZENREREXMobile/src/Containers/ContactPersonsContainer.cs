/*
 * Lists the contact persons of one contact, either the active ones or the previous ones depending
 * on the active flag. It may be tied to an EditContactGroupedList when opened while a contact is
 * being edited. The static constructor subscribes once to contact refresh and remove notifications
 * and forwards them to each open instance. Adding opens a modal EditContactContainer, saving a new
 * contact first. Options for a selection come from a Contacts collection built from the selected
 * elements. Deleting gathers the deletable elements into Contacts and deletes them while list
 * updates are held.
 */
using Microsoft.AppCenter.Analytics;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Lists;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using Int64 = System.Int64;
using String = System.String;
using Decimal = System.Decimal;
using Byte = System.Byte;
using Double = System.Double;
using Guid = System.Guid;

namespace ZENREREX.Mobile.Containers
{
	public class ContactPersonsContainer : ElementListContainer<ContactPersonsList>
	{
		/// <summary>
		/// Runs once per type, so the static handlers are registered a single time for all
		/// instances.
		/// </summary>
		static ContactPersonsContainer()
		{
			Refreshs.RefreshContact += RefreshContact;
			Refreshs.RemoveContact += RemoveContact;
		}


		private EditContactGroupedList editContactGroupedList;
		private Contact contact;
		private bool active;


		/// <summary>
		/// Without an explicit flag the screen shows active contact persons.
		/// </summary>
		public ContactPersonsContainer(Contact contact) :
			this(null, contact, true)
		{
		}

		public ContactPersonsContainer(Contact contact, bool active) :
			this(null, contact, active)
		{
		}

		public ContactPersonsContainer(EditContactGroupedList editContactGroupedList, Contact contact) :
			this(editContactGroupedList, contact, true)
		{
		}

		public ContactPersonsContainer(EditContactGroupedList editContactGroupedList, Contact contact, bool active)
		{
			Analytics.TrackEvent("ContactPersonsContainer", new Dictionary<string, string> { { "contact", (contact != null ? (contact.Guid ?? System.Guid.Empty).ToString() : "null") }, { "active", active.ToString() } });

			this.editContactGroupedList = editContactGroupedList;
			this.contact = contact;
			this.active = active;

			// The flag only chooses the title here; CreateElementList also passes it to the list.
			if (active)
			{
				Title = Localization.GetString("ContactPersons");
			}
			else
			{
				Title = Localization.GetString("Contact.PreviousContactPersons");
			}
		}


		public Contact Contact
		{
			get { return contact; }
		}

		public bool Active
		{
			get { return active; }
		}


		protected override ContactPersonsList CreateElementList()
		{
			return new ContactPersonsList(editContactGroupedList, contact, active);
		}

		protected override void SetActions()
		{
			base.SetActions();

			if (Features.AddContactsOrContactPersons)
			{
				SetAddAction(HandleAddAction, true);
			}
		}

		private async Task HandleAddAction()
		{
			// A new, unsaved contact must be saved before a person can be added to it. Cancel
			// stops here, and a failed save shows the list's error message, or the localized
			// "Unknown", and opens no editor.
			if (editContactGroupedList != null && editContactGroupedList.isNew)
			{
				MessageDialog.DialogResult result = await MessageDialog.Show(Localization.GetString("Contact.NewContactNeedsSaving"), MessageDialog.DialogButtons.OkCancel);
				switch (result)
				{
					case MessageDialog.DialogResult.Ok:
						break;

					default:
						return;
				}

				bool ok = await editContactGroupedList.Save();
				if (!ok)
				{
					await MessageDialog.Show(Localization.GetString("ErrorWhileSaving") + ": " + (editContactGroupedList.saveErrorMessage != null ? editContactGroupedList.saveErrorMessage : Localization.GetString("Unknown")));
					return;
				}
			}
			// Reached directly when there is no edit list or the contact is not new.
			EditContactContainer container = new EditContactContainer(contact, true);
			await container.ShowModal();
		}

		protected override OptionsMenu.Options GetOptionsForSelectedElements()
		{
			OptionsMenu.Options options = base.GetOptionsForSelectedElements();

			List<IElement> selectedElements = List.SelectedElements;
			if (selectedElements.Count > 0)
			{
				if (options == null)
				{
					options = new OptionsMenu.Options();
				}

				Contacts contacts = new Contacts();
				foreach (IElement selectedElement in selectedElements)
				{
					// Elements of either type contribute to the collection and others are ignored;
					// the options Contacts builds for the whole selection are appended after the
					// base options.
					if (selectedElement is ContactOrContactPersonElement)
					{
						contacts.Add(((ContactOrContactPersonElement)selectedElement).ContactOrContactPerson);
					}
					if (selectedElement is ContactPersonElement)
					{
						contacts.Add(((ContactPersonElement)selectedElement).ContactPerson);
					}
				}
				OptionsMenu.Options contactsOptions = contacts.GetOptions(List);
				if (contactsOptions != null)
				{
					foreach (OptionsMenu.Option contactsOption in contactsOptions)
					{
						options.Add(contactsOption);
					}
				}
			}

			return options;
		}

		protected override async Task DeleteElements(List<IDeletableElement> elements)
		{
			Contacts contacts = new Contacts();
			foreach (IDeletableElement element in elements)
			{
				if (element.CanDelete)
				{
					// Only elements reporting CanDelete are collected, and each contact or person
					// is added once even if several selected elements refer to it.
					if (element is ContactOrContactPersonElement && !contacts.Contains(((ContactOrContactPersonElement)element).ContactOrContactPerson))
					{
						contacts.Add(((ContactOrContactPersonElement)element).ContactOrContactPerson);
					}
				}
			}

			// Updates are held during the delete and resumed in finally, so the list leaves update
			// mode even when Delete throws.
			List.BeginUpdates();
			try
			{
				await contacts.Delete();
			}
			finally
			{
				List.EndUpdates();
			}
		}


		/// <summary>
		/// Raised after "RefreshContact" notification.
		/// </summary>
		/// <param name="contactOrContactPerson">The modified ContactOrContactPerson.</param>
		private static async Task RefreshContact(ContactOrContactPerson contactOrContactPerson, List<Guid> showForCategories, List<Guid> showForCategoriesLinks, List<Guid> showForContactsAndContactPersons)
		{
			// Only contact persons matter to this screen, so notifications for plain contacts and
			// for entries without a real Guid are dropped.
			if (!(contactOrContactPerson is ContactPerson) || (contactOrContactPerson.Guid == null || contactOrContactPerson.Guid.Value == Guid.Empty))
			{
				return;
			}


			foreach (ContactPersonsContainer container in GetContainers())
			{
				await container.DoRefreshContactPerson((ContactPerson)contactOrContactPerson, showForContactsAndContactPersons);
			}
		}

		private async Task DoRefreshContactPerson(ContactPerson contactPerson, List<Guid> showForContactsAndContactPersons)
		{
			if (contactPerson == null || (contactPerson.Guid == null || contactPerson.Guid.Value == Guid.Empty))
			{
				return;
			}

			if (List == null || List.Elements == null)
			{
				return;
			}

			// Visibility is decided by this screen's contact, not by the person's own Guid; a null
			// contact or contact Guid means the person is not shown.
			bool show = (showForContactsAndContactPersons != null && contact != null && contact.Guid != null && showForContactsAndContactPersons.Contains(contact.Guid.Value));
			if (show)
			{
				// Shown persons are added if missing, otherwise refreshed. A person no longer
				// meant for this contact is removed if present.
				if (!List.ContainsContactPerson(contactPerson))
				{
					await List.AddContactPerson(contactPerson);
				}
				else
				{
					await List.RefreshContactPerson(contactPerson);
				}
			}
			else
			{
				if (List.ContainsContactPerson(contactPerson))
				{
					await List.RemoveContactPerson(contactPerson);
				}
			}
		}


		/// <summary>
		/// Raised after "RemoveContact" notification.
		/// </summary>
		/// <param name="contactOrContactPerson">The Guid of the deleted ContactOrContactPerson.</param>
		private static async Task RemoveContact(Guid contactOrContactPerson)
		{
			// A deletion is broadcast to every open container; each removes the person from its
			// list by Guid.
			if (contactOrContactPerson == Guid.Empty)
			{
				return;
			}

			foreach (ContactPersonsContainer container in GetContainers())
			{
				await container.DoRemoveContact(contactOrContactPerson);
			}
		}

		private async Task DoRemoveContact(Guid contactOrContactPerson)
		{
			if (contactOrContactPerson == Guid.Empty)
			{
				return;
			}

			// A container whose list has not been built yet has nothing to remove.
			if (List == null || List.Elements == null)
			{
				return;
			}

			await List.RemoveContactPerson(contactOrContactPerson);
		}
	}
}
