/*
 * Tests of tasks: most drive the app against this class's server and check its screens, one makes
 * a colleague's deletion on the server between two commands, and one calls Tasks.GetOptions
 * directly on tasks held in memory. Run drops the login's screens so that index 0 is the overview
 * and index k follows the k-th test command. Day builds dates relative to the machine's today in
 * the form the screens print.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Tests
{
	/// <summary>
	/// Tasks, driven on the device against the replacement server.
	/// </summary>
	[Collection("Server")]
	public class DeviceTasksTests : IClassFixture<DeviceServerFixture>
	{
		private readonly ServerFixture fixture;

		public DeviceTasksTests(DeviceServerFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>Logs in and runs the commands; the overview's screen comes first, then one screen a command.</summary>
		private string[] Run(params string[] commands)
		{
			// Five commands: four that fill in the form and "menu Done".
			string[] login = DeviceTests.LoginCommands(fixture, "admin").Concat(new[] { "menu Done" }).ToArray();
			// The output holds the start screen plus one screen a command; skipping five drops the
			// start screen and the four typing screens, e.g. two test commands give eight screens,
			// of which three remain: the overview, then one for each command.
			return DeviceTests.Run(DeviceTests.NewFilesDirectory(), login.Concat(commands).ToArray()).Skip(login.Length).ToArray();
		}

		private static string Day(int days)
		{
			// The invariant culture keeps the month-first form whatever the machine's settings;
			// Day(-1) is yesterday and Day(3) three days ahead.
			return DateTime.Today.AddDays(days).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
		}

		[Fact]
		public void CategoriesShowActiveAndDoneTasksAContactsTasksAndATasksDetails()
		{
			// Command 3 opens General's active tasks, 4 its done ones, 6 and 7 the done ones of
			// Sales; 8 to 12 reach the supplier Schmidt's task tab, 13 opens a task and 14 follows
			// its contact link.
			string[] screens = Run("drawer", "tap Tasks", "tap General", "tap Done", "back", "tap Sales", "tap Done",
				"drawer", "tap Contacts", "tap Suppliers", "tap Schmidt", "tap Tasks", "tap \"Order office supplies\"", "tap \"Schmidt Bürobedarf KG\"");
			Assert.Contains("- General\n- Sales\n- Favorites", screens[2]);
			// Tasks are grouped under day headings; "ddd" gives the invariant abbreviated day
			// name, such as "Mon", before the date.
			Assert.Contains("- Yesterday (" + DateTime.Today.AddDays(-1).ToString("ddd", CultureInfo.InvariantCulture) + ", " + Day(-1) + ")\n- Book the hotel for the trade fair", screens[3]);
			Assert.Contains("- Order office supplies", screens[3]);
			Assert.Contains("- No entries available", screens[4]);
			Assert.Contains("- Update the price list", screens[7]);
			Assert.DoesNotContain("Book the hotel", screens[7]);
			Assert.Contains("- Order office supplies", screens[12]);
			Assert.DoesNotContain("Book the hotel", screens[12]);
			Assert.Contains("# Task   menu: Mark as in progress | Mark as done", screens[13]);
			Assert.Contains("- Due date | " + Day(3), screens[13]);
			Assert.Contains("- Category | General", screens[13]);
			Assert.Contains("# Schmidt Bürobedarf KG", screens[14]);
		}

		[Fact]
		public void NewTaskInACategoryAsksBeforeDiscardingAndSavesThenEdits()
		{
			// Command 6 goes back from the typed form and opens the Cancel dialog, 7 answers No
			// and stays; 8 to 12 set priority and due date; 13 saves, 14 opens the task, 15 to 18
			// edit and save, and 21 reopens General after two backs.
			string[] screens = Run("drawer", "tap Tasks", "tap General", "tap (add)", "type Description \"Renew the parking permit\"", "back", "tap No",
				"tap Priority", "tap high", "tap \"Due date\"", "type Date " + Day(5), "tap OK", "menu Done",
				"tap \"Renew the parking permit\"", "tap (create)", "type Description \"Renew the parking permit for 2027\"", "type Notes \"Form B at the town hall\"", "menu Done",
				"back", "back", "tap General");
			Assert.Contains("# New task", screens[4]);
			Assert.Contains("-- dialog: Cancel --\nDiscard changes", screens[6]);
			Assert.Contains("- [Renew the parking permit]", screens[7]);
			Assert.Contains("- Due date | " + Day(5), screens[12]);
			// The saved task appears under the heading that ends with its due date.
			Assert.Contains(", " + Day(5) + "\n- Renew the parking permit\n", screens[13]);
			Assert.Contains("- Priority | high", screens[14]);
			Assert.Contains("# Edit task", screens[15]);
			Assert.Contains("- Renew the parking permit for 2027 | Today", screens[18]);
			Assert.Contains("- Notes\n- Form B at the town hall", screens[18]);
			Assert.Contains("- Renew the parking permit for 2027", screens[21]);
		}

		[Fact]
		public void NewTaskForAContactAndFromAnAppointmentKeepsTheLink()
		{
			// Command 2 starts a task from the appointment and asks for a category, and 4 shows
			// the appointment as a link; 13 to 17 create a task from the supplier's task tab and
			// open it.
			string[] screens = Run("tap \"Team meeting\"", "menu \"New task...\"", "tap General", "type Description \"Write the minutes\"", "menu Done", "back",
				"tap \"Write the minutes\"", "drawer", "tap Contacts", "tap Suppliers", "tap Schmidt", "tap Tasks",
				"tap (add)", "tap Sales", "type Description \"Ask for the new catalogue\"", "menu Done", "tap \"Ask for the new catalogue\"");
			Assert.Contains("# Select category", screens[2]);
			Assert.Contains("- Links\n- Team meeting", screens[4]);
			Assert.Contains("- Write the minutes", screens[6]);
			Assert.Contains("- Links\n- Team meeting", screens[7]);
			Assert.Contains("# Select category", screens[13]);
			Assert.Contains("- Links\n- Schmidt Bürobedarf KG", screens[15]);
			Assert.Contains("- Ask for the new catalogue", screens[16]);
			Assert.Contains("- Order office supplies", screens[16]);
			Assert.Contains("- Category | Sales", screens[17]);
			Assert.Contains("- Contacts or contact persons\n- Schmidt Bürobedarf KG", screens[17]);
		}

		[Fact]
		public void TaskGoesInProgressDoneAndNotBegunAndARecurringOneAdvances()
		{
			// Command 7 shows the long-press options of a task not yet begun; 10 marks the opened
			// task done and the active list loses it; 11 and 14 find it in the done and then the
			// active list; 17 to 19 mark a recurring task done, which asks whether to advance it.
			string[] screens = Run("drawer", "tap Tasks", "tap Sales", "tap (add)", "type Description \"Tidy the archive\"", "menu Done",
				"long \"Tidy the archive\"", "tap \"Mark as in progress\"", "tap \"Tidy the archive\"", "menu \"Mark as done\"", "tap Done",
				"long \"Tidy the archive\"", "tap \"Mark as not begun\"", "tap Active", "back", "tap General",
				"long \"Write the weekly report\"", "tap \"Mark as done\"", "tap Advance");
			Assert.Contains("  * Mark as in progress\n  * Mark as done", screens[7]);
			Assert.Contains("- Status | in progress", screens[9]);
			Assert.DoesNotContain("Tidy the archive", screens[10]);
			Assert.Contains("- Tidy the archive", screens[11]);
			Assert.Contains("  * Mark as not begun\n  * Mark as in progress", screens[12]);
			Assert.DoesNotContain("Tidy the archive", screens[13]);
			Assert.Contains("- Tidy the archive", screens[14]);
			Assert.Contains(Day(1) + ")\n- Write the weekly report", screens[16]);
			Assert.Contains("-- dialog: Recurring task --", screens[18]);
			// The heading moves from Day(1) to Day(8), seven days on.
			Assert.Contains(", " + Day(8) + "\n- Write the weekly report", screens[19]);
		}

		[Fact]
		public void TasksMoveToAnotherCategoryAndAreDeletedOneAndSeveral()
		{
			// Three tasks are made in Sales; 13 to 17 move one to General by long press and 18 to
			// 20 delete it there; 23 and 24 open and leave a task before 25 to 29 select and move
			// two; 32 to 36 select and delete them in General; 37 is the category list and 38
			// reopens General.
			string[] screens = Run("drawer", "tap Tasks", "tap Sales", "tap (add)", "type Description \"Sort the mail\"", "menu Done",
				"tap (add)", "type Description \"Order new folders\"", "menu Done", "tap (add)", "type Description \"Label the shelves\"", "menu Done",
				"long \"Sort the mail\"", "tap Move...", "tap General", "back", "tap General", "long \"Sort the mail\"", "tap Delete...", "tap OK",
				"back", "tap Sales", "tap \"Order new folders\"", "back", "menu Select", "tap \"Order new folders\"", "tap \"Label the shelves\"", "menu Move...", "tap General",
				"back", "tap General", "menu Select", "tap \"Order new folders\"", "tap \"Label the shelves\"", "menu Delete...", "tap OK", "back", "tap General");
			Assert.Contains("# Select category", screens[14]);
			Assert.DoesNotContain("Sort the mail", screens[15]);
			Assert.Contains("- Sort the mail", screens[17]);
			Assert.Contains("-- dialog: Delete task --", screens[19]);
			Assert.DoesNotContain("Sort the mail", screens[20]);
			// A selected row shows a ticked box, and the title line lists the jobs offered for the
			// selection.
			Assert.Contains("- [x]  | Label the shelves", screens[27]);
			Assert.Contains("# Sales   menu: Mark as in progress | Mark as done | New appointment... | Move... | Delete... | Done", screens[27]);
			// After a task's screen was opened, both tasks moved at once leave the list and show in the other category.
			Assert.DoesNotContain("Order new folders", screens[29]);
			Assert.DoesNotContain("Label the shelves", screens[29]);
			Assert.Contains("- Order new folders", screens[31]);
			Assert.Contains("- Label the shelves", screens[31]);
			Assert.Contains("-- dialog: Delete tasks --", screens[35]);
			Assert.DoesNotContain("Order new folders", screens[36]);
			Assert.DoesNotContain("Label the shelves", screens[36]);
			Assert.DoesNotContain("Label the shelves", screens[38]);
			Assert.Contains("- Sales", screens[37]);
		}

		[Fact]
		public void SaveOfATaskDeletedMeanwhileShowsTheServersReason()
		{
			// The login and the steps up to an open editor with typed notes; "menu Done" is held
			// back until the change has been made.
			string[] before = DeviceTests.LoginCommands(fixture, "admin").Concat(new[] { "menu Done", "drawer", "tap Tasks", "tap Sales",
				"tap (add)", "type Description \"Call the printer service\"", "menu Done", "tap \"Call the printer service\"", "tap (create)", "type Notes \"Toner too\"" }).ToArray();
			// A colleague deletes the task on the server while it is being edited.
			string[] screens = DeviceTests.Run(DeviceTests.NewFilesDirectory(), before, () =>
			{
				// Holds the Store object's monitor while removing the task by its text, so other
				// code that locks the same object waits.
				lock (fixture.Server.Store)
					fixture.Server.Store.Remove(fixture.Server.Store.Tasks, task => task.Text == "Call the printer service");
			}, "menu Done");
			// The save fails with a message that carries the reason the server gave.
			Assert.Contains("An error occurred while saving: The task no longer exists.", screens.Last());
		}

		/// <summary>
		/// The rule under the status jobs: a selection is offered each state that not all of its tasks already have.
		/// </summary>
		[Fact]
		public void SelectionOffersTheOtherStates()
		{
			var notBegun = new TaskForList { CanModify = true, State = TaskStates.NotBegun };
			var done = new TaskForList { CanModify = true, State = TaskStates.Done };
			Assert.Equal(new[] { "Mark as in progress", "Mark as done" }, Titles(new Tasks { notBegun, notBegun }));
			Assert.Equal(new[] { "Mark as not begun", "Mark as in progress", "Mark as done" }, Titles(new Tasks { notBegun, done }));
			// The second task's CanModify is left unset, and with it no "Mark as" option is
			// offered.
			Assert.Empty(Titles(new Tasks { notBegun, new TaskForList { State = TaskStates.Done } }));
		}

		private static string[] Titles(Tasks tasks)
		{
			// GetOptions gets a null argument; only options whose title starts with "Mark as" are
			// kept, in the order given.
			return tasks.GetOptions(null).Select(o => o.Title).Where(t => t.StartsWith("Mark as")).ToArray();
		}
	}
}
