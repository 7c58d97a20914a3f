namespace ZENREREX.Mobile
{
    ///<summary>Repesents a campaign element returned by the server in non-favorites list.</summary>
    public class CampaignForList : CampaignBase
    {
    }
}
