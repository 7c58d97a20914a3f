/*
 * Builds the option menu for a history member by reusing the GetOptions of whichever linked object
 * it carries. Each check that finds a non-null object replaces the earlier result, and none of the
 * calls pass a list. The chosen options are then copied into a fresh Options object; if no object
 * is set, an empty menu is returned.
 */
using System.Threading.Tasks;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;
using Options = ZENREREX.Core.UI.OptionsMenu.Options;

using static ZENREREX.Core.Localization;

namespace ZENREREX.Mobile
{
    public static class HistoryMember_Extensions
    {
        public static Options GetOptions(this HistoryMember historyMember, Container container)
        {
            var options = new Options();

            // options2 stays null until a linked object is found, and the copy below is skipped in
            // that case.
            Options options2 = null;
            if (historyMember.HistoryEntry != null)
                options2 = historyMember.HistoryEntry.GetOptions(null, includeDelete: false);
            // The checks are not exclusive: if several objects are set, the last non-null one in
            // this order wins. For example, with both Task and Ticket set, only the ticket's
            // options are used.
            if (historyMember.Appointment != null)
                options2 = historyMember.Appointment.GetOptions(null, false, false, true);
            if (historyMember.Document != null)
                options2 = historyMember.Document.GetOptions(container, null, null, true, false, false, false);
            if (historyMember.Message != null)
                options2 = historyMember.Message.GetOptions(null, null, false, false, false);
            // From here on, the named arguments turn off edit and delete for each linked object.
            if (historyMember.Opportunity != null)
                options2 = historyMember.Opportunity.GetOptions(null, includeEdit: false, includeDelete: false);
            if (historyMember.Offer != null)
                options2 = historyMember.Offer.GetOptions(null, includeEdit: false, includeDelete: false);
            if (historyMember.Order != null)
                options2 = historyMember.Order.GetOptions(null, includeEdit: false, includeDelete: false);
            if (historyMember.Project != null)
                options2 = historyMember.Project.GetOptions(null, includeEdit: false, includeDelete: false);
            if (historyMember.Reminder != null)
                options2 = historyMember.Reminder.GetOptions(null, includeEdit: false, includeDelete: false);
            if (historyMember.Task != null)
                options2 = historyMember.Task.GetOptions(null, null, false, false, false);
            if (historyMember.Ticket != null)
                options2 = historyMember.Ticket.GetOptions(null, includeEdit: false, includeDelete: false);

            if (options2 != null)
            {
                // Each item is added one by one into the new collection rather than returning
                // options2 itself.
                foreach (var item in options2)
                    options.Add(item);
            }

            return options;
        }
    }
}
