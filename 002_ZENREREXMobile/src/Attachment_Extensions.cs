/*
 * Builds the option menu for a message attachment, offering only what the device and server can
 * handle. For each candidate extension it makes a throwaway file name from a new GUID, derives a
 * MIME type from it and asks the Android package manager whether any activity accepts a view
 * intent for a content URI of that name. If the substituted type and the attachment's own type
 * differ, both are probed separately, so the menu can offer both an "open as converted" entry and
 * an "open in original format" entry. Chosen entries call the private Open helper, which passes
 * the format flag on to the shared open routine.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Uri = Android.Net.Uri;

using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;
using Options = ZENREREX.Core.UI.OptionsMenu.Options;

using static ZENREREX.Core.Localization;
using static ZENREREX.Core.Logging;
using static ZENREREX.Core.Network;
using static ZENREREX.Core.Text;
using static ZENREREX.Core.UI.Global;
using static ZENREREX.Mobile.Global;

namespace ZENREREX.Mobile
{
    public static class Attachment_Extensions
    {
        public static Options GetOptions(this MessageAttachment attachment, Container container)
        {
            Options options = new Options();
            // fileType is what SubstituteFileType makes of the raw type; attFileType is the raw
            // type trimmed and lower-cased, and the two are compared below to tell whether a
            // substitution happened.
            string fileType = SubstituteFileType(attachment.FileType);
            string attFileType = Trim(attachment.FileType).ToLower();
            using (var intent = new Intent(Intent.ActionView))
            {
                var packageManager = Application.Context.PackageManager;
                string file;
                // With no extension the name is a bare GUID, so the MIME lookup gets a name
                // without a suffix.
                if (fileType.Length > 0)
                    file = Guid.NewGuid().ToString() + "." + fileType;
                else
                    file = Guid.NewGuid().ToString();
                var mimeType = GetMimeTypeFromFileName(file);
                // The URI points at the app's file content provider, but this probe name is used
                // only for the query here and not for opening.
                intent.SetDataAndType(Uri.Parse(@"content://" + FileContentProvider.AUTHORITY + @"/" + FileContentProvider.BASE_PATH + @"/" + file), mimeType);
                var res = packageManager.QueryIntentActivities(intent, PackageInfoFlags.Activities);
                // An entry is added only when at least one installed activity matches, so no "open
                // with" item appears when nothing could handle the type.
                if (res.Count > 0)
                {
                    // Example: a raw type "DOCX " becomes "docx"; if SubstituteFileType turns it
                    // into "pdf", the label reads "open as PDF" and the block below also probes
                    // "docx".
                    if (fileType == "pdf" && attFileType != fileType)
                        options.Add(GetString("OpenWithAsPdf") + "...", async () =>
                        {
                            await attachment.Open(false, container);
                        });
                    else
                        options.Add(GetString("OpenWith") + "...", async () =>
                        {
                            await attachment.Open(false, container);
                        });
                }
            }
            // Runs only when substitution changed the type; the raw type gets its own probe, and
            // its entry opens with originalFormat set to true.
            if (attFileType != fileType)
            {
                using (var intent = new Intent(Intent.ActionView))
                {
                    var packageManager = Application.Context.PackageManager;
                    string file;
                    if (attFileType.Length > 0)
                        file = Guid.NewGuid().ToString() + "." + attFileType;
                    else
                        file = Guid.NewGuid().ToString();
                    var mimeType = GetMimeTypeFromFileName(file);
                    intent.SetDataAndType(Uri.Parse(@"content://" + FileContentProvider.AUTHORITY + @"/" + FileContentProvider.BASE_PATH + @"/" + file), mimeType);
                    var res = packageManager.QueryIntentActivities(intent, PackageInfoFlags.Activities);
                    if (res.Count > 0)
                        options.Add(GetString("OpenWithInOriginalFormat") + "...", async () =>
                        {
                            await attachment.Open(true, container);
                        });
                }
            }
            // Email sending needs both the feature flag and a server build of at least 131.
            if (Features.NewEmails && Client.ServerBuild >= 131)
                options.Add(GetString("SendByEmail") + "...", async () =>
                {
                    await attachment.SendByEmail();
                });
            return options;
        }

        /// <summary>
        /// Delegates to Global.OpenISavable; originalFormat chooses between the raw and the
        /// substituted format.
        /// </summary>
        static async System.Threading.Tasks.Task Open(this MessageAttachment attachment, bool originalFormat, Container container)
        {
            await Global.OpenISavable(attachment, originalFormat, container);
        }
    }
}
