/*
 * Hosts the campaign editing form. It sets a new or edit title depending on whether a campaign is
 * passed, logs the campaign's Guid, and hands the campaign to EditCampaignGroupedList when the
 * base class builds the list.
 */
using Android.Content;
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Text;

namespace ZENREREX.Mobile.Containers
{
	public class EditCampaignContainer : EditElementListContainer<EditCampaignGroupedList>
	{
		private CampaignBase campaign;

		/// <summary>
		/// A null campaign means a new campaign is created.
		/// </summary>
		public EditCampaignContainer() : this(null) { }
		public EditCampaignContainer(CampaignBase campaign)
		{
			Analytics.TrackEvent(nameof(EditCampaignContainer), new Dictionary<string, string> {
				{ nameof(campaign), campaign?.Guid.GetValueOrDefault().ToString() ?? "null" }
			});

			if (campaign == null)
				Title = Localization.GetString("NewCampaign");
			else
				Title = Localization.GetString("EditCampaign");

			this.campaign = campaign;
		}

		protected override EditCampaignGroupedList CreateElementList() => new EditCampaignGroupedList(campaign);
	}
}
