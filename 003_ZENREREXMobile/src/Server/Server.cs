/*
 * Defines the ServiceStack messages that pass between the mobile client and the server. Each Route
 * attribute binds a class to a URL path, and IReturn<T> names the response type that a typed
 * client receives. Most areas follow one shape. A read request uses a Kind enum to choose the
 * operation, adds Guid, Parent and paging fields, and gets back a response whose fields depend on
 * the kind. An actions request carries a Kind, a list of Guids and an edited entity, and is
 * answered with Ok, Error and ShowFor lists. Four responses also expose their categories through
 * ICategoriesResponse.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack.ServiceHost;

namespace ZENREREX.Mobile.Server
{
	#region Messages

	#region Recipients

	/// <summary>
	/// This is the only request without a Kind. It sends a search pattern and receives a list of
	/// the Recipient type that EditEmailActionRequest uses for To, Cc and Bcc.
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
	/// Kind is not nullable, so a request that never sets it sends 0, which is GetCategories (also
	/// named Categories and List). GetMessageForList is 5 and has four aliases, Message is 6, and
	/// the Edit_ kinds run from 7 to 13. A message sent as Single cannot be told apart from one
	/// sent as ForView.
	/// </summary>
	public enum MessagesRequestKinds : short
	{
		GetCategories,
		Categories = GetCategories,
		List = GetCategories,
		GetCategory,
		Query,
		Contact,
		RemovePaging,
		GetMessageForList,
		ForView = GetMessageForList,
		GetLinkedObject = GetMessageForList,
		MessagesList = GetMessageForList,
		Single = GetMessageForList,
		Message,
		Edit_Edit,
		Edit_New,
		Edit_Reply,
		Edit_ReplyToAll,
		Edit_ReplyWithAttachments,
		Edit_Forward,
		Edit_ReSend,
		GetMessageHeaders,
		GetMessageSource,
		GetMessageAndAnnotatedMessagesFromTask
	}

	#endregion

	#region MessagesActionsRequestKinds

	/// <summary>
	/// As in every *ActionsRequestKinds enum, Refresh is fixed at 0, so an unset Kind means
	/// Refresh. The remaining kinds follow in order up to ChangeParticipantState at 21.
	/// </summary>
	public enum MessagesActionsRequestKinds : short
	{
		Refresh = 0,
		UnmarkAsUnread,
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
		AddMessageAnnotation,
		UpdateAnnotation,
		DeleteAnnotations,
		DeleteAttachments,
		NewShortMessage,
		AssignToContact,
		AssignToAdditionalContact,
		AssignToOtherContact,
		FileToHistoryEntries,
		ChangeParticipantState
	}

	#endregion

	#region MessagesRequest

	[Route("/Messages")]
	public class MessagesRequest : IReturn<MessagesResponse>
	{
		public MessagesRequestKinds Kind { get; set; }
		public Guid? Guid { get; set; }
		public Guid? Parent { get; set; }
		public bool? IncludePreview { get; set; }
		public bool? UseDefaultTemplate { get; set; }
		public bool? IncludeCount { get; set; }
		public bool? IncludeUsers { get; set; }
		/// <summary>
		/// PagingGuid, PagingOffset and PagingLimit are all nullable and no default or range is set
		/// for them. The same three fields recur in most read requests.
		/// </summary>
		public Guid? PagingGuid { get; set; }
		public int? PagingOffset { get; set; }
		public int? PagingLimit { get; set; }
	}

	#endregion

	#region MessagesResponse

	/// <summary>
	/// A single reply class serves every MessagesRequestKinds value. Its properties are reference
	/// types with no initializer, so any the server leaves unset arrive as null.
	/// </summary>
	public class MessagesResponse : ICategoriesResponse
	{
		public List<MessagesCategory> Categories { get; set; }
		public MessagesCategory DefaultCategory { get; set; }
		public MessagesCategory Category { get; set; }
		public List<User> Users { get; set; }
		public List<MessageForList> Messages { get; set; }
		public MessageForList MessageForList { get; set; }
		public Message Message { get; set; }
		public List<EmailAccount> EmailAccounts { get; set; }
		public string Headers { get; set; }
		public string Source { get; set; }

		[IgnoreDataMember]
		List<ICategory> ICategoriesResponse.Categories
		{
			get
			{
				// ConvertAll builds a new List<ICategory> on every read, so adding to or removing
				// from the result leaves Categories unchanged. A null Categories gives null, not
				// an empty list.
				return Categories != null ? Categories.ConvertAll<ICategory>(category => category) : null;
			}
		}
	}

	#endregion

	#region MessagesActionsRequest

	[Route("/MessagesActions")]
	public class MessagesActionsRequest : IReturn<MessagesActionsResponse>
	{
		public MessagesActionsRequestKinds Kind { get; set; }
		public List<Guid> Guids { get; set; }
		public Guid? Parent { get; set; }
		public string Text { get; set; }
		public MessageAnnotation Annotation { get; set; }
		public bool? AssignAllMessagesToContact { get; set; }
		public AppointmentParticipantStates? ParticipantState { get; set; }
	}

	#endregion

	#region MessagesActionsResponse

	public class MessagesActionsResponse
	{
		/// <summary>
		/// Ok is a plain bool, so an unset Ok reads as false. Every *ActionsResponse begins with
		/// the same Ok and Error pair.
		/// </summary>
		public bool Ok { get; set; }
		public string Error { get; set; }
		public string Reason { get; set; }
		public Message Message { get; set; }
		public List<Guid> ShowForCategories { get; set; }
		public List<Guid> ShowForContactsAndContactPersons { get; set; }
		/// <summary>
		/// This is keyed by message Guid, so each message appears at most once, with its icon hash
		/// as a string.
		/// </summary>
		public Dictionary<Guid, string> MessagesIconHashes { get; set; }
		public List<Guid> RecountedCategories { get; set; }
		public MessageAnnotation Annotation { get; set; }
		public Guid? AppointmentGuid { get; set; }
	}

	#endregion

	#endregion


	#region Reminders

	#region RemindersRequestKinds

	/// <summary>
	/// GetRemindersForUserGroup is 0, so it is the kind an unset Kind falls back to. No member here
	/// has an alias.
	/// </summary>
	public enum RemindersRequestKinds : short
	{
		GetRemindersForUserGroup,
		Paging,
		DeletePaging,
		ReminderLinks,
		Individual,
		LoadDetails
	}

	#endregion

	#region RemindersActionsRequestKinds
	
	public enum RemindersActionsRequestKinds : short
	{
		Refresh = 0,
		Create,
		Edit,
		Advance,
		Delete,
		HideBirthdays
	}

	#endregion

	#region RemindersRequest

	[Route("/Reminders")]
	public class RemindersRequest : IReturn<RemindersResponse>
	{
		public RemindersRequestKinds Kind { get; set; }
		public Guid? Parent { get; set; }
		public bool? IncludeBirthdays { get; set; }
		public Guid? PagingGuid { get; set; }
		public int? PagingOffset { get; set; }
		public int? PagingLimit { get; set; }
		public Guid? Guid { get; set; }
	}

	#endregion

	#region RemindersResponse

	public class RemindersResponse
	{
		public List<ReminderForList> Reminders { get; set; }
		public ReminderForList ReminderForList { get; set; }
		public Reminder Reminder { get; set; }
		/// <summary>
		/// This uses the same List&lt;UserBase&gt; type as the AssignedToValues lists in the tasks,
		/// tickets, campaigns, opportunities, offers, orders, appointments, projects and contacts
		/// responses.
		/// </summary>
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
		public bool Ok { get; set; }
		public string Error { get; set; }
		public Reminder Reminder { get; set; }
		/// <summary>
		/// ShowInOverview is nullable, so leaving it unset is different from false. The ShowFor
		/// lists carry Guids.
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
	/// GetCategories, Categories and Top are all 0. GetTaskForList is 6, and GetLinkedObject,
	/// ReminderLinks and Single are aliases of it, so those four names send the same request.
	/// </summary>
	public enum TasksRequestKinds : short
	{
		GetCategories,
		Categories = GetCategories,
		Top = GetCategories,
		GetCategory,
		GetTasksForUserGroup,
		ByCategory,
		ByContactOrContactPerson,
		DeletePaging,
		GetTaskForList,
		GetLinkedObject = GetTaskForList,
		ReminderLinks = GetTaskForList,
		Single = GetTaskForList,
		GetOneTaskByGuid,
		GetTaskEdit
	}

	#endregion

	#region TasksActionsRequestKinds

	public enum TasksActionsRequestKinds : short
	{
		Refresh = 0,
		AddTask,
		ChangeTask,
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

	public class TasksResponse : ICategoriesResponse
	{
		public List<TasksCategory> Categories { get; set; }
		public TasksCategory DefaultCategory { get; set; }
		public TasksCategory Category { get; set; }
		public List<TaskForList> Tasks { get; set; }
		public TaskForList TaskForList { get; set; }
		public Complete.Task Task { get; set; }
		public List<UserBase> AssignedToValues { get; set; }
		public List<UserBase> ProcessedByValues { get; set; }

		[IgnoreDataMember]
		List<ICategory> ICategoriesResponse.Categories
		{
			get
			{
				// This builds the list by hand instead of with ConvertAll, with the same result:
				// null when Categories is null, otherwise a new list whose changes do not reach
				// Categories.
				if (Categories == null)
					return null;
				List<ICategory> categories = new List<ICategory>();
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
		public bool? CopyInsteadOfAdvance { get; set; }
		public List<Guid> Guids { get; set; }
		public Guid? Parent { get; set; }
		public Complete.Task Task { get; set; }
	}

	#endregion

	#region TasksActionsResponse

	public class TasksActionsResponse
	{
		public bool Ok { get; set; }
		public string Error { get; set; }
		public string Reason { get; set; }
		public Complete.Task Task { get; set; }
		/// <summary>
		/// NewTasks is a list, so one action can report several Guids.
		/// </summary>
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
	/// MyTickets is 0, and GetTicketForList is 3 with four aliases. This enum spells its member
	/// PagingRemove, while other areas use RemovePaging or DeletePaging, so code that picks kinds
	/// by name must handle each spelling.
	/// </summary>
	public enum TicketsRequestKinds : short
	{
		MyTickets,
		Contact,
		PagingRemove,
		GetTicketForList,
		ForView = GetTicketForList,
		GetLinkedObject = GetTicketForList,
		ReminderLinks = GetTicketForList,
		Single = GetTicketForList,
		Ticket,
		GetTicketEdit
	}

	#endregion

	#region TicketsActionsRequestKinds

	public enum TicketsActionsRequestKinds : short
	{
		Refresh = 0,
		AddTicket,
		ChangeTicket,
		Delete
	}

	#endregion

	#region TicketsRequest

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
		/// This is ShowForContacts, not the ShowForContactsAndContactPersons found in most actions
		/// responses.
		/// </summary>
		public List<Guid> ShowForContacts { get; set; }
	}

	#endregion

	#endregion


	#region Campaigns

	#region CampaignsRequestKinds

	/// <summary>
	/// None is 0, so a campaigns request with no Kind set means None. GetHistoryEntry is 6 with two
	/// aliases, and Campaign follows it at 7.
	/// </summary>
	public enum CampaignsRequestKinds : short
	{
		None,
		Contact,
		RemovePaging,
		GetCampaignForList,
		ForView = GetCampaignForList,
		GetLinkedObject = GetCampaignForList,
		Single = GetCampaignForList,
		GetCampaign,
		GetLinkedMember,
		GetHistoryEntry,
		GetLinkedHistoryEntry = GetHistoryEntry,
		HistoryEntryForHistoryEntriesList = GetHistoryEntry,
		Campaign
	}

	#endregion

	#region CampaignsActionsRequestKinds
	
	public enum CampaignsActionsRequestKinds : short
	{
		Refresh = 0,
		NewCampaign,
		UpdateCampaign,
		Delete
	}

	#endregion

	#region CampaignsRequest

	[Route("/Campaigns")]
	public class CampaignsRequest : IReturn<CampaignsResponse>
	{
		public CampaignsRequestKinds Kind { get; set; }
		public Guid? Guid { get; set; }
		public Guid? Parent { get; set; }
		public bool? Active { get; set; }
		public Guid? PagingGuid { get; set; }
		public int? PagingOffset { get; set; }
		public int? PagingLimit { get; set; }
	}

	#endregion

	#region CampaignsResponse

	public class CampaignsResponse
	{
		public List<CampaignForList> Campaigns { get; set; }
		public CampaignForList CampaignForList { get; set; }
		public Campaign Campaign { get; set; }
		public List<UserBase> AssignedToValues { get; set; }
		public CampaignMember Member { get; set; }
		public CampaignHistoryEntry HistoryEntry { get; set; }
	}

	#endregion

	#region CampaignsActionsRequest

	[Route("/CampaignsActions")]
	public class CampaignsActionsRequest : IReturn<CampaignsActionsResponse>
	{
		public CampaignsActionsRequestKinds Kind { get; set; }
		public List<Guid> Guids { get; set; }
		public Campaign Campaign { get; set; }
	}

	#endregion

	#region CampaignsActionsResponse

	public class CampaignsActionsResponse
	{
		public bool Ok { get; set; }
		public string Error { get; set; }
		public Campaign Campaign { get; set; }
		public List<Guid> ShowForUsersAndGroups { get; set; }
		public List<Guid> ShowForContactsAndContactPersons { get; set; }
	}

	#endregion

	#endregion


	#region Opportunities

	#region OpportunitiesRequestKinds

	/// <summary>
	/// Main is 0. ById (4) and GetOpportunityDetails (5) are separate values, not aliases of
	/// GetOpportunityForList (3).
	/// </summary>
	public enum OpportunitiesRequestKinds : short
	{
		Main,
		ByParent,
		RemovePaging,
		GetOpportunityForList,
		ForView = GetOpportunityForList,
		GetLinkedObject = GetOpportunityForList,
		ReminderLinks = GetOpportunityForList,
		Single = GetOpportunityForList,
		ById,
		GetOpportunityDetails
	}

	#endregion

	#region OpportunitiesActionsRequestKinds

	public enum OpportunitiesActionsRequestKinds : short
	{
		Refresh = 0,
		CreateOpportunity,
		ModifyOpportunity,
		Delete
	}

	#endregion

	#region OpportunitiesRequest

	[Route("/Opportunities")]
	public class OpportunitiesRequest : IReturn<OpportunitiesResponse>
	{
		public OpportunitiesRequestKinds Kind { get; set; }
		public Guid? Guid { get; set; }
		public Guid? Parent { get; set; }
		public bool? Active { get; set; }
		public Guid? PagingGuid { get; set; }
		public int? PagingOffset { get; set; }
		public int? PagingLimit { get; set; }
	}

	#endregion

	#region OpportunitiesResponse

	public class OpportunitiesResponse
	{
		public List<OpportunityForList> Opportunities { get; set; }
		public OpportunityForList OpportunityForList { get; set; }
		public Opportunity Opportunity { get; set; }
		public List<UserBase> AssignedToValues { get; set; }
	}

	#endregion

	#region OpportunitiesActionsRequest

	[Route("/OpportunitiesActions")]
	public class OpportunitiesActionsRequest : IReturn<OpportunitiesActionsResponse>
	{
		public OpportunitiesActionsRequestKinds Kind { get; set; }
		public List<Guid> Guids { get; set; }
		public Opportunity Opportunity { get; set; }
	}

	#endregion

	#region OpportunitiesActionsResponse

	public class OpportunitiesActionsResponse
	{
		public bool Ok { get; set; }
		public string Error { get; set; }
		public Opportunity Opportunity { get; set; }
		public List<Guid> ShowForUsersAndGroups { get; set; }
		public List<Guid> ShowForContactsAndContactPersons { get; set; }
	}

	#endregion

	#endregion


	#region Offers

	#region OffersRequestKinds

	/// <summary>
	/// GetAllOffers is 0. GetOffer (4) and Offer (5) are distinct values even though their names
	/// look alike.
	/// </summary>
	public enum OffersRequestKinds : short
	{
		GetAllOffers,
		GetOffersForParent,
		RemovePaging,
		GetOfferForList,
		ForView = GetOfferForList,
		GetLinkedObject = GetOfferForList,
		ReminderLinks = GetOfferForList,
		Single = GetOfferForList,
		GetOffer,
		Offer
	}

	#endregion

	#region OffersActionsRequestKinds

	/// <summary>
	/// Offers, opportunities and orders number their actions the same way: Refresh 0, an add kind
	/// 1, a change kind 2 and Delete 3. Only the names differ, such as AddOffer and SetOffer versus
	/// CreateOrder and ModifyOrder.
	/// </summary>
	public enum OffersActionsRequestKinds : short
	{
		Refresh = 0,
		AddOffer,
		SetOffer,
		Delete
	}

	#endregion

	#region OffersRequest

	[Route("/Offers")]
	public class OffersRequest : IReturn<OffersResponse>
	{
		public OffersRequestKinds Kind { get; set; }
		public Guid? Guid { get; set; }
		public Guid? Parent { get; set; }
		public bool? Active { get; set; }
		public Guid? PagingGuid { get; set; }
		public int? PagingOffset { get; set; }
		public int? PagingLimit { get; set; }
	}

	#endregion

	#region OffersResponse

	public class OffersResponse
	{
		public List<OfferForList> Offers { get; set; }
		public OfferForList OfferForList { get; set; }
		public Offer Offer { get; set; }
		public List<UserBase> AssignedToValues { get; set; }
	}

	#endregion

	#region OffersActionsRequest

	[Route("/OffersActions")]
	public class OffersActionsRequest : IReturn<OffersActionsResponse>
	{
		public OffersActionsRequestKinds Kind { get; set; }
		public List<Guid> Guids { get; set; }
		public Offer Offer { get; set; }
	}

	#endregion

	#region OffersActionsResponse

	public class OffersActionsResponse
	{
		public bool Ok { get; set; }
		public string Error { get; set; }
		public Offer Offer { get; set; }
		public List<Guid> ShowForUsersAndGroups { get; set; }
		public List<Guid> ShowForContactsAndContactPersons { get; set; }
	}

	#endregion

	#endregion


	#region Orders

	#region OrdersRequestKinds

	/// <summary>
	/// Everything is 0 and Orders is 1. The Orders member is a kind and has no connection to
	/// OrdersResponse.Orders, which is the list property.
	/// </summary>
	public enum OrdersRequestKinds : short
	{
		Everything,
		Orders,
		RemovePaging,
		GetOrderForList,
		ForView = GetOrderForList,
		GetLinkedObject = GetOrderForList,
		ReminderLinks = GetOrderForList,
		Single = GetOrderForList,
		ById,
		GetOrderDetails
	}

	#endregion

	#region OrdersActionsRequestKinds

	public enum OrdersActionsRequestKinds : short
	{
		Refresh = 0,
		CreateOrder,
		ModifyOrder,
		Delete
	}

	#endregion

	#region OrdersRequest

	[Route("/Orders")]
	public class OrdersRequest : IReturn<OrdersResponse>
	{
		public OrdersRequestKinds Kind { get; set; }
		public Guid? Guid { get; set; }
		public Guid? Parent { get; set; }
		public bool? Active { get; set; }
		public Guid? PagingGuid { get; set; }
		public int? PagingOffset { get; set; }
		public int? PagingLimit { get; set; }
	}

	#endregion

	#region OrdersResponse

	public class OrdersResponse
	{
		public List<OrderForList> Orders { get; set; }
		public OrderForList OrderForList { get; set; }
		public Order Order { get; set; }
		public List<UserBase> AssignedToValues { get; set; }
	}

	#endregion

	#region OrdersActionsRequest

	[Route("/OrdersActions")]
	public class OrdersActionsRequest : IReturn<OrdersActionsResponse>
	{
		public OrdersActionsRequestKinds Kind { get; set; }
		public List<Guid> Guids { get; set; }
		public Order Order { get; set; }
	}

	#endregion

	#region OrdersActionsResponse

	public class OrdersActionsResponse
	{
		public bool Ok { get; set; }
		public string Error { get; set; }
		public Order Order { get; set; }
		public List<Guid> ShowForUsersAndGroups { get; set; }
		public List<Guid> ShowForContactsAndContactPersons { get; set; }
	}

	#endregion

	#endregion


	#region Documents

	#region DocumentsRequestKinds

	/// <summary>
	/// GetCategory (1) and Category (2) are different values despite their similar names. Likewise,
	/// GetDocumentForList (5) and its aliases differ from WithoutDependeciesByGuid (6).
	/// </summary>
	public enum DocumentsRequestKinds : short
	{
		GetCategories,
		CategoryTree = GetCategories,
		List = GetCategories,
		GetCategory,
		Category,
		Contact,
		Remove,
		GetDocumentForList,
		DocumentForDocumentsList = GetDocumentForList,
		ForView = GetDocumentForList,
		GetLinkedObject = GetDocumentForList,
		Single = GetDocumentForList,
		WithoutDependeciesByGuid,
		GetOptionsForEditDocument
	}

	#endregion

	#region DocumentsActionsRequestKinds
	
	public enum DocumentsActionsRequestKinds : short
	{
		Refresh = 0,
		NewDocument,
		EditDocument,
		Move,
		Delete
	}

	#endregion

	#region DocumentsRequest

	[Route("/Documents")]
	public class DocumentsRequest : IReturn<DocumentsResponse>
	{
		public DocumentsRequestKinds Kind { get; set; }
		public Guid? Guid { get; set; }
		public Guid? Parent { get; set; }
		public bool? GroupByCategory { get; set; }
		public bool? GroupByKeywords { get; set; }
		public Guid? PagingGuid { get; set; }
		public int? PagingOffset { get; set; }
		public int? PagingLimit { get; set; }
	}

	#endregion

	#region DocumentsResponse

	public class DocumentsResponse : ICategoriesResponse
	{
		public List<DocumentsCategory> Categories { get; set; }
		public DocumentsCategory DefaultCategory { get; set; }
		public DocumentsCategory Category { get; set; }
		public List<DocumentForList> Documents { get; set; }
		public DocumentForList DocumentForList { get; set; }
		public Document Document { get; set; }

		[IgnoreDataMember]
		List<ICategory> ICategoriesResponse.Categories
		{
			get
			{
				// This performs the same conversion as MessagesResponse: a new list on each read,
				// and null when Categories is null.
				return Categories != null ? Categories.ConvertAll<ICategory>(category => category) : null;
			}
		}
	}

	#endregion

	#region DocumentsActionsRequest

	[Route("/DocumentsActions")]
	public class DocumentsActionsRequest : IReturn<DocumentsActionsResponse>
	{
		public DocumentsActionsRequestKinds Kind { get; set; }
		public List<Guid> Guids { get; set; }
		public Guid? Parent { get; set; }
		public Document Document { get; set; }
	}

	#endregion

	#region DocumentsActionsResponse

	public class DocumentsActionsResponse
	{
		public bool Ok { get; set; }
		public string Error { get; set; }
		public string Reason { get; set; }
		public Document Document { get; set; }
		public List<Guid> ShowForContactsAndContactPersons { get; set; }
		public List<Guid> ShowForCategories { get; set; }
	}

	#endregion

	#endregion


	#region Appointments

	#region AppointmentsRequestKinds
	
	/// <summary>
	/// The aliases collapse onto two leading values: 0 for users or groups (User, Group,
	/// ForUserOrGroup) and 1 for resources (Resource, ForAppointmentParticipant). Unlike most areas
	/// this enum has no Single alias. GetAppointmentForList is 4.
	/// </summary>
	public enum AppointmentsRequestKinds : short
	{
		GetAppointmentsForUserGroup,
		User = GetAppointmentsForUserGroup,
		Group = GetAppointmentsForUserGroup,
		ForUserOrGroup = GetAppointmentsForUserGroup,
		GetAppointmentsForResource,
		Resource = GetAppointmentsForResource,
		ForAppointmentParticipant = GetAppointmentsForResource,
		Contact,
		RemovePaging,
		GetAppointmentForList,
		ForView = GetAppointmentForList,
		GetLinkedObject = GetAppointmentForList,
		ReminderLinks = GetAppointmentForList,
		GetAppointment,
		Appointment,
		UsersGroupsAndResources,
		GetResource,
		CategoriesForUser,
		UsersGroupsAndResourcesWithAppointmentRights
	}

	#endregion

	#region AppointmentsActionsRequestKinds

	public enum AppointmentsActionsRequestKinds : short
	{
		Refresh = 0,
		AddAppointment,
		ModifyAppointment,
		MarkAsDone,
		MarkAsNotDone,
		Delete,
		ChangeState
	}

	#endregion

	#region AppointmentsRequest

	[Route("/Appointments")]
	public class AppointmentsRequest : IReturn<AppointmentsResponse>
	{
		public AppointmentsRequestKinds Kind { get; set; }
		public Guid? Guid { get; set; }
		public Guid? Parent { get; set; }
		/// <summary>
		/// Active and InActive are separate nullable flags, so a caller can send either, both or
		/// neither.
		/// </summary>
		public bool? Active { get; set; }
		public bool? InActive { get; set; }
		public bool? IncludeUnconfirmedAppointments { get; set; }
		public bool? IncludeReminders { get; set; }
		public bool? IncludeBirthdays { get; set; }
		public bool? IncludeTasks { get; set; }
		public bool? IncludeDoneTasks { get; set; }
		public DateTime? FromDate { get; set; }
		public DateTime? UntilDate { get; set; }
		public bool? IncludeColor { get; set; }
		public bool? IncludeTimeInSubject { get; set; }
		public Guid? PagingGuid { get; set; }
		public int? PagingOffset { get; set; }
		public int? PagingLimit { get; set; }
	}

	#endregion

	#region AppointmentsResponse

	/// <summary>
	/// The Reminders and Tasks lists use the same item types as RemindersResponse and
	/// TasksResponse. By name, they match the IncludeReminders and IncludeTasks flags in the
	/// request.
	/// </summary>
	public class AppointmentsResponse
	{
		public List<AppointmentForList> Appointments { get; set; }
		public List<ReminderForList> Reminders { get; set; }
		public List<TaskForList> Tasks { get; set; }
		public AppointmentForList AppointmentForList { get; set; }
		public Appointment Appointment { get; set; }
		public List<UserBase> AssignedToValues { get; set; }
		public List<AppointmentsCategory> CategoryValues { get; set; }
		public AppointmentsResource Resource { get; set; }
		public List<User> Users { get; set; }
		public List<UserGroup> UserGroups { get; set; }
		public List<AppointmentsResource> Resources { get; set; }
	}

	#endregion

	#region AppointmentsActionsRequest

	[Route("/AppointmentsActions")]
	public class AppointmentsActionsRequest : IReturn<AppointmentsActionsResponse>
	{
		public AppointmentsActionsRequestKinds Kind { get; set; }
		public List<Guid> Guids { get; set; }
		public Appointment Appointment { get; set; }
		/// <summary>
		/// This flag is nullable and can be left unset. By name, it matches AskIfSplitRecurrence in
		/// AppointmentsActionsResponse.
		/// </summary>
		public bool? SplitRecurrenceOnSave { get; set; }
		public AppointmentParticipantStates? State { get; set; }
	}

	#endregion

	#region AppointmentsActionsResponse

	public class AppointmentsActionsResponse
	{
		public bool Ok { get; set; }
		public string Error { get; set; }
		public Appointment Appointment { get; set; }
		public bool? AskIfSplitRecurrence { get; set; }
		public bool? ShowInOverview { get; set; }
		public List<Guid> ShowForUsersAndGroups { get; set; }
		public List<Guid> ShowForContactsAndContactPersons { get; set; }
		public List<Guid> ShowForResources { get; set; }
	}

	#endregion

	#endregion
	

	#region Projects

	#region ProjectsRequestKinds

	/// <summary>
	/// GetProjects, All and List are all 0. PagingCancel (4) and RemovePaging (2) are distinct
	/// values, and GetProjectForList (5) carries the usual three aliases.
	/// </summary>
	public enum ProjectsRequestKinds : short
	{
		GetProjects,
		All = GetProjects,
		List = GetProjects,
		OfContactOrContactPerson,
		RemovePaging,
		ProjectGetLinks,
		PagingCancel,
		GetProjectForList,
		ForView = GetProjectForList,
		GetLinkedObject = GetProjectForList,
		Single = GetProjectForList,
		ProjectGetFromHeaderWithSubEntries,
		GetProjectForEditing
	}

	/// <summary>
	/// Filters the links that ProjectGetLinks returns. All has the value 0.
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
	
	/// <summary>
	/// RemoveLinks and RemoveHistoryEntries are both 5, so either name sends the same action.
	/// </summary>
	public enum ProjectsActionsRequestKinds : short
	{
		Refresh = 0,
		Add,
		Modify,
		Delete,
		AddLink,
		RemoveLinks,
		RemoveHistoryEntries = RemoveLinks
	}

	#endregion

	#region ProjectsRequest

	[Route("/Projects")]
	public class ProjectsRequest : IReturn<ProjectsResponse>
	{
		public ProjectsRequestKinds Kind { get; set; }
		public Guid? Guid { get; set; }
		public Guid? Parent { get; set; }
		public bool? Active { get; set; }
		/// <summary>
		/// LinksKind is nullable, so leaving it unset is different from sending All.
		/// </summary>
		public ProjectsLinksKinds? LinksKind { get; set; }
		public Guid? PagingGuid { get; set; }
		public int? PagingOffset { get; set; }
		public int? PagingLimit { get; set; }
	}

	#endregion

	#region ProjectsResponse

	public class ProjectsResponse
	{
		public List<ProjectForList> Projects { get; set; }
		public ProjectForList ProjectForList { get; set; }
		public Project Project { get; set; }
		public bool? AutoProjectNo { get; set; }
		public List<UserBase> AssignedToValues { get; set; }
		public List<ProjectPhase> Phases { get; set; }
		public List<ProjectLink> Links { get; set; }
	}

	#endregion

	#region ProjectsActionsRequest

	[Route("/ProjectsActions")]
	public class ProjectsActionsRequest : IReturn<ProjectsActionsResponse>
	{
		public ProjectsActionsRequestKinds Kind { get; set; }
		public List<Guid> Guids { get; set; }
		public Guid? Parent { get; set; }
		public Project Project { get; set; }
		/// <summary>
		/// Link holds one ProjectLink, the same type that ProjectsResponse.Links lists.
		/// </summary>
		public ProjectLink Link { get; set; }
	}

	#endregion

	#region ProjectsActionsResponse

	public class ProjectsActionsResponse
	{
		public bool Ok { get; set; }
		public string Error { get; set; }
		public Project Project { get; set; }
		public List<Guid> ShowForUsersAndGroups { get; set; }
		public List<Guid> ShowForContactsAndContactPersons { get; set; }
	}

	#endregion

	#endregion


	#region Users

	#region UsersRequestKinds
	
	/// <summary>
	/// GetUsers, List and Users are 0, and GetUserForList with its two aliases is 3. User (4),
	/// UserGroup (5) and GetUserOrGroup (6) are separate kinds.
	/// </summary>
	public enum UsersRequestKinds : short
	{
		GetUsers,
		List = GetUsers,
		Users = GetUsers,
		UserGroups,
		UsersAndGroups,
		GetUserForList,
		ForListByGuid = GetUserForList,
		UserForList = GetUserForList,
		User,
		UserGroup,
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

	/// <summary>
	/// This enum has values 0 to 32, and an unset Kind means SearchAllBySavedCategory. Here Single
	/// is its own value, 17, not an alias of GetContactForList (15) as in other areas.
	/// ContactOrContactPerson is an alias of 15, while GetContactOrContactPerson is 16.
	/// </summary>
	public enum ContactsRequestKinds : short
	{
		SearchAllBySavedCategory,
		GetCategory,
		GetSearches,
		GetSearch,
		ContactsSpecial,
		Category,
		Contacts,
		Campaign,
		Search,
		/// <summary>
		/// RemoveContactsPaging, ListRemove and DeletePaging are all 9. RemovePaging, further down,
		/// is a different value: 14.
		/// </summary>
		RemoveContactsPaging,
		ListRemove = RemoveContactsPaging,
		DeletePaging = RemoveContactsPaging,
		ContactPerson,
		RemoveContactPersonsPaging,
		AClassWithContact,
		RelationshipsOfContact,
		RemovePaging,
		GetContactForList,
		ContactForList = GetContactForList,
		ContactManagementForView = GetContactForList,
		ContactOrContactPerson = GetContactForList,
		ForListByGuid = GetContactForList,
		GetLinkedObject = GetContactForList,
		GetContactOrContactPerson,
		Single,
		GetRelationship,
		GetRelationshipForEditing,
		History,
		ProjectHistory,
		NothingToDo,
		/// <summary>
		/// GetHistoryEntryForList is 23 with five aliases. GetHistoryEntry (24) and HistoryEntry
		/// (25) are separate kinds.
		/// </summary>
		GetHistoryEntryForList,
		GetLinkedHistoryEntry = GetHistoryEntryForList,
		HistoryEntryForHistoryEntriesList = GetHistoryEntryForList,
		HistoryEntryForList = GetHistoryEntryForList,
		HistoryEntryForView = GetHistoryEntryForList,
		SingleHistoryEntry = GetHistoryEntryForList,
		GetHistoryEntry,
		HistoryEntry,
		GetAddress,
		NewAddress,
		GetPhoneNumber,
		GetOptionsForPhoneNumber,
		GetEmailAddress,
		GetEmailAddressForEditing,
		ERPData
	}

	#endregion

	#region ContactsActionsRequestKinds

	/// <summary>
	/// NewAddress here is 6, while ContactsRequestKinds.NewAddress is 27. The two enums share
	/// member names but not values.
	/// </summary>
	public enum ContactsActionsRequestKinds : short
	{
		Refresh = 0,
		Unlock,
		New,
		Update,
		Move,
		Delete,
		NewAddress,
		UpdateAddress,
		DeleteAddresses,
		PhoneNumberForContact,
		EditPhoneNumberForContactOrContactPerson,
		DeletePhoneNumbers,
		NewEmailAddress,
		UpdateEmailAddress,
		DeleteEmailAddresses,
		RefreshHistoryEntry,
		AddHistoryEntry,
		SetHistoryEntry,
		DeleteHistoryEntries,
		CopyAsLink,
		DeleteLinks
	}

	#endregion

	#region ContactsRequest

	[Route("/Contacts")]
	public class ContactsRequest : IReturn<ContactsResponse>
	{
		public ContactsRequestKinds Kind { get; set; }
		public Guid? Guid { get; set; }
		public Guid? Parent { get; set; }
		public bool? Active { get; set; }
		public bool? IncludePreview { get; set; }
		public bool? IncludeOnlyMilestones { get; set; }
		public bool? CreateNewContactPerson { get; set; }
		public string SearchPattern { get; set; }
		public Guid? PagingGuid { get; set; }
		public int? PagingOffset { get; set; }
		public int? PagingLimit { get; set; }
	}

	#endregion

	#region ContactsResponse

	public class ContactsResponse : ICategoriesResponse
	{
		public List<ContactsCategory> Categories { get; set; }
		public ContactsCategory DefaultCategory { get; set; }
		public ContactsCategory Category { get; set; }
		public List<ContactsSearch> Searches { get; set; }
		public List<CampaignForList> Campaigns { get; set; }
		public List<ContactForList> Contacts { get; set; }
		public ContactForList ContactForList { get; set; }
		public Contact Contact { get; set; }
		public ContactPerson ContactPerson { get; set; }
		public List<ContactPerson> ContactPersons { get; set; }
		public List<Relationship> Relationships { get; set; }
		public List<HistoryMember> History { get; set; }
		public HistoryEntry HistoryEntry { get; set; }
		public HistoryEntryForList HistoryEntryForList { get; set; }
		public List<UserBase> UserValues { get; set; }
		public ContactERPData ERPData { get; set; }
		public List<AddressType> AddressTypes { get; set; }
		public List<Country> Countries { get; set; }
		public Address Address { get; set; }
		public List<PhoneNumberType> PhoneNumberTypes { get; set; }
		public List<Salutation> Salutations { get; set; }
		public List<Title> Titles { get; set; }
		public List<UserBase> AssignedToValues { get; set; }
		public List<string> Departments { get; set; }
		public List<ContactPersonPosition> Positions { get; set; }

		[IgnoreDataMember]
		List<ICategory> ICategoriesResponse.Categories
		{
			get
			{
				return Categories != null ? Categories.ConvertAll<ICategory>(category => category) : null;
			}
		}
	}

	#endregion

	#region ContactsActionsRequest

	[Route("/ContactsActions")]
	public class ContactsActionsRequest : IReturn<ContactsActionsResponse>
	{
		public ContactsActionsRequestKinds Kind { get; set; }
		public List<Guid> Guids { get; set; }
		public Guid? Parent { get; set; }
		public Contact Contact { get; set; }
		public ContactPerson ContactPerson { get; set; }
		public Address Address { get; set; }
		public PhoneNumber PhoneNumber { get; set; }
		public EmailAddress EmailAddress { get; set; }
		public HistoryEntry HistoryEntry { get; set; }
	}

	#endregion

	#region ContactsActionsResponse

	public class ContactsActionsResponse
	{
		public bool Ok { get; set; }
		public string Error { get; set; }
		public string Reason { get; set; }
		public Contact Contact { get; set; }
		public ContactPerson ContactPerson { get; set; }
		public HistoryEntry HistoryEntry { get; set; }
		public List<Guid> ShowForCategories { get; set; }
		public List<Guid> ShowForCategoriesLinks { get; set; }
		public List<Guid> ShowForContacts { get; set; }
		public List<Guid> ShowForContactsAndContactPersons { get; set; }
		/// <summary>
		/// No other actions response has a ShowForProjects list.
		/// </summary>
		public List<Guid> ShowForProjects { get; set; }
	}

	#endregion

	#endregion


	#region Overview

	#region OverviewRequestKinds

	/// <summary>
	/// Reminders is the only member and its value is 0. Every overview request therefore carries
	/// Reminders, whether Kind is set or not, unless some other number is cast in.
	/// </summary>
	public enum OverviewRequestKinds : short
	{
		Reminders
	}
	
	#endregion

	#region OverviewRequest

	[Route("/Overview")]
	public class OverviewRequest : IReturn<OverviewResponse>
	{
		public OverviewRequestKinds Kind { get; set; }
		/// <summary>
		/// These are the same nullable flags as IncludeUnconfirmedAppointments in
		/// AppointmentsRequest and IncludeBirthdays in RemindersRequest and AppointmentsRequest.
		/// </summary>
		public bool? IncludeUnconfirmedAppointments { get; set; }
		public bool? IncludeBirthdays { get; set; }
	}

	#endregion

	#region OverviewResponse

	/// <summary>
	/// Reminders, appointments and tasks arrive in one reply, using the same list item types as
	/// RemindersResponse, AppointmentsResponse and TasksResponse.
	/// </summary>
	public class OverviewResponse
	{
		public List<ReminderForList> Reminders { get; set; }
		public List<AppointmentForList> Appointments { get; set; }
		public List<TaskForList> Tasks { get; set; }
	}

	#endregion

	#endregion


	#region Gateway

	#region EditEmailActions

	/// <summary>
	/// Cancel is fixed at 0, so an EditEmailActionRequest that never sets Kind means Cancel.
	/// </summary>
	public enum EditEmailActions : short
	{
		Cancel = 0,
		Save,
		Send,
		SetEmailAccount,
		ListSignatures,
		SetSignature,
		ListTemplates,
		SetTemplate
	}

	#endregion

	#region EditEmailActionRequest

	[Route("/EditEmailAction")]
	public class EditEmailActionRequest : IReturn<EditEmailActionResponse>
	{
		public EditEmailActions Kind { get; set; }
		/// <summary>
		/// Unlike the read requests, this Guid is not nullable, so a value is always sent.
		/// </summary>
		public Guid Guid { get; set; }
		public EmailAccount EmailAccount { get; set; }
		public EmailSignature Signature { get; set; }
		public EmailTemplate Template { get; set; }
		public List<Recipient> To { get; set; }
		public List<Recipient> Cc { get; set; }
		public List<Recipient> Bcc { get; set; }
		public string Subject { get; set; }
		public string Text { get; set; }
	}

	#endregion

	#region EditEmailActionResponse

	/// <summary>
	/// This reply has Ok but no Error or Reason field. Its other properties are references that
	/// stay null unless the server fills them.
	/// </summary>
	public class EditEmailActionResponse
	{
		public bool Ok { get; set; }
		public string HtmlText { get; set; }
		public List<EmailSignature> Signatures { get; set; }
		public List<EmailTemplate> Templates { get; set; }
	}

	#endregion

	#region ImageRequest

	/// <summary>
	/// Hash is a string key. By name, it takes the Hash that ImageHashResponse returns for a Name,
	/// and the image comes back as a string in ImageResponse.Data.
	/// </summary>
	[Route("/Image")]
	public class ImageRequest : IReturn<ImageResponse>
	{
		public string Hash { get; set; }
	}

	#endregion

	#region ImageResponse

	public class ImageResponse
	{
		public string Data { get; set; }
	}

	#endregion

	#region ImageHashRequest

	[Route("/ImageHash")]
	public class ImageHashRequest : IReturn<ImageHashResponse>
	{
		public string Name { get; set; }
	}

	#endregion

	#region ImageHashResponse

	public class ImageHashResponse
	{
		public string Hash { get; set; }
	}

	#endregion

	#region DeviceRequest

	[Route("/Device")]
	public class DeviceRequest : IReturn<DeviceResponse>
	{
		/// <summary>
		/// Each field is nullable or a string, so any of them can be left unset.
		/// </summary>
		public Platforms? Platform { get; set; }
		public bool? Debug { get; set; }
		public string Id { get; set; }
		public string PushNotificationsToken { get; set; }
		public string Culture { get; set; }
	}

	#endregion

	#region DeviceResponse

	/// <summary>
	/// This reply is empty, so the caller learns only whether the call completed.
	/// </summary>
	public class DeviceResponse
	{
	}

	#endregion

	#endregion


	#region Zip

	#region ZipRequest

	[Route("/Zip")]
	public class ZipRequest : IReturn<ZipResponse>
	{
		/// <summary>
		/// Guid is not nullable, so a value is always sent. The reply lists ZipEntry items.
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
