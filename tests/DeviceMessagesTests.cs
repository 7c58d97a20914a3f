/*
 * Drives the messages module after an admin login that ends with the drawer open, and checks the
 * screen text the commands leave. Run gets a fresh files folder, while RunIn takes one from the
 * caller so that a test can later inspect what the app stored there. The attachment test uses this
 * to read the downloaded PDFs from the folder's temp subfolder. Both helpers skip the login
 * screens and the screen before the first command, so screens[0] follows commands[0]. One
 * assertion is computed from today's date, so its expected text moves with the clock.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ZENREREX.Tests
{
	/// <summary>The messages module driven on the device as a user reaches it: drawer, rows, long-press menus, toolbar and floating button.</summary>
	[Collection("Server")]
	public class DeviceMessagesTests : IClassFixture<DeviceServerFixture>
	{
		private readonly ServerFixture fixture;

		public DeviceMessagesTests(DeviceServerFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>Logs in, opens the drawer and runs the commands; the result holds the screen after each of them.</summary>
		private string[] Run(params string[] commands)
		{
			return RunIn(DeviceTests.NewFilesDirectory(), commands);
		}

		/// <summary>As Run, with the app's files in the folder given.</summary>
		private string[] RunIn(string files, params string[] commands)
		{
			// Login ends by opening the drawer, so the first command of every test picks a drawer
			// entry.
			string[] login = DeviceTests.LoginCommands(fixture, "admin").Concat(new[] { "menu Done", "drawer" }).ToArray();
			// Skipping one screen more than login.Length drops the screen shown before the first
			// command, unlike the documents and overview helpers, so the result has exactly one
			// screen per command.
			return DeviceTests.Run(files, login.Concat(commands).ToArray()).Skip(login.Length + 1).ToArray();
		}

		[Fact]
		public void BrowsesFoldersAndTheMessagesOfAContact()
		{
			string[] screens = Run("tap Messages", "tap Inbox", "back", "tap Drafts", "back", "tap Sent",
				"drawer", "tap Contacts", "tap Customers", "tap \"Müller GmbH\"", "tap Messages");
			Assert.Contains("- Deleted items", screens[0]);
			Assert.Contains("Thomas Müller | Yesterday | Offer for the framework contract", screens[1]);
			Assert.Contains("Schmidt Bürobedarf KG | Yesterday | Price list 2027", screens[3]);
			// Recent rows show Yesterday or Day before yesterday, while this three-day-old message
			// shows its date: today minus three days, formatted MM/dd/yyyy with the invariant
			// culture so the text does not depend on the machine's culture.
			Assert.Contains("Jonas Berg | " + System.DateTime.Today.AddDays(-3).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture) + " | Meeting next week", screens[5]);
			Assert.Contains("Sabine Klein | Day before yesterday | Delivery dates", screens[10]);
		}

		[Fact]
		public void ReadsAMessageItsHeadersAnnotationsAndAttachment()
		{
			string files = DeviceTests.NewFilesDirectory();
			// The commands walk through one message: its headers are shown, an annotation is
			// added, edited and deleted, and its attachment is opened and then forwarded by email
			// and opened again from Sent.
			string[] screens = RunIn(files, "tap Messages", "tap Inbox", "tap \"Offer for the framework contract\"", "menu \"Show email headers\"", "back",
				"menu \"Add annotation\"", "type \"Add annotation\" \"Offer checked\"", "tap OK", "long Offer.pdf", "tap \"Open with\"", "tap Offer.pdf", "back",
				"long \"Offer checked\"", "tap Edit...", "type \"Offer checked\" \"Offer checked twice\"", "tap OK", "long \"Offer checked twice\"", "tap Delete...", "tap Yes",
				"long Offer.pdf", "tap \"Send by email...\"", "tap (add)", "tap \"User or group\"", "tap \"David Demo\"", "type Subject \"Offer forwarded\"", "menu Send",
				"back", "back", "tap Sent", "tap \"Offer forwarded\"", "tap Offer.pdf");
			Assert.Contains("(web) Dear Anna, please find our offer attached.", screens[2]);
			Assert.Contains("From: \"Thomas Müller\" <thomas.mueller@mueller.example>", screens[3]);
			Assert.Contains("Anna Admin | Offer checked", screens[7]);
			Assert.Contains("sent to another app: android.intent.action.CHOOSER", screens[9]);
			Assert.Contains("# Offer.pdf", screens[10]);
			Assert.Contains("  * Edit...\n  * Delete...", screens[12]);
			Assert.Contains("Anna Admin | Offer checked twice", screens[15]);
			// Screen 18 follows the confirmed delete, so no annotation text may remain.
			Assert.DoesNotContain("Offer checked", screens[18]);
			// The e-mailed attachment is the file itself, not the reference the app uploads.
			Assert.Contains("# Offer.pdf", screens[30]);
			// Because the files folder came from RunIn, the test can check what the app
			// downloaded: each PDF in the temp subfolder must begin with %PDF-, so the attachment
			// arrived as real file content.
			string[] downloaded = Directory.GetFiles(Path.Combine(files, "temp"), "*.pdf");
			Assert.NotEmpty(downloaded);
			Assert.All(downloaded, file => Assert.StartsWith("%PDF-", File.ReadAllText(file)));
		}

		[Fact]
		public void WritesSendsAndSavesEmails()
		{
			// The first Send has no recipient and fails with a notice that OK dismisses.
			// Recipients then come from the contact search and from the user list, and a reply to
			// a sent message is saved as a draft.
			string[] screens = Run("tap \"New email\"", "menu Send", "tap OK", "tap (add)", "tap \"Contact or contact person\"", "type Search Müller", "enter",
				"tap \"Thomas Müller\"", "tap (add)", "tap \"User or group\"", "tap \"David Demo\"", "type Subject \"Framework contract\"", "type Text \"Thank you.\"",
				"menu Send", "drawer", "tap Messages", "tap Sent", "tap \"Meeting next week\"", "menu Reply...", "type Text \"Tuesday suits me.\"", "menu Save", "back", "back",
				"tap Drafts");
			Assert.Contains("Please specify at least one recipient.", screens[1]);
			// Screen 10 follows the tap on David Demo, and the To field lists both recipients with
			// a trailing separator.
			Assert.Contains("To: | [Thomas Müller, David Demo, ]", screens[10]);
			Assert.Contains("Framework contract | Thank you.", screens[16]);
			Assert.Contains("[RE: Meeting next week]", screens[18]);
			Assert.Contains("RE: Meeting next week | Tuesday suits me.", screens[23]);
		}

		[Fact]
		public void SwitchesTheSignatureAndTemplateOfADraft()
		{
			// The draft starts with the full signature, which is switched to Short. A template is
			// then applied that keeps the short signature, and finally No signature is chosen, so
			// the saved draft keeps the template text without a signature.
			string[] screens = Run("tap Messages", "tap (mail)", "menu \"Switch signature...\"", "tap Short", "menu \"Switch template...\"", "tap \"Offer follow-up\"",
				"menu \"Switch signature...\"", "tap \"No signature\"", "type Subject Follow-up", "type Text \"Any news?\"", "menu Save", "tap Drafts", "tap Follow-up");
			// This is the template body as the screens render it after the (web) marker; screens
			// 5, 7 and 12 all contain it.
			string template = "(web) Dear Sir or Madam, we would like to follow up on our offer. Do you have any questions about it? Kind regards";
			Assert.Contains("(web) -- Anna Admin Sales, ZENREREX Demo GmbH", screens[1]);
			Assert.Contains("(web) -- Anna\n", screens[3]);
			Assert.Contains(template + " -- Anna\n", screens[5]);
			Assert.Contains(template + "\n", screens[7]);
			Assert.Contains("[Any news?]", screens[12]);
			Assert.Contains(template + "\n", screens[12]);
		}

		[Fact]
		public void SendsAndAnswersShortMessages()
		{
			// A short message is sent to David Demo, and a task notification is answered by reply.
			// David's inbox on screen 12 shows both texts, while the user's own inbox on screen 14
			// does not show the first.
			string[] screens = Run("tap \"New short message\"", "tap \"David Demo\"", "type \"To: David Demo\" \"Please call me\"", "tap OK",
				"drawer", "tap Messages", "tap Notifications", "long \"Task: Prepare\"", "tap Reply...", "type \"To: David Demo\" \"Done tomorrow\"", "tap OK", "back",
				"tap \"Inbox of David Demo\"", "back", "tap Inbox");
			Assert.Contains("To: David Demo", screens[1]);
			Assert.Contains("Please call me", screens[12]);
			Assert.Contains("Done tomorrow", screens[12]);
			Assert.DoesNotContain("Please call me", screens[14]);
		}

		[Fact]
		public void ProcessesMovesAssignsAndFilesMessages()
		{
			// Select picks two inbox rows and marks them in progress. One is moved to David Demo's
			// inbox, a notification is assigned to a contact and filed to a history entry, the
			// other is taken out of processing, and an approval ends up in Sent.
			string[] screens = Run("tap Messages", "tap Inbox", "menu Select", "tap \"Please call Nordwind back\"", "tap \"Offer for the framework contract\"",
				"menu \"Mark as in progress\"", "back", "tap Processing", "long \"Please call Nordwind back\"", "tap Move...", "tap \"David Demo\"", "back", "tap \"Inbox of David Demo\"", "back",
				"tap Notifications", "long \"Backup finished\"", "tap \"Assign to contact\"", "type Search Weber", "enter", "tap \"Lindenweg 3\"",
				"long \"Backup finished\"", "tap \"File to history entry\"", "back", "tap Processing", "long \"Offer for the framework contract\"", "tap \"Mark as not processing...\"",
				"tap Yes", "back", "tap Inbox", "tap \"Offer for the framework contract\"", "back", "back", "tap Approve", "tap \"Discount for Nordwind\"", "menu Approve", "back", "tap Sent");
			// [x] is the checked box of a selected row in select mode.
			Assert.Contains("[x]  | David Demo | 08:15 | Please call Nordwind back", screens[4]);
			Assert.Contains("Offer for the framework contract", screens[7]);
			Assert.Contains("Please call Nordwind back", screens[7]);
			Assert.Contains("Please call Nordwind back", screens[12]);
			Assert.Contains("File to history entry", screens[20]);
			Assert.DoesNotContain("Backup finished", screens[21]);
			// Screen 26 follows the confirmation, so the message has left the processing list.
			// Reopened from the inbox on screen 29, its menu again offers Mark as in progress.
			Assert.DoesNotContain("Offer for the framework contract", screens[26]);
			Assert.Contains("Mark as in progress...", screens[29]);
			Assert.DoesNotContain("Mark as not processing", screens[29]);
			Assert.Contains("menu: Approve |", screens[33]);
			Assert.DoesNotContain("Discount for Nordwind", screens[34]);
			Assert.Contains("Jonas Berg | Yesterday | Discount for Nordwind", screens[36]);
		}

		[Fact]
		public void AnswersAnInvitationAndPrintsAMessage()
		{
			// The invitation offers Decline on screen 2 but no longer after it is declined and
			// reopened on screen 5. Print queues a job with the print service, and the status
			// dialog confirmed with OK shows In progress on screen 8.
			string[] screens = Run("tap Messages", "tap Inbox", "tap \"Invitation: Quarterly planning\"", "menu Decline", "back", "tap \"Invitation: Quarterly planning\"", "menu Print...",
				"menu \"Mark as in progress...\"", "tap OK");
			Assert.Contains("menu: Accept | Accept conditionally | Decline |", screens[2]);
			Assert.Contains("menu: Accept | Accept conditionally | Mark", screens[5]);
			Assert.Contains("sent to the print service: ZENREREX 31000000-0000-0000-0000-000000000007, Queued", screens[6]);
			Assert.Contains("- Status\n- In progress", screens[8]);
		}
	}
}
