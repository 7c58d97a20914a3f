namespace ZENREREX.Mobile
{
    ///<summary>Represents an industry of a contact in CRM.</summary>
    ///<remarks>Is included in <see cref="ZENREREX.Mobile.Contact"/>.</remarks>
    public class ContactIndustry : ObjectBase
    {
        public string Name { get; set; }

        /// <summary>
        /// Shows the trimmed industry name.
        /// </summary>
        public override string ToString()
        {
            return Core.Text.Trim(Name);
        }
    }
}
