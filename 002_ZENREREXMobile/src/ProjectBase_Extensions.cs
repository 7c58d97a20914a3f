/*
 * Builds the options menu for a single project. Unlike the offer, opportunity and order menus, it
 * has no project-association entry. Edit and Delete need their feature switch, the caller's
 * include flag and the project's own permission. Reminder, appointment and task need only their
 * switch. Entries are added in the order edit, reminder, appointment, task, delete, and each
 * action runs only when picked.
 */
using System;
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile
{
    public static class ProjectBase_Extensions
    {
        public static Core.UI.OptionsMenu.Options GetOptions(this ProjectBase project, ProjectGroupedList list, bool includeDelete, bool includeEdit)
        {
            var options = new Core.UI.OptionsMenu.Options();

            if (Features.ModifyProjects)
            {
                // Comparing with true means only an explicit true grants editing.
                if (project.CanModify == true)
                {
                    if (includeEdit)
                    {
                        options.Add(Localization.GetString("Edit") + "...", async () =>
                        {
                            await project.Edit();
                        });
                    }
                }
            }

            if (Features.AddReminders)
            {
                options.Add(Localization.GetString("NewReminder") + "...", async () =>
                {
                    await Reminder.New(project);
                });
            }

            if (Features.AddAppointments)
            {
                options.Add(Localization.GetString("NewAppointment") + "...", async () =>
                {
                    await Appointment.New(project);
                });
            }

            if (Features.AddTasks)
            {
                options.Add(Localization.GetString("NewTask") + "...", async () =>
                {
                    await Complete.Task.New(project);
                });
            }

            if (Features.DeleteProjects)
            {
                if (includeDelete)
                {
                    // The delete permission is read only after both the feature switch and the
                    // caller's flag allow deletion.
                    if (project.CanDelete == true)
                    {
                        // Delete is the only entry that passes the two extra true arguments to
                        // Add.
                        options.Add(Localization.GetString("Delete") + "...", async () =>
                        {
                            await project.Delete();
                        }, true, true);
                    }
                }
            }

            return options;
        }
    }
}
