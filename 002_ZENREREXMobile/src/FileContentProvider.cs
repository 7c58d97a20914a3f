/*
 * Lets other Android apps view an in-app object through a content URI. Open stores an ISavable in
 * a static dictionary under a new GUID and starts a view intent whose URI ends with that GUID plus
 * an optional extension. When the receiving app calls back, Query, GetType and OpenFile parse the
 * first 36 characters of the URI's last segment back into the GUID and look up the object.
 * OpenFile puts the content into a temp file, either by copying an attachment's local temp file or
 * by downloading its Url. It then returns a read-only descriptor to that file. Insert, Update and
 * Delete change nothing.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Java.Lang;
using Java.Net;
using Exception = System.Exception;
using File = System.IO.File;
using Uri = Android.Net.Uri;

namespace ZENREREX.Mobile
{
    /// <summary>
    /// The authority string here must equal AUTHORITY, which Open uses to build URIs.
    /// GrantUriPermissions lets the GrantReadUriPermission flag set in Open give the viewer app
    /// read access.
    /// </summary>
    [Android.Content.ContentProvider(new string[] { "com.zenrerex.android.FileContentProvider" }, Enabled = true, Exported = true, GrantUriPermissions = true)]
    public class FileContentProvider : ContentProvider
    {
        public static readonly string AUTHORITY = "com.zenrerex.android.FileContentProvider";
        public static readonly string BASE_PATH = "files";
        public static readonly Uri CONTENT_URI = Uri.Parse("content://" + AUTHORITY + "/" + BASE_PATH);
        private const int GET_FILE = 0;

        // Default columns used when a caller passes no projection; these are the two
        // OpenableColumns that viewer apps usually ask for.
        private static string[] OPENABLE_PROJECTION = new string[] { OpenableColumns.DisplayName, OpenableColumns.Size };

        private static readonly UriMatcher uriMatcher = BuildUriMatcher();

        // Maps the GUID embedded in each URI to the object that Open registered, and is shared by
        // every provider call.
        private static readonly Dictionary<Guid, ISavable> openedObjects = new Dictionary<Guid, ISavable>();

        public override bool OnCreate()
        {
            // Returning true reports a successful start; all state lives in static fields.
            return true;
        }

        public override ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            if (projection == null)
                projection = OPENABLE_PROJECTION;

            // A single row is enough, because each URI names exactly one object.
            MatrixCursor cursor = new MatrixCursor(projection, 1);
            MatrixCursor.RowBuilder builder = cursor.NewRow();

            foreach (string col in projection)
            {
                // Columns other than name and size get null, so any projection yields a row of the
                // requested width.
                if (OpenableColumns.DisplayName.Equals(col))
                    builder.Add(GetFileName(uri));
                else if (OpenableColumns.Size.Equals(col))
                    builder.Add(GetDataLength(uri));
                else
                    builder.Add(null);
            }

            return cursor;
        }

        public override string GetType(Uri uri)
        {
            // The MIME type is guessed only from the extension at the end of the URI, e.g.
            // ".../files/<guid>.pdf" gives the PDF type.
            return URLConnection.GuessContentTypeFromName(uri.ToString());
        }

        protected string GetFileName(Uri uri)
        {
            Guid guid;
            try
            {
                // A canonical GUID string is 36 characters with hyphens, so "<guid>.docx" parses
                // the GUID and ignores ".docx". A null segment, a segment shorter than 36
                // characters or a bad format throws and is caught here.
                guid = new Guid(uri.LastPathSegment.Substring(0, 36));
            }
            catch { return ""; }
            if (openedObjects.ContainsKey(guid))
                return openedObjects[guid].FileName;
            return "";
        }

        protected long GetDataLength(Uri uri)
        {
            Guid guid;
            try
            {
                guid = new Guid(uri.LastPathSegment.Substring(0, 36));
            }
            catch { return 0; }
            if (openedObjects.ContainsKey(guid))
                return openedObjects[guid].Size.GetValueOrDefault();
            return 0;
        }

        // The mode argument is ignored, and a descriptor is only ever opened read-only. Null is
        // returned for an unparsable URI, an unknown GUID, a failed download or a missing temp
        // file.
        public override ParcelFileDescriptor OpenFile(Uri uri, string mode)
        {
            Guid guid;
            try
            {
                guid = new Guid(uri.LastPathSegment.Substring(0, 36));
            }
            catch { return null; }
            if (openedObjects.ContainsKey(guid))
            {
                string url = openedObjects[guid].Url;
                // Each call uses a fresh temp name, so repeated opens of the same object do not
                // overwrite each other's files.
                Guid temp = Guid.NewGuid();
                string savePath = Core.IO.TempDirectory + temp.ToString() + ".tmp";
                bool success;
                // An attachment that already has a local temp file is copied, not downloaded
                // again.
                if (openedObjects[guid] is MessageAttachment attachment && attachment.TempFileName != null)
                {
                    File.Copy(attachment.TempFileName, savePath);
                    success = true;
                }
                else
                    success = Core.Network.DownloadFile(url, savePath, false);
                if (success)
                {
                    // This must name the same file as savePath. That only holds if TempDirectory
                    // ends with a path separator, because savePath joins the two by plain
                    // concatenation.
                    Java.IO.File file = new Java.IO.File(Core.IO.TempDirectory, temp.ToString() + ".tmp");
                    if (file.Exists())
                    {
                        ParcelFileDescriptor descriptor = ParcelFileDescriptor.Open(file, ParcelFileMode.ReadOnly);
                        try
                        {
                            // Deleting after opening works because on Linux an open descriptor
                            // keeps the data readable after the file is unlinked. The reader still
                            // gets the content, and no temp file is left behind.
                            File.Delete(savePath);
                        }
                        catch { }
                        return descriptor;
                    }
                }
            }
            return null;
        }

        // The provider is read-only, so this call, Update and Delete change nothing.
        public override Uri Insert(Uri uri, ContentValues values)
        {
            return null;
        }

        public override int Update(Uri uri, ContentValues values, string selection, string[] selectionArgs)
        {
            return 0;
        }

        public override int Delete(Uri uri, string selection, string[] selectionArgs)
        {
            return 0;
        }

        private static UriMatcher BuildUriMatcher()
        {
            UriMatcher matcher = new UriMatcher(UriMatcher.NoMatch);
            matcher.AddURI(AUTHORITY, BASE_PATH, GET_FILE);
            return matcher;
        }

        // Opens in the default viewer with the substituted file type.
        public static async System.Threading.Tasks.Task Open(ISavable obj)
        {
            await Open(obj, false, false);
        }

        public static async System.Threading.Tasks.Task Open(ISavable obj, bool forceOpenWith, bool forceOpenInOriginalFormat)
        {
            Guid guid = Guid.NewGuid();
            // Registering before the activity starts ensures the viewer's calls back into the
            // provider find the object.
            obj.OpenInOriginalFormat = forceOpenInOriginalFormat;
            openedObjects.Add(guid, obj);
            Intent intent = new Intent(Intent.ActionView);
            string fileType;
            if (forceOpenInOriginalFormat)
                fileType = Core.Text.Trim(obj.FileType).ToLower();
            else
                fileType = Global.SubstituteFileType(obj.FileType);
            string fileName;
            if (fileType.Length > 0)
                fileName = Guid.NewGuid().ToString() + "." + fileType;
            else
                fileName = Guid.NewGuid().ToString();
            string mimeType = Core.Network.GetMimeTypeFromFileName(fileName);
            intent.SetDataAndType(Uri.Parse("content://" + AUTHORITY + "/" + BASE_PATH + "/" + guid.ToString() + (fileType.Length > 0 ? "." + fileType : "")), mimeType);
            // NewTask is required because the activity is started from the application context
            // rather than from an Activity.
            intent.SetFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            try
            {
                if (forceOpenWith)
                {
                    var chooserIntent = Intent.CreateChooser(intent, Core.Localization.GetString("OpenWith"));
                    // The chooser is a separate intent, so it needs its own NewTask flag.
                    chooserIntent.SetFlags(ActivityFlags.NewTask);
                    Android.App.Application.Context.StartActivity(chooserIntent);
                }
                else
                    Android.App.Application.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            { }
            catch (Exception ex)
            {
                // Other failures are sent to App Center crash tracking and not rethrown.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
