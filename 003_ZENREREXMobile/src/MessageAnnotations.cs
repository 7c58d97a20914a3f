/*
 * Deletes a list of message annotations in one server request after the user confirms, then tells
 * the refresh handlers that each one is gone. MessageAnnotation.Delete puts a single annotation in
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
	/// Represents a list of annotations.
	/// </summary>
	public class MessageAnnotations : List<MessageAnnotation>
	{
		/// <summary>
		/// Deletes the annotations in this list.
		/// </summary>
		public async Task<bool> Delete()
		{
			// An empty list returns false without a dialog or a server call.
			if (Count == 0) return false;

			List<System.Guid> guids = new List<System.Guid>();
			// Annotations without a guid are left out of the request but still counted for the
			// singular or plural wording.
			foreach (MessageAnnotation annotation in this) if (annotation.Guid.HasValue) guids.Add(annotation.Guid.Value);
			string title = (Count == 1) ? Localization.GetString(null, "DeleteAnnotation") : Localization.GetString(null, "DeleteAnnotations");
			string text = (Count == 1) ? Localization.GetString(null, "ConfirmDeleteAnnotation") : Localization.GetString(null, "ConfirmDeleteAnnotations");
			if (await MessageDialog.Show(title, text, MessageDialog.DialogButtons.YesNo) != MessageDialog.DialogResult.Yes) return false;
			if (!(await Client.PostOrGetAsync<MessagesActionsResponse>(new MessagesActionsRequest { Kind = MessagesActionsRequestKinds.DeleteAnnotations, Guids = guids })).Ok) return false;
			// Reached only after the server reports success.
			foreach (MessageAnnotation annotation in this) if (annotation.Guid.HasValue) await Refreshs.InvokeRemoveMessageAnnotation(annotation.Guid.Value);
			return true;
		}
	}
}
