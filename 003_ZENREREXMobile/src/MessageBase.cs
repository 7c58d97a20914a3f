using System;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile
{
	/// <summary>
	/// Base class for messages.
	/// </summary>
	public class MessageBase : ObjectWithImageBase, ISavable, IReminderLinkedObject, IAppointmentLinkedObject, ITaskLinkedObject, IProjectLinkedObject
	{
		/// <summary>
		/// Implemented in client. Raised when the user wants to show a message.
		/// </summary>
		public static event ShowMessageEventHandler ShowMessage;

		/// <summary>
		/// Implemented in client. Raised when the user wants to edit a message.
		/// </summary>
		public static event EditMessageEventHandler EditMessage;

		/// <summary>
		/// This backs ISavable.OpenInOriginalFormat. It is not serialised, so it starts as false on
		/// each instance.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember] private bool openInOriginalFormat;

		/// <summary>
		/// The message kind, for example inbound or outbound, or null if only the guid of the message has been requested. Must be set by the client when the message to be saved is for example an outbound message.
		/// </summary>
		[IgnoreDifference] public MessageKinds? Kind { get; set; }

		/// <summary>
		/// The unique identifier of the message category. Must be set by the client when the message to be saved is an outbound message and should not be stored in the inbox.
		/// </summary>
		[IgnoreDifference] public System.Guid? CategoryGuid { get; set; }

		/// <summary>
		/// The date and time the message was created, received or posted.
		/// </summary>
		public DateTime? DateTime { get; set; }

		/// <summary>
		/// The subject of the message.
		/// </summary>
		public string Subject { get; set; }

		/// <summary>
		/// The priority.
		/// </summary>
		public MessagePriorities? Priority { get; set; }

		/// <summary>
		/// Indicates whether the message was read.
		/// </summary>
		public bool? Read { get; set; }

		/// <summary>
		/// Indicates whether the message is trusted.
		/// </summary>
		public bool? Trusted { get; set; }

		/// <summary>
		/// Indicates whether the message is linked to a contact or contact person.
		/// </summary>
		public bool? HasContact { get; set; }

		/// <summary>
		/// Indicates the processing state.
		/// </summary>
		public MessageProcessingStates? ProcessingState { get; set; }

		/// <summary>
		/// Indicates whether the message can be replied to all recipients.
		/// </summary>
		[IgnoreDifference] public bool? CanReplyToAll { get; set; }

		/// <summary>
		/// Indicates whether the message can be approved.
		/// </summary>
		[IgnoreDifference] public bool? CanApprove { get; set; }

		/// <summary>
		/// Indicates whether the message can be moved.
		/// </summary>
		[IgnoreDifference] public bool? CanMove { get; set; }

		/// <summary>
		/// Indicates whether the message can be modified.
		/// </summary>
		[IgnoreDifference] public bool? CanModify { get; set; }

		/// <summary>
		/// Indicates whether the message can be linked to a contact's primary contact person.
		/// </summary>
		[IgnoreDifference] public bool? CanBeAssignedToContact { get; set; }

		/// <summary>
		/// Indicates whether the message can be linked to one of the contact's additional contact persons.
		/// </summary>
		[IgnoreDifference] public bool? CanBeAssignedToAdditionalContact { get; set; }

		/// <summary>
		/// Indicates whether the message can be linked to another contact person than one of the contact's primary or additional contact persons.
		/// </summary>
		[IgnoreDifference] public bool? CanBeAssignedToOtherContact { get; set; }

		/// <summary>
		/// Indicates whether the message can be filed to a communication history entry.
		/// </summary>
		[IgnoreDifference] public bool? CanBeFiledToHistoryEntry { get; set; }

		/// <summary>
		/// Indicates whether the message can be deleted.
		/// </summary>
		[IgnoreDifference] public bool? CanDelete { get; set; }

		/// <summary>
		/// Indicates whether the message can be resent.
		/// </summary>
		[IgnoreDifference] public bool? CanReSend { get; set; }

		/// <summary>
		/// Indicates whether the message has attachments.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember]
		public bool HasAttachments
		{
			get
			{
				// MessageForList hides HasAttachments with its own server-supplied flag. The cast
				// is needed to read that flag and not this property again; a null flag counts as
				// false.
				if (this is MessageForList) return (((MessageForList)this).HasAttachments == true);
				// A full Message decides from its loaded Attachments list, where null or empty
				// means false. Any other subclass returns false.
				if (this is Message) return (((Message)this).Attachments != null && ((Message)this).Attachments.Count > 0);
				return false;
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		string ISavable.FileName
		{
			get
			{
				// The saved file is a PDF print preview of the message, so the name and type are
				// fixed regardless of the subject.
				return Localization.GetString(null, "PrintPreview.FileName") + ".pdf";
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		string ISavable.FileType
		{
			get
			{
				return "pdf";
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		long? ISavable.Size
		{
			get
			{
				// The size of the generated PDF is not known in advance, so this is always null.
				return null;
			}
		}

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
				if (openInOriginalFormat) return ((ISavable)this).UrlInOriginalFormat;
				// Both URLs build the same MessageData link and differ only in the
				// OriginalFormat=true flag.
				return Client.Server + "/MessageData?SessionId=" + Network.UrlEncode(Client.SessionId) + "&Guid=" + Guid.ToString();
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		string ISavable.UrlInOriginalFormat
		{
			get
			{
				return Client.Server + "/MessageData?SessionId=" + Network.UrlEncode(Client.SessionId) + "&Guid=" + Guid.ToString() + "&OriginalFormat=true";
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		ReminderLinkedObjectTypes IReminderLinkedObject.Type
		{
			get
			{
				return ReminderLinkedObjectTypes.Message;
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		System.Guid IReminderLinkedObject.Guid
		{
			get
			{
				// A message without a Guid is reported as Guid.Empty to reminder links. The same
				// applies to the appointment, task and project links below.
				return Guid ?? System.Guid.Empty;
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		AppointmentLinkedObjectTypes IAppointmentLinkedObject.Type
		{
			get
			{
				return AppointmentLinkedObjectTypes.Message;
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		System.Guid IAppointmentLinkedObject.Guid
		{
			get
			{
				return Guid ?? System.Guid.Empty;
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		TaskLinkedObjectTypes ITaskLinkedObject.Type
		{
			get
			{
				return TaskLinkedObjectTypes.Message;
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		System.Guid ITaskLinkedObject.Guid
		{
			get
			{
				return Guid ?? System.Guid.Empty;
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		ProjectLinkedObjectTypes IProjectLinkedObject.Type
		{
			get
			{
				return ProjectLinkedObjectTypes.Message;
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		System.Guid IProjectLinkedObject.Guid
		{
			get
			{
				return Guid ?? System.Guid.Empty;
			}
		}

		/// <summary>
		/// Shows the message.
		/// </summary>
		public async Task Show()
		{
			await Show(null);
		}

		/// <summary>
		/// Shows the message.
		/// </summary>
		/// <param name="showForElement">Reference to the user interface element clicked to show the message.</param>
		public async Task Show(IElement showForElement)
		{
			// With no handler subscribed, Show does nothing.
			if (ShowMessage != null) await ShowMessage(this, showForElement);
		}

		/// <summary>
		/// Raised when the user wants to show a message.
		/// </summary>
		public delegate Task ShowMessageEventHandler(MessageBase message, IElement showForElement);

		/// <summary>
		/// Edits the message.
		/// </summary>
		public async Task Edit()
		{
			if (EditMessage != null) await EditMessage(this);
		}

		/// <summary>
		/// Raised when the user wants to edit a message.
		/// </summary>
		public delegate Task EditMessageEventHandler(MessageBase message);

		/// <summary>
		/// Marks the message as read.
		/// </summary>
		public async Task<bool> MarkAsRead()
		{
			// Each single-message action wraps this message in a Messages list so that it shares
			// the batch implementation. The bool result comes from that list.
			Messages messages = new Messages();
			messages.Add(this);
			return await messages.MarkAsRead();
		}

		/// <summary>
		/// Marks the message as unread.
		/// </summary>
		public async Task<bool> MarkAsUnread()
		{
			Messages messages = new Messages();
			messages.Add(this);
			return await messages.MarkAsUnread();
		}

		/// <summary>
		/// Marks the message as being processed currently.
		/// </summary>
		public async Task<bool> MarkAsInProgress()
		{
			Messages messages = new Messages();
			messages.Add(this);
			return await messages.MarkAsInProgress();
		}

		/// <summary>
		/// Marks the message as processed (done).
		/// </summary>
		public async Task<bool> MarkAsDone()
		{
			Messages messages = new Messages();
			messages.Add(this);
			return await messages.MarkAsDone();
		}

		/// <summary>
		/// Marks the message as not yet being processed (pending).
		/// </summary>
		public async Task<bool> MarkAsNotProcessing()
		{
			Messages messages = new Messages();
			messages.Add(this);
			return await messages.MarkAsNotProcessing();
		}

		/// <summary>
		/// Marks the message as trusted.
		/// </summary>
		public async Task<bool> MarkAsTrusted()
		{
			Messages messages = new Messages();
			messages.Add(this);
			return await messages.MarkAsTrusted();
		}

		/// <summary>
		/// Marks the message as not trusted.
		/// </summary>
		public async Task<bool> MarkAsNotTrusted()
		{
			Messages messages = new Messages();
			messages.Add(this);
			return await messages.MarkAsNotTrusted();
		}

		/// <summary>
		/// Moves the message to the specified message category.
		/// </summary>
		/// <param name="category">Unique identifier of the message category the message(s) should be moved to.</param>
		public async Task<bool> Move(System.Guid category)
		{
			Messages messages = new Messages();
			messages.Add(this);
			return await messages.Move(category);
		}

		/// <summary>
		/// Deletes the message.
		/// </summary>
		public async Task<bool> Delete()
		{
			Messages messages = new Messages();
			messages.Add(this);
			return await messages.Delete();
		}

		/// <summary>
		/// Approves the message.
		/// </summary>
		public async Task<bool> Approve()
		{
			Messages messages = new Messages();
			messages.Add(this);
			return await messages.Approve();
		}

		/// <summary>
		/// Files the message to a communication history entry.
		/// </summary>
		public async Task<bool> FileToHistoryEntry()
		{
			Messages messages = new Messages();
			messages.Add(this);
			// This maps to the plural FileToHistoryEntries on the list.
			return await messages.FileToHistoryEntries();
		}

		/// <summary>
		/// Returns the subject of the message as string.
		/// </summary>
		public override string ToString()
		{
			return Text.Trim(Subject);
		}
	}
}
