using ZENREREX.Mobile;
using System.Threading.Tasks;
using _Android = Android;
using System;

namespace ZENREREX.Mobile.Elements
{
  /// <summary>
  /// Opportunity element
  /// </summary>
  public class OpportunityElement : ObjectBaseElement, Core.UI.IElementWithOptions, Core.UI.IDeletableElement
  {
    /// <summary>
    /// Defaults to true, so planned-date colouring is on unless a caller turns it off.
    /// </summary>
    private bool changeBackgroundColor = true;

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="opportunity">Opportunity object</param>
    public OpportunityElement(OpportunityBase opportunity) : base(opportunity)
    {
      // When opportunities are switched off as a feature, the row still shows but cannot be
      // opened.
      if (!Features.ShowOpportunities)
      {
        Clickable = false;
      }
    }

    #endregion
    #region Properties

    /// <summary>
    /// Opportunity object
    /// </summary>
    public OpportunityBase Opportunity
    {
      get
      {
        return ObjectBase as OpportunityBase;
      }
      set
      {
        ObjectBase = value;
      }
    }

    /// <summary>
    /// Indicates whether the background color sould be changed depending on the opportunity's date and time.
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
      OpportunityBase opportunity;

      opportunity = Opportunity;

      // Red means PlannedDate is before today, blue means it is today, and the default background
      // means a later date or no date. Only the date parts are compared.
      if (changeBackgroundColor)
      {
        if (opportunity.PlannedDate != null)
        {
          if (((DateTime)opportunity.PlannedDate).Date < DateTime.Now.Date)
          {
            BackgroundColor = Mobile.Global.ColorRed;
          }
          else if (((DateTime)opportunity.PlannedDate).Date == DateTime.Now.Date)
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

      Image = opportunity.Image;

      Text = opportunity.ToString();

      // Use the first of both dates that is set and not too old.
      if (opportunity.PlannedDate != null)
      {
        // Years up to 1900 are treated as placeholder dates. PlannedDate is shown when valid,
        // otherwise Date, otherwise nothing. For example, PlannedDate in 1900 with Date in 2024
        // shows the 2024 date.
        if (((DateTime)opportunity.PlannedDate).Year > 1900)
        {
          RightText = Mobile.Global.DateToString((DateTime)opportunity.PlannedDate);
        }
        else if (opportunity.Date != null)
        {
          if (((DateTime)opportunity.Date).Year > 1900)
          {
            RightText = Mobile.Global.DateToString((DateTime)opportunity.Date);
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
      else if (opportunity.Date != null)
      {
        if (((DateTime)opportunity.Date).Year > 1900)
        {
          RightText = Mobile.Global.DateToString((DateTime)opportunity.Date);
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
    /// OnClicked event. Opens the Opportunity Viewer.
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

      // Show opportunity viewer
      await Opportunity.Show(this);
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
        return Opportunity.GetOptions(null, false, true);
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
        // The feature switch takes priority; after that, a null CanDelete on the opportunity
        // counts as not deletable.
        if (!Features.DeleteOpportunities)
          return false;

        return Opportunity.CanDelete.GetValueOrDefault();
      }
    }

    /// <summary>
    /// This method initiates the deletation process.
    /// </summary>
    public async Task<bool> Delete()
    {
      bool deleted;

      deleted = await Opportunity.Delete();
      return deleted;
    }

    #endregion
  }
}
