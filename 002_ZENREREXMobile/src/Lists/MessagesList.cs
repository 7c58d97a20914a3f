/*
 * Shows either a server-loaded category tree or a paged list of messages for one category or one
 * contact, and keeps that list in step with later changes. GetElements does both jobs: on a full
 * load it resets paging, clears the element cache and queries the server through Client.GetAsync.
 * ReloadElementsWithoutLoadingData instead sets a flag so the same method only rebuilds the view
 * from the messages and categories already held. Expanded categories and the highlighted category
 * are kept by Guid and level in fields, so each rebuild can restore them. GetMoreElements,
 * AddMessage, RefreshMessage and RemoveMessage edit the held messages and then rebuild or remove
 * elements, and Dispose sends a RemovePaging request for the paging Guid.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using Android.Content;
using Android.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZENREREX.Mobile.Lists
{
    /// <summary>
    /// Each constructor sets only one of category and contactOrContactPerson, so a list is either a
    /// category (or root) list or a contact list for its whole life.
    /// </summary>
    public class MessagesList : ElementList
    {
        /// <summary>
        /// Null, or a category whose Guid is Guid.Empty, makes this the root list that loads the
        /// category tree instead of messages.
        /// </summary>
        private MessagesCategory category;
        /// <summary>
        /// When set, takes precedence over the category for the request Kind and Parent.
        /// </summary>
        private ContactOrContactPerson contactOrContactPerson;

        /// <summary>
        /// Offset of the last requested page; zero after each full load and raised by pagingLimit
        /// per extra page.
        /// </summary>
        private int pagingOffset;
        /// <summary>
        /// Sent with every message request to tie the pages together; cleared once RemovePaging has
        /// run.
        /// </summary>
        private Guid pagingGuid = Guid.NewGuid();
        private int pagingLimit = 25;

        /// <summary>
        /// Number of messages received from the server since the last full load; HasMoreElements
        /// compares it with the paging window.
        /// </summary>
        private int count;

        /// <summary>
        /// Stays null in category tree mode and before the first load, which makes the public
        /// message methods do nothing.
        /// </summary>
        private List<MessageBase> messages;
        /// <summary>
        /// Keys are strings for categories and MessageBase instances for messages; recreated on
        /// every full load, so elements are reused only across rebuilds that skip loading.
        /// </summary>
        private Dictionary<object, IElement> elementsCache;
        private List<MessagesCategory> categories;
        /// <summary>
        /// True only while ReloadElementsWithoutLoadingData is running.
        /// </summary>
        private bool doNotLoadData;

        /// <summary>
        /// The first element matching the server's default category in the latest build, or null.
        /// </summary>
        private IElement defaultCategoryElement;

        /// <summary>
        /// Passed as IncludePreview in requests and to each MessageElement.
        /// </summary>
        private bool showPreview = true;

        private Guid defaultCategoryGuid = Guid.Empty;

        /// <summary>
        /// Gates first-load behaviour: Favorites and auto expansion, and opening the default
        /// category.
        /// </summary>
        private bool firstLoad = true;

        /// <summary>
        /// Guid and level together identify the highlighted category, because the same Guid can
        /// appear at several depths; Guid.Empty and -1 mean nothing is highlighted.
        /// </summary>
        private Guid highlightedCategory = Guid.Empty;
        private int highlightedCategoryLevel = -1;

        /// <summary>
        /// Maps a category Guid to the levels at which it is expanded; a Guid with no levels left
        /// is removed.
        /// </summary>
        private Dictionary<Guid, List<int>> expandedCategories = new Dictionary<Guid, List<int>>();

        /// <summary>
        /// Only a root list, with no category or a category without a real Guid, subscribes to the
        /// unread-category setting; Dispose unsubscribes.
        /// </summary>
        public MessagesList(MessagesCategory category)
        {
            this.category = category;

            if (category == null || !category.Guid.HasValue || category.Guid.Value == Guid.Empty)
                Settings.Messages.ShowUnreadCategoryChanged += Messages_ShowUnreadCategoryChanged;
        }

        /// <summary>
        /// Runs with doNotLoadData unset, so the rebuild reloads data and the Unread category is
        /// filtered by the new setting.
        /// </summary>
        private void Messages_ShowUnreadCategoryChanged(object sender, EventArgs e)
        {
            ReloadElements(false, false, true, true);
        }

        public MessagesList(ContactOrContactPerson contactOrContactPerson)
        {
            this.contactOrContactPerson = contactOrContactPerson;
        }

        public MessagesCategory Category
        {
            get
            {
                return category;
            }
        }

        public ContactOrContactPerson ContactOrContactPerson
        {
            get
            {
                return contactOrContactPerson;
            }
        }

        public bool ShowPreview
        {
            get
            {
                return showPreview;
            }
        }

        /// <summary>
        /// Sets doNotLoadData for the rebuild so GetElements skips the server and the cache reset
        /// and reuses cached elements; the finally clears the flag even if the rebuild throws.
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

        /// <summary>
        /// Builds categories first, each one level below its parent, then messages newest first, or
        /// a single placeholder if nothing was produced.
        /// </summary>
        protected override async Task<List<IElement>> GetElements()
        {
            // A full load resets paging and replaces the cache, so no element built earlier is
            // reused.
            if (!doNotLoadData)
            {
                pagingOffset = 0;
                count = 0;

                messages = null;
                categories = null;

                defaultCategoryGuid = Guid.Empty;

                elementsCache = new Dictionary<object, IElement>();

                // Message mode applies when a contact is set or the category Guid is not
                // Guid.Empty; otherwise the category tree is loaded.
                if ((category != null && category.Guid != Guid.Empty) || contactOrContactPerson != null)
                {
                    // This is the first page, so with pagingOffset at zero PagingOffset is sent as
                    // null.
                    var ctx = new MessagesRequest
                    {
                        Kind = contactOrContactPerson != null ? MessagesRequestKinds.Contact : MessagesRequestKinds.Query,
                        Parent = contactOrContactPerson != null ? contactOrContactPerson.Guid : (category != null && category.Guid != Guid.Empty) ? category.Guid : null,
                        IncludePreview = showPreview ? true : (bool?)null,
                        PagingGuid = pagingGuid != Guid.Empty ? pagingGuid : (Guid?)null,
                        PagingOffset = pagingOffset > 0 ? pagingOffset : (int?)null,
                        PagingLimit = pagingLimit > 0 ? pagingLimit : (int?)null
                    };

                    var response = await Client.GetAsync(ctx);

                    messages = new List<MessageBase>();

                    if (response.Messages != null)
                    {
                        foreach (var m in response.Messages)
                        {
                            messages.Add(m);
                            count++;
                        }
                    }
                }
                else
                {
                    var ctx = new MessagesRequest
                    {
                        Kind = MessagesRequestKinds.Categories,
                        Parent = null
                    };

                    var response = await Client.GetAsync(ctx);

                    categories = response.Categories;

                    // defaultCategoryGuid stays Guid.Empty unless the server names a default
                    // category with a real Guid.
                    if (response.DefaultCategory != null && response.DefaultCategory.Guid != null && response.DefaultCategory.Guid != Guid.Empty)
                        defaultCategoryGuid = response.DefaultCategory.Guid.Value;

                    // On the first load only, with OpenDefaultCategory set, the default category's
                    // messages open at once, in the detail pane in tablet mode or as a shown
                    // container otherwise.
                    if (Settings.OpenDefaultCategory && defaultCategoryGuid != Guid.Empty && firstLoad)
                    {
                        var container = new MessagesContainer(response.DefaultCategory);

                        if (Global.UseTabletMode)
                            await Global.SetDetailContainer(container);
                        else
                            await container.Show();
                    }
                }
            }

            var elements = new List<IElement>();

            defaultCategoryElement = null;

            var foundHighlightedElement = false;

            if (categories != null && categories.Count > 0)
            {
                for (var i = 0; i < categories.Count; i++)
                {
                    var category = categories[i];

                    var categoryLevel = 0;

                    // The parent is looked for backwards among the elements built so far, so
                    // parents must come before their children in the server order; a parent that
                    // was not added leaves the level at 0.
                    if (category.Parent != Guid.Empty)
                    {
                        for (var j = elements.Count - 1; j >= 0; j--)
                        {
                            if (elements[j] is CategoryElement && category.Parent == ((CategoryElement)elements[j]).Category.Guid)
                            {
                                categoryLevel = elements[j].Level + 1;
                                break;
                            }
                        }
                    }

                    // The Unread special category is left out unless the ShowUnreadCategory
                    // setting is on.
                    if (category.SpecialCategory != MessagesSpecialCategories.Unread || Settings.Messages.ShowUnreadCategory)
                    {
                        // The key joins level, parent and category text, for example "1" + P +
                        // text for level 1 under parent P, so the same category at another depth
                        // or under another parent gets its own element.
                        var key = categoryLevel.ToString() + (category.Parent != null ? category.Parent.Value.ToString() : "null") + category.ToString();

                        IElement element;

                        CategoryElement categoryElement;

                        // Only a newly created element gets an initial expanded state; a cached
                        // one keeps the state it already had.
                        if (!elementsCache.TryGetValue(key, out element))
                        {
                            categoryElement = new CategoryElement(category, categoryLevel);

                            // On the first load a top-level Favorites category is expanded and
                            // recorded, so later rebuilds keep it open.
                            if (firstLoad && categoryElement.Level == 0 && categoryElement.Category.Guid == Client.MessagesSpecialCategoryFavorites)
                            {
                                categoryElement.Expanded = true;

                                if (category.Guid != null && category.Guid != Guid.Empty)
                                {
                                    if (!expandedCategories.ContainsKey(category.Guid.Value))
                                        expandedCategories.Add(category.Guid.Value, new List<int>());

                                    if (!expandedCategories[category.Guid.Value].Contains(categoryElement.Level))
                                        expandedCategories[category.Guid.Value].Add(categoryElement.Level);
                                }
                            }
                            else if (firstLoad && Settings.Messages.AutoExpandCategories && category.Count != null && category.Count > 0)
                            {
                                // With AutoExpandCategories, a category that holds messages opens
                                // its ancestors, not itself.
                                ExpandUpToCategory(elements, category);
                            }
                            else if (category.Guid != null && category.Guid != Guid.Empty && expandedCategories.ContainsKey(category.Guid.Value) && expandedCategories[category.Guid.Value].Contains(categoryElement.Level))
                            {
                                // Restores an expansion recorded for this Guid at this same level.
                                categoryElement.Expanded = true;
                            }

                            elementsCache.Add(key, categoryElement);
                        }
                        else
                        {
                            categoryElement = (CategoryElement)element;
                        }

                        // Only the first element matching the default Guid is made bold and kept
                        // as defaultCategoryElement.
                        if (defaultCategoryGuid != Guid.Empty && category.Guid != null && category.Guid == defaultCategoryGuid && defaultCategoryElement == null)
                        {
                            if (firstLoad)
                                ExpandUpToCategory(elements, category);

                            categoryElement.FontBold = true;
                            defaultCategoryElement = categoryElement;

                            // In tablet mode, with nothing highlighted yet, the default category
                            // becomes the highlight target, which the next check then applies to
                            // this element.
                            if (Settings.OpenDefaultCategory && highlightedCategory == Guid.Empty && Global.UseTabletMode)
                            {
                                highlightedCategory = defaultCategoryGuid;
                                highlightedCategoryLevel = categoryElement.Level;
                            }
                        }

                        // Re-applies the remembered highlight to the first element with the same
                        // Guid and level; the HighlightedElement setter stores the same pair
                        // again.
                        if (highlightedCategory != Guid.Empty && category.Guid != null && category.Guid == highlightedCategory && categoryElement.Level == highlightedCategoryLevel)
                        {
                            if (!foundHighlightedElement && Global.UseTabletMode)
                            {
                                HighlightedElement = categoryElement;

                                foundHighlightedElement = true;

                                if (firstLoad)
                                    ExpandUpToCategory(elements, category);
                            }
                        }

                        elements.Add(categoryElement);
                    }
                }
            }

            // Cleared after the first build in either mode, so first-load expansion and opening
            // the default category happen once per list.
            if (firstLoad)
                firstLoad = false;

            if (messages != null)
            {
                var messagesSortedByDateElements = new SortedDictionary<DateTime, SortedList<string, IElement>>();

                SortedList<string, IElement> messagesSortedByDateDictionary = null;

                // Messages show their category when the list is not a single real category: the
                // root, a contact list, or the All, AllDated, Unread or Favorites special
                // category.
                var includeCategory = category == null || category.Guid == Guid.Empty || category.Guid == null || category.SpecialCategory == MessagesSpecialCategories.All || category.SpecialCategory == MessagesSpecialCategories.AllDated || category.SpecialCategory == MessagesSpecialCategories.Unread || category.SpecialCategory == MessagesSpecialCategories.Favorites;

                foreach (var message in messages)
                {
                    // Inverting the date makes the ascending SortedDictionary list newest first:
                    // dates of 2 and 5 ticks become keys of MaxValue−2 and MaxValue−5 ticks, so
                    // the 5-tick message comes first. A missing date counts as MinValue and so
                    // sorts last.
                    var date = message.DateTime != null ? message.DateTime.Value : DateTime.MinValue;

                    var dateTicks = DateTime.MaxValue - date;

                    date = DateTime.MinValue.Add(dateTicks);

                    // TryGetValue leaves the out variable null for a new date, which creates that
                    // date's bucket below.
                    messagesSortedByDateElements.TryGetValue(date, out messagesSortedByDateDictionary);

                    if (messagesSortedByDateDictionary == null)
                    {
                        messagesSortedByDateDictionary = new SortedList<string, IElement>();
                        messagesSortedByDateElements.Add(date, messagesSortedByDateDictionary);
                    }

                    IElement element;

                    MessageElement messageElement;

                    // Messages are cached by instance, so a MessageElement is reused only while
                    // the same MessageBase object stays in messages.
                    if (!elementsCache.TryGetValue(message, out element))
                    {
                        messageElement = new MessageElement(message)
                        {
                            includeCategory = includeCategory,
                            ShowPreview = showPreview
                        };

                        elementsCache.Add(message, messageElement);
                    }
                    else
                    {
                        messageElement = (MessageElement)element;
                    }

                    // Within one date, messages are ordered by their text; the appended new Guid
                    // keeps keys unique, so equal messages never make Add throw.
                    messagesSortedByDateDictionary.Add(message.ToString() + message.Guid.ToString() + Guid.NewGuid().ToString(), messageElement);
                }

                foreach (var date in messagesSortedByDateElements.Keys)
                {
                    messagesSortedByDateDictionary = messagesSortedByDateElements[date];

                    foreach (var element in messagesSortedByDateDictionary.Values)
                    {
                        elements.Add(element);
                    }
                }
            }

            if (elements.Count == 0)
            {
                // Shown when neither categories nor messages produced an element.
                elements.Add(new ImageLabelElement(Client.ImageFromName("Information"), Localization.GetString("NoEntriesAvailable"), Color.ForegroundGray) { Clickable = false });
            }

            return elements;
        }

        public override IElement HighlightedElement
        {
            get
            {
                return base.HighlightedElement;
            }

            // Besides setting the base highlight, stores the category Guid and level so
            // GetElements can restore the highlight after a rebuild; any other element clears the
            // pair.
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

        /// <summary>
        /// Mirrors user expansion into expandedCategories per Guid and level so rebuilt elements
        /// reopen; categories without a real Guid are not tracked.
        /// </summary>
        protected override void OnElementExpanded(IElement element, bool expanded)
        {
            base.OnElementExpanded(element, expanded);

            if (element is CategoryElement)
            {
                var category = (CategoryElement)element;

                if (category.Category != null && category.Category.Guid != null && category.Category.Guid != Guid.Empty)
                {
                    if (expanded)
                    {
                        if (!expandedCategories.ContainsKey(category.Category.Guid.Value))
                            expandedCategories.Add(category.Category.Guid.Value, new List<int>());

                        if (!expandedCategories[category.Category.Guid.Value].Contains(element.Level))
                            expandedCategories[category.Category.Guid.Value].Add(element.Level);

                    }
                    else
                    {
                        if (expandedCategories.ContainsKey(category.Category.Guid.Value) && expandedCategories[category.Category.Guid.Value].Contains(element.Level))
                        {
                            expandedCategories[category.Category.Guid.Value].Remove(element.Level);

                            if (expandedCategories[category.Category.Guid.Value].Count == 0)
                                expandedCategories.Remove(category.Category.Guid.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After the base activation, scrolls the default category into view when
        /// OpenDefaultCategory is on.
        /// </summary>
        protected override void ActivateFirstElement()
        {
            base.ActivateFirstElement();

            if (defaultCategoryElement != null && Settings.OpenDefaultCategory)
                MakeElementVisible(defaultCategoryElement);
        }

        /// <summary>
        /// Walks up from a category through its ancestors among the elements built so far,
        /// expanding and recording each one; it stops at a top-level category or at a parent not
        /// yet in the list.
        /// </summary>
        private void ExpandUpToCategory(List<IElement> elements, ICategory category)
        {
            if (category.Parent != null && category.Parent != Guid.Empty)
            {
                for (var i = elements.Count - 1; i >= 0; i--)
                {
                    if (elements[i] is CategoryElement && category.Parent == ((CategoryElement)elements[i]).Category.Guid)
                    {
                        elements[i].Expanded = true;

                        if (!expandedCategories.ContainsKey(category.Parent.Value))
                            expandedCategories.Add(category.Parent.Value, new List<int>());

                        if (!expandedCategories[category.Parent.Value].Contains(elements[i].Level))
                            expandedCategories[category.Parent.Value].Add(elements[i].Level);

                        // Recursing from the parent's category opens the whole chain above it.
                        ExpandUpToCategory(elements, ((CategoryElement)elements[i]).Category);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only message lists page. More is assumed while the last page came back full: with a
        /// limit of 25, count 25 at offset 0 gives true, and after a second page of 20, count 45
        /// against 50 gives false.
        /// </summary>
        protected override bool HasMoreElements
        {
            get
            {
                if ((category != null && category.Guid != Guid.Empty) || contactOrContactPerson != null)
                {
                    if (count > 0 && pagingLimit > 0)
                        return count == (pagingOffset + pagingLimit);
                    else
                        return false;
                }

                return false;
            }
        }

        /// <summary>
        /// The offset is raised before the request, so the second page asks for offset 25 in the
        /// same pagingGuid session. New messages reach the view through a rebuild without loading
        /// data, so the method returns null; if no messages come back, nothing is rebuilt.
        /// </summary>
        protected override async Task<List<IElement>> GetMoreElements()
        {
            pagingOffset += pagingLimit;

            var ctx = new MessagesRequest
            {
                Kind = contactOrContactPerson != null ? MessagesRequestKinds.Contact : MessagesRequestKinds.Query,
                Parent = contactOrContactPerson != null ? contactOrContactPerson.Guid : (category != null && category.Guid != Guid.Empty) ? category.Guid : null,
                IncludePreview = showPreview ? true : (bool?)null,
                PagingGuid = pagingGuid != Guid.Empty ? pagingGuid : (Guid?)null,
                PagingOffset = pagingOffset > 0 ? pagingOffset : (int?)null,
                PagingLimit = pagingLimit > 0 ? pagingLimit : (int?)null
            };

            var response = await Client.GetAsync(ctx);

            if (response.Messages != null)
            {
                foreach (var m in response.Messages)
                {
                    messages.Add(m);
                    count++;
                }

                await ReloadElementsWithoutLoadingData();
            }

            return null;
        }

        /// <summary>
        /// Matches by Guid only; returns false before messages exist and for a message without a
        /// real Guid.
        /// </summary>
        public bool ContainsMessage(MessageBase message)
        {
            if (messages == null)
                return false;

            if (message == null || message.Guid == null || message.Guid.Value == Guid.Empty)
                return false;

            foreach (var m in messages)
            {
                if (m.Guid == message.Guid)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Leaves count unchanged, so HasMoreElements still compares only messages delivered by the
        /// server; it does nothing before messages exist or for a message without a real Guid.
        /// </summary>
        public async Task AddMessage(MessageBase message)
        {
            if (messages == null)
                return;

            if (message == null || message.Guid == null || message.Guid == Guid.Empty)
                return;

            messages.Add(message);

            await ReloadElementsWithoutLoadingData();
        }

        /// <summary>
        /// Replaces a loaded message with a new version that has the same Guid and drops the old
        /// cache entry so a fresh MessageElement is built; appending at the end is enough because
        /// display order comes from the date sort.
        /// </summary>
        public async Task RefreshMessage(MessageBase message)
        {
            if (messages == null)
                return;

            if (message == null || message.Guid == null || message.Guid.Value == Guid.Empty)
                return;

            foreach (var m in messages)
            {
                if (m.Guid == message.Guid)
                {
                    // Ends the container's selection before the list changes.
                    this.GetContainer().EndSelection();

                    messages.Remove(m);

                    if (elementsCache.ContainsKey(m))
                        elementsCache.Remove(m);

                    messages.Add(message);

                    await ReloadElementsWithoutLoadingData();

                    // Returning right after messages changes stops the foreach from advancing over
                    // a modified list, which would throw.
                    return;
                }
            }
        }

        public async Task RemoveMessage(MessageBase message)
        {
            if (message == null || message.Guid == null || message.Guid.Value == Guid.Empty)
                return;

            await RemoveMessage(message.Guid.Value);
        }

        /// <summary>
        /// Removes the visible element directly instead of rebuilding, then drops the matching
        /// message and its cache entry; each loop stops at its first match.
        /// </summary>
        public async Task RemoveMessage(Guid message)
        {
            if (messages == null)
                return;

            if (message == Guid.Empty)
                return;

            foreach (var element in Elements)
            {
                if (element is MessageElement && ((MessageElement)element).Message != null && ((MessageElement)element).Message.Guid == message)
                {
                    this.GetContainer().EndSelection();

                    await RemoveElementAsync(element);

                    break;
                }
            }

            foreach (var m in messages)
            {
                if (m.Guid == message)
                {
                    messages.Remove(m);

                    if (elementsCache.ContainsKey(m))
                        elementsCache.Remove(m);

                    break;
                }
            }
        }

        /// <summary>
        /// Sends a blocking RemovePaging request for this list's paging session, then clears
        /// pagingGuid so it is sent only once and later requests carry no PagingGuid.
        /// </summary>
        private void RemovePaging()
        {
            if (pagingGuid != Guid.Empty)
            {
                var response = Client.Get(new MessagesRequest
                {
                    Kind = MessagesRequestKinds.RemovePaging,
                    PagingGuid = pagingGuid
                });

                pagingGuid = Guid.Empty;
            }
        }

        /// <summary>
        /// Ends paging and unsubscribes before releasing the held lists; unsubscribing is harmless
        /// for lists that never subscribed, such as contact lists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            RemovePaging();

            Settings.Messages.ShowUnreadCategoryChanged -= Messages_ShowUnreadCategoryChanged;

            messages = null;
            categories = null;
            elementsCache = null;

            base.Dispose(disposing);
        }
    }
}
