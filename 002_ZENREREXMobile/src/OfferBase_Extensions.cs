/*
 * Builds the options menu for a single offer. Every entry depends on a Features switch. Edit and
 * Delete also need the caller's include flag and the offer's own permission, so a read-only offer,
 * or a caller passing false, gets neither of them. Entries are added in a fixed order: edit,
 * reminder, appointment, task, project association, delete. The menu receives them in that order,
 * and each entry's action runs its awaited operation only when the user picks it.
 */
using System;
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile
{
    public static class OfferBase_Extensions
    {
        public static Core.UI.OptionsMenu.Options GetOptions(this OfferBase offer, OfferGroupedList list, bool includeDelete, bool includeEdit)
        {
            var options = new Core.UI.OptionsMenu.Options();

            if (Features.ModifyOffers)
            {
                // Comparing with true, instead of testing the value on its own, means only an
                // explicit true grants editing.
                if (offer.CanModify == true)
                {
                    if (includeEdit)
                    {
                        options.Add(Localization.GetString("Edit") + "...", async () =>
                        {
                            await offer.Edit();
                        });
                    }
                }
            }

            if (Features.AddReminders)
            {
                options.Add(Localization.GetString("NewReminder") + "...", async () =>
                {
                    await Reminder.New(offer);
                });
            }

            if (Features.AddAppointments)
            {
                options.Add(Localization.GetString("NewAppointment") + "...", async () =>
                {
                    await Appointment.New(offer);
                });
            }

            if (Features.AddTasks)
            {
                options.Add(Localization.GetString("NewTask") + "...", async () =>
                {
                    await Complete.Task.New(offer);
                });
            }

            if (Features.AddToProjects)
            {
                options.Add(Localization.GetString("AssociateProject") + "...", async () =>
                {
                    await Project.Add(offer);
                });
            }

            if (Features.DeleteOffers)
            {
                if (includeDelete)
                {
                    // The delete permission is checked last, after the feature switch and the
                    // caller's flag, so it is only read when deletion is allowed at all.
                    if (offer.CanDelete == true)
                    {
                        // Delete is the only entry that passes the two extra true arguments to
                        // Add; every other entry uses the two-argument form.
                        options.Add(Localization.GetString("Delete") + "...", async () =>
                        {
                            await offer.Delete();
                        }, true, true);
                    }
                }
            }

            return options;
        }
    }
}
