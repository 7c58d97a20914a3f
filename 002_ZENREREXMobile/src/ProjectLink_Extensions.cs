/*
 * Turns a project link into the list element that displays its linked object. The link's type
 * picks a case. If the link does not yet hold the object, the method fetches it from the server by
 * the linked GUID and stores it on the link, so later calls reuse it without another request. An
 * element is created only when the object is present after that step. A missing type, an empty
 * GUID, a type with no case, or a response without the object all yield null.
 */
using System;
using ZENREREX.Mobile.Elements;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile
{
    public static class ProjectLink_Extensions
    {
        public static Element GetLinkedObjectElement(this ProjectLink link)
        {
            Element element = null;
            // If any of these checks fails, the method makes no server request and returns null.
            if (link.LinkedObjectType != null && link.LinkedObjectGuid != null && link.LinkedObjectGuid != Guid.Empty)
            {
                // Each case follows the same pattern with its own request type, request kind,
                // response property and element class. Adding a linked-object type means adding a
                // case; a type without one leaves element null.
                switch (link.LinkedObjectType)
                {
                    case ProjectLinkedObjectTypes.Appointment:
                        {
                            // The object is fetched only when the link lacks it. If the response
                            // has no object, the property stays null and the next call asks the
                            // server again.
                            if (link.Appointment == null)
                            {
                                // The response is used directly, without await, so Client.Get
                                // hands back the response object itself. The ReminderLinks kind is
                                // also used for opportunities, offers, orders, reminders, tasks
                                // and tickets.
                                var response = Client.Get(new Server.AppointmentsRequest { Kind = AppointmentsRequestKinds.ReminderLinks, Guid = link.LinkedObjectGuid });
                                if (response.AppointmentForList != null)
                                {
                                    link.Appointment = response.AppointmentForList;
                                }
                            }
                            if (link.Appointment != null)
                            {
                                // Appointment, campaign history entry, reminder and ticket
                                // elements keep their default ChangeBackgroundColor; every other
                                // case sets it to false.
                                element = new AppointmentElement(link.Appointment);
                            }
                            break;
                        }
                    case ProjectLinkedObjectTypes.CampaignHistoryEntry:
                        {
                            if (link.CampaignHistoryEntry == null)
                            {
                                // Campaign history entries use their own request kind, and the
                                // result comes back in HistoryEntry, not a ForList property.
                                var response = Client.Get(new Server.CampaignsRequest { Kind = CampaignsRequestKinds.HistoryEntryForHistoryEntriesList, Guid = link.LinkedObjectGuid });
                                if (response.HistoryEntry != null)
                                {
                                    link.CampaignHistoryEntry = response.HistoryEntry;
                                }
                            }
                            if (link.CampaignHistoryEntry != null)
                            {
                                element = new CampaignHistoryEntryElement(link.CampaignHistoryEntry);
                            }
                            break;
                        }
                    case ProjectLinkedObjectTypes.HistoryEntry:
                        {
                            if (link.HistoryEntry == null)
                            {
                                // History entries and messages are the only two cases whose
                                // requests set IncludePreview.
                                var response = Client.Get(new Server.ContactsRequest { IncludePreview = true, Kind = ContactsRequestKinds.HistoryEntryForHistoryEntriesList, Guid = link.LinkedObjectGuid });
                                if (response.HistoryEntryForList != null)
                                {
                                    // The contacts request returns the entry in
                                    // HistoryEntryForList, which is cached on the link for the
                                    // next call.
                                    link.HistoryEntry = response.HistoryEntryForList;
                                }
                            }
                            if (link.HistoryEntry != null)
                            {
                                element = new HistoryEntryElement(link.HistoryEntry) { ChangeBackgroundColor = false };
                            }
                            break;
                        }
                    case ProjectLinkedObjectTypes.Document:
                        {
                            if (link.Document == null)
                            {
                                // Documents use the DocumentForDocumentsList kind, and the result
                                // is read from DocumentForList.
                                var response = Client.Get(new Server.DocumentsRequest { Kind = DocumentsRequestKinds.DocumentForDocumentsList, Guid = link.LinkedObjectGuid });
                                if (response.DocumentForList != null)
                                {
                                    link.Document = response.DocumentForList;
                                }
                            }
                            if (link.Document != null)
                            {
                                element = new DocumentElement(link.Document) { ChangeBackgroundColor = false };
                            }
                            break;
                        }
                    case ProjectLinkedObjectTypes.Message:
                        {
                            if (link.Message == null)
                            {
                                // Messages use the MessagesList kind with the link's GUID and also
                                // request a preview.
                                var response = Client.Get(new Server.MessagesRequest { IncludePreview = true, Kind = MessagesRequestKinds.MessagesList, Guid = link.LinkedObjectGuid });
                                if (response.MessageForList != null)
                                {
                                    link.Message = response.MessageForList;
                                }
                            }
                            if (link.Message != null)
                            {
                                element = new MessageElement(link.Message) { ChangeBackgroundColor = false };
                            }
                            break;
                        }
                    case ProjectLinkedObjectTypes.Opportunity:
                        {
                            if (link.Opportunity == null)
                            {
                                // Opportunities, offers, orders, reminders, tasks and tickets each
                                // send their own request type with the ReminderLinks kind, and
                                // read the matching ForList property.
                                var response = Client.Get(new Server.OpportunitiesRequest { Kind = OpportunitiesRequestKinds.ReminderLinks, Guid = link.LinkedObjectGuid });
                                if (response.OpportunityForList != null)
                                {
                                    link.Opportunity = response.OpportunityForList;
                                }
                            }
                            if (link.Opportunity != null)
                            {
                                element = new OpportunityElement(link.Opportunity) { ChangeBackgroundColor = false };
                            }
                            break;
                        }
                    case ProjectLinkedObjectTypes.Offer:
                        {
                            if (link.Offer == null)
                            {
                                var response = Client.Get(new Server.OffersRequest { Kind = OffersRequestKinds.ReminderLinks, Guid = link.LinkedObjectGuid });
                                if (response.OfferForList != null)
                                {
                                    link.Offer = response.OfferForList;
                                }
                            }
                            if (link.Offer != null)
                            {
                                element = new OfferElement(link.Offer) { ChangeBackgroundColor = false };
                            }
                            break;
                        }
                    case ProjectLinkedObjectTypes.Order:
                        {
                            if (link.Order == null)
                            {
                                // As in the other cases, a response without OrderForList leaves
                                // link.Order null, so no element is built and a later call
                                // retries.
                                var response = Client.Get(new Server.OrdersRequest { Kind = OrdersRequestKinds.ReminderLinks, Guid = link.LinkedObjectGuid });
                                if (response.OrderForList != null)
                                {
                                    link.Order = response.OrderForList;
                                }
                            }
                            if (link.Order != null)
                            {
                                element = new OrderElement(link.Order) { ChangeBackgroundColor = false };
                            }
                            break;
                        }
                    case ProjectLinkedObjectTypes.Reminder:
                        {
                            if (link.Reminder == null)
                            {
                                var response = Client.Get(new Server.RemindersRequest { Kind = RemindersRequestKinds.ReminderLinks, Guid = link.LinkedObjectGuid });
                                if (response.ReminderForList != null)
                                {
                                    link.Reminder = response.ReminderForList;
                                }
                            }
                            if (link.Reminder != null)
                            {
                                // Reminder elements, like ticket and appointment elements, are
                                // created without setting ChangeBackgroundColor.
                                element = new ReminderElement(link.Reminder);
                            }
                            break;
                        }
                    case ProjectLinkedObjectTypes.Task:
                        {
                            if (link.Task == null)
                            {
                                var response = Client.Get(new Server.TasksRequest { Kind = TasksRequestKinds.ReminderLinks, Guid = link.LinkedObjectGuid });
                                if (response.TaskForList != null)
                                {
                                    link.Task = response.TaskForList;
                                }
                            }
                            if (link.Task != null)
                            {
                                element = new TaskElement(link.Task) { ChangeBackgroundColor = false };
                            }
                            break;
                        }
                    case ProjectLinkedObjectTypes.Ticket:
                        {
                            if (link.Ticket == null)
                            {
                                var response = Client.Get(new Server.TicketsRequest { Kind = TicketsRequestKinds.ReminderLinks, Guid = link.LinkedObjectGuid });
                                if (response.TicketForList != null)
                                {
                                    link.Ticket = response.TicketForList;
                                }
                            }
                            if (link.Ticket != null)
                            {
                                element = new TicketElement(link.Ticket);
                            }
                            break;
                        }
                }
            }
            // Stays null on every path where no object was found or the type has no case.
            return element;
        }
    }
}
