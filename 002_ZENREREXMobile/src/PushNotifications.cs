/*
 * Handles an incoming push notification made of an optional text and an optional data payload. A
 * non-blank text is shown in a dialog first, and when data is present the dialog offers a Show
 * button that processes it. The data string starts with a two-character prefix naming the object
 * kind, followed by a guid. The matching container is opened on the UI thread without waiting for
 * it.
 */
using System;

using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile
{
    public static class PushNotifications
    {
        /// <summary>
        /// With a non-blank message and data, the dialog shows OK/Cancel with a "Show" label, and
        /// the data is processed only after OK. With no data it is a plain OK dialog. A blank or
        /// null message processes the data straight away. The continuation runs on the caller's
        /// synchronization context, so the caller's thread needs one.
        /// </summary>
        public static void Process(string message, string data)
        {
            if (message != null && Text.Trim(message).Length > 0)
                MessageDialog.Show(message, data != null ? MessageDialog.DialogButtons.OkCancel : MessageDialog.DialogButtons.Ok, data != null ? Localization.GetString("Show") : null).ContinueWith(task => { if (task.Result == MessageDialog.DialogResult.Ok && data != null) ProcessData(data); }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            else
                ProcessData(data);
        }

        internal static void ProcessData(string data)
        {
            // Numbered log steps trace how far processing got.
            Logging.Log("PushNotifications.ProcessData: 1: " + (data != null ? data : "null"), true);
            if (data == null)
            {
                Logging.Log("PushNotifications.ProcessData: 1a*", true);
                return;
            }
            else
            {
                Logging.Log("PushNotifications.ProcessData: 2", true);
                // Payload format is prefix plus guid: "R:" followed by a guid gives Substring(2)
                // as that guid. A text after the prefix that is not a guid makes the Guid
                // constructor throw. The prefixes are distinct, so at most one branch matches even
                // though these are separate ifs.
                if (data.StartsWith("R:"))
                {
                    Logging.Log("PushNotifications.ProcessData: 2a", true);
                    Reminder reminder = new Reminder() { Guid = new Guid(data.Substring(2)) };
                    Logging.Log("PushNotifications.ProcessData: 2b", true);
#pragma warning disable CS4014
                    // The task from RunOnUIThread is deliberately not awaited, with the compiler
                    // warning suppressed, so this method returns before the container is shown.
                    App.RunOnUIThread(async () =>
                    {
                        Logging.Log("PushNotifications.ProcessData: 2b1", true);
                        Containers.ReminderContainer container = new Containers.ReminderContainer(reminder);
                        Logging.Log("PushNotifications.ProcessData: 2b2", true);
                        await container.Show();
                    });
#pragma warning restore CS4014
                    Logging.Log("PushNotifications.ProcessData: 2c", true);
                }

                Logging.Log("PushNotifications.ProcessData: 3", true);
                if (data.StartsWith("A:"))
                {
                    // Only the guid is set on the new object, and the container receives just that
                    // object.
                    Appointment appointment = new Appointment() { Guid = new Guid(data.Substring(2)) };
#pragma warning disable CS4014
                    App.RunOnUIThread(async () =>
                    {
                        Containers.AppointmentContainer container = new Containers.AppointmentContainer(appointment);
                        await container.Show();
                    });
#pragma warning restore CS4014
                }

                Logging.Log("PushNotifications.ProcessData: 4", true);
                // Five different prefixes all open the same message container.
                if (data.StartsWith("E:") || data.StartsWith("S:") || data.StartsWith("F:") || data.StartsWith("C:") || data.StartsWith("N:"))
                {
                    Logging.Log("PushNotifications.ProcessData: 4a", true);
                    Message message = new Message() { Guid = new Guid(data.Substring(2)) };
                    Logging.Log("PushNotifications.ProcessData: 4b: " + message.Guid.ToString(), true);
#pragma warning disable CS4014
                    App.RunOnUIThread(async () =>
                    {
                        Logging.Log("PushNotifications.ProcessData: 4b1", true);
                        Containers.MessageContainer container = new Containers.MessageContainer(message);
                        Logging.Log("PushNotifications.ProcessData: 4b2", true);
                        await container.Show();
                        Logging.Log("PushNotifications.ProcessData: 4b3", true);
                    });
#pragma warning restore CS4014
                }

                Logging.Log("PushNotifications.ProcessData: 5", true);
                if (data.StartsWith("T:"))
                {
                    Complete.Task task = new Complete.Task() { Guid = new Guid(data.Substring(2)) };
#pragma warning disable CS4014
                    App.RunOnUIThread(async () =>
                    {
                        Containers.TaskContainer container = new Containers.TaskContainer(task);
                        await container.Show();
                    });
#pragma warning restore CS4014
                }
            }
            // Reached for any non-null data, including an unknown prefix, which opens nothing.
            Logging.Log("PushNotifications.ProcessData: 6*", true);
        }
    }
}
