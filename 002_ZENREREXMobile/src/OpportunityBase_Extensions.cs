/*
 * Builds the options menu for a single opportunity. Every entry depends on a Features switch. Edit
 * and Delete further require the caller's include flag and the opportunity's own permission, so a
 * read-only opportunity, or a caller passing false, gets neither. Entries are added in a fixed
 * order: edit, reminder, appointment, task, project association, delete. Each action awaits its
 * operation on the opportunity only when the user picks it.
 */
using System;
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile
{
    public static class OpportunityBase_Extensions
    {
        public static Core.UI.OptionsMenu.Options GetOptions(this OpportunityBase opportunity, OpportunityGroupedList list, bool includeDelete, bool includeEdit)
        {
            var options = new Core.UI.OptionsMenu.Options();

            if (Features.ModifyOpportunities)
            {
                // Comparing with true means only an explicit true grants editing.
                if (opportunity.CanModify == true)
                {
                    if (includeEdit)
                    {
                        options.Add(Localization.GetString("Edit") + "...", async () =>
                        {
                            await opportunity.Edit();
                        });
                    }
                }
            }

            if (Features.AddReminders)
            {
                options.Add(Localization.GetString("NewReminder") + "...", async () =>
                {
                    await Reminder.New(opportunity);
                });
            }

            if (Features.AddAppointments)
            {
                options.Add(Localization.GetString("NewAppointment") + "...", async () =>
                {
                    await Appointment.New(opportunity);
                });
            }

            if (Features.AddTasks)
            {
                options.Add(Localization.GetString("NewTask") + "...", async () =>
                {
                    await Complete.Task.New(opportunity);
                });
            }

            if (Features.AddToProjects)
            {
                options.Add(Localization.GetString("AssociateProject") + "...", async () =>
                {
                    await Project.Add(opportunity);
                });
            }

            if (Features.DeleteOpportunities)
            {
                if (includeDelete)
                {
                    // The delete permission is read only after both the feature switch and the
                    // caller's flag allow deletion.
                    if (opportunity.CanDelete == true)
                    {
                        // Delete is the only entry passing the two extra true arguments to Add;
                        // the others use the two-argument form.
                        options.Add(Localization.GetString("Delete") + "...", async () =>
                        {
                            await opportunity.Delete();
                        }, true, true);
                    }
                }
            }

            return options;
        }
    }
}
