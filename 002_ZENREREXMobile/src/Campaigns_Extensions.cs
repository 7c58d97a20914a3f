/*
 * Builds the bulk options menu for several selected campaigns, offering a new appointment or task
 * linked to all of them. The linked-object lists are built inside the handlers. They therefore
 * reflect the collection's contents at tap time, not when the menu was created.
 */
using System.Collections.Generic;
using Android.Content;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Lists;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile
{
   public static class Campaigns_Extensions
    {
        public static Options GetOptions(this Campaigns campaigns)
        {
            Options options = new Options();

            if (Features.AddAppointments == true)
            {
                options.Add(Core.Localization.GetString("NewAppointment") + "...", async () =>
                {
                    List<IAppointmentLinkedObject> iAppointmentLinkedObjects = new List<IAppointmentLinkedObject>();

                    foreach (CampaignBase campaign in campaigns)
                    {
                        // The explicit cast throws InvalidCastException for any campaign that does
                        // not implement IAppointmentLinkedObject. That ends the handler before
                        // Appointment.New runs.
                        iAppointmentLinkedObjects.Add((IAppointmentLinkedObject)campaign);
                    }

                    await Appointment.New(iAppointmentLinkedObjects);
                });
            }

            if (Features.AddTasks == true)
            {
                options.Add(Core.Localization.GetString("NewTask") + "...", async () =>
                {
                    List<ITaskLinkedObject> iTaskLinkedObjects = new List<ITaskLinkedObject>();

                    foreach (CampaignBase campaign in campaigns)
                    {
                        // The same cast rule applies here with ITaskLinkedObject.
                        iTaskLinkedObjects.Add((ITaskLinkedObject)campaign);
                    }

                    await Complete.Task.New(iTaskLinkedObjects);
                });
            }

            return options;
        }
    }
}
