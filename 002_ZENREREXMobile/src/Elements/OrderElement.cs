using ZENREREX.Mobile;
using System.Threading.Tasks;
using _Android = Android;
using System;

namespace ZENREREX.Mobile.Elements
{
  /// <summary>
  /// Order element
  /// </summary>
  public class OrderElement : ObjectBaseElement, Core.UI.IElementWithOptions, Core.UI.IDeletableElement
  {
    /// <summary>
    /// Defaults to true, so invoice-due colouring is on unless a caller turns it off.
    /// </summary>
    private bool changeBackgroundColor = true;

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="order">Order object</param>
    public OrderElement(OrderBase order) : base(order)
    {
      // When orders are switched off as a feature, the row still shows but cannot be opened.
      if (!Features.ShowOrders)
      {
        Clickable = false;
      }
    }

    #endregion
    #region Properties

    /// <summary>
    /// Order object
    /// </summary>
    public OrderBase Order
    {
      get
      {
        return ObjectBase as OrderBase;
      }
      set
      {
        ObjectBase = value;
      }
    }

    /// <summary>
    /// Indicates whether the background color sould be changed depending on the order's date and time.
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
      OrderBase order;

      order = Order;

      // Red means InvoiceDue is before today, blue means it is today, and the default background
      // means a later date or none. Only the date parts are compared.
      if (changeBackgroundColor)
      {
        if (order.InvoiceDue != null)
        {
          if (((DateTime)order.InvoiceDue).Date < DateTime.Now.Date)
          {
            BackgroundColor = Mobile.Global.ColorRed;
          }
          else if (((DateTime)order.InvoiceDue).Date == DateTime.Now.Date)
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

      Image = order.Image;

      Text = order.ToString();

      // Use the first of both dates that is set and not too old.
      if (order.InvoiceDue != null)
      {
        // Years up to 1900 are treated as placeholder dates. InvoiceDue is shown when valid,
        // otherwise Date, otherwise nothing.
        if (((DateTime)order.InvoiceDue).Year > 1900)
        {
          RightText = Mobile.Global.DateToString((DateTime)order.InvoiceDue);
        }
        else if (order.Date != null)
        {
          if (((DateTime)order.Date).Year > 1900)
          {
            RightText = Mobile.Global.DateToString((DateTime)order.Date);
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
      else if (order.Date != null)
      {
        if (((DateTime)order.Date).Year > 1900)
        {
          RightText = Mobile.Global.DateToString((DateTime)order.Date);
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
    /// OnClicked event. Opens the Order Viewer.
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

      // Show order viewer
      await Order.Show(this);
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
        return Order.GetOptions(null, false, true);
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
        // The feature switch takes priority; after that, a null CanDelete on the order counts as
        // not deletable.
        if (!Features.DeleteOrders)
          return false;

        return Order.CanDelete.GetValueOrDefault();
      }
    }

    /// <summary>
    /// This method initiates the deletation process.
    /// </summary>
    public async Task<bool> Delete()
    {
      bool deleted;

      deleted = await Order.Delete();
      return deleted;
    }

    #endregion
  }
}
