/*
 * List-row form of a history entry that adds from/to text, read and attachment flags, priority and
 * a preview.
 */
namespace ZENREREX.Mobile
{
    public class HistoryEntryForList: HistoryEntryBase, IHistoryEntryForList
    {
        public string FromTo { get; set; }

        public bool? Read { get; set; }

        public bool? HasAttachments { get; set; }

        public MessagePriorities? Priority { get; set; }

        public string Preview { get; set; }
    }
}
