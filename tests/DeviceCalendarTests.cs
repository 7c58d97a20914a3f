/*
 * Drives the app's calendar on the device against the replacement server, covering the day, week,
 * month and list views, appointments and reminders. Each test builds one list of commands (login,
 * then taps, long presses, double taps, menu items, typing and scrolls), passes it to
 * DeviceTests.Run with a files directory, and asserts on the returned screen texts. Run returns
 * one screen before the first command and one after each command. After the login screens are
 * dropped, screens[k] is therefore the screen after the k-th remaining command. All tests share
 * one DeviceServerFixture and sit in the "Server" collection, so they do not run in parallel with
 * other tests in that collection.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace ZENREREX.Tests
{
	/// <summary>
	/// The calendar, appointments and reminders, driven on the device against the replacement server.
	/// </summary>
	[Collection("Server")]
	public class DeviceCalendarTests : IClassFixture<DeviceServerFixture>
	{
		/// <summary>
		/// The server started once for the class, handed to DeviceTests.LoginCommands so each test
		/// logs in to it.
		/// </summary>
		private readonly ServerFixture fixture;

		public DeviceCalendarTests(DeviceServerFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>Logs in, opens the calendar and runs the commands; the screens after login (the calendar first) follow.</summary>
		private string[] RunInCalendar(params string[] commands)
		{
			// The three extra commands close the screen after login and open the calendar through
			// the drawer. Skipping login.Length screens leaves the one after "tap Appointments",
			// the calendar in its first view, as screens[0].
			string[] login = DeviceTests.LoginCommands(fixture, "admin").Concat(new[] { "menu Done", "drawer", "tap Appointments" }).ToArray();
			return DeviceTests.Run(DeviceTests.NewFilesDirectory(), login.Concat(commands).ToArray()).Skip(login.Length).ToArray();
		}

		private static string Day(int days, string format)
		{
			// Days relative to today keep the tests independent of the date they run on. The
			// invariant culture fixes weekday names and separators, so the text matches what the
			// screens print.
			return DateTime.Today.AddDays(days).ToString(format, CultureInfo.InvariantCulture);
		}

		[Fact]
		public void CalendarShowsDayWeekMonthAndListWithDoneAppointmentsAndTasksForAnotherUser()
		{
			// The List view loads a month at a time, each ending on a day given at 00:00; scrolled to the first period
			// that ends on the day of the weekly status call (two days on), that day's call is listed.
			DateTime last = DateTime.Today.AddMonths(1).AddDays(-1);
			// periods counts the scrolls needed. Each iteration moves last one month on, and the
			// loop stops once last falls a whole number of weeks after the status call two days
			// from today. For example, a gap of 28 days gives 28 % 7 = 0, so there are no scrolls;
			// a gap of 30 gives a remainder of 2, so one month and one scroll are added.
			int periods = 0;
			for (; (last - DateTime.Today.AddDays(2)).Days % 7 != 0; periods++)
				last = last.AddMonths(1);
			// The screen indexes follow: 1 week, 2 month, 3 done shown, 4 tasks shown, 5 picker, 6
			// David Demo's calendar, 7 list, 9 back on Anna Admin, then one screen per scroll.
			string[] screens = RunInCalendar(new[] { "tap Week", "tap Month", "menu \"Show done appointments\"", "menu \"Show tasks\"",
				"menu \"User group or resource\"", "tap \"David Demo\"", "tap List", "menu \"User group or resource\"", "tap \"Anna Admin\"" }.Concat(Enumerable.Repeat("scroll", periods)).ToArray());
			Assert.Contains("[DayView", screens[0]);
			Assert.Contains(" Team meeting", screens[0]);
			Assert.Contains("[WeekView", screens[1]);
			Assert.Contains("[MonthView", screens[2]);
			Assert.Contains(" Call with Nordwind", screens[2]);
			// The review is a done appointment: it is hidden in the month until "Show done
			// appointments" is chosen.
			Assert.DoesNotContain("Review of the offers", screens[2]);
			Assert.Contains(" Review of the offers", screens[3]);
			// A task, listed only after "Show tasks".
			Assert.Contains(" Order office supplies", screens[4]);
			// screens[5] is the picker of users, groups and resources.
			Assert.Contains("- Meeting room", screens[5]);
			Assert.Contains(" Trade fair", screens[6]);
			Assert.DoesNotContain(" Visit Müller GmbH", screens[6]);
			Assert.Contains("- Call with Nordwind", screens[7]);
			// screens.Last() is the screen after the final scroll, or after tapping Anna Admin
			// when periods is 0. The list ends on last, so that date's heading is followed
			// directly by the status call.
			Assert.Contains("- " + last.ToString("ddd, MM/dd/yyyy", CultureInfo.InvariantCulture) + "\n- Status call", screens.Last());
		}

		[Fact]
		public void AppointmentOpensFromTheMonthAndTakesAnAnswerAndDone()
		{
			// Key indexes: 2 is the opened appointment, 3 is after the conditional answer, 5 and 8
			// are long-press menus, 12 is after declining, 18 is after selecting two entries in
			// the list, 19 is after marking them done, and 26 is after the done appointments are
			// hidden again.
			string[] screens = RunInCalendar("tap Month", "tap \"Call with Nordwind\"", "menu \"Accept conditionally\"", "back",
				"long \"Quarterly planning\"", "tap \"Mark as done\"", "menu \"Show done appointments\"", "long \"Quarterly planning\"", "tap \"Mark as not done\"", "menu \"Hide done appointments\"",
				"tap \"Product demo\"", "menu Decline", "back", "menu \"Refresh view\"",
				"tap List", "menu Select", "tap \"Call with Nordwind\"", "tap \"Quarterly planning\"", "menu \"Mark as done\"",
				"tap Month", "menu \"Show done appointments\"", "long \"Call with Nordwind\"", "tap \"Mark as not done\"", "long \"Quarterly planning\"", "tap \"Mark as not done\"",
				"menu \"Hide done appointments\"");
			Assert.Contains("# Appointment", screens[2]);
			Assert.Contains("- Assigned to | David Demo", screens[2]);
			Assert.Contains("- Anna Admin | accepted conditionally", screens[3]);
			Assert.Contains("  * Mark as done", screens[5]);
			// Marking an appointment done hides it while done appointments are hidden. Marked not
			// done, it stays in screens[10] after they are hidden again.
			Assert.DoesNotContain("Quarterly planning", screens[6]);
			Assert.Contains(" Quarterly planning", screens[7]);
			Assert.Contains("  * Mark as not done", screens[8]);
			Assert.Contains(" Quarterly planning", screens[10]);
			Assert.Contains(" Product demo", screens[10]);
			Assert.Contains("- Anna Admin | declined", screens[12]);
			// A declined appointment leaves the month, and stays gone after a refresh.
			Assert.DoesNotContain("Product demo", screens[13]);
			Assert.DoesNotContain("Product demo", screens[14]);
			// With entries selected, the title bar offers the actions for the whole selection.
			Assert.Contains("# Appointments   menu: Mark as done | Delete... | Done", screens[18]);
			Assert.DoesNotContain("Call with Nordwind", screens[19]);
			Assert.DoesNotContain("Quarterly planning", screens[19]);
			Assert.Contains(" Call with Nordwind", screens[26]);
			Assert.Contains(" Quarterly planning", screens[26]);
		}

		[Fact]
		public void NewAppointmentIsSavedRescheduledAndDeleted()
		{
			// Indexes: 1 is the new editor, 6 is after the travel time, 13 is after adding David
			// Demo, 19 is after saving, 20 is the month, 21 is the detail, 27 is after the new
			// start date, 29 is after the refresh, 31 is the delete question and 32 is after Yes.
			string[] screens = RunInCalendar("tap (add)", "type Description Workshop", "type Locality \"Room 2\"", "tap \"Travel time\"", "type Time 00:30", "tap OK",
				"tap Category", "tap Internal", "tap \"No alarm\"", "tap \"15 minutes before\"", "tap (add)", "tap \"User group\"", "tap \"David Demo\"",
				"tap Start", "type Date " + Day(2, "MM/dd/yyyy"), "tap OK", "type Time 10:00", "tap OK", "menu Done",
				"tap Month", "tap Workshop", "tap (create)", "tap Start", "type Date " + Day(3, "MM/dd/yyyy"), "tap OK", "tap OK", "menu Done",
				"back", "menu \"Refresh view\"", "tap Workshop", "menu Delete", "tap Yes");
			Assert.Contains("# New appointment", screens[1]);
			Assert.Contains("- Travel time | 00:30", screens[6]);
			Assert.Contains("- David Demo", screens[13]);
			Assert.Contains("# Appointments", screens[19]);
			// The start is 10:00 and the travel time is 00:30, so the first range begins 30
			// minutes earlier, at 09:30. The appointment's own range follows, and both end at
			// 11:00.
			Assert.Contains("@ " + Day(2, "ddd M/d") + " 09:30-11:00 10:00-11:00: Workshop", screens[20]);
			Assert.Contains("- Locality | Room 2", screens[21]);
			Assert.Contains("- Category | Internal", screens[21]);
			Assert.Contains("- Reminder | 15 minutes before", screens[21]);
			Assert.Contains("- Start | " + Day(3, "MM/dd/yyyy") + " 10:00", screens[27]);
			Assert.Matches("@ " + Day(3, "ddd M/d") + " 09:30-11:00 .*Workshop", screens[29]);
			Assert.Contains("Do you really want to delete", screens[31]);
			Assert.DoesNotContain("Workshop", screens[32]);
		}

		[Fact]
		public void ReminderOpensItsContactWhoseRemindersTakeANewOneEditedAndDeleted()
		{
			// Skip(5) is a fixed count, so it has to change with the number of login commands.
			// screens[0] is the screen after "menu Done", and screens[1] the opened reminder.
			string[] screens = DeviceTests.Run(DeviceTests.NewFilesDirectory(), DeviceTests.LoginCommands(fixture, "admin").Concat(new[] { "menu Done",
				"tap \"Send the contract\"", "tap \"Müller GmbH\"", "tap Reminders", "tap (add)", "type Description \"Ask for the copy\"", "menu Done",
				"long \"Ask for the copy\"", "tap Edit", "type \"Ask for the copy\" \"Ask for the signed copy\"", "menu Done",
				"long \"Ask for the signed copy\"", "tap Delete", "tap OK" }).ToArray()).Skip(5).ToArray();
			Assert.Contains("# Reminder", screens[1]);
			Assert.Contains("- Müller GmbH | Hauptstraße 1", screens[1]);
			Assert.Contains("# Müller GmbH", screens[2]);
			Assert.Contains("- 08:00: Send the contract draft to Müller GmbH", screens[3]);
			// The reminder added from the contact's reminder list starts with that contact
			// attached.
			Assert.Contains("- Müller GmbH | Hauptstraße 1", screens[4]);
			Assert.Contains("Ask for the copy", screens[6]);
			Assert.Contains("Ask for the signed copy", screens[10]);
			Assert.DoesNotContain("Ask for the", screens[13]);
		}

		[Fact]
		public void ReminderIsCreatedOnAnEmptyCellForAContactPersonThenARecurringOneIsAdvancedAndABirthdayIsHidden()
		{
			// Indexes: 3 is the reminder made from the 15:00 cell, 9 is after choosing Jonas Berg,
			// 11 is the list, 13 is after Advance, 14 is the reopened reminder, 16 is the
			// birthday's menu and 17 is after hiding it.
			string[] screens = RunInCalendar("tap Week", "long \"" + Day(1, "MM/dd/yyyy") + " 15:00\"", "tap \"New reminder\"", "type Description \"Call Jonas back\"",
				"tap \"Associate object\"", "tap Contact", "type Search Berg", "enter", "tap \"Jonas Berg\"", "menu Done",
				"tap List", "long \"Check the shared inbox\"", "tap Advance", "tap \"Call Jonas back\"", "back", "long \"Julia Weber\"", "tap \"Hide birthday\"");
			Assert.Contains("- Date | " + Day(1, "MM/dd/yyyy"), screens[3]);
			Assert.Contains("- Time | 15:00", screens[3]);
			Assert.Contains("- Jonas Berg | Nordwind AG", screens[9]);
			Assert.Contains("- 15:00: Call Jonas back", screens[11]);
			// Advance moves the recurring reminder to its next date, Day(9). Views.Rights grants
			// CanAdvance only to recurring items and birthdays.
			Assert.Contains(Day(9, "ddd, MM/dd/yyyy") + "\n- 09:00: Check the shared inbox", screens[13]);
			Assert.Contains("# Reminder", screens[14]);
			Assert.Contains("- Jonas Berg | Nordwind AG", screens[14]);
			Assert.Contains("  * Hide birthday", screens[16]);
			Assert.DoesNotContain("Julia Weber", screens[17]);
		}

		[Fact]
		public void DoubleTapOnADayOrAnEntryShowsThatDay()
		{
			// Double-tapping the day-2 cell (screens[2]) or the Nordwind call in the month
			// (screens[4]) opens that day's view. screens[9] is the month after the fourth scroll.
			string[] screens = RunInCalendar("tap Week", "double \"" + Day(2, "MM/dd/yyyy") + " 10:00\"", "tap Month", "double \"Call with Nordwind\"", "tap Month", "scroll", "scroll", "scroll", "scroll");
			Assert.Contains("[DayView " + Day(2, "M/d/yyyy") + " - " + Day(2, "M/d/yyyy") + "]", screens[2]);
			Assert.Contains("Status call", screens[2]);
			Assert.Contains("[MonthView", screens[3]);
			Assert.Contains("[DayView " + Day(1, "M/d/yyyy") + " - " + Day(1, "M/d/yyyy") + "]\n@ " + Day(1, "ddd M/d") + " 10:00-10:30 Call with Nordwind", screens[4]);
			// Four months on, past what the calendar loaded at first, the weekly status call is loaded for the month swiped to.
			int week = 2;
			// week steps through the status call's weekly dates, 2, 9, 16, and so on, until it
			// reaches the month four months ahead. Only the month number is compared.
			while (DateTime.Today.AddDays(week).Month != DateTime.Today.AddMonths(4).Month)
				week += 7;
			Assert.Contains("@ " + Day(week, "ddd M/d") + " 16:00-16:30 Status call", screens[9]);
		}

		[Fact]
		public void TabletShowsUsersBesideTheCalendarUntilTabletModeIsSwitchedOffAndTheAppStartsAgain()
		{
			// The device's second argument makes it a tablet.
			string tablet = DeviceTests.NewFilesDirectory() + "\" \"tablet";
			// Skip(7) leaves the screen after "tap Appointments" as screens[0]. The indexes after
			// that are 2 for the opened visit, 3 for marking it done, 4 for showing done
			// appointments, 6 for the delete question, 9 for David Demo's month, and 11 and 12 for
			// the tablet-mode switch.
			string[] screens = DeviceTests.Run(tablet, DeviceTests.LoginCommands(fixture, "admin").Concat(new[] { "menu Done", "drawer", "tap Appointments",
				"tap Month", "tap \"Visit Müller GmbH\"", "menu \"Mark as done\"", "menu \"Show done appointments\"", "tap \"Visit Müller GmbH\"", "menu Delete", "tap Yes",
				"tap \"David Demo\"", "tap Month", "drawer", "tap Settings", "tap \"Use tablet mode\"", "menu Done" }).ToArray()).Skip(7).ToArray();
			// The second run reuses the same directory and tablet argument. The app therefore
			// starts with what the first run saved, including tablet mode switched off, and only
			// asks for the password. again[4] is the screen after the fourth command.
			string[] again = DeviceTests.Run(tablet, "type Password admin", "menu Done", "drawer", "tap Appointments");
			// In tablet mode the list of users and resources, with Meeting room, sits beside the
			// calendar.
			Assert.Contains("- Meeting room\n# Appointments   menu: Show done appointments", screens[0]);
			Assert.Contains("[DayView", screens[0]);
			// An appointment beside the calendar is marked as done and deleted: its detail closes with no exception.
			Assert.Contains("# Appointment   menu: Mark as done", screens[2]);
			Assert.DoesNotContain("Visit Müller GmbH", screens[3]);
			Assert.Contains(" Visit Müller GmbH", screens[4]);
			Assert.Contains("Do you really want to delete", screens[6]);
			Assert.DoesNotContain("Visit Müller GmbH", screens[7]);
			Assert.DoesNotContain("Uncaught exception", screens.Last());
			Assert.Contains(" Trade fair", screens[9]);
			Assert.DoesNotContain(" Visit Müller GmbH", screens[9]);
			Assert.Contains("- Use tablet mode | [x]", screens[11]);
			Assert.Contains("- Use tablet mode | [ ]", screens[12]);
			Assert.Contains("# Appointments   menu: User group or resource...", again[4]);
			Assert.DoesNotContain("Meeting room", again[4]);
		}

		[Fact]
		public void ChangeToARecurringAppointmentAsksWhetherToSplitTheSeries()
		{
			string week = Day(9, "MM/dd/yyyy") + " 16:00";
			// Indexes: 3 is the opened occurrence, 6 is the split question, 10 is after answering
			// No, 19 is after answering Yes, 20 is the earlier series, 24 is after Cancel and 25
			// is after OK.
			string[] screens = RunInCalendar("tap Month", "double \"" + week + "\"", "tap \"Status call\"", "tap (create)", "type \"Status call\" \"Status review\"", "menu Done", "tap No",
				"back", "tap Month", "menu \"Refresh view\"", "double \"" + week + "\"", "tap \"Status review\"", "tap (create)", "type \"Status review\" \"Planning call\"", "menu Done", "tap Yes",
				"back", "tap Month", "menu \"Refresh view\"", "tap \"Status review\"", "tap (create)", "type \"Status review\" \"Status talk\"", "menu Done", "tap Cancel", "tap OK");
			Assert.Contains("- Start | " + Day(9, "MM/dd/yyyy") + " 16:00", screens[3]);
			Assert.Contains("- Recurring | every week", screens[3]);
			Assert.Contains("part of a recurring series", screens[6]);
			// Answering No renames the whole series, so the occurrence two days on changes as
			// well.
			Assert.Contains("@ " + Day(2, "ddd M/d") + " 16:00-16:30 Status review\n", screens[10]);
			Assert.Contains("@ " + Day(9, "ddd M/d") + " 16:00-16:30 Status review", screens[10]);
			Assert.Contains("@ " + Day(2, "ddd M/d") + " 16:00-16:30 Status review\n", screens[19]);
			// Answering Yes splits the series: only the occurrence on day 9 and later take the new
			// subject.
			Assert.Contains("@ " + Day(9, "ddd M/d") + " 16:00-16:30 Planning call", screens[19]);
			Assert.DoesNotContain("@ " + Day(9, "ddd M/d") + " 16:00-16:30 Status review", screens[19]);
			// The earlier series now ends on the day before the split occurrence.
			Assert.Contains("- Recurring | every week, until " + Day(8, "ddd, MM/dd/yyyy"), screens[20]);
			// Cancel saves nothing and leaves the editor open.
			Assert.Contains("An error occurred while saving", screens[24]);
			Assert.Contains("# Edit appointment", screens[25]);
		}
	}
}
