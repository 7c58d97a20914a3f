/*
 * Reads the launching intent and forwards its work to MainActivity. Notification extras are read
 * first. File paths, zenrerex URLs and shortcut names are then added to static lists on
 * MainActivity. A shared content stream is first copied into a temp file, and its path goes on the
 * list. Only after all lists are filled is MainActivity started, carrying the notification extras;
 * this activity then finishes.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System;
using ZENREREX.Core;
using System.IO;
using Android.Webkit;
using Microsoft.AppCenter.Crashes;

namespace ZENREREX.Mobile
{
    [Activity(Label = "ZENREREX"
    , MainLauncher = true
    , Theme = "@style/Theme.Splash"
    , NoHistory = true
    , Name ="com.zenrerex.android.SplashActivity")]
    [IntentFilter(new[] { Intent.ActionView },
    DataHost = "*",
    DataScheme = "file",
    DataMimeType = "*/*",
    Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
    

    [IntentFilter(new[] { Intent.ActionSend },
        DataMimeType = "*/*",
        Categories = new[] { Intent.CategoryDefault })]
    

    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.ActionView, Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "zenrerex",
        DataHost = "C",
        DataPathPrefix = "")]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.ActionView, Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "http",
        DataHost = "zenrerex",
        DataPathPrefix = "")]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            var intent = Intent;
            var action = intent.Action;
            string notifyMessage = null;
            string notifyData = null;
            int notifyId = 0;

            // Each extra is read inside its own try, so a failed read leaves the value null (or 0
            // for the id) rather than stopping the launch.
            try {
                notifyMessage = intent.GetStringExtra("NotificationMessage");
            }
            catch { notifyMessage = null; }

            try {
                notifyData = intent.GetStringExtra("NotificationData");
            }
            catch { notifyData = null; }


            // Only fills App.CurrentActivity when nothing has set it yet.
            if (App.CurrentActivity == null)
                App.CurrentActivity = this;

            Logging.Log("SplashActivity.OnCreate: NotificationMessage: " + (notifyMessage != null ? notifyMessage : "null"), true);


            try {
                notifyId = intent.GetIntExtra("NotificationId", 0);
            }
            catch { notifyId = 0; }
            
            //handle opened with specific file
            if (action == Intent.ActionView)
            {
                if (intent.Data.Scheme == "file")
                {
                    MainActivity.filesToOpen.Add(intent.Data.Path);
                }
                else if (intent.Data.Scheme == "zenrerex")
                {
                    MainActivity.urlsToOpen.Add(intent.Data.ToString());
                }
                else if (intent.Data.Scheme == "http")
                {
                    if (intent.DataString.StartsWith("http://zenrerex//"))
                    {
                        MainActivity.urlsToOpen.Add("zenrerex://" + intent.DataString.Substring(17));
                    }
                }

            }

            //handle opened with Home Screen Shortcut
            if (intent.HasExtra("shortcut"))
            {
                MainActivity.shortcutsToProcess.Add(intent.GetStringExtra("shortcut"));
            }

            //handle shared file
            if (action == Intent.ActionSend)
            {
                var type = intent.Type;
                var txt = intent.GetStringExtra(Intent.ExtraText);
                // Shared text is queued as if it were a file path.
                if (txt != null)
                {
                    MainActivity.filesToOpen.Add(txt);
                }
                else
                {
                    var stream = (Android.Net.Uri)intent.GetParcelableExtra(Intent.ExtraStream);
                    if (stream != null)
                    {
                        // A content URI is copied into a new temp file, and that file's path is
                        // queued instead of the URI.
                        if (stream.ToString().StartsWith("content://"))
                        {
                            try
                            {
                                using (var input = MainActivity.Instance.ContentResolver.OpenInputStream(stream))
                                {
                                    var ext = MimeTypeMap.Singleton.GetExtensionFromMimeType(type);
                                    if (ext != null)
                                        ext = "." + ZENREREX.Core.Text.Trim(ext);
                                    else if (type != null && type.StartsWith("image/"))
                                        ext = ".jpg";
                                    else if (type != null && type.StartsWith("text/"))
                                        ext = ".txt";
                                    else
                                        ext = "";
                                    // A new GUID for each share keeps two shared files from
                                    // overwriting each other in the temp directory.
                                    var path = IO.TempDirectory + Guid.NewGuid().ToString() + ext;

                                    using (var sw = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                                    {
                                        input.CopyTo(sw);
                                        sw.Flush();
                                        sw.Close();
                                    }

                                    MainActivity.filesToOpen.Add(path);
                                }
                            }
                            catch (System.Exception eaaa)
                            {
                                Crashes.TrackError(eaaa);
                            }
                        }
                        else if (stream.Path.Contains(":/"))
                        {
                            MainActivity.filesToOpen.Add(stream.Path);
                        }
                        else
                        {
                            MainActivity.filesToOpen.Add(stream.ToString());
                        }
                    }
                }
            }

            Intent I = new Intent(ApplicationContext, typeof(MainActivity));
            // A running MainActivity (singleTop) takes this intent through OnNewIntent instead of a second one being started.
            I.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            // The id defaults to 0 when absent, so it is forwarded unless the intent explicitly
            // carried -1.
            if (notifyId != -1)
                I.PutExtra("NotificationId", notifyId);

            if (notifyMessage != null)
            {
                Logging.Log("SplashActivity.OnCreate: putting NotificationMessage as extra: " + (notifyMessage != null ? notifyMessage : "null"), true);

                I.PutExtra("NotificationMessage", notifyMessage);
            }

            if (notifyData != null)
            {
                I.PutExtra("NotificationData", notifyData);
            }

            // MainActivity is started only after all lists have been filled, and Finish then
            // removes the splash screen.
            StartActivity(I);
            Finish();
        }
    }
}
