// Stand-in for the Android system side (activity manager, window manager): keeps the activity stack, the open dialogs and menus and the intents sent to other apps; its public members are the host hook for the device program and tests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
	/// <summary>
	/// HOST HOOK: not Android API. The device program and the tests drive the app through these
	/// members; the stand-in's own classes use the internal ones.
	/// </summary>
	public static class AndroidHost
	{
		static readonly object sync = new object();
		static Application application;
		static readonly List<Activity> activities = new List<Activity>();
		static readonly List<Java.Lang.Object> openWindows = new List<Java.Lang.Object>();
		static readonly List<Intent> sentIntents = new List<Intent>();
		static readonly List<Exception> errors = new List<Exception>();
		static string filesDirectory = Path.Combine(Path.GetTempPath(), "android-stub", "files");

		/// <summary>The app's package name.</summary>
		public static string PackageName { get; set; } = "com.zenrerex.android";

		/// <summary>Where Context.FilesDir points; created on first use.</summary>
		public static string FilesDirectory
		{
			get { Directory.CreateDirectory(filesDirectory); return filesDirectory; }
			set { filesDirectory = value; }
		}

		/// <summary>The running Application; a plain one is made when none was started.</summary>
		public static Application Application
		{
			get
			{
				lock (sync)
				{
					if (application == null)
						application = new Application();
					return application;
				}
			}
		}

		/// <summary>Creates the app's Application subclass and runs its OnCreate on the main thread.</summary>
		public static void StartApplication(Type applicationType)
		{
			RunOnMainThread(() =>
			{
				var ctor = applicationType.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null);
				var app = ctor != null ? (Application)ctor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }) : (Application)Activator.CreateInstance(applicationType, true);
				lock (sync)
					application = app;
				app.OnCreate();
			});
		}

		/// <summary>Starts the activity as the launcher does (the lifecycle runs on the main thread; wait with WaitIdle).</summary>
		public static void Launch(Type activityType)
		{
			StartActivity(new Intent(Application, activityType));
		}

		/// <summary>Runs the action on the main thread and waits for it; its exception is thrown here.</summary>
		public static void RunOnMainThread(Action action)
		{
			var looper = Looper.MainLooper;
			if (looper.IsCurrentThread)
			{
				action();
				return;
			}
			ExceptionDispatchInfo error = null;
			using (var done = new ManualResetEventSlim())
			{
				looper.Enqueue(() =>
				{
					try { action(); }
					catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
					finally { done.Set(); }
				}, 0);
				done.Wait();
			}
			if (error != null)
				error.Throw();
		}

		public static T RunOnMainThread<T>(Func<T> func)
		{
			T result = default(T);
			RunOnMainThread(() => { result = func(); });
			return result;
		}

		/// <summary>
		/// Waits until the main queue has had nothing to run for quietMillis. Delayed posts falling
		/// due before the timeout are waited for (or, with skipDelays, run at once by moving the
		/// main thread's clock on). False when the timeout came first.
		/// </summary>
		public static bool WaitIdle(int timeoutMillis = 10000, int quietMillis = 50, bool skipDelays = false)
		{
			var looper = Looper.MainLooper;
			var watch = Stopwatch.StartNew();
			long quietSince = -1;
			while (watch.ElapsedMilliseconds < timeoutMillis)
			{
				long next = looper.NextDueIn();
				long remaining = timeoutMillis - watch.ElapsedMilliseconds;
				if (next == 0 || (next > 0 && (skipDelays || next <= remaining)))
				{
					if (next > 0 && skipDelays)
						looper.Skip(next);
					quietSince = -1;
				}
				else if (quietSince < 0)
					quietSince = watch.ElapsedMilliseconds;
				else if (watch.ElapsedMilliseconds - quietSince >= quietMillis)
					return true;
				Thread.Sleep(1);
			}
			return false;
		}

		/// <summary>The activity in front, or null.</summary>
		public static Activity TopActivity
		{
			get { lock (sync) return activities.Count > 0 ? activities[activities.Count - 1] : null; }
		}


		/// <summary>Dialogs (Android.App.Dialog) and popup menus (Android.Widget.PopupMenu) now open, the last on top.</summary>
		public static IList<Java.Lang.Object> OpenWindows
		{
			get { lock (sync) return openWindows.ToArray(); }
		}

		/// <summary>Intents the app sent to other apps (dialer, browser, ...), in order.</summary>
		public static IList<Intent> SentIntents
		{
			get { lock (sync) return sentIntents.ToArray(); }
		}

		/// <summary>True while the app's task is behind the launcher (moved back), until it comes to the front again.</summary>
		public static bool InBackground { get; internal set; }

		/// <summary>The phone's last position fix, which the "gps" provider reports; none unless the host sets one.</summary>
		public static Android.Locations.Location Position { get; set; }


		/// <summary>The back key: cancels the top dialog or closes the top menu, else goes to the top activity.</summary>
		public static void PressBack()
		{
			RunOnMainThread(() =>
			{
				Java.Lang.Object window = null;
				lock (sync)
					if (openWindows.Count > 0)
						window = openWindows[openWindows.Count - 1];
				var dialog = window as Dialog;
				if (dialog != null)
				{
					if (dialog.Cancelable)
						dialog.Cancel();
					return;
				}
				var menu = window as Android.Widget.PopupMenu;
				if (menu != null)
				{
					menu.Dismiss();
					return;
				}
				var activity = TopActivity;
				if (activity != null)
					activity.OnBackPressed();
			});
		}

		/// <summary>The home key: the app's task goes behind the launcher (the activity in front is paused and stopped).</summary>
		public static void PressHome()
		{
			RunOnMainThread(() => { var activity = TopActivity; if (activity != null) activity.MoveTaskToBack(true); });
		}

		/// <summary>The app's icon tapped while its task runs: the task comes back to the front (restart, start, resume).</summary>
		public static void ReturnToApp()
		{
			RunOnMainThread(() =>
			{
				InBackground = false;
				var activity = TopActivity;
				if (activity != null && !activity.started)
				{
					activity.PerformStart(true);
					activity.PerformResume();
				}
			});
		}

		internal static void AddOpen(Java.Lang.Object window)
		{
			lock (sync)
				if (!openWindows.Contains(window))
					openWindows.Add(window);
		}

		internal static bool RemoveOpen(Java.Lang.Object window)
		{
			lock (sync)
				return openWindows.Remove(window);
		}

		internal static void ReportError(Exception e)
		{
			lock (sync)
				errors.Add(e);
			Console.Error.WriteLine("Uncaught exception on the main thread: " + e);
		}

		static void Post(Action action) { Looper.MainLooper.Enqueue(action, 0); }

		/// <summary>Creates the app's service of the given type and runs its OnCreate on the main thread.</summary>
		public static Service CreateService(Type serviceType)
		{
			return RunOnMainThread(() =>
			{
				var service = (Service)Activator.CreateInstance(serviceType, true);
				service.AttachBaseContext(Application);
				service.OnCreate();
				return service;
			});
		}

		internal static void StartActivity(Intent intent) { StartActivity(intent, null, -1); }

		/// <summary>
		/// An activity of the app is created on the main thread (its result going to the caller);
		/// another app's intent is recorded, or refused when nothing handles it.
		/// </summary>
		internal static void StartActivity(Intent intent, Activity caller, int requestCode)
		{
			Type type = intent.ActivityType;
			if (type == null)
			{
				if (PackageManager().QueryIntentActivities(intent, 0).Count == 0)
					throw new ActivityNotFoundException("No Activity found to handle " + intent);
				lock (sync)
					sentIntents.Add(intent);
				return;
			}
			Post(() => LaunchActivity(type, intent, caller, requestCode));
		}

		static Android.Content.PM.PackageManager PackageManager() { return Android.Content.PM.PackageManager.Instance; }

		/// <summary>
		/// Honours the launch flags and modes the app uses: ClearTop finishes the activities above
		/// a running one of the type, ReorderToFront brings it to the front, and single-top (flag
		/// or launch mode) hands the intent to the one in front; else a new activity is created.
		/// An activity without history is finished when another starts over it.
		/// </summary>
		static void LaunchActivity(Type type, Intent intent, Activity caller, int requestCode)
		{
			// Starting one of its activities brings the app's task to the front.
			InBackground = false;
			var flags = intent.Flags;
			var manifest = (ActivityAttribute)Attribute.GetCustomAttribute(type, typeof(ActivityAttribute));
			bool singleTop = (flags & ActivityFlags.SingleTop) != 0 || (manifest != null && manifest.LaunchMode == Android.Content.PM.LaunchMode.SingleTop);
			Activity existing;
			lock (sync)
				existing = activities.FindLast(a => a.GetType() == type && !a.IsFinishing);
			if (existing != null && (flags & ActivityFlags.ClearTop) != 0)
			{
				List<Activity> above;
				lock (sync)
					above = activities.GetRange(activities.IndexOf(existing) + 1, activities.Count - activities.IndexOf(existing) - 1);
				for (int i = above.Count - 1; i >= 0; i--)
					RemoveActivity(above[i], false);
				if (singleTop)
				{
					existing.PerformNewIntent(intent);
					return;
				}
				RemoveActivity(existing, false);
			}
			else if (existing != null && (flags & ActivityFlags.ReorderToFront) != 0 && existing != TopActivity)
			{
				Activity top = TopActivity;
				top.PerformPause();
				lock (sync)
				{
					activities.Remove(existing);
					activities.Add(existing);
				}
				existing.PerformNewIntent(intent);
				if (!top.IsTranslucent)
					top.PerformStop();
				return;
			}
			else if (existing != null && existing == TopActivity && singleTop)
			{
				existing.PerformNewIntent(intent);
				return;
			}

			var activity = (Activity)Activator.CreateInstance(type, true);
			activity.Intent = intent;
			activity.resultTo = caller;
			activity.requestCode = requestCode;
			activity.AttachBaseContext(Application);
			Activity previous = TopActivity;
			if (previous != null)
				previous.PerformPause();
			lock (sync)
				activities.Add(activity);
			activity.PerformCreate(null);
			if (activity.IsFinishing)
				return;
			activity.PerformStart(false);
			activity.PerformPostCreate(null);
			activity.PerformResume();
			Post(() =>
			{
				if (!activity.destroyed)
				{
					activity.Window.DecorView.DispatchAttachedToWindow();
					activity.OnAttachedToWindow();
					if (activity.Window.DecorView.FindFocus() == null)
						activity.Window.DecorView.RequestFocus();
					activity.BuildOptionsMenu();
					activity.Window.DecorView.ViewTreeObserver.DispatchOnGlobalLayout();
				}
				if (previous != null && !activity.IsTranslucent && !previous.resumed)
					previous.PerformStop();
				if (previous != null && previous.Manifest != null && previous.Manifest.NoHistory)
					FinishActivity(previous);
			});
		}

		internal static void FinishActivity(Activity activity)
		{
			if (activity.IsFinishing)
				return;
			activity.IsFinishing = true;
			Post(() => RemoveActivity(activity, true));
		}

		/// <summary>Takes the activity off the stack; the one now in front gets the result and is resumed.</summary>
		static void RemoveActivity(Activity activity, bool resumeNext)
		{
			activity.IsFinishing = true;
			bool wasTop = TopActivity == activity;
			activity.PerformPause();
			lock (sync)
			{
				if (!activities.Remove(activity))
					return;
				openWindows.RemoveAll(w => w is Dialog && ((Dialog)w).Context == activity);
			}
			if (activity.resultTo != null && !activity.resultTo.destroyed)
				activity.resultTo.PerformActivityResult(activity.requestCode, activity.resultCode, activity.resultData);
			Activity next = TopActivity;
			if (resumeNext && wasTop && next != null && !next.resumed)
			{
				if (!next.started)
					next.PerformStart(true);
				next.PerformResume();
			}
			activity.PerformStop();
			if (activity.Window.DecorView.IsAttachedToWindow)
				activity.OnDetachedFromWindow();
			activity.Window.DecorView.DispatchDetachedFromWindow();
			activity.PerformDestroy();
		}
	}
}
