/*
 * Full history entry with user, contact, contact person and notes. Its static New passes a contact
 * to the NewHistoryEntry handler and does nothing when none is set.
 */
using ZENREREX.Core;
using System;
using System.Threading.Tasks;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile
{
    public class HistoryEntry : HistoryEntryBase
    {
        public delegate Task NewHistoryEntryEventHandler(ContactBase contactOrContactPerson);

        /// <summary>
        /// A plain static delegate field, not an event, so assigning it replaces any handler set
        /// before.
        /// </summary>
        public static NewHistoryEntryEventHandler NewHistoryEntry;
        public static async Task New(ContactBase contactOrContactPerson)
        {
            if (NewHistoryEntry is { })
                await NewHistoryEntry(contactOrContactPerson);
        }

        [Association]
        public UserBase User { get; set; }

        [Association]
        public ContactForList Contact { get; set; }

        [Association]
        public ContactPerson ContactPerson { get; set; }

        public string Notes { get; set; }

        public void LinkSubEntries()
        {
        }
    }
}
