/*
 * Turns a task link into a UI element for the object it points to. The linked object is fetched
 * from the server only when the link does not hold it yet, and the result is stored on the link so
 * later calls reuse it without another request. The method switches on LinkedObjectType. Each case
 * sends a ForView request carrying the link's Guid, keeps a non-null result, and wraps the cached
 * object in the matching element type. The result is null when the type or Guid is missing, when
 * the server returns no object, or when the type has no case.
 */
using System;
using System.IO.Compression;

using Android.Views;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Server;
using ZENREREX.Mobile.Lists;


namespace ZENREREX.Mobile
{
	public static class TaskLink_Extensions
	{
		/// <summary>
		/// Client.Get is called without await, so the caller waits for any needed server round trip
		/// before this returns.
		/// </summary>
		public static Element GetLinkedObjectElement (this TaskLink link)
		{
			// Stays null unless a case below finds or fetches an object, so every failure path
			// returns null.
			Element linkedObjectElement = null;

			// A Guid.Empty is treated the same as no link at all, so no request is sent for it.
			if (link.LinkedObjectType != null && link.LinkedObjectGuid != null && link.LinkedObjectGuid != Guid.Empty) {
				switch (link.LinkedObjectType) {
				case TaskLinkedObjectTypes.Appointment:
					// Cache check: a second call on the same link skips the request and only
					// builds a fresh element from the stored object.
					if (link.Appointment == null) {
						AppointmentsResponse response = Client.Get (new AppointmentsRequest () {
							Kind = AppointmentsRequestKinds.ForView,
							Guid = link.LinkedObjectGuid
						});
						// Without a result the link stays empty, so the next call tries the server
						// again.
						if (response.AppointmentForList != null) {
							link.Appointment = response.AppointmentForList;
						}
					}
					if (link.Appointment != null) {
						// Campaign, contact, project and ticket elements below are built without
						// setting ChangeBackgroundColor, so they keep that element's default.
						linkedObjectElement = new Elements.AppointmentElement (link.Appointment) { ChangeBackgroundColor = false };
					}
					break;
				case TaskLinkedObjectTypes.Campaign:
					if (link.Campaign == null) {
						CampaignsResponse response = Client.Get (new CampaignsRequest () {
							Kind = CampaignsRequestKinds.ForView,
							Guid = link.LinkedObjectGuid
						});
						if (response.CampaignForList != null) {
							link.Campaign = response.CampaignForList;
						}
					}
					if (link.Campaign != null) {
						linkedObjectElement = new Elements.CampaignElement (link.Campaign);
					}
					break;
				case TaskLinkedObjectTypes.ContactOrContactPerson:
					if (link.ContactOrContactPerson == null) {
						ContactsResponse response = Client.Get (new ContactsRequest () {
							Kind = ContactsRequestKinds.ContactManagementForView,
							Guid = link.LinkedObjectGuid
						});
						if (response.ContactForList != null) {
							link.ContactOrContactPerson = response.ContactForList;
						}
					}
					if (link.ContactOrContactPerson != null) {
						linkedObjectElement = new Elements.ContactOrContactPersonElement (link.ContactOrContactPerson);
					}
					break;
				case TaskLinkedObjectTypes.HistoryEntry:
					if (link.HistoryEntry == null) {
						// History entries have no request type of their own here; they are fetched
						// through a contacts request whose kind selects a single history entry,
						// with a preview included.
						ContactsResponse response = Client.Get (new ContactsRequest () {
							Kind = ContactsRequestKinds.HistoryEntryForView,
							Guid = link.LinkedObjectGuid,
							IncludePreview = true,
						});
						if (response.HistoryEntryForList != null) {
							link.HistoryEntry = response.HistoryEntryForList;
						}
					}
					if (link.HistoryEntry != null) {
						linkedObjectElement = new Elements.HistoryEntryElement (link.HistoryEntry) { ChangeBackgroundColor = false };
					}
					break;
				case TaskLinkedObjectTypes.Document:
					if (link.Document == null) {
						DocumentsResponse response = Client.Get (new DocumentsRequest () {
							Kind = DocumentsRequestKinds.ForView,
							Guid = link.LinkedObjectGuid
						});
						if (response.DocumentForList != null) {
							link.Document = response.DocumentForList;
						}
					}
					if (link.Document != null) {
						linkedObjectElement = new Elements.DocumentElement (link.Document) { ChangeBackgroundColor = false };
					}
					break;
				case TaskLinkedObjectTypes.Message:
					if (link.Message == null) {
						// As with history entries, messages are requested with a preview included.
						MessagesResponse response = Client.Get (new MessagesRequest () {
							Kind = MessagesRequestKinds.ForView,
							Guid = link.LinkedObjectGuid,
							IncludePreview = true,
						});
						if (response.MessageForList != null) {
							link.Message = response.MessageForList;
						}
					}
					if (link.Message != null) {
						linkedObjectElement = new Elements.MessageElement (link.Message) { ChangeBackgroundColor = false };
					}
					break;
				case TaskLinkedObjectTypes.Opportunity:
					if (link.Opportunity == null) {
						OpportunitiesResponse response = Client.Get (new OpportunitiesRequest () {
							Kind = OpportunitiesRequestKinds.ForView,
							Guid = link.LinkedObjectGuid
						});
						if (response.OpportunityForList != null) {
							link.Opportunity = response.OpportunityForList;
						}
					}
					if (link.Opportunity != null) {
						linkedObjectElement = new Elements.OpportunityElement (link.Opportunity) { ChangeBackgroundColor = false };
					}
					break;
				case TaskLinkedObjectTypes.Offer:
					if (link.Offer == null) {
						OffersResponse response = Client.Get (new OffersRequest () {
							Kind = OffersRequestKinds.ForView,
							Guid = link.LinkedObjectGuid
						});
						if (response.OfferForList != null) {
							link.Offer = response.OfferForList;
						}
					}
					if (link.Offer != null) {
						linkedObjectElement = new Elements.OfferElement (link.Offer) { ChangeBackgroundColor = false };
					}
					break;
				case TaskLinkedObjectTypes.Order:
					if (link.Order == null) {
						OrdersResponse response = Client.Get (new OrdersRequest () {
							Kind = OrdersRequestKinds.ForView,
							Guid = link.LinkedObjectGuid
						});
						if (response.OrderForList != null) {
							link.Order = response.OrderForList;
						}
					}
					if (link.Order != null) {
						linkedObjectElement = new Elements.OrderElement (link.Order) { ChangeBackgroundColor = false };
					}
					break;
				case TaskLinkedObjectTypes.Project:
					if (link.Project == null) {
						ProjectsResponse response = Client.Get (new ProjectsRequest () {
							Kind = ProjectsRequestKinds.ForView,
							Guid = link.LinkedObjectGuid
						});
						if (response.ProjectForList != null) {
							link.Project = response.ProjectForList;
						}
					}
					if (link.Project != null) {
						linkedObjectElement = new Elements.ProjectElement (link.Project);
					}
					break;
				case TaskLinkedObjectTypes.Ticket:
					if (link.Ticket == null) {
						TicketsResponse response = Client.Get (new TicketsRequest () {
							Kind = TicketsRequestKinds.ForView,
							Guid = link.LinkedObjectGuid
						});
						if (response.TicketForList != null) {
							link.Ticket = response.TicketForList;
						}
					}
					if (link.Ticket != null) {
						linkedObjectElement = new Elements.TicketElement (link.Ticket);
					}
					break;
				}
			}

			// Null here means the caller has nothing to show for this link.
			return linkedObjectElement;
		}
	}
}
