/*
 * Downloads the PDF of a savable object to a temp file, shows it in an embedded Syncfusion PDF
 * viewer, offers the object's own menu, and closes itself when the shown document is removed.
 * OnCreateView builds the viewer without its toolbar. WillBeOpened downloads the object's Url,
 * opens the file as a read-only stream and hands it to the viewer on the UI thread. Closed
 * unregisters the container and disposes the viewer and stream there. A static list guarded by a
 * lock tracks open instances, so the static RemoveDocument and RemoveDocumentFromCategory handlers
 * can reach every open viewer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using ZENREREX.Core;
using static ZENREREX.Core.UI.OptionsMenu;
using Syncfusion.SfPdfViewer.Android;

namespace ZENREREX.Mobile.Containers
{
    public class PdfViewerContainer : Container
    {
        private ISavable obj;
        private string fileName;

        protected SfPdfViewer pdfViewer = null;
        /// <summary>
        /// Set by WillBeOpened to the downloaded file's path and read again by SendByEmail as the
        /// copy source.
        /// </summary>
        private string tempFileName;
        /// <summary>
        /// Kept open while the viewer reads from it, and disposed in Closed or in the UI callback
        /// when the viewer is already gone.
        /// </summary>
        private FileStream fs;

        /// <summary>
        /// Registry shared by all instances. Every access goes through containersSyncRoot, because
        /// the constructor, Closed and the event handlers can touch it from different threads.
        /// </summary>
        private static List<PdfViewerContainer> containers = new List<PdfViewerContainer>();
        private static object containersSyncRoot = new object();

        static PdfViewerContainer()
        {
            Refreshs.RemoveDocument += RemoveDocument;
            Refreshs.RemoveDocumentFromCategory += RemoveDocumentFromCategory;
        }

        /// <summary>
        /// The category is captured once, at construction. DoRemoveDocumentFromCategory therefore
        /// matches the category the document had when the viewer opened, even if the object's
        /// CategoryGuid changes later.
        /// </summary>
        private Guid originalCategoryGuid = Guid.Empty;

        public PdfViewerContainer(ISavable obj)
        {
            // The analytics payload is the object's Guid, Guid.Empty when that Guid is null, or
            // "null" when the object is not an ObjectBase.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(nameof(PdfViewerContainer), new System.Collections.Generic.Dictionary<string, string> { { nameof(obj), obj is ObjectBase ? (((ObjectBase)obj).Guid ?? Guid.Empty).ToString() : "null" } });

            // Registration happens first, so removal events reach this viewer from construction
            // until Closed.
            AddContainer(this);

            this.obj = obj;
            if (obj is DocumentBase)
                this.originalCategoryGuid = ((DocumentBase)obj).CategoryGuid ?? Guid.Empty;
            else
                this.originalCategoryGuid = Guid.Empty;

            Title = Text.Trim(obj.FileName);
        }

        public ISavable Object
        {
            get
            {
                return obj;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            pdfViewer = new SfPdfViewer(Context);
            pdfViewer.Toolbar.Enabled = false;

            // The viewer fills the client view in both directions.
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            pdfViewer.LayoutParameters = layoutParams;

            clientView.AddView(pdfViewer);

            return view;
        }

        public async override void WillBeOpened()
        {
            base.WillBeOpened();

            // A fresh Guid makes each download path unique, so two viewers never share a temp
            // file.
            tempFileName = IO.TempDirectory + Guid.NewGuid() + ".pdf";

            // If the download fails, the method returns before any stream is opened, and the
            // viewer stays empty.
            if (!await Network.DownloadFileAsync(obj.Url, tempFileName, true))
                return;

            // https://help.syncfusion.com/xamarin/pdfviewer/getting-started#getting-started-with-the-pdf-viewer-control

            fs = new FileStream(tempFileName, FileMode.Open, FileAccess.Read);
            // The stream is opened on the calling thread but loaded on the UI thread. If Closed
            // has already nulled the viewer, the stream is disposed here instead. An
            // ObjectDisposedException from a viewer or stream disposed in the meantime is
            // swallowed.
            App.RunOnUIThread(() =>
            {
                try
                {
                    if (pdfViewer == null)
                    {
                        fs?.Dispose();
                        return;
                    }

                    pdfViewer.LoadDocument(fs);
                }
                catch (ObjectDisposedException)
                { }
            });

        }

        public override void Closed()
        {
            base.Closed();

            // Unregisters first, so later removal events no longer reach this instance.
            RemoveContainer(this);

            if (pdfViewer != null)
            {
                // Detaching and disposing the view must happen on the UI thread. The field is
                // cleared in finally, so the pending load callback sees null and disposes its
                // stream. The stream below is disposed only inside this branch, when a viewer
                // existed.
                App.RunOnUIThread(() =>
                {
                    try
                    {
                        if (pdfViewer.Parent is ViewGroup)
                            ((ViewGroup)pdfViewer.Parent).RemoveView(pdfViewer);
                        pdfViewer.Dispose();
                    }
                    catch (ObjectDisposedException) { }
                    finally
                    {
                        pdfViewer = null;
                    }
                });

                if (fs != null)
                {
                    try
                    {
                        fs.Dispose();
                    }
                    catch (ObjectDisposedException)
                    { }
                    finally
                    {
                        fs = null;
                    }
                }
            }
        }

        protected override Options GetOptions()
        {
            var options = new Options();

            Options objOptions = null;
            bool showAttachOptions = false;
            // Documents and message attachments contribute their own option sets. Either type also
            // suppresses the generic send-by-email entry.
            if (obj is DocumentBase)
            {
                objOptions = ((DocumentBase)obj).GetOptions(this, null, null, true, true, true, true);
                showAttachOptions = true;
            }
            else if (obj is MessageAttachment)
            {
                objOptions = ((MessageAttachment)obj).GetOptions(null);
                showAttachOptions = true;
            }

            if (objOptions != null)
                foreach (var option in objOptions)
                    options.Add(option);

            // no media
            if (Features.NewEmails && !showAttachOptions && Client.ServerBuild >= 131)
            {
                // Shown only for other savable objects, when the NewEmails feature is on and the
                // server build is at least 131. With server build 130, no entry is added.
                options.Add(Localization.GetString("SendByEmail") + "...", HandleSendByEmailAction);
            }

            return options;
        }

        private async System.Threading.Tasks.Task HandleSendByEmailAction()
        {
            await SendByEmail(false);
        }

        private async System.Threading.Tasks.Task HandleSendByEmailInOriginalFormatAction()
        {
            await SendByEmail(true);
        }

        /// <summary>
        /// Takes the object's icon when it has an image, and otherwise the generic document icon.
        /// The file name is cut down to its last path component.
        /// </summary>
        private async System.Threading.Tasks.Task SendByEmail(bool originalFormat)
        {
            var fileName = obj.FileName;
            string iconHash;
            if (obj is ObjectWithImageBase)
                iconHash = ((ObjectWithImageBase)obj).IconHash;
            else
                iconHash = Client.IconHashFromName("Document");
            fileName = Path.GetFileName(fileName);

            string source = this.tempFileName;
            string tempFile = Core.IO.TempDirectory + Guid.NewGuid().ToString();

            // The downloaded PDF is copied to a second temp file without an extension, so the
            // attachment gets its own file, separate from the one the open viewer is reading.
            File.Copy(source, tempFile);

            MessageAttachment attachment = new MessageAttachment();
            attachment.IconHash = iconHash;
            attachment.FileName = fileName;
            attachment.TempFileName = tempFile;

            await Message.New(attachment);
        }

        // container list

        private static void AddContainer(PdfViewerContainer container)
        {
            // Ignores null and skips duplicates, so a container appears at most once.
            if (container == null)
                return;

            lock (containersSyncRoot)
            {
                if (!containers.Contains(container))
                    containers.Add(container);
            }
        }

        private static void RemoveContainer(PdfViewerContainer container)
        {
            if (container == null)
                return;

            lock (containersSyncRoot)
            {
                if (containers.Contains(container))
                    containers.Remove(container);
            }
        }

        /// <summary>
        /// Returns a copy made under the lock. Callers can then iterate and await without holding
        /// the lock, while containers register or unregister.
        /// </summary>
        protected static List<PdfViewerContainer> GetContainers()
        {
            List<PdfViewerContainer> result = new List<PdfViewerContainer>();

            lock (containersSyncRoot)
            {
                foreach (var container in containers)
                    result.Add(container);
            }

            return result;
        }

        // refresh container list

        private static async System.Threading.Tasks.Task RemoveDocument(Guid document)
        {
            // Fans the removal out to every open viewer, one after another.
            if (document == Guid.Empty)
                return;

            foreach (var container in GetContainers())
                await container.DoRemoveDocument(document);
        }

        /// <summary>
        /// Closes only when the shown object is a document whose Guid matches. Attachments and
        /// other savable objects are never closed by this event.
        /// </summary>
        private async System.Threading.Tasks.Task DoRemoveDocument(Guid document)
        {
            if (document == Guid.Empty)
                return;

            if (!(obj is DocumentBase))
                return;

            var doc = (DocumentBase)obj;
            if (doc.Guid != null && doc.Guid == document)
                await Close();
        }

        private static async System.Threading.Tasks.Task RemoveDocumentFromCategory(Guid document, Guid category)
        {
            if (document == Guid.Empty || category == Guid.Empty)
                return;

            foreach (var container in GetContainers())
                await container.DoRemoveDocumentFromCategory(document, category);
        }

        /// <summary>
        /// Both the document Guid and the category captured at construction must match. A removal
        /// from a different category leaves the viewer open.
        /// </summary>
        private async System.Threading.Tasks.Task DoRemoveDocumentFromCategory(Guid document, Guid category)
        {
            if (document == Guid.Empty || category == Guid.Empty)
                return;

            if (!(obj is DocumentBase))
                return;

            var doc = (DocumentBase)obj;
            if (doc.Guid != null && doc.Guid == document && this.originalCategoryGuid == category)
                await Close();
        }


    }
}
