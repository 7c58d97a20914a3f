/*
 * Builds the options menu for a single campaign. Each entry is gated first by an application-wide
 * feature switch. Edit and delete are also gated by the campaign's own permission and a caller
 * flag, so one method serves screens that hide some actions. Entries are added in a fixed order:
 * edit, new reminder, new appointment, new task, delete.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using static ZENREREX.Core.UI.OptionsMenu;

namespace ZENREREX.Mobile
{
    public static class CampaignBase_Extensions
    {
        public static Options GetOptions(this CampaignBase campaign, bool includeDelete, bool includeEdit)
        {
            Options options = new Options();

            // Edit requires three things to be true: the feature switch, CanModify and
            // includeEdit. The new-item entries below ignore the campaign's permissions.
            if (Features.ModifyCampaigns == true)
            {
                if (campaign.CanModify == true)
                {
                    if (includeEdit == true)
                    {
                        options.Add(Core.Localization.GetString("Edit") + "...", async () =>
                        {
                            await campaign.Edit();
                        });
                    }
                }
            }

            if (Features.AddReminders == true)
            {
                options.Add(Core.Localization.GetString("NewReminder") + "...", async () =>
                {
                    await Reminder.New(campaign);
                });
            }

            if (Features.AddAppointments == true)
            {
                options.Add(Core.Localization.GetString("NewAppointment") + "...", async () =>
                {
                    await Appointment.New(campaign);
                });
            }

            if (Features.AddTasks == true)
            {
                options.Add(Core.Localization.GetString("NewTask") + "...", async () =>
                {
                    await Complete.Task.New(campaign);
                });
            }

            // Delete requires its feature switch, includeDelete and CanDelete. It is the only
            // entry here that passes two extra true arguments to Options.Add.
            if (Features.DeleteCampaigns == true)
            {
                if (includeDelete == true)
                {
                    if (campaign.CanDelete == true)
                    {
                        options.Add(Core.Localization.GetString("Delete") + "...", async () =>
                        {
                            await campaign.Delete();
                        }, true, true);
                    }
                }
            }

            return options;
        }
    }
}
