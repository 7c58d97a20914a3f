/*
 * Builds the options menu for one document, and moves documents by forwarding to the collection
 * version. Before the regular entries, it checks whether any installed app can view the document's
 * type. It does this with a view intent for a made-up file name served through
 * FileContentProvider, and adds an open entry only when some activity matches. A second probe with
 * the stored type offers opening in the original format when that type differs from the
 * substituted one. Both open entries go through Open with a flag that chooses the format.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile
{
    public static class DocumentBase_Extensions
    {
        /// <summary>
        /// Wraps the document in a one-element Documents collection and forwards, as the other two
        /// overloads also do.
        /// </summary>
        public static async System.Threading.Tasks.Task Move(this DocumentBase document)
        {
            await new Documents { document }.Move();
        }

        public static async System.Threading.Tasks.Task Move(this DocumentBase document, Core.UI.IElement showForElement)
        {
            await new Documents { document }.Move(showForElement);
        }

        public static async System.Threading.Tasks.Task Move(this DocumentBase document, Android.Views.View showForView)
        {
            await new Documents { document }.Move(showForView);
        }

        /// <summary>
        /// The open entries come first and depend on installed apps. The rest follow in a fixed
        /// order, each behind a feature switch; properties, edit, move and delete also need a
        /// caller flag.
        /// </summary>
        public static Options GetOptions(this DocumentBase document, Container container, DocumentElement element, DocumentGroupedList groupedList, bool includeShowProperties, bool includeMove, bool includeDelete, bool includeEdit)
        {
            Options options = new Options();

            // fileType is the substituted type, used as-is. documentFileType is the stored type,
            // trimmed and lowercased. The comparisons below are exact and case-sensitive, so a
            // difference in case alone counts as a different type.
            string fileType = Global.SubstituteFileType(document.FileType);
            string documentFileType = Core.Text.Trim(document.FileType).ToLower();

            // Intent is a Java-backed object, so the using block disposes it once the activity
            // query is done.
            using (Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView))
            {
                Android.Content.PM.PackageManager packageManager = Android.App.Application.Context.PackageManager;

                string fileName;
                
                if (fileType.Length > 0)
                {
                    // The name only needs the right extension for the MIME lookup and the URI. The
                    // random Guid keeps it unique, and no file is created here.
                    fileName = Guid.NewGuid().ToString() + "." + fileType;
                }
                else
                {
                    fileName = Guid.NewGuid().ToString();
                }

                string mimeType = Core.Network.GetMimeTypeFromFileName(fileName);

                intent.SetDataAndType(Android.Net.Uri.Parse("content://" + FileContentProvider.AUTHORITY + "/" + FileContentProvider.BASE_PATH + "/" + fileName), mimeType);

                IList<Android.Content.PM.ResolveInfo> list = packageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.Activities);

                // An empty result means no installed app can view this type, so no open entry is
                // added.
                if (list.Count > 0)
                {
                    // Example: a stored type ' DOCX ' becomes 'docx'. If Global.SubstituteFileType
                    // returns 'pdf' for it, the labels differ and this entry reads OpenWithAsPdf.
                    if (fileType == "pdf" && documentFileType != fileType)
                    {
                        options.Add(Core.Localization.GetString("OpenWithAsPdf") + "...", async () =>
                        {
                            await Open(document, false, container);
                        });
                    }
                    else
                    {

                        options.Add(Core.Localization.GetString("OpenWith") + "...", async () =>
                        {
                            await Open(document, false, container);
                        });
                    }
                }
            }

            // This repeats the probe with the stored type, but only when it differs from the
            // substituted one, so an unchanged type never gets two open entries.
            if (documentFileType != fileType)
            {
                using (Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView))
                {
                    Android.Content.PM.PackageManager packageManager = Android.App.Application.Context.PackageManager;

                    string fileName;

                    if (documentFileType.Length > 0)
                    {
                        fileName = Guid.NewGuid().ToString() + "." + documentFileType;
                    }
                    else
                    {
                        fileName = Guid.NewGuid().ToString();
                    }

                    string mimeType = Core.Network.GetMimeTypeFromFileName(fileName);

                    intent.SetDataAndType(Android.Net.Uri.Parse("content://" + FileContentProvider.AUTHORITY + "/" + FileContentProvider.BASE_PATH + "/" + fileName), mimeType);

                    IList<Android.Content.PM.ResolveInfo> list = packageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.Activities);

                    if (list.Count > 0)
                    {
                        options.Add(Core.Localization.GetString("OpenWithInOriginalFormat") + "...", async () =>
                        {
                            // This passes true as originalFormat; the entries above pass false.
                            await Open(document, true, container);
                        });
                    }
                }
            }

            if (Features.ShowDocuments == true)
            {
                if (includeShowProperties == true)
                {
                    options.Add(Core.Localization.GetString("Properties") + "...", async () =>
                    {
                        await document.ShowProperties();
                    });
                }
            }

            if (Features.ModifyDocuments == true)
            {
                if (includeEdit == true)
                {
                    if (document.CanModify == true)
                    {
                        options.Add(Core.Localization.GetString("Edit") + "...", async () =>
                        {
                            await document.Edit();
                        });
                    }
                }
            }

            // Sending by email also requires the connected server's build number to be at least
            // 131.
            if (Features.NewEmails == true && Client.ServerBuild >= 131)
            {
                options.Add(Core.Localization.GetString("SendByEmail") + "...", async () =>
                {
                    await document.SendByEmail();
                });
            }

            if (Features.AddReminders == true)
            {
                options.Add(Core.Localization.GetString("NewReminder") + "...", async () =>
                {
                    await Reminder.New(document);
                });
            }

            if (Features.AddAppointments == true)
            {
                options.Add(Core.Localization.GetString("NewAppointment") + "...", async () =>
                {
                    await Appointment.New(document);
                });
            }

            if (Features.AddTasks == true)
            {
                options.Add(Core.Localization.GetString("NewTask") + "...", async () =>
                {
                    await Complete.Task.New(document);
                });
            }

            if (Features.AddToProjects == true)
            {
                options.Add(Core.Localization.GetString("AssociateProject") + "...", async () =>
                {
                    await Project.Add(document);
                });
            }

            // Move and delete each require the feature switch, the caller's flag and the
            // document's own permission.
            if (Features.MoveDocuments == true)
            {
                if (includeMove == true)
                {
                    if (document.CanMove == true)
                    {
                        options.Add(Core.Localization.GetString("Move") + "...", async () =>
                        {
                            await document.Move();
                        });
                    }
                }
            }

            if (Features.DeleteDocuments == true)
            {
                if (includeDelete == true)
                {
                    if (document.CanDelete == true)
                    {
                        options.Add(Core.Localization.GetString("Delete") + "...", async () =>
                        {
                            await document.Delete();
                        }, true, true);
                    }
                }
            }

            return options;
        }

        /// <summary>
        /// Both open entries route through here with their originalFormat flag and the caller's
        /// container.
        /// </summary>
        private static async System.Threading.Tasks.Task Open(DocumentBase document, bool originalFormat, Container container)
        {
            await Global.OpenISavable(document, originalFormat, container);
        }
    }
}
