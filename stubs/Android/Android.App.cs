// Stand-in for Android.App: Application, Activity with its lifecycle, and the dialogs (Dialog, AlertDialog, ProgressDialog).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Theme { get; set; }
	}

	public class Application : ContextWrapper
	{
		public Application() : base((Context)null) { }
		protected Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		/// <summary>The application's context: the running Application (a plain one when the host started none).</summary>
		public static Context Context { get { return AndroidHost.Application; } }

		public override Context ApplicationContext { get { return this; } }

		public virtual void OnCreate() { }
	}

	/// <summary>
	/// A screen. The host creates it from an intent naming its type and runs its lifecycle on the
	/// main thread; its window holds the content view.
	/// </summary>
	public class Activity : ContextThemeWrapper
	{
		internal bool started, resumed, destroyed;

		public Activity() : base(null, 0) { Window = new Window(this); }
		protected Activity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { Window = new Window(this); }

		public Intent Intent { get; set; }
		public Window Window { get; private set; }
		public bool IsFinishing { get; internal set; }

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }

		/// <summary>The back key: finishes the activity.</summary>
		public virtual void OnBackPressed() { Finish(); }

		public void Finish() { AndroidHost.FinishActivity(this); }

		public void RunOnUiThread(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread)
				action();
			else
				new Handler(Looper.MainLooper).Post(action);
		}

		public void SetContentView(View view) { Window.SetContentView(view); }

		public T FindViewById<T>(int id) where T : View { return Window.DecorView.FindViewById<T>(id); }
		public View FindViewById(int id) { return Window.DecorView.FindViewById(id); }

		internal void PerformCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); }
		internal void PerformStart(bool restart)
		{
			if (restart)
				OnRestart();
			OnStart();
			started = true;
		}
		internal void PerformResume() { OnResume(); resumed = true; }
		internal void PerformPause() { if (resumed) { resumed = false; OnPause(); } }
		internal void PerformStop() { if (started) { started = false; OnStop(); } }
		internal void PerformDestroy() { if (!destroyed) { destroyed = true; OnDestroy(); } }

		/// <summary>Translucent activities (dialog screens) leave the one below started.</summary>
		internal bool IsTranslucent
		{
			get
			{
				var attribute = (ActivityAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute));
				return attribute != null && attribute.Theme != null && attribute.Theme.Contains("Translucent");
			}
		}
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
}
