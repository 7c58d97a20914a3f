/*
 * Builds the options menu for a collection of orders, with only new-appointment and new-task
 * entries, each behind its feature switch. When picked, an entry copies every order into a list of
 * the linked-object interface the target expects and passes the whole set in one call.
 */
using System;
using ZENREREX.Core;

namespace ZENREREX.Mobile
{
    public static class Orders_Extensions
    {
        public static Core.UI.OptionsMenu.Options GetOptions(this Orders orders)
        {
            var options = new Core.UI.OptionsMenu.Options();
            if (Features.AddAppointments)
            {
                options.Add(Localization.GetString("NewAppointment") + "...", async () =>
                {
                    // The orders are enumerated at pick time, not at menu-build time, so later
                    // changes to the collection are included.
                    var list = new System.Collections.Generic.List<IAppointmentLinkedObject>();
                    foreach (var order in orders)
                    {
                        list.Add(order);
                    }
                    await Appointment.New(list);
                });
            }

            if (Features.AddTasks)
            {
                options.Add(Localization.GetString("NewTask") + "...", async () =>
                {
                    var list = new System.Collections.Generic.List<ITaskLinkedObject>();
                    foreach (var order in orders)
                    {
                        list.Add(order);
                    }
                    await Complete.Task.New(list);
                });
            }

            return options;
        }
    }
}
