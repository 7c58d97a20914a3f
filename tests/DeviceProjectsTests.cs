/*
 * Drives the app in its own process against this class's server as admin, and checks the text
 * screen it prints after each command: project lists, a project's tabs, an appointment linked to a
 * project, and users. Run logs in with a new files folder and appends the test's commands, so each
 * call starts an app that has no saved login. After turns a command's position into an index into
 * the returned screens. Changes saved in one Run stay on the server, so a second Run in the same
 * test sees them through a new app.
 */
using System;
using System.Linq;
using Xunit;

namespace ZENREREX.Tests
{
	/// <summary>
	/// Projects and users on the device against the replacement server.
	/// </summary>
	[Collection("Server")]
	public class DeviceProjectsTests : IClassFixture<DeviceServerFixture>
	{
		/// <summary>
		/// Typed as the base fixture because DeviceTests.LoginCommands takes a ServerFixture; xUnit
		/// passes the DeviceServerFixture it creates once for this class.
		/// </summary>
		private readonly ServerFixture fixture;

		public DeviceProjectsTests(DeviceServerFixture fixture)
		{
			this.fixture = fixture;
		}

		private string[] Run(params string[] commands)
		{
			// The login commands type host, port, user and the password "admin", and "menu Done"
			// submits them; each call gets a new folder under the temp path.
			return DeviceTests.Run(DeviceTests.NewFilesDirectory(), DeviceTests.LoginCommands(fixture, "admin").Concat(new[] { "menu Done" }).Concat(commands).ToArray());
		}

		// The screen after the n-th command given to Run (the login takes the first five).
		private static string After(string[] screens, int n)
		{
			// The start screen is index 0, the four typing commands give 1 to 4 and "menu Done"
			// gives 5, so command n lands at 5 + n: After(screens, 2) is the screen after "tap
			// Projects", and After(screens, 0) is the overview.
			return screens[5 + n];
		}

		[Fact]
		public void ProjectsListOpenAndClosedProjectsAndAProjectShowsItsParticipantsHistoryAndLinks()
		{
			// Each "back" returns to the project before the next tab opens, so the tabs are
			// checked at every second position: History at 6, Messages at 8, Documents at 10,
			// Tasks at 12; command 14 opens the participant and 15 that contact's projects.
			string[] screens = Run("drawer", "tap Projects", "tap Closed", "tap Active", "tap \"Website relaunch\"", "tap History", "back",
				"tap Messages", "back", "tap Documents", "back", "tap Tasks", "back", "tap \"Thomas Müller\"", "tap Projects");
			Assert.Contains("# Projects", After(screens, 2));
			Assert.Contains("P0001: Website relaunch Müller GmbH", After(screens, 2));
			Assert.Contains("P0002: Office move", After(screens, 3));
			// The closed list must not show the active project P0001.
			Assert.DoesNotContain("Website relaunch", After(screens, 3));
			Assert.Contains("- David Demo | Developer", After(screens, 5));
			Assert.Contains("- Thomas Müller | Customer", After(screens, 5));
			Assert.Contains("# History", After(screens, 6));
			Assert.Contains("Phone call about the new framework contract", After(screens, 6));
			Assert.Contains("Offer for the framework contract", After(screens, 8));
			Assert.Contains("Framework contract Müller GmbH.pdf", After(screens, 10));
			Assert.Contains("Prepare the offer for Nordwind", After(screens, 12));
			Assert.Contains("# Dr. Thomas Müller", After(screens, 14));
			Assert.Contains("P0001: Website relaunch Müller GmbH", After(screens, 15));
		}

		[Fact]
		public void ProjectIsCreatedEditedAndDeletedAndTheServerKeepsTheChanges()
		{
			// Six hex characters from a new Guid make the name unlikely to match anything else on
			// the server, so the DoesNotContain checks prove the deletion.
			string name = "Trade fair " + Guid.NewGuid().ToString("N").Substring(0, 6);
			// Command 5 backs out of the new form and brings up the dialog, 6 answers No and
			// stays, 7 saves; 9 opens the editor, 10 renames to "... 2027", 11 to 13 add David
			// Demo as participant and 14 saves; B and C are made for deleting several at once.
			string[] screens = Run("drawer", "tap Projects", "tap (add)", "type Description \"" + name + "\"", "back", "tap No", "menu Done",
				"tap \"" + name + "\"", "tap (create)", "type \"" + name + "\" \"" + name + " 2027\"", "tap (add)", "tap \"User or group...\"", "tap \"David Demo\"", "menu Done",
				"back", "tap (add)", "type Description \"" + name + " B\"", "menu Done", "tap (add)", "type Description \"" + name + " C\"", "menu Done");
			Assert.Contains("# New project", After(screens, 3));
			Assert.Contains("Discard changes", After(screens, 5));
			Assert.Contains(": " + name + " | Today", After(screens, 7));
			Assert.Contains("# Edit project", After(screens, 9));
			Assert.Contains("- David Demo\n", After(screens, 13));
			Assert.Contains(": " + name + " 2027", After(screens, 14));
			Assert.Contains("- David Demo\n", After(screens, 14));

			// A new app with a new files folder, so what it lists comes from the server: 5 ticks
			// Closed and 6 saves, 7 shows the closed projects, 8 to 10 delete one by long press,
			// 11 returns to active, and 12 to 16 select B and C and delete them together.
			string[] next = Run("drawer", "tap Projects", "tap \"" + name + " 2027\"", "tap (create)", "tap Closed", "menu Done", "tap Closed",
				"long \"" + name + " 2027\"", "tap Delete...", "tap Yes", "tap Active", "menu Select", "tap \"" + name + " B\"", "tap \"" + name + " C\"", "menu Delete...", "tap Yes");
			Assert.Contains(": " + name + " 2027", After(next, 2));
			// Closed in its editor, the project leaves its screen and the active ones, and is listed as closed.
			Assert.Contains("# Projects", After(next, 6));
			Assert.DoesNotContain(name + " 2027", After(next, 6));
			Assert.Contains(": " + name + " 2027", After(next, 7));
			Assert.Contains("Do you really want to delete this project?", After(next, 9));
			Assert.DoesNotContain(name, After(next, 10));
			Assert.Contains("Office move", After(next, 10));
			// After a project's screen was opened, two deleted at once both leave the list.
			Assert.Contains("Do you really want to delete the selected projects?", After(next, 15));
			// The bare name is a prefix of both B and C, so one check covers both.
			Assert.DoesNotContain(name, After(next, 16));
			Assert.Contains("Website relaunch", After(next, 16));
		}

		[Fact]
		public void AnAppointmentIsAssociatedWithAProjectAndRemovedFromItsHistory()
		{
			// A long press on the overview's appointment offers to link a project; 2 opens the
			// picker, 7 shows the project's history with the appointment, and 8 to 11 select and
			// remove it.
			string[] screens = Run("long \"Team meeting\"", "tap \"Associate project...\"", "tap \"Website relaunch\"", "drawer", "tap Projects",
				"tap \"Website relaunch\"", "tap History", "menu Select", "tap \"Team meeting\"", "menu Remove...", "tap Yes");
			Assert.Contains("# Select project", After(screens, 2));
			Assert.Contains("- Team meeting | 09:00", After(screens, 7));
			Assert.Contains("Do you really want to remove this history entry?", After(screens, 10));
			// Only the text after the first "# History" heading is searched, so an occurrence
			// before it does not count; indexing fails if the heading is missing.
			Assert.DoesNotContain("Team meeting", After(screens, 11).Split("# History")[1]);
			Assert.Contains("Phone call about the new framework contract", After(screens, 11));
		}

		[Fact]
		public void UsersAndGroupsAreListedMessagedAndTheirDetailsHandOverToOtherApps()
		{
			// Command 8 opens an email to the group, shown as "[Sales, ]"; 9 and 10 leave it and
			// confirm discarding; 16 and 17 call Anna's mobile number, 18 opens her web address,
			// and 22 shows in David's inbox the short message sent by 5 and 6.
			string[] screens = Run("drawer", "tap Users", "long \"David Demo\"", "tap \"New short message...\"", "type \"To:\" \"Call Nordwind back\"", "tap OK",
				"long Sales", "tap \"New email...\"", "back", "tap Yes", "tap Sales", "tap \"David Demo\"", "back", "back",
				"tap \"Anna Admin\"", "tap \"+49 170 5550100\"", "tap Call", "tap \"www.zenrerex.example/anna\"", "back", "drawer", "tap Messages", "tap \"Inbox of David Demo\"");
			Assert.Contains("- User groups", After(screens, 2));
			Assert.Contains("- Sales", After(screens, 2));
			Assert.Contains("- Anna Admin", After(screens, 2));
			Assert.Contains("To: David Demo", After(screens, 4));
			Assert.Contains("# New email", After(screens, 8));
			Assert.Contains("[Sales, ]", After(screens, 8));
			Assert.Contains("# User group", After(screens, 11));
			Assert.Contains("- David Demo", After(screens, 11));
			Assert.Contains("david.demo@zenrerex.example", After(screens, 12));
			Assert.Contains("+49 30 5550100 | Work", After(screens, 15));
			Assert.Contains("sent to another app: android.intent.action.DIAL, tel:00491705550100", After(screens, 17));
			Assert.Contains("sent to another app: android.intent.action.VIEW, http://www.zenrerex.example/anna", After(screens, 18));
			Assert.Contains("Call Nordwind back", After(screens, 22));
		}
	}
}
