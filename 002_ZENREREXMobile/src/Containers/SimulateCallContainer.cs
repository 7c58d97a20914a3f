/*
 * Records an analytics event with the contact's Guid and call direction, sets a localized title,
 * and keeps both values so the list factory can pass them to SimulateCallGroupedList.
 */
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;

namespace ZENREREX.Mobile.Containers
{
    public class SimulateCallContainer : EditElementListContainer<SimulateCallGroupedList>
    {
		ContactBase contactOrContactPerson;
		bool incoming;

		/// <summary>
		/// Defaults the call direction to incoming.
		/// </summary>
		public SimulateCallContainer(ContactBase contactOrContactPerson) : this(contactOrContactPerson, true) { }

		public SimulateCallContainer(ContactBase contactOrContactPerson, bool incoming) {
			// A null contact is logged as "null" and a contact without a Guid as the empty Guid.
			Analytics.TrackEvent(nameof(SimulateCallContainer), new Dictionary<string, string> {
				{"contactOrContactPerson", contactOrContactPerson != null ? (contactOrContactPerson.Guid ?? System.Guid.Empty).ToString() : "null"},
				{"incoming", incoming.ToString()}
			});
			Title = Localization.GetString("SimulateCall");
			this.contactOrContactPerson = contactOrContactPerson;
			this.incoming = incoming;
		}

		/// <summary>
		/// Uses the contact and direction stored by the constructor.
		/// </summary>
		protected override SimulateCallGroupedList CreateElementList() {
			return new SimulateCallGroupedList(contactOrContactPerson, incoming);
		}
    }
}
