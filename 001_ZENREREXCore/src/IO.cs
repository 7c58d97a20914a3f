using System;
using System.IO;

using ZENREREX.Core.UI;

namespace ZENREREX.Core {

	/// <summary>
	/// Folders of the app and file name helpers. The folder paths end with a separator, so a
	/// file name can be appended directly.
	/// </summary>
	public static class IO {

		/// <summary>
		/// The app's private files folder, or the system temp folder when there is no context.
		/// </summary>
		public static string ApplicationDirectory {
			get {
				string path = Android.App.Application.Context != null ? Android.App.Application.Context.FilesDir.AbsolutePath : Path.GetTempPath();
				return(WithSeparator(path));
			}
		}

		/// <summary>
		/// The folder "temp" inside ApplicationDirectory, created when missing.
		/// </summary>
		public static string TempDirectory {
			get {
				string path = ApplicationDirectory + "temp" + Path.DirectorySeparatorChar;
				Directory.CreateDirectory(path);
				return(path);
			}
		}

		/// <summary>
		/// Turns any string (a hash, a URL, a title) into a valid file name by replacing every
		/// character that may not stand in a file name on any system with '_'.
		/// </summary>
		public static string StringToFileName(string s) {
			char[] chars = Text.Trim(s).ToCharArray();
			for (int i = 0; i < chars.Length; i++) {
				if (chars[i] < ' ' || "\\/:*?\"<>|".IndexOf(chars[i]) != -1) chars[i] = '_';
			}
			return(new string(chars));
		}

		private static string WithSeparator(string path) {
			return(path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// A file stream that shows how far it has been read or written in a progress dialog, in
		/// percent of the file length.
		/// </summary>
		public class ProgressFileStream : FileStream {
			private ProgressDialog progressDialog;
			private int lastPercent = -1;

			public ProgressFileStream(string path, FileMode mode, FileAccess access, ProgressDialog progressDialog) : base(path, mode, access) {
				this.progressDialog = progressDialog;
				if (progressDialog != null) {
					progressDialog.Indeterminate = false;
					progressDialog.MaxValue = 100;
					progressDialog.Value = 0;
				}
			}

			public override int Read(byte[] array, int offset, int count) {
				int read = base.Read(array, offset, count);
				ReportProgress();
				return(read);
			}

			public override void Write(byte[] array, int offset, int count) {
				base.Write(array, offset, count);
				ReportProgress();
			}

			/// <summary>
			/// The dialog is only updated when the percentage changes.
			/// </summary>
			private void ReportProgress() {
				if (progressDialog == null) return;
				long length = Length;
				int percent = length > 0 ? (int)(Position * 100 / length) : 100;
				if (percent != lastPercent) {
					lastPercent = percent;
					progressDialog.Value = percent;
				}
			}
		}
	}
}
