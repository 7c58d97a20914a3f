/*
 * Document category with an optional special-category marker.
 */
namespace ZENREREX.Mobile
{
    public class DocumentsCategory : CategoryBase
    {
        public DocumentsSpecialCategories? SpecialCategory { get; set; }
    }
}
