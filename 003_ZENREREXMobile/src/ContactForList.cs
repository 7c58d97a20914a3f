namespace ZENREREX.Mobile
{
    ///<summary>Repesents a contact element returned by the server in non-favorites list.</summary>
    public class ContactForList : ContactBase
    {
        public string AddressOrContact { get; set; }

        /// <summary>
        /// Name only; AddressOrContact is not part of the text.
        /// </summary>
        public override string ToString()
        {
            return Core.Text.Trim(Name);
        }
    }
}
