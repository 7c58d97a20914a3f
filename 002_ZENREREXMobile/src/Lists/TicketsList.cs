/*
 * Shows a paged list of tickets, either those of one contact or, without a contact, the MyTickets
 * kind, filtered by the Done flag. GetElements starts a fresh load at offset zero unless
 * doNotLoadData is set, keeps the returned tickets in memory, and turns each into a TicketElement
 * cached per ticket so rebuilds reuse elements. GetMoreElements fetches the next page by offset,
 * appends it, and rebuilds from memory through ReloadElementsWithoutLoadingData. AddTicket,
 * RefreshTicket and RemoveTicket edit the in-memory list and cache without a server call. Dispose
 * releases the server paging state through RemovePaging and drops the list and cache.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile.Lists
{
    public class TicketsList : ElementList
    {
        private Contact contact;

        /// <summary>
        /// Every request sends Active = !done, so true selects tickets that are not active.
        /// </summary>
        private bool done;

        private int pagingOffset = 0;
        /// <summary>
        /// Number of tickets received from the server across all pages. HasMoreElements compares it
        /// with offset plus limit.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Null before the first load and after Dispose. Every public method that edits or searches
        /// it returns early while it is null.
        /// </summary>
        private List<TicketBase> tickets = null;
        private bool doNotLoadData;


        public TicketsList() : this(null)
        {
        }


        public TicketsList(Contact contact)
        {
            this.contact = contact;
        }


        public Contact Contact
        {
            get
            {
                return this.contact;
            }
        }


        public bool Done
        {
            get
            {
                return this.done;
            }
            set
            {
                // Reloads only on a real change, since the request's Active filter depends on this
                // value.
                if (this.done != value)
                {
                    this.done = value;
                    base.ReloadElements(false, true, false, false);
                }
            }
        }


        private async Task ReloadElementsWithoutLoadingData()
        {
            this.doNotLoadData = true;
            try
            {
                await base.ReloadElements(false, false, true, true);
            }
            finally
            {
                this.doNotLoadData = false;
            }
        }


        protected override async Task<List<IElement>> GetElements()
        {
            if (!this.doNotLoadData)
            {
                // A full load restarts paging. An offset of 0 makes PagingOffset null in the
                // request, and count is rebuilt from this response alone.
                this.pagingOffset = 0;
                this.count = 0;
                this.tickets = null;
                TicketsResponse response = await Client.GetAsync<TicketsResponse>(new TicketsRequest()
                {
                    Kind = (this.contact != null) ? TicketsRequestKinds.Contact : TicketsRequestKinds.MyTickets,
                    Parent = (this.contact != null) ? this.contact.Guid : null,
                    Active = !this.done,
                    PagingGuid = (this.pagingGuid != Guid.Empty) ? this.pagingGuid : (Guid?)null,
                    PagingOffset = (this.pagingOffset > 0) ? this.pagingOffset : (int?)null,
                    PagingLimit = (this.pagingLimit > 0) ? this.pagingLimit : (int?)null
                });
                // A new cache on each server load keeps no elements for tickets that are no longer
                // returned.
                this.elementsCache = new Dictionary<object,IElement>();

                this.tickets = new List<TicketBase>();
                if (response.Tickets != null)
                {
                    foreach (var ticket in response.Tickets)
                    {
                        this.tickets.Add(ticket);
                        this.count++;
                    }
                }
            }

            var list = new List<IElement>();
            if (this.tickets != null)
            {
                var sortedList = new SortedList<string, IElement>();
                foreach (var ticket in this.tickets)
                {
                    Elements.TicketElement element;
                    IElement cacheElement;
                    // The cache is keyed by the ticket object, so a rebuild without a fetch reuses
                    // the same element instances.
                    if (!this.elementsCache.TryGetValue(ticket, out cacheElement))
                    {
                        element = new Elements.TicketElement(ticket);
                        this.elementsCache.Add(ticket, element);
                    }
                    else 
                        element = (Elements.TicketElement)cacheElement;
                    // The key starts with the ticket's text, so rows are ordered alphabetically by
                    // it. The ticket Guid and a fresh random Guid make every key unique, because
                    // SortedList.Add throws on a duplicate key.
                    sortedList.Add(ticket.ToString() + ticket.Guid.ToString() + Guid.NewGuid().ToString(), element);
                }

                foreach (var ticket in sortedList.Values)
                    list.Add(ticket);
            }
            // An empty result shows a single non-clickable information row instead of an empty
            // list.
            if (list.Count == 0)
                list.Add(new ImageLabelElement(Client.ImageFromName("Information"), Localization.GetString("NoEntriesAvailable"), Color.ForegroundGray) { Clickable = false });
            return list;
        }


        protected override bool HasMoreElements
        {
            get
            {
                // True only when the last page came back full. With a limit of 25, a first page of
                // 25 gives count 25 == 0 + 25. GetMoreElements then moves the offset to 25, and a
                // second page of 10 gives 35 ≠ 50, which stops paging.
                return ((this.count > 0) && (this.pagingLimit > 0) && (this.count == (this.pagingOffset + pagingLimit)));
            }
        }


        protected override async Task<List<IElement>> GetMoreElements()
        {
            // The offset advances before the request, so the first extra request asks from offset
            // 25 with the default limit.
            this.pagingOffset += this.pagingLimit;
            var response = await Client.GetAsync<TicketsResponse>(new TicketsRequest()
            {
                Kind = (this.contact != null) ? TicketsRequestKinds.Contact : TicketsRequestKinds.MyTickets,
                Parent = (this.contact != null) ? this.contact.Guid : null,
                Active = !this.done,
                PagingGuid = (this.pagingGuid != Guid.Empty) ? this.pagingGuid : (Guid?)null,
                PagingOffset = (this.pagingOffset > 0) ? this.pagingOffset : (int?)null,
                PagingLimit = (this.pagingLimit > 0) ? this.pagingLimit : (int?)null
            });

            if (response.Tickets != null)
            {
                foreach (var m in response.Tickets)
                {
                    this.tickets.Add(m);
                    this.count++;
                }
                await ReloadElementsWithoutLoadingData(); 
            }
            // New rows reach the display through the rebuild above rather than through this return
            // value. That rebuild also reuses cached elements for earlier tickets.
            return null;
        }


        public bool ContainsTicket(TicketBase ticket)
        {
            if (this.tickets == null)
                return false;
            // A ticket without a non-empty Guid never matches.
            if (ticket != null && ticket.Guid.HasValue && ticket.Guid.Value != Guid.Empty)
            {
                foreach (var x in this.tickets)
                    if (x.Guid == ticket.Guid)
                        return true;
            }
            return false;
        }


        public async Task AddTicket(TicketBase ticket)
        {
            if (this.tickets == null)
                return;
            if (ticket == null || !ticket.Guid.HasValue || ticket.Guid.Value == Guid.Empty)
                return;
            this.tickets.Add(ticket);
			await ReloadElementsWithoutLoadingData();
		}


		public async Task RefreshTicket(TicketBase ticket)
        {
            if (this.tickets == null)
                return;
			if (ticket != null && ticket.Guid.HasValue && ticket.Guid.Value != Guid.Empty)
			{
	            foreach (var x in this.tickets)
                {
		            if (x.Guid == ticket.Guid)
		            {
                        // Any active selection is ended before the list changes.
                        this.GetContainer().EndSelection();
		                // The loop is left by return right after this removal, so the enumerator
		                // never advances over the changed list. The old cache entry is dropped so
		                // the replacement gets a new element.
		                this.tickets.Remove(x);
						if (this.elementsCache.ContainsKey(x))
	                        this.elementsCache.Remove(x);
                        // The replacement is appended; display order still comes from the sort in
                        // GetElements.
                        this.tickets.Add(ticket);
	                    await ReloadElementsWithoutLoadingData();
	                    return;
		            }
				}
			}
		}


        public async Task RemoveTicket(TicketBase ticket)
        {
            if (ticket == null || !ticket.Guid.HasValue || ticket.Guid.Value == Guid.Empty)
                return;
            await RemoveTicket(ticket.Guid.Value);
        }


        public async Task RemoveTicket(Guid ticket)
        {
            if (this.tickets == null)
                return;
            if (ticket == Guid.Empty)
                return;
            // First the visible element whose ticket Guid matches is removed through the base
            // class, then the ticket and its cache entry. Each loop stops at its first match,
            // before the enumeration continues over a changed collection.
            foreach (var item in this.Elements)
            {
                if (item is Elements.TicketElement && ((Elements.TicketElement)(object)item).Ticket != null && ((Elements.TicketElement)(object)item).Ticket.Guid.GetValueOrDefault() == ticket)
                {
                    this.GetContainer().EndSelection();
                    await base.RemoveElementAsync(item);
                    break;
                }
            }
            foreach (var x in this.tickets)
            {
                if (x.Guid.GetValueOrDefault() == ticket)
                {
                    this.tickets.Remove(x);
                    if (this.elementsCache.ContainsKey(x))
                        this.elementsCache.Remove(x);
                    break;
                }
            }
        }


        /// <summary>
        /// Sent with every ticket request while non-empty. RemovePaging sends it once with
        /// PagingRemove and then sets it to Empty.
        /// </summary>
        private Guid pagingGuid = Guid.NewGuid();
        /// <summary>
        /// Page size, which is also the step by which GetMoreElements advances the offset.
        /// </summary>
        private int pagingLimit = 25;
        private Dictionary<object, IElement> elementsCache = new Dictionary<object, IElement>();


        private void RemovePaging()
        {
            if (this.pagingGuid != Guid.Empty)
            {
                // A synchronous Get, as Dispose cannot await. The response is not read.
                TicketsResponse response = ZENREREX.Mobile.Client.Get<TicketsResponse>(new TicketsRequest() { Kind = TicketsRequestKinds.PagingRemove, PagingGuid = this.pagingGuid });
                this.pagingGuid = Guid.Empty;
            }
        }


        protected override void Dispose(bool disposing)
        {
            // Paging is released before the list and cache are dropped. Afterwards the edit
            // methods return early because tickets is null.
            this.RemovePaging();
            this.tickets = null;
            this.elementsCache = null;
            base.Dispose(disposing);
        }
    }
}
