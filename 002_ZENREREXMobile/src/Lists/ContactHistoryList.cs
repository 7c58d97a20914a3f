/*
 * Shows the contact history of a contact or contact person, or of a project, as a paged list with
 * the newest entries first. GetElements fetches the first page from the server and builds the
 * elements. GetMoreElements appends the next page to historyEntries and rebuilds through
 * ReloadElementsWithoutLoadingData, whose doNotLoadData flag makes GetElements skip the server and
 * only regroup the entries it already holds. The add, refresh and remove methods change
 * historyEntries and elementsCache in place and rebuild the same way. Dispose releases the server
 * paging session through RemovePaging.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ZENREREX.Core.UI;
using ZENREREX.Core;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile.Lists
{
  public class ContactHistoryList : ElementList
  {
    private ContactOrContactPerson contactOrContactPerson;
    private ProjectBase project;
    /// <summary>
    /// Sent to the server only when contactOrContactPerson is set; changing it through the property
    /// reloads the list.
    /// </summary>
    private bool showOnlyMilestones;
    private int pagingOffset = 0;
    /// <summary>
    /// Number of entries received from the server across all pages; entries added through
    /// AddHistoryEntry don't change it, so it only drives HasMoreElements.
    /// </summary>
    private int count = 0;
    /// <summary>
    /// Sent with every page request; RemovePaging releases it on the server and sets it to
    /// Guid.Empty, after which requests carry no paging Guid.
    /// </summary>
    private Guid pagingGuid = Guid.NewGuid();
    private int pagingLimit = 25;
    private List<IHistoryEntryForList> historyEntries;
    /// <summary>
    /// While true, GetElements skips the server request and only rebuilds elements from
    /// historyEntries.
    /// </summary>
    private bool doNotLoadData = false;
    private bool showPreview = true;
    /// <summary>
    /// Maps each entry object to its built element, so rebuilds reuse the element with its settings
    /// and remove handler instead of creating a new one.
    /// </summary>
    private Dictionary<object, IElement> elementsCache = new Dictionary<object, IElement>();
    public ContactHistoryList(ContactOrContactPerson contactOrContactPerson, ProjectBase project)
    {
      this.contactOrContactPerson = contactOrContactPerson;
      this.project = project;
    }

    public ContactOrContactPerson ContactOrContactPerson
    { get { return contactOrContactPerson; } }
    public ProjectBase Project
    { get { return project; } }
    public bool ShowPreview
    { get { return showPreview; } }
    public bool ShowOnlyMilestones
    {
      get { return showOnlyMilestones; }
      set
      {
        // Reloads only on an actual change, so setting the same value sends no request.
        if (showOnlyMilestones != value)
        {
          showOnlyMilestones = value;
          ReloadElements();
        }
      }
    }

    /// <summary>
    /// Rebuilds the displayed elements from the entries already held; the finally block clears the
    /// flag even if the reload throws, so later reloads fetch from the server again.
    /// </summary>
    private async Task ReloadElementsWithoutLoadingData()
    {
      doNotLoadData = true;
      try
      {
        await ReloadElements(false, false, true, true);
      }
      finally
      {
        doNotLoadData = false;
      }
    }

    protected override async Task<List<IElement>> GetElements()
    {
      // A full load restarts paging at the first page and replaces all entries and cached
      // elements.
      if (!doNotLoadData)
      {
        pagingOffset = 0;
        count = 0;

        historyEntries = null;
        // With a project, the project's history is requested; otherwise the history of
        // contactOrContactPerson, which must then be non-null. Optional values that are null are
        // left out of the request.
        ContactsRequest contactsRequest = new ContactsRequest()
        {
          Kind = (project != null ? ContactsRequestKinds.ProjectHistory : ContactsRequestKinds.History),
          Parent = project != null ? project.Guid : contactOrContactPerson.Guid,
          IncludeOnlyMilestones = ((contactOrContactPerson != null) && showOnlyMilestones),
          IncludePreview = (!showPreview ? null : (bool?)true),
          PagingGuid = pagingGuid != Guid.Empty ? pagingGuid : (Guid?)null,
          PagingOffset = pagingOffset > 0 ? pagingOffset : (int?)null,
          PagingLimit = pagingLimit > 0 ? pagingLimit : (int?)null
        };
        ContactsResponse response = await Client.GetAsync(contactsRequest);

        elementsCache = new Dictionary<object, IElement>();
        historyEntries = new List<IHistoryEntryForList>();
        if (response.History != null)
        {
          foreach (HistoryMember hm in response.History)
          {
            historyEntries.Add(hm);
            count++;
          }
        }
      }

      List<IElement> elements = new List<IElement>();
      if (historyEntries != null)
      {
        SortedDictionary<DateTime, SortedList<string, IElement>> groupedSortKeyElements = new SortedDictionary<DateTime, SortedList<string, IElement>>();
        SortedList<string, IElement> sortKeyElements = null;
        foreach (IHistoryEntryForList hm in historyEntries)
        {
          // Entries without a date use DateTime.MinValue. The key inverts the date so that the
          // ascending SortedDictionary lists the newest first: an entry at MaxValue minus one day
          // gets the key MinValue plus one day, ahead of older entries, and an undated entry gets
          // MaxValue and goes last.
          DateTime key = hm.DateTime.HasValue ? hm.DateTime.Value : DateTime.MinValue;
          key = DateTime.MinValue.Add(DateTime.MaxValue - key);
          groupedSortKeyElements.TryGetValue(key, out sortKeyElements);
          if (sortKeyElements == null)
          {
            sortKeyElements = new SortedList<string, IElement>();
            groupedSortKeyElements.Add(key, sortKeyElements);
          }

          HistoryEntryElement hee;
          IElement cacheElement;
          // A cached element is reused as it is; its remove options are set only when it is first
          // built.
          if (!elementsCache.TryGetValue(hm, out cacheElement))
          {
            hee = new HistoryEntryElement(hm)
            {
              ShowPreview = showPreview
            };
            hee.DisableMove = true;
            if (project != null)
            {
              hee.DisableDelete = true;
              // Removing from a project is offered only when the project can be modified and the
              // server build is at least 162; otherwise the element can't be removed.
              if (project.CanModify.GetValueOrDefault() && Client.ServerBuild >= 162)
              {
                hee.CanRemove = true;
                hee.IncludeOptionsForRemovableElement = true;
                hee.OnRemove += async (Element e) =>
                {
                  // On success the entry leaves historyEntries and the cache, so a later rebuild
                  // doesn't show it again; false reports the failure to the element.
                  bool onRemove = await hm.RemoveFromProject(project);
                  if (onRemove) 
                  {
                    historyEntries.Remove(hm);
                    if (elementsCache.ContainsKey(hm))
                      elementsCache.Remove(hm);
                    return true;
                  }
                  return false;
                };
              }
              else
                hee.CanRemove = false;
            }
            else
              hee.CanRemove = false;
            elementsCache.Add(hm, hee);
          }
          else
            hee = (HistoryEntryElement)cacheElement;

          // The random Guid makes every key unique, so Add never throws on repeated entries;
          // within one date, elements are ordered by the entry's text and then by its Guid.
          sortKeyElements.Add(hm.ToString() + hm.Guid.ToString() + Guid.NewGuid().ToString(), hee);
        }
        foreach (DateTime key in groupedSortKeyElements.Keys)
        {
          sortKeyElements = groupedSortKeyElements[key];
          foreach (IElement element in sortKeyElements.Values)
          {
            elements.Add(element);
          }
        }
      }

      // An empty result shows one non-clickable information label instead.
      if (elements.Count == 0)
        elements.Add(new ImageLabelElement(Client.ImageFromName("Information"), Localization.GetString("NoEntriesAvailable"), Color.ForegroundGray) { Clickable = false });

      return elements;
    }

    protected override bool HasMoreElements
    {
      get
      {
        // True only when the last page came back full: 25 entries on the first page give count 25
        // = 0 + 25, so more are loaded; 10 more on the next page give 35, not 50, so paging stops.
        return ((count > 0) && (pagingLimit > 0) && (count == (pagingOffset + pagingLimit)));
      }
    }
    protected override async Task<List<IElement>> GetMoreElements()
    {
      // The offset moves forward before the request, so the first call asks for entries from 25
      // on.
      pagingOffset += pagingLimit;

      ContactsRequest contactsRequest = new ContactsRequest()
      {
        Kind = (project != null ? ContactsRequestKinds.ProjectHistory : ContactsRequestKinds.History),
        Parent = project != null ? project.Guid : contactOrContactPerson.Guid,
        IncludeOnlyMilestones = ((contactOrContactPerson != null) && showOnlyMilestones),
        IncludePreview = (!showPreview ? null : (bool?)true),
        PagingGuid = pagingGuid != Guid.Empty ? pagingGuid : (Guid?)null,
        PagingOffset = pagingOffset > 0 ? pagingOffset : (int?)null,
        PagingLimit = pagingLimit > 0 ? pagingLimit : (int?)null
      };
      ContactsResponse response = await Client.GetAsync(contactsRequest);
      // Elements are rebuilt from the whole entry list instead of being returned, hence the null;
      // an empty page changes nothing.
      if ((response.History != null) && (response.History.Count > 0))
      {
        foreach (HistoryMember hm in response.History)
        {
          historyEntries.Add(hm);
          count++;
        }
        await ReloadElementsWithoutLoadingData();
      }

      return null;
    }

    public bool ContainsHistoryEntry(HistoryEntryBase historyEntry)
    {
      if (historyEntries == null)
        return false;
      if ((historyEntry == null) || (!historyEntry.Guid.HasValue) || (historyEntry.Guid.Value == Guid.Empty))
        return false;
      foreach (IHistoryEntryForList hem1 in historyEntries)
      {
        if (hem1.Guid == historyEntry.Guid)
          return true;
      }
      return false;
    }

    public async Task AddHistoryEntry(HistoryEntryBase historyEntry)
    {
      if (historyEntries == null)
        return;
      if ((historyEntry == null) || (!historyEntry.Guid.HasValue) || (historyEntry.Guid.Value == Guid.Empty))
        return;
      // Only HistoryEntryForList instances are stored, but the list is rebuilt either way.
      if (historyEntry is HistoryEntryForList)
        historyEntries.Add((HistoryEntryForList)historyEntry);
      await ReloadElementsWithoutLoadingData();
    }

    public async Task RefreshHistoryEntry(HistoryEntryBase historyEntry)
    {
      if (historyEntries == null)
        return;
      if ((historyEntry == null) || (!historyEntry.Guid.HasValue) || (historyEntry.Guid.Value == Guid.Empty))
        return;
      foreach (IHistoryEntryForList hem1 in historyEntries)
      {
        if (hem1.Guid == historyEntry.Guid)
        {
          // Ends any selection before the list changes. The break after the rebuild is needed
          // because historyEntries has been changed, and continuing the foreach would throw.
          this.GetContainer().EndSelection();
          historyEntries.Remove(hem1);
          if (elementsCache.ContainsKey(hem1))
            elementsCache.Remove(hem1);
          if (historyEntry is HistoryEntryForList)
            historyEntries.Add((HistoryEntryForList)historyEntry);
          await ReloadElementsWithoutLoadingData();
          break;
        }
      }
    }

    public async Task RemoveHistoryEntry(HistoryEntryBase historyEntry)
    {
      if ((historyEntry == null) || (!historyEntry.Guid.HasValue) || (historyEntry.Guid.Value == Guid.Empty))
        return;
      await RemoveHistoryEntry(historyEntry.Guid.Value);
    }

    public async Task RemoveHistoryEntry(Guid historyEntry)
    {
      if (historyEntries == null)
        return;
      if (historyEntry == Guid.Empty)
        return;
      // The displayed element is removed first, then the entry and its cached element, so a later
      // rebuild doesn't bring it back.
      foreach (IElement element in Elements)
      {
        if ((element is HistoryEntryElement) && (((HistoryEntryElement)element).HistoryEntry != null))
        {
          if (((HistoryEntryElement)element).HistoryEntry.Guid == historyEntry)
          {
            this.GetContainer().EndSelection();
            await RemoveElementAsync(element);
            break;
          }
        }
      }
      foreach (IHistoryEntryForList hem1 in historyEntries)
      {
        if (hem1.Guid == historyEntry)
        {
          historyEntries.Remove(hem1);
          if (elementsCache.ContainsKey(hem1))
            elementsCache.Remove(hem1);
          break;
        }
      }
    }

    private void RemovePaging()
    {
      // Runs once: a synchronous request tells the server to drop the paging session, and the
      // cleared Guid prevents a second release.
      if (pagingGuid != Guid.Empty)
      {
        ContactsResponse response = Client.Get(new ContactsRequest()
        {
          Kind = ContactsRequestKinds.NothingToDo,
          PagingGuid = pagingGuid
        });
        pagingGuid = Guid.Empty;
      }
    }

    protected override void Dispose(bool disposing)
    {
      // Releases the paging session before the lists are dropped.
      RemovePaging();
      historyEntries = null;
      elementsCache = null;
      base.Dispose(disposing);
    }

	}
}
