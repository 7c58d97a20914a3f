/*
 * Drives the contacts module end to end through DeviceTests.Run, which starts the device app in
 * its own process and replays typed user commands. Each test starts with a fresh files folder,
 * logs in as admin against the fixture's server and opens the drawer before its own commands. Run
 * returns the screen echoed after each command, with the start screen at index 0. The four login
 * typings are screens 1 to 4, "menu Done" is 5 and "drawer" is 6, so a test's first own command
 * yields screen 7 and each later command adds one.
 */
using System;
using System.Linq;
using Xunit;

namespace ZENREREX.Tests
{
	/// <summary>The contacts module driven on the device as a user reaches it: drawer, rows, long-press menus, toolbar and floating button.</summary>
	[Collection("Server")]
	public class DeviceContactsTests : IClassFixture<DeviceServerFixture>
	{
		/// <summary>
		/// Held as ServerFixture, the type DeviceTests.LoginCommands takes.
		/// </summary>
		private readonly ServerFixture fixture;

		public DeviceContactsTests(DeviceServerFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Every call uses a new files folder, so nothing saved by an earlier run, such as a stored
		/// login, is read at start.
		/// </summary>
		private string[] Run(params string[] commands)
		{
			return DeviceTests.Run(DeviceTests.NewFilesDirectory(), DeviceTests.LoginCommands(fixture, "admin").Concat(new[] { "menu Done", "drawer" }).Concat(commands).ToArray());
		}

		[Fact]
		public void BrowsesACategoryAndASavedSearchAndSearchesContacts()
		{
			string[] screens = Run("tap Contacts", "tap Customers", "back", "tap \"Contacts in Hamburg\"", "tap \"Nordwind AG\"",
				"back", "back", "expand Customers", "tap \"Key accounts\"", "drawer", "tap \"Search contacts\"", "type Search christmas", "enter", "type Search ham", "enter", "tap \"Müller GmbH Niederlassung Hamburg\"", "back");
			// Counting from 7, screen 8 is the category, 10 the saved search, 14 the tree after
			// expanding, 19 and 21 the two search results, and 23 the search page after going
			// back.
			Assert.Contains("Saved searches", screens[7]);
			Assert.Contains("- Campaigns\n- New Year reception\n- Spring mailing", screens[7]);
			// The campaign found by searching is not on the start screen; it only turns up in the
			// results on screen 19.
			Assert.DoesNotContain("Christmas cards", screens[7]);
			Assert.Contains("Müller GmbH | Hauptstraße 1, 10115 Berlin", screens[8]);
			Assert.Contains("Nordwind AG | Am Hafen 12", screens[10]);
			Assert.Contains("Customer number | 10002", screens[11]);
			// Dropping carriage returns lets the multi-line expectation hold whichever line ending
			// the device writes.
			Assert.Contains("- Customers\n- Key accounts\n- Suppliers", screens[14].Replace("\r", ""));
			Assert.Contains("# Key accounts", screens[15]);
			Assert.Contains("- Christmas cards 2025", screens[19]);
			Assert.Contains("Contacts in Hamburg", screens[21]);
			Assert.Contains("# Müller GmbH Niederlassung Hamburg", screens[22]);
			Assert.Contains("# Search contacts", screens[23]);
			// After going back from the opened contact, the search page still holds the result of
			// the second query.
			Assert.Contains("- Müller GmbH Niederlassung Hamburg", screens[23]);
		}

		[Fact]
		public void ScrollingLoadsTheNextPageAndPullingShowsTheServersChange()
		{
			// Commands before the change: "tap Private" gives screen 8 and "scroll" gives screen
			// 9. Run then asks for one more screen (10) before making the change, and "pull" gives
			// screen 11.
			string[] before = DeviceTests.LoginCommands(fixture, "admin").Concat(new[] { "menu Done", "drawer", "tap Contacts", "tap Private", "scroll" }).ToArray();
			// A colleague renames a contact on the server meanwhile.
			string[] screens = DeviceTests.Run(DeviceTests.NewFilesDirectory(), before, () =>
			{
				lock (fixture.Server.Store)
					fixture.Server.Store.Find<ZENREREX.Mobile.Contact>(new Guid("21000000-0000-0000-0000-000000000101")).Name = "Albers";
			}, "pull");
			// Screen 8 holds only the first page; the next rows appear on screen 9, after
			// scrolling.
			Assert.Contains("Partner 25", screens[8]);
			Assert.DoesNotContain("Weber", screens[8]);
			Assert.Contains("Weber | Lindenweg 3, 14467 Potsdam", screens[9]);
			Assert.Contains("Partner 01", screens[10]);
			// Screen 10 was drawn before the change and still shows the old row; only the pull on
			// screen 11 brings the rename.
			Assert.Contains("Albers", screens[11]);
			Assert.DoesNotContain("Partner 01", screens[11]);
		}

		[Fact]
		public void OpensTheRowsOfAContactsDetails()
		{
			string[] screens = Run("tap Contacts", "tap Customers", "tap \"Müller GmbH\"", "tap \"All contact persons\"", "back", "tap Subcontacts", "back",
				"tap ERP", "tap \"Open items\"", "back", "back", "tap Projects", "back", "tap \"Thomas Müller\"", "tap Relationships",
				"back", "back", "tap Campaigns", "tap Closed", "tap \"Christmas cards 2025\"",
				"tap \"Schmidt Bürobedarf KG\"", "tap (create)", "type \"Match code\" SCHMIDT2", "menu Done", "back");
			// The first contact is the oldest history entry of the company (for a contact person, also those naming no contact person).
			string first = "- First contact | " + DateTime.Today.AddDays(-24).ToString("MM/dd/yyyy 15:00", System.Globalization.CultureInfo.InvariantCulture);
			// Screen 9 shows the company's details and screen 20 a contact person's, and both
			// carry the same first-contact line. The expected date is written in invariant
			// month/day/year form, so it does not depend on the machine's culture.
			Assert.Contains(first, screens[9]);
			Assert.Contains("- Last contact | ", screens[9]);
			Assert.Contains(first, screens[20]);
			Assert.Contains("Sabine Klein | Sales Manager", screens[10]);
			Assert.Contains("Müller GmbH Niederlassung Hamburg", screens[12]);
			// Amounts use comma thousands separators, a decimal point and a trailing euro sign.
			Assert.Contains("Credit limit | 50,000.00 €", screens[14]);
			Assert.Contains("RE-2026-0412 | 11,900.00 €", screens[15]);
			Assert.Contains("Website relaunch Müller GmbH", screens[18]);
			Assert.Contains("# Dr. Thomas Müller", screens[20]);
			Assert.Contains("Jonas Berg | Business partner", screens[21]);
			// Screen 24 lists the open campaigns and screen 25, after "tap Closed", the closed
			// ones; neither list shows the other's campaign.
			Assert.Contains("- Spring mailing", screens[24]);
			Assert.DoesNotContain("Christmas cards", screens[24]);
			Assert.Contains("- Christmas cards 2025", screens[25]);
			Assert.DoesNotContain("Spring mailing", screens[25]);
			Assert.Contains("# Christmas cards 2025", screens[26]);
			// Screen 26 is the campaign's member list: one company is a member and the other is
			// not.
			Assert.Contains("Schmidt Bürobedarf KG | Industriestraße 7", screens[26]);
			Assert.DoesNotContain("Nordwind", screens[26]);
			// A member edited from the campaign's list stays in it.
			Assert.Contains("Schmidt Bürobedarf KG", screens[31]);
		}

		[Fact]
		public void AddsAndEditsAHistoryEntryAndLogsACall()
		{
			string[] screens = Run("tap Contacts", "tap Customers", "tap \"Müller GmbH\"", "tap History", "tap (add)", "type Description \"Sent the price list\"", "menu Done",
				"tap \"Sent the price list\"", "tap (create)", "type Description \"Sent the new price list\"", "menu Done", "back", "back",
				"menu \"Simulate call...\"", "type Notes \"Asked for a discount\"", "menu Done", "tap History");
			// Count from 7: "(add)" is screen 11, the list after saving is 13, and on the saved
			// entry "(create)" opens the edit form at 15. The call logged from the company's menu
			// at screen 20 appears with its notes on the history list, screen 23.
			Assert.Contains("# New history entry", screens[11]);
			Assert.Contains("Sent the price list", screens[13]);
			Assert.Contains("# Edit history entry", screens[15]);
			Assert.Contains("Sent the new price list", screens[18]);
			Assert.Contains("# Simulate call", screens[20]);
			Assert.Contains("Incoming call", screens[23]);
			Assert.Contains("Asked for a discount", screens[23]);
		}

		[Fact]
		public void CreatesCopiesMovesAndDeletesAContact()
		{
			string[] screens = Run("tap Contacts", "tap Private", "tap (add)", "type Company \"Kramer Logistik\"", "tap \"Add address\"", "type Street \"Ringstraße 5\"",
				"type \"Postal code\" 04109", "type City Leipzig", "menu Done", "tap \"Add phone number\"", "type \"Area code\" 0341", "type Number 555123", "menu Done",
				"tap \"Add email address\"", "type \"Email address\" info@kramer.example", "menu Done", "menu Done", "tap \"Kramer Logistik\"", "back",
				"long \"Kramer Logistik\"", "tap Copy...", "tap Customers", "back", "tap Customers", "back", "tap Private",
				"long \"Kramer Logistik\"", "tap Move...", "tap Suppliers", "back", "tap Suppliers",
				"long \"Kramer Logistik\"", "tap Delete...", "type \"Delete contact\" OK", "tap OK", "back", "tap Suppliers");
			// Each "Add ..." row opens its own form, and "menu Done" returns to the contact form.
			// The second Done in a row saves the contact, and screen 24 shows its details with the
			// address, phone and email.
			Assert.Contains("Ringstraße 5 | 04109 Leipzig", screens[24]);
			Assert.Contains("0341 555123", screens[24]);
			Assert.Contains("info@kramer.example", screens[24]);
			// Copying into Customers puts the copy on the Customers list, screen 30. Moving the
			// original to Suppliers lists it there, screen 37.
			Assert.Contains("Kramer Logistik | Ringstraße 5, 04109 Leipzig", screens[30]);
			Assert.Contains("Kramer Logistik", screens[37]);
			// Deleting requires "OK" typed into the confirmation before the button is pressed.
			// Afterwards the Suppliers list, screen 43, keeps the other company but not the
			// deleted one.
			Assert.Contains("Schmidt Bürobedarf KG", screens[43]);
			Assert.DoesNotContain("Kramer Logistik", screens[43]);
		}

		[Fact]
		public void EditsAContactAndSelectsSeveralToDelete()
		{
			string[] screens = Run("tap Contacts", "tap Suppliers", "tap (add)", "type Company \"Alpha Bau\"", "menu Done", "tap (add)", "type Company \"Beta Bau\"", "menu Done",
				"long \"Alpha Bau\"", "tap Edit...", "tap \"Contact persons\"", "back", "type \"Match code\" ALPHA", "tap \"Assigned to\"", "tap \"David Demo\"", "menu Done", "tap \"Alpha Bau\"", "back",
				"menu Select", "tap \"Alpha Bau\"", "tap \"Beta Bau\"", "pull", "menu Delete...", "type \"Delete contacts\" OK", "tap OK", "back", "tap Suppliers");
			// "Edit..." from the long-press menu opens the edit form, whose "Contact persons" row
			// opens a sub-list (17). Going back returns to the form (18). The typed match code and
			// the picked assignee show on the details, screen 23.
			Assert.Contains("# Contact persons", screens[17]);
			Assert.Contains("# Edit contact", screens[18]);
			Assert.Contains("[Alpha Bau]", screens[18]);
			Assert.Contains("Match code | ALPHA", screens[23]);
			Assert.Contains("Assigned to | David Demo", screens[23]);
			Assert.Contains("Beta Bau", screens[25]);
			// While rows are selected, pulling the list does not reload it and keeps the selection.
			Assert.Contains("[x]  | Beta Bau", screens[28]);
			// One delete removes both selected rows: the Suppliers list on screen 33 keeps the
			// other company and neither new one.
			Assert.DoesNotContain("Bau", screens[33]);
			Assert.Contains("Schmidt Bürobedarf KG", screens[33]);
		}

		[Fact]
		public void HandsNumbersAddressesAndTheWebsiteToOtherApps()
		{
			string[] screens = Run("tap Contacts", "tap Customers", "tap \"Müller GmbH\"", "tap \"030 1234560\"", "tap Call", "tap \"030 1234569\"", "tap \"Send SMS\"",
				"tap \"Hauptstraße 1\"", "tap \"Show map in Google Maps...\"", "tap www.mueller.example",
				"position 52.52 13.405", "tap \"Hauptstraße 1\"", "tap \"Show route in Google Maps...\"", "tap \"Hauptstraße 1\"", "tap \"Show map...\"");
			// An action that leaves the app is printed as the intent action and data handed to
			// another app; the phone number loses its space.
			Assert.Contains("sent to another app: android.intent.action.DIAL, tel:0301234560", screens[11]);
			Assert.Contains("sent to another app: android.intent.action.VIEW, sms:0301234569", screens[13]);
			// The address goes out with "ß" spelled "ss" and spaces turned into "+".
			Assert.Contains("sent to another app: android.intent.action.VIEW, http://maps.google.com/?q=Hauptstrasse+1", screens[15]);
			Assert.Contains("sent to another app: android.intent.action.VIEW, http://www.mueller.example", screens[16]);
			// "position" sets the device location, which the route request sends as its start,
			// with five decimals.
			Assert.Contains("sent to another app: android.intent.action.VIEW, http://maps.google.com/?saddr=52.52000,13.40500&daddr=Hauptstrasse+1", screens[19]);
			// "Show map..." without a service name opens the app's own map on screen 21. It
			// centres on and marks the company at coordinates other than the device's position.
			Assert.Contains("# Map", screens[21]);
			Assert.Contains("(map) camera 52.53230, 13.38460, zoom 15\n(marker) Müller GmbH at 52.53230, 13.38460", screens[21].Replace("\r", ""));
		}
	}
}
