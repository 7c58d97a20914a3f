/*
 * Shows the details of one order as a grouped list of read-only rows. GetElements fetches the full
 * order from the server using the Guid of the order given to the constructor, unless RefreshOrder
 * has supplied one and asked for a rebuild without loading. Rows come in a fixed order: title,
 * assignee and closed flag, due dates, linked contact and notes. Each optional row appears only
 * when its value is set. GetOptions exposes the loaded order's options menu.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace ZENREREX.Mobile.Lists
{
  public class OrderGroupedList : GroupedList
  {
    /// <summary>
    /// Only its Guid is used, to request the full order.
    /// </summary>
    private OrderBase orderToLoad;
    public OrderGroupedList(OrderBase order)
    {
      this.orderToLoad = order;
    }

    /// <summary>
    /// Null until the first load returns; it stays null if the server sends no order, and the list
    /// is then empty.
    /// </summary>
    private Order order = null;
    public Order Order
    {
      get
      {
        return order;
      }
    }
    /// <summary>
    /// Replaces the shown order with the given one and rebuilds the rows from it, without a server
    /// request.
    /// </summary>
    public async Task RefreshOrder(Order order)
    {
      this.order = order;
      await ReloadElementsWithoutLoadingData();
    }

    private bool doNotLoadData = false;
    /// <summary>
    /// The flag makes GetElements reuse the order field instead of fetching; the finally block
    /// resets it even on failure.
    /// </summary>
    private async Task ReloadElementsWithoutLoadingData()
    {
      doNotLoadData = true;
      try
      {
        await ReloadElements(false, false, true);
      }
      finally
      {
        doNotLoadData = false;
      }
    }

    protected override async Task<List<IElement>> GetElements()
    {
      if (!doNotLoadData)
      {
        var result = await Client.GetAsync(new OrdersRequest
        {
          Kind = OrdersRequestKinds.ById,
          Guid = orderToLoad.Guid
        });
        order = result.Order;
      }
      var elements = new List<IElement>();
      if (order != null)
      {
        // Called on every rebuild before any field is read.
        order.LinkSubEntries();
        elements.Add(new HeaderElement(Localization.GetString("General")));
        // Inbound orders show the Invoice image in the title and other orders the Order image; a
        // null Inbound counts as false.
        elements.Add(new GroupedListsTitleElement(Client.ImageFromName(order.Inbound.GetValueOrDefault() ? "Invoice" : "Order"), order.ToString(),
          Localization.GetString("NoDescription"),
          order.Date.HasValue ? Global.DateToString(order.Date.Value) : ""));
        if (order.AssignedTo != null)
        {
          elements.Add(new UserOrGroupElement(Client.ImageFromName("UserGroup"), Localization.GetString("AssignedTo"), order.AssignedTo)
          {
            TextColor = Color.ForegroundGray,
            RightTextColor = Color.Foreground
          });
        }
        // A null Closed counts as open; a closed order gets a switch that shows on but cannot be
        // toggled.
        if (order.Closed.GetValueOrDefault())
        {
          elements.Add(new ImageLabelWithSwitchElement(null, Localization.GetString("Order.Closed"), true)
          {
            Clickable = false,
            TextColor = Color.ForegroundGray,
            SwitchEnabled = false
          });
        }
        elements.Add(new HeaderElement(""));
        // Only the first date row present carries the Appointment image, and each date row then
        // sets the name to Empty; for example, with only Reminder2Due and Reminder3Due set,
        // Reminder2Due gets Appointment and Reminder3Due gets Empty.
        string imageName = "Appointment";
        if (order.InvoiceDue.HasValue)
        {
          elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName(imageName), Localization.GetString("DueDate"),
            Global.DateToString(order.InvoiceDue.Value))
          {
            Clickable = false,
            TextColor = Color.ForegroundGray,
            RightTextColor = Color.Foreground
          });
          imageName = "Empty";
        }
        if (order.Reminder1Due.HasValue)
        {
          elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName(imageName), Localization.GetString("Order.Reminder1Due"),
            Global.DateToString(order.Reminder1Due.Value))
          {
            Clickable = false,
            TextColor = Color.ForegroundGray,
            RightTextColor = Color.Foreground
          });
          imageName = "Empty";
        }
        if (order.Reminder2Due.HasValue)
        {
          elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName(imageName), Localization.GetString("Order.Reminder2Due"),
            Global.DateToString(order.Reminder2Due.Value))
          {
            Clickable = false,
            TextColor = Color.ForegroundGray,
            RightTextColor = Color.Foreground
          });
          imageName = "Empty";
        }
        if (order.Reminder3Due.HasValue)
        {
          elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName(imageName), Localization.GetString("Order.Reminder3Due"),
            Global.DateToString(order.Reminder3Due.Value))
          {
            Clickable = false,
            TextColor = Color.ForegroundGray,
            RightTextColor = Color.Foreground
          });
          imageName = "Empty";
        }
        if (order.ContactOrContactPerson != null)
        {
          elements.Add(new HeaderElement(Localization.GetString("ContactOrContactPerson")));
          elements.Add(new ContactOrContactPersonElement(order.ContactOrContactPerson));
        }
        // The notes section appears only when something is left after trimming.
        string notes = Text.Trim(order.Notes);
        if (notes.Length > 0)
        {
          elements.Add(new HeaderElement(Localization.GetString("Notes")));
          elements.Add(new LabelElement(notes, true)
          {
            Clickable = false,
            FontBold = false,
            MaximumHeight = 0
          });
        }
      }
      return elements;
    }
    /// <summary>
    /// Returns null until an order has loaded; otherwise the order itself builds the menu for this
    /// list.
    /// </summary>
    internal Options GetOptions(OrderContainer container)
    {
      if (order == null)
      {
        return null;
      }
      return order.GetOptions(this, true, false);
    }
  }
}
