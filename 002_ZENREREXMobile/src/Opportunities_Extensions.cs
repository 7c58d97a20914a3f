/*
 * Builds the options menu for a collection of opportunities, with only new-appointment and
 * new-task entries, each behind its feature switch. When picked, an entry gathers every
 * opportunity into a list of the matching linked-object interface and hands the whole set to one
 * call.
 */
using System;
using ZENREREX.Core;

namespace ZENREREX.Mobile
{
    public static class Opportunities_Extensions
    {
        public static Core.UI.OptionsMenu.Options GetOptions(this Opportunities opportunities)
        {
            var options = new Core.UI.OptionsMenu.Options();
            if (Features.AddAppointments)
            {
                options.Add(Localization.GetString("NewAppointment") + "...", async () =>
                {
                    var list = new System.Collections.Generic.List<IAppointmentLinkedObject>();
                    // Declaring the loop variable as OpportunityBase makes foreach cast each
                    // element, so an element of another type throws InvalidCastException when the
                    // entry is picked, not when the menu is built.
                    foreach (OpportunityBase opportunity in opportunities)
                    {
                        list.Add(opportunity);
                    }
                    await Appointment.New(list);
                });
            }

            if (Features.AddTasks)
            {
                options.Add(Localization.GetString("NewTask") + "...", async () =>
                {
                    var list = new System.Collections.Generic.List<ITaskLinkedObject>();
                    foreach (OpportunityBase opportunity in opportunities)
                    {
                        list.Add(opportunity);
                    }
                    await Complete.Task.New(list);
                });
            }

            return options;
        }
    }
}
