/*
 * Builds a screen over a contact's ERP data. It records which view to show: overview, open items,
 * due open items, one year, one open item or one document. The convenience constructors all chain
 * into the five-argument constructor, which stores the values, logs an analytics event and picks
 * the title from the kind. CreateElementList then passes the same state to a ContactERPList.
 */
using Microsoft.AppCenter.Analytics;
using ZENREREX.Mobile.Lists;
using ZENREREX.Core.UI;
using ZENREREX.Core;

namespace ZENREREX.Mobile.Containers
{
	public class ContactERPContainer : ElementListContainer<ContactERPList>
	{
		/// <summary>
		/// The kind chooses the screen title here and is also passed to the list. OpenItems and
		/// DueOpenItems share one title.
		/// </summary>
		public enum Kinds
		{
			Overview = 0,
			OpenItems = 1,
			DueOpenItems = 2,
			Year = 3,
			OpenItem = 4,
			Document = 5,
		}

		private ContactERPData erpData;
		private ContactERPData.OpenItem openItem;
		private ContactERPData.Document document;
		private ContactERPContainer.Kinds kind;
		private int year;


		public ContactERPContainer(ContactERPData erpData) :
			this(erpData, ContactERPContainer.Kinds.Overview)
		{
		}

		/// <summary>
		/// With no year given, the current year from the device clock is used, so a Year screen
		/// built this way shows the current calendar year.
		/// </summary>
		public ContactERPContainer(ContactERPData erpData, ContactERPContainer.Kinds kind) :
			this(erpData, kind, System.DateTime.Now.Year)
		{
		}

		/// <summary>
		/// The open-item and document constructors set the kind themselves and leave the other
		/// detail object null.
		/// </summary>
		public ContactERPContainer(ContactERPData erpData, ContactERPData.OpenItem openItem) :
			this(erpData, openItem, null, ContactERPContainer.Kinds.OpenItem, System.DateTime.Now.Year)
		{
		}

		public ContactERPContainer(ContactERPData erpData, ContactERPData.Document document) :
			this(erpData, null, document, ContactERPContainer.Kinds.Document, System.DateTime.Now.Year)
		{
		}

		public ContactERPContainer(ContactERPData erpData, ContactERPContainer.Kinds kind, int year) :
			this(erpData, null, null, kind, year)
		{
		}

		public ContactERPContainer(ContactERPData erpData, ContactERPData.OpenItem openItem, ContactERPData.Document document, ContactERPContainer.Kinds kind, int year)
		{
			Analytics.TrackEvent("ContactERPContainer");
			this.erpData = erpData;
			this.openItem = openItem;
			this.document = document;
			this.kind = kind;
			this.year = year;

			switch (kind)
			{
				case ContactERPContainer.Kinds.Overview:
					Title = Localization.GetString("ERP");
					break;

				case ContactERPContainer.Kinds.OpenItems:
				case ContactERPContainer.Kinds.DueOpenItems:
					Title = Localization.GetString("ERP.OpenItems");
					break;

				case ContactERPContainer.Kinds.Year:
					// The Year title is the number itself rather than a localized string.
					Title = year.ToString();
					break;

				case ContactERPContainer.Kinds.OpenItem:
					Title = Localization.GetString("ERP.OpenItem");
					break;

				case ContactERPContainer.Kinds.Document:
					Title = Localization.GetString("ERP.Document");
					break;

				// Only reachable for a value cast to Kinds that is not one of the six named
				// members.
				default:
					Title = Localization.GetString("ERP");
					break;
			}
		}


		public ContactERPData ERPData
		{
			get { return erpData; }
		}

		public ContactERPData.OpenItem OpenItem
		{
			get { return openItem; }
		}

		public ContactERPData.Document Document
		{
			get { return document; }
		}

		public ContactERPContainer.Kinds Kind
		{
			get { return kind; }
		}

		public int Year
		{
			get { return year; }
		}


		/// <summary>
		/// Every stored value is forwarded, including the null openItem or document for kinds that
		/// never set them.
		/// </summary>
		protected override ContactERPList CreateElementList()
		{
			return new ContactERPList(erpData, openItem, document, kind, year);
		}
	}
}
