// Stand-in for another app on the phone that shares its files by content URI (as a file manager's provider does).
using System.IO;
using Android.Content;
using Android.OS;

namespace DeviceHost
{
	[ContentProvider(new[] { Authority })]
	public class SharedFiles : ContentProvider
	{
		const string Authority = "com.example.files";

		public static Android.Net.Uri UriOf(string path)
		{
			return Android.Net.Uri.Parse("content://" + Authority + Path.GetFullPath(path));
		}

		public static string Type(string path)
		{
			switch (Path.GetExtension(path).ToLowerInvariant())
			{
				case ".txt": return "text/plain";
				case ".pdf": return "application/pdf";
				case ".jpg": case ".jpeg": return "image/jpeg";
				case ".png": return "image/png";
				default: return "application/octet-stream";
			}
		}

		public override ParcelFileDescriptor OpenFile(Android.Net.Uri uri, string mode)
		{
			// The mode argument is ignored and every file opens read-only, whereas
			// ContentProvider.openFile's mode names the access asked for, such as "w" or "rw".
			return ParcelFileDescriptor.Open(new Java.IO.File(uri.Path), ParcelFileMode.ReadOnly);
		}

		public override bool OnCreate() { return true; }
		public override Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) { return null; }
		public override string GetType(Android.Net.Uri uri) { return Type(uri.Path); }
		public override Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values) { return null; }
		public override int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs) { return 0; }
		public override int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs) { return 0; }
	}
}
