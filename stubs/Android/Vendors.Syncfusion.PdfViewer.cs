// Stand-in for the Syncfusion PDF viewer (Syncfusion.SfPdfViewer.Android) and Syncfusion licence registration (Syncfusion.Licensing): the viewer keeps the loaded document and counts its pages, draws nothing; registering a licence does nothing.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Widget;

namespace Syncfusion.Licensing
{
	public static class SyncfusionLicenseProvider
	{
		/// <summary>Does nothing: no key is kept, made or checked.</summary>
		public static void RegisterLicense(string licenseKey) { }
	}
}

namespace Syncfusion.SfPdfViewer.Android
{
	public class SfPdfViewer : FrameLayout
	{
		public SfPdfViewer(Context context) : base(context) { Toolbar = new Toolbar(); }

		public Toolbar Toolbar { get; private set; }

		/// <summary>Reads the document from the stream's position on; a page is a page object of the file.</summary>
		public void LoadDocument(Stream stream)
		{
			if (Handle == IntPtr.Zero)
				throw new ObjectDisposedException(GetType().Name);
			var bytes = new MemoryStream();
			stream.CopyTo(bytes);
			string text = Encoding.Latin1.GetString(bytes.ToArray());
			DocumentStream = stream;
			PageCount = text.StartsWith("%PDF-") ? Regex.Matches(text, @"/Type\s*/Page(?![A-Za-z])").Count : 0;
		}

		// host side (not Syncfusion API)
		public Stream DocumentStream { get; private set; }
		public int PageCount { get; private set; }
	}

	public class Toolbar : Java.Lang.Object
	{
		public bool Enabled { get; set; } = true;
	}
}
