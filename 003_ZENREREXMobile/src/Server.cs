/*
 * Declares the vocabulary shared across the mobile client: short-based enums for appointments,
 * messages, tasks, contacts, history entries, participants and linked objects, plus small
 * interfaces for savable files, categories, history list rows, linked objects and participants.
 * Many enums give one value several names, so comparisons treat those aliases as equal. The second
 * namespace adds the Platforms enum and ICategoriesResponse, which response classes implement to
 * hand out their typed category lists in one common form.
 */
using ZENREREX.Core.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace ZENREREX.Mobile
{
	#region Enums

	/// <summary>
	/// Busy is 0, Tentative 1 and Free 2. A member without an explicit value takes the previous
	/// value plus one, so inserting a member anywhere but the end renumbers every later member.
	/// </summary>
	public enum AppointmentTypes : short
	{
		Busy = 0,
		Tentative,
		Free
	}

	/// <summary>
	/// TimeSpan, Timespan and Duration are all 0, DateTime and Datetime are 1, and DisplayMessage
	/// is 2. When ToString is called on a value that has several names, .NET does not guarantee
	/// which name it returns, so compare values rather than names.
	/// </summary>
	public enum AlarmTypes : short
	{
		TimeSpan = 0,
		Timespan = TimeSpan,
		Duration = TimeSpan,
		DateTime,
		Datetime = DateTime,
		DisplayMessage
	}

	public enum AlarmRelatedTo : short
	{
		Start = 0,
		End
	}

	public enum MessageKinds : short
	{
		Email = 0,
		Fax,
		Call,
		Sms,
		ShortMessage,
		Notification,
		AppointmentNotification,
		Task
	}

	public enum MessageProcessingStates : short
	{
		None = 0,
		NotProcessed = None,
		InProgress,
		Done
	}

	/// <summary>
	/// Normal is 0, High 1 and Low 2, so numeric order does not rank priority. These values also
	/// differ from TaskPriorities, where Low is 1 and High is 3.
	/// </summary>
	public enum MessagePriorities : short
	{
		Normal = 0,
		High,
		Low
	}

	public enum MessageForwardingStates : short
	{
		None = 0,
		IsBeingForwarded,
		Forwarded
	}

	public enum MessageAnsweringStates : short
	{
		None = 0,
		Answering,
		IsBeingAnswered = Answering,
		BeingAnswered = Answering,
		Answered
	}

	public enum TaskProcessingStates : short
	{
		NotBegun = 0,
		InProgress,
		Done,
		Closed = Done,
		Waiting
	}

	public enum TaskStates : short
	{
		NotBegun = 0,
		Unknown = NotBegun,
		InProgress,
		Done
	}

	public enum TaskPriorities : short
	{
		None = 0,
		Default = None,
		Low,
		Normal,
		High,
		Highest
	}

	/// <summary>
	/// Neutral is 0 and VeryBad is 1, so the numbers do not follow sentiment and sorting by value
	/// puts Neutral first.
	/// </summary>
	public enum Moods : short
	{
		Neutral,
		VeryBad,
		Bad,
		Good,
		VeryGood
	}
	
	/// <summary>
	/// Contact, Company and Person are all 0, so a test for Company also matches Person.
	/// ContactPerson is 1, SubContact 2 and ContactAndContactPerson 3.
	/// </summary>
	public enum ContactKinds : short
	{
		Contact,
		Company = Contact,
		Person = Contact,
		ContactPerson,
		SubContact,
		ContactAndContactPerson
	}
	
	public enum ContactGenders : short
	{
		Unknown,
		None = Unknown,
		Male,
		Female
	}

	public enum PhoneNumberKinds : short
	{
		NotAssigned,
		Work,
		Mobile,
		Fax,
		Data
	}

	public enum HistoryEntryKinds : short
	{
		General,
		Call,
		Phone = Call,
		Email,
		Letter,
		Fax,
		Created,
		ContactNew = Created,
		Appointment,
		Sms,
		Note,
		Notes = Note,
		ContactPersonCreated,
		ContactPersonNew = ContactPersonCreated,
		ContactPersonActiveChanged,
		ContactPersonDeleted,
		Contact,
		ContactPerson
	}

	public enum RecipientKinds : short
	{
		EmailAddress,
		User,
		UserOrGroup = User,
		Group,
		UserGroup = Group,
		Contact,
		Category
	}

	/// <summary>
	/// The linked-object enums share names at different values. Task is 9 here, 12 in
	/// ReminderLinkedObjectTypes and 8 in AppointmentLinkedObjectTypes, so converting between them
	/// needs a mapping by name, not a cast.
	/// </summary>
	public enum ProjectLinkedObjectTypes : short
	{
		Appointment,
		CampaignHistoryEntry,
		HistoryEntry,
		Document,
		Message,
		Opportunity,
		Offer,
		Order,
		Reminder,
		Task,
		Ticket
	}

	public enum ReminderLinkedObjectTypes : short
	{
		Appointment,
		Campaign,
		CampaignMember,
		CampaignHistoryEntry,
		ContactOrContactPerson,
		HistoryEntry,
		Document,
		Message,
		Opportunity,
		Offer,
		Order,
		Project,
		Task,
		Ticket
	}

	public enum ProjectParticipantTypes : short
	{
		UserOrGroup,
		User = UserOrGroup,
		ContactOrContactPerson,
		Contact = ContactOrContactPerson,
		ContactPerson = ContactOrContactPerson,
		Groups = ContactOrContactPerson
	}

	public enum TaskLinkedObjectTypes : short
	{
		Appointment,
		Campaign,
		ContactOrContactPerson,
		HistoryEntry,
		Document,
		Message,
		Opportunity,
		Offer,
		Order,
		Project,
		Ticket
	}

	public enum AppointmentLinkedObjectTypes : short
	{
		Campaign,
		HistoryEntry,
		Document,
		Message,
		Opportunity,
		Offer,
		Order,
		Project,
		Task,
		Ticket
	}

	public enum AppointmentParticipantTypes : short
	{
		UserOrGroup,
		User = UserOrGroup,
		Person = UserOrGroup,
		InternalUserOrGroup = UserOrGroup,
		ContactOrContactPerson,
		Contact = ContactOrContactPerson,
		ExternalEntry = ContactOrContactPerson,
		Resource,
		InternalEntry = Resource
	}

	public enum AppointmentParticipantStates : short
	{
		Unconfirmed,
		Accepted,
		AcceptedConditionally,
		Declined,
		Organizer,
		Owner = Organizer,
		Cancelled
	}

	public enum MessagesSpecialCategories : short
	{
		Inbound,
		Notifications,
		Unread,
		Favorites,
		Spam,
		Processing,
		Drafts,
		Draft = Drafts,
		Outbound,
		Approve,
		Sent,
		Deleted,
		All,
		AllDated
	}

	public enum TasksSpecialCategories : short
	{
		Favorites
	}

	public enum ContactsSpecialCategories : short
	{
		Favorites
	}

	public enum DocumentsSpecialCategories : short
	{
		Favorites
	}

	/// <summary>
	/// This is the only int-based enum and it starts at 1. Created and its aliases are 1, Modified
	/// and Update are 2, and Deleted and Delete are 3, so the default value 0 matches no member.
	/// </summary>
	public enum ModificationTypes : int
	{
		Created = 1,
		Insert = Created,
		New = Created,
		Added = Created,
		Modified,
		Update = Modified,
		Deleted,
		Delete = Deleted
	}

	#endregion


	#region Interfaces

	public interface ISavable
	{
		string FileName { get; }
		string FileType { get; }
		long? Size { get; }
		bool OpenInOriginalFormat { get; set; }
		string Url { get; }
		string UrlInOriginalFormat { get; }
	}

	public interface ICategory
	{
		Guid? Guid { get; set; }
		Guid? Owner { get; set; }
		Guid? Parent { get; set; }
		string Name { get; set; }
		bool? HasChildren { get; set; }
		bool? CanAdd { get; set; }
		string IconHash { get; set; }

		/// <summary>
		/// IgnoreDataMember excludes Image from serialization, and the property has no setter.
		/// </summary>
		[IgnoreDataMember]
		Image Image { get; }
	}

	public interface ICategoryWithCount : ICategory
	{
		int? Count { get; set; }
	}

	public interface IHistoryEntryForList
	{
		Guid? Guid { get; }
		string IconHash { get; }
		DateTime? DateTime { get; }
		string Subject { get; }
		bool? MileStone { get; }
		Moods? Mood { get; }
		string FromTo { get; }
		bool? Read { get; }
		bool? HasAttachments { get; }
		MessagePriorities? Priority { get; }
		string Preview { get; }
		bool? CanModify { get; }
		bool? CanDelete { get; }

		Task<bool> RemoveFromProject(ProjectBase project);
		Task<bool> Delete();
	}

	public interface IAppointmentLinkedObject
	{
		AppointmentLinkedObjectTypes Type { get; }
		Guid Guid { get; }
	}

	public interface ITaskLinkedObject
	{
		TaskLinkedObjectTypes Type { get; }
		Guid Guid { get; }
	}

	public interface IReminderLinkedObject
	{
		ReminderLinkedObjectTypes Type { get; }
		Guid Guid { get; }
	}

	public interface IProjectLinkedObject
	{
		ProjectLinkedObjectTypes Type { get; }
		Guid Guid { get; }
	}

	public interface IAppointmentParticipant
	{
		AppointmentParticipantTypes Type { get; }
		Guid Guid { get; }
	}

	public interface IProjectParticipant
	{
		ProjectParticipantTypes Type { get; }
		Guid Guid { get; }
	}	

	#endregion
}

namespace ZENREREX.Mobile.Server
{
	#region Enums

	public enum Platforms : short
	{
		iOS,
		Android
	}

	#endregion

	#region Gateway

	/// <summary>
	/// IgnoreDataMember keeps this property out of serialized replies. Response classes implement
	/// it explicitly to expose their typed Categories as a List&lt;ICategory&gt;.
	/// </summary>
	public interface ICategoriesResponse
	{
		[IgnoreDataMember] List<ICategory> Categories { get; }
	}

	#endregion
}
