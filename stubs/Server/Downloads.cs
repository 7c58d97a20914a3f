// Replacement for the CRM server: the plain-GET downloads the client builds by hand (DocumentData, MessageData, MessageAttachmentData, ZipEntryData), with the session in the query string.
using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ZENREREX.Mobile;

namespace ZENREREX.Server.Stub
{
	/// <summary>
	/// Builds the file answers for the download paths, each found by the Guid in the query. Stored
	/// files are decoded from Base64. A docx document without OriginalFormat=true, and a message
	/// without it, go out as a one-page PDF of up to 60 ASCII lines, while a message in original
	/// format becomes an .eml with its headers and an HTML body. A ZIP entry is read from the
	/// stored archive by its FileName, and an unknown Guid or entry gives null.
	/// </summary>
	public static class Downloads
	{
		public static readonly string[] Paths = { "/DocumentData", "/MessageData", "/MessageAttachmentData", "/ZipEntryData" };

		/// <summary>
		/// The bytes asked for and the file name they go by, or null.
		/// </summary>
		public static byte[] Serve(Store store, string kind, NameValueCollection query, out string fileName)
		{
			fileName = null;
			if (!Guid.TryParse(query["Guid"], out Guid guid))
			{
				return null;
			}
			switch (kind.ToLowerInvariant())
			{
				case "documentdata":
					Document document = store.Find<Document>(guid);
					fileName = document != null ? (document.Description ?? "Document") + "." + document.FileType : null;
					if (document != null && document.FileType?.ToLowerInvariant() == "docx" && query["OriginalFormat"] != "true" && File(store, guid) != null)
					{
						// A Word document goes out as PDF unless its original format is asked for: the text of its paragraphs.
						fileName = Path.ChangeExtension(fileName, "pdf");
						using (var docx = new ZipArchive(new MemoryStream(File(store, guid)), ZipArchiveMode.Read))
						using (var reader = new StreamReader(docx.GetEntry("word/document.xml").Open()))
						{
							XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
							return Pdf(XDocument.Load(reader).Descendants(w + "p").Select(p => string.Concat(p.Descendants(w + "t").Select(t => t.Value))).ToArray());
						}
					}
					return document != null ? File(store, guid) : null;
				case "messageattachmentdata":
					MessageAttachment attachment = store.Messages.Concat(store.Drafts.Values).SelectMany(m => m.Attachments ?? new System.Collections.Generic.List<MessageAttachment>()).FirstOrDefault(a => a.Guid == guid);
					fileName = attachment?.FileName;
					return attachment != null ? File(store, guid) : null;
				case "messagedata":
					Message message = store.Find<Message>(guid);
					if (message == null)
					{
						return null;
					}
					if (query["OriginalFormat"] == "true")
					{
						fileName = "Message.eml";
						return Encoding.UTF8.GetBytes(Messages.Headers(message) + "Content-Type: text/html; charset=utf-8\r\n\r\n" + (message.HtmlText ?? System.Net.WebUtility.HtmlEncode(message.PlainText ?? "")));
					}
					fileName = "Message.pdf";
					string text = Messages.Headers(message) + "\n" + (message.PlainText ?? Views.Preview(null, message.HtmlText));
					return Pdf(text.Replace("\r", "").Split('\n'));
				case "zipentrydata":
					byte[] archive = File(store, guid);
					if (archive == null)
					{
						return null;
					}
					using (var zip = new ZipArchive(new MemoryStream(archive), ZipArchiveMode.Read))
					{
						ZipArchiveEntry entry = zip.GetEntry(query["FileName"] ?? "");
						if (entry == null)
						{
							return null;
						}
						fileName = entry.Name;
						using (var stream = entry.Open())
						using (var memory = new MemoryStream())
						{
							stream.CopyTo(memory);
							return memory.ToArray();
						}
					}
			}
			return null;
		}

		public static byte[] File(Store store, Guid guid)
		{
			return store.Files.TryGetValue(guid, out string data) ? Convert.FromBase64String(data) : null;
		}

		public static string ContentType(string fileName)
		{
			switch (Path.GetExtension(fileName ?? "").ToLowerInvariant())
			{
				case ".pdf": return "application/pdf";
				case ".zip": return "application/zip";
				case ".txt": case ".log": return "text/plain";
				case ".htm": case ".html": return "text/html";
				case ".eml": return "message/rfc822";
				case ".png": return "image/png";
				case ".jpg": case ".jpeg": return "image/jpeg";
				case ".doc": return "application/msword";
				case ".docx": return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
				default: return "application/octet-stream";
			}
		}

		/// <summary>
		/// A one-page PDF with the lines in Helvetica (the print form of a message).
		/// </summary>
		public static byte[] Pdf(string[] lines)
		{
			var content = new StringBuilder("BT /F1 10 Tf 50 800 Td 12 TL\n");
			foreach (string line in lines.Take(60))
			{
				string ascii = new string(line.Select(c => c < 32 || c > 126 ? '?' : c).ToArray());
				content.Append("(" + ascii.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T*\n");
			}
			content.Append("ET");
			string[] objects =
			{
				"<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
				"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
				"<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream"
			};
			var pdf = new StringBuilder("%PDF-1.4\n");
			var offsets = new int[objects.Length];
			for (int i = 0; i < objects.Length; i++)
			{
				offsets[i] = pdf.Length;
				pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
			}
			int xref = pdf.Length;
			pdf.Append("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
			foreach (int offset in offsets)
			{
				pdf.Append(offset.ToString("D10") + " 00000 n \n");
			}
			pdf.Append("trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
			return Encoding.ASCII.GetBytes(pdf.ToString());
		}
	}
}
