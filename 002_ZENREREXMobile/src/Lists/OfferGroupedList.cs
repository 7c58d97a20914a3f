/*
 * Shows a single offer as a grouped detail list. GetElements fetches the offer by the Guid of the
 * offer the list was built with. It then turns that offer into general, closed, validity, contact
 * and notes rows. RefreshOffer swaps in an offer that is already loaded and rebuilds the rows
 * through the same GetElements with doNotLoadData set, so no request is made. The loaded offer is
 * the state read by the Offer property and by GetOptions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile.Lists
{
	public class OfferGroupedList : GroupedList
	{
		private OfferBase offerToLoad;
		private Offer offer;
		/// <summary>
		/// While this is true, GetElements reuses the current offer instead of requesting it again.
		/// </summary>
		private bool doNotLoadData;

		public OfferGroupedList(OfferBase offer)
		{
			offerToLoad = offer;
		}

		public Offer Offer
		{
			get { return offer; }
		}

		public async Task RefreshOffer(Offer offer)
		{
			this.offer = offer;

			await ReloadElementsWithoutLoadingData();
		}

		private async Task ReloadElementsWithoutLoadingData()
		{
			// The finally block clears the flag even if rebuilding throws, so later reloads fetch
			// from the server again.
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
				OffersResponse response = await Client.GetAsync(new OffersRequest { Kind = OffersRequestKinds.GetOffer, Guid = offerToLoad.Guid });
				offer = response.Offer;
			}

			List<IElement> results = new List<IElement>();

			// Rows are added only for the parts the offer has. An offer with no assignee, no
			// validity date, no contact and blank notes still gets the general header, the title
			// row and an empty header.
			if (offer != null)
			{
				offer.LinkSubEntries();

				results.Add(new HeaderElement(Localization.GetString("General")));
				results.Add(new GroupedListsTitleElement(Client.ImageFromName("Offer"), offer.ToString(), Localization.GetString("NoDescription"), offer.Date.HasValue ? Global.DateToString(offer.Date.Value) : ""));
				if (offer.AssignedTo != null)
					results.Add(new UserOrGroupElement(Client.ImageFromName("UserGroup"), Localization.GetString("AssignedTo"), offer.AssignedTo) { TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });

				if (offer.Closed == true)
					results.Add(new ImageLabelWithSwitchElement(null, Localization.GetString("Offer.Closed"), true) { Clickable = false, TextColor = Color.ForegroundGray, SwitchEnabled = false });

				results.Add(new HeaderElement(""));

				string rowImage = "Appointment";

				if (offer.ValidThrough.HasValue)
				{
					results.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName(rowImage), Localization.GetString("Offer.ValidThrough"), Global.DateToString(offer.ValidThrough.Value))
						{
							Clickable = false,
							TextColor = Color.ForegroundGray,
							RightTextColor = Color.Foreground
						});

					rowImage = "Empty";
				}

				if (offer.ContactOrContactPerson != null)
				{
					results.Add(new HeaderElement(Localization.GetString("ContactOrContactPerson")));
					results.Add(new ContactOrContactPersonElement(offer.ContactOrContactPerson));
				}

				string notes = Text.Trim(offer.Notes);
				if (notes.Length > 0)
				{
					results.Add(new HeaderElement(Localization.GetString("Notes")));
					results.Add(new LabelElement(notes, true) { Clickable = false, FontBold = false, MaximumHeight = (Height) 0 });
				}
			}

			return results;
		}

		internal OptionsMenu.Options GetOptions(OfferContainer container)
		{
			// Returns null until an offer has been loaded or passed to RefreshOffer.
			if (offer == null) return null;

			return offer.GetOptions(this, true, false);
		}
	}
}
