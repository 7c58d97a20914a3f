/*
 * Assembles the option menu for a single history entry in a fixed order: edit, show, new reminder,
 * appointment, task, associate project, delete. Each entry depends on a feature flag. Edit, show
 * and delete also depend on caller flags, which let other menus such as the history member menu
 * leave some of them out. Edit and delete also require the entry's own CanModify or CanDelete to
 * be exactly true.
 */
using System;
using System.Threading.Tasks;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Lists;
using Options = ZENREREX.Core.UI.OptionsMenu.Options;

using static ZENREREX.Core.Localization;
using static ZENREREX.Core.Text;
using static ZENREREX.Mobile.Global;

namespace ZENREREX.Mobile
{
    public static class HistoryEntryBase_Extensions
    {
        public static Options GetOptions(this HistoryEntryBase historyEntry, HistoryEntryGroupedList list, bool includeShowHistoryEntry = true, bool includeDelete = true, bool includeEdit = true)
        {
            Options options = new Options();
            if (Features.ModifyHistoryEntries)
            {
                if (includeEdit)
                {
                    // CanModify is compared with true, so a null value hides the edit entry.
                    if (historyEntry.CanModify == true)
                        options.Add(GetString("Edit") + "...", async () =>
                        {
                            await historyEntry.Edit();
                        });
                }
            }
            if (Features.ShowHistoryEntries)
            {
                if (includeShowHistoryEntry)
                {
                    // The show entry appears only when the entry has a message or a document
                    // attached.
                    if (historyEntry.Message != null || historyEntry.Document != null)
                        options.Add(GetString("HistoryEntry") + "...", async () =>
                        {
                            await historyEntry.Show();
                        });
                }
            }
            if (Features.AddReminders)
                options.Add(GetString("NewReminder") + "...", async () =>
                {
                    // Reminder, appointment, task and project entries depend only on their feature
                    // flags and receive the entry itself as the linked object.
                    await Reminder.New(historyEntry);
                });
            if (Features.AddAppointments)
                options.Add(GetString("NewAppointment") + "...", async () =>
                {
                    await Appointment.New(historyEntry);
                });
            if (Features.AddTasks)
                options.Add(GetString("NewTask") + "...", async () =>
                {
                    await Complete.Task.New(historyEntry);
                });
            if (Features.AddToProjects)
                options.Add(GetString("AssociateProject") + "...", async () =>
                {
                    await Project.Add(historyEntry);
                });
            if (Features.DeleteHistoryEntries)
            {
                if (includeDelete)
                {
                    // Like edit, a null CanDelete hides the delete entry; it is the only entry
                    // added with the two extra true arguments.
                    if (historyEntry.CanDelete == true)
                        options.Add(GetString("Delete") + "...", async () =>
                        {
                            await historyEntry.Delete();
                        }, true, true);
                }
            }
            return options;
        }
    }
}
