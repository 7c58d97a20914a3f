using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
	/// <summary>
	/// Details of one contact or contact person. The list loads the record by the Guid of the
	/// given contact and then shows its name as the title.
	/// </summary>
	public class ContactContainer : ElementListContainer<ContactGroupedList>
	{
		private ContactBase contact;
		private bool includeCategory;
		private bool includeContactForContactPerson;
		private bool includeParentContactForSubContact;

		/// <summary>
		/// Subscribed once per type; the handlers reach every open contact view through
		/// GetContainers.
		/// </summary>
		static ContactContainer()
		{
			Refreshs.RefreshContact += RefreshContact;
			Refreshs.RemoveContact += RemoveContact;
			Refreshs.RefreshHistoryEntry += RefreshHistoryEntry;
			Refreshs.RemoveHistoryEntry += RemoveHistoryEntry;
		}

		/// <summary>
		/// Without the flags, the category, the company of a contact person and the parent of a
		/// sub contact are all shown.
		/// </summary>
		public ContactContainer(ContactBase contact) : this(contact, true, true, true)
		{
		}

		public ContactContainer(ContactBase contact, bool includeCategory, bool includeContactForContactPerson, bool includeParentContactForSubContact)
		{
			Analytics.TrackEvent(nameof(ContactContainer), new Dictionary<string, string> { { "contact", contact != null ? (contact.Guid ?? Guid.Empty).ToString() : "null" } });

			this.contact = contact;
			this.includeCategory = includeCategory;
			this.includeContactForContactPerson = includeContactForContactPerson;
			this.includeParentContactForSubContact = includeParentContactForSubContact;

			// The list replaces the title with the contact's name once it has been loaded.
			Title = Localization.GetString("ContactOrContactPerson");

			DisableSelection = true;
		}

		protected override ContactGroupedList CreateElementList()
		{
			return new ContactGroupedList(contact, includeCategory, includeContactForContactPerson, includeParentContactForSubContact);
		}

		protected override void SetActions()
		{
			base.SetActions();

			// Edit is offered once the record is loaded; a null CanModify counts as false.
			if (List != null && List.ContactOrContactPerson != null && Features.ModifyContactsOrContactPersons)
				SetEditAction(HandleEditAction, List.ContactOrContactPerson.CanModify ?? false);
		}

		private async System.Threading.Tasks.Task HandleEditAction()
		{
			await contact.Edit();
		}

		protected override OptionsMenu.Options GetOptions()
		{
			return List.GetOptions(this);
		}


		private static async System.Threading.Tasks.Task RefreshContact(ContactOrContactPerson contactOrContactPerson, List<Guid> showForCategories, List<Guid> showForCategoriesLinks, List<Guid> showForContacts)
		{
			if (contactOrContactPerson == null || contactOrContactPerson.Guid == null || contactOrContactPerson.Guid.Value == Guid.Empty)
				return;

			foreach (ContactContainer container in GetContainers())
				await container.DoRefreshContact(contactOrContactPerson);
		}

		private async System.Threading.Tasks.Task DoRefreshContact(ContactOrContactPerson contactOrContactPerson)
		{
			if (List == null || List.Elements == null)
				return;

			if (contact != null && contact.Guid == contactOrContactPerson.Guid)
			{
				// Kept first, so a later edit acts on the newest data.
				contact = contactOrContactPerson;
				await List.RefreshContact(contactOrContactPerson);
			}
		}

		private static async System.Threading.Tasks.Task RemoveContact(Guid contactOrContactPerson)
		{
			if (contactOrContactPerson == Guid.Empty)
				return;

			foreach (ContactContainer container in GetContainers())
				await container.DoRemoveContact(contactOrContactPerson);
		}

		private async System.Threading.Tasks.Task DoRemoveContact(Guid contactOrContactPerson)
		{
			// A deleted contact cannot be shown any more, so its view closes.
			if (contact != null && contact.Guid == contactOrContactPerson)
				await Close();
		}

		/// <summary>
		/// A history entry changes the first and last contact rows; the list decides whether the
		/// entry belongs to the record it shows.
		/// </summary>
		private static async System.Threading.Tasks.Task RefreshHistoryEntry(HistoryEntry historyEntry, List<Guid> showForContactsAndContactPersons, List<Guid> showForProjects)
		{
			if (historyEntry == null || historyEntry.Guid == null || historyEntry.Guid.Value == Guid.Empty)
				return;

			foreach (ContactContainer container in GetContainers())
			{
				if (container.List != null && container.List.Elements != null && container.List.ContactOrContactPerson != null)
					await container.List.RefreshHistoryEntry(historyEntry);
			}
		}

		private static async System.Threading.Tasks.Task RemoveHistoryEntry(Guid historyEntry)
		{
			if (historyEntry == Guid.Empty)
				return;

			foreach (ContactContainer container in GetContainers())
			{
				if (container.List != null && container.List.Elements != null && container.List.ContactOrContactPerson != null)
					await container.List.RemoveHistoryEntry(historyEntry);
			}
		}
	}
}
