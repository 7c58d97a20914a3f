/*
 * Shows a pageable list of opportunities, fetched from the server in pages of 25: either all of
 * them, or only those of one contact or contact person. GetElements fetches the first page and
 * rebuilds the in-memory list and the element cache. GetMoreElements appends later pages. Both
 * turn the list into elements sorted by display text. The add, refresh and remove methods edit the
 * in-memory list and rebuild the elements through ReloadElementsWithoutLoadingData, whose flag
 * tells GetElements to skip the server. The server-side paging session named by pagingGuid is
 * released on dispose.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZENREREX.Mobile.Lists
{
  public class OpportunitiesList : ElementList
  {
    /// <summary>
    /// With no contact or contact person, requests use the Main kind instead of ByParent and send
    /// no Parent.
    /// </summary>
    public OpportunitiesList() : this(null) { }

    private ContactOrContactPerson contactOrContactPerson;
    public OpportunitiesList(ContactOrContactPerson contactOrContactPerson)
    {
      this.contactOrContactPerson = contactOrContactPerson;
    }
    public ContactOrContactPerson ContactOrContactPerson
    {
      get
      {
        return contactOrContactPerson;
      }
    }

    private bool done = false;
    public bool Done
    {
      get
      {
        return done;
      }
      set
      {
        // Only a real change triggers a reload, and the next request then asks for Active = !done;
        // setting the same value again does nothing.
        if (done != value)
        {
          done = value;
          ReloadElements(false, true, false, false);
        }
      }
    }

    private bool doNotLoadData = false;
    /// <summary>
    /// Rebuilds the elements from the current opportunities list without a server call; the finally
    /// block clears the flag even if the reload throws, so the next normal reload fetches again.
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

    /// <summary>
    /// Names this list's paging session on the server; once it is set to Guid.Empty by
    /// RemovePaging, requests send no paging guid.
    /// </summary>
    private Guid pagingGuid = Guid.NewGuid();
    private int pagingOffset = 0;
    private int pagingLimit = 25;
    /// <summary>
    /// Number of opportunities received from the server across all pages; AddOpportunity leaves it
    /// unchanged.
    /// </summary>
    private int count = 0;

    /// <summary>
    /// Keyed by the opportunity object, so a rebuild reuses the element already made for it instead
    /// of creating a new one.
    /// </summary>
    private Dictionary<object, IElement> elementsCache = new Dictionary<object, IElement>();
    /// <summary>
    /// Null until the first load completes; the public add, refresh and remove methods do nothing
    /// while it is null.
    /// </summary>
    private List<OpportunityBase> opportunities = null;
    protected override async Task<List<IElement>> GetElements()
    {
      if (!doNotLoadData)
      {
        // A full load restarts paging at offset 0 and drops earlier pages and cached elements.
        pagingOffset = 0;
        count = 0;
        opportunities = null;
        var result = await Client.GetAsync(new OpportunitiesRequest
        {
          Kind = contactOrContactPerson != null ? OpportunitiesRequestKinds.ByParent : OpportunitiesRequestKinds.Main,
          Parent = contactOrContactPerson != null ? contactOrContactPerson.Guid : (Guid?)null,
          Active = !done,
          PagingGuid = pagingGuid != Guid.Empty ? pagingGuid : (Guid?)null,
          PagingOffset = pagingOffset > 0 ? pagingOffset : (int?)null,
          PagingLimit = pagingLimit > 0 ? pagingLimit : (int?)null
        });
        elementsCache = new Dictionary<object, IElement>();
        opportunities = new List<OpportunityBase>();
        if (result.Opportunities != null)
        {
          foreach (var opportunity in result.Opportunities)
          {
            opportunities.Add(opportunity);
            count++;
          }
        }
      }
      var elements = new List<IElement>();
      if (opportunities != null)
      {
				// The sorting key is the display text, then the Guid, then a fresh random Guid;
				// the random part keeps keys distinct, so two entries with the same text and Guid
				// do not collide in SortedList.Add, and the order stays alphabetical by text.
				var sortedOpportunities = new SortedList<string, IElement>();
        foreach (var opportunity in opportunities)
        {
          OpportunityElement element;
          IElement cachedElement;
          // Refreshed or removed opportunities have their cache entries dropped, so only those get
          // new elements here.
          if (!elementsCache.TryGetValue(opportunity, out cachedElement))
          {
            element = new OpportunityElement(opportunity);
						elementsCache.Add(opportunity, element);
          }
          else
          {
            element = (OpportunityElement)cachedElement;
          }
					sortedOpportunities.Add(opportunity.ToString() + opportunity.Guid.ToString() + System.Guid.NewGuid().ToString(), element);
				}
				foreach (var element in sortedOpportunities.Values)
				{
					elements.Add(element);
				}
			}
			return elements;
    }
    protected override bool HasMoreElements
    {
      get
      {
        // More pages are assumed when the last request returned a full page: with a limit of 25, a
        // first page of 25 gives count 25 = 0 + 25, while 18 items give 18, which is not 25, so
        // paging stops.
        return count > 0 && pagingLimit > 0 && count == (pagingOffset + pagingLimit);
      }
    }
    protected override async Task<List<IElement>> GetMoreElements()
    {
      // Moves to the next page before the request, for example from offset 0 to offset 25.
      pagingOffset += pagingLimit;
      var result = await Client.GetAsync(new OpportunitiesRequest
      {
        Kind = contactOrContactPerson != null ? OpportunitiesRequestKinds.ByParent : OpportunitiesRequestKinds.Main,
        Parent = contactOrContactPerson != null ? contactOrContactPerson.Guid : (Guid?)null,
        Active = !done,
        PagingGuid = pagingGuid != Guid.Empty ? pagingGuid : (Guid?)null,
        PagingOffset = pagingOffset > 0 ? pagingOffset : (int?)null,
        PagingLimit = pagingLimit > 0 ? pagingLimit : (int?)null
      });
      if (result.Opportunities != null)
      {
        foreach (var opportunity in result.Opportunities)
        {
          opportunities.Add(opportunity);
          count++;
        }
        // New items are shown by rebuilding all elements from the in-memory list, which sorts them
        // among the existing ones; the method itself returns null rather than the new elements.
        await ReloadElementsWithoutLoadingData();
      }
      return null;
    }

    public bool ContainsOpportunity(OpportunityBase opportunity)
    {
      if (opportunities == null)
      {
        return false;
      }
      // Matches by Guid rather than by object, so a fresh copy from the server counts as
      // contained; an opportunity without a Guid never matches.
      if (opportunity == null || !opportunity.Guid.HasValue || opportunity.Guid == Guid.Empty)
      {
        return false;
      }
      foreach (var opportunityFromList in opportunities)
      {
        if (opportunityFromList.Guid == opportunity.Guid)
        {
          return true;
        }
      }
      return false;
    }
    public async Task AddOpportunity(OpportunityBase opportunity)
    {
      if (opportunities == null)
      {
        return;
      }
      if (opportunity == null || !opportunity.Guid.HasValue || opportunity.Guid == Guid.Empty)
      {
        return;
      }
      // Appended to the in-memory list only; the rebuild places it by its sort key.
      opportunities.Add(opportunity);
      await ReloadElementsWithoutLoadingData();
    }

    public async Task RefreshOpportunity(OpportunityBase opportunity)
    {
      if (opportunities == null)
      {
        return;
      }
      if (opportunity == null || !opportunity.Guid.HasValue || opportunity.Guid == Guid.Empty)
      {
        return;
      }
      foreach (var opportunityFromList in opportunities)
      {
        if (opportunityFromList.Guid == opportunity.Guid)
        {
          this.GetContainer().EndSelection();
          // The old instance and its cached element are dropped so the rebuild makes a new element
          // from the updated data; the loop breaks right after, because the list has just been
          // changed.
          opportunities.Remove(opportunityFromList);
          if (elementsCache.ContainsKey(opportunityFromList))
          {
            elementsCache.Remove(opportunityFromList);
          }
          opportunities.Add(opportunity);
          await ReloadElementsWithoutLoadingData();
          break;
        }
      }
    }

    public async Task RemoveOpportunity(OpportunityBase opportunity)
    {
      if (opportunity == null || !opportunity.Guid.HasValue || opportunity.Guid == Guid.Empty)
      {
        return;
      }
      await RemoveOpportunity(opportunity.Guid.Value);
    }
    public async Task RemoveOpportunity(Guid opportunity)
    {
      if (opportunities == null)
      {
        return;
      }
      if (opportunity == Guid.Empty)
      {
        return;
      }
      // The visible element is removed directly, without a full rebuild; the backing list and
      // cache are cleaned afterwards so that a later rebuild does not bring it back.
      foreach (var element in Elements)
      {
        if (element is OpportunityElement && ((OpportunityElement)element).Opportunity != null && ((OpportunityElement)element).Opportunity.Guid == opportunity)
        {
          this.GetContainer().EndSelection();
          await RemoveElementAsync(element);
          break;
        }
      }
      foreach (var opportunityFromList in opportunities)
      {
        if (opportunityFromList.Guid == opportunity)
        {
          opportunities.Remove(opportunityFromList);
          if (elementsCache.ContainsKey(opportunityFromList))
          {
            elementsCache.Remove(opportunityFromList);
          }
          break;
        }
      }
    }

    /// <summary>
    /// Asks the server to discard this list's paging session with a blocking call, then clears
    /// pagingGuid so the request is sent only once.
    /// </summary>
    private void RemovePaging()
    {
      if (pagingGuid != Guid.Empty)
      {
        var result = Client.Get(new OpportunitiesRequest
        {
          Kind = OpportunitiesRequestKinds.RemovePaging,
          PagingGuid = pagingGuid
        });
        pagingGuid = Guid.Empty;
      }
    }

    /// <summary>
    /// Releases the server paging session before dropping the list state and calling the base
    /// dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      RemovePaging();
      opportunities = null;
      elementsCache = null;
      base.Dispose(disposing);
    }
  }
}
