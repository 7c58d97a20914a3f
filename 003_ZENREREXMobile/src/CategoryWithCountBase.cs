namespace ZENREREX.Mobile
{
    ///<summary>Represents the basic category of account contacts in CRM with a count of the contacts.</summary>
    public class CategoryWithCountBase : CategoryBase, ICategoryWithCount
    {
        /// <summary>
        /// Null when the server sent no count; do not read it as zero.
        /// </summary>
        public int? Count { get; set; }

    }
}
