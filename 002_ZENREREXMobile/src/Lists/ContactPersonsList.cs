/*
 * Shows the contact persons of a contact as a paged list of elements, optionally limited to active
 * ones. GetElements loads the first page from the server and builds the elements. GetMoreElements
 * appends the next page to contactPersons and rebuilds from that list through
 * ReloadElementsWithoutLoadingData, whose doNotLoadData flag makes GetElements skip the server.
 * Add, refresh and remove change contactPersons and elementsCache in place, and Dispose releases
 * the server paging session.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ZENREREX.Core.UI;
using ZENREREX.Core;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using ZENREREX.Mobile.Containers;

namespace ZENREREX.Mobile.Lists
{
  public class ContactPersonsList : ElementList
	{
    /// <summary>
    /// When set, clicking a contact person opens it in a modal EditContactContainer; when null,
    /// elements get no click handler.
    /// </summary>
    private EditContactGroupedList editContactGroupedList;
    private Contact contact;
    /// <summary>
    /// When true, only active contact persons are requested; when false, the Active filter is left
    /// out of the request.
    /// </summary>
    private bool active;
    private int pagingOffset = 0;
    /// <summary>
    /// Number of contact persons received from the server; entries added locally don't change it,
    /// and it drives HasMoreElements.
    /// </summary>
    private int count = 0;
    private Guid pagingGuid = Guid.NewGuid();
    private int pagingLimit = 25;
    private List<ContactPerson> contactPersons;
    private bool doNotLoadData = false;
    /// <summary>
    /// Maps each contact person object to its built element, so rebuilds reuse elements together
    /// with their click handlers.
    /// </summary>
    private Dictionary<object, IElement> elementsCache = new Dictionary<object, IElement>();
    public ContactPersonsList(EditContactGroupedList editContactGroupedList, Contact contact, bool active)
    {
      this.editContactGroupedList = editContactGroupedList;
      this.contact = contact;
      this.active = active;
    }

    public Contact Contact
    { get { return contact; } }

    /// <summary>
    /// The finally block clears the flag even if the reload throws, so later reloads fetch from the
    /// server again.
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
      // A full load resets paging and clears the cache before the request, so every element is
      // rebuilt from the new data.
      if (!doNotLoadData)
      {
        pagingOffset = 0;
        count = 0;

        contactPersons = null;
        elementsCache = new Dictionary<object, IElement>();
        // contact must be non-null, since its Guid is the parent of the request.
        ContactsRequest contactsRequest = new ContactsRequest()
        {
          Kind = ContactsRequestKinds.ContactPerson,
          Parent = contact.Guid,
          Active = (!active ? null : (bool?)true),
          PagingGuid = pagingGuid != Guid.Empty ? pagingGuid : (Guid?)null,
          PagingOffset = pagingOffset > 0 ? pagingOffset : (int?)null,
          PagingLimit = pagingLimit > 0 ? pagingLimit : (int?)null
        };
        ContactsResponse response = await Client.GetAsync(contactsRequest);

        contactPersons = new List<ContactPerson>();
        if (response.ContactPersons != null)
        {
          foreach (ContactPerson cp in response.ContactPersons)
          {
            contactPersons.Add(cp);
            count++;
          }
        }
      }

      List<IElement> elements = new List<IElement>();
      if (contactPersons != null)
      {
        SortedList<string, IElement> sortKeyElements = new SortedList<string, IElement>();
        foreach (ContactPerson cp in contactPersons)
        {
          ContactPersonElement cpe;
          IElement cacheElement;
          if (!elementsCache.TryGetValue(cp, out cacheElement))
          {
            cpe = new ContactPersonElement(cp)
            {
              includeContactForContactPerson = false
            };
            elementsCache.Add(cp, cpe);

            if (editContactGroupedList != null)
            {
              cpe.Clicked += new ClickedEventHandler(async (object sender, ClickedEventArgs e) =>
              {
                // The click is marked as handled before the editor opens as a modal.
                e.Handled = true;
                EditContactContainer dContainer = new EditContactContainer(cp);
                await dContainer.ShowModal();
              });
            }
          }
          else
            cpe = (ContactPersonElement)cacheElement;

          // Elements are ordered by the contact person's text and then by its Guid; the random
          // Guid keeps keys unique, so equal persons don't make Add throw.
          sortKeyElements.Add(cp.ToString() + cp.Guid.ToString() + Guid.NewGuid().ToString(), cpe);
        }
        foreach (ContactPersonElement cpe in sortKeyElements.Values)
        {
          elements.Add(cpe);
        }
      }

      if (elements.Count == 0)
        elements.Add(new ImageLabelElement(Client.ImageFromName("Information"), Localization.GetString("NoEntriesAvailable"), Color.ForegroundGray) { Clickable = false });

      return elements;
    }

    protected override bool HasMoreElements
    {
      get
      {
        // More pages are expected only when the last page was full, for example 25 persons at
        // offset 0; a short page, such as a count of 40 against 50, ends paging.
        return ((count > 0) && (pagingLimit > 0) && (count == (pagingOffset + pagingLimit)));
      }
    }

    protected override async Task<List<IElement>> GetMoreElements()
    {
      // Moves to the next page before building the request, which otherwise matches the one in
      // GetElements.
      pagingOffset += pagingLimit;

      ContactsRequest contactsRequest = new ContactsRequest()
      {
        Kind = ContactsRequestKinds.ContactPerson,
        Parent = contact.Guid,
        Active = (!active ? null : (bool?)true),
        PagingGuid = pagingGuid != Guid.Empty ? pagingGuid : (Guid?)null,
        PagingOffset = pagingOffset > 0 ? pagingOffset : (int?)null,
        PagingLimit = pagingLimit > 0 ? pagingLimit : (int?)null
      };
      ContactsResponse response = await Client.GetAsync(contactsRequest);
      // An empty page still triggers a rebuild, and only a null list skips it; the method returns
      // null because the rebuilt list already holds the new elements.
      if (response.ContactPersons != null)
      {
        foreach (ContactPerson cp in response.ContactPersons)
        {
          contactPersons.Add(cp);
          count++;
        }
        await ReloadElementsWithoutLoadingData();
      }

      return null;
    }

    public bool ContainsContactPerson(ContactPerson contactPerson)
    {
      if (contactPersons == null)
        return false;
      if ((contactPerson == null) || (!contactPerson.Guid.HasValue) || (contactPerson.Guid.Value == Guid.Empty))
        return false;
      foreach (ContactPerson cp1 in contactPersons)
      {
        if (cp1.Guid == contactPerson.Guid)
          return true;
      }
      return false;
    }

    public async Task AddContactPerson(ContactPerson contactPerson)
    {
      if (contactPersons == null)
        return;
      if ((contactPerson == null) || (!contactPerson.Guid.HasValue) || (contactPerson.Guid.Value == Guid.Empty))
        return;
      // The person is not added to count, so HasMoreElements is unaffected.
      contactPersons.Add(contactPerson);
      await ReloadElementsWithoutLoadingData();
    }

    public async Task RefreshContactPerson(ContactPerson contactPerson)
    {
      if (contactPersons == null)
        return;
      if ((contactPerson == null) || (!contactPerson.Guid.HasValue) || (contactPerson.Guid.Value == Guid.Empty))
        return;
      foreach (ContactPerson cp1 in contactPersons)
      {
        if (cp1.Guid == contactPerson.Guid)
        {
          // Ends any selection first. The break after the rebuild ends the loop because
          // contactPersons has been changed, and continuing the foreach would throw.
          this.GetContainer().EndSelection();
          contactPersons.Remove(cp1);
          if (elementsCache.ContainsKey(cp1))
            elementsCache.Remove(cp1);
          contactPersons.Add(contactPerson);
          await ReloadElementsWithoutLoadingData();
          break;
        }
      }
    }

    public async Task RemoveContactPerson(ContactPerson contactPerson)
    {
      if ((contactPerson == null) || (!contactPerson.Guid.HasValue) || (contactPerson.Guid.Value == Guid.Empty))
        return;
      await RemoveContactPerson(contactPerson.Guid.Value);
    }

    public async Task RemoveContactPerson(Guid contactPerson)
    {
      if (contactPersons == null)
        return;
      if (contactPerson == Guid.Empty)
        return;
      // Removes the displayed element first, then the person and its cached element, so a later
      // rebuild doesn't show it again.
      foreach (IElement containedElement in Elements)
      {
        if ((containedElement is ContactPersonElement) && (((ContactPersonElement)containedElement).ContactPerson != null))
        {
          if (((ContactPersonElement)containedElement).ContactPerson.Guid == contactPerson)
          {
            this.GetContainer().EndSelection();
            await RemoveElementAsync(containedElement);
            break;
          }
        }
      }
      foreach (ContactPerson cp1 in contactPersons)
      {
        if (cp1.Guid == contactPerson)
        {
          contactPersons.Remove(cp1);
          if (elementsCache.ContainsKey(cp1))
            elementsCache.Remove(cp1);
          break;
        }
      }
    }

    private void RemovePaging()
    {
      // The server is asked once to drop the paging session; the cleared Guid keeps later calls
      // from repeating the request.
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
      RemovePaging();
      contactPersons = null;
      elementsCache = null;
      base.Dispose(disposing);
    }

  }
}
