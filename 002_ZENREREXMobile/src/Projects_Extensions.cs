/*
 * Builds the options menu for a collection of projects, with only new-appointment and new-task
 * entries, each behind its feature switch. When picked, an entry copies every project into a list
 * of the linked-object interface the target call expects and passes the whole set at once.
 */
using System;
using ZENREREX.Core;

namespace ZENREREX.Mobile
{
    public static class Projects_Extensions
    {
        public static Core.UI.OptionsMenu.Options GetOptions(this Projects projects)
        {
            var options = new Core.UI.OptionsMenu.Options();
            if (Features.AddAppointments)
            {
                options.Add(Localization.GetString("NewAppointment") + "...", async () =>
                {
                    // The projects are enumerated when the entry is picked, not when the menu is
                    // built, so the list reflects the collection's contents at that moment.
                    var list = new System.Collections.Generic.List<IAppointmentLinkedObject>();
                    foreach (var project in projects)
                    {
                        list.Add(project);
                    }
                    await Appointment.New(list);
                });
            }

            if (Features.AddTasks)
            {
                options.Add(Localization.GetString("NewTask") + "...", async () =>
                {
                    var list = new System.Collections.Generic.List<ITaskLinkedObject>();
                    foreach (var project in projects)
                    {
                        list.Add(project);
                    }
                    await Complete.Task.New(list);
                });
            }

            return options;
        }
    }
}
