using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
	/// <summary>
	/// Tabbed list of open and closed campaigns, either all of them (the Campaigns module) or
	/// those of one contact or contact person.
	/// </summary>
	public class CampaignsContainer : TabbedElementListContainer<CampaignsList>
	{
		private ContactOrContactPerson contactOrContactPerson;

		/// <summary>
		/// Subscribed once per type; each change is forwarded to every open campaigns list.
		/// </summary>
		static CampaignsContainer()
		{
			Refreshs.RefreshCampaign += RefreshCampaign;
			Refreshs.RemoveCampaign += RemoveCampaign;
		}

		/// <summary>
		/// The module root; MainActivity creates it by reflection.
		/// </summary>
		public CampaignsContainer() : this(null)
		{
		}

		public CampaignsContainer(ContactOrContactPerson contactOrContactPerson)
		{
			Analytics.TrackEvent(nameof(CampaignsContainer), new Dictionary<string, string> { { "contactOrContactPerson", contactOrContactPerson != null ? (contactOrContactPerson.Guid ?? Guid.Empty).ToString() : "null" } });

			this.contactOrContactPerson = contactOrContactPerson;

			Title = Localization.GetString("Campaigns");
		}

		public override string[] Tabs
		{
			get { return new[] { Localization.GetString("Campaigns.Active"), Localization.GetString("Campaigns.Closed") }; }
		}

		protected override void OnSelectedTabIndexChanged()
		{
			base.OnSelectedTabIndexChanged();

			// Tab 0 lists open campaigns and tab 1 closed ones; other indices leave the filter as
			// it is.
			switch (SelectedTabIndex)
			{
				case 0:
					List.Done = false;
					break;
				case 1:
					List.Done = true;
					break;
			}
		}

		protected override CampaignsList CreateElementList()
		{
			return new CampaignsList(contactOrContactPerson);
		}

		protected override void SetActions()
		{
			base.SetActions();

			// A new campaign cannot be tied to a contact, so only the module list offers Add.
			if (Features.AddCampaigns && contactOrContactPerson == null && !List.Selecting)
				SetAddAction(HandleAddAction);
		}

		private async System.Threading.Tasks.Task HandleAddAction()
		{
			await Campaign.New();
		}

		protected override OptionsMenu.Options GetOptionsForSelectedElements()
		{
			OptionsMenu.Options options = base.GetOptionsForSelectedElements();

			List<IElement> selectedElements = List.SelectedElements;
			if (selectedElements.Count > 0)
			{
				if (options == null)
					options = new OptionsMenu.Options();

				Campaigns campaigns = new Campaigns();
				foreach (IElement element in selectedElements)
				{
					if (element is CampaignElement)
						campaigns.Add(((CampaignElement)element).Campaign);
				}

				OptionsMenu.Options campaignsOptions = campaigns.GetOptions();
				if (campaignsOptions != null)
				{
					foreach (OptionsMenu.Option option in campaignsOptions)
						options.Add(option);
				}
			}

			return options;
		}

		protected override async System.Threading.Tasks.Task DeleteElements(List<IDeletableElement> elements)
		{
			Campaigns campaigns = new Campaigns();
			foreach (IDeletableElement element in elements)
			{
				// Each campaign is deleted once, even if several rows show it.
				if (element.CanDelete && element is CampaignElement && !campaigns.Contains(((CampaignElement)element).Campaign))
					campaigns.Add(((CampaignElement)element).Campaign);
			}

			List.BeginUpdates();
			try
			{
				await campaigns.Delete();
			}
			finally
			{
				List.EndUpdates();
			}
		}


		private static async System.Threading.Tasks.Task RefreshCampaign(Campaign campaign, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
		{
			if (campaign == null || campaign.Guid == null || campaign.Guid.Value == Guid.Empty)
				return;

			foreach (CampaignsContainer container in GetContainers())
				await container.DoRefreshCampaign(campaign, showForUsersAndGroups, showForContactsAndContactPersons);
		}

		private async System.Threading.Tasks.Task DoRefreshCampaign(Campaign campaign, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
		{
			if (List == null || List.Elements == null)
				return;

			// A closed campaign belongs only to the closed tab and an open one only to the open
			// tab. A contact's list checks the contact; the module list checks the signed-in user.
			bool show = (campaign.Closed == true) == List.Done;
			if (contactOrContactPerson != null && contactOrContactPerson.Guid != null)
				show = show && showForContactsAndContactPersons != null && showForContactsAndContactPersons.Contains(contactOrContactPerson.Guid.Value);
			else
				show = show && showForUsersAndGroups != null && showForUsersAndGroups.Contains(Client.User.Guid.Value);

			if (show)
			{
				if (!List.ContainsCampaign(campaign))
					await List.AddCampaign(campaign);
				else
					await List.RefreshCampaign(campaign);
			}
			else if (List.ContainsCampaign(campaign))
			{
				await List.RemoveCampaign(campaign);
			}
		}

		private static async System.Threading.Tasks.Task RemoveCampaign(Guid campaign)
		{
			if (campaign == Guid.Empty)
				return;

			foreach (CampaignsContainer container in GetContainers())
			{
				if (container.List != null && container.List.Elements != null)
					await container.List.RemoveCampaign(campaign);
			}
		}
	}
}
