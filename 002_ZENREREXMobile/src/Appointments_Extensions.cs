/*
 * Builds the bulk options menu for a set of appointments. It offers either mark as done or mark as
 * not done, never both. The choice comes from one pass over the collection. When a list is
 * supplied, the chosen action wraps its server call in the list's update mode.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile
{
   public static class Appointments_Extensions
    {
        /// <summary>
        /// list may be null. The menu stays empty when the ModifyAppointments feature is off or any
        /// appointment fails the permission check below.
        /// </summary>
        public static Options GetOptions(this Appointments appointments, Core.UI.ElementList list)
        {
            Options options = new Options();

            if (Features.ModifyAppointments == true)
            {
                bool includeMarkAsDone = true;
                bool includeMarkAsNotDone = true;

                foreach (AppointmentBase appointment in appointments)
                {
                    // One appointment that the user can neither modify nor is affected by removes
                    // both options. The loop stops there because the done flag no longer matters.
                    if (appointment.CanModify != true && appointment.IsAffectedUser != true)
                    {
                        includeMarkAsDone = false;
                        break;
                    }

                    // includeMarkAsNotDone stays true only if every appointment is done. Example:
                    // three appointments with one still open give MarkAsDone; all three done give
                    // MarkAsNotDone. An empty collection keeps both flags true and so offers
                    // MarkAsNotDone.
                    if (appointment.Done != true)
                    {
                        includeMarkAsNotDone = false;
                    }
                }

                if (includeMarkAsDone == true)
                {
                    if (includeMarkAsNotDone == false)
                    {
                        options.Add(Core.Localization.GetString("MarkAsDone"), async () =>
                        {
                            if (list != null)
                            {
                                // Entering update mode here and leaving it in the finally block
                                // means the list leaves update mode even if the marking call
                                // throws.
                                list.BeginUpdates();
                            }

                            try
                            {
                                await appointments.MarkAsDone();
                            }
                            finally
                            {
                                if (list != null)
                                {
                                    list.EndUpdates();
                                }
                            }
                        });
                    }
                    else
                    {
                        options.Add(Core.Localization.GetString("MarkAsNotDone"), async () =>
                        {
                            if (list != null)
                            {
                                list.BeginUpdates();
                            }

                            try
                            {
                                await appointments.MarkAsNotDone();
                            }
                            finally
                            {
                                if (list != null)
                                {
                                    list.EndUpdates();
                                }
                            }

                        });
                    }
                }
            }

            return options;
        }
    }
}
