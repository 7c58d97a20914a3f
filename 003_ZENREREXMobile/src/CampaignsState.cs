namespace ZENREREX.Mobile
{
    ///<summary>Represents the state of a CRM campaign.</summary>
    public class CampaignsState : ObjectBase
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Core.Text.Trim(Name);
        }
    }
}
