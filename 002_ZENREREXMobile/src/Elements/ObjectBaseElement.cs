using System;

namespace ZENREREX.Mobile.Elements
{
  /// <summary>
  /// An Element displaying image, text and right label
  /// </summary>
  public class ObjectBaseElement : Core.UI.ImageLabelWithRightLabelElement, Core.UI.IFilterableElement
  {
    private ObjectBase objectBase;
    /// <summary>
    /// The object may be null; UniqueId and TextForFiltering handle that, but subclasses that read
    /// it in BeforePopulate do not.
    /// </summary>
    public ObjectBaseElement(ObjectBase objectBase) : base()
    {
      this.objectBase = objectBase;
    }

    /// <summary>
    /// Returns a unique identifier for the element.
    /// </summary>
    public override object UniqueId
    {
      get
      {
        ObjectBase o;

        o = objectBase;
        if (o != null)
        {
          // Falls back to the base identifier when there is no object or it has no Guid, so
          // identity follows the object's Guid only when one exists.
          if (o.Guid != null)
          {
            return (Guid)o.Guid;
          }
        }
        return base.UniqueId;
      }
    }

    /// <summary>
    /// The ObjectBase of the element
    /// </summary>
    protected ObjectBase ObjectBase
    {
      get
      {
        return objectBase;
      }
      set
      {
        objectBase = value;
      }
    }

    /// <summary>
    /// String displayed by the element for filter mode and filter operations.
    /// </summary>
    protected virtual string TextForFiltering
    {
      get
      {
        // A null object yields null, which Include treats as no match.
        if (objectBase != null)
        {
          return objectBase.ToString();
        }
        return null;
      }
    }

    /// <summary>
    /// Returns a boolean indicating whether the element should be displayed for the current filter value.
    /// </summary>
    /// <param name="filterString">Filter string</param>
    /// <returns>Boolean indicating whether the element should be displayed</returns>
    public override bool Include(string filterString)
    {
      string searchTerm;

      searchTerm = TextForFiltering;
      // Matching is a case-insensitive substring search in the current culture.
      if (searchTerm != null && searchTerm.IndexOf(filterString, StringComparison.CurrentCultureIgnoreCase) != -1)
        return true;

      return false;
    }
  }
}
