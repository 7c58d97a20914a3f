/*
 * Ties an appointment to one linked record by its type and Guid, and keeps the matching list
 * object for display. Each new link gets a new Guid. The typed display properties are excluded
 * from difference checks, so changes to them are not reported.
 */
using System;
using System.Threading.Tasks;

using ZENREREX.Core;

namespace ZENREREX.Mobile
{
	public partial class AppointmentLink : ObjectBase
	{
		/// <summary>
		/// Every link starts with its own new Guid, which the linking constructor also gets through
		/// this().
		/// </summary>
		public AppointmentLink() : base()
		{
			Guid = System.Guid.NewGuid();
		}

		/// <summary>
		/// linkedObject must not be null, since its Type and Guid are read first. Only the property
		/// matching the object's runtime class is filled; the others stay null.
		/// </summary>
		public AppointmentLink(IAppointmentLinkedObject linkedObject) : this()
		{
			LinkedObjectType = linkedObject.Type;
			LinkedObjectGuid = linkedObject.Guid;
			
			if (linkedObject is CampaignForList)
				Campaign = (CampaignForList)linkedObject;
			if (linkedObject is HistoryEntryForList)
				HistoryEntry = (HistoryEntryForList)linkedObject;
			if (linkedObject is DocumentForList)
				Document = (DocumentForList)linkedObject;
			if (linkedObject is MessageForList)
				Message = (MessageForList)linkedObject;
			if (linkedObject is OpportunityForList)
				Opportunity = (OpportunityForList)linkedObject;
			if (linkedObject is OfferForList)
				Offer = (OfferForList)linkedObject;
			if (linkedObject is OrderForList)
				Order = (OrderForList)linkedObject;
			if (linkedObject is ProjectForList)
				Project = (ProjectForList)linkedObject;
			if (linkedObject is TaskForList)
				Task = (TaskForList)linkedObject;
			if (linkedObject is TicketForList)
				Ticket = (TicketForList)linkedObject;
		}
		
		/// <summary>
		/// Not serialized; set by Appointment.LinkSubEntries after loading.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember()]
		public Appointment Appointment { get; set; }
	
		public AppointmentLinkedObjectTypes? LinkedObjectType { get; set; }

		public Guid? LinkedObjectGuid { get; set; }

		[IgnoreDifference()]
		public CampaignForList Campaign { get; set; }
		
		[IgnoreDifference()]
		public HistoryEntryForList HistoryEntry { get; set; }

		[IgnoreDifference()]
		public DocumentForList Document { get; set; }

		[IgnoreDifference()]
		public MessageForList Message { get; set; }

		[IgnoreDifference()]
		public OpportunityForList Opportunity { get; set; }

		[IgnoreDifference()]
		public OfferForList Offer { get; set; }

		[IgnoreDifference()]
		public OrderForList Order { get; set; }

		[IgnoreDifference()]
		public ProjectForList Project { get; set; }

		[IgnoreDifference()]
		public TaskForList Task { get; set; }

		[IgnoreDifference()]
		public TicketForList Ticket { get; set; }
	}
}
