// Stand-in for the phone that starts the app: launches its Application and MainLauncher activity on the Android stand-in,
// carries out a user's taps and typing, and reads the screen back as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace DeviceHost
{
	public class Phone
	{
		const int GravityStart = 8388611;
		int intentsShown;
		bool inBackground;

		/// <summary>Starts the app as the launcher does and returns the first screen.</summary>
		public string Start(string filesDirectory)
		{
			AndroidHost.FilesDirectory = filesDirectory;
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
			return Wait();
		}

		/// <summary>Carries out one command (tap, long, type, menu, back, home, open, drawer, screen) and returns the screen.</summary>
		public string Run(string line)
		{
			List<string> words = Split(line);
			string command = words.Count > 0 ? words[0].ToLowerInvariant() : "";
			string text = words.Count > 1 ? words[1] : "";
			try
			{
				switch (command)
				{
					case "tap": AndroidHost.RunOnMainThread(() => Tap(text, false)); break;
					case "long": AndroidHost.RunOnMainThread(() => Tap(text, true)); break;
					case "type": AndroidHost.RunOnMainThread(() => Type(text, string.Join(" ", words.Skip(2)))); break;
					case "menu": PaceMenuTap(); AndroidHost.RunOnMainThread(() => Menu(text)); break;
					case "back": AndroidHost.PressBack(); break;
					case "home": AndroidHost.PressHome(); inBackground = true; break;
					case "open": AndroidHost.ReturnToApp(); inBackground = false; break;
					case "drawer": AndroidHost.RunOnMainThread(() => Find<DrawerLayout>(Root()).First().OpenDrawer(GravityStart)); break;
					case "screen": break;
					default: return "unknown command: " + command + " (tap, long, type, menu, back, home, open, drawer, screen)";
				}
			}
			catch (InvalidOperationException e)
			{
				return e.Message + "\n" + Wait();
			}
			return Wait();
		}

		// Waits until the app is idle and no progress dialog is open (a server call in flight), at most 30 seconds.
		string Wait()
		{
			var watch = System.Diagnostics.Stopwatch.StartNew();
			AndroidHost.WaitIdle(30000, 200);
			while (TopWindow() is ProgressDialog && watch.ElapsedMilliseconds < 30000)
				AndroidHost.WaitIdle(30000, 200);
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
				if (drawer != null && i > 0 && !drawer.IsDrawerOpen(GravityStart))
					continue;
				foreach (View child in Visible(group.GetChildAt(i)))
					yield return child;
			}
		}

		static IEnumerable<T> Find<T>(View root) where T : View
		{
			return Visible(root).OfType<T>();
		}

		static string TextOf(View view)
		{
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

		static View FindByText(View root, string text)
		{
			return Visible(root).FirstOrDefault(v => Matches(TextOf(v), text, true))
				?? Visible(root).FirstOrDefault(v => Matches(TextOf(v), text, false));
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
			View target = FindByText(Root(), text);
			// A row with a switch: the tap goes to the switch.
			View row = target;
			while (row != null && !(row.Parent is RecyclerView))
				row = row.Parent as View;
			if (!longPress && row != null && Find<CompoundButton>(row).Any())
				target = Find<CompoundButton>(row).First();
			if (!Click(target, longPress))
				throw new InvalidOperationException("Nothing on the screen called '" + text + "' reacts to a " + (longPress ? "long press." : "tap."));
		}

		// A tap goes to the view under the finger, then up to the first one that takes it.
		static bool Click(View view, bool longPress)
		{
			for (View v = view; v != null; v = v.Parent as View)
			{
				if (longPress ? v.PerformLongClick() : v.PerformClick())
					return true;
				var list = v.Parent as AdapterView;
				if (list != null && !longPress)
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
			View root = TopWindow() is AlertDialog ? ((AlertDialog)TopWindow()).View : Root();
			List<View> views = Visible(root).ToList();
			EditText field = views.OfType<EditText>().FirstOrDefault(e => Matches(TextOf(e), text, true) || Matches(e.Hint, text, true));
			if (field == null)
			{
				int label = views.FindIndex(v => !(v is EditText) && Matches(TextOf(v), text, true));
				if (label < 0)
					label = views.FindIndex(v => !(v is EditText) && Matches(TextOf(v), text, false));
				field = label < 0 ? null : views.Skip(label).OfType<EditText>().FirstOrDefault();
			}
			if (field == null)
				throw new InvalidOperationException("No field called '" + text + "' on the screen.");
			field.RequestFocus();
			field.Text = value;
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
			if (inBackground)
				return "== home screen (the app runs in the background; open brings it back) ==";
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
				screen.AppendLine("sent to another app: " + intents[intentsShown].Action + ", " + intents[intentsShown].Data);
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

		static string MenuOf(Toolbar toolbar)
		{
			List<string> items = Titles(toolbar.Menu).Where(t => t != null).ToList();
			return items.Count == 0 ? "" : "   menu: " + string.Join(" | ", items);
		}
	}
}
