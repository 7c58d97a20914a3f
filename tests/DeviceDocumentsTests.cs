/*
 * Drives the app's document module through scripted device commands after an admin login that ends
 * on the documents' category tree, and checks the text of the screens the commands leave. Each
 * test builds one command list, hands it to RunInDocuments and reads the returned screens by
 * index, so that index n is the screen after the n-th command. Picture writes a throwaway file
 * under the temp folder, which the "picture" command hands to the camera or gallery step. The
 * class belongs to the "Server" test collection, so xUnit does not run it in parallel with other
 * classes of that collection.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZENREREX.Tests
{
	/// <summary>
	/// The documents and the ZIP viewer, driven on the device against the replacement server.
	/// </summary>
	[Collection("Server")]
	public class DeviceDocumentsTests : IClassFixture<DeviceServerFixture>
	{
		/// <summary>
		/// Held as the base ServerFixture; here it only feeds the login commands.
		/// </summary>
		private readonly ServerFixture fixture;

		public DeviceDocumentsTests(DeviceServerFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>Logs in, opens the documents and runs the commands; the screens after login (the category tree first) follow.</summary>
		private string[] RunInDocuments(params string[] commands)
		{
			// After the login steps, the drawer is opened and Documents tapped, so the login part
			// ends on the category tree.
			string[] login = DeviceTests.LoginCommands(fixture, "admin").Concat(new[] { "menu Done", "drawer", "tap Documents" }).ToArray();
			// Each run starts with a fresh files folder. Run returns the screen before the first
			// command followed by one screen per command, so skipping login.Length screens leaves
			// the tree at index 0 and the screen after commands[k] at index k+1.
			return DeviceTests.Run(DeviceTests.NewFilesDirectory(), login.Concat(commands).ToArray()).Skip(login.Length).ToArray();
		}

		/// <summary>A picture file for the camera or the gallery to hand over.</summary>
		private static string Picture()
		{
			// A new Guid on each call keeps files from separate calls apart; the file is left in
			// the temp folder after the test.
			string file = Path.Combine(Path.GetTempPath(), "picture-" + Guid.NewGuid().ToString("N") + ".jpg");
			// A fixed short byte sequence is enough content for the picture steps; the tests check
			// only the names on screens, never the bytes.
			File.WriteAllBytes(file, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0x4A, 0x46, 0x49, 0x46, 0, 1, 0xFF, 0xD9 });
			return file;
		}

		/// <summary>
		/// Index 2 is the Contracts list after grouping by keywords, and index 9 is the contact's
		/// documents after grouping by category, whose menu then offers to stop grouping.
		/// </summary>
		[Fact]
		public void CategoriesGroupByKeywordsAndAContactsDocumentsByCategory()
		{
			string[] screens = RunInDocuments("tap Contracts", "menu \"Group by keywords\"", "back", "drawer", "tap Contacts", "tap Customers",
				"tap \"Müller GmbH\"", "tap Documents", "menu \"Group by category\"");
			Assert.Contains("- Contracts\n- Offers\n- Favorites", screens[0]);
			Assert.Contains("Framework contract Müller GmbH.pdf", screens[1]);
			Assert.Contains("Service agreement draft.docx", screens[1]);
			Assert.Contains("- Keywords: Contract\n- Framework contract Müller GmbH.pdf", screens[2]);
			Assert.Contains("- Keywords: No keywords\n- Service agreement draft.docx", screens[2]);
			Assert.Contains("# Documents   menu: Select | Stop grouping by category", screens[9]);
			Assert.Contains("- Category: Contracts\n- Framework contract Müller GmbH.pdf", screens[9]);
		}

		[Fact]
		public void OpensAPdfAConvertedWordFileItsOriginalAndAZipEntry()
		{
			// Counted from the tree, screen 2 is the opened PDF, 5 the chooser from "Open
			// with...", 6 the Word file, 8 its long-press menu, 9 the chooser for the original
			// format, 12 the ZIP's entry list and 13 the view intent for readme.txt.
			string[] screens = RunInDocuments("tap Contracts", "tap \"Framework contract Müller GmbH\"", "back", "long \"Framework contract Müller GmbH\"",
				"tap \"Open with...\"", "tap \"Service agreement draft\"", "back", "long \"Service agreement draft\"", "tap \"Open in original format with...\"",
				"back", "tap Offers", "tap \"Product images Nordwind\"", "tap readme.txt");
			Assert.Contains("# Framework contract Müller GmbH.pdf", screens[2]);
			Assert.Contains("sent to another app: android.intent.action.CHOOSER,  (android.intent.action.VIEW, content://", screens[5]);
			Assert.Contains("# Service agreement draft.docx", screens[6]);
			Assert.Contains("* Open as PDF with...", screens[8]);
			// The regex requires the original-format chooser to carry a content URI ending in
			// .docx rather than the converted file.
			Assert.Matches("sent to another app: android.intent.action.CHOOSER,  \\(android.intent.action.VIEW, content://[^)]*\\.docx\\)", screens[9]);
			Assert.Contains("- readme.txt\n- images/list.txt", screens[12]);
			Assert.Matches("sent to another app: android.intent.action.VIEW, content://.*\\.txt", screens[13]);
		}

		[Fact]
		public void AddsPicturesEditsOneAndDeletesBothWithSelect()
		{
			string picture = Picture();
			// The same picture file is offered twice: first through the camera entry under its
			// default "Picture of" description, then through photos, where typing over the file's
			// name renames it Shelf photo. That one is then renamed Shelf photo left, and both are
			// selected and deleted.
			string[] screens = RunInDocuments("tap Offers", "picture " + picture, "tap (add)", "tap \"Picture from camera...\"", "tap OK",
				"picture " + picture, "tap (add)", "tap \"Picture from photos...\"", "type \"" + Path.GetFileNameWithoutExtension(picture) + "\" \"Shelf photo\"", "tap OK",
				"long \"Shelf photo\"", "tap \"Properties...\"", "tap (create)", "type \"Shelf photo\" \"Shelf photo left\"", "menu Done", "back", "back", "tap Offers",
				"menu Select", "tap \"Shelf photo left\"", "tap \"Picture of\"", "menu \"Delete...\"", "tap Yes", "back", "tap Offers");
			Assert.Contains("[Picture of ", screens[4]);
			Assert.Contains("- Shelf photo.JPG", screens[10]);
			Assert.Contains("- Picture of ", screens[10]);
			Assert.Contains("# Edit document", screens[13]);
			Assert.Contains("- Shelf photo left |", screens[15]);
			Assert.Contains("- Shelf photo left.JPG", screens[18]);
			Assert.Contains("Do you really want to delete the selected documents?", screens[22]);
			// After the delete is confirmed and Offers is reopened, neither picture remains and
			// only the ZIP is listed.
			Assert.DoesNotContain("Shelf photo", screens[25]);
			Assert.DoesNotContain("Picture of", screens[25]);
			Assert.Contains("Product images Nordwind.zip", screens[25]);
		}

		[Fact]
		public void SendsByEmailOffersTheProjectsMovesAndDeletesOne()
		{
			string picture = Picture();
			// The steps cover emailing a PDF, opening the project picker, moving a new picture to
			// Contracts and deleting it there, and finally emailing the ZIP and opening it from
			// Sent.
			string[] screens = RunInDocuments("tap Contracts", "long \"Framework contract Müller GmbH\"", "tap \"Send by email...\"", "back", "tap Yes",
				"long \"Service agreement draft\"", "tap \"Associate project...\"", "back",
				"back", "tap Offers", "picture " + picture, "tap (add)", "tap \"Picture from photos...\"", "type \"" + Path.GetFileNameWithoutExtension(picture) + "\" \"Crate photo\"", "tap OK",
				"long \"Crate photo\"", "tap \"Move...\"", "tap Contracts", "back", "tap Contracts", "long \"Crate photo\"", "tap \"Delete...\"", "tap Yes",
				"back", "tap Contracts", "back", "tap Offers", "long \"Product images Nordwind\"", "tap \"Send by email...\"", "tap (add)", "tap \"User or group\"",
				"tap \"David Demo\"", "type Subject \"Product images\"", "menu Send", "drawer", "tap Messages", "tap Sent", "tap \"Product images\"", "tap \"Product images Nordwind.zip\"");
			Assert.Contains("# New email", screens[3]);
			Assert.Contains("- Attachments\n- Framework contract Müller GmbH.pdf", screens[3]);
			// Linking itself is left to the projects' tests, which count the links of the only active project.
			Assert.Contains("# Select project\n- [()]\n- P0001: Website relaunch Müller GmbH", screens[7]);
			// Screens 15 to 25 follow the crate photo: listed in Offers after it is added, gone
			// from Offers after the move, present in Contracts, and gone again after the delete.
			Assert.Contains("- Crate photo.JPG", screens[15]);
			Assert.DoesNotContain("Crate photo", screens[18]);
			Assert.Contains("- Crate photo.JPG", screens[20]);
			Assert.DoesNotContain("Crate photo", screens[25]);
			// The e-mailed ZIP is the document's file: its entries are listed.
			Assert.Contains("- readme.txt\n- images/list.txt", screens[39]);
		}
	}
}
