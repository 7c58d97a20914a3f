/*
 * Opens the relationship list for one contact or contact person. The constructor logs an analytics
 * event, stores the contact and sets the title. CreateElementList then hands the stored contact to
 * the list, which does the loading.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
	/// <summary>
	/// Screen listing the relationships of one contact or contact person.
	/// </summary>
	public class RelationshipsContainer : ElementListContainer<RelationshipsList>
	{
		private ContactOrContactPerson contactOrContactPerson;

		public RelationshipsContainer(ContactOrContactPerson contactOrContactPerson)
		{
			// A null contact is logged as "null", and a contact without a Guid as Guid.Empty.
			Analytics.TrackEvent(nameof(RelationshipsContainer), new Dictionary<string, string> { { "contactOrContactPerson", contactOrContactPerson != null ? (contactOrContactPerson.Guid ?? Guid.Empty).ToString() : "null" } });

			this.contactOrContactPerson = contactOrContactPerson;

			Title = Localization.GetString("Relationships");
		}

		protected override RelationshipsList CreateElementList()
		{
			return new RelationshipsList(contactOrContactPerson);
		}
	}
}
