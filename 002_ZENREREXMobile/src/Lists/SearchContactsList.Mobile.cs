/*
 * Searches contacts on the server when a search text is submitted and shows the results. The
 * result has sections for categories, saved searches, campaigns and contacts; a
 * SelectContactOrContactPersonList shows contacts only. Search runs the request on a thread-pool
 * thread under searchLock, builds the rows there and publishes them on the UI thread, and
 * searchVersion lets only the newest search publish. Contacts are grouped under index headers
 * derived from their names, and GetMoreElements continues the grouping from the last header shown.
 * Each search opens a new server paging session in pagingGuid, and the previous session is deleted
 * before a new one starts and on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile.Lists
{
    public class SearchContactsList : ElementList
    {
        #region Properties

        private int pagingOffset;
        /// <summary>
        /// Counts contact rows only; category, saved-search and campaign rows are not counted, so
        /// HasMoreElements tracks the contact paging alone.
        /// </summary>
        private int count;

        /// <summary>
        /// The last trimmed pattern searched. It starts empty, so submitting empty or
        /// whitespace-only text before any search does nothing.
        /// </summary>
        private string searchPattern = "";

        /// <summary>
        /// Incremented on the UI thread for each new search; background work compares its captured
        /// value with this field before publishing or resetting anything.
        /// </summary>
        private int searchVersion;
        /// <summary>
        /// Serializes background searches, so deleting the old paging session and creating the new
        /// pagingGuid cannot interleave between two searches.
        /// </summary>
        private readonly object searchLock = new object();

        // Paging

        Guid pagingGuid = Guid.Empty;
        private int pagingLimit = 25;

        #endregion Properties

        #region Constructor

        public SearchContactsList()
        {
            this.SearchOnlyOnSearchButtonClicked = true;
            this.ClearSearchTextOnCancelButtonClicked = false;
            this.AutoHideSearchBar = false;
            this.PullToRefresh = false;
            this.SearchBarPlaceHolder = ZENREREX.Core.Localization.GetString("Search");
        }

        #endregion Constructor

        #region Elements

        /// <summary>
        /// The list starts empty and is filled only by Search.
        /// </summary>
        protected override async Task<List<IElement>> GetElements()
        {
            return new List<IElement>();            
        }

        internal void PerformSearch(string searchPattern)
        {
            this.Search(searchPattern);
        }

        protected override void Search(string searchPattern)
        {
            // Repeating the same trimmed text is ignored; for example, "  ab " after "ab" starts
            // no new request.
            if (this.searchPattern == ZENREREX.Core.Text.Trim(searchPattern))
                return;

            if (this.Elements != null && this.Elements.Count > 0)
                this.Elements = new List<IElement>();

            this.EndSearch();
            this.ShowActivityIndicator();

            this.searchPattern = ZENREREX.Core.Text.Trim(searchPattern);
            this.pagingOffset = 0;
            this.count = 0;
            // The version is taken before queueing, so a later Search invalidates this one even
            // while it waits for the lock.
            int version = ++this.searchVersion;

            ThreadPool.QueueUserWorkItem((a) =>
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this.searchLock, ref lockTaken);
                    List<IElement> result = new List<IElement>();
                    // The previous session is deleted first, so at most one server session stays
                    // open per list.
                    this.RemovePaging();

                    // Text shorter than two characters sends no request; the empty result is still
                    // published, which clears the list.
                    if (searchPattern.Length >= 2)
                    {
                        this.pagingGuid = Guid.NewGuid();

                        ContactsRequest request = new ContactsRequest()
                        {
                            Kind = ContactsRequestKinds.Search, 
                            SearchPattern = ZENREREX.Core.Text.Trim(searchPattern),
                            PagingGuid = this.pagingGuid != Guid.Empty ? this.pagingGuid : (Guid?)null,
                            PagingOffset = this.pagingOffset > 0 ? this.pagingOffset : (int?)null,
                            PagingLimit = this.pagingLimit > 0 ? this.pagingLimit : (int?)null
                        };
                        ContactsResponse response = Client.Get(request);

                        // In the picker, category, saved-search and campaign sections and their
                        // headers are skipped entirely.
                        if (!(this is SelectContactOrContactPersonList))
                        {
                            if (response.Categories != null && response.Categories.Count > 0)
                            {
                                // A section header appears only when another section also has
                                // entries. If only categories come back, they are shown without a
                                // "Categories" header.
                                if ((response.Searches != null && response.Searches.Count > 0) || (response.Campaigns != null && response.Campaigns.Count > 0) || (response.Contacts != null && response.Contacts.Count > 0))
                                    result.Add(new HeaderElement(ZENREREX.Core.Localization.GetString("Categories"), "="));

                                foreach (ContactsCategory category in response.Categories)
                                    result.Add(new Mobile.Elements.CategoryElement(category));
                            }

                            if (response.Searches != null && response.Searches.Count > 0)
                            {
                                if ((response.Categories != null && response.Categories.Count > 0) || (response.Campaigns != null && response.Campaigns.Count > 0) || (response.Contacts != null && response.Contacts.Count > 0))
                                    result.Add(new HeaderElement(ZENREREX.Core.Localization.GetString("SavedSearches"), "?"));

                                foreach (ContactsSearch search in response.Searches)
                                    result.Add(new Mobile.Elements.ContactsSearchElement(search));
                            }

                            if (response.Campaigns != null && response.Campaigns.Count > 0)
                            {
                                if ((response.Categories != null && response.Categories.Count > 0) || (response.Searches != null && response.Searches.Count > 0) || (response.Contacts != null && response.Contacts.Count > 0))
                                    result.Add(new HeaderElement(ZENREREX.Core.Localization.GetString("Campaigns"), "-"));

                                foreach (CampaignForList campaign in response.Campaigns)
                                    result.Add(new Mobile.Elements.CampaignElement(campaign));
                            }
                        }

                        if (response.Contacts != null && response.Contacts.Count > 0)
                        {                            
                            if (!(this is SelectContactOrContactPersonList))
                            {
                                if ((response.Categories != null && response.Categories.Count > 0) || (response.Searches != null && response.Searches.Count > 0) || (response.Campaigns != null && response.Campaigns.Count > 0))
                                    result.Add(new HeaderElement(ZENREREX.Core.Localization.GetString("ContactOrContactPersons")));
                            }

                            // A header is added whenever a contact's index differs from the
                            // previous contact's, so consecutive contacts with the same index
                            // share one header.
                            string index = "";
                            foreach (ContactForList contact in response.Contacts)
                            {
                                string i = Global.StringToIndex(contact.Name);
                                if (i != index)
                                {
                                    index = i;
                                    result.Add(new HeaderElement(index, index));
                                }

                                result.Add(this.NewContactElement(contact));
                                this.count++;
                            }
                        }
                    }

                    ZENREREX.Core.App.RunOnUIThread(() =>
                    {
                        // The search may finish after the list has been disposed or after a newer
                        // search started; in that case the results are discarded.
                        if (!this.disposed && version == this.searchVersion)
                            this.Elements = result;
                    });
                }
                catch (Exception)
                {
                    // Resetting the pattern lets the same text be searched again after a failure;
                    // otherwise the equality check at the start of Search would skip it.
                    ZENREREX.Core.App.RunOnUIThread(() =>
                    {
                        if (version == this.searchVersion)
                            this.searchPattern = "";
                    });
                }
                finally
                {
                    // The lock is released only if it was acquired, and the activity indicator is
                    // hidden whether the search succeeded, failed or was superseded.
                    if (lockTaken)
                        Monitor.Exit(this.searchLock);
                    ZENREREX.Core.App.RunOnUIThread(() =>
                    {
                        this.HideActivityIndicator();
                    });
                }
            });            
        }

        /// <summary>
        /// A contact's row; in the picker a click on it reports the contact to the container.
        /// </summary>
        private Mobile.Elements.ContactOrContactPersonElement NewContactElement(ContactForList contact)
        {
            Mobile.Elements.ContactOrContactPersonElement element = new Mobile.Elements.ContactOrContactPersonElement((ContactBase)contact);
            if (this is SelectContactOrContactPersonList)
            {
                element.Clicked += async (object sender, ClickedEventArgs e) =>
                {
                    // The click is marked handled before the container is notified, and only a
                    // SelectContactOrContactPersonContainer receives the selection.
                    e.Handled = true;

                    Mobile.Containers.IElementListContainer container = this.GetContainer();
                    if (container is Mobile.Containers.SelectContactOrContactPersonContainer)
                        await ((Mobile.Containers.SelectContactOrContactPersonContainer)container).RaiseContactOrContactPersonSelected(element.ContactOrContactPerson);
                };
            }
            return element;
        }

        protected override bool HasMoreElements
        {
            get
            {
                // True only when the last page filled completely: with a limit of 25, count 25 at
                // offset 0 allows another page, and count 40 at offset 25 does not.
                return this.count > 0 && this.pagingLimit > 0 && this.count == this.pagingOffset + this.pagingLimit;
            }
        }

        protected override async Task<List<IElement>> GetMoreElements()
        {            
            List<IElement> result = new List<IElement>();
            // The next window starts where the previous one ended, within the same pagingGuid
            // session created by Search.
            this.pagingOffset += this.pagingLimit;

            ContactsRequest request = new ContactsRequest() { 
                Kind = ContactsRequestKinds.Search, 
                SearchPattern = ZENREREX.Core.Text.Trim(this.searchPattern),
                PagingGuid = this.pagingGuid != Guid.Empty ? this.pagingGuid : (Guid?)null,
                PagingOffset = this.pagingOffset > 0 ? this.pagingOffset : (int?)null,
                PagingLimit = this.pagingLimit > 0 ? this.pagingLimit : (int?)null
            };

            ContactsResponse response = await Client.GetAsync(request);

            if (response.Contacts != null)
            {
                string index = "";
                // Finds the last header already shown, so a next page whose first contact has that
                // same index does not repeat the header.
                foreach (IElement element in this.Elements)
                    if (element is HeaderElement)
                        index = ((HeaderElement)element).Index;

                foreach (ContactForList contactElement in response.Contacts)
                {
                    string i = Global.StringToIndex(contactElement.Name);
                    if (i != index)
                    {
                        index = i;
                        result.Add(new HeaderElement(index, index));
                    }

                    // Rows appended by paging get the same picker click handler as the first page.
                    result.Add(this.NewContactElement(contactElement));

                    this.count++;
                }
            }

            // Only the new rows and any new index headers are returned; rows already shown are not
            // included.
            return result;
        }

        /// <summary>
        /// Synchronous server call; it is made from the search worker thread and from Dispose.
        /// </summary>
        private void RemovePaging()
        {
            if (this.pagingGuid != Guid.Empty)
            {
                ContactsResponse response = Client.Get(new ContactsRequest()
                {
                    Kind = ContactsRequestKinds.DeletePaging,
                    PagingGuid = this.pagingGuid
                });
                this.pagingGuid = Guid.Empty;
            }
        }

        protected override void Dispose(bool disposing)
        {
            this.RemovePaging();

            base.Dispose(disposing);
        }

        #endregion Elements        
    }
}
