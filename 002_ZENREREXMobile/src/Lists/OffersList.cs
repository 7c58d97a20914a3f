/*
 * Lists offers in pages of 25 fetched from the server, either all offers or those of one contact
 * or contact person. GetElements loads the first page and builds one cached element per offer, in
 * name order. GetMoreElements appends the next page and rebuilds from memory through
 * doNotLoadData. AddOffer, RefreshOffer and RemoveOffer edit the in-memory list without a request.
 * On disposal the paging session named by pagingGuid is released on the server.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using ModificationTypes = ZENREREX.Mobile.ModificationTypes;

namespace ZENREREX.Mobile.Lists
{
	public class OffersList : ElementList
	{
		private ContactOrContactPerson contactOrContactPerson;
		private bool done;

		private Guid pagingGuid = Guid.NewGuid();
		private int pagingLimit = 25;
		private int pagingOffset;
		/// <summary>
		/// Counts the offers received from the server. HasMoreElements uses it to tell whether the
		/// last page was full.
		/// </summary>
		private int count;

		private List<OfferBase> offers;
		/// <summary>
		/// Keyed by the offer object, so a rebuild from memory reuses the same element instead of
		/// creating a new one.
		/// </summary>
		private Dictionary<object, IElement> elementsCache = new Dictionary<object, IElement>();

		public OffersList()
			: this(null)
		{
		}

		public OffersList(ContactOrContactPerson contactOrContactPerson)
		{
			this.contactOrContactPerson = contactOrContactPerson;
		}

		public ContactOrContactPerson ContactOrContactPerson
		{
			get { return contactOrContactPerson; }
		}

		public bool Done
		{
			get { return done; }
			set
			{
				if (done != value)
				{
					done = value;

					// doNotLoadData is false here, so the offers are fetched again with Active set
					// to the inverse of the new value.
					ReloadElements(false, true, false, false);
				}
			}
		}

		private bool doNotLoadData;

		private async Task ReloadElementsWithoutLoadingData()
		{
			doNotLoadData = true;
			try
			{
				await ReloadElements(false, false, true, true);
			}
			finally
			{
				doNotLoadData = false;
			}
		}

		protected override async Task<List<IElement>> GetElements()
		{
			if (!doNotLoadData)
			{
				pagingOffset = 0;
				count = 0;
				offers = null;

				OffersResponse response = await Client.GetAsync(new OffersRequest
				{
					Kind = contactOrContactPerson != null ? OffersRequestKinds.GetOffersForParent : OffersRequestKinds.GetAllOffers,
					Parent = contactOrContactPerson == null ? (Guid?) null : contactOrContactPerson.Guid,
					Active = !done,
					PagingGuid = pagingGuid == Guid.Empty ? (Guid?) null : pagingGuid,
					PagingOffset = pagingOffset <= 0 ? (int?) null : pagingOffset,
					PagingLimit = pagingLimit <= 0 ? (int?) null : pagingLimit
				});

				elementsCache = new Dictionary<object, IElement>();
				offers = new List<OfferBase>();

				if (response.Offers != null)
				{
					foreach (OfferForList offer in response.Offers)
					{
						offers.Add(offer);
						count++;
					}
				}
			}


			List<IElement> results = new List<IElement>();

			if (offers != null)
			{
				SortedList<string, IElement> offerList = new SortedList<string, IElement>();

				foreach (OfferBase offer in offers)
				{
					IElement offerElement;
					if (!elementsCache.TryGetValue(offer, out offerElement))
					{
						offerElement = new OfferElement(offer);
						elementsCache.Add(offer, offerElement);
					}

					// The key sorts by offer text and then by Guid. The appended random Guid keeps
					// every key unique, so equal text and Guid cannot make SortedList.Add throw.
					offerList.Add(offer.ToString() + offer.Guid + Guid.NewGuid(), offerElement);
				}

				foreach (IElement offerElement in offerList.Values)
					results.Add(offerElement);
			}

			if (results.Count == 0)
				results.Add(new ImageLabelElement(Client.ImageFromName("Information"), Localization.GetString("NoEntriesAvailable"), Color.ForegroundGray) { Clickable = false });

			return results;
		}

		protected override bool HasMoreElements
		{
			// True only while every page so far came back full. With a limit of 25, a first page
			// of 25 gives 25 == 0 + 25, while a first page of 18 gives false. After one more full
			// page the check is 50 == 25 + 25.
			get { return (count > 0) && (pagingLimit > 0) && (count == pagingOffset + pagingLimit); }
		}

		protected override async Task<List<IElement>> GetMoreElements()
		{
			// The offset moves before the request, so the second request asks from offset 25.
			pagingOffset += pagingLimit;

			OffersResponse response = await Client.GetAsync(new OffersRequest
			{
				Kind = contactOrContactPerson != null ? OffersRequestKinds.GetOffersForParent : OffersRequestKinds.GetAllOffers,
				Parent = contactOrContactPerson == null ? (Guid?) null : contactOrContactPerson.Guid,
				Active = !done,
				PagingGuid = pagingGuid == Guid.Empty ? (Guid?) null : pagingGuid,
				PagingOffset = pagingOffset <= 0 ? (int?) null : pagingOffset,
				PagingLimit = pagingLimit <= 0 ? (int?) null : pagingLimit
			});

			if (response.Offers != null)
			{
				foreach (OfferForList offer in response.Offers)
				{
					offers.Add(offer);
					count++;
				}

				// The new offers reach the screen through this rebuild from memory. The method
				// itself returns null.
				await ReloadElementsWithoutLoadingData();
			}

			return null;
		}

		public bool ContainsOffer(OfferBase offer)
		{
			// Offers are matched by Guid, not by reference. A missing or empty Guid never matches.
			if (offers == null) return false;
			if (offer == null) return false;
			if (offer.Guid == null) return false;
			if (offer.Guid == Guid.Empty) return false;

			foreach (OfferBase listOffer in offers)
				if (listOffer.Guid == offer.Guid) return true;

			return false;
		}

		public async Task AddOffer(OfferBase offer)
		{
			if (offers == null) return;
			if (offer == null) return;
			if (offer.Guid == null) return;
			if (offer.Guid == Guid.Empty) return;

			offers.Add(offer);

			await ReloadElementsWithoutLoadingData();
		}

		public async Task RefreshOffer(OfferBase offer)
		{
			if (offers == null) return;
			if (offer == null) return;
			if (offer.Guid == null) return;
			if (offer.Guid == Guid.Empty) return;

			foreach (OfferBase listOffer in offers)
				if (listOffer.Guid == offer.Guid)
				{
					this.GetContainer().EndSelection();

					// The old entry and its cached element are dropped and the new object is
					// appended. The rebuild then sorts it into place and creates a fresh element
					// for it.
					offers.Remove(listOffer);
					if (elementsCache.ContainsKey(listOffer))
						elementsCache.Remove(listOffer);

					offers.Add(offer);

					await ReloadElementsWithoutLoadingData();

					break;
				}
		}

		public async Task RemoveOffer(OfferBase offer)
		{
			if (offer == null) return;
			if (offer.Guid == null) return;
			if (offer.Guid == Guid.Empty) return;

			await RemoveOffer(offer.Guid.Value);
		}

		public async Task RemoveOffer(Guid offer)
		{
			if (offers == null) return;
			if (offer == Guid.Empty) return;

			// The visible element goes first, then the offer and its cached element, so a later
			// rebuild from memory does not bring it back.
			foreach (IElement element in Elements)
				if (element is OfferElement && ((OfferElement) element).Offer != null && ((OfferElement) element).Offer.Guid == offer)
				{
					this.GetContainer().EndSelection();

					await RemoveElementAsync(element);

					break;
				}

			foreach (OfferBase listOffer in offers)
				if (listOffer.Guid == offer)
				{
					offers.Remove(listOffer);
					if (elementsCache.ContainsKey(listOffer))
						elementsCache.Remove(listOffer);

					break;
				}
		}

		private void RemovePaging()
		{
			// Sends RemovePaging once. Clearing pagingGuid makes repeat calls do nothing.
			if (pagingGuid != Guid.Empty)
			{
				Client.Get(new OffersRequest
				{
					Kind = OffersRequestKinds.RemovePaging,
					PagingGuid = pagingGuid
				});

				pagingGuid = Guid.Empty;
			}
		}

		protected override void Dispose(bool disposing)
		{
			RemovePaging();

			offers = null;
			elementsCache = null;

			base.Dispose(disposing);
		}
	}
}
