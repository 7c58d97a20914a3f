/*
 * Drives the overview, settings, log, push notifications, launcher shortcuts, deep links, shared
 * files and in-app web links after an admin login, and checks the screen text the commands leave.
 * RunAfterLogin can also save the login, and the restart tests rely on this. They then start a
 * second DeviceTests.Run on the same files folder with no login commands and see what the app kept
 * there. The result of RunAfterLogin starts with the overview that the login leaves, so index n
 * follows the n-th command. Several tests end by going home, re-entering from outside the app and
 * opening the drawer.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZENREREX.Tests
{
	/// <summary>
	/// The overview, settings, log, push notifications, launcher shortcuts, deep links, shared files and web links,
	/// driven on the device against the replacement server.
	/// </summary>
	[Collection("Server")]
	public class DeviceOverviewTests : IClassFixture<DeviceServerFixture>
	{
		private readonly ServerFixture fixture;

		public DeviceOverviewTests(DeviceServerFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>Logs in (saving the login when asked) and runs the commands; the screens after login (the overview first) follow.</summary>
		private string[] RunAfterLogin(string files, bool save, params string[] commands)
		{
			// With save, "tap Save" comes before "menu Done" so the login is stored in the files
			// folder; the skip count follows whichever list was chosen.
			string[] login = DeviceTests.LoginCommands(fixture, "admin").Concat(save ? new[] { "tap Save", "menu Done" } : new[] { "menu Done" }).ToArray();
			return DeviceTests.Run(files, login.Concat(commands).ToArray()).Skip(login.Length).ToArray();
		}

		[Fact]
		public void OverviewHidesBirthdaysAndTasksAndKeepsTheChoiceAfterARestart()
		{
			string files = DeviceTests.NewFilesDirectory();
			// Index 0 is the overview before any command, and index 3 follows the refresh.
			string[] screens = RunAfterLogin(files, true, "menu \"Hide birthdays\"", "menu \"Hide tasks\"", "menu \"Refresh view\"");
			Assert.Contains("Julia Weber", screens[0]);
			Assert.Contains("Prepare the offer for Nordwind", screens[0]);
			Assert.DoesNotContain("Julia Weber", screens[3]);
			Assert.DoesNotContain("Prepare the offer for Nordwind", screens[3]);
			Assert.Contains("Team meeting", screens[3]);
			// The second run on the same folder reaches the overview with no login commands. Its
			// menu offering Show birthdays and Show tasks proves both hide choices were kept, and
			// after Show tasks only the tasks return.
			string[] next = DeviceTests.Run(files, "menu \"Show tasks\"");
			Assert.Contains("menu: Select | Show birthdays | Show tasks | Refresh view", next[0]);
			Assert.Contains("Prepare the offer for Nordwind", next[1]);
		}

		[Fact]
		public void OverviewCreatesFromTheButtonAndMarksSelectedAppointmentsDone()
		{
			// The add button offers new items. Select with two appointments then toggles their
			// done state, and the menu switches between Mark as done and Mark as not done to
			// match.
			string[] screens = RunAfterLogin(DeviceTests.NewFilesDirectory(), false, "tap (add)", "tap \"New task...\"", "back", "tap (add)", "tap \"New reminder...\"", "back",
				"menu Select", "tap \"Team meeting\"", "tap \"Visit Müller GmbH\"", "menu \"Mark as done\"", "menu \"Refresh view\"", "menu Select", "tap \"Team meeting\"",
				"tap \"Visit Müller GmbH\"", "menu \"Mark as not done\"", "menu Select", "tap \"Team meeting\"");
			Assert.Contains("* New appointment...", screens[1]);
			Assert.Contains("# Select category", screens[2]);
			Assert.Contains("# New reminder", screens[5]);
			Assert.Contains("- [()]\n- Today (", screens[7]);
			Assert.Contains("[(Description)]", screens[5]);
			Assert.Contains("[x]  | Visit Müller GmbH", screens[9]);
			Assert.Contains("menu: Mark as done | Delete... | Done", screens[9]);
			Assert.Contains("menu: Mark as not done | Delete... | Done", screens[13]);
			Assert.Contains("menu: Mark as done | Delete... | Done", screens[17]);
		}

		[Fact]
		public void SettingsAreKeptInSettingsDatAcrossARestart()
		{
			string files = DeviceTests.NewFilesDirectory();
			// Push notifications and Hide action button are toggled and the scale goes from Normal
			// to Small; Done returns to the overview on screen 7.
			string[] screens = RunAfterLogin(files, true, "drawer", "tap Settings", "tap \"Push notifications\"", "tap \"Hide action button\"", "tap Normal", "tap Small", "menu Done");
			Assert.Contains("Push notifications | [x]", screens[2]);
			Assert.Contains("  * Extra small", screens[5]);
			Assert.Contains("# Overview", screens[7]);
			// The settings file holds Name=value lines. With push notifications off, it holds no
			// token and the server's device store stays empty.
			string settings = File.ReadAllText(Path.Combine(files, "Settings.DAT"));
			Assert.Contains("PushNotifications=0", settings);
			Assert.DoesNotContain("PushNotificationsToken", settings);
			Assert.Empty(fixture.Server.Store.Devices);
			Assert.Contains("HideFab=1", settings);
			Assert.Contains("Scale=2", settings);
			// The restarted app reads Settings.DAT back, so its settings screen shows the same
			// three choices.
			string[] next = DeviceTests.Run(files, "drawer", "tap Settings");
			Assert.Contains("Scale | Small", next[2]);
			Assert.Contains("Hide action button | [x]", next[2]);
			Assert.Contains("Push notifications | [ ]", next[2]);
		}

		[Fact]
		public void LogIsShownAndDeleted()
		{
			string files = DeviceTests.NewFilesDirectory();
			// Deleting the log returns to the overview, and the log opened again no longer holds
			// the connection entry.
			string[] screens = RunAfterLogin(files, false, "drawer", "tap \"Show log\"", "menu \"Delete log\"", "drawer", "tap \"Show log\"");
			Assert.Contains("# Show log   menu: Send by email... | Delete log", screens[2]);
			Assert.Contains("Connected to server", screens[2]);
			Assert.Contains("# Overview", screens[3]);
			Assert.DoesNotContain("Connected to server", screens[5]);
		}

		[Fact]
		public void PushNotificationShowsAndOpensItsItem()
		{
			string files = DeviceTests.NewFilesDirectory();
			// Two items are pushed and opened through their notifications. After going home, the
			// task is pushed and opened again.
			string[] screens = RunAfterLogin(files, true, "push R:52000000-0000-0000-0000-000000000001 Reminder due",
				"push T:54000000-0000-0000-0000-000000000001 Task assigned", "notification \"Reminder due\"", "notification \"Task assigned\"", "back", "back",
				"home", "push T:54000000-0000-0000-0000-000000000001 Task assigned", "notification \"Task assigned\"", "back", "drawer");
			Assert.Contains("notification: ZENREREX: Reminder due", screens[1]);
			Assert.Contains("notification: ZENREREX: Task assigned", screens[2]);
			// The token saved while push notifications are on must equal the one the server stored
			// under the device key the test looks up.
			Assert.Contains("PushNotificationsToken=" + fixture.Server.Store.Devices["5a3f0c9e2b7d4e11"], File.ReadAllText(Path.Combine(files, "Settings.DAT")));
			Assert.Contains("# Reminder", screens[3]);
			Assert.Contains("Send the contract draft to Müller GmbH", screens[3]);
			Assert.DoesNotContain("notification: ZENREREX: Reminder due", screens[3]);
			Assert.Contains("# Task", screens[4]);
			Assert.Contains("Prepare the offer for Nordwind", screens[4]);
			// The running main screen takes each entry: back returns to the screen before, the drawer lists each module once.
			Assert.Contains("# Reminder", screens[5]);
			Assert.Contains("# Overview", screens[6]);
			Assert.Contains("# Task", screens[9]);
			Assert.Contains("# Overview", screens[10]);
			// Splitting on the drawer's Overview line yields one part after it for each
			// occurrence; for example, two occurrences would leave two parts after Skip(1), so
			// Single proves the line appears once.
			Assert.Single(screens[11].Split("\n- Overview\n").Skip(1));
			Assert.Single(screens[11].Split("\n- Users\n").Skip(1));
		}

		[Fact]
		public void LauncherShortcutsOpenTheirScreens()
		{
			// Shortcuts are given by label or by id. After going home, a shortcut must still open
			// Search contacts, and back must reach the overview.
			string[] screens = RunAfterLogin(DeviceTests.NewFilesDirectory(), false, "shortcut \"New email\"", "back", "shortcut search_contacts", "back",
				"shortcut new_appointment", "back", "shortcut new_shortmessage", "back", "home", "shortcut search_contacts", "back", "drawer");
			Assert.Contains("# New email", screens[1]);
			Assert.Contains("# Search contacts", screens[3]);
			Assert.Contains("# New appointment", screens[5]);
			Assert.Contains("# Select user or group", screens[7]);
			Assert.Contains("# Overview", screens[4]);
			Assert.Contains("# Search contacts", screens[10]);
			Assert.Contains("# Overview", screens[11]);
			Assert.Single(screens[12].Split("\n- Overview\n").Skip(1));
		}

		[Fact]
		public void DeepLinksOpenTheirRecords()
		{
			// Links come in the zenrerex scheme or an http form. The task link is not taken by the
			// app and is handed on to Android, which finds no app for it on screen 4.
			string[] screens = RunAfterLogin(DeviceTests.NewFilesDirectory(), false, "view zenrerex://C:21000000-0000-0000-0000-000000000001", "back",
				"view http://zenrerex//A:51000000-0000-0000-0000-000000000002", "view zenrerex://T:54000000-0000-0000-0000-000000000001", "back",
				"home", "view http://zenrerex//A:51000000-0000-0000-0000-000000000002", "back", "drawer");
			Assert.Contains("# Müller GmbH", screens[1]);
			Assert.Contains("www.mueller.example", screens[1]);
			Assert.Contains("  * Simulate call...", screens[1]);
			Assert.Contains("# Appointment", screens[3]);
			Assert.Contains("Hauptstraße 1, Berlin", screens[3]);
			Assert.Contains("No app takes android.intent.action.VIEW zenrerex://T:", screens[4]);
			Assert.Contains("# Müller GmbH", screens[5]);
			Assert.Contains("# Appointment", screens[7]);
			Assert.Contains("# Müller GmbH", screens[8]);
			Assert.Single(screens[9].Split("\n- Overview\n").Skip(1));
		}

		[Fact]
		public void SharedFileIsStoredAsADocument()
		{
			// A text file with a unique name under temp is shared into the app, filed to Contracts
			// under a new description and found there. Sharing it again after going home shows the
			// add offer on screen 10.
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(file, "Price list");
			string[] screens = RunAfterLogin(DeviceTests.NewFilesDirectory(), false, "share " + file, "tap \"Add document...\"", "tap Contracts",
				"type unknown \"Shared price list\"", "tap OK", "drawer", "tap Documents", "tap Contracts", "home", "share " + file, "back", "drawer");
			Assert.Contains("  * Add document...", screens[1]);
			Assert.Contains("# Select category", screens[2]);
			Assert.Contains("-- dialog: Modify description --", screens[3]);
			// The stored document shows the description followed by the file's extension in upper
			// case.
			Assert.Contains("Shared price list.TXT", screens[8]);
			Assert.Contains("# Overview", screens[1]);
			Assert.Contains("  * Add document...", screens[10]);
			Assert.Contains("Shared price list.TXT", screens[11]);
			Assert.Single(screens[12].Split("\n- Overview\n").Skip(1));
		}

		[Fact]
		public void WebLinksOpenInTheAppOrInTheBrowser()
		{
			// The same link command is used twice: once opened inside the app, and once in the
			// browser, which appears as a VIEW intent sent to another app on screen 9.
			const string link = "link https://www.mueller.example/terms";
			string[] screens = RunAfterLogin(DeviceTests.NewFilesDirectory(), false, "drawer", "tap Messages", "tap Inbox", "tap \"Offer for the framework contract\"",
				link, "tap Open...", "back", link, "tap \"Open in browser...\"", "menu \"Mark as unread\"");
			Assert.Contains("  * Open in browser...", screens[5]);
			Assert.Contains("# https://www.mueller.example/terms", screens[6]);
			Assert.Contains("sent to another app: android.intent.action.VIEW, https://www.mueller.example/terms", screens[9]);
		}
	}
}
