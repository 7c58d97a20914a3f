/*
 * Shows the reminders of one contact or contact person as a list grouped under day headers,
 * fetching them from the server ten at a time within a server paging session identified by
 * pagingGuid. GetElements loads the first page into the reminders field and then builds the day
 * groups from that field. GetMoreElements, AddReminder and RefreshReminder change the field and
 * rebuild through ReloadElementsWithoutLoadingData, whose doNotLoadData flag makes GetElements
 * skip the server. Rebuilds reuse row and header elements through elementsCache, and Dispose asks
 * the server to delete the paging session.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using ServiceStack.ServiceHost;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using System.Resources;

namespace ZENREREX.Mobile.Lists
{
    public class RemindersList : ElementList
    {
        #region Properties

        private ContactOrContactPerson contactOrContactPerson;
        public ContactOrContactPerson ContactOrContactPerson { get { return this.contactOrContactPerson; } }

        // Paging

        Guid pagingGuid = Guid.NewGuid();
        /// <summary>
        /// Offset of the most recently requested page; reset to 0 on a full load and advanced by
        /// pagingLimit before each further page.
        /// </summary>
        private int pagingOffset;
        private int pagingLimit = 10;

        /// <summary>
        /// Number of reminders received from the server (locally added ones are not counted);
        /// HasMoreElements compares it with the paging window.
        /// </summary>
        private int count;

        #endregion Properties

        #region Constructor

        public RemindersList(ContactOrContactPerson contactOrContactPerson)            
        {
            this.contactOrContactPerson = contactOrContactPerson;
        }

        #endregion Constructor

        #region Elements

        /// <summary>
        /// Holds two kinds of keys, ReminderBase objects for rows and DateTime days for headers, so
        /// a rebuild reuses existing elements instead of creating new ones.
        /// </summary>
        Dictionary<object, IElement> elementsCache = new Dictionary<object, IElement>();

        protected override async Task<List<IElement>> GetElements()
        {
            // During ReloadElementsWithoutLoadingData this block is skipped and the list is
            // rebuilt only from the reminders already held.
            if (!this.doNotLoadData)
            {
                this.pagingOffset = 0;
                this.count = 0;
                this.reminders = null;                

                // First page: pagingOffset is 0, so PagingOffset is sent as null, and PagingLimit
                // is 10.
                RemindersRequest request = new RemindersRequest()
                {
                    Kind = RemindersRequestKinds.Paging,
                    Parent = this.contactOrContactPerson.Guid,
                    PagingGuid = this.pagingGuid != Guid.Empty ? this.pagingGuid : (Guid?)null,
                    PagingOffset = this.pagingOffset > 0 ? this.pagingOffset : (int?)null,
                    PagingLimit = this.pagingLimit > 0 ? this.pagingLimit : (int?)null
                };

                RemindersResponse response = await Client.GetAsync(request);
                // A fresh load drops all cached elements, so rows and headers are built anew for
                // the new reminder objects.
                this.elementsCache = new Dictionary<object, IElement>();
                this.reminders = new List<ReminderBase>();                                
                if (response.Reminders != null)
                {
                    foreach (ReminderForList reminder in response.Reminders)
                    {
                        this.reminders.Add(reminder);
                        this.count++;
                    }
                }
            }

            // Days are ordered ascending by date; within a day, rows are ordered by their string
            // key.
            SortedDictionary<DateTime, SortedList<string, IElement>> days = new SortedDictionary<DateTime, SortedList<string, IElement>>();
            if (this.reminders != null)
            {
                SortedList<string, IElement> reminders = null;                              

                foreach (ReminderBase reminder in this.reminders)
                {
                    DateTime date;
                    // Reminders without a date are grouped under today, which is why today's
                    // header later gets the "without date" suffix.
                    if (reminder.DateTime != null && reminder.HasDate)
                        date = reminder.DateTime.Value.Date;
                    else
                        date = DateTime.Now.Date;

                    // TryGetValue sets reminders to null when the day is missing, so the value
                    // left by the previous iteration cannot leak into this check.
                    days.TryGetValue(date, out reminders);
                    if (reminders == null)
                    {
                        reminders = new SortedList<string, IElement>();
                        days.Add(date, reminders);
                    }

                    ReminderElement element;
                    IElement cachedElement;
                    if (!this.elementsCache.TryGetValue(reminder, out cachedElement))
                    {
                        element = new ReminderElement(reminder);
                        this.elementsCache.Add(reminder, element);
                    }
                    else
                        element = (ReminderElement)cachedElement;

                    // SortedList.Add throws on a duplicate key, so a new Guid is appended to keep
                    // keys unique. Two reminders with identical text and Guid still get two rows,
                    // while ordering still follows the reminder text first.
                    reminders.Add(reminder.ToString(true) + reminder.Guid.ToString() + Guid.NewGuid().ToString(), element);
                }             
            }

            List<IElement> elements = new List<IElement>();
            foreach (DateTime day in days.Keys)
            {
                string dayString = Global.DateToString(day, true, true);
                if (day.Date == DateTime.Now.Date)
                    dayString += " / " + LocalizedStrings.WithoutDateLower;

                HeaderElement header;
                IElement cachedHeader;
                // A cached header is reused as is, so the dayString computed above only takes
                // effect the first time a day is seen after a fresh load.
                if (!this.elementsCache.TryGetValue(day, out cachedHeader))
                {
                    header = new HeaderElement(dayString, default(HeaderElement.SpecialIndexes));
                    this.elementsCache.Add(day, header);
                }
                else
                    header = (HeaderElement)cachedHeader;

                elements.Add(header);

                SortedList<string, IElement> reminders = days[day];
                foreach (IElement reminder in reminders.Values)
                    elements.Add(reminder);
            }

            // With no reminders, a single non-clickable information row stands in for the list.
            if (elements.Count == 0)
            {
                elements.Add(new ImageLabelElement(
                    Client.ImageFromName("Information"),
                    ZENREREX.Core.Localization.GetString("NoEntriesAvailable"),
                    Color.ForegroundGray)
                {
                    Clickable = false
                });
            }

            return elements;
        }

        protected override bool HasMoreElements
        {
            get
            {
                // True only when the last page came back full. With a limit of 10: offset 0 and
                // count 10 gives true, count 7 gives false; after one more page, offset 10 and
                // count 20 gives true.
                return this.count > 0 && this.pagingLimit > 0 && this.count == this.pagingOffset + this.pagingLimit;
            }
        }

        protected override async Task<List<IElement>> GetMoreElements()
        {                        
            // The offset is advanced before the request. If the server returns nothing, count no
            // longer equals offset plus limit, so HasMoreElements turns false.
            this.pagingOffset += this.pagingLimit;

            RemindersRequest request = new RemindersRequest()
            {
                Kind = RemindersRequestKinds.Paging,
                Parent = this.contactOrContactPerson.Guid,
                PagingGuid = this.pagingGuid != Guid.Empty ? this.pagingGuid : (Guid?)null,
                PagingOffset = this.pagingOffset > 0 ? this.pagingOffset : (int?)null,
                PagingLimit = this.pagingLimit > 0 ? this.pagingLimit : (int?)null
            };
            RemindersResponse response = await Client.GetAsync(request);                        
            if (response.Reminders != null && response.Reminders.Count > 0)
            {
                foreach (ReminderForList reminder in response.Reminders)
                {
                    this.reminders.Add(reminder);
                    this.count++;
                }

                // New reminders are appended and the whole grouped list is rebuilt, so they land
                // under their proper day headers rather than at the end.
                await this.ReloadElementsWithoutLoadingData();
            }

            // The new rows reach the list through the reload above, not through this return value.
            return null;
        }

        #endregion Elements        

        #region Reminders

        private List<ReminderBase> reminders;

        /// <summary>
        /// Matches by Guid, not by reference; returns false before the first load and for a
        /// reminder with no Guid.
        /// </summary>
        public bool ContainsReminder(ReminderBase reminder)
        {
            if (this.reminders == null)
                return false;

            if (reminder == null || reminder.Guid == null || reminder.Guid == Guid.Empty)
                return false;

            foreach (ReminderBase r in this.reminders)
                if (r.Guid == reminder.Guid)
                    return true;

            return false;
        }

        /// <summary>
        /// Ignored before the first load, when reminders is still null; the rebuild places the
        /// reminder under its day.
        /// </summary>
        public async Task AddReminder(ReminderBase reminder)
        {
            if (this.reminders == null)
                return;

            if (reminder == null || reminder.Guid == null || reminder.Guid == Guid.Empty)
                return;

            this.reminders.Add(reminder);

            await this.ReloadElementsWithoutLoadingData();
        }        

        public async Task RefreshReminder(ReminderBase reminder)
        {
            if (this.reminders == null)
                return;

            if (reminder == null || reminder.Guid == null || reminder.Guid == Guid.Empty)
                return;

            // Replaces only the first reminder with the same Guid. Its cache entry is removed, so
            // a new element is built from the new object. Returning right after the change avoids
            // continuing a foreach over a list that has just been modified, which would throw.
            foreach (ReminderBase r in this.reminders)
                if (r.Guid == reminder.Guid)
                {
                    this.GetContainer().EndSelection();
                    this.reminders.Remove(r);
                    if (this.elementsCache.ContainsKey(r))
                        this.elementsCache.Remove(r);
                    this.reminders.Add(reminder);

                    await this.ReloadElementsWithoutLoadingData();

                    return;
                }
        }

        public async Task RemoveReminder(ReminderBase reminder)
        {
            if (reminder == null || reminder.Guid == null || reminder.Guid == Guid.Empty)
                return;

            await this.RemoveReminder(reminder.Guid.Value);
        }

        /// <summary>
        /// Removes the visible row directly through RemoveElementAsync instead of rebuilding, then
        /// drops the reminder and its cached element. The day header stays even if its group
        /// becomes empty.
        /// </summary>
        public async Task RemoveReminder(Guid reminder)
        {
            if (this.reminders == null)
                return;

            if (reminder == Guid.Empty)
                return;

            foreach (IElement e in this.Elements)
                if (e is ReminderElement && ((ReminderElement)e).Reminder != null)
                {
                    Guid? g = ((ReminderElement)e).Reminder.Guid;
                    if (g != null && g == reminder)
                    {
                        this.GetContainer().EndSelection();
                        await this.RemoveElementAsync(e);

                        break;
                    }
                }


            // The break after Remove stops enumeration of the modified list.
            foreach (ReminderBase r in this.reminders)
                if (r.Guid == reminder)
                {
                    this.reminders.Remove(r);
                    if (this.elementsCache.ContainsKey(r))
                        this.elementsCache.Remove(r);

                    break;
                }                              
        }       

        #endregion Reminders

        #region Cleanup        

        /// <summary>
        /// Synchronous server call that deletes the paging session. Clearing pagingGuid makes a
        /// second call do nothing, and later requests would send a null PagingGuid.
        /// </summary>
        private void RemovePaging()
        {
            if (this.pagingGuid != Guid.Empty)
            {
                RemindersResponse response = Client.Get(new RemindersRequest()
                {
                    Kind = RemindersRequestKinds.DeletePaging,
                    PagingGuid = this.pagingGuid
                });
                this.pagingGuid = Guid.Empty;
            }
        }

        /// <summary>
        /// The paging session is deleted before the base class is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.RemovePaging();
            this.reminders = null;
            this.elementsCache = null;

            base.Dispose(disposing);
        }

        #endregion Cleanup

        #region ReloadElements

        private bool doNotLoadData;
        /// <summary>
        /// The finally block resets doNotLoadData even if the reload throws, so later loads reach
        /// the server again.
        /// </summary>
        private async Task ReloadElementsWithoutLoadingData()
        {
            this.doNotLoadData = true;
            try
            {
                await this.ReloadElements(false, false, true, true);
            }
            finally
            {
                this.doNotLoadData = false;
            }
        }

        #endregion ReloadElements
    }
}
