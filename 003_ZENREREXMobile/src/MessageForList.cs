namespace ZENREREX.Mobile
{
	/// <summary>
	/// Represents list information about a message.
	/// </summary>
	public class MessageForList : MessageBase
	{
		/// <summary>
		/// The formatted sender or first recipient, or null when not available.
		/// </summary>
		public string FromTo { get; set; }

		/// <summary>
		/// The kind of the sender or first recipient, or null when not available.
		/// </summary>
		public RecipientKinds? FromToKind { get; set; }

		/// <summary>
		/// Preview of the message text, or null if no preview text.
		/// </summary>
		public string Preview { get; set; }

		/// <summary>
		/// Indicates whether the message has attachments.
		/// </summary>
		[IgnoreDifference] public new bool? HasAttachments { get; set; }
	}
}
