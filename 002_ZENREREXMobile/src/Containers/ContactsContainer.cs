/*
 * Shows a list of contacts scoped to a category (or none), a saved search, a campaign, or a parent
 * contact's sub-contacts. Each constructor sets one scope field, which CreateElementList uses to
 * build the list and SetActions uses to choose the add and search buttons. Static handlers
 * subscribed to Refreshs events loop over every container GetContainers yields and call an
 * instance method that updates, adds, reloads or removes elements in that container's list.
 * Selected or deleted elements are gathered into a Contacts collection, which supplies options and
 * deletes them as a batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ZENREREX.Core;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Lists;
using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
	public class ContactsContainer : ElementListContainer<ZENREREX.Mobile.Lists.ContactsList>
	{
		#region "refreshes"
		/// <summary>
		/// A static constructor runs once per type, so each handler is attached once no matter how
		/// many containers are created.
		/// </summary>
		static ContactsContainer()
		{
			Refreshs.RefreshContactsCategory += RefreshCategory;
			Refreshs.RefreshContactsCategoryContents += RefreshCategoryContents;
			Refreshs.RefreshContact += RefreshContact;
			Refreshs.RemoveContact += RemoveContact;
			Refreshs.RemoveContactFromCategory += RemoveContactFromCategory;
		}
		#endregion

		#region "konstruktory"
		/// <summary>
		/// The cast is needed because a bare null would match several constructor overloads; a null
		/// category gives the general "Contacts" title.
		/// </summary>
		public ContactsContainer() : this((ContactsCategory)null)
		{
		}
		public ContactsContainer(ContactsCategory category)
		{
			// A null category is logged as "null"; a category whose Guid is null is logged as the
			// empty Guid's string.
			Analytics.TrackEvent("ContactsContainer", new Dictionary<string, string> { { "category", (category == null ? "null" : (category.Guid ?? Guid.Empty).ToString()) } });
			this.category = category;

			// A category with the empty Guid is treated as the root listing and gets the same
			// title as no category.
			if (this.category == null || this.category.Guid == System.Guid.Empty)
			{
				Title = ZENREREX.Core.Localization.GetString("Contacts");
			}
			else
			{
				Title = category.Name;
			}
		}
		public ContactsContainer(ContactsSearch search)
		{
			Analytics.TrackEvent("ContactsContainer", new Dictionary<string, string> { { "search", (search == null ? "null" : (search.Guid ?? Guid.Empty).ToString()) } });
			this.search = search;
			Title = search.Name;
		}
		public ContactsContainer(CampaignBase campaign)
		{
			Analytics.TrackEvent("ContactsContainer", new Dictionary<string, string> { { "campaign", (campaign == null ? "null" : (campaign.Guid ?? Guid.Empty).ToString())} });
			this.campaign = campaign;
			Title = campaign.Name;
		}
		public ContactsContainer(Contact contact)
		{
			Analytics.TrackEvent("ContactsContainer", new Dictionary<string, string> { { "contact", (contact == null ? "null" : (contact.Guid ?? Guid.Empty).ToString()) } });
			this.contact = contact;
			Title = Localization.GetString("SubContacts");
		}
		#endregion

		#region "properties"
		public ContactsCategory Category
		{
			get { return category; }
		}
		ContactsCategory category;

		public ContactsSearch Search
		{
			get { return search; }
		}
		ContactsSearch search;

		public CampaignBase Campaign
		{
			get { return campaign; }
		}
		CampaignBase campaign;

		public Contact Contact
		{
			get { return contact; }
		}
		Contact contact;
		#endregion

		/// <summary>
		/// Order of precedence is contact, search, campaign, then category. The category branch
		/// also covers the null scope.
		/// </summary>
		protected override ZENREREX.Mobile.Lists.ContactsList CreateElementList()
		{
			if (contact != null)
			{
				return new ZENREREX.Mobile.Lists.ContactsList(contact);
			}
			else if (search != null)
			{
				return new ZENREREX.Mobile.Lists.ContactsList(search);
			}
			else if (campaign != null)
			{
				return new ZENREREX.Mobile.Lists.ContactsList(campaign);
			}
			else
			{
				return new ZENREREX.Mobile.Lists.ContactsList(category);
			}
		}

		protected override void SetActions()
		{
			base.SetActions();

			if (Features.AddContactsOrContactPersons)
			{
				// Add is offered only outside selection mode, and only for a category that allows
				// adding or for a parent contact with a real Guid.
				if (!List.Selecting && ((category != null && category.CanAdd == true) || (contact != null && contact.Guid.HasValue && contact.Guid.Value != System.Guid.Empty)))
				{
					// On a tablet, a non-detail container skips the add button while the detail
					// pane already shows a ContactsContainer.
					if (!Device.IsTablet || isDetail || !(MainActivity.Instance.CurrentDetailContainer is ContactsContainer))
					{
						// The flag is false for sub-contact lists. Example: a category with CanAdd
						// true and no parent contact gives true.
						SetAddAction(HandleAddAction, (category == null || category.CanAdd == true) && contact == null);
					}
				}
			}
			// Search appears only on root lists: no category or an empty-Guid category, and no
			// parent contact.
			if (category == null || category.Guid == System.Guid.Empty)
			{
				if (contact == null)
				{
					SetSearchAction(HandleSearchAction);
				}
			}
		}

		/// <summary>
		/// Only category-scoped or unscoped lists create a contact here. For a sub-contact list the
		/// handler does nothing.
		/// </summary>
		async Task HandleAddAction()
		{
			if (contact == null)
			{
				if (category == null || category.CanAdd == true)
				{
					await ZENREREX.Mobile.Contact.New(category);
				}
			}
		}
		async Task HandleSearchAction()
		{
			var container = new SearchContactsContainer();
			await container.ShowInPopupOrModal();
		}

		/// <summary>
		/// Options is created only when something is selected and the base returned null. Then the
		/// contact options are appended after the base options.
		/// </summary>
		protected override Options GetOptionsForSelectedElements()
		{
			var options = base.GetOptionsForSelectedElements();
			var selected = List.SelectedElements;
			if (selected.Count > 0)
			{
				if (options == null)
					options = new Options();

				var contacts = new Contacts();
				foreach (var element in selected)
				{
					if (element is ZENREREX.Mobile.Elements.ContactOrContactPersonElement)
						contacts.Add(((ZENREREX.Mobile.Elements.ContactOrContactPersonElement)element).ContactOrContactPerson);
					if (element is ZENREREX.Mobile.Elements.ContactPersonElement)
						contacts.Add(((ZENREREX.Mobile.Elements.ContactPersonElement)element).ContactPerson);
				}
				var contactsOptions = contacts.GetOptions(List);
				if (contactsOptions != null)
				{
					foreach (var option in contactsOptions)
					{
						options.Add(option);
					}
				}
			}
			return options;
		}

		/// <summary>
		/// Only deletable ContactOrContactPersonElement items are collected, and Contains skips
		/// repeats of the same object.
		/// </summary>
		protected override async Task DeleteElements(List<ZENREREX.Core.UI.IDeletableElement> elements)
		{
			var contacts = new Contacts();

			foreach (var element in elements)
			{
				if (element.CanDelete && element is ZENREREX.Mobile.Elements.ContactOrContactPersonElement && !contacts.Contains(((ZENREREX.Mobile.Elements.ContactOrContactPersonElement)element).ContactOrContactPerson))
					contacts.Add(((ZENREREX.Mobile.Elements.ContactOrContactPersonElement)element).ContactOrContactPerson);
			}
			// EndUpdates sits in finally so the list leaves update mode even if Delete throws.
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

		#region "refreshes"
		/// <summary>
		/// Handles changed category data. Null or empty Guids are ignored before any container is
		/// touched.
		/// </summary>
		static async Task RefreshCategory(ContactsCategory category)
		{
			if (category == null || category.Guid == null || category.Guid.Value == System.Guid.Empty)
				return;

			foreach (ContactsContainer container in GetContainers())
			{
				await container.DoRefreshCategory(category);
			}
		}
		/// <summary>
		/// Swaps in the new category object on every CategoryElement with the same Guid, then
		/// re-renders that element.
		/// </summary>
		async Task DoRefreshCategory(ContactsCategory category)
		{
			if (category == null || category.Guid == null || category.Guid.Value == System.Guid.Empty)
				return;
			if (List == null || List.Elements == null)
				return;
			foreach (var element in List.Elements)
			{
				if (element is ZENREREX.Mobile.Elements.CategoryElement)
				{
					if (((ZENREREX.Mobile.Elements.CategoryElement)element).Category != null)
					{
						if (((ZENREREX.Mobile.Elements.CategoryElement)element).Category.Guid == category.Guid)
						{
							((ZENREREX.Mobile.Elements.CategoryElement)element).Category = category;
							await List.RefreshElementAsync(element);
						}
					}
				}
			}
		}
		#endregion

		#region "contents of  category"
		/// <summary>
		/// Reloads only containers scoped to exactly this category. Root, search, campaign and
		/// sub-contact lists are left alone.
		/// </summary>
		static async Task RefreshCategoryContents(Guid category)
		{
			if (category == System.Guid.Empty)
				return;

			foreach (ContactsContainer container in GetContainers())
			{
				if (container.Category != null)
				{
					if (container.Category.Guid != null)
					{
						if (container.Category.Guid == category)
						{
							await container.List.ReloadElements(false, false, true, true);
						}
					}
				}
			}
		}
		#endregion
		#region "contact"
		/// <summary>
		/// The three lists name the category Guids that show the contact directly, the category
		/// Guids that show it as a link, and the parent-contact Guids that show it.
		/// </summary>
		static async Task RefreshContact(ContactOrContactPerson contactOrContactPerson, List<Guid> showForCategories, List<Guid> showForCategoriesLinks, List<Guid> showForContacts)
		{
			if (contactOrContactPerson == null || contactOrContactPerson.Guid == null || contactOrContactPerson.Guid.Value == System.Guid.Empty)
				return;

			foreach (ContactsContainer container in GetContainers())
			{
				await container.DoRefreshContact(contactOrContactPerson, showForCategories, showForCategoriesLinks, showForContacts);
			}
		}
		async Task DoRefreshContact(ContactOrContactPerson contactOrContactPerson, List<Guid> showForCategories, List<Guid> showForCategoriesLinks, List<Guid> showForContacts)
		{
			if (contactOrContactPerson == null || contactOrContactPerson.Guid == null || contactOrContactPerson.Guid.Value == System.Guid.Empty)
				return;

			if (List == null || List.Elements == null)
				return;

			// Whether this list should contain the contact. A parent contact takes precedence over
			// a category, and lists of neither kind (search, campaign, general) only refresh it in place.
			bool show;					
			if (contact != null && contact.Guid != null)
			{
				// Example: a sub-contact list of parent P shows the contact only if
				// showForContacts contains P's Guid. A null list means hide.
				show = showForContacts != null && showForContacts.Contains(contact.Guid.Value);
			}
			else if (category != null && category.Guid != System.Guid.Empty)
			{
				if (category.Guid != null)
				{
					if (showForCategories != null && showForCategories.Contains(category.Guid.Value))
					{
						show = true;
					}
					else if (showForCategoriesLinks != null && showForCategoriesLinks.Contains(category.Guid.Value))
					{
						show = true;
						// This sets the icon on the one object passed to every container, so
						// containers visited later also receive the link icon.
						contactOrContactPerson.IconHash = Client.IconHashFromName("Link");
					}
					else
					{
						show = false;
					}
				}
				else
				{
					show = false;
				}
			}
			else
			{
				if (List.ContainsContact(contactOrContactPerson))
				{
					await List.RefreshContact(contactOrContactPerson);
				}
				return;
			}
			// When the contact should be shown it is added if missing or refreshed if present.
			// When it should not be shown it is removed if present.
			if (show)
			{
				if (List.ContainsContact(contactOrContactPerson) == false)
				{
					await List.AddContact(contactOrContactPerson);
				}
				else
				{
					await List.RefreshContact(contactOrContactPerson);
				}
			}
			else
			{
				if (List.ContainsContact(contactOrContactPerson))
				{
					await List.RemoveContact(contactOrContactPerson);
				}
			}
		}
		#endregion
		#region "contact person"

		static async Task RemoveContact(Guid contactOrContactPerson)
		{
			if (contactOrContactPerson == System.Guid.Empty)
				return;

			foreach (ContactsContainer container in GetContainers())
			{
				await container.DoRemoveContact(contactOrContactPerson);
			}
		}
		/// <summary>
		/// Unlike RemoveContact, this affects only containers whose category Guid equals the given
		/// category.
		/// </summary>
		static async Task RemoveContactFromCategory(Guid contactOrContactPerson, Guid category)
		{
			if (contactOrContactPerson == System.Guid.Empty)
				return;

			if (category == System.Guid.Empty)
				return;

			foreach (ContactsContainer container in GetContainers())
			{
				if (container.Category != null)
				{
					if (container.Category.Guid != null)
					{
						if (container.Category.Guid.Value == category)
						{
							await container.DoRemoveContact(contactOrContactPerson);
						}
					}
				}
			}
		}
		/// <summary>
		/// Removes the element by Guid alone. Guarding List first avoids work on a container whose
		/// list is not yet built.
		/// </summary>
		async Task DoRemoveContact(Guid contactOrContactPerson)
		{
			if (contactOrContactPerson == System.Guid.Empty)
				return;

			if (List == null || List.Elements == null)
				return;

			await List.RemoveContact(contactOrContactPerson);
		}
		#endregion
	}
}
