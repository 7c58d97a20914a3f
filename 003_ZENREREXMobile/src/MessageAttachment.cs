using System;
using System.IO;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile
{
	/// <summary>
	/// Represents a message attachment.
	/// </summary>
	public class MessageAttachment : ObjectWithImageBase, ISavable
	{
		/// <summary>
		/// Implemented in client. Raised when the user wants to show an attachment.
		/// </summary>
		public static event ShowAttachmentEventHandler ShowAttachment;

		/// <summary>
		/// Implemented in client. Raised when the user wants to send an attachment by email.
		/// </summary>
		public static event SendAttachmentByEmailEventHandler SendAttachmentByEmail;

		/// <summary>
		/// This backs ISavable.OpenInOriginalFormat. It is excluded from serialisation, so it
		/// resets to false on each deserialised instance.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember] private bool openInOriginalFormat;

		/// <summary>
		/// For messages retrieved from the server, the message the attachment belongs to; for new messages, null until the undelying message has been stored.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember] public Message Message { get; set; }

		/// <summary>
		/// The file name of the attachment.
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// The file type (file name extension excluding the leading dot) of the attachment. For example, if the file name is 'attach.exe', the file type is 'exe'.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember]
		public string FileType
		{
			// Path.GetExtension returns a string that starts with the dot, so the dot is stripped.
			// For example, 'report.pdf' gives ".pdf", which becomes "pdf"; a name ending in '.'
			// gives "", and a name without an extension gives "".
			get
			{
				string result = Path.GetExtension(FileName);
				// The length check keeps Substring from running on an empty string. A lone "." is
				// turned into "" directly.
				if (result.Length > 0 && result[0] == '.') result = (result.Length > 1) ? result.Substring(1) : "";
				return result;
			}
		}

		/// <summary>
		/// The size of the attachment, or null when not available.
		/// </summary>
		[IgnoreDifference] public long? Size { get; set; }

		/// <summary>
		/// True when the attachment is not available.
		/// </summary>
		[IgnoreDifference] public bool? NotAvailable { get; set; }

		/// <summary>
		/// Indicates whether the attachment can be modified.
		/// </summary>
		[IgnoreDifference] public bool? CanModify { get; set; }

		/// <summary>
		/// Indicates whether the attachment can be deleted.
		/// </summary>
		[IgnoreDifference] public bool? CanDelete { get; set; }

		[System.Runtime.Serialization.IgnoreDataMember]
		bool ISavable.OpenInOriginalFormat
		{
			get
			{
				return openInOriginalFormat;
			}

			set
			{
				openInOriginalFormat = value;
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		string ISavable.Url
		{
			get
			{
				// An embedded source object supplies its own URL and takes precedence over
				// openInOriginalFormat here.
				if (SourceObject != null) return SourceObject.Url;
				if (openInOriginalFormat) return ((ISavable)this).UrlInOriginalFormat;
				// The session id is URL-encoded because it goes into the query string. If Guid is
				// null, ToString gives an empty value for the Guid parameter.
				return Client.Server + "/MessageAttachmentData?SessionId=" + Network.UrlEncode(Client.SessionId) + "&Guid=" + Guid.ToString();
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		string ISavable.UrlInOriginalFormat
		{
			get
			{
				// Delegates to the source object first, for the same reason as Url.
				if (SourceObject != null) return SourceObject.UrlInOriginalFormat;
				return Client.Server + "/MessageAttachmentData?SessionId=" + Network.UrlEncode(Client.SessionId) + "&Guid=" + Guid.ToString() + "&OriginalFormat=true";
			}
		}

		/// <summary>
		/// For "Save as" if not already specified, the recommended file name for saving the file on the user's file system; otherwise null.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember] public string TempFileName { get; set; }

		/// <summary>
		/// In scenarios where an attachment is actually an embedded item (for example a document) which is not represented by an attachment entry,
		/// this property can be used to specify the actual source; null for attachments representing actual attachment entries.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember] public ISavable SourceObject { get; set; }

		/// <summary>
		/// Shows the attachment.
		/// </summary>
		public async Task Show()
		{
			await Show(null);
		}

		/// <summary>
		/// Shows the attachment.
		/// </summary>
		/// <param name="showForElement">Reference to the user interface element clicked to show the attachment.</param>
		public async Task Show(IElement showForElement)
		{
			// Unavailable attachments show a notice instead of being opened, even when a
			// SourceObject is set.
			if (NotAvailable == true)
			{
				await MessageDialog.Show(Localization.GetString(null, "Attachment.OpenAttachment"), Localization.GetString(null, "Attachment.AttachmentNotAvailable"), MessageDialog.DialogButtons.OK);
				return;
			}

			// Embedded documents and wrapped attachments are shown by their source, so the
			// ShowAttachment handler never sees them.
			if (SourceObject is DocumentBase)
			{
				await ((DocumentBase)SourceObject).Show(showForElement);
				return;
			}

			if (SourceObject is MessageAttachment)
			{
				await ((MessageAttachment)SourceObject).Show(showForElement);
				return;
			}

			// With no handler subscribed, showing does nothing.
			if (ShowAttachment != null) await ShowAttachment(this, showForElement);
		}

		/// <summary>
		/// Raised when the user wants to show an attachment.
		/// </summary>
		public delegate Task ShowAttachmentEventHandler(MessageAttachment attachment, IElement showForElement);

		/// <summary>
		/// Sends the attachment by email.
		/// </summary>
		public async Task SendByEmail()
		{
			// Follows the same delegation order as Show, but has no NotAvailable check.
			if (SourceObject is DocumentBase)
			{
				await ((DocumentBase)SourceObject).SendByEmail();
				return;
			}

			if (SourceObject is MessageAttachment)
			{
				await ((MessageAttachment)SourceObject).SendByEmail();
				return;
			}

			if (SendAttachmentByEmail != null) await SendAttachmentByEmail(this);
		}

		/// <summary>
		/// Raised when the user wants to send an attachment by email.
		/// </summary>
		public delegate Task SendAttachmentByEmailEventHandler(MessageAttachment attachment);

		/// <summary>
		/// Deletes the attachment.
		/// </summary>
		public async Task<bool> Delete()
		{
			// A single attachment goes through the list Delete to get the same confirmation and
			// server request.
			MessageAttachments attachments = new MessageAttachments();
			attachments.Add(this);
			return await attachments.Delete();
		}

		/// <summary>
		/// Returns the file name of the attachment as string.
		/// </summary>
		public override string ToString()
		{
			// Text.Trim is a project helper applied to the file name.
			return Text.Trim(FileName);
		}
	}
}
