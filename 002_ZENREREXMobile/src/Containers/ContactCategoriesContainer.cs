/*
 * Opens a screen of one contact's categories: the constructor logs an analytics event, keeps the
 * contact and sets the title, and CreateElementList later builds the ContactCategoriesList from
 * that contact.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
	/// <summary>
	/// Screen listing the main category and the further categories of one contact.
	/// </summary>
	public class ContactCategoriesContainer : ElementListContainer<ContactCategoriesList>
	{
		private Contact contact;

		public ContactCategoriesContainer(Contact contact)
		{
			// A null contact is logged as the text null, and a contact without a Guid as the empty
			// Guid.
			Analytics.TrackEvent(nameof(ContactCategoriesContainer), new Dictionary<string, string> { { "contact", contact != null ? (contact.Guid ?? Guid.Empty).ToString() : "null" } });

			this.contact = contact;

			Title = Localization.GetString("Categories");
		}

		protected override ContactCategoriesList CreateElementList()
		{
			return new ContactCategoriesList(contact);
		}
	}
}
