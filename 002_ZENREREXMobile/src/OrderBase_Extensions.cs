/*
 * Builds the options menu for a single order. Every entry depends on a Features switch. Edit and
 * Delete also need the caller's include flag and the order's own permission, so a read-only order,
 * or a caller passing false, gets neither. Entries are added in a fixed order: edit, reminder,
 * appointment, task, project association, delete. Each action awaits its operation on the order
 * only when the user picks it.
 */
using System;
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile
{
    public static class OrderBase_Extensions
    {
        public static Core.UI.OptionsMenu.Options GetOptions(this OrderBase order, OrderGroupedList list, bool includeDelete, bool includeEdit)
        {
            var options = new Core.UI.OptionsMenu.Options();

            if (Features.ModifyOrders)
            {
                // Comparing with true means only an explicit true grants editing.
                if (order.CanModify == true)
                {
                    if (includeEdit)
                    {
                        options.Add(Localization.GetString("Edit") + "...", async () =>
                        {
                            await order.Edit();
                        });
                    }
                }
            }

            if (Features.AddReminders)
            {
                options.Add(Localization.GetString("NewReminder") + "...", async () =>
                {
                    await Reminder.New(order);
                });
            }

            if (Features.AddAppointments)
            {
                options.Add(Localization.GetString("NewAppointment") + "...", async () =>
                {
                    await Appointment.New(order);
                });
            }

            if (Features.AddTasks)
            {
                options.Add(Localization.GetString("NewTask") + "...", async () =>
                {
                    await Complete.Task.New(order);
                });
            }

            if (Features.AddToProjects)
            {
                options.Add(Localization.GetString("AssociateProject") + "...", async () =>
                {
                    await Project.Add(order);
                });
            }

            if (Features.DeleteOrders)
            {
                if (includeDelete)
                {
                    // The delete permission is read only after the feature switch and the caller's
                    // flag both allow deletion.
                    if (order.CanDelete == true)
                    {
                        // Delete is the only entry that passes the two extra true arguments to
                        // Add; the others use the two-argument form.
                        options.Add(Localization.GetString("Delete") + "...", async () =>
                        {
                            await order.Delete();
                        }, true, true);
                    }
                }
            }

            return options;
        }
    }
}
