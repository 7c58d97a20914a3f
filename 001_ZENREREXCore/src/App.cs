using System;
using System.Threading.Tasks;

using Android.App;
using Android.OS;

using Microsoft.AppCenter.Crashes;

namespace ZENREREX.Core {

	/// <summary>
	/// The running app: its current activity and the UI thread.
	/// </summary>
	public static class App {

		/// <summary>
		/// The activity in front. Set by each activity when it starts.
		/// </summary>
		public static Activity CurrentActivity { get; set; }

		private static Handler handler;

		/// <summary>
		/// Handler on the main looper, created on first use.
		/// </summary>
		private static Handler Handler {
			get {
				if (handler == null) handler = new Handler(Looper.MainLooper);
				return(handler);
			}
		}

		/// <summary>
		/// Runs the action on the UI thread: at once when called on it, otherwise posted. Goes
		/// through the current activity when there is one, else through the main looper.
		/// </summary>
		public static void RunOnUIThread(Action action) {
			Activity activity = CurrentActivity;
			if (activity != null) {
				activity.RunOnUiThread(action);
			} else if (Looper.MyLooper() == Looper.MainLooper) {
				action();
			} else {
				Handler.Post(action);
			}
		}

		/// <summary>
		/// Posts the action to the UI thread, so it runs after the work already queued there.
		/// </summary>
		public static void RunOnUIThreadDelayed(Action action) {
			RunOnUIThreadDelayed(action, 0, true);
		}

		public static void RunOnUIThreadDelayed(Action action, bool reportErrors) {
			RunOnUIThreadDelayed(action, 0, reportErrors);
		}

		public static void RunOnUIThreadDelayed(Action action, int delayMilliseconds) {
			RunOnUIThreadDelayed(action, delayMilliseconds, true);
		}

		/// <summary>
		/// Posts the action to the UI thread, to run after the delay. An exception thrown by the
		/// action is caught; with reportErrors it is sent to App Center and logged, without it is
		/// dropped silently (for frequent callbacks whose failure does not matter).
		/// </summary>
		public static void RunOnUIThreadDelayed(Action action, int delayMilliseconds, bool reportErrors) {
			Handler.PostDelayed(() => {
				try {
					action();
				} catch (Exception ex) {
					if (reportErrors) {
						Crashes.TrackError(ex);
						Logging.Log("RunOnUIThreadDelayed: " + ex.ToString(), true);
					}
				}
			}, Math.Max(0, delayMilliseconds));
		}

		/// <summary>
		/// Runs the action while a network operation is counted, until its task ends.
		/// </summary>
		public static async void RunWithNetworkOperation(Func<Task> action) {
			using (new Network.NetworkOperation()) {
				await action();
			}
		}
	}
}
