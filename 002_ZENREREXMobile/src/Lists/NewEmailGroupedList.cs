/*
 * Prefills a new email. The base list first creates its message, and the values passed to the
 * constructor are then merged into it. A compose form can therefore open with recipients, subject,
 * body and attachments already filled in.
 */
using System;
using System.Collections.Generic;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ModificationTypes = ZENREREX.Mobile.ModificationTypes;

namespace ZENREREX.Mobile.Lists
{
	public class NewEmailGroupedList : EditEmailGroupedList
	{
		private List<Recipient> recipients;
		private List<Recipient> ccRecipients;
		private string subject;
		private string text;
		private List<MessageAttachment> attachments;

		/// <summary>
		/// Any argument may be null. A null or empty value leaves that part of the message as the
		/// base list produced it.
		/// </summary>
		public NewEmailGroupedList(List<Recipient> recipients, List<Recipient> ccRecipients, string subject, string text, List<MessageAttachment> attachments)
			: base(EditEmailContainer.Kinds.New, null, false)
		{
			this.recipients = recipients;
			this.ccRecipients = ccRecipients;
			this.subject = subject;
			this.text = text;
			this.attachments = attachments;
		}

		protected override void OnMessageReceived()
		{
			base.OnMessageReceived();

			// Recipients are appended, so addresses already on the message stay. The list is only
			// created when there is something to add.
			if ((recipients != null) && (recipients.Count > 0))
			{
				if (message.To == null)
					message.To = new List<Recipient>();

				foreach (Recipient recipient in recipients)
					message.To.Add(recipient);
			}

			if ((ccRecipients != null) && (ccRecipients.Count > 0))
			{
				if (message.Cc == null)
					message.Cc = new List<Recipient>();

				foreach (Recipient recipient in ccRecipients)
					message.Cc.Add(recipient);
			}

			if (subject != null)
				message.Subject = subject;

			if (text != null)
			{
				// The flag is raised only when a body text is supplied, so it always goes together
				// with PlainText being set.
				useTextForNewMessage = true;
				message.PlainText = text;
			}

			if (attachments != null)
			{
				// Each attachment is marked as an insert, given a fresh Guid and linked back to
				// this message before it is added.
				foreach (MessageAttachment attachment in attachments)
				{
					attachment.ModificationType = ModificationTypes.Insert;
					attachment.Guid = Guid.NewGuid();
					attachment.Message = message;

					if (message.Attachments == null)
						message.Attachments = new List<MessageAttachment>();
					message.Attachments.Add(attachment);
				}
			}
		}
	}
}
