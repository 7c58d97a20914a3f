using ZENREREX.Mobile;
using System.Threading.Tasks;
using _Android = Android;
using System;

namespace ZENREREX.Mobile.Elements
{
  /// <summary>
  /// Offer element
  /// </summary>
  public class OfferElement : ObjectBaseElement, Core.UI.IElementWithOptions, Core.UI.IDeletableElement
  {
    /// <summary>
    /// Defaults to true, so due-date colouring is on unless a caller turns it off.
    /// </summary>
    private bool changeBackgroundColor = true;

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="offer">Offer object</param>
    public OfferElement(OfferBase offer) : base(offer)
    {
      // When offers are switched off as a feature, the row still shows but cannot be opened.
      if (!Features.ShowOffers)
      {
        Clickable = false;
      }
    }

    #endregion
    #region Properties

    /// <summary>
    /// Offer object
    /// </summary>
    public OfferBase Offer
    {
      get
      {
        return ObjectBase as OfferBase;
      }
      set
      {
        ObjectBase = value;
      }
    }

    /// <summary>
    /// Indicates whether the background color sould be changed depending on the offer's date and time.
    /// True by default.
    /// </summary>
    public bool ChangeBackgroundColor
    {
      get
      {
        return changeBackgroundColor;
      }
      set
      {
        changeBackgroundColor = value;
      }
    }

    #endregion
    #region Methods

    /// <summary>
    /// Overrides the base method and populates the element before it is displayed.
    /// </summary>
    public override void BeforePopulate()
    {
      OfferBase offer;

      offer = Offer;

      // Red means ValidThrough is before today, blue means it is today, and the default background
      // means a later date or no date. Only the date parts are compared, so any time on today
      // counts as today.
      if (changeBackgroundColor)
      {
        if (offer.ValidThrough != null)
        {
          if (((DateTime)offer.ValidThrough).Date < DateTime.Now.Date)
          {
            BackgroundColor = Mobile.Global.ColorRed;
          }
          else if (((DateTime)offer.ValidThrough).Date == DateTime.Now.Date)
          {
            BackgroundColor = Mobile.Global.ColorBlue;
          }
          else
          {
            BackgroundColor = ZENREREX.Core.UI.Element.ColorBackground;
          }
        }
        else
        {
          BackgroundColor = ZENREREX.Core.UI.Element.ColorBackground;
        }
      }
      else
      {
        BackgroundColor = ZENREREX.Core.UI.Element.ColorBackground;
      }

      Image = offer.Image;

      Text = offer.ToString();

      // Use the first of both dates that is set and not too old.
      if (offer.ValidThrough != null)
      {
        // Years up to 1900 are treated as placeholder dates and not shown. For example,
        // ValidThrough in 1900 with Date in 2023 shows the Date; with both in 1900 or earlier the
        // label is empty.
        if (((DateTime)offer.ValidThrough).Year > 1900)
        {
          RightText = Mobile.Global.DateToString((DateTime)offer.ValidThrough);
        }
        else if (offer.Date != null)
        {
          if (((DateTime)offer.Date).Year > 1900)
          {
            RightText = Mobile.Global.DateToString((DateTime)offer.Date);
          }
          else
          {
            RightText = "";
          }
        }
        else
        {
          RightText = "";
        }
      }
      else if (offer.Date != null)
      {
        if (((DateTime)offer.Date).Year > 1900)
        {
          RightText = Mobile.Global.DateToString((DateTime)offer.Date);
        }
        else
        {
          RightText = "";
        }
      }
      else
      {
        RightText = "";
      }

      // Call base method
      base.BeforePopulate();
    }

    /// <summary>
    /// OnClicked event. Opens the Offer Viewer.
    /// </summary>
    /// <param name="e">Event arguments</param>
    public override async Task OnClicked(Core.UI.ClickedEventArgs e)
    {
      // The base handler runs first; if it marks the event handled, the viewer is not opened.
      await base.OnClicked(e);
      if (e.Handled)
      {
        return;
      }
      e.Handled = true;

      // Show offer viewer
      await Offer.Show(this);
    }

    #endregion

    #region IElementWithOptions

    /// <summary>
    /// Returns the options for the element.
    /// </summary>
    Core.UI.OptionsMenu.Options Core.UI.IElementWithOptions.Options
    {
      get
      {
        return Offer.GetOptions(null, false, true);
      }
    }

    #endregion
    #region IDeletable

    /// <summary>
    /// Indicates whether the element can be deleted.
    /// </summary>
    public bool CanDelete
    {
      get
      {
        // The feature switch takes priority; after that, a null CanDelete on the offer counts as
        // not deletable.
        if (!Features.DeleteOffers)
          return false;

        return Offer.CanDelete.GetValueOrDefault();
      }
    }

    /// <summary>
    /// This method initiates the deletation process.
    /// </summary>
    public async Task<bool> Delete()
    {
      bool deleted;

      deleted = await Offer.Delete();
      return deleted;
    }

    #endregion
  }
}
