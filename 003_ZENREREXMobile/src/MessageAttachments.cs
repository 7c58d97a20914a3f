/*
 * Deletes a list of message attachments in one server request after the user confirms, then tells
 * the refresh handlers that each one is gone. MessageAttachment.Delete puts a single attachment in
 * this list, so single and batch deletes share this path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile
{
	/// <summary>
	/// Represents a list of attachments.
	/// </summary>
	public class MessageAttachments : List<MessageAttachment>
	{
		/// <summary>
		/// Deletes the attachments in this list.
		/// </summary>
		public async Task<bool> Delete()
		{
			// An empty list returns false without a dialog or a server call.
			if (Count == 0) return false;

			List<System.Guid> guids = new List<System.Guid>();
			// Attachments without a guid are left out of the request but still counted for the
			// singular or plural wording.
			foreach (MessageAttachment attachment in this) if (attachment.Guid.HasValue) guids.Add(attachment.Guid.Value);
			string title = (Count == 1) ? Localization.GetString(null, "DeleteAttachment") : Localization.GetString(null, "DeleteAttachments");
			string text = (Count == 1) ? Localization.GetString(null, "ConfirmDeleteAttachment") : Localization.GetString(null, "ConfirmDeleteAttachments");
			if (await MessageDialog.Show(title, text, MessageDialog.DialogButtons.YesNo) != MessageDialog.DialogResult.Yes) return false;
			if (!(await Client.PostOrGetAsync<MessagesActionsResponse>(new MessagesActionsRequest { Kind = MessagesActionsRequestKinds.DeleteAttachments, Guids = guids })).Ok) return false;
			// Reached only after the server reports success.
			foreach (MessageAttachment attachment in this) if (attachment.Guid.HasValue) await Refreshs.InvokeRemoveMessageAttachment(attachment.Guid.Value);
			return true;
		}
	}
}
