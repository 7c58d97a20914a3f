/*
 * Builds the options menu for a whole collection of offers, with only two entries: a new
 * appointment and a new task, each behind its feature switch. Each action copies the offers into a
 * list typed as the linked-object interface the target call expects, then passes the whole set in
 * one call.
 */
using System;
using ZENREREX.Core;

namespace ZENREREX.Mobile
{
    public static class Offers_Extensions
    {
        public static Core.UI.OptionsMenu.Options GetOptions(this Offers offers)
        {
            var options = new Core.UI.OptionsMenu.Options();
            if (Features.AddAppointments)
            {
                options.Add(Localization.GetString("NewAppointment") + "...", async () =>
                {
                    // The offers are enumerated when the entry is picked, not when the menu is
                    // built, so the list reflects the collection's contents at that moment.
                    var list = new System.Collections.Generic.List<IAppointmentLinkedObject>();
                    foreach (var offer in offers)
                    {
                        list.Add(offer);
                    }
                    await Appointment.New(list);
                });
            }

            if (Features.AddTasks)
            {
                options.Add(Localization.GetString("NewTask") + "...", async () =>
                {
                    var list = new System.Collections.Generic.List<ITaskLinkedObject>();
                    foreach (var offer in offers)
                    {
                        list.Add(offer);
                    }
                    await Complete.Task.New(list);
                });
            }

            return options;
        }
    }
}
