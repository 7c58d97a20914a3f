/*
 * Builds and saves an edit form for one campaign. GetElements fetches the campaign and the users
 * it can be assigned to in one CampaignsRequest, then builds a header, a name field and an
 * assigned-to picker, keeping both fields for later reads. GetCampaign reads those fields into a
 * fresh Campaign; Modified compares it with the loaded campaign, and Save diffs the two before
 * posting. GetElements must have run and found a campaign before Modified or Save are used, since
 * both read the stored campaign and elements.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Server;
using static ZENREREX.Core.Localization;
using static ZENREREX.Core.Device;
using static ZENREREX.Core.UI.Color;
using static ZENREREX.Mobile.Client;

namespace ZENREREX.Mobile.Lists
{
	public class EditCampaignGroupedList : EditGroupedList
	{
		private CampaignBase campaignToLoad;
		private Campaign campaign;

		private bool isNew;

		private TextEditElement nameElement;
		private PickerEditElement assignedToElement;

		public EditCampaignGroupedList(CampaignBase campaign)
		{
			this.campaignToLoad = campaign;
			// Fixed at construction: a null argument marks a new campaign, which sets focus in
			// ActivateFirstElement and picks NewCampaign over UpdateCampaign in Save.
			isNew               = campaign == null;
		}

		protected override async Task<List<IElement>> GetElements()
		{
			List<UserBase> assignedToValues;

			if (campaignToLoad != null)
			{
				var response = await GetAsync(new CampaignsRequest()
				                              {
					                              Kind = CampaignsRequestKinds.Campaign,
					                              Guid = campaignToLoad.Guid
				                              });
				campaign         = response.Campaign;
				assignedToValues = response.AssignedToValues;
			}
			else
			{
				// With nothing to load, the request carries the current user's Guid as Parent
				// instead of a campaign Guid. The returned Campaign becomes the baseline, and its
				// Guid is the one GetCampaign copies into the saved campaign.
				var response = await GetAsync(new CampaignsRequest()
				                              {
					                              Kind   = CampaignsRequestKinds.Campaign,
					                              Parent = Client.User.Guid
				                              });
				campaign         = response.Campaign;
				assignedToValues = response.AssignedToValues;
			}

			var elements = new List<IElement>();

			// A response without a campaign yields an empty element list.
			if (campaign != null)
			{
				campaign.LinkSubEntries();

				elements.Add(new HeaderElement(GetString("General")));

				// The stored name is shown trimmed.
				nameElement = new TextEditElement(Core.Text.Trim(campaign.Name), false, GetString("Description"));
				elements.Add(nameElement);

				assignedToElement = new PickerEditElement(GetString("AssignedTo"), campaign.AssignedTo, assignedToValues)
				                    {
					                    Image     = ImageFromName("UserGroup"),
					                    TextColor = ForegroundGray
				                    };
				elements.Add(assignedToElement);
			}

			return elements;
		}
		protected override void Dispose(bool disposing)
		{
			nameElement          = null;
			assignedToElement = null;

			base.Dispose(disposing);
		}

		protected override void ActivateFirstElement()
		{
			if (isNew)
			{
				FocusElement(nameElement);
			}
		}

		/// <summary>
		/// Only Guid, Name and AssignedTo are set, so other properties of the snapshot keep their
		/// defaults. A picker value that is not a UserBase, such as none chosen, becomes a null
		/// AssignedTo.
		/// </summary>
		private Campaign GetCampaign()
		{
			Campaign newCampaign = new Campaign();

			newCampaign.Guid = campaign.Guid;

			newCampaign.Name = nameElement.Text;
			
			if (assignedToElement.Value is UserBase user)
			{
				newCampaign.AssignedTo = user;
			}
			else
			{
				newCampaign.AssignedTo = null;
			}

			return newCampaign;
		}

		public override bool Modified
		{
			get
			{
				// Rebuilt from the current field values on every read.
				return IsDifferent(campaign, GetCampaign());
			}
		}
		public override async Task<bool> Save()
		{
			var hasDifferences              = false;
			var campaignWithDifference      = (Campaign)GetDifferences(campaign, GetCampaign(), isNew, out hasDifferences);

			// If the out flag reports no differences, Save succeeds without sending a request.
			if (!hasDifferences) return true;

			var response = await PostOrGetAsync(new CampaignsActionsRequest()
			                                    {
				                                    Kind = isNew ? CampaignsActionsRequestKinds.NewCampaign : CampaignsActionsRequestKinds.UpdateCampaign,
				                                    Campaign = campaignWithDifference
			                                    });

			if (response.Ok)
			{
				// The refresh runs only when the server returns a campaign, and passes along the
				// response's two visibility lists.
				if (response.Campaign != null)
				{
					await Refreshs.InvokeRefreshCampaign(response.Campaign, response.ShowForUsersAndGroups, response.ShowForContactsAndContactPersons);
				}

				return true;
			}
			else
			{
				// The server's error text is kept for the caller, and false reports the failed
				// save.
				saveErrorMessage = response.Error;
				return false;
			}
		}
	}
}
