using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack.ServiceHost;

namespace ZENREREX.Mobile.Server
{
	#region Messages

	#region Recipients

	/// <summary>
	/// The route path and the IReturn type together tell the ServiceStack client where to send the
	/// request and what reply type to expect.
	/// </summary>
	[Route("/Recipients")]
	public class RecipientsRequest : IReturn<RecipientsResponse>
	{
		public string SearchPattern { get; set; }
	}

	public class RecipientsResponse
	{
		public List<Recipient> Recipients { get; set; }
	}

	#endregion

	#region MessagesRequestKinds

	/// <summary>
	/// Values are implicit and follow declaration order, so Kind is sent by position. Inserting or
	/// reordering members changes the meaning of numbers already in use.
	/// </summary>
	public enum MessagesRequestKinds : short
	{
		GetCategories,
		GetCategory,
		GetMessagesForCategory,
		GetMessagesForContact,
		RemoveMessagesPaging,
		GetMessageForList,
		GetMessage,
		GetEditMessage,
		GetNewMessage,
		GetReplyMessage,
		GetReplyToAllMessage,
		GetReplyWithAttachmentsMessage,
		GetForwardMessage,
		GetReSendEmail,
		GetEmailHeaders,
		GetEmailSource
	}

	#endregion

	#region MessagesActionsRequestKinds

	/// <summary>
	/// Refresh is pinned to 0, and every later member takes the next number in order. New actions
	/// belong at the end so existing numbers stay the same.
	/// </summary>
	public enum MessagesActionsRequestKinds : short
	{
		Refresh = 0,
		Closed,
		MarkAsRead,
		MarkAsUnread,
		MarkAsTrusted,
		MarkAsNotTrusted,
		Move,
		Delete,
		Approve,
		MarkAsInProgress,
		MarkAsDone,
		MarkAsNotProcessing,
		CreateAnnotation,
		EditAnnotation,
		DeleteAnnotations,
		DeleteAttachments,
		SendShortMessage,
		AssignToContact,
		AssignToAdditionalContact,
		AssignToOtherContact,
		FileToHistoryEntries,
		ChangeParticipantState
	}

	#endregion

	#endregion


	#region Reminders

	#region RemindersRequestKinds

	public enum RemindersRequestKinds : short
	{
		GetRemindersForUserGroup,
		GetRemindersForContact,
		RemoveRemindersPaging,
		GetReminderForList,
		GetReminder,
		GetReminderForEditing
	}

	#endregion

	#region RemindersActionsRequestKinds
	
	public enum RemindersActionsRequestKinds : short
	{
		Refresh = 0,
		Create,
		Modify,
		Advance,
		Delete,
		HideBirthdays
	}

	#endregion

	#region RemindersRequest

	[Route("/Reminders")]
	public class RemindersRequest : IReturn<RemindersResponse>
	{
		/// <summary>
		/// Kind decides which of the optional members below are read. Paging members go with the
		/// list kinds, and Guid goes with the single-item kinds.
		/// </summary>
		public RemindersRequestKinds Kind { get; set; }
		public Guid? Parent { get; set; }
		public bool? IncludeBirthdays { get; set; }
		/// <summary>
		/// PagingGuid, PagingOffset and PagingLimit travel together. The matching Remove...Paging
		/// kind takes the same PagingGuid.
		/// </summary>
		public Guid? PagingGuid { get; set; }
		public int? PagingOffset { get; set; }
		public int? PagingLimit { get; set; }
		public Guid? Guid { get; set; }
	}

	#endregion

	#region RemindersResponse

	/// <summary>
	/// Only the members that suit the request Kind are filled. Any of them can come back null.
	/// </summary>
	public class RemindersResponse
	{
		public List<ReminderForList> Reminders { get; set; }
		public ReminderForList ReminderForList { get; set; }
		public Reminder Reminder { get; set; }
		public List<UserBase> AssignedToValues { get; set; }
	}

	#endregion

	#region RemindersActionsRequest

	[Route("/RemindersActions")]
	public class RemindersActionsRequest : IReturn<RemindersActionsResponse>
	{
		public RemindersActionsRequestKinds Kind { get; set; }
		public List<Guid> Guids { get; set; }
		public Reminder Reminder { get; set; }
	}

	#endregion

	#region RemindersActionsResponse

	public class RemindersActionsResponse
	{
		/// <summary>
		/// When Ok is false, Error carries the message. The other members may then be unset.
		/// </summary>
		public bool Ok { get; set; }
		public string Error { get; set; }
		public Reminder Reminder { get; set; }
		/// <summary>
		/// These lists tell the client which views should still show the changed item after the
		/// action.
		/// </summary>
		public bool? ShowInOverview { get; set; }
		public List<Guid> ShowForUsersAndGroups { get; set; }
		public List<Guid> ShowForContactsAndContactPersons { get; set; }
	}

	#endregion

	#endregion


	#region Tasks

	#region TasksRequestKinds

	/// <summary>
	/// Sent by position, like the other request kinds. Keep the member order stable.
	/// </summary>
	public enum TasksRequestKinds : short
	{
		GetCategories,
		GetCategory,
		GetTasksForUserGroup,
		GetTasksForCategory,
		GetTasksForContact,
		RemoveTasksPaging,
		GetTaskForList,
		GetTask,
		GetTaskForEditing
	}

	#endregion

	#region TasksActionsRequestKinds

	public enum TasksActionsRequestKinds : short
	{
		Refresh = 0,
		Create,
		Modify,
		MarkAsNotBegun,
		MarkAsInProgress,
		MarkAsDone,
		Advance,
		Move,
		Delete
	}

	#endregion

	#region TasksRequest

	[Route("/Tasks")]
	public class TasksRequest : IReturn<TasksResponse>
	{
		public TasksRequestKinds Kind { get; set; }
		public Guid? Parent { get; set; }
		public bool? Active { get; set; }
		public Guid? PagingGuid { get; set; }
		public int? PagingOffset { get; set; }
		public int? PagingLimit { get; set; }
		public Guid? Guid { get; set; }	
	}

	#endregion

	#region TasksResponse

	/// <summary>
	/// Implements ICategoriesResponse so that category screens can use tasks responses through
	/// ICategory.
	/// </summary>
	public class TasksResponse : ICategoriesResponse
	{
		public List<TasksCategory> Categories { get; set; }
		public TasksCategory DefaultCategory { get; set; }
		public TasksCategory Category { get; set; }
		public List<TaskForList> Tasks { get; set; }
		public TaskForList TaskForList { get; set; }
		public Task Task { get; set; }
		public List<UserBase> AssignedToValues { get; set; }
		public List<UserBase> ProcessedByValues { get; set; }

		/// <summary>
		/// The explicit interface implementation copies the typed category list into a
		/// List&lt;ICategory&gt;, because List&lt;TasksCategory&gt; cannot be returned as
		/// List&lt;ICategory&gt; directly. IgnoreDataMember keeps this view out of the serialized
		/// message, so only the typed Categories list goes over the wire.
		/// </summary>
		[IgnoreDataMember]
		List<ICategory> ICategoriesResponse.Categories
		{
			get
			{
				// A null list passes through as null rather than an empty list, so callers can
				// still tell that no categories were sent.
				if (Categories == null)
					return null;
				List<ICategory> categories = new List<ICategory>();
				// Each call builds a new list, so adding to or removing from the result never
				// changes Categories.
				foreach (ICategory category in Categories) categories.Add(category);
				return categories;
			}
		}
	}

	#endregion
	
	#region TasksActionsRequest

	[Route("/TasksActions")]
	public class TasksActionsRequest : IReturn<TasksActionsResponse>
	{
		public TasksActionsRequestKinds Kind { get; set; }
		/// <summary>
		/// Only matters for the Advance action.
		/// </summary>
		public bool? CopyInsteadOfAdvance { get; set; }
		public List<Guid> Guids { get; set; }
		public Guid? Parent { get; set; }
		public Task Task { get; set; }
	}

	#endregion

	#region TasksActionsResponse

	public class TasksActionsResponse
	{
		public bool Ok { get; set; }
		public string Error { get; set; }
		/// <summary>
		/// Carried next to Error. The two members are separate strings.
		/// </summary>
		public string Reason { get; set; }
		public Task Task { get; set; }
		public List<Guid> NewTasks { get; set; }
		public bool? ShowInOverview { get; set; }
		public List<Guid> ShowForUsersAndGroups { get; set; }
		public List<Guid> ShowForContactsAndContactPersons { get; set; }
		public List<Guid> ShowForCategories { get; set; }
	}


	#endregion

	#endregion


	#region Tickets

	#region TicketsRequestKinds

	/// <summary>
	/// Sent by position. Keep the member order stable.
	/// </summary>
	public enum TicketsRequestKinds : short
	{
		GetTickets,
		GetTicketsForContact,
		RemoveTicketsPaging,
		GetTicketForList,
		GetTicket,
		GetTicketForEditing
	}

	#endregion

	#region TicketsActionsRequestKinds

	public enum TicketsActionsRequestKinds : short
	{
		Refresh = 0,
		Create,
		Modify,
		Delete
	}

	#endregion

	#region TicketsRequest

	/// <summary>
	/// Same member set and paging rules as TasksRequest.
	/// </summary>
	[Route("/Tickets")]
	public class TicketsRequest : IReturn<TicketsResponse>
	{
		public TicketsRequestKinds Kind { get; set; }
		public Guid? Parent { get; set; }
		public bool? Active { get; set; }
		public Guid? PagingGuid { get; set; }
		public int? PagingOffset { get; set; }
		public int? PagingLimit { get; set; }
		public Guid? Guid { get; set; }
	}

	#endregion

	#region TicketsResponse

	public class TicketsResponse
	{
		public List<TicketForList> Tickets { get; set; }
		public TicketForList TicketForList { get; set; }
		public Ticket Ticket { get; set; }
		public List<UserBase> AssignedToValues { get; set; }
	}

	#endregion

	#region TicketsActionsRequest

	[Route("/TicketsActions")]
	public class TicketsActionsRequest : IReturn<TicketsActionsResponse>
	{
		public TicketsActionsRequestKinds Kind { get; set; }
		public List<Guid> Guids { get; set; }
		public Ticket Ticket { get; set; }
	}

	#endregion

	#region TicketsActionsResponse

	public class TicketsActionsResponse
	{
		public bool Ok { get; set; }
		public string Error { get; set; }
		public Ticket Ticket { get; set; }
		public List<Guid> ShowForUsersAndGroups { get; set; }
		/// <summary>
		/// Unlike tasks and reminders, tickets report ShowForContacts and no ShowInOverview flag.
		/// </summary>
		public List<Guid> ShowForContacts { get; set; }
	}

	#endregion

	#endregion


	#region Campaigns

	#region CampaignsRequestKinds

	public enum CampaignsRequestKinds : short
	{
		GetCampaigns,
		GetCampaignsForContact,
		RemoveCampaignsPaging,
		GetCampaignForList,
		GetCampaign,
		GetMember,
		GetHistoryEntry,
		GetCampaignForEditing
	}

	#endregion

	#region CampaignsActionsRequestKinds
	
	public enum CampaignsActionsRequestKinds : short
	{
		Refresh = 0,
		Create,
		Modify,
		Delete
	}

	#endregion

	#endregion


	#region Opportunities

	#region OpportunitiesRequestKinds

	public enum OpportunitiesRequestKinds : short
	{
		GetOpportunities,
		GetOpportunitiesForContact,
		RemoveOpportunitiesPaging,
		GetOpportunityForList,
		GetOpportunity,
		GetOpportunityForEditing
	}

	#endregion

	#region OpportunitiesActionsRequestKinds

	public enum OpportunitiesActionsRequestKinds : short
	{
		Refresh = 0,
		Create,
		Modify,
		Delete
	}

	#endregion

	#endregion


	#region Offers

	#region OffersRequestKinds

	public enum OffersRequestKinds : short
	{
		GetOffers,
		GetOffersForContact,
		RemoveOffersPaging,
		GetOfferForList,
		GetOffer,
		GetOfferForEditing
	}

	#endregion

	#region OffersActionsRequestKinds

	public enum OffersActionsRequestKinds : short
	{
		Refresh = 0,
		Create,
		Modify,
		Delete
	}

	#endregion

	#endregion


	#region Orders

	#region OrdersRequestKinds

	public enum OrdersRequestKinds : short
	{
		GetOrders,
		GetOrdersForContact,
		RemoveOrdersPaging,
		GetOrderForList,
		GetOrder,
		GetOrderForEditing
	}

	#endregion

	#region OrdersActionsRequestKinds

	public enum OrdersActionsRequestKinds : short
	{
		Refresh = 0,
		Create,
		Modify,
		Delete
	}

	#endregion

	#endregion


	#region Documents

	#region DocumentsRequestKinds

	public enum DocumentsRequestKinds : short
	{
		GetCategories,
		GetCategory,
		GetDocumentsForCategory,
		GetDocumentsForContact,
		RemoveDocumentsPaging,
		GetDocumentForList,
		GetDocument,
		GetDocumentForEditing
	}

	#endregion

	#region DocumentsActionsRequestKinds
	
	public enum DocumentsActionsRequestKinds : short
	{
		Refresh = 0,
		Create,
		Modify,
		Move,
		Delete
	}

	#endregion

	#endregion


	#region Appointments

	#region AppointmentsRequestKinds
	
	public enum AppointmentsRequestKinds : short
	{
		GetAppointmentsForUserGroup,
		GetAppointmentsForResource,
		GetAppointmentsForContact,
		RemoveAppointmentsPaging,
		GetAppointmentForList,
		GetAppointment,
		GetAppointmentForEditing,
		GetUsersGroupsAndResources,
		GetResource,
		GetCategoriesForUserGroup,
		GetUsersGroupsAndResourcesForParticipants
	}

	#endregion

	#region AppointmentsActionsRequestKinds

	public enum AppointmentsActionsRequestKinds : short
	{
		Refresh = 0,
		Create,
		Modify,
		MarkAsDone,
		MarkAsNotDone,
		Delete,
		ChangeState
	}

	#endregion

	#endregion
	

	#region Projects

	#region ProjectsRequestKinds

	public enum ProjectsRequestKinds : short
	{
		GetProjects,
		GetProjectsForContact,
		RemoveProjectsPaging,
		GetLinksForProject,
		RemoveLinksPaging,
		GetProjectForList,
		GetProject,
		GetProjectForEditing
	}

	/// <summary>
	/// Filters the links that GetLinksForProject returns. All has the value 0.
	/// </summary>
	public enum ProjectsLinksKinds : short
	{
		All,
		Messages,
		Documents,
		Tasks
	}

	#endregion

	#region ProjectsActionsRequestKinds
	
	public enum ProjectsActionsRequestKinds : short
	{
		Refresh = 0,
		Create,
		Modify,
		Delete,
		CreateLink,
		RemoveLinks
	}

	#endregion

	#endregion


	#region Users

	#region UsersRequestKinds
	
	/// <summary>
	/// Sent by position. The Get...ForList and single-item kinds read Guid.
	/// </summary>
	public enum UsersRequestKinds : short
	{
		GetUsers,
		GetUserGroups,
		GetUsersAndGroups,
		GetUserForList,
		GetUser,
		GetUserGroup,
		GetUserOrGroup
	}

	#endregion

	#region UsersRequest

	[Route("/Users")]
	public class UsersRequest : IReturn<UsersResponse>
	{
		public UsersRequestKinds Kind { get; set; }
		public Guid? Parent { get; set; }
		public bool? UseStateImages { get; set; }
		public Guid? Guid { get; set; }
	}

	#endregion

	#region UsersResponse

	public class UsersResponse
	{
		public List<User> Users { get; set; }
		public List<UserGroup> UserGroups { get; set; }
		public UserForList UserForList { get; set; }
		public User User { get; set; }
		public UserGroup UserGroup { get; set; }
	}

	#endregion

	#endregion


	#region Contacts

	#region ContactsRequestKinds

	public enum ContactsRequestKinds : short
	{
		GetCategories,
		GetCategory,
		GetSearches,
		GetSearch,
		GetCategoriesSearchesAndCampaigns,
		GetContactsForCategory,
		GetContactsForSearch,
		GetContactsForCampaign,
		GetContactsForSearchPattern,
		RemoveContactsPaging,
		GetContactPersonsForContact,
		RemoveContactPersonsPaging,
		GetSubContactsForContact,
		GetRelationshipsForContactOrContactPerson,
		RemoveRelationshipsPaging,
		GetContactForList,
		GetContactOrContactPerson,
		GetContactOrContactPersonForEditing,
		GetRelationship,
		GetRelationshipForEditing,
		GetHistoryForContactOrContactPerson,
		GetHistoryForProject,
		RemoveHistoryPaging,
		GetHistoryEntryForList,
		GetHistoryEntry,
		GetHistoryEntryForEditing,
		GetAddress,
		GetAddressForEditing,
		GetPhoneNumber,
		GetPhoneNumberForEditing,
		GetEmailAddress,
		GetEmailAddressForEditing,
		GetERPDataForContact
	}

	#endregion

	#region ContactsActionsRequestKinds

	public enum ContactsActionsRequestKinds : short
	{
		Refresh = 0,
		Closed,
		Create,
		Modify,
		Move,
		Delete,
		CreateAddress,
		ModifyAddress,
		DeleteAddresses,
		CreatePhoneNumber,
		ModifyPhoneNumber,
		DeletePhoneNumbers,
		CreateEmailAddress,
		ModifyEmailAddress,
		DeleteEmailAddresses,
		RefreshHistoryEntry,
		CreateHistoryEntry,
		ModifyHistoryEntry,
		DeleteHistoryEntries,
		CopyAsLink,
		DeleteLinks
	}

	#endregion

	#endregion


	#region Overview

	#region OverviewRequestKinds

	public enum OverviewRequestKinds : short
	{
		/// <summary>
		/// This is the only kind, so it is sent as 0.
		/// </summary>
		GetOverview
	}
	
	#endregion

	#endregion


	#region Gateway

	#region EditEmailActions

	/// <summary>
	/// Cancel is pinned to 0. The remaining actions follow in order.
	/// </summary>
	public enum EditEmailActions : short
	{
		Cancel = 0,
		Save,
		Send,
		ChangeAccount,
		GetSignatures,
		ChangeSignature,
		GetTemplates,
		ChangeTemplate
	}

	#endregion

	#endregion


	#region Zip

	#region ZipRequest

	[Route("/Zip")]
	public class ZipRequest : IReturn<ZipResponse>
	{
		/// <summary>
		/// Not nullable, so a request that leaves it unset sends Guid.Empty.
		/// </summary>
		public Guid Guid { get; set; }
	}

	#endregion

	#region ZipResponse

	public class ZipResponse
	{
		public List<ZipEntry> Entries { get; set; }
	}

	#endregion

	#endregion

}
