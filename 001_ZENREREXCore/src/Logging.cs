using System;
using System.IO;

namespace ZENREREX.Core {

	/// <summary>
	/// Writes log lines to the debug output and, when asked, to the log file
	/// ZENREREX.Mobile.log in the application directory (which the app can show).
	/// </summary>
	public static class Logging {

		private static object syncRoot = new object();

		public static void Log(string message) {
			Log(message, false);
		}

		/// <summary>
		/// Each line of the file starts with the time. Failing to write the file is ignored.
		/// </summary>
		public static void Log(string message, bool writeToFile) {
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message;
			System.Diagnostics.Debug.WriteLine(line);
			if (!writeToFile) return;
			try {
				lock (syncRoot) {
					File.AppendAllText(IO.ApplicationDirectory + "ZENREREX.Mobile.log", line + Environment.NewLine);
				}
			} catch (Exception) {
			}
		}
	}
}
