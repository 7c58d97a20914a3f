/*
 * Hosts the main screen: a drawer listing modules and actions, and one fragment pane, or two side
 * by side in tablet mode. Each module keeps a stack of containers for the main pane and a detail
 * stack for the right pane. The set, push and close methods run fragment transactions on those
 * stacks and call the containers' WillBeOpened, Shown, Hidden and Closed callbacks around them;
 * while a modal container activity is on top, these calls are forwarded to it. Transactions wait,
 * retrying every 100 ms, while the instance state is saved. Files, links, shortcuts and push
 * notifications that arrive before loading or while in the background are queued and run later by
 * PerformPendingOperations.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using ServiceStack.ServiceHost;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using Android.Support.V7.App;
using Android.Support.V4.Widget;
using System.Linq;
using ZENREREX.Mobile.Server;
using ZENREREX.Mobile.Containers;
using Android.Content.Res;
using Firebase.Iid;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;

namespace ZENREREX.Mobile
{
	[Activity(Label = "ZENREREX", Theme = "@style/ZENREREX.App.Theme", LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public partial class MainActivity : AppCompatActivity
	{
		/// <summary>
		/// Queued push notification; only Data is passed on when the queue is processed.
		/// </summary>
		public class Notification
		{
			public string Message { get; set; }
			public string Data { get; set; }
		}

		/// <summary>
		/// Guards the static queue, which PushNotificationReceived fills and
		/// ProcessPushNotifications drains. C# locks are reentrant, so draining under the same lock
		/// from inside PushNotificationReceived does not deadlock.
		/// </summary>
		static object pushNotificationsSyncRoot = new object();
		static Queue<Notification> pushNotifications = new Queue<Notification>();

		/// <summary>
		/// Latest created activity; static methods such as PushNotificationReceived reach the
		/// activity through it.
		/// </summary>
		public static MainActivity Instance = null;

		/// <summary>
		/// View ids given to the main and detail frame layouts in CreateView; fragment transactions
		/// use them as container ids.
		/// </summary>
		int idFragmentContainer = 12345;
		int idDetailFragmentContainer = 12346;
		/// <summary>
		/// The launch Intent is checked for a push notification only on the first run of
		/// PerformPendingOperations; later intents arrive through OnNewIntent.
		/// </summary>
		bool firstPerformPendingOperations = true;

		LoginContainer loginContainer;
		/// <summary>
		/// Activity that currently shows the login: this one, a modal container activity, or null
		/// when no login is shown.
		/// </summary>
		Activity loginContainerVisibleForActivity;

		/// <summary>
		/// Set once the first module is active after login. Until then, background and foreground
		/// events and notification processing are ignored, and DoAfterLogin takes its first-load
		/// branch.
		/// </summary>
		bool loaded;

		/// <summary>
		/// Static, so it outlives a single activity; DoAfterLogin clears and refills it on the
		/// first login of each activity instance.
		/// </summary>
		static List<Module> modules = new List<Module>();

		DrawerLayout drawerLayout;
		ListView drawerList;
		DrawerToggle drawerToggle;
		List<DrawerListItem> drawerListItems;
		DrawerListAdapter drawerListAdapter;

		/// <summary>
		/// Module whose stacks the set, push and close methods work on; null until the first
		/// activation.
		/// </summary>
		Module currentModule;

		LinearLayout tabletLayout;
		FrameLayout frameLayout;
		FrameLayout rightFrameLayout;

		enum ActivityStates
		{
			None,
			Created,
			Started,
			Resumed,
			PostResumed,
			Paused,
			Stopped,
			Destroyed
		}
		/// <summary>
		/// Of these states only PostResumed is read, by the foreground handler, to learn whether
		/// OnPostResume has already run.
		/// </summary>
		ActivityStates State = ActivityStates.None;

		/// <summary>
		/// isInBackground holds notifications and pending work back; enteredForeground is set on
		/// return and consumed by PerformPostResumed.
		/// </summary>
		bool isInBackground;
		bool enteredForeground;

		protected override void OnCreate(Bundle bundle)
		{
			State = ActivityStates.Created;

			base.OnCreate(bundle);

			RequestWindowFeature(WindowFeatures.IndeterminateProgress);
			// The secure flag keeps the window content out of screenshots and off non-secure
			// displays.
			this.Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);

			// Start is skipped when the SDK is already configured, so re-creating the activity
			// does not start it a second time.
			if (!Microsoft.AppCenter.AppCenter.Configured)
			{
				Microsoft.AppCenter.AppCenter.Start("<APP_CENTER_SECRET>", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
			}

			Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("<SYNCFUSION_LICENSE_KEY>");

			Instance = this;
			ZENREREX.Core.App.CurrentActivity = this;
			// Tablet mode locks the screen to landscape, either way round depending on the sensor.
			if (Global.UseTabletMode)
			{
				RequestedOrientation = Android.Content.PM.ScreenOrientation.SensorLandscape;
			}
			Android.Support.V7.App.AppCompatDelegate.DefaultNightMode = Android.Support.V7.App.AppCompatDelegate.ModeNightFollowSystem;

			// Smaller scale settings raise the factor, and text sizes are divided by it: Small
			// gives 1.125, ExtraSmall 1.25, anything else 1.0.
			switch (Settings.Scale)
			{
				case Settings.Scales.Small:
					Graphics.ScaleFactor = 1.125f;
					break;
				case Settings.Scales.ExtraSmall:
					Graphics.ScaleFactor = 1.25f;
					break;
				default:
					Graphics.ScaleFactor = 1.0f;
					break;
			}

			// The layouts must exist before ShowLoginContainer, which moves frameLayout and
			// commits into its id.
			CreateView();

			Mobile.Application.EnteredBackground += Application_EnteredBackground;
			Mobile.Application.EnteredForeground += Application_EnteredForeground;

			// A fresh start has no saved state, so transactions may run at once. After re-creation
			// from a bundle they wait until OnPostResume sets the flag.
			if (bundle == null)
			{
				safeToPerformFragmentTransactions = true;
			}

			// firstStart is true, so there is no module fragment to hide yet.
			ShowLoginContainer(true);
		}

		/// <summary>
		/// Puts the toolbar of the visible container into the action bar: the login when this
		/// activity shows it, otherwise the top of the main stack. It returns early while that
		/// container's view is not created yet, because its toolbar does not exist at that point.
		/// </summary>
		internal void UpdateNavigation()
		{
			Container container;
			if (loginContainerVisibleForActivity == this)
			{
				container = loginContainer;
			}
			else
			{
				container = CurrentContainer;
			}

			if (container != null)
			{
				if (!container.viewCreated)
				{
					return;
				}

				container.UpdateHideTitleBar();
				SetSupportActionBar(container.Toolbar);
			}
			else
			{
				SetSupportActionBar(null);
			}

			if (SupportActionBar != null)
			{
				SupportActionBar.Title = container.Title;

				if (!(container is LoginContainer))
				{
					// The drawer icon shows only on a module's root. With two or more containers
					// stacked, the toggle shows the up arrow instead, and pressing it reaches
					// OnOptionsItemSelected and then OnBackPressed.
					drawerToggle.DrawerIndicatorEnabled = (currentModule != null && currentModule.Stack.Count <= 1);
					drawerToggle.SyncState();
					SupportActionBar.SetDisplayHomeAsUpEnabled(true);
					SupportActionBar.SetHomeButtonEnabled(true);
				}
				else
				{
					// On the login screen neither the drawer nor up navigation is offered.
					drawerToggle.DrawerIndicatorEnabled = false;
					SupportActionBar.SetDisplayHomeAsUpEnabled(false);
					SupportActionBar.SetHomeButtonEnabled(false);
				}
			}
		}

		/// <summary>
		/// Detail panes keep their own toolbars, so only the navigation icon changes here: a back
		/// arrow once the detail stack holds more than one container.
		/// </summary>
		internal void UpdateDetailNavigation()
		{
			Container container = CurrentDetailContainer;
			if (container != null)
			{
				if (!container.viewCreated)
				{
					return;
				}

				container.UpdateHideTitleBar();

				if (currentModule.DetailStack.Count > 1)
				{
					container.Toolbar.SetNavigationIcon(Resource.Drawable.back_arrow);
				}
				else
				{
					container.Toolbar.NavigationIcon = null;
				}
			}
		}

		/// <summary>
		/// Ignored until the first module has loaded. A foreground return that has not been handled
		/// yet is dropped.
		/// </summary>
		private void Application_EnteredBackground(object sender, EventArgs e)
		{
			if (!loaded)
			{
				return;
			}

			isInBackground = true;
			enteredForeground = false;
		}

		private void Application_EnteredForeground(object sender, EventArgs e)
		{
			if (!loaded)
			{
				return;
			}

			// The foreground event and OnPostResume can come in either order. Whichever runs
			// second triggers PerformPostResumed, which consumes the flag so the work runs once.
			enteredForeground = true;
			if (State == ActivityStates.PostResumed)
			{
				PerformPostResumed();
			}
		}

		/// <summary>
		/// Runs once per return to the foreground. When settings demand a new login, a login is
		/// shown unless one is already visible, and pending work waits for DoAfterLogin; otherwise
		/// the queued work runs directly.
		/// </summary>
		internal void PerformPostResumed()
		{
			if (!enteredForeground)
			{
				return;
			}
			enteredForeground = false;

			if (Settings.NeedsLoginOnReactivation && !Mobile.Application.DoNotRequireLoginOnReactivation)
			{
				if (loginContainerVisibleForActivity == null)
				{
					ShowLoginContainer(false);
				}
				else
				{
					return;
				}
			}
			else
			{
				PerformPendingOperations();
			}
		}

		/// <summary>
		/// Drains the queues filled while loading or in the background. Each list is iterated over
		/// a copy, and an entry is removed only after its await completes, so entries added
		/// meanwhile wait for the next run.
		/// </summary>
		async Task PerformPendingOperations()
		{
			// Cleared first so that ProcessPushNotifications at the end is not held back.
			isInBackground = false;

			if (firstPerformPendingOperations)
			{
				firstPerformPendingOperations = false;
				CheckIntentForPushNotification(Intent);
			}

			foreach (var file in filesToOpen.ToArray())
			{
				await OpenFile(file);
				filesToOpen.Remove(file);
			}

			foreach (var url in urlsToOpen.ToArray())
			{
				await Global.HandleUrlRequest(url);
				urlsToOpen.Remove(url);
			}

			foreach (var shortcut in shortcutsToProcess.ToArray())
			{
				await ProcessShortcut(shortcut);
				shortcutsToProcess.Remove(shortcut);
			}

			ProcessPushNotifications();
		}

		void ShowLoginContainer(bool firstStart)
		{
			// && binds before ||, so the argument is true on a first start without reactivation
			// login, or whenever fingerprint is on. For example, a first start with reactivation
			// login required and no fingerprint gives false.
			loginContainer = new LoginContainer(firstStart && !Settings.NeedsLoginOnReactivation || Settings.UseFingerprint);

			// With a modal activity on top, the login replaces that activity's content and the
			// main activity's fragments are left untouched.
			if (modalContainers.Count > 0)
			{
				Container currentContainer = modalContainers.Peek();
				if (currentContainer.Activity is ModalContainerActivity)
				{
					((ModalContainerActivity)currentContainer.Activity).DoSetContainer(loginContainer, true, false);
					loginContainerVisibleForActivity = currentContainer.Activity;
					
					return;
				}
			}

			DoShowLoginContainer(firstStart);
		}

		/// <summary>
		/// Retries every 100 ms until fragment transactions are allowed again.
		/// </summary>
		void DoShowLoginContainer(bool firstStart)
		{
			if (!safeToPerformFragmentTransactions)
			{
				App.RunOnUIThreadDelayed(() =>
				{
					DoShowLoginContainer(firstStart);
				}, 100);
				return;
			}

			App.RunOnUIThread(() =>
			{
				// In tablet mode the login takes the whole screen: the main pane leaves the
				// two-pane row, and the row leaves the drawer layout. DoAfterLogin reverses this.
				if (tabletLayout != null)
				{
					if (frameLayout.Parent == tabletLayout)
					{
						tabletLayout.RemoveView(frameLayout);
					}

					if (tabletLayout.Parent == drawerLayout)
					{
						drawerLayout.RemoveView(tabletLayout);
					}

					drawerLayout.AddView(frameLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				}

				FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();

				Fragment fragment = null;
				Fragment detailFragment = null;
				// On reactivation the module's visible fragments are hidden, not removed, so
				// ActivateModule can show them again after login.
				if (!firstStart)
				{
					Module module = currentModule;
					if (module != null)
					{
						if (module.Stack.Count > 0)
						{
							fragment = module.Stack.Peek();
						}

						if (Global.UseTabletMode)
						{
							if (module.DetailStack.Count > 0)
							{
								detailFragment = module.DetailStack.Peek();
							}
						}
					}
					if (fragment != null)
					{
						transaction.Hide(fragment);
					}

					if (detailFragment != null)
					{
						transaction.Hide(detailFragment);
					}
				}

				// Order of the callbacks around the transaction: WillBeOpened, then commit, then
				// Hidden on the covered containers, then HasBeenOpened and Shown on the login.
				loginContainer.WillBeOpened();
				transaction.Add(idFragmentContainer, loginContainer);
				transaction.Show(loginContainer);
				transaction.Commit();
				loginContainerVisibleForActivity = this;
				UpdateNavigation();
				if (!firstStart)
				{
					if (fragment is Container)
					{
						((Container)fragment).Hidden();
					}

					if (detailFragment is Container)
					{
						((Container)detailFragment).Hidden();
					}
				}

				loginContainer.HasBeenOpened();
				loginContainer.Shown();
			});
		}

		/// <summary>
		/// Takes the login away and continues. When a modal activity shows the login, it is closed
		/// there. Otherwise the tablet panes are rebuilt, and either the modules are set up on the
		/// first run or the current module is shown again.
		/// </summary>
		internal async Task DoAfterLogin()
		{
			if (modalContainers.Count > 0)
			{
				Container currentContainer = modalContainers.Peek();
				if (currentContainer.Activity is ModalContainerActivity)
				{
					await ((ModalContainerActivity)currentContainer.Activity).CloseContainer(loginContainer);
					loginContainerVisibleForActivity = null;
					await PerformPendingOperations();

					return;
				}
			}

			App.RunOnUIThread(() =>
			{
				if (tabletLayout != null)
				{
					if (frameLayout.Parent == drawerLayout)
					{
						drawerLayout.RemoveView(frameLayout);
					}

					if (tabletLayout.Parent != drawerLayout)
					{
						drawerLayout.AddView(tabletLayout, 0);
					}

					// Back into the row at index 0, left of the separator, with the same 0.4
					// weight as in CreateView.
					var newLayoutParams = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent, 0.4f);
					tabletLayout.AddView(frameLayout, 0, newLayoutParams);
				}
			});

			// First load of this instance. The static list is cleared so modules from an earlier
			// activity are not registered twice.
			if (!loaded)
			{
				modules.Clear();

				App.RunOnUIThreadDelayed(() =>
				{
					RegisterForPushNotifications();
				});

				// Registration order sets both the drawer order and modules[0], the module opened
				// first.
				if (Features.ModuleMyZENREREX)
				{
					// Server builds of 193 and later supply this icon by name; older ones get the
					// bundled drawable.
					if (Client.ServerBuild >= 193)
					{
						RegisterModule(Localization.GetString("Overview"), Client.ImageFromName("MyZENREREX").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), typeof(OverviewContainer));
					}
					else
					{
						RegisterModule(Localization.GetString("Overview"), Image.FromResource(Instance.Resources, Resource.Drawable.my_zenrerex), typeof(OverviewContainer));
					}
				}

				if (Features.ModuleContacts)
				{
					RegisterModule(Localization.GetString("Contacts"), Client.ImageFromName("Contact").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), typeof(ContactsContainer));
				}

				if (Features.ModuleMessages)
				{
					RegisterModule(Localization.GetString("Messages"), Client.ImageFromName("Email").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), typeof(MessagesContainer));
				}

				if (Features.ModuleDocuments)
				{
					RegisterModule(Localization.GetString("Documents"), Client.ImageFromName("Documents").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), typeof(DocumentsContainer));
				}

				if (Features.ModuleAppointments)
				{
					if (Global.UseTabletMode)
					{
						RegisterModule(Localization.GetString("Appointments"), Client.ImageFromName("Appointment").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), typeof(SyncfusionCalendarContainerTablet));
					}
					else
					{
						RegisterModule(Localization.GetString("Appointments"), Client.ImageFromName("Appointment").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), typeof(SyncfusionCalendarContainer));
					}
				}

				if (Features.ModuleTasks)
				{
					RegisterModule(Localization.GetString("Tasks"), Client.ImageFromName("Task").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), typeof(TasksContainer));
				}

				if (Features.ModuleCampaigns)
				{
					RegisterModule(Localization.GetString("Campaigns"), Client.ImageFromName("Campaign").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), typeof(CampaignsContainer));
				}

				if (Features.ModuleTickets)
				{
					RegisterModule(Localization.GetString("Tickets"), Client.ImageFromName("Ticket").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), typeof(TicketsContainer));
				}

				if (Features.ModuleProjects)
				{
					RegisterModule(Localization.GetString("Projects"), Client.ImageFromName("Project").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), typeof(ProjectsContainer));
				}

				if (Features.ModuleOpportunities)
				{
					RegisterModule(Localization.GetString("Opportunities"), Client.ImageFromName("Opportunity").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), typeof(OpportunitiesContainer));
				}

				if (Features.ModuleOffers)
				{
					RegisterModule(Localization.GetString("Offers"), Client.ImageFromName("Offer").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), typeof(OffersContainer));
				}

				if (Features.ModuleOrders)
				{
					RegisterModule(Localization.GetString("Orders"), Client.ImageFromName("Order").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), typeof(OrdersContainer));
				}

				if (Features.ModuleUsers)
				{
					RegisterModule(Localization.GetString("Users"), Client.ImageFromName("UserGroup").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), typeof(UsersContainer));
				}

				// The drawer rows are built from the modules just registered, so LoadModules must
				// come after every RegisterModule call.
				LoadModules();
				SetShortcuts();

				// At least one module feature has to be on for modules[0] to exist. Row 1 is the
				// first module's row under the header at row 0, and loaded is only set once that
				// module is active.
				await ActivateModule(modules[0],
				async () =>
				{
					drawerListAdapter.selectedPosition = 1;
					loaded = true;
					await PerformPendingOperations();
				});
			}
			else
			{
				// Later logins show again the module that was current when the login covered it.
				await ActivateModule(currentModule,
				async () =>
				{
					await PerformPendingOperations();
				});
			}
		}

		/// <summary>
		/// Publishes launcher shortcuts on API level 25 and later. Each one starts the splash
		/// activity with a shortcut extra whose value matches a name that ProcessShortcut handles.
		/// In each intent the second SetFlags call replaces the first, so the flags in effect are
		/// ClearTop and SingleTop.
		/// </summary>
		void SetShortcuts()
		{
				if (Build.VERSION.SdkInt < BuildVersionCodes.NMr1)
				{
					return;
				}

				var shortcutManager = (ShortcutManager)GetSystemService(Context.ShortcutService);

				Intent searchContactsIntent = new Intent(this, typeof(SplashActivity));
				searchContactsIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.ReorderToFront);
				searchContactsIntent.PutExtra("shortcut", "search_contacts");
				searchContactsIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
				searchContactsIntent.AddCategory(Intent.CategoryLauncher);
				searchContactsIntent.SetAction(Intent.ActionMain);

				List<ShortcutInfo> shortcutInfoEntries = new List<ShortcutInfo>();
				ShortcutInfo searchContactsShortcut = new ShortcutInfo.Builder(this, "search_contacts")
					.SetShortLabel(Localization.GetString("SearchContacts"))
					.SetLongLabel(Localization.GetString("SearchContacts"))
					.SetIcon(Icon.CreateWithBitmap(Client.ImageFromName("Search")))
					.SetIntent(searchContactsIntent)
					.Build();
				shortcutInfoEntries.Add(searchContactsShortcut);

				// The optional shortcuts depend on the feature flags; the appointment shortcut has
				// no matching drawer entry.
				if (Features.NewEmails)
				{
					Intent newEmailIntent = new Intent(this, typeof(SplashActivity));
					newEmailIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.ReorderToFront);
					newEmailIntent.PutExtra("shortcut", "new_email");
					newEmailIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
					newEmailIntent.AddCategory(Intent.CategoryLauncher);
					newEmailIntent.SetAction(Intent.ActionMain);

					ShortcutInfo newEmailShortcut = new ShortcutInfo.Builder(this, "new_email")
						.SetShortLabel(Localization.GetString("NewEmail"))
						.SetLongLabel(Localization.GetString("NewEmail"))
						.SetIcon(Icon.CreateWithBitmap(Client.ImageFromName("EmailNew")))
						.SetIntent(newEmailIntent)
						.Build();
					shortcutInfoEntries.Add(newEmailShortcut);
				}

				if (Features.NewShortMessages)
				{
					Intent newShortMessageIntent = new Intent(this, typeof(SplashActivity));
					newShortMessageIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.ReorderToFront);
					newShortMessageIntent.PutExtra("shortcut", "new_shortmessage");
					newShortMessageIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
					newShortMessageIntent.AddCategory(Intent.CategoryLauncher);
					newShortMessageIntent.SetAction(Intent.ActionMain);

					ShortcutInfo newShortMessageShortcut = new ShortcutInfo.Builder(this, "new_shortmessage")
						.SetShortLabel(Localization.GetString("NewShortMessage"))
						.SetLongLabel(Localization.GetString("NewShortMessage"))
						.SetIcon(Icon.CreateWithBitmap(Client.ImageFromName("ShortMessageNew")))
						.SetIntent(newShortMessageIntent)
						.Build();
					shortcutInfoEntries.Add(newShortMessageShortcut);
				}

				if (Features.AddAppointments)
				{
					Intent newAppointmentIntent = new Intent(this, typeof(SplashActivity));
					newAppointmentIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.ReorderToFront);
					newAppointmentIntent.PutExtra("shortcut", "new_appointment");
					newAppointmentIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
					newAppointmentIntent.AddCategory(Intent.CategoryLauncher);
					newAppointmentIntent.SetAction(Intent.ActionMain);

					ShortcutInfo newAppointmentShortcut = new ShortcutInfo.Builder(this, "new_appointment")
						.SetShortLabel(Localization.GetString("NewAppointment"))
						.SetLongLabel(Localization.GetString("NewAppointment"))
						.SetIcon(Icon.CreateWithBitmap(Client.ImageFromName("AppointmentNew")))
						.SetIntent(newAppointmentIntent)
						.Build();
					shortcutInfoEntries.Add(newAppointmentShortcut);
				}

				// The list is handed over reversed, so search contacts, added first, comes last;
				// with all features on, the order is appointment, short message, email, search.
				List<ShortcutInfo> reverseShortcutInfoEntries = new List<ShortcutInfo>();
				for (int i = shortcutInfoEntries.Count - 1; i >= 0; i--)
				{
					reverseShortcutInfoEntries.Add(shortcutInfoEntries[i]);
				}
				shortcutManager.SetDynamicShortcuts(reverseShortcutInfoEntries);
		}

		/// <summary>
		/// Being async void, it cannot be awaited by its callers.
		/// </summary>
		internal async static void RegisterForPushNotifications()
		{
			if (Settings.PushNotifications)
			{
				Logging.Log("Registering for push notifications...", true);
				// Sends the stored token again with the device details.
				await SendDeviceInformation(Settings.PushNotificationsToken);
			}
			else
			{
				Logging.Log("Unregistering for push notifications...", true);

				// The token is cleared at once. Deleting the instance id blocks, so it runs on a
				// pool thread, while an empty token is reported with the device details.
				Settings.PushNotificationsToken = null;
				System.Threading.ThreadPool.QueueUserWorkItem(delegate
				{
					FirebaseInstanceId.Instance.DeleteInstanceId();
					Logging.Log("Unregistered for push notifications", true);
				});

				await SendDeviceInformation("");
			}
		}

		/// <summary>
		/// Nothing is sent while the client is not connected. The culture value "default" is sent
		/// as en-US.
		/// </summary>
		internal async static Task SendDeviceInformation(string deviceToken)
		{
			if (!Client.Connected)
			{
				return;
			}

			string cult = Localization.Culture;
			if (cult == "default")
			{
				cult = "en-US";
			}

			await Client.PostOrGetAsync(new DeviceRequest
			{
				Platform = Server.Platforms.Android,
				Debug = false,
				Id = Device.Id,
				PushNotificationsToken = deviceToken,
				Culture = cult
			});
		}

		/// <summary>
		/// Can be called from any thread. The notification is queued before processing is tried, so
		/// one that cannot be processed yet stays queued; errors during processing are swallowed.
		/// </summary>
		internal static void PushNotificationReceived(string message, string data)
		{
			lock (pushNotificationsSyncRoot)
			{
				pushNotifications.Enqueue(new Notification
				{
					Message = message,
					Data = data
				});

				try
				{
					if (Instance != null)
					{
						Instance.ProcessPushNotifications();
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Leaves the queue untouched until the first load has finished and while the app is in the
		/// background; PerformPendingOperations calls this again on return. Only the Data part of
		/// each notification is passed on.
		/// </summary>
		void ProcessPushNotifications()
		{
			if (!loaded)
			{
				return;
			}

			if (isInBackground)
			{
				return;
			}

			lock (pushNotificationsSyncRoot)
			{
				while (pushNotifications.Count > 0)
				{
					Notification notification = pushNotifications.Dequeue();
					PushNotifications.Process(null, notification.Data);
				}
			}
		}

		/// <summary>
		/// Builds the view tree in code: a drawer layout holding the main frame, or in tablet mode
		/// a row of main frame, 1 dp separator and detail frame, plus the 260 dp drawer list on the
		/// start edge.
		/// </summary>
		void CreateView()
		{
			drawerLayout = new DrawerLayout(this);

			frameLayout = new FrameLayout(this);
			frameLayout.Id = idFragmentContainer;
			if (Global.UseTabletMode)
			{
				tabletLayout = new LinearLayout(this);
				// With a weight sum of 1, the two frames split the width left after the separator
				// 40 to 60. On a 1001 px screen with a 1 px separator, that gives 400 px and 600
				// px.
				tabletLayout.WeightSum = 1;
				drawerLayout.AddView(tabletLayout, DrawerLayout.LayoutParams.MatchParent, DrawerLayout.LayoutParams.MatchParent);

				var leftLayoutParams = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent, 0.4f);
				frameLayout.LayoutParameters = leftLayoutParams;
				tabletLayout.AddView(frameLayout);

				View separator = new View(this);
				var separatorLayoutParams = new LinearLayout.LayoutParams(Graphics.DipToPixels(1), ViewGroup.LayoutParams.MatchParent);
				separator.LayoutParameters = separatorLayoutParams;
				separator.SetBackgroundColor((Android.Graphics.Color)Color.Gray);
				tabletLayout.AddView(separator);

				rightFrameLayout = new FrameLayout(this);
				rightFrameLayout.Id = idDetailFragmentContainer;
				var rightLayoutParams = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent, 0.6f);
				rightFrameLayout.LayoutParameters = rightLayoutParams;

				tabletLayout.AddView(rightFrameLayout);
			}
			else
			{
				drawerLayout.AddView(frameLayout, DrawerLayout.LayoutParams.MatchParent, DrawerLayout.LayoutParams.MatchParent);
			}

			drawerLayout.SetDrawerShadow(Resource.Drawable.drawer_shadow, (int)GravityFlags.Start);

			drawerList = new ListView(this);
			var drawerLayoutParams = new DrawerLayout.LayoutParams(Graphics.DipToPixels(260), ViewGroup.LayoutParams.MatchParent);
			drawerLayoutParams.Gravity = (int)GravityFlags.Start;
			drawerList.LayoutParameters = drawerLayoutParams;
			drawerList.ChoiceMode = ChoiceMode.Single;
			drawerList.Divider = new ColorDrawable(new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(this, Resource.Color.tripleGray_Light)));
			drawerList.DividerHeight = Graphics.DipToPixels(1);
			drawerList.SetSelector(Resource.Drawable.list_item_selector);
			drawerList.SetBackgroundResource(Resource.Color.drawerList_Light);
			drawerLayout.AddView(drawerList);

			drawerToggle = new DrawerToggle(this, drawerLayout, Resource.String.drawer_open, Resource.String.drawer_close);
			// The drawer icon stays off until UpdateNavigation shows a module root.
			drawerToggle.DrawerIndicatorEnabled = false;
			drawerToggle.DrawerSlideAnimationEnabled = true;
			drawerLayout.AddDrawerListener(drawerToggle);

			SetContentView(drawerLayout, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
		}

		internal void UpdateHideTitleBar()
		{
			Container container = CurrentContainer;
			if (container != null)
			{
				container.UpdateHideTitleBar();
			}

			Container detailContainer = CurrentDetailContainer;
			if (detailContainer != null)
			{
				detailContainer.UpdateHideTitleBar();
			}
		}

		/// <summary>
		/// Row layout: row 0 is the Modules header, rows 1 to modules.Count are the modules, then
		/// come the Advanced header and the action entries. With three modules, for example, the
		/// modules sit in rows 1 to 3, the header in row 4 and Search Contacts in row 5;
		/// modules.IndexOf(m) + 1 gives a module's row.
		/// </summary>
		void LoadModules()
		{
			drawerListItems = new List<DrawerListItem>();

			drawerListItems.Add(new DrawerListHeaderItem(Localization.GetString("Modules").ToUpper()));

			foreach (var module in modules)
			{
				drawerListItems.Add(new DrawerListItem(module.Title, module.Image, null));
			}

			drawerListItems.Add(new DrawerListHeaderItem(Localization.GetString("Advanced").ToUpper()));

			drawerListItems.Add(new DrawerListItem(Localization.GetString("SearchContacts"), Client.ImageFromName("Search").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), HandleSearchContactsAction));

			if (Features.NewEmails)
			{
				drawerListItems.Add(new DrawerListItem(Localization.GetString("NewEmail"), Client.ImageFromName("EmailNew").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), HandleNewEmailAction));
			}

			if (Features.NewShortMessages)
			{
				drawerListItems.Add(new DrawerListItem(Localization.GetString("NewShortMessage"), Client.ImageFromName("ShortMessageNew").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), HandleNewShortMessageAction));
			}

			// Settings is built from a drawable resource id, so its Image is null and the adapter
			// shows Icon.
			drawerListItems.Add(new DrawerListItem(Localization.GetString("Settings"), Resource.Drawable.settings, HandleSettingsAction));
			drawerListItems.Add(new DrawerListItem(Localization.GetString("ShowLog"), Client.ImageFromName("Document").ToSize(Graphics.DipToPixels(24), Graphics.DipToPixels(24)), HandleShowLogAction));
			drawerListAdapter = new DrawerListAdapter(this, drawerListItems);
			drawerList.Adapter = drawerListAdapter;

			// The work runs 250 ms after the tap and the drawer closes 100 ms after that. The
			// current module's row is then checked again, so a tapped action row does not stay
			// marked.
			drawerList.ItemClick += (sender, e) =>
			{
				e.View.Selected = true;
				drawerListAdapter.selectedPosition = e.Position;

				App.RunOnUIThreadDelayed(async () =>
				{
					// Same as 1 <= position <= modules.Count: a module row. Any other row in range
					// runs its Action when it has one.
					if (e.Position >= 1 && e.Position <= 1 + modules.Count - 1)
					{
						await ActivateModule(modules[e.Position - 1],
							() =>
							{
								App.RunOnUIThreadDelayed(() =>
								{
									drawerLayout.CloseDrawer(drawerList);
									drawerList.SetItemChecked(modules.IndexOf(currentModule) + 1, true);
								}, 100);
							}
						);
					}
					else if (e.Position >= 0 && e.Position < drawerListItems.Count)
					{
						if (drawerListItems[e.Position].Action != null)
						{
							await drawerListItems[e.Position].Action();
						}

						App.RunOnUIThreadDelayed(() =>
						{
							drawerLayout.CloseDrawer(drawerList);
							drawerList.SetItemChecked(modules.IndexOf(currentModule) + 1, true);
						}, 100);
					}
				}, 250);
			};

			drawerToggle.DrawerClosed += (a, c) =>
			{
				drawerOpen = false;
				InvalidateOptionsMenu();
			};

			drawerToggle.DrawerOpened += (a, c) =>
			{
				drawerOpen = true;
				InvalidateOptionsMenu();
			};

			// Works out the direction from the last offset: a positive offset that is not
			// shrinking counts as open, a shrinking or zero offset as closed. For example, 0.3
			// then 0.5 means open and 0.5 then 0.4 means closed; the options menu is rebuilt only
			// when this changes.
			drawerToggle.DrawerSlide += (s, e) =>
			{
				bool newDrawerOpen;
				if (e.SlideOffset > 0)
				{
					if (e.SlideOffset < lastDrawerSlideOffset)
					{
						newDrawerOpen = false;
					}
					else
					{
						newDrawerOpen = true;
					}
				}
				else
				{
					newDrawerOpen = false;
				}
				lastDrawerSlideOffset = e.SlideOffset;

				if (newDrawerOpen != drawerOpen)
				{
					drawerOpen = newDrawerOpen;
					InvalidateOptionsMenu();
				}
			};
		}

		/// <summary>
		/// Starts at -1 so the first positive offset counts as opening.
		/// </summary>
		float lastDrawerSlideOffset = -1;

		/// <summary>
		/// These handlers serve both the drawer entries and the launcher shortcuts. Once the modal
		/// has been shown, they close the drawer 500 ms later and mark the current module's row
		/// again.
		/// </summary>
		async Task HandleSearchContactsAction()
		{
			await Global.ShowContainerModal(new SearchContactsContainer());

			App.RunOnUIThreadDelayed(() =>
			{
				drawerOpen = false;
				drawerLayout.CloseDrawer(drawerList);
				drawerList.SetItemChecked(modules.IndexOf(currentModule) + 1, true);
			}, 500);
		}

		async Task HandleNewShortMessageAction()
		{
			SelectUserOrGroupContainer userOrGroupContainer = new SelectUserOrGroupContainer(SelectUserOrGroupContainer.Kinds.UsersAndGroups);
			userOrGroupContainer.IncludeUserOrGroup += (userOrGroup) =>
			{
				// The current user is left out of the choices.
				return (userOrGroup != Client.User);
			};

			userOrGroupContainer.UserOrGroupSelected += async (userOrGroup) =>
			{
				await Global.NewShortMessage(userOrGroup);
			};

			await userOrGroupContainer.ShowInPopupOrModal();

			App.RunOnUIThreadDelayed(() =>
			{
				drawerOpen = false;
				drawerLayout.CloseDrawer(drawerList);
				drawerList.SetItemChecked(modules.IndexOf(currentModule) + 1, true);
			}, 500);
		}

		async Task HandleNewEmailAction()
		{
			await Global.ShowContainerModal(new NewEmailContainer());

			App.RunOnUIThreadDelayed(() =>
			{
				drawerOpen = false;
				drawerLayout.CloseDrawer(drawerList);
				drawerList.SetItemChecked(modules.IndexOf(currentModule) + 1, true);
			}, 500);
		}

		async Task HandleShowLogAction()
		{
			if (!System.IO.File.Exists(IO.ApplicationDirectory + "ZENREREX.Mobile.log"))
			{
				Logging.Log("", true);
			}
			await Global.ShowContainerModal(new LogContainer());
		}

		async Task HandleSettingsAction()
		{
			await Global.ShowContainerModal(new SettingsContainer());

			App.RunOnUIThreadDelayed(() =>
			{
				drawerOpen = false;
				drawerLayout.CloseDrawer(drawerList);
				drawerList.SetItemChecked(modules.IndexOf(currentModule) + 1, true);
			}, 500);
		}

		static void RegisterModule(string title, Image image, Type containerType)
		{
			modules.Add(new Module(title, image, containerType));
		}

		/// <summary>
		/// Switches the panes to a module. A module opened for the first time gets its root
		/// container created from ContainerType on a pool thread. On the UI thread, the outgoing
		/// fragments, or the login if this activity shows it, are hidden in one transaction, and
		/// the module's top fragments are shown in a second. Shown callbacks run after the commits,
		/// and HasBeenOpened only for a newly created root.
		/// </summary>
		async Task ActivateModule(Module module, Action completionAction)
		{
			if (!safeToPerformFragmentTransactions)
			{
				App.RunOnUIThreadDelayed(async () =>
				{
					await ActivateModule(module, completionAction);
				}, 100);
				return;
			}

			await Task.Run(() =>
			{
				Container newModuleContainer = null;
				if (module.Stack.Count == 0)
				{
					newModuleContainer = (Container)Activator.CreateInstance(module.ContainerType);
					module.Stack.Push(newModuleContainer);

					newModuleContainer.WillBeOpened();
				}

				App.RunOnUIThread(() =>
				{
					var transaction = SupportFragmentManager.BeginTransaction();
					Fragment fragment = null;
					Fragment detailFragment = null;

					if (currentModule != null)
					{
						if (currentModule.Stack.Count > 0)
						{
							fragment = currentModule.Stack.Peek();
						}

						if (Global.UseTabletMode)
						{
							if (currentModule.DetailStack.Count > 0)
							{
								detailFragment = currentModule.DetailStack.Peek();
							}
						}
					}
					// When the login is showing, it becomes the fragment to hide and stops
					// counting as visible.
					if (loginContainerVisibleForActivity == this)
					{
						loginContainerVisibleForActivity = null;
						fragment = loginContainer;
						detailFragment = null;
					}

					if (fragment != null)
					{
						transaction.Hide(fragment);
					}

					if (detailFragment != null)
					{
						transaction.Hide(detailFragment);
					}

					transaction.Commit();

					if (fragment is Container)
					{
						((Container)fragment).Hidden();
					}

					if (detailFragment is Container)
					{
						((Container)detailFragment).Hidden();
					}

					transaction = SupportFragmentManager.BeginTransaction();

					Fragment moduleContainer = null;
					Fragment moduleDetailContainer = null;
					if (newModuleContainer != null)
					{
						transaction.Add(idFragmentContainer, newModuleContainer);
					}

					moduleContainer = module.Stack.Peek();
					if (Global.UseTabletMode)
					{
						if (module.DetailStack.Count > 0)
						{
							moduleDetailContainer = module.DetailStack.Peek();
						}
					}
					
					transaction.Show(moduleContainer);

					if (moduleDetailContainer != null)
					{
						transaction.Show(moduleDetailContainer);
					}

					transaction.Commit();

					currentModule = module;
					UpdateNavigation();

					// Keeps the drawer's checked row on this module: row index = module index + 1.
					drawerList.SetItemChecked(modules.IndexOf(module) + 1, true);

					if (moduleContainer is Container)
					{
						if (newModuleContainer != null)
						{
							App.RunOnUIThreadDelayed(() =>
							{
								newModuleContainer.HasBeenOpened();
								newModuleContainer.Shown();

								if (moduleDetailContainer is Container)
								{
									((Container)moduleDetailContainer).Shown();
								}

								InvalidateOptionsMenu();
							});
						}
						else
						{
							App.RunOnUIThreadDelayed(() =>
							{
								((Container)moduleContainer).Shown();

								if (moduleDetailContainer is Container)
								{
									((Container)moduleDetailContainer).Shown();
								}

								InvalidateOptionsMenu();
							});
						}
					}

					// Called right after the transactions are committed and not awaited; an async
					// lambda passed as this Action runs as fire-and-forget.
					if (completionAction != null)
					{
						completionAction();
					}
				});
			});
		}

		/// <summary>
		/// False between OnSaveInstanceState and OnPostResume, because a commit after the state is
		/// saved throws. Methods that commit retry every 100 ms while it is false.
		/// </summary>
		bool safeToPerformFragmentTransactions;

		protected override void OnSaveInstanceState(Bundle outState)
		{
			safeToPerformFragmentTransactions = false;
			base.OnSaveInstanceState(outState);
		}

		protected override void OnStop()
		{
			State = ActivityStates.Stopped;
			base.OnStop();
		}

		protected override void OnPause()
		{
			State = ActivityStates.Paused;
			base.OnPause();
		}

		protected override void OnResumeFragments()
		{
			base.OnResumeFragments();
		}

		protected override void OnRestart()
		{
			base.OnRestart();
		}

		protected override void OnStart()
		{
			State = ActivityStates.Started;
			base.OnStart();
		}

		protected override void OnDestroy()
		{
			State = ActivityStates.Destroyed;
			base.OnDestroy();
		}

		/// <summary>
		/// Transactions become allowed again here, and a foreground return is handled if its event
		/// has already arrived.
		/// </summary>
		protected override void OnPostResume()
		{
			State = ActivityStates.PostResumed;
			base.OnPostResume();

			safeToPerformFragmentTransactions = true;

			if (enteredForeground)
			{
				PerformPostResumed();
			}
		}

		/// <summary>
		/// Containers shown in modal activities, newest on top. While the top one's activity is a
		/// modal container activity, navigation calls are sent there.
		/// </summary>
		internal Stack<Container> modalContainers = new Stack<Container>();

		public async Task SetContainer(Container container)
		{
			await DoSetContainer(container, false);
		}

		public async Task PushContainer(Container container)
		{
			await DoSetContainer(container, true);
		}

		async Task DoSetContainer(Container container, bool push)
		{
			await DoSetContainer(container, push, true);
		}

		/// <summary>
		/// Opens a container in the main pane. A push stacks it over the current container with a
		/// slide and hides the old one. A set first clears the detail stack, abandoning the call if
		/// any detail refuses to close, and removes those details. In both cases the container is
		/// pushed onto module.Stack.
		/// </summary>
		async Task DoSetContainer(Container container, bool push, bool collapseAppBarLayout)
		{
			// Opening the container that is already on top does nothing.
			if (CurrentContainer == container)
			{
				return;
			}

			container.isDetail = false;
			container.isModal = false;

			if (modalContainers.Count > 0)
			{
				Container currentContainer = modalContainers.Peek();
				if (currentContainer.Activity is ModalContainerActivity)
				{
					if (push)
					{
						await ((ModalContainerActivity)currentContainer.Activity).PushContainer(container);
					}
					else
					{
						await ((ModalContainerActivity)currentContainer.Activity).SetContainer(container);
					}
					return;
				}
			}

			Module module = currentModule;
			if (module == null)
			{
				return;
			}

			if (!safeToPerformFragmentTransactions)
			{
				App.RunOnUIThreadDelayed(async () =>
				{
					await DoSetContainer(container, push, collapseAppBarLayout);
				}, 100);
				return;
			}

			await Task.Run(() =>
			{
				if (push)
				{
					container.AnimationDirection = Container.AnimationDirections.Pushing;
				}
				else
				{
					container.AnimationDirection = Container.AnimationDirections.None;
				}

				container.WillBeOpened();

				Container currentContainer = null;
				Container[] currentContainers = null;

				if (module.Stack.Count > 0)
				{
					currentContainer = module.Stack.Peek();

					if (!push)
					{
						currentContainers = module.DetailStack.ToArray();
                        // Every detail must agree to close before any is touched; a single refusal
                        // returns with the stacks unchanged.
                        foreach(Container detail in currentContainers)
                        {
							if (!detail.CanClose)
							{
								return;
							}

						}
						
						module.DetailStack.Clear();

						foreach (var detail in currentContainers)
						{
							App.RunOnUIThread(() =>
							{
								detail.WillBeClosed();
							});
						}
					}
				}

				App.RunOnUIThread(() =>
				{
					FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();

					if (push && currentContainer != null)
					{
						transaction.SetCustomAnimations(Resource.Animation.left_to_right_in, Resource.Animation.left_to_right_out);
					}

					transaction.Add(idFragmentContainer, container);

					if (currentContainer != null)
					{
						if (push)
						{
							transaction.Hide(currentContainer);
						}
						else
						{
							foreach (var detail in currentContainers)
							{
								transaction.Remove(detail);
							}
						}
					}

					// The stack changes on the UI thread while the transaction is built, so
					// CurrentContainer still returns the old top until then.
					module.Stack.Push(container);

					transaction.Show(container);

					if (module == currentModule)
					{
						if (module.Stack.Peek() == container)
						{
							InvalidateOptionsMenu();
						}
					}

					if (push)
					{
						// For a push, Hidden, HasBeenOpened and Shown wait until the container's
						// animation ends, and run only if the module is still current then.
						container.AnimationEnded += (a,w) =>
						{
							if (module == currentModule)
							{
								if (currentContainer != null)
								{
									currentContainer.Hidden();
									if (!push)
									{
										App.RunOnUIThreadDelayed(() =>
										{
											foreach (var detail in currentContainers)
											{
												detail.Closed();
											}
										}, Resources.GetInteger(Android.Resource.Integer.ConfigMediumAnimTime) + 100);
									}
								}

								container.HasBeenOpened();
								container.Shown();
							}
						};
					}

					transaction.Commit();

					UpdateNavigation();

					// Without a push, the same callbacks run right after the commit. Closed on the
					// removed details waits the medium animation time plus 100 ms; 400 ms gives
					// 500 ms.
					if (!push)
					{
						if (module == currentModule)
						{
							if (currentContainer != null)
							{
								currentContainer.Hidden();
								if (!push)
								{
									App.RunOnUIThreadDelayed(() =>
									{
										foreach (var detail in currentContainers)
										{
											detail.Closed();
										}
									}, Resources.GetInteger(Android.Resource.Integer.ConfigMediumAnimTime) + 100);
								}
							}

							container.HasBeenOpened();
							container.Shown();
						}
					}
				});
			});
		}

		public async Task SetDetailContainer(Container container)
		{
			await DoSetDetailContainer(container, false);
		}

		public async Task PushDetailContainer(Container container)
		{
			await DoSetDetailContainer(container, true);
		}

		/// <summary>
		/// Same flow as DoSetContainer, applied to the detail stack and the detail frame. A push
		/// hides the current detail; a set needs every detail to allow closing and then removes
		/// them all.
		/// </summary>
		async Task DoSetDetailContainer(Container container, bool push)
		{
			if (container == CurrentDetailContainer)
			{
				return;
			}

			container.isDetail = true;
			container.isModal = false;

			if (modalContainers.Count > 0)
			{
				Container currentContainer = modalContainers.Peek();
				if (currentContainer.Activity is ModalContainerActivity)
				{
					if (push)
					{
						await ((ModalContainerActivity)currentContainer.Activity).PushContainer(container);
					}
					else
					{
						await ((ModalContainerActivity)currentContainer.Activity).SetContainer(container);
					}
					return;
				}
			}

			Module module = currentModule;
			if (module == null)
			{
				return;
			}

			if (!safeToPerformFragmentTransactions)
			{
				App.RunOnUIThreadDelayed(async () =>
				{
					await DoSetDetailContainer(container, push);
				}, 100);
				return;
			}

			await Task.Run(() =>
			{
				if (push)
				{
					container.AnimationDirection = Container.AnimationDirections.Pushing;
				}
				else
				{
					container.AnimationDirection = Container.AnimationDirections.None;
				}

				container.WillBeOpened();

				Container currentContainer = null;
				Container[] currentContainers = null;

				if (module.DetailStack.Count > 0)
				{
					currentContainer = module.DetailStack.Peek();

					if (!push)
					{
						currentContainers = module.DetailStack.ToArray();
						foreach (Container detail in currentContainers)
						{
							if (!detail.CanClose)
							{
								return;
							}

						}

						module.DetailStack.Clear();

						foreach (var detail in currentContainers)
						{
							App.RunOnUIThread(() =>
							{
								detail.WillBeClosed();
							});
						}
					}
				}

				App.RunOnUIThread(() =>
				{
					FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();

					if (push && currentContainer != null)
					{
						transaction.SetCustomAnimations(Resource.Animation.left_to_right_in, Resource.Animation.left_to_right_out);
					}

					transaction.Add(idDetailFragmentContainer, container);

					if (currentContainer != null)
					{
						if (push)
						{
							transaction.Hide(currentContainer);
						}
						else
						{
							foreach (var detail in currentContainers)
							{
								transaction.Remove(detail);
							}
						}
					}

					module.DetailStack.Push(container);

					transaction.Show(container);

					if (module == currentModule)
					{
						// Unlike in the main pane, the menu is rebuilt for any change while the
						// module is current.
						InvalidateOptionsMenu();
					}

					if (push)
					{
						container.AnimationEnded += (a, v) =>
						{
							if (module == currentModule)
							{
								if (currentContainer != null)
								{
									currentContainer.Hidden();
									if (!push)
									{
										App.RunOnUIThreadDelayed(() =>
										{
											foreach (var detail in currentContainers)
											{
												detail.Closed();
											}
										}, Resources.GetInteger(Android.Resource.Integer.ConfigMediumAnimTime) + 100);
									}
								}

								container.HasBeenOpened();
								container.Shown();
							}
						};
					}

					transaction.Commit();

					UpdateNavigation();

					if (!push)
					{
						if (module == currentModule)
						{
							if (currentContainer != null)
							{
								currentContainer.Hidden();
								if (!push)
								{
									App.RunOnUIThreadDelayed(() =>
									{
										foreach (var detail in currentContainers)
										{
											detail.Closed();
										}
									}, Resources.GetInteger(Android.Resource.Integer.ConfigMediumAnimTime) + 100);
								}
							}

							container.HasBeenOpened();
							container.Shown();
						}
					}
				});
			});
		}

		/// <summary>
		/// Picks the pane for an element's container. In a modal activity it is pushed there. When
		/// the main container lists the element's own ElementList, the detail pane is replaced;
		/// otherwise the container is pushed onto the detail stack.
		/// </summary>
		public async Task ShowContainerForElement(Container container, IElement element)
		{
			if (modalContainers.Count > 0)
			{
				Container currentContainer = modalContainers.Peek();
				if (currentContainer.Activity is ModalContainerActivity)
				{
					await ((ModalContainerActivity)currentContainer.Activity).PushContainer(container);
					return;
				}
			}

			Module module = currentModule;
			if (module == null)
			{
				return;
			}

			if (module.Stack.Count > 0)
			{
				Container parentContainer = CurrentContainer;
				if (parentContainer != null && typeof(IElementListContainer).IsAssignableFrom(parentContainer.GetType()))
				{
					ElementList currentElementList = ((IElementListContainer)parentContainer).ElementList;
					if (currentElementList == element.ElementList)
					{
						await Global.SetDetailContainer(container);
						return;
					}
				}
			}

			await PushDetailContainer(container);
		}

		/// <summary>
		/// Records the container for the modal activity to pick up and returns a request code. The
		/// code is read before the StartActivityForResult override turns the 0 below into
		/// nextActivityRequestCode++.
		/// </summary>
		public async Task<int> ShowModalContainer(Container container)
		{
			container.isDetail = false;
			container.isModal = true;

			int requestCode = nextActivityRequestCode;

			modalContainers.Push(container);

			container.WillBeOpened();

			await Task.Run(() =>
			{
				App.RunOnUIThread(() =>
				{
					Intent intent = new Intent(this, typeof(ModalContainerActivity));
					StartActivityForResult(intent, 0);
				});
			});

			return requestCode;
		}

		/// <summary>
		/// Closes the container only if it is the top of a stack: the modal activity is tried
		/// first, then the main stack above its root, then the detail stack above its first entry.
		/// A LoginContainer that matches none of these is ignored; any other container throws.
		/// </summary>
		public async Task CloseContainer(Container container)
		{
			if (modalContainers.Count > 0)
			{
				Container currentContainer = modalContainers.Peek();
				if (currentContainer.Activity is ModalContainerActivity)
				{
					bool closed = await ((ModalContainerActivity)currentContainer.Activity).CloseContainer(container);
					if (closed)
					{
						return;
					}
				}
			}
			if (currentModule != null)
			{
				if (currentModule.Stack.Count > 1)
				{
					if (currentModule.Stack.Peek() == container)
					{
						await CloseCurrentContainer();
						return;
					}
				}

				if (currentModule.DetailStack.Count > 1)
				{
					if (currentModule.DetailStack.Peek() == container)
					{
						await CloseCurrentDetailContainer();
						return;
					}
				}
			}
			if (container is LoginContainer)
			{
				return;
			}

			throw new Exception("MainActivity.CloseContainer: container not current visible container.");
		}

		/// <summary>
		/// In tablet mode detail containers close first. When nothing closes, the task moves to the
		/// background instead of the activity finishing.
		/// </summary>
		public override async void OnBackPressed()
		{
			bool closed;
			if (Global.UseTabletMode)
			{
				closed = await CloseCurrentDetailContainer();
				if (!closed)
				{
					closed = await CloseCurrentContainer();
				}
			}
			else
			{
				closed = await CloseCurrentContainer();
			}
			if (!closed)
			{
				MoveTaskToBack(true);
			}
		}

		/// <summary>
		/// Pops the top of the main stack; the module's root is never popped. The result is fixed
		/// before CanClose is checked, so true comes back whenever more than one container is
		/// stacked, and also while a retry is pending. False means there was nothing to close.
		/// </summary>
		public async Task<bool> CloseCurrentContainer()
		{
			if (modalContainers.Count > 0)
			{
				Container currentContainer = modalContainers.Peek();
				// A modal with a single container has nothing of its own to close; the main stack's top closes.
				if (currentContainer.Activity is ModalContainerActivity modal && await modal.CloseContainer(modal.CurrentContainer))
				{
					return true;
				}
			}

			Module module = currentModule;
			if (module == null)
			{
				return false;
			}

			if (!safeToPerformFragmentTransactions)
			{
				App.RunOnUIThreadDelayed(async () =>
				{
					await CloseCurrentContainer();
				}, 100);
				return true;
			}

			bool result = module.Stack.Count > 1;
			await Task.Run(() =>
			{
				if (module.Stack.Count > 1)
				{
					Container currentContainer = module.Stack.Peek();

					if (!currentContainer.CanClose)
					{
						return;
					}

					// A login container on the stack closes without the slide.
					bool useAnimation = !(currentContainer is LoginContainer);

					module.Stack.Pop();

					App.RunOnUIThread(() =>
					{
						currentContainer.WillBeClosed();

						FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();

						if (useAnimation)
						{
							transaction.SetCustomAnimations(Resource.Animation.left_to_right_in_left, Resource.Animation.left_to_right_out_right);
						}

						Container oldContainer = currentContainer;

						transaction.Remove(oldContainer);
						currentContainer = module.Stack.Peek();

						if (currentContainer != null)
						{

							if (useAnimation)
							{
								currentContainer.AnimationDirection = Container.AnimationDirections.Popping;
							}
							else
							{
								currentContainer.AnimationDirection = Container.AnimationDirections.None;
							}

							transaction.Show(currentContainer);
						}

						transaction.Commit();

						UpdateNavigation();

						oldContainer.Hidden();

						if (currentContainer != null)
						{
							currentContainer.Shown();
						}

						// Closed waits until the exit animation is over: the medium animation time
						// plus 100 ms.
						App.RunOnUIThreadDelayed(() =>
						{
							oldContainer.Closed();
						}, Resources.GetInteger(Android.Resource.Integer.ConfigMediumAnimTime) + 100);
					});
				}
			});

			return result;
		}

		/// <summary>
		/// Pops the detail stack, which, unlike the main stack, can become empty; true means a
		/// detail container was there.
		/// </summary>
		public async Task<bool> CloseCurrentDetailContainer()
		{
			Module module = currentModule;
			if (module == null)
			{
				return false;
			}

			if (!safeToPerformFragmentTransactions)
			{
				App.RunOnUIThreadDelayed(async () =>
				{
					await CloseCurrentDetailContainer();
				}, 100);
				return true;
			}

			bool result = (module.DetailStack.Count > 0);
			await Task.Run(() =>
			{
				if (module.DetailStack.Count > 0)
				{
					Container currentContainer = module.DetailStack.Peek();

					if (!currentContainer.CanClose)
					{
						return;
					}

					module.DetailStack.Pop();

					App.RunOnUIThread(() =>
					{
						currentContainer.WillBeClosed();

						FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
						// The slide is used only when more than one detail remains after the pop:
						// going from 3 to 2 animates, from 2 to 1 or from 1 to 0 does not.
						if (module.DetailStack.Count > 1)
						{
							transaction.SetCustomAnimations(Resource.Animation.left_to_right_in_left, Resource.Animation.left_to_right_out_right);
						}

						Container oldContainer = currentContainer;

						transaction.Remove(oldContainer);
						if (module.DetailStack.Count > 0)
						{
							currentContainer = module.DetailStack.Peek();
						}
						else
						{
							currentContainer = null;
						}

						if (currentContainer != null)
						{
							currentContainer.AnimationDirection = Container.AnimationDirections.Popping;

							transaction.Show(currentContainer);
						}

						transaction.Commit();

						UpdateNavigation();

						oldContainer.Hidden();

						if (currentContainer != null)
						{
							currentContainer.Shown();
						}

						if (module == currentModule)
						{
							InvalidateOptionsMenu();
						}

						App.RunOnUIThreadDelayed(() =>
						{
							oldContainer.Closed();
						}, Resources.GetInteger(Android.Resource.Integer.ConfigMediumAnimTime) + 100);
					});
				}
			});

			return result;
		}

		/// <summary>
		/// Syncs the drawer icon once the restored state has been applied.
		/// </summary>
		protected override void OnPostCreate(Bundle savedInstanceState)
		{
			base.OnPostCreate(savedInstanceState);

			if (drawerToggle != null)
			{
				drawerToggle.SyncState();
			}
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);

			CheckIntentForPushNotification(intent);
			// Files, links and shortcuts the splash queued; in the background they wait for the return.
			if (loaded && !isInBackground)
			{
				PerformPendingOperations();
			}
		}

		/// <summary>
		/// Each extra is read in its own try, so one failed read leaves the others usable. A
		/// message queues the notification, and an id above 0 also dismisses the matching system
		/// notification.
		/// </summary>
		void CheckIntentForPushNotification(Intent intent)
		{
			if (intent != null)
			{
				string message = null;
				string data = null;
				int notificationid = 0;

				try
				{
					message = intent.GetStringExtra("NotificationMessage");
				}
				catch
				{
					message = null;
				}

				try
				{
					data = intent.GetStringExtra("NotificationData");
				}
				catch
				{
					data = null;
				}

				try
				{
					notificationid = intent.GetIntExtra("NotificationId", 0);
				}
				catch
				{
					notificationid = 0;
				}

				if (message != null)
				{
					PushNotificationReceived(message, data);
				}
				if (notificationid > 0)
				{
					NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);
					notificationManager.Cancel(notificationid);
				}
			}
		}

		protected override void OnResume()
		{
			State = ActivityStates.Resumed;
			base.OnResume();
		}

		/// <summary>
		/// Static queues filled from outside this activity and emptied by PerformPendingOperations.
		/// </summary>
		internal static List<string> filesToOpen = new List<string>();

		/// <summary>
		/// Offers to add the file as a document. The upload only starts for a documents category
		/// with a non-empty Guid that allows adding.
		/// </summary>
		async Task OpenFile(string url)
		{
			OptionsMenu.Options options = new OptionsMenu.Options();

			options.Add(Localization.GetString("AddDocument") + "...", async () =>
			{
				SelectCategoryContainer selectCategoryContainer = new SelectCategoryContainer(SelectCategoryContainer.Kinds.Documents, SelectCategoryContainer.Types.Add);
				selectCategoryContainer.CategorySelected += async (c) =>
				{
					if (c as DocumentsCategory != null)
					{
						if (c.Guid != null)
						{
							if (c.Guid != Guid.Empty)
							{
								if (c.CanAdd == true)
								{
									App.RunOnUIThreadDelayed(async () =>
									{
										await DocumentsContainer.UploadFile(url, c.Guid.Value);
									});
								}
							}
						}
					}
				};

				await selectCategoryContainer.ShowInPopupOrModal();
			});

			OptionsMenu.Show(options, drawerLayout);
		}

		internal static List<string> urlsToOpen = new List<string>();
		internal static List<string> shortcutsToProcess = new List<string>();

		/// <summary>
		/// The names match the shortcut extras set in SetShortcuts; other values are ignored.
		/// </summary>
		async Task ProcessShortcut(string shortcut)
		{
			if (shortcut == "search_contacts")
			{
				await HandleSearchContactsAction();
			}
			else if (shortcut == "new_email")
			{
				await HandleNewEmailAction();
			}
			else if (shortcut == "new_shortmessage")
			{
				await HandleNewShortMessageAction();
			}
			else if (shortcut == "new_appointment")
			{
				await Appointment.New();
			}
		}

		/// <summary>
		/// ConfigurationChanges includes orientation and screen size, so rotation does not
		/// re-create the activity and the toggle is told about the new configuration here.
		/// </summary>
		public override void OnConfigurationChanged(Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);

			if (drawerToggle != null)
			{
				drawerToggle.OnConfigurationChanged(newConfig);
			}
		}

		/// <summary>
		/// Top of the current module's main stack, or null when there is no module or the stack is
		/// empty.
		/// </summary>
		internal Container CurrentContainer
		{
			get
			{
				Module module = currentModule;
				if (module != null)
				{
					if (module.Stack.Count > 0)
					{
						return module.Stack.Peek();
					}
				}

				return null;
			}
		}

		internal Container CurrentDetailContainer
		{
			get
			{
				Module module = currentModule;
				if (module != null)
				{
					if (module.DetailStack.Count > 0)
					{
						return module.DetailStack.Peek();
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Static and set by the drawer events; true while the drawer is open or opening.
		/// </summary>
		internal static bool drawerOpen = false;

		/// <summary>
		/// The toggle takes the home press only while the drawer icon is shown; otherwise home acts
		/// like back.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (drawerToggle.OnOptionsItemSelected(item))
			{
				return true;
			}

			if (item.ItemId == Android.Resource.Id.Home)
			{
				OnBackPressed();
				return true;
			}

			return base.OnOptionsItemSelected(item);
		}

		int nextActivityRequestCode = 1;
		Dictionary<int, Intent> activityRequestCodes = new Dictionary<int, Intent>();

		/// <summary>
		/// Request code 0 is replaced by the next counter value (1, 2 and so on). Dictionary.Add
		/// throws if a code is already tracked.
		/// </summary>
		public override void StartActivityForResult(Intent intent, int requestCode)
		{
			if (requestCode == 0)
			{
				requestCode = nextActivityRequestCode++;
			}
			activityRequestCodes.Add(requestCode, intent);

			base.StartActivityForResult(intent, requestCode);
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			// Marks this activity as current again when a started activity returns, then drops the
			// tracked request code.
			ZENREREX.Core.App.CurrentActivity = this;
			base.OnActivityResult(requestCode, resultCode, data);

			if (activityRequestCodes.ContainsKey(requestCode))
			{
				try
				{
				}
				finally
				{
					activityRequestCodes.Remove(requestCode);
				}
			}
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		/// <summary>
		/// A header has only a title; the adapter draws it with the header layout and disables it.
		/// </summary>
		public class DrawerListHeaderItem : DrawerListItem
		{
			public DrawerListHeaderItem(string title)
				: base(title, null, null)
			{
			}
		}

		/// <summary>
		/// Data for one drawer row. Count is the counter text, starting as "0", and is shown only
		/// when IsCounterVisible is set. The constructor used decides whether Image or Icon
		/// supplies the picture.
		/// </summary>
		public class DrawerListItem : Java.Lang.Object
		{
			string title;
			string count = "0";
			int icon;
			Image image;
			bool isCounterVisible;
			/// <summary>
			/// Run when an action row is tapped; null for module rows and headers.
			/// </summary>
			Func<Task> action;

			public DrawerListItem()
			{
			}

			public DrawerListItem(string title, int icon, Func<Task> action)
			{
				this.title = title;
				this.icon = icon;
				this.action = action;
			}

			public DrawerListItem(string title, Image image, Func<Task> action)
			{
				this.title = title;
				this.image = image;
				this.action = action;
			}

			public string Title
			{
				get
				{
					return title;
				}

				set
				{
					title = value;
				}
			}

			public int Icon
			{
				get
				{
					return icon;
				}

				set
				{
					icon = value;
				}
			}

			public Image Image
			{
				get
				{
					return image;
				}

				set
				{
					image = value;
				}
			}

			public string Count
			{
				get
				{
					return count;
				}

				set
				{
					count = value;
				}
			}

			public bool IsCounterVisible
			{
				get
				{
					return isCounterVisible;
				}

				set
				{
					isCounterVisible = value;
				}
			}

			public Func<Task> Action
			{
				get
				{
					return action;
				}

				set
				{
					action = value;
				}
			}
		}
	}
}
