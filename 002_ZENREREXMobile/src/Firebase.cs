/*
 * Two Android services handle Firebase events. The instance-ID service saves each refreshed token
 * in Settings, passes it to MainActivity.SendDeviceInformation and logs it. The messaging service
 * turns each incoming message into a local notification. It takes the text from the notification
 * body, or else the "alert" data entry, together with an optional "data" payload and a "badge"
 * count. ShowNotification then builds a notification that opens SplashActivity with those values
 * as extras. On Android O and later it first creates the notification channel.
 */
using Android.App;
using Android.OS;
using Android.Util;
using Android.Content;
using Android.Graphics;

using Firebase.Iid;
using Firebase.Messaging;

using ZENREREX.Core;
using ZENREREX.Mobile;

namespace ZENREREX.Mobile
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "FirebaseIIDService";

        public override void OnTokenRefresh()
        {
            // The token is stored before it is sent, and it may be null; the log line shows the
            // text "null" in that case.
            Settings.PushNotificationsToken = FirebaseInstanceId.Instance.Token;
            MainActivity.SendDeviceInformation(Settings.PushNotificationsToken);

            Logging.Log("Registered for push notifications (token: " + (Settings.PushNotificationsToken ?? "null") + ")", true);
        }
    }

    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseMessagingService : Firebase.Messaging.FirebaseMessagingService
    {
        const string TAG = "FirebaseMsgService";

        // Static, so all instances of this service in the process share one counter, which starts
        // at 1. Each notification gets a new id, so it adds to earlier ones instead of replacing
        // them.
        static int nextNotificationId = 1;
        // Per instance, so it only skips repeated channel creation within the same service object.
        bool channelCreated;

        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug(TAG, "From: " + message.From);

            string text;
            // Precedence: a notification body wins over a data "alert" entry; with neither, the
            // text is empty.
            if (message.GetNotification() != null)
            {
                text = message.GetNotification().Body;
            }
            else if (message.Data.ContainsKey("alert"))
            {
                text = message.Data["alert"];
            }
            else
            {
                text = "";
            }

            string data;
            if (message.Data.ContainsKey("data"))
            {
                data = message.Data["data"];
            }
            else
            {                
                data = null;
            }

            int badge;
            if (message.Data.ContainsKey("badge"))
            {
                try
                {
                    // A non-numeric or out-of-range value throws and falls back to 0; for example
                    // "3" gives 3 and "abc" gives 0.
                    badge = System.Convert.ToInt32(message.Data["badge"]);
                }
                catch
                {
                    badge = 0;
                }
            }
            else
            {
                badge = 0;
            }     

            ShowNotification(text, data, badge);
        }

        void ShowNotification(string text, string data, int badge)
        {
            var builder = new Android.Support.V4.App.NotificationCompat.Builder(this);
            builder.SetSmallIcon(Resource.Drawable.ic_stat_notify);
            builder.SetContentTitle("ZENREREX");
            builder.SetContentText(text);
            builder.SetTicker(text);
            builder.SetAutoCancel(true);
            // Android O (API 26) and later require a channel id on every notification, so the
            // channel must exist before it is referenced.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                CreateChannelIfNeeded();
                builder.SetChannelId("com.zenrerex.android.notifications");
            }
            
            // A badge of 0 or below shows no count.
            if (badge > 0)
            {
                // Below API 16 the count goes into the content info; otherwise it goes into the
                // subtext. For example, badge 5 shows "5" as the subtext on API 16 and later.
                if ((int)Build.VERSION.SdkInt < 16) 
                {
                    builder.SetContentInfo(badge.ToString());
                }
                else
                {
                    builder.SetSubText(badge.ToString());
                }
            }

            // Post-increment: the first notification gets id 1 and leaves the counter at 2.
            int notificationId = nextNotificationId++;

            var intent = new Intent(ApplicationContext, typeof(SplashActivity));
            // SingleTop reuses a SplashActivity already on top, and ClearTop removes activities
            // above an existing instance, so tapping does not stack new copies.
            intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
            intent.PutExtra("NotificationMessage", text);
            if (data != null)
            {
                intent.PutExtra("NotificationData", data);
            }
            // Android matches PendingIntents while ignoring their extras. Using a distinct request
            // code per notification keeps each tap carrying its own message and data.
            intent.PutExtra("NotificationId", notificationId);
            // OneShot makes the intent usable once; the notification id serves as the request code.
            builder.SetContentIntent(PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.OneShot));

            var notificationManager = Android.Support.V4.App.NotificationManagerCompat.From(ApplicationContext);            
            notificationManager.Notify(notificationId, builder.Build());		
		}

        void CreateChannelIfNeeded()
        {
            if (channelCreated)
                return;

            // Android treats creating a channel with an id that already exists as a no-op, so
            // recreating it from a new service instance is harmless.
            var channel = new NotificationChannel("com.zenrerex.android.notifications", "Benachrichtigungen", NotificationImportance.Default);
            channel.EnableLights(true);
            channel.SetShowBadge(true);
            channel.LockscreenVisibility = NotificationVisibility.Public;
            NotificationManager.FromContext(this).CreateNotificationChannel(channel);

            channelCreated = true;
        }
    }
}
