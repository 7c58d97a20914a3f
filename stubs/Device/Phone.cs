// Stand-in for the phone that starts the app: launches its Application and MainLauncher activity on the Android stand-in,
// carries out a user's taps and typing, and reads the screen back as text.
using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Com.Syncfusion.Schedule;

namespace DeviceHost
{
	public class Phone
	{
		const int GravityStart = 8388611;
		int intentsShown, printJobsShown;

		/// <summary>Starts the app as the launcher does (on a phone, or on a tablet) and returns the first screen.</summary>
		public string Start(string filesDirectory, bool tablet = false)
		{
			AndroidHost.FilesDirectory = filesDirectory;
			// A tablet is a device with a large screen.
			if (tablet)
				Android.Content.Res.Resources.System.Configuration.ScreenLayout = Android.Content.Res.ScreenLayout.SizeLarge;
			Assembly app = typeof(ZENREREX.Mobile.MainActivity).Assembly;
			Type applicationType = app.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
			Type launcherType = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			AndroidHost.StartApplication(applicationType);
			AndroidHost.RunOnMainThread(() =>
			{
				var intent = new Intent(AndroidHost.Application, launcherType);
				intent.SetAction(Intent.ActionMain);
				intent.AddCategory(Intent.CategoryLauncher);
				intent.AddFlags(ActivityFlags.NewTask);
				AndroidHost.Application.StartActivity(intent);
			});
			string screen = Wait();
			TokenRefresh();
			return screen;
		}

		/// <summary>Carries out one command (tap, long, type, enter, menu, back, home, open, drawer, screen) and returns the screen.</summary>
		public string Run(string line)
		{
			List<string> words = Split(line);
			string command = words.Count > 0 ? words[0].ToLowerInvariant() : "";
			string text = words.Count > 1 ? words[1] : "";
			try
			{
				// In the background the launcher is on the screen: the app's views are out of reach.
				if (AndroidHost.InBackground && new[] { "tap", "long", "expand", "double", "type", "enter", "menu", "back", "drawer", "scroll", "pull", "link" }.Contains(command))
					throw new InvalidOperationException("The app is in the background (open brings it back).");
				switch (command)
				{
					case "tap": AndroidHost.RunOnMainThread(() => Tap(text, false)); break;
					case "long": AndroidHost.RunOnMainThread(() => Tap(text, true)); break;
					case "expand": AndroidHost.RunOnMainThread(() => Expand(text)); break;
					case "double": AndroidHost.RunOnMainThread(() => DoubleTap(text)); break;
					case "type": AndroidHost.RunOnMainThread(() => Type(text, string.Join(" ", words.Skip(2)))); break;
					case "menu": PaceMenuTap(); AndroidHost.RunOnMainThread(() => Menu(text)); break;
					case "back": AndroidHost.PressBack(); break;
					case "home": AndroidHost.PressHome(); break;
					case "open": AndroidHost.ReturnToApp(); break;
					case "drawer": AndroidHost.RunOnMainThread(() => Find<DrawerLayout>(Root()).First().OpenDrawer(GravityStart)); break;
					case "enter": AndroidHost.RunOnMainThread(() => Enter()); break;
					case "position": AndroidHost.Position = new Android.Locations.Location { Latitude = double.Parse(text, CultureInfo.InvariantCulture), Longitude = double.Parse(words[2], CultureInfo.InvariantCulture), Time = DateTimeOffset.Now.ToUnixTimeMilliseconds() }; break;
					case "screen": break;
					case "view": StartFromOutside(new Intent(Intent.ActionView, Android.Net.Uri.Parse(text))); break;
					case "share": StartFromOutside(Shared(text)); break;
					case "shortcut": Shortcut(text); break;
					case "push": Push(text, string.Join(" ", words.Skip(2))); break;
					case "link": AndroidHost.RunOnMainThread(() => TapLink(text)); break;
					case "notification": AndroidHost.RunOnMainThread(() => TapNotification(text)); break;
					case "picture": Plugin.Media.MediaImplementation.ChosenFile = text; break;
					case "fingerprint": AndroidHost.RunOnMainThread(() => Fingerprint(text)); break;
					case "scroll": AndroidHost.RunOnMainThread(() => { if (Find<SfSchedule>(Root()).Any()) Find<SfSchedule>(Root()).First().Swipe(1); else ListOnScreen<RecyclerView>().SwipeToEnd(); }); break;
					case "pull": AndroidHost.RunOnMainThread(() => ListOnScreen<SwipeRefreshLayout>().PullToRefresh()); break;
					default: return "unknown command: " + command + " (tap, long, double, type, enter, menu, back, home, open, drawer, picture, fingerprint, scroll, pull, view, share, shortcut, push, notification, link, screen)";
				}
			}
			catch (InvalidOperationException e)
			{
				return e.Message + "\n" + Wait();
			}
			return Wait();
		}

		// The app's requests in flight, and those answered so far, as .NET's HTTP client counts them.
		static long requestsInFlight, requestsAnswered;
		readonly MeterListener network = ListenToNetwork();

		static MeterListener ListenToNetwork()
		{
			var listener = new MeterListener();
			listener.InstrumentPublished = (instrument, l) =>
			{
				if (instrument.Meter.Name == "System.Net.Http" && instrument.Name == "http.client.active_requests")
					l.EnableMeasurementEvents(instrument);
			};
			listener.SetMeasurementEventCallback<long>((instrument, change, tags, state) =>
			{
				Interlocked.Add(ref requestsInFlight, change);
				if (change < 0)
					Interlocked.Increment(ref requestsAnswered);
			});
			listener.Start();
			return listener;
		}

		// Waits until the app is idle: no request in flight, the main loop quiet after the last answer, no progress dialog open, at most 30 seconds.
		string Wait()
		{
			var watch = System.Diagnostics.Stopwatch.StartNew();
			long answered;
			do
			{
				answered = Interlocked.Read(ref requestsAnswered);
				AndroidHost.WaitIdle(30000, 200);
			}
			// A list shows a spinner (a ProgressBar outside its rows) while it loads its rows from the server.
			// A pulled list shows its refresh spinner until the reload is done.
			while ((Interlocked.Read(ref requestsInFlight) > 0 || Interlocked.Read(ref requestsAnswered) != answered || TopWindow() is ProgressDialog
				|| AndroidHost.RunOnMainThread(() => Find<ProgressBar>(Root()).Any(p => !InRow(p) && !(p.Parent is RecyclerView)) || Find<SwipeRefreshLayout>(Root()).Any(s => s.Refreshing)))
				&& watch.ElapsedMilliseconds < 30000);
			return AndroidHost.RunOnMainThread(() => Screen());
		}

		static List<string> Split(string line)
		{
			var words = new List<string>();
			var word = new StringBuilder();
			bool quoted = false, any = false;
			foreach (char c in line.Trim())
			{
				if (c == '"') { quoted = !quoted; any = true; }
				else if (c == ' ' && !quoted) { if (any) words.Add(word.ToString()); word.Clear(); any = false; }
				else { word.Append(c); any = true; }
			}
			if (any)
				words.Add(word.ToString());
			return words;
		}

		static View Root()
		{
			Activity activity = AndroidHost.TopActivity;
			return activity == null ? null : activity.Window.DecorView;
		}

		// What a touch reaches: an open drawer covers the screen behind it.
		static View Touchable()
		{
			View root = Root();
			DrawerLayout drawer = Find<DrawerLayout>(root).FirstOrDefault(d => d.IsDrawerOpen(GravityStart));
			for (int i = 0; drawer != null && i < drawer.ChildCount; i++)
				if ((drawer.GetChildAt(i).LayoutParameters as DrawerLayout.LayoutParams)?.Gravity == GravityStart)
					return drawer.GetChildAt(i);
			return root;
		}

		static Java.Lang.Object TopWindow()
		{
			return AndroidHost.OpenWindows.LastOrDefault();
		}

		// What the user sees: the visible views, leaving out the drawer while it is closed.
		static IEnumerable<View> Visible(View view)
		{
			if (view == null || view.Visibility != ViewStates.Visible)
				yield break;
			yield return view;
			var group = view as ViewGroup;
			if (group == null)
				yield break;
			var drawer = view as DrawerLayout;
			for (int i = 0; i < group.ChildCount; i++)
			{
				if (drawer != null && (group.GetChildAt(i).LayoutParameters as DrawerLayout.LayoutParams)?.Gravity == GravityStart && !drawer.IsDrawerOpen(GravityStart))
					continue;
				foreach (View child in Visible(group.GetChildAt(i)))
					yield return child;
			}
		}

		static IEnumerable<T> Find<T>(View root) where T : View
		{
			return Visible(root).OfType<T>();
		}

		// The screen's list (the outermost one) that a swipe reaches.
		static T ListOnScreen<T>() where T : View
		{
			T list = Find<T>(Root()).FirstOrDefault();
			if (list == null)
				throw new InvalidOperationException("No list on the screen.");
			return list;
		}

		static string TextOf(View view)
		{
			// The floating button shows only its picture: "(add)" for ic_add_white, "(create)", "(mail)", "(search)".
			var fab = view as Android.Support.Design.Widget.FloatingActionButton;
			if (fab != null && fab.Enabled)
				return "(" + typeof(ZENREREX.Mobile.Resource.Drawable).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == fab.ImageResource)?.Name.Replace("ic_", "").Replace("_white", "") + ")";
			var edit = view as EditText;
			if (edit != null)
				return string.IsNullOrEmpty(edit.Text) ? edit.Hint : edit.Text;
			var textView = view as TextView;
			return textView == null ? null : textView.Text;
		}

		static bool Matches(string shown, string text, bool exact)
		{
			if (string.IsNullOrWhiteSpace(shown))
				return false;
			return exact ? string.Equals(shown.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase)
				: shown.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
		}

		// The view showing the text, the whole text before a part of it, and a view's own text before what a field holds.
		static View FindByText(View root, string text)
		{
			List<View> views = Visible(root).ToList();
			foreach (bool exact in new[] { true, false })
			{
				View found = views.FirstOrDefault(v => !(v is EditText) && Matches(TextOf(v), text, exact)) ?? views.FirstOrDefault(v => v is EditText && Matches(TextOf(v), text, exact));
				if (found != null)
					return found;
			}
			return null;
		}

		static void Tap(string text, bool longPress)
		{
			Java.Lang.Object window = TopWindow();
			var alert = window as AlertDialog;
			if (alert != null)
			{
				foreach (DialogButtonType which in new[] { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral })
				{
					if (Matches(alert.GetButtonText(which), text, true))
					{
						alert.ClickButton(which);
						return;
					}
				}
				int item = IndexOf(alert.Items, text);
				if (item >= 0)
				{
					alert.PickItem(item);
					return;
				}
				if (alert.View != null && Click(FindByText(alert.View, text), longPress))
					return;
				throw new InvalidOperationException("The dialog shows nothing called '" + text + "'.");
			}
			var popup = window as PopupMenu;
			if (popup != null)
			{
				int item = IndexOf(Titles(popup.Menu), text);
				if (item < 0)
					throw new InvalidOperationException("The menu has no item '" + text + "'.");
				popup.PickItem(item);
				return;
			}
			View target = FindByText(Touchable(), text);
			if (target == null && TapSchedule(text, longPress))
				return;
			if (target == null)
				throw new InvalidOperationException("Nothing on the screen shows '" + text + "'.");
			// A row with a switch: the tap goes to the switch (one a touch reaches; a selection check box is not).
			View row = target;
			while (row != null && !(row.Parent is RecyclerView))
				row = row.Parent as View;
			if (!longPress && row != null && Find<CompoundButton>(row).Any(c => c.Clickable))
				target = Find<CompoundButton>(row).First(c => c.Clickable);
			// A row with a drop-down list (a spinner): the tap opens it.
			else if (!longPress && row != null && Find<Spinner>(row).Any())
				target = Find<Spinner>(row).First();
			if (!Click(target, longPress))
				throw new InvalidOperationException("Nothing on the screen called '" + text + "' reacts to a " + (longPress ? "long press." : "tap."));
		}

		// A tap on the picture at the start of a row that opens or closes the rows under it (a category's subcategories).
		static void Expand(string text)
		{
			View row = FindByText(Touchable(), text);
			while (row != null && !(row.Parent is RecyclerView))
				row = row.Parent as View;
			if (row == null || !Click(Find<ImageView>(row).FirstOrDefault(i => i.Clickable), false))
				throw new InvalidOperationException("No row called '" + text + "' opens or closes rows under it.");
		}

		// A double tap: the schedule takes it as one gesture (on an entry or an empty cell); other views have no double-tap gesture and take two taps.
		static void DoubleTap(string text)
		{
			if (TopWindow() == null && FindByText(Touchable(), text) == null && TapSchedule(text, false, true))
				return;
			Tap(text, false);
			Tap(text, false);
		}

		// The schedule draws its entries itself: a tap goes to an entry by its subject, or to the empty cell at a date and time.
		static bool TapSchedule(string text, bool longPress, bool doubleTap = false)
		{
			SfSchedule schedule = Find<SfSchedule>(Touchable()).FirstOrDefault();
			if (schedule == null)
				return false;
			ScheduleAppointment item = schedule.InlineAppointments.FirstOrDefault(a => Matches(a.Subject, text, false));
			if (item != null && !longPress && !doubleTap)
			{
				schedule.TapInlineAppointment(item);
				return true;
			}
			item = schedule.ShownAppointments.FirstOrDefault(a => Matches(a.Subject, text, true)) ?? schedule.ShownAppointments.FirstOrDefault(a => Matches(a.Subject, text, false));
			DateTime time;
			if (item != null)
				time = Time(item.ActualStartTime);
			else if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
				return false;
			if (doubleTap)
				schedule.DoubleTapCell(time, item);
			else if (longPress)
				schedule.LongPressCell(time, item);
			else
				schedule.TapCell(time, item);
			return true;
		}

		static DateTime Time(Java.Util.Calendar c)
		{
			return new DateTime(c.Get(Java.Util.CalendarField.Year), c.Get(Java.Util.CalendarField.Month) + 1, c.Get(Java.Util.CalendarField.DayOfMonth), c.Get(Java.Util.CalendarField.HourOfDay), c.Get(Java.Util.CalendarField.Minute), 0);
		}

		// The schedule's view and dates, then one line an entry (in the month view the entries of the tapped day follow).
		static string ScheduleText(SfSchedule schedule)
		{
			var dates = schedule.VisibleDates;
			var text = new StringBuilder("[" + schedule.ScheduleView + " " + Time(dates[0]).ToString("M/d/yyyy", CultureInfo.InvariantCulture) + " - " + Time(dates[dates.Count - 1]).ToString("M/d/yyyy", CultureInfo.InvariantCulture) + "]");
			foreach (ScheduleAppointment a in schedule.ShownAppointments)
				text.Append("\n@ " + Time(a.ActualStartTime).ToString("ddd M/d HH:mm", CultureInfo.InvariantCulture) + "-" + Time(a.ActualEndTime).ToString("HH:mm", CultureInfo.InvariantCulture) + (a.IsAllDay ? " (all day)" : "") + " " + a.Subject);
			foreach (ScheduleAppointment a in schedule.InlineAppointments)
				text.Append("\n@@ " + Time(a.ActualStartTime).ToString("HH:mm", CultureInfo.InvariantCulture) + " " + a.Subject);
			return text.ToString();
		}

		// A tap goes to the view under the finger, then up to the first one that takes it.
		static bool Click(View view, bool longPress)
		{
			for (View v = view; v != null; v = v.Parent as View)
			{
				if (longPress ? v.PerformLongClick() : v.PerformClick())
					return true;
				var list = v.Parent as AdapterView;
				if (list != null && !longPress && !(list is Spinner)) // a spinner opens its list itself
				{
					int position = IndexOfChild(list, v);
					return list.PerformItemClick(v, position, position);
				}
			}
			return false;
		}

		static int IndexOfChild(ViewGroup group, View child)
		{
			for (int i = 0; i < group.ChildCount; i++)
				if (group.GetChildAt(i) == child)
					return i;
			return -1;
		}

		static int IndexOf(IList<string> items, string text)
		{
			for (int i = 0; i < items.Count; i++)
				if (Matches(items[i], text, true))
					return i;
			for (int i = 0; i < items.Count; i++)
				if (Matches(items[i], text, false))
					return i;
			return -1;
		}

		static List<string> Titles(IMenu menu)
		{
			var titles = new List<string>();
			for (int i = 0; menu != null && i < menu.Size(); i++)
			{
				IMenuItem item = menu.GetItem(i);
				titles.Add(item.TitleFormatted == null ? null : item.IsEnabled ? item.TitleFormatted.ToString() : "(" + item.TitleFormatted + ")");
			}
			return titles;
		}

		// The field is the one showing the text, or the first field after the label with the text.
		static void Type(string text, string value)
		{
			// The date and time pickers' wheels: "type Date 12/20/2026", "type Time 10:30".
			if (TopWindow() is DatePickerDialog || TopWindow() is TimePickerDialog)
			{
				DateTime picked = DateTime.Parse(value, CultureInfo.InvariantCulture);
				if (TopWindow() is DatePickerDialog)
					((DatePickerDialog)TopWindow()).UpdateDate(picked.Year, picked.Month - 1, picked.Day);
				else
					((TimePickerDialog)TopWindow()).UpdateTime(picked.Hour, picked.Minute);
				return;
			}
			View root = TopWindow() is AlertDialog ? ((AlertDialog)TopWindow()).View : Touchable();
			List<View> views = Visible(root).ToList();
			EditText field = FieldFor(views, text, true) ?? FieldFor(views, text, false);
			// A dialog's text field is labelled by the dialog's message or title.
			if (field == null && TopWindow() is AlertDialog && (Matches(((AlertDialog)TopWindow()).Message, text, false) || Matches(((AlertDialog)TopWindow()).Title, text, false)))
				field = views.OfType<EditText>().FirstOrDefault();
			if (field == null && views.Any(v => Matches(TextOf(v), text, false)))
				throw new InvalidOperationException("'" + text + "' on the screen is no text field.");
			if (field == null)
				throw new InvalidOperationException("No field called '" + text + "' on the screen.");
			field.RequestFocus();
			field.Text = value;
		}

		// The field in the row (else the group) of a label with the text, or in the row under a heading row (one that shows only the label);
		// else a field showing the text or hint itself.
		static EditText FieldFor(List<View> views, string text, bool exact)
		{
			foreach (View label in views.Where(v => !(v is EditText) && Matches(TextOf(v), text, exact)))
			{
				View row = label;
				while (row != null && !(row.Parent is RecyclerView || row.Parent is AdapterView))
					row = row.Parent as View;
				EditText field = Find<EditText>(row ?? label.Parent as View).FirstOrDefault();
				if (field == null && row != null && !Visible(row).Any(v => v != label && (!string.IsNullOrWhiteSpace(TextOf(v)) || v is CompoundButton || v is Spinner)))
				{
					var list = (ViewGroup)row.Parent;
					int next = IndexOfChild(list, row) + 1;
					field = next < list.ChildCount ? Find<EditText>(list.GetChildAt(next)).FirstOrDefault() : null;
				}
				if (field != null)
					return field;
			}
			return views.OfType<EditText>().FirstOrDefault(e => Matches(e.Text, text, exact) || Matches(e.Hint, text, exact));
		}

		// The keyboard's action key on the field last typed into.
		static void Enter()
		{
			var field = Root()?.FindFocus() as TextView;
			if (field == null)
				throw new InvalidOperationException("No field has the focus.");
			field.OnEditorAction(Android.Views.InputMethods.ImeAction.Done);
		}

		// A person takes more than a second between two toolbar taps (the app swallows a second tap within one).
		static DateTime lastMenuTap;

		static void PaceMenuTap()
		{
			TimeSpan sinceLastTap = DateTime.Now - lastMenuTap;
			if (sinceLastTap.TotalMilliseconds < 1100)
				System.Threading.Thread.Sleep(1100 - (int)sinceLastTap.TotalMilliseconds);
			lastMenuTap = DateTime.Now;
		}

		// The containers' toolbars hold their own items; the activity's options menu comes after them.
		static void Menu(string text)
		{
			foreach (Toolbar toolbar in Find<Toolbar>(Root()))
			{
				int index = IndexOf(Titles(toolbar.Menu), text);
				if (index >= 0)
				{
					toolbar.PickMenuItem(index);
					return;
				}
			}
			Activity activity = AndroidHost.TopActivity;
			IMenu menu = activity.ShownOptionsMenu;
			int item = menu == null ? -1 : IndexOf(Titles(menu), text);
			if (item < 0)
				throw new InvalidOperationException("The toolbar has no item '" + text + "'.");
			activity.SelectOptionsItem(menu.GetItem(item).ItemId);
		}

		/// <summary>The screen as a user reads it: title, toolbar items, rows and fields, open dialogs and menus, other apps started.</summary>
		public string Screen()
		{
			var screen = new StringBuilder();
			foreach (Notification shown in NotificationManager.FromContext(AndroidHost.Application).ActiveNotifications.Values)
				screen.AppendLine("notification: " + shown.ContentTitle + ": " + shown.ContentText);
			if (AndroidHost.InBackground)
				return screen + "== home screen (the app runs in the background; open brings it back) ==";
			Activity activity = AndroidHost.TopActivity;
			screen.AppendLine("== " + (activity == null ? "(no app on the screen)" : activity.GetType().Name) + " ==");
			if (activity != null)
			{
				List<string> menu = Titles(activity.ShownOptionsMenu).Where(t => t != null).ToList();
				if (menu.Count > 0)
					screen.AppendLine("menu: " + string.Join(" | ", menu));
				Write(screen, activity.Window.DecorView);
			}
			foreach (Java.Lang.Object window in AndroidHost.OpenWindows)
			{
				var dialog = window as Dialog;
				var alert = window as AlertDialog;
				var popup = window as PopupMenu;
				if (dialog != null)
				{
					screen.AppendLine("-- dialog: " + dialog.Title + " --");
					if (alert != null)
					{
						if (!string.IsNullOrEmpty(alert.Message))
							screen.AppendLine(alert.Message);
						if (alert is DatePickerDialog)
							screen.AppendLine("date: " + ((DatePickerDialog)alert).Date.ToString("M/d/yyyy", CultureInfo.InvariantCulture));
						if (alert is TimePickerDialog)
							screen.AppendLine("time: " + ((TimePickerDialog)alert).HourOfDay.ToString("00") + ":" + ((TimePickerDialog)alert).Minute.ToString("00"));
						foreach (string item in alert.Items)
							screen.AppendLine("  * " + item);
						if (alert.View != null)
							Write(screen, alert.View);
						var buttons = new[] { DialogButtonType.Positive, DialogButtonType.Neutral, DialogButtonType.Negative }
							.Select(b => alert.GetButtonText(b)).Where(b => !string.IsNullOrEmpty(b)).Select(b => "[" + b + "]");
						screen.AppendLine(string.Join(" ", buttons));
					}
				}
				else if (popup != null)
				{
					screen.AppendLine("-- menu --");
					foreach (string item in Titles(popup.Menu).Where(t => t != null))
						screen.AppendLine("  * " + item);
				}
			}
			IList<Intent> intents = AndroidHost.SentIntents;
			for (; intentsShown < intents.Count; intentsShown++)
			{
				// A chooser shows the intent it offers to the apps in brackets.
				var target = intents[intentsShown].GetParcelableExtra(Intent.ExtraIntent) as Intent;
				screen.AppendLine("sent to another app: " + intents[intentsShown].Action + ", " + intents[intentsShown].Data + (target != null ? " (" + target.Action + ", " + target.Data + ")" : ""));
			}
			IList<Android.Print.PrintJob> printJobs = ((Android.Print.PrintManager)AndroidHost.Application.GetSystemService(Context.PrintService)).PrintJobs;
			for (; printJobsShown < printJobs.Count; printJobsShown++)
				screen.AppendLine("sent to the print service: " + printJobs[printJobsShown].Label + ", " + printJobs[printJobsShown].State);
			return screen.ToString().TrimEnd();
		}

		// One line a view with text; a list row (an item of a RecyclerView or ListView) is one line.
		static void Write(StringBuilder screen, View root)
		{
			foreach (View view in Visible(root))
			{
				if (view.Parent is RecyclerView || view.Parent is AdapterView)
				{
					string row = string.Join(" | ", Visible(view).Select(Describe).Where(t => t != null));
					if (row.Length > 0)
						screen.AppendLine("- " + row);
				}
				else if (!InRow(view))
				{
					string line = Describe(view);
					if (line != null)
						screen.AppendLine(line);
				}
			}
		}

		static bool InRow(View view)
		{
			for (var parent = view.Parent as View; parent != null; parent = parent.Parent as View)
				if (parent.Parent is RecyclerView || parent.Parent is AdapterView)
					return true;
			return false;
		}

		static string Describe(View view)
		{
			string text = TextOf(view);
			if (view is SfSchedule)
				return ScheduleText((SfSchedule)view);
			// A web view shows its page: the text of the HTML it was given, else its address.
			var web = view as Android.Webkit.WebView;
			if (web != null)
				return web.LoadedData == null ? (web.Url == null ? null : "(web) " + web.Url) : "(web) " + System.Text.RegularExpressions.Regex.Replace((web.Url ?? "").EndsWith(".txt") ? web.LoadedData
					: System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(web.LoadedData, "<(script|style|head)[^>]*>.*?</\\1>|<[^>]*>", " ", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase)), "\\s+", " ").Trim();
			// A map shows where its camera looks and its markers with their titles.
			var map = (view as Android.Gms.Maps.MapView)?.Map;
			if (map != null)
				return "(map)" + (map.CameraTarget == null ? "" : " camera " + LatLon(map.CameraTarget) + ", zoom " + map.CameraZoom.ToString(CultureInfo.InvariantCulture))
					+ string.Concat(map.Markers.Select(m => "\n(marker) " + m.Title + " at " + LatLon(m.Position)));
			var toolbar = view as Toolbar;
			if (toolbar != null)
				return string.IsNullOrEmpty(toolbar.Title) && MenuOf(toolbar).Length == 0 ? null : "# " + toolbar.Title + MenuOf(toolbar);
			if (view.Parent is Toolbar && text == ((Toolbar)view.Parent).Title)
				return null;
			if (view is EditText)
			{
				var edit = (EditText)view;
				return "[" + (string.IsNullOrEmpty(edit.Text) ? "(" + edit.Hint + ")" : edit.Text) + "]";
			}
			if (view is CompoundButton)
				return (((CompoundButton)view).Checked ? "[x] " : "[ ] ") + text;
			if (string.IsNullOrWhiteSpace(text))
				return null;
			return view is Button ? "<" + text + ">" : text;
		}

		static string LatLon(Android.Gms.Maps.Model.LatLng position)
		{
			return position.Latitude.ToString("0.00000", CultureInfo.InvariantCulture) + ", " + position.Longitude.ToString("0.00000", CultureInfo.InvariantCulture);
		}

		static string MenuOf(Toolbar toolbar)
		{
			List<string> items = Titles(toolbar.Menu).Where(t => t != null).ToList();
			return items.Count == 0 ? "" : "   menu: " + string.Join(" | ", items);
		}

		// Another app's intent goes to the app's activity with an intent filter for its action and data (scheme and host), in a new task.
		void StartFromOutside(Intent intent)
		{
			Type target = typeof(ZENREREX.Mobile.MainActivity).Assembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
				&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action) && (intent.Data == null ? f.DataScheme == null
					: f.DataScheme == intent.Data.Scheme && (f.DataHost == "*" || f.DataHost == intent.Data.Host))));
			if (target == null)
				throw new InvalidOperationException("No app takes " + intent.Action + " " + intent.Data + ".");
			intent.SetComponent(new ComponentName(AndroidHost.Application, target));
			intent.AddFlags(ActivityFlags.NewTask);
			AndroidHost.RunOnMainThread(() => AndroidHost.Application.StartActivity(intent));
		}

		// Another app shares an existing file as a content stream (as apps share files), anything else as text.
		static Intent Shared(string value)
		{
			var intent = new Intent(Intent.ActionSend).SetType(File.Exists(value) ? SharedFiles.Type(value) : "text/plain");
			if (File.Exists(value))
				intent.PutExtra(Intent.ExtraStream, SharedFiles.UriOf(value));
			else
				intent.PutExtra(Intent.ExtraText, value);
			return intent;
		}

		// A launcher shortcut (a long press on the app's icon) starts its intent in a new task.
		void Shortcut(string label)
		{
			var manager = (Android.Content.PM.ShortcutManager)AndroidHost.Application.GetSystemService(Context.ShortcutService);
			var shortcut = manager.DynamicShortcuts.FirstOrDefault(s => s.Id == label || Matches(s.ShortLabel, label, true));
			if (shortcut == null)
				throw new InvalidOperationException("The app's icon has no shortcut '" + label + "'.");
			shortcut.Intent.AddFlags(ActivityFlags.NewTask);
			AndroidHost.RunOnMainThread(() => AndroidHost.Application.StartActivity(shortcut.Intent));
		}

		// Firebase makes this install's token at its first start and tells the app's instance id service on a worker thread.
		static void TokenRefresh()
		{
			if (!Firebase.Iid.FirebaseInstanceId.Instance.MakeTokenAtFirstStart())
				return;
			Type serviceType = typeof(ZENREREX.Mobile.MainActivity).Assembly.GetTypes().First(t => typeof(Firebase.Iid.FirebaseInstanceIdService).IsAssignableFrom(t));
			var service = (Firebase.Iid.FirebaseInstanceIdService)AndroidHost.CreateService(serviceType);
			System.Threading.Tasks.Task.Run(() => service.OnTokenRefresh()).Wait();
		}

		// A push as Firebase delivers it: the app's messaging service gets the message on a worker thread.
		static void Push(string data, string text)
		{
			Type serviceType = typeof(ZENREREX.Mobile.MainActivity).Assembly.GetTypes().First(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t));
			var service = (Firebase.Messaging.FirebaseMessagingService)AndroidHost.CreateService(serviceType);
			var payload = new Dictionary<string, string> { { "data", data }, { "alert", text } };
			System.Threading.Tasks.Task.Run(() => service.OnMessageReceived(new Firebase.Messaging.RemoteMessage("server", payload, null))).Wait();
		}

		// A finger on the fingerprint sensor: the enrolled one, or with "other" a finger the phone does not know.
		static void Fingerprint(string finger)
		{
			if (finger != "" && finger != "other")
				throw new InvalidOperationException("fingerprint takes the enrolled finger (no word) or 'other'.");
			if (!Android.Support.V4.Hardware.Fingerprint.FingerprintManagerCompat.Touch(finger == ""))
				throw new InvalidOperationException("Nothing listens to the fingerprint sensor.");
		}

		// A tap on a notification in the tray sends its intent; an auto-cancel one goes away.
		static void TapNotification(string text)
		{
			var manager = NotificationManager.FromContext(AndroidHost.Application);
			var shown = manager.ActiveNotifications.FirstOrDefault(n => Matches(n.Value.ContentText, text, false));
			if (shown.Value == null)
				throw new InvalidOperationException("No notification shows '" + text + "'.");
			if (shown.Value.AutoCancel)
				manager.Cancel(shown.Key);
			shown.Value.ContentIntent.Send();
		}

		// A tap on a link (its address) in a web page on the screen.
		static void TapLink(string url)
		{
			Android.Webkit.WebView page = Find<Android.Webkit.WebView>(Root()).LastOrDefault(w => w.LoadedData != null && w.LoadedData.Contains("href=\"" + url + "\""));
			if (page == null)
				throw new InvalidOperationException("No page on the screen links to '" + url + "'.");
			page.TapLink(url);
		}
	}
}
