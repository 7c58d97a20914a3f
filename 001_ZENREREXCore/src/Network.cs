using System;
using System.IO;
using System.Net;
using System.Web;

using ZENREREX.Core.UI;

namespace ZENREREX.Core {
	/// <summary>
	/// Przydatne funkcje do obsługi Internetu.
	/// </summary>
	public static class Network {

		/// <summary>
		/// Uzupełnia adres URL o protokół i nazwę serwera (http://, itp.).
		/// </summary>
		public static string CompleteUrl(string url) {
			string newUrl = Text.Trim(url);
			if ((newUrl.Length > 0) && !newUrl.Contains("://")) {
				return("http://" + newUrl);
			} else {
				return(newUrl);
			}
		}

		/// <summary>
		/// Sprawdza, czy można otworzyć podany adres URL.
		/// </summary>
		public static bool CanOpenUrl(string url) {
			return(CanOpenUrl(url, true));
		}

		/// <summary>
		/// Sprawdza, czy można otworzyć podany adres URL.
		/// </summary>
		public static bool CanOpenUrl(string url, bool completeUrl) {
			// Null is rejected before trimming because the call to Text.Trim would turn it into
			// "".
			if (url == null) return(false);
			
			if (completeUrl) {
				url = CompleteUrl(url);
			} else {
				url = Text.Trim(url);
			}
			if (url.Length == 0) return(false);
			
			Android.Content.Intent urlIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url));
			// Returns true only when at least one activity can VIEW the URI.
			if (Android.App.Application.Context.PackageManager.QueryIntentActivities(urlIntent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly).Count > 0) {
				return(true);
			}
			
			return(false);
		}

		/// <summary>
		/// Otwiera podany adres URL w zewnętrznej lub wewnętrznej przeglądarce, zależnie od platformy i wersji.
		/// </summary>
		public static void OpenUrl(string url) {
			OpenUrl(url, true);
		}

		/// <summary>
		/// Otwiera podany adres URL w zewnętrznej lub wewnętrznej przeglądarce, zależnie od platformy i wersji.
		/// </summary>
		public static void OpenUrl(string url, bool completeUrl) {
			if (url == null) return;
			
			if (completeUrl) {
				url = CompleteUrl(url);
			} else {
				url = Text.Trim(url);
			}
			if (url.Length == 0) return;
			
			// The already completed URL is completed again inside CanOpenUrl. That step has no
			// effect once "://" is present. When nothing can handle the URL, the method returns
			// without a message.
			if (!CanOpenUrl(url, completeUrl)) return;

			Android.Content.Intent urlIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url));
			// NewTask is needed because the activity is started from the application context.
			urlIntent.SetFlags(Android.Content.ActivityFlags.NewTask);
			Android.App.Application.Context.StartActivity(urlIntent);

		}

		/// <summary>
		/// Koduje podany łańcuch znaków tak, żeby mógł być używany w adresie URL.
		/// </summary>
		public static string UrlEncode(string s) {
			return(HttpUtility.UrlEncode(s));
		}

		/// <summary>
		/// Pobiera plik z podanego adresu URL.
		/// </summary>
		public static bool DownloadFile(string url, String fileName) {
			return(DownloadFile(url, fileName, true));
		}

		/// <summary>
		/// Pobiera plik z podanego adresu URL.
		/// </summary>
		public static bool DownloadFile(string url, String fileName, out string contentType) {
			return(DownloadFile(url, fileName, true, out contentType));
		}

		/// <summary>
		/// Pobiera plik z podanego adresu URL.
		/// </summary>
		public static bool DownloadFile(string url, String fileName, bool useNetworkOperation) {
			string contentType;
			return(DownloadFile(url, fileName, useNetworkOperation, out contentType));
		}

		/// <summary>
		/// Pobiera plik z podanego adresu URL.
		/// </summary>
		public static bool DownloadFile(string url, String fileName, bool useNetworkOperation, out string contentType) {
			contentType = null;
			
			// A null or blank URL becomes "" here and the method reports failure without any
			// network access.
			url = CompleteUrl(url);
			if (url.Length == 0) return(false);
			
			// The operation counter stays raised for the whole download and drops on every exit
			// path, including exceptions.
			using (new NetworkOperation()) {
				try {
					using (WebClient webClient = new WebClient()) {
						webClient.DownloadFile(CompleteUrl(url), fileName);
						if (webClient.ResponseHeaders != null) {
							try {
								// contentType stays null if the header is missing or unreadable.
								// The download still counts as successful.
								contentType = webClient.ResponseHeaders["Content-Type"];
							} catch { }
						}
						return(true);
					}
				} catch {
					return(false);
				}
			}
		}

		/// <summary>
		/// Pobiera plik z podanego adresu URL.
		/// </summary>
		public static async System.Threading.Tasks.Task<bool> DownloadFileAsync(string url, String fileName) {
			return(await DownloadFileAsync(url, fileName, true, null));
		}
		
		/// <summary>
		/// Pobiera plik z podanego adresu URL.
		/// </summary>
		public static async System.Threading.Tasks.Task<bool> DownloadFileAsync(string url, String fileName, ProgressDialog progressDialog) {
			return(await DownloadFileAsync(url, fileName, true, progressDialog));
		}

		/// <summary>
		/// Pobiera plik z podanego adresu URL.
		/// </summary>
		public static async System.Threading.Tasks.Task<bool> DownloadFileAsync(string url, String fileName, bool useNetworkOperation) {
			return(await DownloadFileAsync(url, fileName, useNetworkOperation, null));
		}

		/// <summary>
		/// Pobiera plik z podanego adresu URL.
		/// </summary>
		public static async System.Threading.Tasks.Task<bool> DownloadFileAsync(string url, String fileName, bool useNetworkOperation, ProgressDialog progressDialog) {
			url = CompleteUrl(url);
			if (url.Length == 0) return(false);
			
			using (new NetworkOperation()) {
				try {
					using (WebClient wc = new WebClient()) {
						if (progressDialog != null) {
							wc.DownloadProgressChanged += (sender, e) => {
								// When the server gives no length, the total is not positive, so
								// the dialog switches to indeterminate. ProgressPercentage runs
								// from 0 to 100, which is why MaxValue is 100.
								if (e.TotalBytesToReceive > 0) {
									progressDialog.Indeterminate = false;
									progressDialog.MaxValue = 100;
									progressDialog.Value = e.ProgressPercentage;
								} else {
									progressDialog.Indeterminate = true;
								}
							};
						}
						await wc.DownloadFileTaskAsync(url, fileName);
						return(true);
					}
				} catch {
					return(false);
				}
			}
		}

		/// <summary>
		/// Zwraca typ MIME dla podanej nazwy pliku.
		/// </summary>
		/// <remarks>
		/// W każdym przypadku zwraca jakąś sensowną wartość. W najgorszym razie - "application/unknown".
		/// </remarks>
		public static string GetMimeTypeFromFileName(string fileName) {
			// The whole trimmed name is compared without regard to case, so "WINMAIL.DAT" matches
			// but "dir/winmail.dat" does not.
			if ((fileName != null) && (Text.Trim(fileName).ToLower() == "winmail.dat")) return("application/ms-tnef");
			
			string extension;
			try {
				extension = Text.Trim(new FileInfo(IO.StringToFileName(fileName)).Extension).ToLower();
			} catch (System.NotSupportedException) {
				// gdy błędny adres URL, używamy rozszerzenia z końca
				// get extension from the end of URL
				int p = fileName.IndexOf("//");
				if (p != -1) return(GetMimeTypeFromFileName(fileName.Substring(p + 2)));
				
				extension = Text.Trim(Path.GetExtension(fileName)).ToLower();
			}
			// The extension keeps its leading dot. A lone "." becomes "", which falls through to
			// the default case.
			if (extension.StartsWith(".")) {
				if (extension.Length > 1) {
					extension = extension.Substring(1);
				} else {
					extension = "";
				}
			}
			switch (extension) {
				case "eml": return("message/rfc822");
				case "txt": return("text/plain");
				case "htm": case "html": return("text/html");
				case "js": return("text/javascript");
				case "png": return("image/png");
				case "jpg": case "jpeg": return("image/jpeg");
				case "gif": return("image/gif");
				case "bmp": return("image/bmp");
				case "tif": case "tiff": return("image/tiff");
				case "pdf": return("application/pdf");
				case "csv": return("text/csv");
				case "xml": return("text/xml");
				case "php": return("text/php");
				case "mp3": return("audio/mp3");
				case "wav": return("audio/wav");
				case "mid": return("audio/mid");
				case "midi": return("audio/midi");
				case "3gp": case "mpg": case "mpeg": case "mpe": case "mp4": case "avi": return("video/*");
				case "zip": return("application/zip");
				case "gz": return("application/gzip");
				case "vcf": return("text/x-vcard");
				case "ics": return("text/calendar");
				default:
					// Android's own table is consulted only for extensions not listed above. "log"
					// is used only when that table has no entry for it.
					string mimeType = Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
					if (mimeType != null) return(mimeType);
					if (extension == "log") return("text/plain");
					return("application/unknown");
			}
		}

		/// <summary>
		/// Zwraca rozszerzenie pliku dla podanego typu MIME.
		/// </summary>
		public static string GetFileTypeFromMimeType(string mimeType) {
			// This is not an exact inverse. Null or unknown types give null, "text/html" gives
			// "htm" although "html" maps to it, and both MIDI types give "mid".
			if (mimeType == null) return(null);
			switch (Text.Trim(mimeType).ToLower()) {
				case "application/ms-tnef": return("dat");
				case "message/rfc822": return("eml");
				case "text/plain": return("txt");
				case "text/html": return("htm");
				case "text/javascript": return("js");
				case "image/png": return("png");
				case "image/jpeg": return("jpg");
				case "image/gif": return("gif");
				case "image/bmp": return("bmp");
				case "image/tiff": return("tif");
				case "application/pdf": return("pdf");
				case "text/csv": return("csv");
				case "text/xml": return("xml");
				case "text/php": return("php");
				case "audio/mp3": return("mp3");
				case "audio/wav": return("wav");
				case "audio/mid": case "audio/midi": return("mid");
				case "video/mpeg": return("mpeg");
				case "video/3gpp": return("3gp");
				case "application/zip": return("zip");
				case "application/gzip": return("gz");
				case "text/x-vcard": return("vcf");
				case "text/calendar": return("ics");
				default: return(null);
			}
		}
		
		/// <summary>
		/// Process-wide count of network operations in progress, guarded by a lock. Each
		/// construction must be paired with exactly one Dispose, so it belongs in a using block. A
		/// second Dispose would decrement the count again.
		/// </summary>
		public class NetworkOperation : IDisposable {
			public NetworkOperation() {
				lock (countSyncRoot) {
					count++;
				}
			}
			
			public void Dispose() {
				lock (countSyncRoot) {
					count--;
				}
			}
			
			private static object countSyncRoot = new object();
			
			private static int count = 0;
		}
	}
}
