/*
 * Deletes a set of campaigns in one server request after the user confirms in a dialog, worded in
 * the singular for one item and the plural otherwise. On an Ok response, a removal notice is
 * raised through Refreshs for each campaign that has a Guid, and the list itself is left
 * unchanged. An empty list, a declined dialog and a non-Ok response all return false.
 */
using ZENREREX.Mobile.Server;
using MessageDialog = ZENREREX.Core.UI.MessageDialog;

namespace ZENREREX.Mobile
{
    ///<summary>Represents a list of multiple campaigns.</summary>
    public class Campaigns : List<CampaignBase>
    {

        public async Task<bool> Delete()
        {
            if (Count == 0) return false;

            var guids = new List<Guid>();
            foreach (var e in this)
            {
                // Campaigns without a Guid are left out; if none has one, the request is still
                // sent with an empty Guid list.
                if (e.Guid != null) guids.Add(e.Guid.Value);
            }

            string header;
            string text;
            if (Count == 1)
            {
                header = Core.Localization.GetString("DeleteCampaign");
                text = Core.Localization.GetString("ConfirmDeleteCampaign");
            }
            else
            {
                header = Core.Localization.GetString("DeleteCampaigns");
                text = Core.Localization.GetString("ConfirmDeleteCampaigns");
            }

            if (await MessageDialog.Show(header, text, MessageDialog.DialogButtons.YesNo) == MessageDialog.DialogResult.Yes)
            {
                var result = await Client.PostOrGetAsync<CampaignsActionsResponse>(new CampaignsActionsRequest
                {
                    Kind = CampaignsActionsRequestKinds.Delete,
                    Guids = guids
                });

                if (result.Ok)
                {
                    foreach (var e in this)
                    {
                        if (e.Guid != null) await Refreshs.InvokeRemoveCampaign(e.Guid.Value);
                    }
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}
