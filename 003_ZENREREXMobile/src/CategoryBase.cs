/*
 * A contact category placed in a tree by owner and parent Guids, with flags for child categories
 * and whether items can be added; it displays as its trimmed name.
 */
namespace ZENREREX.Mobile
{
    ///<summary>Represents the basic category of account contacts in CRM.</summary>
    public class CategoryBase : ObjectWithImageBase, ICategory
    {
     
       
        public Guid? Owner { get; set; }
        public Guid? Parent { get; set; }
        public string Name { get; set; }

        [IgnoreDifference]
        public bool? HasChildren { get; set; }

        [IgnoreDifference]
        public bool? CanAdd { get; set; }

        public override string ToString()
        {
            return Core.Text.Trim(Name);
        }
    }
}
