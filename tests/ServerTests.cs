/*
 * Starts the stub HTTP server inside the test process with the sample data and runs the client
 * library against it. ServerFixture picks a free loopback port, serves on it and stops the server
 * on Dispose; DeviceServerFixture gives each device test class an instance of its own, while the
 * "Server" collection shares one ServerFixture among ServerTests and keeps the collection's
 * classes from running in parallel. Client keeps its connection in static state, so each test logs
 * in before its requests, and Run bounds each test's task by a time limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Server;
using Stub = ZENREREX.Server.Stub;

namespace ZENREREX.Tests
{
	/// <summary>
	/// The replacement server started in-process on a free loopback port with the sample data.
	/// </summary>
	public class ServerFixture : IDisposable
	{
		public ServerFixture()
		{
			// Binding to port 0 lets the operating system choose a free port; reading it and then
			// stopping the listener frees it for the server started next.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// The data comes from sample-data.json beside the test assembly and is loaded anew for
			// each fixture, so one fixture's changes stay with it.
			Server = new Stub.HttpServer(Stub.Store.Load(Path.Combine(AppContext.BaseDirectory, "sample-data.json")), port);
			Server.Start();
		}

		public Stub.HttpServer Server { get; }

		public string Host
		{
			get { return "127.0.0.1:" + Server.Port; }
		}

		public static string Hash(string password)
		{
			// SHA-1 of the UTF-8 bytes as uppercase hex; the login is given this hash, not the
			// password.
			return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(password)));
		}

		public void Dispose()
		{
			// Also used by one test to make a server vanish while the client still points at it.
			Server.Dispose();
		}
	}

	/// <summary>A server of its own, with fresh sample data, for each class of device tests: their saves do not meet another class's.</summary>
	public class DeviceServerFixture : ServerFixture
	{
	}

	[CollectionDefinition("Server")]
	public class ServerCollection : ICollectionFixture<ServerFixture>
	{
	}

	/// <summary>
	/// The client's own code (Client and the model's calls) against the replacement server, one test for each
	/// group of request kinds. Every test runs under a time limit.
	/// </summary>
	[Collection("Server")]
	public class ServerTests
	{
		/// <summary>
		/// Fixed ids of records in the sample data, used to ask for them and to recognise them in
		/// answers.
		/// </summary>
		private static readonly Guid Admin = new Guid("10000000-0000-0000-0000-000000000001"), Sales = new Guid("11000000-0000-0000-0000-000000000001"), Room = new Guid("12000000-0000-0000-0000-000000000001");
		private static readonly Guid Customers = new Guid("20000000-0000-0000-0000-000000000001"), Suppliers = new Guid("20000000-0000-0000-0000-000000000002"), ContactFavorites = new Guid("20000000-0000-0000-0000-000000000004");
		private static readonly Guid Mueller = new Guid("21000000-0000-0000-0000-000000000001"), Thomas = new Guid("22000000-0000-0000-0000-000000000001");
		private static readonly Guid Inbox = new Guid("30000000-0000-0000-0000-000000000001"), Unread = new Guid("30000000-0000-0000-0000-000000000003"), Drafts = new Guid("30000000-0000-0000-0000-000000000006"), Offer = new Guid("31000000-0000-0000-0000-000000000001");
		private static readonly Guid Contracts = new Guid("40000000-0000-0000-0000-000000000001"), Offers = new Guid("40000000-0000-0000-0000-000000000002"), Pdf = new Guid("41000000-0000-0000-0000-000000000001"), Zip = new Guid("41000000-0000-0000-0000-000000000002");
		private static readonly Guid CallWithNordwind = new Guid("51000000-0000-0000-0000-000000000003"), WeeklyReminder = new Guid("52000000-0000-0000-0000-000000000002");
		private static readonly Guid SalesTasks = new Guid("53000000-0000-0000-0000-000000000002"), OfferTask = new Guid("54000000-0000-0000-0000-000000000001"), Website = new Guid("61000000-0000-0000-0000-000000000001");

		private readonly ServerFixture fixture;

		public ServerTests(ServerFixture fixture)
		{
			this.fixture = fixture;
		}

		private async Task Login()
		{
			// Checks for Ok, so a failed connect stops the test here rather than at a later
			// request.
			Assert.Equal(Client.ConnectResults.Ok, await Client.ConnectAsync(fixture.Host, false, false, "admin", ServerFixture.Hash("admin")));
		}

		private static void Run(Func<Task> test)
		{
			// WaitAsync throws a TimeoutException after 60 seconds without stopping the test's
			// task; GetResult rethrows a failure as it is, not wrapped in an AggregateException.
			test().WaitAsync(TimeSpan.FromSeconds(60)).GetAwaiter().GetResult();
		}

		private static byte[] Download(string path)
		{
			using (var http = new HttpClient())
			{
				// The session goes into the query, after "&" when the path already has one, e.g.
				// "/DocumentData?Guid=x" becomes "...?Guid=x&SessionId=...", and after "?"
				// otherwise; the id is escaped.
				return http.GetByteArrayAsync(Client.Server + path + (path.Contains('?') ? "&" : "?") + "SessionId=" + Uri.EscapeDataString(Client.SessionId)).GetAwaiter().GetResult();
			}
		}

		[Fact]
		public void AWrongPasswordFailsTheLoginAndNoSessionIsUnauthorized()
		{
			Run(async () =>
			{
				Assert.Equal(Client.ConnectResults.LoginFailed, await Client.ConnectAsync(fixture.Host, false, false, "admin", ServerFixture.Hash("wrong")));
				using (var http = new HttpClient())
				{
					// No SessionId is sent, so the stub answers 401.
					var response = await http.GetAsync("http://" + fixture.Host + "/Contacts?Kind=ContactsSpecial");
					Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
				}
				await Login();
				// The build, the version check, the user and the special categories are known to
				// Client once the login has succeeded.
				Assert.Equal(200, Client.ServerBuild);
				Assert.True(Client.ZENREREXVersionGreaterOrEqual("5.5"));
				Assert.Equal(Admin, Client.User.Guid);
				Assert.Equal(Inbox, Client.MessagesSpecialCategoryInbound);
				Assert.Equal(ContactFavorites, Client.ContactsSpecialCategoryFavorites);
			});
		}

		[Fact]
		public void ARequestToAServerThatHasGoneFailsAfterOneReconnect()
		{
			Run(async () =>
			{
				// A second server of its own, so stopping it leaves the shared one running; the
				// next test's Login connects Client back to the shared host.
				var gone = new ServerFixture();
				Assert.Equal(Client.ConnectResults.Ok, await Client.ConnectAsync(gone.Host, false, false, "admin", ServerFixture.Hash("admin")));
				gone.Dispose();
				// Both the GET and the POST path end in a WebException once the server is gone.
				await Assert.ThrowsAsync<WebException>(() => Client.GetAsync(new ContactsRequest { Kind = ContactsRequestKinds.ContactsSpecial }));
				await Assert.ThrowsAsync<WebException>(() => Client.PostAsync(new ContactsRequest { Kind = ContactsRequestKinds.ContactsSpecial }));
			});
		}

		[Fact]
		public void ContactsAreListedSavedMovedLinkedAndSearched()
		{
			Run(async () =>
			{
				await Login();
				var start = await Client.GetAsync(new ContactsRequest { Kind = ContactsRequestKinds.ContactsSpecial });
				Assert.True(start.Categories.FindIndex(c => c.Name == "Customers") < start.Categories.FindIndex(c => c.Name == "Key accounts"));
				ContactsCategory loaded = null;
				// The handler catches the category the refresh delivers and is removed right
				// after, so later refreshes do not write into this test's local.
				Refreshs.RefreshContactsCategoryEventHandler onCategory = category => { loaded = category; return Task.CompletedTask; };
				Refreshs.RefreshContactsCategory += onCategory;
				await Refreshs.InvokeRefreshContactsCategory(Customers);
				Refreshs.RefreshContactsCategory -= onCategory;
				Assert.Equal("Customers", loaded.Name);
				// With offset 0 and limit 1 only the first contact of the category comes back.
				var page = await Client.GetAsync(new ContactsRequest { Kind = ContactsRequestKinds.Category, Parent = Customers, PagingOffset = 0, PagingLimit = 1 });
				Assert.Single(page.Contacts);

				// Asking for a single contact with only a parent gives a template for a new one,
				// with its Guid already chosen and the salutations to pick from.
				var template = await Client.GetAsync(new ContactsRequest { Kind = ContactsRequestKinds.Single, Parent = Customers });
				Assert.NotNull(template.Contact.Guid);
				Assert.NotEmpty(template.Salutations);
				// Only the new values are sent, under the template's Guid, and the address is
				// marked as an insert.
				var difference = new Contact { Guid = template.Contact.Guid, Name = "Testfirma", Addresses = new List<Address> { new Address { Guid = Guid.NewGuid(), Street = "Weg 1", City = "Köln", ModificationType = ModificationTypes.Insert } } };
				var saved = await Client.PostOrGetAsync(new ContactsActionsRequest { Kind = ContactsActionsRequestKinds.New, Parent = Customers, Contact = difference });
				Assert.True(saved.Ok);
				Assert.Contains(Customers, saved.ShowForCategories);
				Guid guid = saved.Contact.Guid.Value;
				// The update carries only Name2; the answer still has the name and the address, so
				// fields not sent are kept.
				var updated = await Client.PostOrGetAsync(new ContactsActionsRequest { Kind = ContactsActionsRequestKinds.Update, Contact = new Contact { Guid = guid, Name2 = "Zweigstelle" } });
				Assert.Equal("Testfirma", updated.Contact.Name);
				Assert.Equal("Köln", Assert.Single(updated.Contact.Addresses).City);
				Assert.True((await Client.PostOrGetAsync(new ContactsActionsRequest { Kind = ContactsActionsRequestKinds.PhoneNumberForContact, Parent = guid, PhoneNumber = new PhoneNumber { Guid = Guid.NewGuid(), Number = "12345", IsDefault = true } })).Ok);
				Assert.Equal("12345", Assert.Single((await Client.GetAsync(new ContactsRequest { Kind = ContactsRequestKinds.GetContactOrContactPerson, Guid = guid })).Contact.PhoneNumbers).Number);

				var forList = (await Client.GetAsync(new ContactsRequest { Kind = ContactsRequestKinds.GetContactForList, Guid = guid })).ContactForList;
				// Move and CopyAsLink work on a list of contacts in list form; the copy then shows
				// in Favorites flagged as a link.
				Assert.True(await new Contacts { forList }.Move(Suppliers));
				Assert.Contains((await Client.GetAsync(new ContactsRequest { Kind = ContactsRequestKinds.Category, Parent = Suppliers })).Contacts, c => c.Guid == guid);
				Assert.True(await new Contacts { forList }.CopyAsLink(ContactFavorites));
				Assert.Contains((await Client.GetAsync(new ContactsRequest { Kind = ContactsRequestKinds.Category, Parent = ContactFavorites })).Contacts, c => c.Guid == guid && c.IsLink == true);

				// A lower-case pattern finds "Nordwind AG" and contact persons as well.
				var found = await Client.GetAsync(new ContactsRequest { Kind = ContactsRequestKinds.Search, SearchPattern = "nordwind" });
				Assert.Contains(found.Contacts, c => c.Name == "Nordwind AG");
				Assert.Contains(found.Contacts, c => c.Kind == ContactKinds.ContactPerson);
				Assert.Equal(2, (await Client.GetAsync(new ContactsRequest { Kind = ContactsRequestKinds.ContactPerson, Parent = Mueller })).ContactPersons.Count);
				var history = await Client.GetAsync(new ContactsRequest { Kind = ContactsRequestKinds.History, Parent = Mueller, IncludePreview = true });
				Assert.Contains(history.History, h => h.HistoryEntry != null);
				Assert.Contains(history.History, h => h.Message != null && h.Message.Guid == Offer);
				// The template for a new history entry of the contact person Thomas names the
				// contact Mueller.
				var entry = await Client.GetAsync(new ContactsRequest { Kind = ContactsRequestKinds.HistoryEntry, Parent = Thomas });
				Assert.Equal(Mueller, entry.HistoryEntry.Contact.Guid);
				// Saving under the template's Guid with a subject lists Thomas in
				// ShowForContactsAndContactPersons.
				var note = await Client.PostOrGetAsync(new ContactsActionsRequest { Kind = ContactsActionsRequestKinds.AddHistoryEntry, Parent = Thomas, HistoryEntry = new HistoryEntry { Guid = entry.HistoryEntry.Guid, Subject = "Visit planned" } });
				Assert.Contains(Thomas, note.ShowForContactsAndContactPersons);
			});
		}

		[Fact]
		public void MessagesAreReadRepliedToWithAnAttachmentAndSaved()
		{
			Run(async () =>
			{
				await Login();
				var folders = await Client.GetAsync(new MessagesRequest { Kind = MessagesRequestKinds.GetCategories });
				// The unread folder's count before marking, so the check below can require a drop
				// of exactly one.
				int unread = folders.Categories.Single(c => c.Guid == Unread).Count.Value;
				var inbox = await Client.GetAsync(new MessagesRequest { Kind = MessagesRequestKinds.Query, Parent = Inbox, IncludePreview = true, PagingLimit = 25 });
				MessageForList offer = inbox.Messages.Single(m => m.Guid == Offer);
				Assert.True(offer.HasAttachments);
				Assert.True(await new Messages { offer }.MarkAsRead());
				Assert.Equal(unread - 1, (await Client.GetAsync(new MessagesRequest { Kind = MessagesRequestKinds.GetCategory, Guid = Unread })).Category.Count);

				// Edit_Reply returns a draft with a "RE: " subject and Thomas as its only
				// recipient.
				var reply = await Client.GetAsync(new MessagesRequest { Kind = MessagesRequestKinds.Edit_Reply, Guid = Offer });
				Message draft = reply.Message;
				Assert.StartsWith("RE: ", draft.Subject);
				Assert.Equal(Thomas, Assert.Single(draft.To).Guid);
				Guid attachment = Guid.NewGuid();
				byte[] bytes = Encoding.UTF8.GetBytes("meeting notes");
				// The upload's name argument is draft Guid, attachment Guid and URL-encoded file
				// name joined by "|"; the space in "notes 1.txt" is encoded as "+", and the stored
				// name comes back decoded.
				var upload = await Client.PostAsync(new EditEmailActionRequest(), new MemoryStream(bytes), draft.Guid.Value + "|" + attachment + "|" + WebUtility.UrlEncode("notes 1.txt"));
				Assert.True(upload.Ok);
				// Saves the reply with the first account offered and a text, after which it is
				// listed under Drafts.
				var save = await Client.PostOrGetAsync(new EditEmailActionRequest { Kind = EditEmailActions.Save, Guid = draft.Guid.Value, EmailAccount = reply.EmailAccounts[0], To = draft.To, Subject = draft.Subject, Text = "Thank you!" });
				Assert.True(save.Ok);
				var drafts = await Client.GetAsync(new MessagesRequest { Kind = MessagesRequestKinds.Query, Parent = Drafts });
				Assert.Contains(drafts.Messages, m => m.Guid == draft.Guid);
				var stored = await Client.GetAsync(new MessagesRequest { Kind = MessagesRequestKinds.Message, Guid = draft.Guid });
				Assert.Equal("notes 1.txt", Assert.Single(stored.Message.Attachments).FileName);
				// The attachment downloads byte for byte as uploaded, and the offer's message data
				// is a PDF.
				Assert.Equal(bytes, Download("/MessageAttachmentData?Guid=" + attachment));
				Assert.StartsWith("%PDF", Encoding.ASCII.GetString(Download("/MessageData?Guid=" + Offer)));
				Assert.NotEmpty((await Client.PostOrGetAsync(new EditEmailActionRequest { Kind = EditEmailActions.ListSignatures, Guid = draft.Guid.Value })).Signatures);
			});
		}

		[Fact]
		public void DocumentsAreListedUploadedDownloadedMovedAndUnzipped()
		{
			Run(async () =>
			{
				await Login();
				var tree = await Client.GetAsync(new DocumentsRequest { Kind = DocumentsRequestKinds.CategoryTree });
				Assert.Contains(tree.Categories, c => c.Guid == Contracts);
				var contracts = await Client.GetAsync(new DocumentsRequest { Kind = DocumentsRequestKinds.Category, Parent = Contracts, PagingLimit = 25 });
				Assert.Equal("pdf", contracts.Documents.Single(d => d.Guid == Pdf).FileType);
				Assert.StartsWith("%PDF", Encoding.ASCII.GetString(Download("/DocumentData?Guid=" + Pdf)));
				// ZipRequest lists a zip document's entries, and ZipEntryData fetches one by its
				// file name.
				var zip = await Client.GetAsync(new ZipRequest { Guid = Zip });
				Assert.Contains(zip.Entries, e => e.FileName == "images/list.txt");
				Assert.StartsWith("Product images", Encoding.UTF8.GetString(Download("/ZipEntryData?Guid=" + Zip + "&FileName=readme.txt")));

				// The client chooses the new document's Guid; the same Guid then names the content
				// upload and the download.
				var document = new Document { Guid = Guid.NewGuid(), DateTime = DateTime.Now, Description = "Minutes", FileType = "txt" };
				var created = await Client.PostOrGetAsync(new DocumentsActionsRequest { Kind = DocumentsActionsRequestKinds.NewDocument, Parent = Contracts, Document = document });
				Assert.Contains(Contracts, created.ShowForCategories);
				byte[] bytes = Encoding.UTF8.GetBytes("minutes of the meeting");
				Assert.True((await Client.PostAsync(new DocumentsActionsRequest(), new MemoryStream(bytes), document.Guid.Value.ToString())).Ok);
				Assert.Equal(bytes, Download("/DocumentData?Guid=" + document.Guid));
				// Move needs the list form, fetched with Single.
				var forList = (await Client.GetAsync(new DocumentsRequest { Kind = DocumentsRequestKinds.Single, Guid = document.Guid })).DocumentForList;
				Assert.True(await new Documents { forList }.Move(Offers));
				Assert.Contains((await Client.GetAsync(new DocumentsRequest { Kind = DocumentsRequestKinds.Category, Parent = Offers })).Documents, d => d.Guid == document.Guid);
			});
		}

		[Fact]
		public void TheCalendarServesAppointmentsRemindersAndTasks()
		{
			Run(async () =>
			{
				await Login();
				var overview = await Client.GetAsync(new OverviewRequest { Kind = OverviewRequestKinds.Reminders, IncludeBirthdays = true });
				Assert.Contains(overview.Appointments, a => a.Subject == "Team meeting");
				Assert.Contains(overview.Reminders, r => r.Subject.StartsWith("Send the contract"));
				Assert.Contains(overview.Tasks, t => t.Guid == OfferTask);

				// One request for the admin's next seven days with every kind of entry; it is sent
				// again after switching on unconfirmed appointments.
				var week = new AppointmentsRequest { Kind = AppointmentsRequestKinds.ForUserOrGroup, Parent = Admin, Active = true, InActive = true, IncludeReminders = true, IncludeBirthdays = true, IncludeTasks = true, FromDate = DateTime.Today, UntilDate = DateTime.Today.AddDays(7) };
				var calendar = await Client.GetAsync(week);
				// The Nordwind call only shows once IncludeUnconfirmedAppointments is set;
				// ChangeState below accepts it.
				Assert.DoesNotContain(calendar.Appointments, a => a.Guid == CallWithNordwind);
				Assert.Contains(calendar.Reminders, r => r.IsBirthday == true);
				Assert.Contains(calendar.Tasks, t => t.Guid == OfferTask);
				week.IncludeUnconfirmedAppointments = true;
				Assert.Contains((await Client.GetAsync(week)).Appointments, a => a.Guid == CallWithNordwind);
				Assert.Contains((await Client.GetAsync(new AppointmentsRequest { Kind = AppointmentsRequestKinds.Group, Parent = Sales, FromDate = DateTime.Today, UntilDate = DateTime.Today.AddDays(7) })).Appointments, a => a.Subject == "Trade fair");
				Assert.Contains((await Client.GetAsync(new AppointmentsRequest { Kind = AppointmentsRequestKinds.Resource, Parent = Room, PagingLimit = 25 })).Appointments, a => a.Subject == "Team meeting");
				Assert.Equal("Meeting room", (await Client.GetAsync(new AppointmentsRequest { Kind = AppointmentsRequestKinds.Resource, Guid = Room })).Resource.Name);

				var template = await Client.GetAsync(new AppointmentsRequest { Kind = AppointmentsRequestKinds.Appointment, Parent = Admin });
				// Adds an appointment under the template's Guid and times; the admin is in
				// ShowForUsersAndGroups.
				var added = await Client.PostOrGetAsync(new AppointmentsActionsRequest { Kind = AppointmentsActionsRequestKinds.AddAppointment, Appointment = new Appointment { Guid = template.Appointment.Guid, Subject = "Lunch", Start = template.Appointment.Start, End = template.Appointment.End } });
				Assert.Contains(Admin, added.ShowForUsersAndGroups);
				var invitation = (await Client.GetAsync(new AppointmentsRequest { Kind = AppointmentsRequestKinds.GetAppointment, Guid = CallWithNordwind })).Appointment;
				Assert.True(await new Appointments { invitation }.ChangeState(AppointmentParticipantStates.Accepted));
				Assert.Equal(AppointmentParticipantStates.Accepted, (await Client.GetAsync(new AppointmentsRequest { Kind = AppointmentsRequestKinds.GetAppointment, Guid = CallWithNordwind })).Appointment.StateOfUser);

				var weekly = (await Client.GetAsync(new RemindersRequest { Kind = RemindersRequestKinds.Individual, Guid = WeeklyReminder })).Reminder;
				Assert.True(await new Reminders { weekly }.Advance());
				// Advance moves the weekly reminder by exactly seven days from the value read
				// before the call.
				Assert.Equal(weekly.DateTime.Value.AddDays(7), (await Client.GetAsync(new RemindersRequest { Kind = RemindersRequestKinds.Individual, Guid = WeeklyReminder })).Reminder.DateTime);
				var reminder = await Client.GetAsync(new RemindersRequest { Kind = RemindersRequestKinds.LoadDetails, Parent = Admin });
				// ShowInOverview is true for a reminder due now.
				Assert.True((await Client.PostOrGetAsync(new RemindersActionsRequest { Kind = RemindersActionsRequestKinds.Create, Reminder = new Reminder { Guid = reminder.Reminder.Guid, Subject = "Call back", DateTime = DateTime.Now } })).ShowInOverview);

				var sales = await Client.GetAsync(new TasksRequest { Kind = TasksRequestKinds.ByCategory, Parent = SalesTasks, Active = true, PagingLimit = 25 });
				var task = (await Client.GetAsync(new TasksRequest { Kind = TasksRequestKinds.GetOneTaskByGuid, Guid = sales.Tasks.Single(t => t.Guid == OfferTask).Guid })).Task;
				// Marking done removes the task from its category's active list.
				Assert.True(await new Tasks { task }.MarkAsDone());
				Assert.DoesNotContain((await Client.GetAsync(new TasksRequest { Kind = TasksRequestKinds.ByCategory, Parent = SalesTasks, Active = true })).Tasks, t => t.Guid == OfferTask);
				var newTask = await Client.GetAsync(new TasksRequest { Kind = TasksRequestKinds.GetTaskEdit, Parent = SalesTasks });
				// The model's task type is named in full, as Task alone means the
				// System.Threading.Tasks type imported here.
				var savedTask = await Client.PostOrGetAsync(new TasksActionsRequest { Kind = TasksActionsRequestKinds.AddTask, Parent = SalesTasks, Task = new ZENREREX.Mobile.Complete.Task { Guid = newTask.Task.Guid, Text = "Send the invoice" } });
				Assert.Equal(SalesTasks, savedTask.Task.Category.Guid);
			});
		}

		[Fact]
		public void ProjectsServeTheirLinksAndHistory()
		{
			Run(async () =>
			{
				await Login();
				var open = await Client.GetAsync(new ProjectsRequest { Kind = ProjectsRequestKinds.All, Active = true, PagingLimit = 25 });
				Assert.Equal("P0001", Assert.Single(open.Projects).ProjectNo);
				var links = await Client.GetAsync(new ProjectsRequest { Kind = ProjectsRequestKinds.ProjectGetLinks, Parent = Website, LinksKind = ProjectsLinksKinds.All });
				Assert.Equal(5, links.Links.Count);
				// Asked for documents only, the same project has a single link, the PDF.
				Assert.Equal(Pdf, Assert.Single((await Client.GetAsync(new ProjectsRequest { Kind = ProjectsRequestKinds.ProjectGetLinks, Parent = Website, LinksKind = ProjectsLinksKinds.Documents })).Links).Document.Guid);

				// Linking the zip document puts it into the project's history, and removing the
				// link brings the count back to five; the last query has no LinksKind and still
				// gets all five.
				await Client.PostOrGetAsync(new ProjectsActionsRequest { Kind = ProjectsActionsRequestKinds.AddLink, Parent = Website, Link = new ProjectLink { LinkedObjectGuid = Zip, LinkedObjectType = ProjectLinkedObjectTypes.Document } });
				var history = await Client.GetAsync(new ContactsRequest { Kind = ContactsRequestKinds.ProjectHistory, Parent = Website });
				Assert.Contains(history.History, h => h.Document != null && h.Document.Guid == Zip);
				Assert.True((await Client.PostOrGetAsync(new ProjectsActionsRequest { Kind = ProjectsActionsRequestKinds.RemoveLinks, Parent = Website, Guids = new List<Guid> { Zip } })).Ok);
				Assert.Equal(5, (await Client.GetAsync(new ProjectsRequest { Kind = ProjectsRequestKinds.ProjectGetLinks, Parent = Website })).Links.Count);

				var template = await Client.GetAsync(new ProjectsRequest { Kind = ProjectsRequestKinds.GetProjectForEditing, Parent = Mueller });
				// The template says the server numbers projects; the new one gets P0003, after the
				// sample's P0001 and P0002.
				Assert.True(template.AutoProjectNo);
				var added = await Client.PostOrGetAsync(new ProjectsActionsRequest { Kind = ProjectsActionsRequestKinds.Add, Project = new Project { Guid = template.Project.Guid, Description = "Intranet", ContactOrContactPerson = new ContactForList { Guid = Mueller } } });
				Assert.Equal("P0003", added.Project.ProjectNo);
				Assert.Contains(Mueller, added.ShowForContactsAndContactPersons);
				Assert.Contains((await Client.GetAsync(new ProjectsRequest { Kind = ProjectsRequestKinds.OfContactOrContactPerson, Parent = Mueller })).Projects, p => p.Description == "Intranet");
			});
		}

		[Fact]
		public void UsersRecipientsImagesDeviceAndSwitchedOffModulesAnswer()
		{
			Run(async () =>
			{
				await Login();
				var all = await Client.GetAsync(new UsersRequest { Kind = UsersRequestKinds.UsersAndGroups });
				Assert.Equal(2, all.Users.Count);
				Assert.Equal("Sales", Assert.Single(all.UserGroups).Name);
				Assert.Equal("Sales", (await Client.GetAsync(new UsersRequest { Kind = UsersRequestKinds.UserGroup, Guid = Sales })).UserGroup.Name);
				// Client.Get is the synchronous call, used here for users, recipients and images.
				Assert.Equal("Anna Admin", Client.Get(new UsersRequest { Kind = UsersRequestKinds.UserForList, Guid = Admin }).UserForList.Name);
				var recipients = Client.Get(new RecipientsRequest { SearchPattern = "mueller" });
				Assert.Contains(recipients.Recipients, r => r.EmailAddress == "thomas.mueller@mueller.example");
				// The hash of the image named "Contact" is then used to fetch its data.
				string hash = Client.Get(new ImageHashRequest { Name = "Contact" }).Hash;
				Assert.NotNull(hash);
				byte[] png = Convert.FromBase64String(Client.Get(new ImageRequest { Hash = hash }).Data);
				// A PNG file starts with one byte followed by "PNG", so bytes 1 to 3 show the data
				// is a PNG image.
				Assert.Equal("PNG", Encoding.ASCII.GetString(png, 1, 3));
				// Registering the device with an empty push token still gets an answer.
				Assert.NotNull(await Client.PostOrGetAsync(new DeviceRequest { Platform = Platforms.Android, Id = "test", PushNotificationsToken = "" }));
				var campaigns = await Client.GetAsync(new CampaignsRequest { Kind = CampaignsRequestKinds.None });
				// Campaigns, switched off here, answer without a list.
				Assert.Null(campaigns.Campaigns);
			});
		}
	}
}
