/*
 * Shows the details of one opportunity as a grouped list of read-only rows. GetElements loads the
 * full opportunity from the server using the Guid of the one given to the constructor, unless
 * RefreshOpportunity has supplied a new one and asked for a rebuild without loading. Rows come in
 * a fixed order: general title, assignee and closed flag, then dates and figures, then the linked
 * contact and the notes. Each optional row appears only when its value is present. GetOptions
 * exposes the loaded opportunity's options menu.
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
  public class OpportunityGroupedList : GroupedList
  {
    /// <summary>
    /// Only its Guid is used, to request the full opportunity.
    /// </summary>
    private OpportunityBase opportunityToLoad;
    public OpportunityGroupedList(OpportunityBase opportunity)
    {
      this.opportunityToLoad = opportunity;
    }

    /// <summary>
    /// Null until the first load returns; it stays null if the server sends no opportunity, and the
    /// list is then empty.
    /// </summary>
    private Opportunity opportunity = null;
    public Opportunity Opportunity
    {
      get
      {
        return opportunity;
      }
    }
    /// <summary>
    /// Replaces the shown opportunity with the given one and rebuilds the rows from it, skipping
    /// the server request.
    /// </summary>
    public async Task RefreshOpportunity(Opportunity opportunity)
    {
      this.opportunity = opportunity;
      await ReloadElementsWithoutLoadingData();
    }

    private bool doNotLoadData = false;
    /// <summary>
    /// The flag makes GetElements reuse the opportunity field instead of fetching; the finally
    /// block resets it even on failure.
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
        var result = await Client.GetAsync(new OpportunitiesRequest
        {
          Kind = OpportunitiesRequestKinds.ById,
          Guid = opportunityToLoad.Guid
        });
        opportunity = result.Opportunity;
      }
      var elements = new List<IElement>();
      if (opportunity != null)
      {
        // Called on every rebuild before any field is read, including rebuilds after
        // RefreshOpportunity.
        opportunity.LinkSubEntries();
        elements.Add(new HeaderElement(Localization.GetString("General")));
        // The title row shows the opportunity text, the NoDescription string and the date, or
        // empty text when no date is set.
        elements.Add(new GroupedListsTitleElement(Client.ImageFromName("Opportunity"), opportunity.ToString(),
          Localization.GetString("NoDescription"),
          opportunity.Date.HasValue ? Global.DateToString(opportunity.Date.Value) : ""));
        if (opportunity.AssignedTo != null)
        {
          elements.Add(new UserOrGroupElement(Client.ImageFromName("UserGroup"), Localization.GetString("AssignedTo"), opportunity.AssignedTo)
          {
            TextColor = Color.ForegroundGray,
            RightTextColor = Color.Foreground
          });
        }
        // A null Closed counts as open; a closed opportunity gets a switch that shows on but
        // cannot be toggled.
        if (opportunity.Closed.GetValueOrDefault())
        {
          elements.Add(new ImageLabelWithSwitchElement(null, Localization.GetString("Opportunity.Closed"), true)
          {
            Clickable = false,
            TextColor = Color.ForegroundGray,
            SwitchEnabled = false
          });
        }
        // A header with empty text separates the general rows from the detail rows.
        elements.Add(new HeaderElement(""));
        string imageName = "Appointment";
        // The planned date row is the only detail row given an image; state, phase, budget and
        // probability rows pass null.
        if (opportunity.PlannedDate.HasValue)
        {
          elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName(imageName), Localization.GetString("Opportunity.PlannedDate"),
            Global.DateToString(opportunity.PlannedDate.Value))
          {
            Clickable = false,
            TextColor = Color.ForegroundGray,
            RightTextColor = Color.Foreground
          });
          imageName = "Empty";
        }
        if (opportunity.State != null)
        {
          elements.Add(new ImageLabelWithRightLabelElement(null, Localization.GetString("Opportunity.State"), opportunity.State.ToString())
          {
            Clickable = false,
            TextColor = Color.ForegroundGray,
            RightTextColor = Color.Foreground
          });
        }
        if (opportunity.Phase != null)
        {
          elements.Add(new ImageLabelWithRightLabelElement(null, Localization.GetString("Opportunity.Phase"), opportunity.Phase.ToString())
          {
            Clickable = false,
            TextColor = Color.ForegroundGray,
            RightTextColor = Color.Foreground
          });
        }
        // Uses the standard N format of the current culture, with the currency added after a space
        // when set; for example, 12500 with EUR shows as 12,500.00 EUR under an English culture.
        if (opportunity.Budget.HasValue)
        {
          elements.Add(new ImageLabelWithRightLabelElement(null, Localization.GetString("Opportunity.Budget"),
            opportunity.Budget.Value.ToString("N") + (opportunity.BudgetCurrency != null ? " " + opportunity.BudgetCurrency : ""))
          {
            Clickable = false,
            TextColor = Color.ForegroundGray,
            RightTextColor = Color.Foreground
          });
        }
        if (opportunity.Probability.HasValue)
        {
          // Probability is converted to a whole number and shown with a percent sign.
          elements.Add(new ImageLabelWithRightLabelElement(null, Localization.GetString("Opportunity.Probability"),
            Convert.ToInt32(opportunity.Probability).ToString() + "%")
          {
            Clickable = false,
            TextColor = Color.ForegroundGray,
            RightTextColor = Color.Foreground
          });
        }
        if (opportunity.ContactOrContactPerson != null)
        {
          elements.Add(new HeaderElement(Localization.GetString("ContactOrContactPerson")));
          elements.Add(new ContactOrContactPersonElement(opportunity.ContactOrContactPerson));
        }
        // The notes section appears only when something is left after trimming.
        string notes = Text.Trim(opportunity.Notes);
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
    /// Returns null until an opportunity has loaded; otherwise the opportunity itself builds the
    /// menu for this list.
    /// </summary>
    internal Options GetOptions(OpportunityContainer container)
    {
      if (opportunity == null)
      {
        return null;
      }
      return opportunity.GetOptions(this, true, false);
    }
  }
}
