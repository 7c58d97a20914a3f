/*
 * Shows the properties of a single contact or contact person. The constructor logs an analytics
 * event with the Guid, or "null" when no object is given, then stores the object and sets a
 * localized title. CreateElementList hands the object to ContactPropertiesList.
 */
using Microsoft.AppCenter.Analytics;
using ZENREREX.Mobile.Lists;
using System.Collections.Generic;
using ZENREREX.Core;

namespace ZENREREX.Mobile.Containers
{
	public class ContactPropertiesContainer : ElementListContainer<ContactPropertiesList>
	{
		private ContactOrContactPerson contactOrContactPerson;

		public ContactPropertiesContainer(ContactOrContactPerson contactOrContactPerson)
		{
			Analytics.TrackEvent("ContactPropertiesContainer", new Dictionary<string, string> { { "contactOrContactPerson", (contactOrContactPerson != null ? (contactOrContactPerson.Guid ?? System.Guid.Empty).ToString() : "null") } });

			this.contactOrContactPerson = contactOrContactPerson;

			Title = Localization.GetString("Properties");
		}

		public ContactOrContactPerson ContactOrContactPerson
		{
			get { return contactOrContactPerson; }
		}

		/// <summary>
		/// The list receives exactly the object given to the constructor, null included.
		/// </summary>
		protected override ContactPropertiesList CreateElementList()
		{
			return new ContactPropertiesList(contactOrContactPerson);
		}
	}
}
