using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ZENREREX.Tests
{
	/// <summary>
	/// The app started by the device stand-in (its own process, as a phone starts it) against the replacement server,
	/// driven by the commands a user types.
	/// </summary>
	[Collection("Server")]
	public class DeviceTests : IClassFixture<DeviceServerFixture>
	{
		private readonly ServerFixture fixture;

		public DeviceTests(DeviceServerFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>Starts the app with the files folder, runs the commands and returns the screen after each (the start screen first).</summary>
		internal static string[] Run(string filesDirectory, params string[] commands)
		{
			return Run(filesDirectory, commands, null);
		}

		/// <summary>
		/// As Run; with a change, once the device has shown the screen after the commands before (it echoes a "screen"),
		/// the change is made, as a colleague's on the server, and then the commands after run.
		/// An uncaught exception on the main thread (where a phone stops the app) is added to the last screen.
		/// </summary>
		internal static string[] Run(string filesDirectory, string[] before, Action change, params string[] after)
		{
			var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Device.dll") + "\" \"" + filesDirectory + "\"")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			using (var device = Process.Start(start))
			{
				var output = new StringBuilder();
				var crashes = new StringBuilder();
				device.ErrorDataReceived += (sender, e) => { if (e.Data != null && e.Data.StartsWith("Uncaught exception")) lock (crashes) crashes.Append(e.Data + "\n"); };
				device.BeginErrorReadLine();
				if (change != null)
				{
					device.StandardInput.Write(string.Join("\n", before) + "\nscreen\n");
					device.StandardInput.Flush();
					for (string line; (line = device.StandardOutput.ReadLine()) != null && line != "> screen"; )
						output.Append(line + "\n");
					change();
					output.Append("> screen\n");
					before = new string[0];
				}
				device.StandardInput.Write(string.Join("\n", before.Concat(after)) + "\nquit\n");
				device.StandardInput.Close();
				output.Append(device.StandardOutput.ReadToEnd());
				Assert.True(device.WaitForExit(60000));
				device.WaitForExit();
				output.Append(crashes);
				return output.ToString().Split("\n> ");
			}
		}

		private string[] LoginCommands(string password)
		{
			return LoginCommands(fixture, password);
		}

		/// <summary>The commands that fill in the login form for admin (then "menu Done" logs in).</summary>
		internal static string[] LoginCommands(ServerFixture fixture, string password)
		{
			return new[] { "type \"Host name\" 127.0.0.1", "type Port " + fixture.Server.Port, "type \"User name\" admin", "type Password " + password };
		}

		internal static string NewFilesDirectory()
		{
			return Path.Combine(Path.GetTempPath(), "zenrerex-device-test-" + Guid.NewGuid().ToString("N"));
		}

		[Fact]
		public void LoginRefusesAnEmptyFieldAndAWrongPasswordThenOpensTheOverview()
		{
			string[] screens = Run(NewFilesDirectory(), new[] { "menu Done", "tap OK" }
				.Concat(LoginCommands("wrong")).Concat(new[] { "menu Done", "tap OK", "type Password admin", "menu Done" }).ToArray());
			Assert.Contains("Your settings are incomplete.", screens[1]);
			Assert.Contains("Wrong user name or password.", screens[7]);
			Assert.Contains("# Login", screens[8]);
			Assert.Contains("# Overview", screens[10]);
			Assert.Contains("Team meeting", screens[10]);
		}

		[Fact]
		public void SavedLoginLogsInAgainAtTheNextStart()
		{
			string files = NewFilesDirectory();
			string[] first = Run(files, LoginCommands("admin").Concat(new[] { "tap Save", "menu Done" }).ToArray());
			Assert.Contains("# Overview", first.Last());
			string[] next = Run(files);
			Assert.Contains("# Overview", next[0]);
		}

		[Fact]
		public void DrawerListsTheModulesAndOpensContacts()
		{
			string[] screens = Run(NewFilesDirectory(), LoginCommands("admin").Concat(new[] { "menu Done", "drawer", "tap Contacts" }).ToArray());
			foreach (string module in new[] { "Overview", "Contacts", "Messages", "Documents", "Appointments", "Tasks", "Projects", "Users" })
				Assert.Contains("- " + module + "\n", screens[6]);
			Assert.Contains("# Contacts", screens[7]);
			Assert.Contains("- Customers", screens[7]);
		}

		[Fact]
		public void LoginOnReactivationShowsTheLoginWhenTheAppComesBackAndTakesTheFingerprint()
		{
			string[] screens = Run(NewFilesDirectory(), LoginCommands("admin").Concat(new[] { "tap Save", "menu Done", "drawer", "tap Settings",
				"tap \"Log in again on return\"", "tap \"Use fingerprint\"", "menu Done", "home", "open", "fingerprint other", "fingerprint", "type Password admin", "menu Done",
				"home", "open", "fingerprint", "back" }).ToArray());
			Assert.Contains("Use fingerprint | [x]", screens[10]);
			Assert.Contains("# Overview", screens[11]);
			Assert.Contains("home screen", screens[12]);
			Assert.Contains("# Login", screens[13]);
			Assert.Contains("-- dialog: Fingerprint --", screens[13]);
			Assert.Contains("Password | [()]", screens[14]);
			Assert.DoesNotContain("-- dialog", screens[14]);
			// After a finger it does not know, the sensor no longer listens.
			Assert.Contains("Nothing listens to the fingerprint sensor.", screens[15]);
			Assert.Contains("# Overview", screens[17]);
			Assert.Contains("-- dialog: Fingerprint --", screens[19]);
			Assert.Contains("# Overview", screens[20]);
			Assert.Contains("home screen", screens[21]);
		}
	}
}
