using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile
{
	/// <summary>
	/// Represents a message, for example an incoming, outgoing or draft message.
	/// </summary>
	public class Message : MessageBase
	{
		/// <summary>
		/// Implemented in client. Raised when the user wants to create a new email message.
		/// </summary>
		public static NewEmailEventHandler NewEmail;

		/// <summary>
		/// The category of the message (a message category), or null if the message has no category.
		/// </summary>
		[IgnoreDifference] public MessagesCategory Category { get; set; }

		/// <summary>
		/// Indicates whether the message is inbound. True for inbound messages, false for other messages, or null when not available.
		/// </summary>
		public bool? Incoming { get; set; }

		/// <summary>
		/// The users who have read the message, or null if the message has no such entries.
		/// </summary>
		public List<UserBase> ReadBy { get; set; }

		/// <summary>
		/// The sender of the message, or null if not available (for example for inbound messages without sender information).
		/// </summary>
		public Recipient From { get; set; }

		/// <summary>
		/// The recipients of the message, or null if not available.
		/// </summary>
		public List<Recipient> To { get; set; }

		/// <summary>
		/// The carbon copy recipients of the message, or null if not available.
		/// </summary>
		public List<Recipient> Cc { get; set; }

		/// <summary>
		/// The blind carbon copy recipients of the message, or null if not available.
		/// </summary>
		public List<Recipient> Bcc { get; set; }

		/// <summary>
		/// The contact or contact person linked to the message, or null if the message is not yet linked to a contact or contact person.
		/// </summary>
		[Association] public ContactForList ContactOrContactPerson { get; set; }

		/// <summary>
		/// The contact or contact person additionally linked to the message, or null if the message is not yet additionally linked to a contact or contact person.
		/// </summary>
		[Association] public ContactForList LinkedContactOrContactPerson { get; set; }

		/// <summary>
		/// The additionally linked communication history entry, or null when not additionally linked.
		/// </summary>
		[Association] public HistoryEntryForList LinkedHistoryEntry { get; set; }

		/// <summary>
		/// The additionally linked message, or null when not additionally linked.
		/// </summary>
		[Association] public MessageForList LinkedMessage { get; set; }

		/// <summary>
		/// The additionally linked appointment, or null when not additionally linked.
		/// </summary>
		[Association] public AppointmentForList LinkedAppointment { get; set; }

		/// <summary>
		/// The HTML text of the message, or null if the message has no HTML text.
		/// </summary>
		public string HtmlText { get; set; }

		/// <summary>
		/// The plain text of the message, or null if the message has no plain text information.
		/// </summary>
		public string PlainText { get; set; }

		/// <summary>
		/// Indicates whether the message has headers.
		/// </summary>
		[IgnoreDifference] public bool? HasHeaders { get; set; }

		/// <summary>
		/// The attachments of the message, or null if the message has no attachments.
		/// </summary>
		public List<MessageAttachment> Attachments { get; set; }

		/// <summary>
		/// The annotations of the message, or null if the message has no annotations.
		/// </summary>
		public List<MessageAnnotation> Annotations { get; set; }

		/// <summary>
		/// The user who processed the message, or null if no user was assigned.
		/// </summary>
		[Association] public UserBase ProcessedBy { get; set; }

		/// <summary>
		/// Free text with processing notes, or null if the message has no processing notes or retrieval was not requested.
		/// </summary>
		public string ProcessingNotes { get; set; }

		/// <summary>
		/// The answering state, or null when not available.
		/// </summary>
		public MessageAnsweringStates? AnsweringState { get; set; }

		/// <summary>
		/// The user having answered the message, or null if the message was not answered by a user.
		/// </summary>
		[Association] public UserBase AnsweredBy { get; set; }

		/// <summary>
		/// The date and time the message was answered, or null if the message was not yet answered.
		/// </summary>
		public DateTime? AnsweredAt { get; set; }

		/// <summary>
		/// The forwarding state, or null when not available.
		/// </summary>
		public MessageForwardingStates? ForwardingState { get; set; }

		/// <summary>
		/// The user having forwarded the message, or null if the message was not forwarded by a user.
		/// </summary>
		[Association] public UserBase ForwardedBy { get; set; }

		/// <summary>
		/// The date and time the message was forwarded, or null if the message was not yet forwarded.
		/// </summary>
		public DateTime? ForwardedAt { get; set; }

		/// <summary>
		/// The email account the message is assigned to, or null if the message is assigned to no email account.
		/// </summary>
		[Association] public EmailAccount EmailAccount { get; set; }

		/// <summary>
		/// Indicates whether this message is a calendar message.
		/// </summary>
		public bool? IsCalendarMessage { get; set; }

		/// <summary>
		/// Indicates whether the current user can accept or decline this calendar message.
		/// </summary>
		public bool? CanAcceptOrDecline { get; set; }

		/// <summary>
		/// Indicates the participant state of the current user when this calendar message is an appointment invitation, or null if this calendar message is not an appointment invitation.
		/// </summary>
		public AppointmentParticipantStates? ParticipantState { get; set; }

		/// <summary>
		/// Links all sub entries of the message.
		/// </summary>
		public void LinkSubEntries()
		{
			// Attachments and annotations arrive from the server without a back reference, so this
			// sets each one's Message to this instance. Call it after deserialising, before any
			// code reads attachment.Message or annotation.Message. Null lists are skipped; an
			// empty list leaves nothing to link.
			if (Attachments != null)
			{
				foreach (MessageAttachment attachment in Attachments) attachment.Message = this;
			}

			// Annotations are handled like attachments, and neither depends on the other.
			if (Annotations != null)
			{
				foreach (MessageAnnotation annotation in Annotations) annotation.Message = this;
			}
		}

		/// <summary>
		/// The sender or recipient of the message, depending on whether the message is inbound (From property) or outbound (first To property), or null if to or from information is not available.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember]
		public Recipient FromTo
		{
			// Incoming == true returns From, even when From is null. Both false and null Incoming
			// count as outbound and fall through to the first To entry.
			get
			{
				if (Incoming == true) return From;
				// Only the first of several To recipients is returned. Cc and Bcc are never used,
				// so an outbound message with only Cc or Bcc recipients returns null.
				if (To != null && To.Count > 0) return To[0];
				return null;
			}
		}

		/// <summary>
		/// Creates a new email message.
		/// </summary>
		public static async Task New()
		{
			// Every New overload ends up in the five-argument overload below. Nothing happens when
			// no client handler is set on NewEmail.
			await New(null, null, null, null);
		}

		/// <summary>
		/// Creates a new email message.
		/// </summary>
		/// <param name="attachment">An attachment that should initially be added to the new email message.</param>
		public static async Task New(MessageAttachment attachment)
		{
			// A null attachment is not filtered out here, so the list then holds one null entry.
			// The recipient overloads below pass null instead of a list holding null.
			List<MessageAttachment> attachments = new List<MessageAttachment>();
			attachments.Add(attachment);
			await New(null, null, null, attachments);
		}

		/// <summary>
		/// Creates a new email message.
		/// </summary>
		/// <param name="attachments">Attachments that should initially be added to the new email message.</param>
		public static async Task New(List<MessageAttachment> attachments)
		{
			await New(null, null, null, attachments);
		}

		/// <summary>
		/// Creates a new email message.
		/// </summary>
		/// <param name="recipient">A recipient that should initially be added to the new email message.</param>
		public static async Task New(Recipient recipient)
		{
			// A null recipient gives a null list rather than an empty one, so the handler can tell
			// "no recipients" apart from an empty list.
			List<Recipient> recipients = (recipient != null) ? new List<Recipient>() : null;
			recipients?.Add(recipient);
			// The cast to string picks the New(List<Recipient>, string) overload. A bare null
			// second argument would make the call ambiguous.
			await New(recipients, (string)null);
		}

		/// <summary>
		/// Creates a new email message.
		/// </summary>
		/// <param name="recipients">Recipients that should initially be added to the new email message.</param>
		public static async Task New(List<Recipient> recipients)
		{
			await New(recipients, null, null, null);
		}

		/// <summary>
		/// Creates a new email message.
		/// </summary>
		/// <param name="subject">The subject of the new email message.</param>
		public static async Task New(string subject)
		{
			await New(null, subject, null, null);
		}

		/// <summary>
		/// Creates a new email message.
		/// </summary>
		/// <param name="subject">The subject of the new email message.</param>
		/// <param name="text">The text of the new email message.</param>
		public static async Task New(string subject, string text)
		{
			await New(null, subject, text, null);
		}

		/// <summary>
		/// Creates a new email message.
		/// </summary>
		/// <param name="recipient">A recipient that should initially be added to the new email message.</param>
		/// <param name="subject">The subject of the new email message.</param>
		public static async Task New(Recipient recipient, string subject)
		{
			// Same null-to-null-list rule as the single-recipient overload above.
			List<Recipient> recipients = (recipient != null) ? new List<Recipient>() : null;
			recipients?.Add(recipient);
			await New(recipients, subject, null, null);
		}

		/// <summary>
		/// Creates a new email message.
		/// </summary>
		/// <param name="recipients">Recipients that should initially be added to the new email message.</param>
		/// <param name="subject">The subject of the new email message.</param>
		public static async Task New(List<Recipient> recipients, string subject)
		{
			await New(recipients, subject, null, null);
		}

		/// <summary>
		/// Creates a new email message.
		/// </summary>
		/// <param name="recipient">A recipient that should initially be added to the new email message.</param>
		/// <param name="subject">The subject of the new email message.</param>
		/// <param name="text">The text of the new email message.</param>
		public static async Task New(Recipient recipient, string subject, string text)
		{
			// Same null-to-null-list rule. The text is passed through unchanged.
			List<Recipient> recipients = (recipient != null) ? new List<Recipient>() : null;
			recipients?.Add(recipient);
			await New(recipients, subject, text, null);
		}

		/// <summary>
		/// Creates a new email message.
		/// </summary>
		/// <param name="recipients">Recipients that should initially be added to the new email message.</param>
		/// <param name="subject">The subject of the new email message.</param>
		/// <param name="text">The text of the new email message.</param>
		public static async Task New(List<Recipient> recipients, string subject, string text)
		{
			await New(recipients, subject, text, null);
		}

		/// <summary>
		/// Creates a new email message.
		/// </summary>
		/// <param name="recipients">Recipients that should initially be added to the new email message.</param>
		/// <param name="subject">The subject of the new email message.</param>
		/// <param name="text">The text of the new email message.</param>
		/// <param name="attachments">Attachments that should initially be added to the new email message.</param>
		public static async Task New(List<Recipient> recipients, string subject, string text, List<MessageAttachment> attachments)
		{
			// Cc recipients can only be given through the five-argument overload. Every shorter
			// overload passes null for them.
			await New(recipients, null, subject, text, attachments);
		}

		/// <summary>
		/// Creates a new email message.
		/// </summary>
		/// <param name="recipients">Recipients that should initially be added to the new email message.</param>
		/// <param name="ccRecipients">Carbon copy recipients that should initially be added to the new email message.</param>
		/// <param name="subject">The subject of the new email message.</param>
		/// <param name="text">The text of the new email message.</param>
		/// <param name="attachments">Attachments that should initially be added to the new email message.</param>
		public static async Task New(List<Recipient> recipients, List<Recipient> ccRecipients, string subject, string text, List<MessageAttachment> attachments)
		{
			// NewEmail is a public static field, not an event, so client code can replace it
			// outright. Only one handler is awaited when several are combined. If it is null, the
			// call finishes without effect and without an error.
			if (NewEmail != null) await NewEmail(recipients, ccRecipients, subject, text, attachments);
		}

		/// <summary>
		/// Raised when the user wants to create a new email message.
		/// </summary>
		public delegate Task NewEmailEventHandler(List<Recipient> recipients, List<Recipient> ccRecipients, string subject, string text, List<MessageAttachment> attachments);

		/// <summary>
		/// Answers the appointment invitation contained in this calendar message. Only valid if <see cref="IsCalendarMessage"/> is true
		/// and <see cref="CanAcceptOrDecline"/> is true.
		/// </summary>
		/// <param name="state">The new participant state of the current user, for example <see cref="AppointmentParticipantStates.Accepted"/> or
		/// <see cref="AppointmentParticipantStates.Declined"/>.</param>
		public async Task<bool> ChangeParticipantState(AppointmentParticipantStates state)
		{
			// A message without a Guid cannot be addressed on the server, so it returns false
			// without sending a request.
			if (!Guid.HasValue) return false;
			MessagesActionsResponse response = await Client.PostOrGetAsync<MessagesActionsResponse>(new MessagesActionsRequest
			{
				Kind = MessagesActionsRequestKinds.ChangeParticipantState,
				Guids = new List<System.Guid> { Guid.Value },
				ParticipantState = state
			});
			// Local state and refreshes change only after the server reports Ok. On failure
			// ParticipantState keeps its previous value.
			if (!response.Ok) return false;
			ParticipantState = state;
			// The message view is refreshed first. The linked appointment is refreshed only when
			// the server returns its Guid, because answering an invitation can change that
			// appointment.
			await Refreshs.InvokeRefreshMessage(Guid.Value);
			if (response.AppointmentGuid.HasValue) await Refreshs.InvokeRefreshAppointment(response.AppointmentGuid.Value);
			return true;
		}
	}
}
