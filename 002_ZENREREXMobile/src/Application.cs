/*
 * Tracks which Android activity is current and whether the app is in the foreground. At creation
 * the application registers itself for activity lifecycle callbacks. On each activity create,
 * start and resume it records that activity in CrossCurrentActivity. It counts started activities,
 * so the first start raises EnteredForeground and the last stop raises EnteredBackground.
 */
using System;
using Android.App;
using Android.Content.Res;
using Android.Runtime;
using Plugin.CurrentActivity;

namespace ZENREREX.Mobile
{
    [global::Android.App.Application(Debuggable = false)]
    public class Application : global::Android.App.Application, global::Android.App.Application.IActivityLifecycleCallbacks, global::Android.Content.IComponentCallbacks2 
    {
        public static bool DoNotRequireLoginOnReactivation = false;

        public Application(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Without this registration none of the activity callbacks below are called, so the
            // current activity and the foreground events would never update.
            RegisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, global::Android.OS.Bundle savedInstanceState) => CrossCurrentActivity.Current.Activity = activity;

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }
        public void OnActivityResumed(Activity activity) => CrossCurrentActivity.Current.Activity = activity;

        public void OnActivitySaveInstanceState(Activity activity, global::Android.OS.Bundle outState)
        {
        }

        /// <summary>
        /// Number of activities started and not yet stopped; zero means no activity of the app is
        /// started.
        /// </summary>
        int startedActivities = 0;

        public void OnActivityStarted(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;

            // Checked before incrementing, so only the step from 0 to 1 raises the event.
            if(startedActivities == 0 && EnteredForeground != null)
            {
                EnteredForeground(this, EventArgs.Empty);
            }
            startedActivities++;
        }

        public void OnActivityStopped(Activity activity)
        {
            // Decremented before the check, so the step from 1 to 0 raises EnteredBackground.
            startedActivities--;
            if (startedActivities == 0 && EnteredBackground != null)
            {
                EnteredBackground(this, EventArgs.Empty);
            }
        }

        public static event EventHandler EnteredBackground;

        public static event EventHandler EnteredForeground;
        
        /// <summary>
        /// These explicit interface members hand each call straight to the base class.
        /// </summary>
        void global::Android.Content.IComponentCallbacks2.OnTrimMemory(global::Android.Content.TrimMemory level) => base.OnTrimMemory(level);
        void global::Android.Content.IComponentCallbacks.OnConfigurationChanged(Configuration newConfig) => base.OnConfigurationChanged(newConfig);
        void global::Android.Content.IComponentCallbacks.OnLowMemory() => base.OnLowMemory();
    }
}
