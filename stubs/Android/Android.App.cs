// Stand-in for Android.App: Application, Activity with its lifecycle, services, notifications and the dialogs (Dialog, AlertDialog, ProgressDialog).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	/// <summary>The manifest entry of an activity; the host reads Theme, LaunchMode and NoHistory.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public string Name { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public bool Debuggable { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
	}

	/// <summary>The intents an activity or service answers (manifest data only).</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; private set; }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
		public string DataHost { get; set; }
		public string DataMimeType { get; set; }
		public string DataPathPrefix { get; set; }
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1,
	}

	public class Application : ContextWrapper, IComponentCallbacks2
	{
		readonly List<IActivityLifecycleCallbacks> lifecycleCallbacks = new List<IActivityLifecycleCallbacks>();

		public Application() : base((Context)null) { }
		protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		/// <summary>The application's context: the running Application (a plain one when the host started none).</summary>
		public static Context Context { get { return AndroidHost.Application; } }

		public override Context ApplicationContext { get { return this; } }

		public virtual void OnCreate() { }
		public virtual void OnConfigurationChanged(Configuration newConfig) { }
		public virtual void OnLowMemory() { }
		public virtual void OnTrimMemory(TrimMemory level) { }

		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lifecycleCallbacks.Add(callback); }

		internal void DispatchLifecycle(Action<IActivityLifecycleCallbacks> call)
		{
			foreach (var callback in lifecycleCallbacks.ToArray())
				call(callback);
		}

		public interface IActivityLifecycleCallbacks : IJavaObject
		{
			void OnActivityCreated(Activity activity, Bundle savedInstanceState);
			void OnActivityStarted(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityStopped(Activity activity);
			void OnActivitySaveInstanceState(Activity activity, Bundle outState);
			void OnActivityDestroyed(Activity activity);
		}
	}

	/// <summary>
	/// A screen. The host creates it from an intent naming its type and runs its lifecycle on the
	/// main thread; its window holds the content view. The base lifecycle methods report to the
	/// application's lifecycle callbacks, as Android's do.
	/// </summary>
	public class Activity : ContextThemeWrapper
	{
		internal bool started, resumed, destroyed;
		internal Activity resultTo;
		internal int requestCode = -1;
		internal Result resultCode = Result.Canceled;
		internal Intent resultData;
		readonly MenuImpl optionsMenu = new MenuImpl();
		bool optionsMenuPosted;

		public Activity() : base(null, 0) { Window = new Window(this); }

		public Intent Intent { get; set; }
		public Window Window { get; private set; }
		public bool IsFinishing { get; internal set; }
		public bool IsDestroyed { get { return destroyed; } }
		public virtual MenuInflater MenuInflater { get { return new MenuInflater(this); } }
		public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

		protected virtual void OnCreate(Bundle savedInstanceState) { AndroidHost.Application.DispatchLifecycle(c => c.OnActivityCreated(this, savedInstanceState)); }
		protected virtual void OnPostCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { AndroidHost.Application.DispatchLifecycle(c => c.OnActivityStarted(this)); }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { AndroidHost.Application.DispatchLifecycle(c => c.OnActivityResumed(this)); }
		protected virtual void OnPostResume() { }
		protected virtual void OnPause() { AndroidHost.Application.DispatchLifecycle(c => c.OnActivityPaused(this)); }
		protected virtual void OnStop() { AndroidHost.Application.DispatchLifecycle(c => c.OnActivityStopped(this)); }
		protected virtual void OnDestroy() { AndroidHost.Application.DispatchLifecycle(c => c.OnActivityDestroyed(this)); }
		protected virtual void OnSaveInstanceState(Bundle outState) { AndroidHost.Application.DispatchLifecycle(c => c.OnActivitySaveInstanceState(this, outState)); }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnConfigurationChanged(Configuration newConfig) { }
		public virtual void OnAttachedToWindow() { }
		public virtual void OnDetachedFromWindow() { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

		/// <summary>The back key: finishes the activity.</summary>
		public virtual void OnBackPressed() { Finish(); }

		public void Finish() { AndroidHost.FinishActivity(this); }


		public void SetResult(Result resultCode, Intent data)
		{
			this.resultCode = resultCode;
			resultData = data;
		}

		/// <summary>Starts the activity; when it finishes, its result comes back to OnActivityResult (for a code of 0 or more).</summary>
		public virtual void StartActivityForResult(Intent intent, int requestCode) { AndroidHost.StartActivity(intent, requestCode >= 0 ? this : null, requestCode); }

		/// <summary>The task goes behind other apps (the launcher shows): the activity in front is paused and stopped.</summary>
		public bool MoveTaskToBack(bool nonRoot)
		{
			AndroidHost.InBackground = true;
			PerformPause();
			PerformStop();
			return true;
		}


		public bool RequestWindowFeature(WindowFeatures featureId) { return true; }
		public void SetFinishOnTouchOutside(bool finish) { }

		public void RunOnUiThread(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread)
				action();
			else
				new Handler(Looper.MainLooper).Post(action);
		}

		public void SetContentView(View view) { Window.SetContentView(view); }
		public void SetContentView(View view, ViewGroup.LayoutParams @params) { view.LayoutParameters = @params; Window.SetContentView(view); }

		public View FindViewById(int id) { return Window.DecorView.FindViewById(id); }

		// the options menu: rebuilt when invalidated, kept so the host can pick from it

		public virtual bool OnCreateOptionsMenu(IMenu menu) { return true; }
		public virtual bool OnPrepareOptionsMenu(IMenu menu) { return true; }
		public virtual bool OnOptionsItemSelected(IMenuItem item) { return false; }

		/// <summary>The menu is built again on the main thread (once for several calls).</summary>
		public virtual void InvalidateOptionsMenu()
		{
			if (optionsMenuPosted)
				return;
			optionsMenuPosted = true;
			new Handler(Looper.MainLooper).Post(() =>
			{
				optionsMenuPosted = false;
				if (!destroyed)
					BuildOptionsMenu();
			});
		}

		internal void BuildOptionsMenu()
		{
			optionsMenu.Clear();
			if (DispatchCreateOptionsMenu(optionsMenu))
				DispatchPrepareOptionsMenu(optionsMenu);
		}

		internal virtual bool DispatchCreateOptionsMenu(IMenu menu) { return OnCreateOptionsMenu(menu); }
		internal virtual bool DispatchPrepareOptionsMenu(IMenu menu) { return OnPrepareOptionsMenu(menu); }
		internal virtual bool DispatchOptionsItemSelected(IMenuItem item) { return OnOptionsItemSelected(item); }

		// host side (not Android API)
		/// <summary>The options menu as last built.</summary>
		public IMenu ShownOptionsMenu { get { return optionsMenu; } }

		/// <summary>A tap on the options menu item with the id: true when someone handled it.</summary>
		public bool SelectOptionsItem(int itemId)
		{
			var item = optionsMenu.FindItem(itemId);
			if (item == null)
				throw new InvalidOperationException("The options menu has no item " + itemId + ".");
			return item.IsEnabled && DispatchOptionsItemSelected(item);
		}

		internal void PerformCreate(Bundle savedInstanceState)
		{
			OnCreate(savedInstanceState);
		}
		internal void PerformStart(bool restart)
		{
			if (restart)
				OnRestart();
			OnStart();
			started = true;
		}
		internal void PerformResume() { OnResume(); resumed = true; OnPostResume(); }
		internal void PerformPause() { if (resumed) { resumed = false; OnPause(); } }
		internal void PerformStop()
		{
			if (!started)
				return;
			started = false;
			OnStop();
			if (!IsFinishing)
				OnSaveInstanceState(new Bundle());
		}
		internal void PerformDestroy() { if (!destroyed) { destroyed = true; OnDestroy(); } }
		internal void PerformNewIntent(Intent intent)
		{
			bool wasResumed = resumed;
			PerformPause();
			OnNewIntent(intent);
			if (!started)
				PerformStart(true);
			if (wasResumed || AndroidHost.TopActivity == this)
				PerformResume();
		}
		internal void PerformActivityResult(int code, Result result, Intent data) { OnActivityResult(code, result, data); }
		internal void PerformPostCreate(Bundle savedInstanceState) { OnPostCreate(savedInstanceState); }

		internal ActivityAttribute Manifest { get { return (ActivityAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute)); } }

		/// <summary>Translucent activities (dialog screens) leave the one below started.</summary>
		internal bool IsTranslucent
		{
			get
			{
				var attribute = Manifest;
				return attribute != null && attribute.Theme != null && attribute.Theme.Contains("Translucent");
			}
		}
	}

	/// <summary>A background component; the host creates it with CreateService and runs OnCreate.</summary>
	public abstract class Service : ContextWrapper
	{
		protected Service() : base((Context)null) { }

		public virtual void OnCreate() { }
	}

	/// <summary>
	/// A window over the activity. Show puts it on the host's list of open dialogs, Dismiss takes
	/// it off; ShowEvent and DismissEvent are posted to the main thread as on a device.
	/// </summary>
	public class Dialog : Java.Lang.Object
	{
		bool cancelable = true;
		internal readonly Android.Widget.FrameLayout decor;

		public Dialog(Context context)
		{
			Context = context;
			decor = new Android.Widget.FrameLayout(context);
		}

		public Context Context { get; private set; }
		public bool IsShowing { get; private set; }

		public event EventHandler ShowEvent;
		public event EventHandler DismissEvent;

		public void SetTitle(string title) { Title = title; }
		public void SetCancelable(bool flag) { cancelable = flag; }
		public void SetCanceledOnTouchOutside(bool cancel) { }

		public void Show()
		{
			if (IsShowing)
				return;
			IsShowing = true;
			AndroidHost.AddOpen(this);
			decor.DispatchAttachedToWindow();
			if (decor.FindFocus() == null)
				decor.RequestFocus();
			var handler = ShowEvent;
			if (handler != null)
				new Handler(Looper.MainLooper).Post(() => handler(this, EventArgs.Empty));
		}

		public void Dismiss()
		{
			if (!IsShowing)
				return;
			IsShowing = false;
			AndroidHost.RemoveOpen(this);
			decor.DispatchDetachedFromWindow();
			var handler = DismissEvent;
			if (handler != null)
				new Handler(Looper.MainLooper).Post(() => handler(this, EventArgs.Empty));
		}

		public void Cancel() { Dismiss(); }

		// host side (not Android API): what the dialog shows, for the screen and for picking
		public string Title { get; private set; }
		public bool Cancelable { get { return cancelable; } }
	}

	public class AlertDialog : Dialog
	{
		internal readonly Dictionary<DialogButtonType, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> buttons = new Dictionary<DialogButtonType, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();
		internal string[] items;
		internal EventHandler<DialogClickEventArgs> itemsHandler;

		protected AlertDialog(Context context) : base(context) { }

		public void SetMessage(string message) { Message = message; }

		public void SetView(View view)
		{
			decor.RemoveAllViews();
			decor.AddView(view);
			View = view;
		}

		public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
		{
			buttons[(DialogButtonType)whichButton] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
		}

		// host side (not Android API): what the dialog shows and the user's picks
		public string Message { get; private set; }
		public View View { get; private set; }
		public IList<string> Items { get { return items ?? new string[0]; } }

		public string GetButtonText(DialogButtonType which)
		{
			KeyValuePair<string, EventHandler<DialogClickEventArgs>> button;
			return buttons.TryGetValue(which, out button) ? button.Key : null;
		}

		/// <summary>A tap on a button: runs its handler, then the dialog closes.</summary>
		public void ClickButton(DialogButtonType which)
		{
			KeyValuePair<string, EventHandler<DialogClickEventArgs>> button;
			if (!buttons.TryGetValue(which, out button))
				throw new InvalidOperationException("The dialog has no " + which + " button.");
			OnButtonClick(which, button.Value);
			Dismiss();
		}

		/// <summary>A tap on a list item: runs the items handler, then the dialog closes.</summary>
		public void PickItem(int index)
		{
			if (items == null || index < 0 || index >= items.Length)
				throw new ArgumentOutOfRangeException("index");
			if (itemsHandler != null)
				itemsHandler(this, new DialogClickEventArgs(index));
			Dismiss();
		}

		internal virtual void OnButtonClick(DialogButtonType which, EventHandler<DialogClickEventArgs> handler)
		{
			if (handler != null)
				handler(this, new DialogClickEventArgs((int)which));
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;

			public Builder(Context context) { dialog = new AlertDialog(context); }

			public Context Context { get { return dialog.Context; } }

			public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
			public Builder SetMessage(string message) { dialog.SetMessage(message); return this; }
			public Builder SetView(View view) { dialog.SetView(view); return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton((int)DialogButtonType.Positive, text, handler); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton((int)DialogButtonType.Negative, text, handler); return this; }
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton((int)DialogButtonType.Neutral, text, handler); return this; }

			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.items = items;
				dialog.itemsHandler = handler;
				return this;
			}

			public AlertDialog Create() { return dialog; }

			public AlertDialog Show()
			{
				dialog.Show();
				return dialog;
			}
		}
	}

	/// <summary>Picks a date; OK reports the picked date to the callback, Cancel closes.</summary>
	public class DatePickerDialog : AlertDialog
	{
		readonly EventHandler<DateSetEventArgs> callBack;

		public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
		{
			this.callBack = callBack;
			UpdateDate(year, monthOfYear, dayOfMonth);
			SetButton((int)DialogButtonType.Positive, "OK", null);
			SetButton((int)DialogButtonType.Negative, "Cancel", null);
		}

		/// <summary>Sets the picker; the month counts from 0.</summary>
		public void UpdateDate(int year, int month, int dayOfMonth) { Date = new DateTime(year, month + 1, dayOfMonth); }

		// host side (not Android API): the date the picker shows
		public DateTime Date { get; private set; }

		internal override void OnButtonClick(DialogButtonType which, EventHandler<DialogClickEventArgs> handler)
		{
			if (which == DialogButtonType.Positive && callBack != null)
				callBack(this, new DateSetEventArgs(Date.Year, Date.Month - 1, Date.Day));
			base.OnButtonClick(which, handler);
		}

		public class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth) { Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; }
			public int Year { get; private set; }
			public int MonthOfYear { get; private set; }
			public int DayOfMonth { get; private set; }
			public DateTime Date { get { return new DateTime(Year, MonthOfYear + 1, DayOfMonth); } }
		}
	}

	/// <summary>Picks a time of day; OK reports it to the callback, Cancel closes.</summary>
	public class TimePickerDialog : AlertDialog
	{
		readonly EventHandler<TimeSetEventArgs> callBack;

		public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
		{
			this.callBack = callBack;
			UpdateTime(hourOfDay, minute);
			SetButton((int)DialogButtonType.Positive, "OK", null);
			SetButton((int)DialogButtonType.Negative, "Cancel", null);
		}

		public void UpdateTime(int hourOfDay, int minuteOfHour) { HourOfDay = hourOfDay; Minute = minuteOfHour; }

		// host side (not Android API): the time the picker shows
		public int HourOfDay { get; private set; }
		public int Minute { get; private set; }

		internal override void OnButtonClick(DialogButtonType which, EventHandler<DialogClickEventArgs> handler)
		{
			if (which == DialogButtonType.Positive && callBack != null)
				callBack(this, new TimeSetEventArgs(HourOfDay, Minute));
			base.OnButtonClick(which, handler);
		}

		public class TimeSetEventArgs : EventArgs
		{
			public TimeSetEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
			public int HourOfDay { get; private set; }
			public int Minute { get; private set; }
		}
	}

	public enum ProgressDialogStyle
	{
		Spinner = 0,
		Horizontal = 1,
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context) { }

		public bool Indeterminate { get; set; }
		public int Max { get; set; } = 100;
		public int Progress { get; set; }
		public void SetProgressStyle(ProgressDialogStyle style) { Style = style; }

		// host side (not Android API)
		public ProgressDialogStyle Style { get; private set; }
	}
	public enum NotificationImportance
	{
		Default = 3,
	}

	public enum NotificationVisibility
	{
		Public = 1,
	}

	[Flags]
	public enum PendingIntentFlags
	{
		OneShot = 0x40000000,
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }

		public string Id { get; private set; }
		public string Name { get; private set; }
		public NotificationImportance Importance { get; private set; }
		public NotificationVisibility LockscreenVisibility { get; set; }
		public bool ShouldShowLights { get; private set; }
		public bool CanShowBadge { get; private set; }

		public void EnableLights(bool lights) { ShouldShowLights = lights; }
		public void SetShowBadge(bool showBadge) { CanShowBadge = showBadge; }
	}

	/// <summary>A posted notification: what the status bar would show, and the intent a tap sends.</summary>
	public class Notification : Java.Lang.Object
	{
		public string ChannelId { get; set; }
		public string ContentTitle { get; set; }
		public string ContentText { get; set; }
		public string TickerText { get; set; }
		public string SubText { get; set; }
		public bool AutoCancel { get; set; }
		public PendingIntent ContentIntent { get; set; }
	}

	/// <summary>An intent handed to the system to send later; Send starts it as the app would.</summary>
	public sealed class PendingIntent : Java.Lang.Object
	{
		static readonly List<PendingIntent> active = new List<PendingIntent>();
		readonly int requestCode;
		readonly Intent intent;
		readonly PendingIntentFlags flags;
		bool sent;

		PendingIntent(int requestCode, Intent intent, PendingIntentFlags flags) { this.requestCode = requestCode; this.intent = intent; this.flags = flags; }

		/// <summary>
		/// As on a phone, the same request code with an equal intent (its extras aside) gives the pending intent already
		/// there, with the extras it was made with, until a one-shot one is sent.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			lock (active)
			{
				active.RemoveAll(p => p.sent && (p.flags & PendingIntentFlags.OneShot) != 0);
				PendingIntent existing = active.Find(p => p.requestCode == requestCode && Filter(p.intent) == Filter(intent));
				if (existing != null)
					return existing;
				var created = new PendingIntent(requestCode, intent, flags);
				active.Add(created);
				return created;
			}
		}

		static string Filter(Intent intent)
		{
			return intent.Action + "|" + intent.DataString + "|" + intent.Type + "|" + (intent.Component == null ? null : intent.Component.ClassName);
		}

		public void Send()
		{
			if (sent && (flags & PendingIntentFlags.OneShot) != 0)
				throw new CanceledException();
			sent = true;
			AndroidHost.StartActivity(intent);
		}

		public class CanceledException : Android.Util.AndroidException
		{
			public CanceledException() { }
		}
	}

	/// <summary>The status bar: keeps the channels and the notifications posted and not cancelled.</summary>
	public sealed class NotificationManager : Java.Lang.Object
	{
		internal static readonly NotificationManager Instance = new NotificationManager();

		readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
		readonly SortedDictionary<int, Notification> active = new SortedDictionary<int, Notification>();

		public static NotificationManager FromContext(Context context) { return Instance; }

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			lock (active)
				channels[channel.Id] = channel;
		}

		public void Notify(int id, Notification notification)
		{
			lock (active)
				active[id] = notification;
		}

		public void Cancel(int id)
		{
			lock (active)
				active.Remove(id);
		}


		// host side (not Android API)
		/// <summary>The notifications shown, by id.</summary>
		public IDictionary<int, Notification> ActiveNotifications
		{
			get { lock (active) return new Dictionary<int, Notification>(active); }
		}

	}
}
