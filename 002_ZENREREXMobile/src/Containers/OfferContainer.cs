/*
 * Shows one offer in a grouped list and keeps every open instance in step with offer change
 * notifications. Two static handlers walk all containers from GetContainers after skipping empty
 * ids, and each instance acts only when the notice concerns its own offer. A refresh replaces the
 * stored offer, then closes the container if the offer is marked closed or redraws the list
 * otherwise. A removal closes the container.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Lists;
using static ZENREREX.Core.UI.OptionsMenu;

namespace ZENREREX.Mobile.Containers
{
	public class OfferContainer: ElementListContainer<OfferGroupedList>
	{
		/// <summary>
		/// A static constructor runs once per type, so the handlers are attached once, however many
		/// containers are opened.
		/// </summary>
		static OfferContainer()
		{
			Refreshs.RefreshOffer += Refreshs_RefreshOffer;
			Refreshs.RemoveOffer += Refreshs_RemoveOffer;
		}

		public OfferContainer(OfferBase offer)
		{
			Microsoft.AppCenter.Analytics.Analytics.TrackEvent("OfferContainer",
				new Dictionary<string, string>()
				{
					{ "offer", offer == null ? "null" : (offer.Guid ?? Guid.Empty).ToString() }
				});

			this.offer = offer;

			this.Title = Localization.GetString("Offer");
			this.DisableSelection = true;
		}

		OfferBase offer;
		public OfferBase Offer
		{
			get { return offer; }
		}

		protected override OfferGroupedList CreateElementList()
		{
			return new OfferGroupedList(offer);
		}

		protected override void SetActions()
		{
			base.SetActions();

			// The edit action is enabled only when CanModify is exactly true, so null counts as
			// not modifiable.
			if (List != null && List.Offer != null && Features.ModifyOffers)
				SetEditAction(HandleEditAction, List.Offer.CanModify == true);
		}

		private async Task HandleEditAction()
		{
			await offer.Edit();
		}

		protected override Options GetOptions()
		{
			return List.GetOptions(this);
		}

		static async Task Refreshs_RefreshOffer(Offer offer, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
		{
			if (offer == null || offer.Guid == null || offer.Guid == Guid.Empty)
				return;

			foreach (OfferContainer offerContainer in GetContainers())
				await offerContainer.DoRefreshOffer(offer);
		}

		private async Task DoRefreshOffer(Offer offer)
		{
			if (offer == null || offer.Guid == null || offer.Guid == Guid.Empty)
				return;

			if (List == null || List.Elements == null)
				return;

			if (this.offer != null && this.offer.Guid == offer.Guid)
			{
				// The new instance is stored so that later edits and Guid matches use current
				// data.
				this.offer = offer;

				// A null Closed counts as open, so the list is redrawn.
				if (offer.Closed == true)
					await this.Close();
				else
					await List.RefreshOffer(offer);
			}
		}

		static async Task Refreshs_RemoveOffer(Guid offer)
		{
			if (offer == Guid.Empty)
				return;

			foreach (OfferContainer offerContainer in GetContainers())
				await offerContainer.DoRemoveOffer(offer);
		}

		private async Task DoRemoveOffer(Guid offer)
		{
			if (offer == Guid.Empty)
				return;

			if (this.offer != null && this.offer.Guid == offer)
				await Close();
		}
	}
}
