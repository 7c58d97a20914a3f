/*
 * Shows documents on a mobile list in one of two modes: the category tree when no specific
 * category or contact is given, or the paged documents of one category or one contact otherwise.
 * GetElements fetches from the server through Client, then rebuilds the whole element list from
 * the cached `documents` or `categories`; later changes (paging, add, refresh) set doNotLoadData
 * and rebuild without fetching again. Elements are kept in elementsCache between rebuilds, so
 * expanded, bold and highlighted state survive. Documents can be grouped by category and/or
 * keywords, and within a group they are sorted newest first. The server-side paging session named
 * by pagingGuid is released on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using Android.OS;
using Android.Views;

namespace ZENREREX.Mobile.Lists
{
    /// <summary>
    /// Element list for documents: either a category tree or one category's or contact's documents,
    /// with paging and grouping options.
    /// </summary>
    public class DocumentsList : ElementList
    {
        /// <summary>
        /// Random per instance; sent with every document request so the server can tie pages
        /// together, and released by RemovePaging. Guid.Empty means no session.
        /// </summary>
        private Guid pagingGuid = Guid.NewGuid();
        /// <summary>
        /// Offset of the last requested page; reset to 0 on each fresh load and advanced by
        /// pagingLimit in GetMoreElements.
        /// </summary>
        private int pagingOffset;
        /// <summary>
        /// Page size. HasMoreElements treats a full page (exactly this many new documents) as a
        /// sign that more may follow.
        /// </summary>
        private int pagingLimit = 25;
        private DocumentsCategory category;
        private ContactOrContactPerson contactOrContactPerson;
        /// <summary>
        /// Number of documents loaded from the server so far, across all pages; compared with
        /// pagingOffset + pagingLimit to decide whether to offer more.
        /// </summary>
        private int count;
        /// <summary>
        /// Keys are strings for category and header elements and DocumentBase objects for document
        /// elements. Cleared only when data is actually reloaded, so rebuilds reuse the same
        /// element instances.
        /// </summary>
        private Dictionary<object, IElement> elementsCache = new Dictionary<object, IElement>();
        /// <summary>
        /// Default category reported by the category tree response; Guid.Empty when none was given.
        /// </summary>
        private Guid defaultCategoryGuid = Guid.Empty;
        /// <summary>
        /// True until the first pass of GetElements ends; gates opening the default category and
        /// auto-expanding its ancestors so that happens only once.
        /// </summary>
        private bool firstLoad = true;
        /// <summary>
        /// Guid and level of the highlighted category, kept so the highlight can be restored on the
        /// matching element after a rebuild. Level is needed because the same category can appear
        /// more than once in the tree.
        /// </summary>
        private Guid highlightedCategory = Guid.Empty;
        private int highlightedCategoryLevel = -1;
        /// <summary>
        /// Category Guid to the list of tree levels at which it is expanded; a Guid may be expanded
        /// at some levels and collapsed at others.
        /// </summary>
        private Dictionary<Guid, List<int>> expandedCategories = new Dictionary<Guid, List<int>>();
        private bool groupByCategory;
        /// <summary>
        /// The Determined flags make the grouping getters read Settings only once; after that the
        /// fields hold the current choice.
        /// </summary>
        private bool groupByCategoryDetermined;
        private bool groupByKeywords;
        private bool groupByKeywordsDetermined;
        /// <summary>
        /// Set only in document mode; null in category tree mode, which makes ContainsDocument,
        /// AddDocument and RefreshDocument do nothing.
        /// </summary>
        private List<DocumentBase> documents;
        /// <summary>
        /// Flat category list from the tree response, in the order the elements are built; null in
        /// document mode.
        /// </summary>
        private List<DocumentsCategory> categories;
        /// <summary>
        /// When true, GetElements skips the reset and server request and only rebuilds elements
        /// from the data already held.
        /// </summary>
        private bool doNotLoadData;
        /// <summary>
        /// Element of the default category found during the last rebuild, used by
        /// ActivateFirstElement to scroll to it.
        /// </summary>
        private IElement defaultCategoryElement;

        /// <summary>
        /// List of the documents in one category; with a null or empty-Guid category it shows the
        /// category tree instead.
        /// </summary>
        public DocumentsList(DocumentsCategory category)
        {
            this.category = category;
        }

        /// <summary>
        /// List of the documents filed to one contact or contact person.
        /// </summary>
        public DocumentsList(ContactOrContactPerson contactOrContactPerson)
        {
            this.contactOrContactPerson = contactOrContactPerson;
        }

        public DocumentsCategory Category
        {
            get { return category; }
        }

        public ContactOrContactPerson ContactOrContactPerson
        {
            get { return contactOrContactPerson; }
        }

        /// <summary>
        /// Whether contact documents are grouped by category. On first read it is taken from
        /// Settings for contact lists when ServerBuild is at least 191; otherwise it starts false.
        /// </summary>
        public bool GroupByCategory
        {
            get
            {
                if (!groupByCategoryDetermined)
                {
                    if (Client.ServerBuild >= 191)
                        groupByCategory = contactOrContactPerson != null && Settings.ContactDocumentsGroupByCategory;
                    else
                        groupByCategory = false;

                    groupByCategoryDetermined = true;
                }

                return groupByCategory;
            }
            set
            {
                // Only a real change is stored and reloaded; the choice is saved to Settings only
                // for contact lists, so for category lists it lasts just for this instance.
                if (groupByCategory != value)
                {
                    groupByCategory = value;

                    if (contactOrContactPerson != null)
                        Settings.ContactDocumentsGroupByCategory = value;

                    // A full reload resets the cache and fetches again, so the grouped order comes
                    // from fresh data.
                    base.ReloadElements();
                }
            }
        }

        /// <summary>
        /// Whether documents are grouped by keywords; the first read picks the contact setting or
        /// the category setting depending on which constructor was used, and false below
        /// ServerBuild 191.
        /// </summary>
        public bool GroupByKeywords
        {
            get
            {
                if (!groupByKeywordsDetermined)
                {
                    if (Client.ServerBuild >= 191)
                    {
                        groupByKeywords = contactOrContactPerson != null && Settings.ContactDocumentsGroupByKeywords ||
                                          category != null && Settings.DocumentsGroupByKeywords;
                    }
                    else
                        groupByKeywords = false;

                    groupByKeywordsDetermined = true;
                }

                return groupByKeywords;
            }
            set
            {
                if (groupByKeywords != value)
                {
                    groupByKeywords = value;

                    // Contact lists and category lists keep separate persisted settings; the
                    // category tree list (neither set) persists nothing.
                    if (contactOrContactPerson != null)
                        Settings.ContactDocumentsGroupByKeywords = value;
                    else if (category != null)
                        Settings.DocumentsGroupByKeywords = value;

                    base.ReloadElements();
                }
            }
        }

        /// <summary>
        /// Rebuilds the elements from the documents and categories already held, without a server
        /// request; used after paging and local add or refresh.
        /// </summary>
        private async Task ReloadElementsWithoutLoadingData()
        {
            doNotLoadData = true;
            try
            {
                // The meaning of the four flags lies in ElementList; this call is the one path
                // that runs GetElements with doNotLoadData set.
                await base.ReloadElements(false, false, true, true);
            }
            finally
            {
                // Reset in finally so an exception during the rebuild does not leave later reloads
                // skipping the fetch.
                doNotLoadData = false;
            }
        }

        /// <summary>
        /// Builds the full element list. A fresh load resets paging, counts and the cache, then
        /// fetches documents or the category tree; the second part turns whatever is held into
        /// elements, and an empty result becomes a single "no entries" label.
        /// </summary>
        protected override async Task<List<IElement>> GetElements()
        {
            if (!doNotLoadData)
            {
                pagingOffset = 0;
                count = 0;
                documents = null;
                categories = null;
                defaultCategoryGuid = Guid.Empty;
                // A new cache means every element is created again on a real reload, so stale
                // elements of removed documents are not reused.
                elementsCache = new Dictionary<object, IElement>();

                // Document mode when a category with a Guid other than Empty, or a contact, was
                // given. A category whose Guid is null also passes this test and is requested with
                // a null Parent.
                if (category != null && category.Guid != Guid.Empty || contactOrContactPerson != null)
                {
                    // First page: pagingOffset is 0 here, so PagingOffset is sent as null; the
                    // grouping choices are sent along with the paging session.
                    DocumentsResponse response = await Client.GetAsync(new DocumentsRequest
                        {
                            Kind = contactOrContactPerson != null
                                ? DocumentsRequestKinds.Contact
                                : DocumentsRequestKinds.Category,
                            Parent = contactOrContactPerson != null
                                ? contactOrContactPerson.Guid
                                : (category != null && category.Guid != null && category.Guid != Guid.Empty
                                    ? category.Guid
                                    : (Guid?)null),
                            PagingGuid = pagingGuid != Guid.Empty ? pagingGuid : (Guid?)null,
                            PagingOffset = pagingOffset > 0 ? pagingOffset : (int?)null,
                            PagingLimit = pagingLimit > 0 ? pagingLimit : (int?)null,
                            GroupByCategory = GroupByCategory,
                            GroupByKeywords = GroupByKeywords
                        });

                    documents = new List<DocumentBase>();
                    if (response.Documents != null)
                    {
                        // Each item is cast to DocumentForList; count feeds HasMoreElements.
                        foreach (DocumentForList doc in response.Documents)
                        {
                            documents.Add(doc);
                            count++;
                        }
                    }
                }
                else
                {
                    // Category tree mode: one request for the whole tree, without paging.
                    DocumentsResponse response = await Client.GetAsync(new DocumentsRequest
                        {
                            Kind = DocumentsRequestKinds.CategoryTree,
                            Parent = null
                        });

                    categories = response.Categories;

                    // Only a default category with a non-empty Guid is recorded; otherwise
                    // defaultCategoryGuid stays Empty from the reset above.
                    if (response.DefaultCategory != null && response.DefaultCategory.Guid != null)
                        if (response.DefaultCategory.Guid.Value != Guid.Empty)
                            defaultCategoryGuid = response.DefaultCategory.Guid.Value;

                    // On the first load only, and when the user setting asks for it, the default
                    // category's documents are opened at once, as the detail pane on tablets or as
                    // a new screen otherwise.
                    if (Settings.OpenDefaultCategory && defaultCategoryGuid != Guid.Empty && firstLoad)
                    {
                        DocumentsContainer container = new DocumentsContainer(response.DefaultCategory);
                        if (Global.UseTabletMode)
                            await Global.SetDetailContainer(container);
                        else
                            await container.Show();
                    }
                }
            }

            // From here on the code runs for both fresh loads and rebuilds without loading.
            List<IElement> elements = new List<IElement>();
            defaultCategoryElement = null;
            bool highlightedSet = false;

            // Category elements are built in list order; a child finds its level from a parent
            // already added, so the tree response must list parents before their children.
            if (categories != null && categories.Count > 0)
            {
                for (int i = 0; i < categories.Count; i++)
                {
                    ICategory category = categories[i];
                    int level = 0;

                    if (category.Parent != null && category.Parent != Guid.Empty)
                    {
                        // Searches backwards so the nearest earlier element of the parent wins.
                        // Example: parent at level 1 gives this category level 2; if no parent is
                        // found the level stays 0.
                        for (int j = elements.Count - 1; j >= 0; j--)
                        {
                            if (elements[j] is CategoryElement)
                            {
                                if (category.Parent == ((CategoryElement) elements[j]).Category.Guid)
                                {
                                    level = elements[j].Level + 1;
                                    break;
                                }
                            }
                        }
                    }

                    // Cache key made of level, parent Guid (or "null") and the category's
                    // ToString() text, so the same category under different parents or levels gets
                    // separate elements.
                    string cacheKey = level.ToString() + (category.Parent.HasValue ? category.Parent.Value.ToString() : "null") + category.ToString();
                    IElement element;
                    if (!elementsCache.TryGetValue(cacheKey, out element))
                    {
                        CategoryElement categoryElement = new CategoryElement(category, level);

                        // The Favorites special category at the top level always starts expanded,
                        // and that state is recorded in expandedCategories like a user expansion.
                        if (categoryElement.Level == 0 && categoryElement.Category.Guid == Client.DocumentsSpecialCategoryFavorites)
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

                        // Restores an expansion the user made earlier at this same level, which
                        // matters after a full reload creates new elements.
                        if (category.Guid != null && category.Guid.Value != Guid.Empty)
                            if (expandedCategories.ContainsKey(category.Guid.Value))
                                if (expandedCategories[category.Guid.Value].Contains(categoryElement.Level))
                                    categoryElement.Expanded = true;

                        elementsCache.Add(cacheKey, categoryElement);
                        element = categoryElement;
                    }
                    else
                    {
                        // Reusing the cached instance keeps its state, such as Expanded, across
                        // rebuilds that skip loading.
                        element = (CategoryElement) element;
                    }

                    // Only the first element matching the default category is marked: it is shown
                    // bold, its ancestors are expanded on the first load, and in tablet mode it
                    // becomes the highlight if nothing else is highlighted.
                    if (defaultCategoryGuid != Guid.Empty)
                        if (category.Guid != null && category.Guid == defaultCategoryGuid && defaultCategoryElement == null)
                        {
                            if (firstLoad) 
                                ExpandUpToCategory(elements, category);

                            ((CategoryElement) element).FontBold = true;
                            defaultCategoryElement = element;

                            if (Settings.OpenDefaultCategory && highlightedCategory == Guid.Empty && Global.UseTabletMode)
                            {
                                highlightedCategory = defaultCategoryGuid;
                                highlightedCategoryLevel = element.Level;
                            }
                        }

                    // Restores the highlight to the element with the same Guid and level as
                    // before, once per rebuild and only in tablet mode; on the first load its
                    // ancestors are expanded so it is visible.
                    if (highlightedCategory != Guid.Empty)
                        if (category.Guid != null && category.Guid == highlightedCategory && element.Level == highlightedCategoryLevel)
                            if (!highlightedSet)
                                if (Global.UseTabletMode)
                                {
                                    HighlightedElement = element;
                                    highlightedSet = true;

                                    if (firstLoad) 
                                        ExpandUpToCategory(elements, category);
                                }

                    elements.Add(element);
                }
            }

            // Cleared after the category pass so the default-category opening and ancestor
            // expansion happen only once per instance.
            if (firstLoad)
                firstLoad = false;

            if (documents != null)
            {
                // Each document shows its category unless the list is one ordinary category, where
                // it would repeat the same name; special categories and contact lists show it.
                bool includeCategory = category == null || category.Guid == null || category.Guid == Guid.Empty ||
                                       category.SpecialCategory.HasValue;

                // Four layouts follow: category then keywords, category only, keywords only, or a
                // flat list. SortedDictionary orders the group keys, and the empty key collects
                // documents with no category or keywords.
                if (GroupByCategory)
                {
                    if (GroupByKeywords)
                    {
                        SortedDictionary<string, SortedDictionary<string, List<DocumentBase>>> dictCatKey =
                            new SortedDictionary<string, SortedDictionary<string, List<DocumentBase>>>();

                        foreach (DocumentBase doc in documents)
                        {
                            // Category name of the document: the list form carries it as a string,
                            // a full Document gives its Category's ToString(); null becomes "".
                            string keyCat =
                                (doc is DocumentForList
                                    ? ((DocumentForList) doc).CategoryName
                                    : (doc is Document
                                        ? (((Document) doc).Category != null ? ((Document) doc).Category.ToString() : null)
                                        : null)) ?? "";

                            if (!dictCatKey.ContainsKey(keyCat))
                                dictCatKey.Add(keyCat, new SortedDictionary<string, List<DocumentBase>>());

                            // Keyword text of the document: the list form carries one string, a
                            // full Document joins its keywords with ", " (for example keywords A
                            // and B give "A, B"); none becomes "".
                            string keyKey =
                                (doc is DocumentForList
                                    ? ((DocumentForList) doc).Keywords
                                    : (doc is Document
                                        ? ((((Document) doc).Keywords != null && ((Document) doc).Keywords.Count > 0
                                            ? ((Func<string>) (() =>
                                                {
                                                    StringBuilder sb = new StringBuilder();
                                                    bool first = true;
                                                    foreach (DocumentKeyword tmp in ((Document) doc).Keywords)
                                                    {
                                                        string value = tmp.ToString();
                                                        if (!first)
                                                            sb.Append(", ");
                                                        else
                                                            first = false;
                                                        sb.Append(value);
                                                    }
                                                    return sb.ToString();
                                                }))()
                                            : null))
                                        : null)) ?? "";

                            if (!dictCatKey[keyCat].ContainsKey(keyKey))
                                dictCatKey[keyCat].Add(keyKey, new List<DocumentBase>());

                            dictCatKey[keyCat][keyKey].Add(doc);
                        }

                        foreach (string keyCat in dictCatKey.Keys)
                        {
                            // Documents without a category get a header of their own; in a contact
                            // list they are the ones filed directly to the contact.
                            if (keyCat.Length == 0)
                            {
                                if (contactOrContactPerson != null)
                                {
                                    // Header elements are cached under their own label text, so
                                    // the label doubles as the cache key.
                                    string cacheKey = Localization.GetString("Document.FiledToContact");
                                    HeaderElement header;
                                    IElement element;
                                    if (!elementsCache.TryGetValue(cacheKey, out element))
                                    {
                                        header = new HeaderElement(cacheKey, HeaderElement.SpecialIndexes.OnlyLabel);
                                        elementsCache.Add(cacheKey, header);
                                    }
                                    else
                                        header = (HeaderElement) element;

                                    elements.Add(header);
                                }
                                else
                                {
                                    string cacheKey = Localization.GetString("Category") + ": " +
                                                      Localization.GetString("Document.NoCategory");
                                    HeaderElement header;
                                    IElement element;
                                    if (!elementsCache.TryGetValue(cacheKey, out element))
                                    {
                                        header = new HeaderElement(cacheKey, HeaderElement.SpecialIndexes.OnlyLabel);
                                        elementsCache.Add(cacheKey, header);
                                    }
                                    else
                                        header = (HeaderElement) element;

                                    elements.Add(header);
                                }
                            }
                            else
                            {
                                string cacheKey = Localization.GetString("Category") + ": " + keyCat;
                                HeaderElement header;
                                IElement element;
                                if (!elementsCache.TryGetValue(cacheKey, out element))
                                {
                                    header = new HeaderElement(cacheKey, HeaderElement.SpecialIndexes.OnlyLabel);
                                    elementsCache.Add(cacheKey, header);
                                }
                                else
                                    header = (HeaderElement) element;

                                elements.Add(header);
                            }

                            // Keyword headers here are nested under the category header with Level
                            // 1 and an empty Index, unlike the top-level OnlyLabel headers.
                            foreach (string keyKey in dictCatKey[keyCat].Keys)
                            {
                                if (keyKey.Length == 0)
                                {
                                    string cacheKey = Localization.GetString("Keywords") + ": " + Localization.GetString("Document.NoKeywords");
                                    HeaderElement header;
                                    IElement element;
                                    if (!elementsCache.TryGetValue(cacheKey, out element))
                                    {
                                        header = new HeaderElement(cacheKey) {Level = 1, Index = ""};
                                        elementsCache.Add(cacheKey, header);
                                    }
                                    else
                                        header = (HeaderElement) element;

                                    elements.Add(header);
                                }
                                else
                                {
                                    string cacheKey = Localization.GetString("Keywords") + ": " + keyKey;
                                    HeaderElement header;
                                    IElement element;
                                    if (!elementsCache.TryGetValue(cacheKey, out element))
                                    {
                                        header = new HeaderElement(cacheKey) {Level = 1, Index = ""};
                                        elementsCache.Add(cacheKey, header);
                                    }
                                    else
                                        header = (HeaderElement) element;

                                    elements.Add(header);
                                }

                                // Groups one keyword group's documents by a reversed date so that
                                // iterating the ascending SortedDictionary yields the newest
                                // first.
                                SortedDictionary<DateTime, SortedList<string, IElement>> dicDate =
                                    new SortedDictionary<DateTime, SortedList<string, IElement>>();
                                SortedList<string, IElement> list = null;

                                foreach (DocumentBase doc in dictCatKey[keyCat][keyKey])
                                {
                                    // A later date gives a smaller key because the key is MinValue
                                    // plus (MaxValue minus the date). A document without a date is
                                    // treated as MinValue and maps to MaxValue, so it comes last.
                                    DateTime temp = doc.DateTime ?? DateTime.MinValue;
                                    TimeSpan diff = DateTime.MaxValue - temp;
                                    temp = DateTime.MinValue.Add(diff);

                                    // TryGetValue sets list to null when the date is new, which
                                    // triggers creating the bucket.
                                    dicDate.TryGetValue(temp, out list);
                                    if (list == null)
                                    {
                                        list = new SortedList<string, IElement>();
                                        dicDate.Add(temp, list);
                                    }

                                    DocumentElement documentElement;
                                    IElement element;
                                    if (!elementsCache.TryGetValue(doc, out element))
                                    {
                                        // Level 1 indents the document beneath the nested keyword
                                        // header.
                                        documentElement = new DocumentElement(doc)
                                            {includeCategory = includeCategory, Level = 1};
                                        elementsCache.Add(doc, documentElement);
                                    }
                                    else
                                        documentElement = (DocumentElement) element;

                                    // Within the same date, entries sort by the document's
                                    // ToString() text; the appended Guid.NewGuid() makes each key
                                    // unique so documents with the same text and Guid do not make
                                    // SortedList.Add throw.
                                    list.Add(doc.ToString() + (doc.Guid != null ? doc.Guid.ToString() : "") + Guid.NewGuid(),
                                        documentElement);
                                }

                                foreach (DateTime temp in dicDate.Keys)
                                {
                                    list = dicDate[temp];
                                    foreach (IElement e in list.Values)
                                        elements.Add(e);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Category grouping only: one header per category, then its documents
                        // newest first at the default level.
                        SortedDictionary<string, List<DocumentBase>> dictCat = new SortedDictionary<string, List<DocumentBase>>();

                        foreach (DocumentBase doc in documents)
                        {
                            string key = (doc is DocumentForList ? ((DocumentForList) doc).CategoryName : (doc is Document ? (((Document)doc).Category != null ? ((Document)doc).Category.ToString() : null) : null)) ?? "";
                            if (!dictCat.ContainsKey(key))
                                dictCat.Add(key, new List<DocumentBase>());
                            dictCat[key].Add(doc);
                        }

                        // Same header rules as the combined layout, without the keyword level.
                        foreach (string keyCat in dictCat.Keys)
                        {
                            if (keyCat.Length == 0)
                            {
                                if (contactOrContactPerson != null)
                                {
                                    string cacheKey = Localization.GetString("Document.FiledToContact");
                                    HeaderElement header;
                                    IElement element;
                                    if (!elementsCache.TryGetValue(cacheKey, out element))
                                    {
                                        header = new HeaderElement(cacheKey, HeaderElement.SpecialIndexes.OnlyLabel);
                                        elementsCache.Add(cacheKey, header);
                                    }
                                    else
                                        header = (HeaderElement) element;

                                    elements.Add(header);
                                }
                                else
                                {
                                    string cacheKey = Localization.GetString("Category") + ": " + Localization.GetString("Document.NoCategory");
                                    HeaderElement header;
                                    IElement element;
                                    if (!elementsCache.TryGetValue(cacheKey, out element))
                                    {
                                        header = new HeaderElement(cacheKey, HeaderElement.SpecialIndexes.OnlyLabel);
                                        elementsCache.Add(cacheKey, header);
                                    }
                                    else
                                        header = (HeaderElement) element;

                                    elements.Add(header);
                                }
                            }
                            else
                            {
                                string cacheKey = Localization.GetString("Category") + ": " + keyCat;
                                HeaderElement header;
                                IElement element;
                                if (!elementsCache.TryGetValue(cacheKey, out element))
                                {
                                    header = new HeaderElement(cacheKey, HeaderElement.SpecialIndexes.OnlyLabel);
                                    elementsCache.Add(cacheKey, header);
                                }
                                else
                                    header = (HeaderElement) element;

                                elements.Add(header);
                            }

                            // Same reversed-date ordering as above, applied to one category's
                            // documents.
                            SortedDictionary<DateTime, SortedList<string, IElement>> dicDate =
                                new SortedDictionary<DateTime, SortedList<string, IElement>>();
                            SortedList<string, IElement> list = null;

                            foreach (DocumentBase doc in dictCat[keyCat])
                            {
                                DateTime temp = doc.DateTime ?? DateTime.MinValue;
                                TimeSpan diff = DateTime.MaxValue - temp;
                                temp = DateTime.MinValue.Add(diff);

                                dicDate.TryGetValue(temp, out list);
                                if (list == null)
                                {
                                    list = new SortedList<string, IElement>();
                                    dicDate.Add(temp, list);
                                }

                                DocumentElement documentElement;
                                IElement element;
                                if (!elementsCache.TryGetValue(doc, out element))
                                {
                                    // Cached per DocumentBase object, so a rebuild without loading
                                    // reuses the same element.
                                    documentElement = new DocumentElement(doc) {includeCategory = includeCategory};
                                    elementsCache.Add(doc, documentElement);
                                }
                                else
                                    documentElement = (DocumentElement) element;

                                list.Add(doc.ToString() + (doc.Guid != null ? doc.Guid.ToString() : "") + Guid.NewGuid(),
                                    documentElement);
                            }

                            foreach (DateTime temp in dicDate.Keys)
                            {
                                list = dicDate[temp];
                                foreach (IElement e in list.Values)
                                    elements.Add(e);
                            }
                        }
                    }
                }
                else if (GroupByKeywords)
                {
                    // Keyword grouping only: one top-level header per keyword text, then its
                    // documents newest first.
                    SortedDictionary<string, List<DocumentBase>> dictKey = new SortedDictionary<string, List<DocumentBase>>();

                    foreach (DocumentBase doc in documents)
                    {
                        string key =
                            (doc is DocumentForList
                                ? ((DocumentForList) doc).Keywords
                                : (doc is Document
                                    ? ((((Document) doc).Keywords != null && ((Document) doc).Keywords.Count > 0
                                        ? ((Func<string>) (() =>
                                            {
                                                StringBuilder sb = new StringBuilder();
                                                bool first = true;
                                                foreach (DocumentKeyword tmp in ((Document) doc).Keywords)
                                                {
                                                    string value = tmp.ToString();
                                                    if (!first)
                                                        sb.Append(", ");
                                                    else
                                                        first = false;
                                                    sb.Append(value);
                                                }
                                                return sb.ToString();
                                            }))()
                                        : null))
                                    : null)) ?? "";
                        if (!dictKey.ContainsKey(key))
                            dictKey.Add(key, new List<DocumentBase>());
                        dictKey[key].Add(doc);
                    }

                    foreach (string keyKey in dictKey.Keys)
                    {
                        if (keyKey.Length == 0)
                        {
                            // These keyword headers use OnlyLabel because there is no category
                            // level above them.
                            string cacheKey = Localization.GetString("Keywords") + ": " + Localization.GetString("Document.NoKeywords");
                            HeaderElement header;
                            IElement element;
                            if (!elementsCache.TryGetValue(cacheKey, out element))
                            {
                                header = new HeaderElement(cacheKey, HeaderElement.SpecialIndexes.OnlyLabel);
                                elementsCache.Add(cacheKey, header);
                            }
                            else
                                header = (HeaderElement) element;

                            elements.Add(header);
                        }
                        else
                        {
                            string cacheKey = Localization.GetString("Keywords") + ": " + keyKey;
                            HeaderElement header;
                            IElement element;
                            if (!elementsCache.TryGetValue(cacheKey, out element))
                            {
                                header = new HeaderElement(cacheKey, HeaderElement.SpecialIndexes.OnlyLabel);
                                elementsCache.Add(cacheKey, header);
                            }
                            else
                                header = (HeaderElement) element;

                            elements.Add(header);
                        }

                        // Reversed-date buckets for one keyword group, ordered as in the other
                        // layouts.
                        SortedDictionary<DateTime, SortedList<string, IElement>> dicDate =
                            new SortedDictionary<DateTime, SortedList<string, IElement>>();
                        SortedList<string, IElement> list = null;

                        foreach (DocumentBase doc in dictKey[keyKey])
                        {
                            DateTime temp = doc.DateTime ?? DateTime.MinValue;
                            TimeSpan diff = DateTime.MaxValue - temp;
                            temp = DateTime.MinValue.Add(diff);

                            dicDate.TryGetValue(temp, out list);
                            if (list == null)
                            {
                                list = new SortedList<string, IElement>();
                                dicDate.Add(temp, list);
                            }

                            // This layout builds a fresh DocumentElement each time instead of
                            // going through elementsCache.
                            list.Add(doc.ToString() + (doc.Guid != null ? doc.Guid.ToString() : "") + Guid.NewGuid(),
                                new DocumentElement(doc) {includeCategory = includeCategory});
                        }

                        foreach (DateTime temp in dicDate.Keys)
                        {
                            list = dicDate[temp];
                            foreach (IElement e in list.Values)
                                elements.Add(e);
                        }
                    }
                }
                else
                {
                    // No grouping: all documents in one list, newest first, with the same
                    // reversed-date and unique-key ordering.
                    SortedDictionary<DateTime, SortedList<string, IElement>> dicDate =
                        new SortedDictionary<DateTime, SortedList<string, IElement>>();
                    SortedList<string, IElement> list = null;

                    foreach (DocumentBase doc in documents)
                    {
                        DateTime temp = doc.DateTime ?? DateTime.MinValue;
                        TimeSpan diff = DateTime.MaxValue - temp;
                        temp = DateTime.MinValue.Add(diff);

                        dicDate.TryGetValue(temp, out list);
                        if (list == null)
                        {
                            list = new SortedList<string, IElement>();
                            dicDate.Add(temp, list);
                        }

                        DocumentElement documentElement;
                        IElement element;
                        if (!elementsCache.TryGetValue(doc, out element))
                        {
                            documentElement = new DocumentElement(doc) {includeCategory = includeCategory};
                            elementsCache.Add(doc, documentElement);
                        }
                        else
                            documentElement = (DocumentElement) element;

                        list.Add(doc.ToString() + (doc.Guid != null ? doc.Guid.ToString() : "") + Guid.NewGuid(), documentElement);
                    }

                    foreach (DateTime temp in dicDate.Keys)
                    {
                        list = dicDate[temp];
                        foreach (IElement e in list.Values)
                            elements.Add(e);
                    }
                }
            }

            // Covers an empty category tree, a list with no documents, and a list whose documents
            // were all removed.
            if (elements.Count == 0)
                elements.Add(new ImageLabelElement(Client.ImageFromName("Information"),
                    Localization.GetString("NoEntriesAvailable"), Color.ForegroundGray) {Clickable = false});

            return elements;
        }

        /// <summary>
        /// Besides setting the highlight, records the category Guid and level so GetElements can
        /// find the matching element again after a rebuild; any other element clears the record.
        /// </summary>
        public override IElement HighlightedElement
        {
            get { return base.HighlightedElement; }
            set
            {
                base.HighlightedElement = value;

                if (value is CategoryElement && ((CategoryElement) value).Category != null)
                {
                    // A category with a null Guid is stored as Empty, which GetElements treats as
                    // no highlight.
                    highlightedCategory = (((CategoryElement) value).Category.Guid ?? Guid.Empty);
                    highlightedCategoryLevel = value.Level;
                }
                else
                {
                    highlightedCategory = Guid.Empty;
                    highlightedCategoryLevel = -1;
                }
            }
        }

        /// <summary>
        /// Keeps expandedCategories in step with what the user opens and closes, per Guid and
        /// level, so a full reload with new elements can restore the tree.
        /// </summary>
        protected override void OnElementExpanded(IElement element, bool expanded)
        {
            base.OnElementExpanded(element, expanded);

            if (element is CategoryElement)
            {
                CategoryElement categoryElement = (CategoryElement) element;
                if (categoryElement.Category != null && categoryElement.Category.Guid != null &&
                    categoryElement.Category.Guid.Value != Guid.Empty)
                {
                    if (expanded)
                    {
                        if (!expandedCategories.ContainsKey(categoryElement.Category.Guid.Value))
                            expandedCategories.Add(categoryElement.Category.Guid.Value, new List<int>());
                        if (!expandedCategories[categoryElement.Category.Guid.Value].Contains(element.Level))
                            expandedCategories[categoryElement.Category.Guid.Value].Add(element.Level);
                    }
                    else
                    {
                        if (expandedCategories.ContainsKey(categoryElement.Category.Guid.Value))
                        {
                            if (expandedCategories[categoryElement.Category.Guid.Value].Contains(element.Level))
                            {
                                // A Guid with no expanded levels left is dropped, keeping
                                // ContainsKey meaning expanded at some level.
                                expandedCategories[categoryElement.Category.Guid.Value].Remove(element.Level);
                                if (expandedCategories[categoryElement.Category.Guid.Value].Count == 0)
                                    expandedCategories.Remove(categoryElement.Category.Guid.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After the base behaviour, scrolls the default category into view when the user asked for
        /// it to be opened.
        /// </summary>
        protected override void ActivateFirstElement()
        {
            base.ActivateFirstElement();

            if (defaultCategoryElement != null && Settings.OpenDefaultCategory)
                base.MakeElementVisible(defaultCategoryElement);
        }

        /// <summary>
        /// Walks up the parent chain from a category, expanding each parent found among the
        /// elements built so far and recording it in expandedCategories. It searches backwards, so
        /// the nearest earlier element with the parent's Guid is taken; the recursion stops at a
        /// root or when no parent element is found.
        /// </summary>
        private void ExpandUpToCategory(List<IElement> elements, ICategory category)
        {
            if (category.Parent != null && category.Parent != Guid.Empty)
            {
                for (int i = elements.Count - 1; i >= 0; i--)
                {
                    if (elements[i] is CategoryElement)
                    {
                        if (category.Parent == ((CategoryElement) elements[i]).Category.Guid)
                        {
                            elements[i].Expanded = true;
                            if (!expandedCategories.ContainsKey(category.Parent.Value))
                                expandedCategories.Add(category.Parent.Value, new List<int>());
                            if (!expandedCategories[category.Parent.Value].Contains(elements[i].Level))
                                expandedCategories[category.Parent.Value].Add(elements[i].Level);

                            ExpandUpToCategory(elements, ((CategoryElement) elements[i]).Category);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only document mode pages. More is offered only when the last page came back full.
        /// Example with limit 25: 25 documents at offset 0 gives true; after a second page of 10,
        /// count 35 is not 50, so false.
        /// </summary>
        protected override bool HasMoreElements
        {
            get
            {
                if (category != null && category.Guid != Guid.Empty || contactOrContactPerson != null)
                    return count > 0 && pagingLimit > 0 && count == pagingOffset + pagingLimit;
                else
                    return false;
            }
        }

        /// <summary>
        /// Requests the next page of the same paging session, adds it to the documents held, and
        /// rebuilds the whole list without fetching again so grouping and date order cover all
        /// pages.
        /// </summary>
        protected override async Task<List<IElement>> GetMoreElements()
        {
            // Advanced before the request so the next page starts right after those already
            // loaded; it stays advanced even if the page comes back empty.
            pagingOffset += pagingLimit;

            DocumentsResponse response = await Client.GetAsync(new DocumentsRequest
                {
                    Kind = contactOrContactPerson != null ? DocumentsRequestKinds.Contact : DocumentsRequestKinds.Category,
                    Parent = contactOrContactPerson != null
                        ? contactOrContactPerson.Guid
                        : (category != null && category.Guid != null && category.Guid != Guid.Empty ? category.Guid : (Guid?) null),
                    PagingGuid = pagingGuid != Guid.Empty ? pagingGuid : (Guid?) null,
                    PagingOffset = pagingOffset > 0 ? pagingOffset : (int?) null,
                    PagingLimit = pagingLimit > 0 ? pagingLimit : (int?) null,
                    GroupByCategory = GroupByCategory,
                    GroupByKeywords = GroupByKeywords
                });

            // An empty page adds nothing and triggers no rebuild; count is unchanged, so
            // HasMoreElements turns false.
            if (response.Documents != null && response.Documents.Count > 0)
            {
                foreach (DocumentForList doc in response.Documents)
                {
                    documents.Add(doc);
                    count++;
                }

                await ReloadElementsWithoutLoadingData();
            }

            // The new elements reach the list through the rebuild above, not through this return
            // value.
            return null;
        }

        /// <summary>
        /// Matches by Guid, not by reference; false in category tree mode or for a document without
        /// a usable Guid.
        /// </summary>
        public bool ContainsDocument(DocumentBase document)
        {
            if (documents == null)
                return false;

            if (document == null || document.Guid == null || document.Guid.Value == Guid.Empty)
                return false;

            foreach (DocumentBase a in documents)
            {
                if (a.Guid == document.Guid)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Appends a document locally and rebuilds without a server request; ignored in category
        /// tree mode or without a usable Guid. count is not changed, so paging is unaffected.
        /// </summary>
        public async Task AddDocument(DocumentBase document)
        {
            if (documents == null)
                return;

            if (document == null || document.Guid == null || document.Guid.Value == Guid.Empty)
                return;

            documents.Add(document);
            await ReloadElementsWithoutLoadingData();
        }

        /// <summary>
        /// Replaces the held document with the same Guid by the given one and rebuilds; nothing
        /// happens if no document with that Guid is held.
        /// </summary>
        public async Task RefreshDocument(DocumentBase document)
        {
            if (documents == null)
                return;

            if (document == null || document.Guid == null || document.Guid.Value == Guid.Empty)
                return;

            foreach (DocumentBase a in documents)
            {
                if (a.Guid == document.Guid)
                {
                    // Ends any selection in the container before the elements are rebuilt.
                    this.GetContainer().EndSelection();

                    documents.Remove(a);
                    // Dropping the old cache entry makes the rebuild create a new element from the
                    // new document instead of reusing the one built from the old instance.
                    if (elementsCache.ContainsKey(a))
                        elementsCache.Remove(a);

                    documents.Add(document);
                    await ReloadElementsWithoutLoadingData();
                    // Leaving the loop right after changing the list keeps the enumerator from
                    // moving on past the change, which List<T> would reject with an exception.
                    break;
                }
            }
        }

        /// <summary>
        /// Guard for null or Guid-less documents, then removal by Guid.
        /// </summary>
        public async Task RemoveDocument(DocumentBase document)
        {
            if (document == null || document.Guid == null || document.Guid.Value == Guid.Empty)
                return;

            await RemoveDocument(document.Guid.Value);
        }

        /// <summary>
        /// Removes the first visible element for the Guid directly from the list, without a
        /// rebuild, then drops the document and its cached element so later rebuilds do not bring
        /// it back.
        /// </summary>
        public async Task RemoveDocument(Guid document)
        {
            if (documents == null)
                return;

            if (document == Guid.Empty)
                return;

            foreach (IElement element in Elements)
            {
                if (element is DocumentElement && ((DocumentElement) element).Document != null)
                {
                    if (((DocumentElement) element).Document.Guid == document)
                    {
                        this.GetContainer().EndSelection();

                        await RemoveElementAsync(element);
                        break;
                    }
                }
            }

            foreach (DocumentBase a in documents)
            {
                if (a.Guid == document)
                {
                    documents.Remove(a);
                    if (elementsCache.ContainsKey(a))
                        elementsCache.Remove(a);
                    break;
                }
            }
        }

        /// <summary>
        /// Tells the server to drop the paging session with a synchronous request, then clears the
        /// Guid so it is sent only once and later requests go without a session.
        /// </summary>
        private void RemovePaging()
        {
            if (pagingGuid != Guid.Empty)
            {
                Client.Get(new DocumentsRequest
                    {
                        Kind = DocumentsRequestKinds.Remove,
                        PagingGuid = pagingGuid
                    });

                pagingGuid = Guid.Empty;
            }
        }

        /// <summary>
        /// Releases the server paging session and drops the held data and element cache before the
        /// base disposes the list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            RemovePaging();
            documents = null;
            categories = null;
            elementsCache = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menu entries for switching grouping on and off, only when ServerBuild is at
        /// least 191. The category toggle appears only for contact lists, the keyword toggle for
        /// every list; each entry flips the property, whose setter saves the choice and reloads.
        /// </summary>
        internal OptionsMenu.Options GetOptions(DocumentsContainer container)
        {
            OptionsMenu.Options options = new OptionsMenu.Options();

            if (Client.ServerBuild >= 191)
            {
                if (contactOrContactPerson != null)
                {
                    if (GroupByCategory)
                        options.Add(Localization.GetString("Documents.StopGroupingByCategory"),
                            async () => GroupByCategory = false);
                    else
                        options.Add(Localization.GetString("Documents.GroupByCategory"),
                            async () => GroupByCategory = true);
                }

                if (GroupByKeywords)
                    options.Add(Localization.GetString("Documents.StopGroupingByKeywords"),
                        async () => GroupByKeywords = false);
                else
                    options.Add(Localization.GetString("Documents.GroupByKeywords"), async () => GroupByKeywords = true);
            }

            return options;
        }
    }
}
