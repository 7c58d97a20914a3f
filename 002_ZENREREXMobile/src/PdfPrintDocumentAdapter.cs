/*
 * A print adapter that sends an existing file on disk to the Android print framework unchanged.
 * OnLayout reports a document named after the file path, and OnWrite copies the file's bytes to
 * the printer's file descriptor and then reports all pages as written.
 */
using System;
using System.IO;

using Android.OS;
using Android.Print;

namespace ZENREREX.Mobile
{
    public class PdfPrintDocumentAdapter : PrintDocumentAdapter
    {
        private string fileName;

        public PdfPrintDocumentAdapter(string fileName)
        {
            this.fileName = fileName;
        }

        public override void OnWrite(Android.Print.PageRange[] pages, Android.OS.ParcelFileDescriptor destination, Android.OS.CancellationSignal cancellationSignal, PrintDocumentAdapter.WriteResultCallback callback)
        {
            Stream input = null;
            Java.IO.OutputStream output = null;

            try
            {
                // The path must point to a readable file. It is opened fresh on every write
                // request.
                input = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                output = new Java.IO.FileOutputStream(destination.FileDescriptor);
                byte[] buf = new byte[1024];
                int bytesRead;
 
                // Copies in 1 KB chunks until Read returns 0 at the end of the file.
                while ((bytesRead = input.Read(buf, 0, buf.Length)) > 0)
                {
                    output.Write(buf, 0, bytesRead);
                }

                // Reports every page as written, whatever range was requested, since the file is
                // passed through whole.
                callback.OnWriteFinished(new PageRange[] { PageRange.AllPages });
            }
            catch (System.Exception)
            {
                return;
            }
            finally
            {
                // Both streams are closed on every path; the null-conditional calls handle a
                // stream that was never opened.
                try
                {
                    input?.Close();
                    input?.Dispose();
                    output?.Close();
                    output?.Dispose();
                }
                catch (Java.IO.IOException e)
                {
                    e.PrintStackTrace();
                }
            }
        }

        public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras)
        {
            if (cancellationSignal.IsCanceled)
            {
                callback.OnLayoutCancelled();
                return;
            }

            // No page count is set, so the framework treats it as unknown.
            PrintDocumentInfo info = new PrintDocumentInfo.Builder(fileName).SetContentType(PrintContentType.Document).Build();
            // true marks the layout as changed, which asks the framework to call OnWrite.
            callback.OnLayoutFinished(info, true);
        }
    }
}
