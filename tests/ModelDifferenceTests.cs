/*
 * Checks what travels between the mobile client and the server: a task change posted as a
 * difference, a campaign parsed from JSV text, and an HTTP error turned into an exception. Serve
 * opens an HTTP listener on a free loopback port and handles the first request it receives on a
 * worker task. Meanwhile the test thread makes the client call, so a test sees both the raw
 * request and the client's result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ServiceStack.ServiceClient.Web;
using ServiceStack.Text;
using Xunit;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Tests
{
	/// <summary>
	/// A save sends a difference object: only the changed members are set, list items carry their
	/// ModificationType, and members marked IgnoreDataMember never travel.
	/// </summary>
	public class ModelDifferenceTests
	{
		[Fact]
		public void SaveSendsTheDifferenceObjectWithTheModificationTypeOfEachListItem()
		{
			Guid taskGuid = Guid.NewGuid(), linkGuid = Guid.NewGuid(), contactGuid = Guid.NewGuid();
			var difference = new ZENREREX.Mobile.Complete.Task
			{
				Guid = taskGuid,
				Text = "Call back",
				Links = new List<TaskLink> { new TaskLink { Guid = linkGuid, LinkedObjectType = TaskLinkedObjectTypes.ContactOrContactPerson, LinkedObjectGuid = contactGuid, ModificationType = ModificationTypes.Insert } }
			};
			// Called before the post; the body checks below show the sent link keeps its Insert
			// type and linked guid.
			difference.LinkSubEntries();

			string path = null, body = null;
			var response = Serve(request =>
			{
				path = request.Url.AbsolutePath;
				body = new StreamReader(request.InputStream).ReadToEnd();
				// The reply is JSV, which the client parses into the response's Ok flag.
				return (200, "{Ok:True}");
			}, client => client.Post(new TasksActionsRequest { Kind = TasksActionsRequestKinds.ChangeTask, Task = difference }));

			Assert.True(response.Ok);
			Assert.Equal("/TasksActions", path);
			// Members left unset, and those kept off the wire, appear nowhere in the raw body, not
			// even as empty values.
			Assert.DoesNotContain("Notes", body);
			Assert.DoesNotContain("RecurrenceRulesString", body);
			Assert.DoesNotContain("IsEmpty", body);
			// Parsing the raw body back with the same JSV serializer shows the set values, and
			// that an unset DueDate stays null.
			var sent = TypeSerializer.DeserializeFromString<TasksActionsRequest>(body);
			Assert.Equal(TasksActionsRequestKinds.ChangeTask, sent.Kind);
			Assert.Equal("Call back", sent.Task.Text);
			Assert.Null(sent.Task.DueDate);
			Assert.Equal(ModificationTypes.Insert, sent.Task.Links[0].ModificationType);
			Assert.Equal(contactGuid, sent.Task.Links[0].LinkedObjectGuid);
		}

		[Fact]
		public void ACampaignFromTheServerKeepsItsStatesAndLinksThemToIt()
		{
			// Parsed from JSV with one state; LinkSubEntries then points each state back at this
			// same campaign instance.
			var campaign = TypeSerializer.DeserializeFromString<Campaign>("{Name:Spring mailing,States:[{Guid:" + Guid.NewGuid() + "}]}");
			campaign.LinkSubEntries();
			Assert.Same(campaign, campaign.States[0].Campaign);
		}

		[Fact]
		public void AnHttpErrorBecomesAWebServiceExceptionWithTheServersMessage()
		{
			string query = null;
			var e = Assert.Throws<WebServiceException>(() => Serve<TasksResponse>(request =>
			{
				query = request.Url.PathAndQuery;
				return (401, "{ResponseStatus:{ErrorCode:Unauthorized,Message:Session expired}}");
			}, client => client.Get(new TasksRequest { Kind = TasksRequestKinds.GetCategory, Active = true })));

			// The GET puts the request's members into the query string, with the enum as its name
			// and the bool as True.
			Assert.Equal("/Tasks?Kind=GetCategory&Active=True", query);
			// A 401 whose body holds a ResponseStatus gives the exception its status code, error
			// code and the server's message.
			Assert.Equal(401, e.StatusCode);
			Assert.Equal("Unauthorized", e.ErrorCode);
			Assert.Equal("Session expired", e.Message);
		}

		/// <summary>
		/// Answers one request on a loopback port with the given status and JSV body.
		/// </summary>
		private static T Serve<T>(Func<HttpListenerRequest, (int, string)> handle, Func<JsvServiceClient, T> call)
		{
			// Port 0 makes the system pick a free port; it is released at once so HttpListener can
			// bind it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				listener.Start();
				// Only the first request that reaches the listener is handled.
				var served = System.Threading.Tasks.Task.Run(() =>
				{
					var context = listener.GetContext();
					var (status, text) = handle(context.Request);
					byte[] bytes = Encoding.UTF8.GetBytes(text);
					// The status is set before any body bytes are written.
					context.Response.StatusCode = status;
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
				});
				try
				{
					// The call runs on the test thread while the task above handles the request.
					return call(new JsvServiceClient("http://127.0.0.1:" + port + "/"));
				}
				finally
				{
					// Runs even when the call throws, as it does for the 401, and waits up to ten
					// seconds so the handler's captured values are set before the test asserts.
					served.Wait(TimeSpan.FromSeconds(10));
				}
			}
		}
	}
}
