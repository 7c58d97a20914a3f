/*
 * Shows a contacts screen in one of two modes: an overview of categories, saved searches and
 * campaigns, or the contacts of a single category, search, campaign or contact, loaded from the
 * server in pages. GetElements fetches data unless doNotLoadData is set, then always rebuilds the
 * element list from the held data lists. It reuses elements from elementsCache so that expansion
 * and other element state survive a rebuild. GetMoreElements, AddContact and RefreshContact change
 * the contacts list and then rebuild without fetching through ReloadElementsWithoutLoadingData.
 * expandedCategories and the highlighted-category fields carry tree state across reloads, and
 * Dispose releases the server-side paging list.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ZENREREX.Mobile.Lists
{
    /// <summary>
    /// Each constructor sets exactly one source field and leaves the other three null. GetElements
    /// and GetMoreElements pick the request by precedence: contact first, then search, then
    /// campaign, then category. Without a source, or with a category whose Guid is empty, the list
    /// shows the overview instead of contacts.
    /// </summary>
    public class ContactsList : ElementList
    {
        ContactsCategory category = null;

        public ContactsList(ContactsCategory category)
        {
            this.category = category;
        }

        ContactsSearch search = null;

        public ContactsList(ContactsSearch search)
        {
            this.search = search;
        }

        CampaignBase campaign = null;

        public ContactsList(CampaignBase campaign)
        {
            this.campaign = campaign;
        }

        Contact contact = null;

        public ContactsList(Contact contact)
        {
            this.contact = contact;
        }

        public ContactsCategory Category => category;
        public ContactsSearch ContactsSearch => search;
        public CampaignBase Campaign => campaign;
        public Contact Contact => contact;

        /// <summary>
        /// Identifies this list's paging session on the server and is sent with every request.
        /// RemovePaging sets it to Guid.Empty once released, after which requests send a null
        /// PagingGuid.
        /// </summary>
        Guid pagingGuid = Guid.NewGuid();
        /// <summary>
        /// pagingOffset is the start of the last requested page and pagingLimit is the page size.
        /// count is the number of contacts received from the server, and HasMoreElements compares
        /// it against offset plus limit.
        /// </summary>
        int pagingOffset = 0;
        int pagingLimit = 25;
        int count = 0;

        List<ContactBase> contacts = null;
        List<ContactsCategory> categories = null;
        List<ContactsSearch> searches = null;
        List<CampaignForList> campaigns = null;
        /// <summary>
        /// Keys have mixed types: localized header titles and index strings, composite category
        /// strings, and search, campaign and contact Guids. Recreated on every data load and nulled
        /// by Dispose.
        /// </summary>
        Dictionary<Object, IElement> elementsCache = new Dictionary<Object, IElement>();

        /// <summary>
        /// When true, GetElements skips the fetch and reset and only rebuilds elements from the
        /// data already held.
        /// </summary>
        bool doNotLoadData = false;

        /// <summary>
        /// The finally block clears the flag even if the reload throws, so later reloads fetch data
        /// again.
        /// </summary>
        async Task ReloadElementsWithoutLoadingData()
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
            // A full load resets paging, all data lists, the default category and the element
            // cache, so every element is built fresh.
            if (!doNotLoadData)
            {
                pagingOffset = 0;
                count = 0;

                contacts = null;
                categories = null;
                searches = null;
                campaigns = null;
                defaultCategoryGuid = Guid.Empty;
                elementsCache = new Dictionary<Object, IElement>();

                // Because && binds tighter than ||, this reads as "category with a non-empty Guid,
                // or any other source set", which selects contacts mode.
                if (category?.Guid != null && category.Guid != Guid.Empty || contact != null || search != null || campaign != null)
                {
                    // This always requests the first page. pagingOffset is 0 here, so PagingOffset
                    // goes out as null, and PagingLimit is 25.
                    var response = await Client.GetAsync(new ContactsRequest
                    {
                        Kind = contact != null ? ContactsRequestKinds.AClassWithContact : search != null ? ContactsRequestKinds.Contacts : campaign != null ? ContactsRequestKinds.Campaign : ContactsRequestKinds.Category,
                        Parent = contact != null ? contact.Guid : search != null ? search.Guid : campaign != null ? campaign.Guid : category != null && category.Guid != null && category.Guid != Guid.Empty ? category.Guid : null,
                        PagingGuid = pagingGuid != Guid.Empty ? pagingGuid : (Guid?)null,
                        PagingOffset = pagingOffset > 0 ? pagingOffset : (int?)null,
                        PagingLimit = pagingLimit > 0 ? pagingLimit : (int?)null,
                    });

                    // contacts becomes non-null even when the response has no contacts. The list
                    // therefore stays in contacts mode and shows the empty placeholder.
                    contacts = new List<ContactBase>();

                    if (response.Contacts != null)
                        foreach (var contact in response.Contacts)
                        {
                            contacts.Add(contact);
                            count++;
                        }
                }
                else
                {
                    // The overview request carries no offset or limit and returns categories,
                    // searches, campaigns and the default category in one response.
                    var response = await Client.GetAsync(new ContactsRequest
                    {
                        Kind = ContactsRequestKinds.ContactsSpecial,
                        Parent = null,
                        PagingGuid = pagingGuid != Guid.Empty ? pagingGuid : (Guid?)null,
                    });

                    categories = response.Categories;
                    searches = response.Searches;
                    campaigns = response.Campaigns;

                    // defaultCategoryGuid is set only when the server names a default category
                    // with a non-empty Guid. Otherwise it stays Empty from the reset above.
                    if (response.DefaultCategory != null && response.DefaultCategory.Guid != null && response.DefaultCategory.Guid != Guid.Empty)
                        defaultCategoryGuid = response.DefaultCategory.Guid.Value;

                    // Only on the first load, when the setting is on, the default category opens
                    // in its own container. In tablet mode it goes to the detail pane; otherwise
                    // it is shown directly.
                    if (Settings.OpenDefaultCategory && defaultCategoryGuid != Guid.Empty && firstLoad)
                    {
                        var container = new Containers.ContactsContainer(response.DefaultCategory);

                        if (Global.UseTabletMode)
                            await Global.SetDetailContainer(container);
                        else
                            await container.Show();
                    }
                }
            }

            // From here the list is built from the held data, both after a fetch and for a
            // rebuild-only pass.
            var l = new List<IElement>();
            // defaultCategoryElement is reassigned below to the first matching element.
            // defaultCategoryHighlighted makes sure at most one element gets highlighted per
            // build.
            defaultCategoryElement = null;
            bool defaultCategoryHighlighted = false;

            if (categories != null && categories.Count > 0)
            {
                // The categories header appears only when searches or campaigns are also shown.
                // Its localized title doubles as its cache key.
                if (searches != null && searches.Count > 0 || campaigns != null && campaigns.Count > 0)
                {
                    var index = Localization.GetString("Categories");
                    HeaderElement categoryHeader;
                    if (!elementsCache.TryGetValue(index, out var e))
                    {
                        categoryHeader = new HeaderElement(index, "=");
                        elementsCache.Add(index, categoryHeader);
                    }
                    else
                    {
                        categoryHeader = (HeaderElement)e;
                    }
                    l.Add(categoryHeader);
                }

                foreach (ContactsCategory category in categories)
                {
                    // The level is found by scanning backwards through the elements already added
                    // for the parent category's element. Parents must therefore come before
                    // children in the server's order. If no parent element is found, the level
                    // stays 0. Example: a parent found at level 1 gives this category level 2.
                    int level = 0;

                    if (category.Parent != Guid.Empty)
                    {
                        for (var i = l.Count - 1; i >= 0; i--)
                        {
                            if (l[i] is CategoryElement ce)
                            {
                                if (category.Parent == ce.Category.Guid)
                                {
                                    level = l[i].Level + 1;
                                    break;
                                }
                            }
                        }
                    }

                    // The key joins level, parent and Guid, so the same category under different
                    // parents or levels gets separate elements. Example: a top-level category with
                    // a null parent gives "0null" followed by its Guid.
                    var index = level.ToString() + (category.Parent?.ToString() ?? "null") + category.Guid.ToString();

                    CategoryElement categoryElement;

                    if (!elementsCache.TryGetValue(index, out var element2))
                    {
                        categoryElement = new CategoryElement(category, level);
                        // The favorites special category at top level is always created expanded.
                        // Its level is recorded in expandedCategories so the expansion is kept
                        // like a user's.
                        if (categoryElement.Level == 0 && categoryElement.Category.Guid == Client.ContactsSpecialCategoryFavorites)
                        {
                            categoryElement.Expanded = true;

                            if (category.Guid != null && category.Guid.Value != Guid.Empty)
                            {
                                if (!expandedCategories.ContainsKey(category.Guid.Value))
                                    expandedCategories.Add(category.Guid.Value, new List<int>());

                                if (!expandedCategories[category.Guid.Value].Contains(categoryElement.Level))
                                    expandedCategories[category.Guid.Value].Add(categoryElement.Level);
                            }
                        }
                        else if (category.Guid != null && category.Guid.Value != Guid.Empty)
                        {
                            if (expandedCategories.ContainsKey(category.Guid.Value))
                            {
                                if (expandedCategories[category.Guid.Value].Contains(categoryElement.Level))
                                    categoryElement.Expanded = true;
                            }
                        }

                        elementsCache.Add(index, categoryElement);
                    }
                    else
                    {
                        categoryElement = (CategoryElement)element2;
                    }

                    // Only the first element of the default category is marked. On the first load
                    // its ancestors are expanded. It is shown bold, and in tablet mode it becomes
                    // the highlight target when nothing else is highlighted.
                    if (defaultCategoryGuid != Guid.Empty && category.Guid == defaultCategoryGuid && defaultCategoryElement == null)
                    {
                        if (firstLoad)
                            ExpandUpToCategory(l, category);

                        categoryElement.FontBold = true;
                        defaultCategoryElement = categoryElement;

                        if (Settings.OpenDefaultCategory && highlightedCategory == Guid.Empty && Global.UseTabletMode)
                        {
                            highlightedCategory = defaultCategoryGuid;
                            highlightedCategoryLevel = categoryElement.Level;
                        }
                    }

                    // The highlight is restored on the element whose Guid and level both match the
                    // recorded highlight. Only the first such element is used, and only in tablet
                    // mode.
                    if (highlightedCategory != Guid.Empty && category.Guid == highlightedCategory && categoryElement.Level == highlightedCategoryLevel && !defaultCategoryHighlighted && Global.UseTabletMode)
                    {
                        HighlightedElement = categoryElement;
                        defaultCategoryHighlighted = true;

                        if (firstLoad)
                            ExpandUpToCategory(l, category);
                    }

                    l.Add(categoryElement);
                }
            }

            if (searches != null && searches.Count > 0)
            {
                // The saved searches header is shown only when at least one other group or any
                // contact is also in the list.
                if (categories != null && categories.Count > 0 || campaigns != null && campaigns.Count > 0 || contacts != null && contacts.Count > 0)
                {
                    var index = Localization.GetString("SavedSearches");
                    HeaderElement savedSearchesHeader;
                    if (!elementsCache.TryGetValue(index, out var e))
                    {
                        savedSearchesHeader = new HeaderElement(Localization.GetString("SavedSearches"), "?");
                        elementsCache.Add(index, savedSearchesHeader);
                    }
                    else
                    {
                        savedSearchesHeader = (HeaderElement)e;
                    }
                    l.Add(savedSearchesHeader);
                }

                foreach (ContactsSearch search in searches)
                {
                    ContactsSearchElement searchElement;
                    if (!elementsCache.TryGetValue(search.Guid, out var e))
                    {
                        searchElement = new ContactsSearchElement(search);
                        elementsCache.Add(search.Guid, searchElement);
                    }
                    else
                    {
                        searchElement = (ContactsSearchElement)e;
                    }
                    l.Add(searchElement);
                }
            }

            if (campaigns != null && campaigns.Count > 0)
            {
                // Same rule for the campaigns header: it appears only when another group or
                // contacts are present.
                if (categories != null && categories.Count > 0 || searches != null && searches.Count > 0 || contacts != null && contacts.Count > 0)
                {
                    var index = Localization.GetString("Campaigns");
                    HeaderElement campaignsHeader;
                    if (!elementsCache.TryGetValue(index, out var e))
                    {
                        campaignsHeader = new HeaderElement(Localization.GetString("Campaigns"), "-");
                        elementsCache.Add(index, campaignsHeader);
                    }
                    else
                    {
                        campaignsHeader = (HeaderElement)e;
                    }
                    l.Add(campaignsHeader);
                }

                foreach (CampaignForList campaign in campaigns)
                {
                    CampaignElement campaignElement;
                    if (!elementsCache.TryGetValue(campaign.Guid, out var e))
                    {
                        campaignElement = new CampaignElement(campaign, true);
                        elementsCache.Add(campaign.Guid, campaignElement);
                    }
                    else
                    {
                        campaignElement = (CampaignElement)e;
                    }
                    l.Add(campaignElement);
                }
            }

            // Clearing firstLoad after the first build means the default category is opened and
            // its ancestors expanded only once per instance.
            if (firstLoad)
                firstLoad = false;

            // Keys are the name padded to 255 characters, then the contact Guid, then a fresh
            // Guid. Padding keeps shorter names sorting by name rather than by Guid characters:
            // for "Al" and "Alb", "Al" is followed by spaces and sorts first. The fresh Guid keeps
            // keys unique, so the same contact listed twice does not make Add throw.
            var subElements = new SortedList<string, IElement>();

            if (contacts != null)
            {
                // In category mode, the category is shown on each contact only for special
                // categories. Otherwise it is shown unless the list belongs to a contact with a
                // non-empty Guid. The parent contact is shown under the same contact condition.
                var includeCategory = category != null && category.Guid != null && category.Guid != Guid.Empty ? category.SpecialCategory != null : contact == null || contact.Guid == null || contact.Guid == Guid.Empty;
                var parentContactForSubContact = contact == null || contact.Guid == null || contact.Guid == Guid.Empty;

                foreach (ContactBase contact in contacts)
                {
                    string contactName = (contact.Name ?? "").PadRight(255, ' ');

                    ContactOrContactPersonElement element;
                    if (!elementsCache.TryGetValue(contact.Guid, out var e))
                    {
                        element = new ContactOrContactPersonElement(contact) { includeCategory = includeCategory, includeParentContactForSubContact = parentContactForSubContact };
                        elementsCache.Add(contact.Guid, element);
                    }
                    else
                    {
                        element = (ContactOrContactPersonElement)e;
                    }

                    subElements.Add(contactName + contact.Guid.ToString() + Guid.NewGuid().ToString(), element);
                }

                var firstChar = "";

                // Moving is disabled everywhere outside category mode. Inside category mode it is
                // disabled for any kind other than Company, and a null Kind counts as the enum's
                // default value.
                foreach (ContactOrContactPersonElement element in subElements.Values)
                {
                    if (category == null || category.Guid == null || category.Guid == Guid.Empty)
                        element.DisableMove = true;
                    else
                    {
                        if (element.ContactOrContactPerson.Kind.GetValueOrDefault() != ContactKinds.Company)
                            element.DisableMove = true;
                    }

                    // Because the elements arrive sorted by name, a header is inserted each time
                    // the index string changes. Each run of equal index strings therefore gets one
                    // header, reused from the cache by that string.
                    string name = Global.StringToIndex(element.ContactOrContactPerson.Name);

                    if (name != firstChar)
                    {
                        firstChar = name;

                        HeaderElement header;
                        if (!elementsCache.TryGetValue(firstChar, out var e))
                        {
                            header = new HeaderElement(firstChar, firstChar);
                            elementsCache.Add(firstChar, header);
                        }
                        else
                        {
                            header = (HeaderElement)e;
                        }
                        l.Add(header);
                    }

                    l.Add(element);
                }
            }

            // An empty result shows one non-clickable information line instead of a blank list.
            if (l.Count == 0)
                l.Add(new ImageLabelElement(Client.ImageFromName("Information"), Localization.GetString("NoEntriesAvailable"), Color.ForegroundGray) { Clickable = false });

            return l;
        }

        /// <summary>
        /// Besides setting the base highlight, the setter records the category Guid and level so
        /// the next rebuild can re-highlight the equivalent new element. Any other value clears the
        /// record to Empty and -1.
        /// </summary>
        public override IElement HighlightedElement
        {
            get => base.HighlightedElement;

            set
            {
                base.HighlightedElement = value;

                if (value is CategoryElement && ((CategoryElement)value).Category != null)
                {
                    highlightedCategory = ((CategoryElement)value).Category.Guid ?? Guid.Empty;
                    highlightedCategoryLevel = value.Level;
                }
                else
                {
                    highlightedCategory = Guid.Empty;
                    highlightedCategoryLevel = -1;
                }
            }
        }

        Guid highlightedCategory = Guid.Empty;
        int highlightedCategoryLevel = -1;
        /// <summary>
        /// Maps a category Guid to the levels at which it is expanded. A category can appear at
        /// more than one level, and each level is tracked separately.
        /// </summary>
        Dictionary<Guid, List<int>> expandedCategories = new Dictionary<Guid, List<int>>();

        /// <summary>
        /// Keeps expandedCategories in step with user expansion: it adds the level on expand and
        /// removes it on collapse. The Guid entry is dropped once no level is left, so ContainsKey
        /// means "expanded somewhere".
        /// </summary>
        protected override void OnElementExpanded(IElement element, bool expanded)
        {
            base.OnElementExpanded(element, expanded);

            if (element is CategoryElement)
            {
                var categoryElement = (CategoryElement)element;

                if (categoryElement.Category != null && categoryElement.Category.Guid != null && categoryElement.Category.Guid.Value != Guid.Empty)
                {
                    if (expanded)
                    {
                        if (!expandedCategories.ContainsKey(categoryElement.Category.Guid.Value))
                            expandedCategories.Add(categoryElement.Category.Guid.Value, new List<int>());

                        if (!expandedCategories[categoryElement.Category.Guid.Value].Contains(element.Level))
                            expandedCategories[categoryElement.Category.Guid.Value].Add(element.Level);
                    }
                    else if (expandedCategories.ContainsKey(categoryElement.Category.Guid.Value))
                    {
                        if (expandedCategories[categoryElement.Category.Guid.Value].Contains(element.Level))
                        {
                            expandedCategories[categoryElement.Category.Guid.Value].Remove(element.Level);

                            if (expandedCategories[categoryElement.Category.Guid.Value].Count == 0)
                                expandedCategories.Remove(categoryElement.Category.Guid.Value);
                        }
                    }
                }
            }
        }

        bool firstLoad = true;

        /// <summary>
        /// After the base activation, the list scrolls to the default category element when the
        /// setting asks for it to be opened.
        /// </summary>
        protected override void ActivateFirstElement()
        {
            base.ActivateFirstElement();

            if (defaultCategoryElement != null && Settings.OpenDefaultCategory)
                this.MakeElementVisible(defaultCategoryElement);
        }

        IElement defaultCategoryElement = null;

        Guid defaultCategoryGuid = Guid.Empty;

        /// <summary>
        /// Walks upward from a category: it scans backwards for the parent's element, expands it,
        /// records it in expandedCategories and recurses with the parent's category. It stops when
        /// a parent Guid is Empty or no parent element has been added yet.
        /// </summary>
        void ExpandUpToCategory(List<IElement> elements, ICategory category)
        {
            if (category.Parent != Guid.Empty)
                for (int i = elements.Count - 1; i >= 0; i--)
                    if (elements[i] is CategoryElement)
                        if (category.Parent == ((CategoryElement)elements[i]).Category.Guid)
                        {
                            elements[i].Expanded = true;

                            if (!expandedCategories.ContainsKey(category.Parent.Value))
                                expandedCategories.Add(category.Parent.Value, new List<int>());

                            if (!expandedCategories[category.Parent.Value].Contains(elements[i].Level))
                                expandedCategories[category.Parent.Value].Add(elements[i].Level);

                            ExpandUpToCategory(elements, ((CategoryElement)elements[i]).Category);
                            break;
                        }
        }

        /// <summary>
        /// More pages exist only in contacts mode, and only when the last page came back full.
        /// Example: a first page of 25 gives count 25, equal to 0 + 25, so true. A second page of
        /// 10 gives 35 against 25 + 25 = 50, so false.
        /// </summary>
        protected override bool HasMoreElements
        {
            get
            {
                if (category != null && category.Guid != Guid.Empty || contact != null || search != null || campaign != null)
                {
                    if (count > 0 && pagingLimit > 0)
                        return count == pagingOffset + pagingLimit;
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// The offset moves forward before the request, so each call asks for the next page.
        /// Received contacts are appended and the whole list is rebuilt without fetching. The null
        /// return carries no elements because the rebuild already includes them. If the response
        /// has no contacts, the offset still advances and no rebuild happens.
        /// </summary>
        protected override async Task<List<IElement>> GetMoreElements()
        {
            pagingOffset += pagingLimit;

            var response = await Client.GetAsync(new ContactsRequest
            {
                Kind = contact != null ? ContactsRequestKinds.AClassWithContact : search != null ? ContactsRequestKinds.Contacts : campaign != null ? ContactsRequestKinds.Campaign : ContactsRequestKinds.Category,
                Parent = contact != null ? contact.Guid : search != null ? search.Guid : campaign != null ? campaign.Guid : category != null && category.Guid != null && category.Guid != Guid.Empty ? category.Guid : null,
                PagingGuid = pagingGuid != Guid.Empty ? pagingGuid : (Guid?)null,
                PagingOffset = pagingOffset > 0 ? pagingOffset : (int?)null,
                PagingLimit = pagingLimit > 0 ? pagingLimit : (int?)null,
            });

            if (response.Contacts != null)
            {
                foreach (var contact in response.Contacts)
                {
                    contacts.Add(contact);
                    count++;
                }

                await ReloadElementsWithoutLoadingData();
            }

            return null;
        }

        /// <summary>
        /// A linear scan by Guid. It returns false outside contacts mode, where contacts is null,
        /// and for a contact without a Guid.
        /// </summary>
        public bool ContainsContact(ContactBase contact)
        {
            if (contacts == null)
                return false;

            if (contact == null || contact.Guid == null || contact.Guid == Guid.Empty)
                return false;

            foreach (ContactBase c in contacts)
                if (c.Guid == contact.Guid)
                    return true;

            return false;
        }

        /// <summary>
        /// The contact is appended and the rebuild places it at its sorted position. count is not
        /// incremented, so the paging comparison in HasMoreElements still reflects server pages
        /// only.
        /// </summary>
        public async Task AddContact(ContactBase contact)
        {
            if (contacts == null)
                return;

            if (contact == null || contact.Guid == null || contact.Guid.Value == Guid.Empty)
                return;

            contacts.Add(contact);

            await ReloadElementsWithoutLoadingData();
        }

        /// <summary>
        /// Replaces the first contact with the same Guid and drops its cached element, so the
        /// rebuild creates a new element from the new data. The selection is ended first. The
        /// immediate return stops the foreach, because contacts was modified during enumeration.
        /// </summary>
        public async Task RefreshContact(ContactBase contact)
        {
            if (contacts == null)
                return;

            if (contact == null || contact.Guid == null || contact.Guid.Value == Guid.Empty)
                return;

            foreach (ContactBase c in contacts)
                if (c.Guid == contact.Guid)
                {
                    this.GetContainer().EndSelection();

                    contacts.Remove(c);

                    if (elementsCache.ContainsKey(c.Guid))
                        elementsCache.Remove(c.Guid);

                    contacts.Add(contact);

                    await ReloadElementsWithoutLoadingData();
                    return;
                }
        }

        /// <summary>
        /// Contacts without a usable Guid are ignored; all other work is done by the Guid overload.
        /// </summary>
        public async Task RemoveContact(ContactBase contact)
        {
            if (contact == null || contact.Guid == null || contact.Guid.Value == Guid.Empty)
                return;

            await RemoveContact(contact.Guid.Value);
        }

        /// <summary>
        /// The displayed element is removed directly through RemoveElementAsync instead of a full
        /// rebuild. Afterwards the matching contact and its cached element are dropped. Each loop
        /// breaks right after its change because the collection it enumerates was just modified.
        /// </summary>
        public async Task RemoveContact(Guid contact)
        {
            if (contacts == null)
                return;

            if (contact == Guid.Empty)
                return;

            foreach (IElement e in Elements)
                if (e is ContactOrContactPersonElement && ((ContactOrContactPersonElement)e).ContactOrContactPerson != null && ((ContactOrContactPersonElement)e).ContactOrContactPerson.Guid == contact)
                {
                    this.GetContainer().EndSelection();

                    await RemoveElementAsync(e);
                    break;
                }

            foreach (ContactBase c in contacts)
                if (c.Guid == contact)
                {
                    contacts.Remove(c);

                    if (elementsCache.ContainsKey(c.Guid))
                        elementsCache.Remove(c.Guid);

                    break;
                }
        }

        /// <summary>
        /// Sends a blocking ListRemove request so the server can drop this paging session. Setting
        /// the Guid to Empty afterwards keeps the request from being sent twice.
        /// </summary>
        void RemovePaging()
        {
            if (pagingGuid != Guid.Empty)
            {
                var response = Client.Get(new ContactsRequest
                {
                    Kind = ContactsRequestKinds.ListRemove,
                    PagingGuid = pagingGuid
                });

                pagingGuid = Guid.Empty;
            }
        }

        /// <summary>
        /// Releases the server paging session before clearing the data lists and cache, then hands
        /// off to the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            RemovePaging();

            contacts = null;
            categories = null;
            searches = null;
            campaigns = null;
            elementsCache = null;

            base.Dispose(disposing);
        }
    }
}
