// Stand-in for Android.Print: the print manager runs a document adapter as the print spooler would (layout, then write into a spool file) and keeps the print jobs.
using System;
using System.Collections.Generic;
using System.IO;
using Android.OS;

namespace Android.Print
{
	public enum PrintContentType
	{
		Document = 0,
	}

	public sealed class PageRange : Java.Lang.Object
	{
		public PageRange(int start, int end) { Start = start; End = end; }
		public static readonly PageRange AllPages = new PageRange(0, int.MaxValue);
		public int Start { get; private set; }
		public int End { get; private set; }
	}

	public sealed class PrintAttributes : Java.Lang.Object
	{
	}

	public sealed class PrintDocumentInfo : Java.Lang.Object
	{
		PrintDocumentInfo() { }

		public string Name { get; private set; }
		public PrintContentType ContentType { get; private set; }

		public sealed class Builder : Java.Lang.Object
		{
			readonly PrintDocumentInfo info = new PrintDocumentInfo();

			public Builder(string name)
			{
				if (string.IsNullOrEmpty(name))
					throw new Java.Lang.IllegalArgumentException("name cannot be empty");
				info.Name = name;
			}

			public Builder SetContentType(PrintContentType type) { info.ContentType = type; return this; }
			public PrintDocumentInfo Build() { return info; }
		}
	}

	/// <summary>Gives the print system a document: laid out first, then written page by page.</summary>
	public abstract class PrintDocumentAdapter : Java.Lang.Object
	{
		public virtual void OnStart() { }
		public abstract void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras);
		public abstract void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback);
		public virtual void OnFinish() { }

		public class LayoutResultCallback : Java.Lang.Object
		{
			internal PrintDocumentInfo Info;
			internal bool Finished, Cancelled;

			public virtual void OnLayoutFinished(PrintDocumentInfo info, bool changed) { Info = info; Finished = true; }
			public virtual void OnLayoutCancelled() { Cancelled = true; }
		}

		public class WriteResultCallback : Java.Lang.Object
		{
			internal PageRange[] Pages;
			internal bool Cancelled;

			public virtual void OnWriteFinished(PageRange[] pages) { Pages = pages; }
		}
	}

	public enum PrintJobState
	{
		Created = 1,
		Queued = 2,
		Failed = 6,
		Canceled = 7,
	}

	/// <summary>A print job: queued when the document was written, failed or cancelled otherwise.</summary>
	public sealed class PrintJob : Java.Lang.Object
	{
		internal PrintJob(string label) { Label = label; State = PrintJobState.Created; }

		// host side (not Android API)
		public string Label { get; private set; }
		public PrintJobState State { get; internal set; }
		/// <summary>The spool file the adapter wrote the document into.</summary>
		public string DocumentPath { get; internal set; }
	}

	/// <summary>
	/// Print runs the adapter on the main thread as the print spooler does (start, layout, write to
	/// a spool file under the app's files, finish) and keeps the job; nothing reaches a printer.
	/// </summary>
	public sealed class PrintManager : Java.Lang.Object
	{
		internal static readonly PrintManager Instance = new PrintManager();

		readonly List<PrintJob> jobs = new List<PrintJob>();

		public IList<PrintJob> PrintJobs { get { lock (jobs) return jobs.ToArray(); } }

		public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
		{
			if (string.IsNullOrEmpty(printJobName))
				throw new Java.Lang.IllegalArgumentException("printJobName cannot be empty");
			var job = new PrintJob(printJobName);
			lock (jobs)
				jobs.Add(job);
			new Handler(Looper.MainLooper).Post(() => Spool(job, documentAdapter, attributes ?? new PrintAttributes()));
			return job;
		}

		static void Spool(PrintJob job, PrintDocumentAdapter adapter, PrintAttributes attributes)
		{
			var cancellation = new CancellationSignal();
			adapter.OnStart();
			var layout = new PrintDocumentAdapter.LayoutResultCallback();
			adapter.OnLayout(null, attributes, cancellation, layout, new Bundle());
			if (layout.Finished)
			{
				string path = Path.Combine(Android.App.AndroidHost.FilesDirectory, "print-" + Guid.NewGuid().ToString("N") + ".spool");
				var destination = ParcelFileDescriptor.Open(new Java.IO.File(path), ParcelFileMode.WriteOnly | ParcelFileMode.Create | ParcelFileMode.Truncate);
				var write = new PrintDocumentAdapter.WriteResultCallback();
				try { adapter.OnWrite(new[] { PageRange.AllPages }, destination, cancellation, write); }
				finally { destination.Close(); }
				job.DocumentPath = path;
				job.State = write.Pages != null ? PrintJobState.Queued : write.Cancelled ? PrintJobState.Canceled : PrintJobState.Failed;
			}
			else
				job.State = layout.Cancelled ? PrintJobState.Canceled : PrintJobState.Failed;
			adapter.OnFinish();
		}
	}
}
