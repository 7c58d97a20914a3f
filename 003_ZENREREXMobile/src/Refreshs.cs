/*
 * Keeps one set of process-wide async events for each kind of item the app shows, such as
 * reminders, appointments, contacts, messages, documents and tasks, and raises them through the
 * Invoke methods. Callers that know only an id use a Guid overload of a refresh, which asks the
 * server for the current item and its visibility lists and then passes the reply to the overload
 * that raises the event. Removal events, and events that carry only an id, send no request and
 * pass the ids straight to the handlers. Refresh-style events await only what the last handler
 * returns. The Remove events go through All, so their Invoke methods finish only when every
 * handler has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZENREREX.Mobile.Server;
using Models = ZENREREX.Mobile;

namespace ZENREREX.Mobile
{
	/// <summary>
	/// All events are static, so every subscriber in the process shares them. A handler stays
	/// attached until it unsubscribes, and an instance method's delegate keeps its target object
	/// reachable for as long as it stays attached.
	/// </summary>
	public static class Refreshs
	{
		/// <summary>
		/// Runs the handlers in subscription order, as calling the event does, and awaits them all,
		/// so a list's removals land in the batch its caller has opened.
		/// </summary>
		static Task All<T>(T handlers, Func<T, Task> invoke) where T : Delegate
		{
			// GetInvocationList returns a snapshot array, so a handler added or removed while this
			// batch runs does not change it. Cast restores the typed delegate so invoke can call
			// it with typed arguments. Select is lazy, and Task.WhenAll enumerates it, which calls
			// each handler in turn. For handlers A, B and C, A runs to its first await, then B,
			// then C, and the combined task completes once all three tasks have completed. If any
			// of those tasks faults, awaiting the result rethrows after all of them end. A handler
			// that throws before it returns a Task stops the enumeration, so the handlers after it
			// never run.
			return Task.WhenAll(handlers.GetInvocationList().Cast<T>().Select(invoke));
		}

		/// <summary>
		/// Handlers return Task so they can await their own work. When several handlers are
		/// subscribed, calling the event runs them in subscription order. Each handler runs
		/// synchronously up to its first await. The Task returned to the caller belongs to the last
		/// subscriber, so the Invoke methods of the Remove events await every handler through All.
		/// </summary>
		public delegate Task RefreshReminderEventHandler(Models.Reminder reminder, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons);
		public static event RefreshReminderEventHandler RefreshReminder;
		/// <summary>
		/// Builds a Refresh request that carries this one id, awaits the server's reply and then
		/// forwards the reminder and its visibility lists to the other overload. The request is
		/// sent before the subscriber check, so it goes out even when no handler is attached.
		/// </summary>
		public static async Task InvokeRefreshReminder(Guid reminder)
		{
			// The request takes a list of ids, and here that list holds a single id. No handler
			// runs until this await completes.
			var response = await Client.PostOrGetAsync(new Server.RemindersActionsRequest() { Kind = Server.RemindersActionsRequestKinds.Refresh, Guids = new List<Guid>() { reminder } });
			// ShowInOverview is nullable in the reply, and a missing value is passed on as false.
			// The three other values are forwarded as the reply holds them.
			await InvokeRefreshReminder(response.Reminder, response.ShowInOverview ?? false, response.ShowForUsersAndGroups, response.ShowForContactsAndContactPersons);
		}
		public static async Task InvokeRefreshReminder(Models.Reminder reminder, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
		{
			// Inside its own class an event reads as its delegate, which is null when nothing is
			// subscribed. In that case the method completes without doing anything.
			if (RefreshReminder != null)
			{
				// Calling the multicast delegate runs every handler in subscription order, but the
				// await covers only the task the last handler returns. With two subscribers, the
				// first may still be running when this method returns.
				await RefreshReminder(reminder, showInOverview, showForUsersAndGroups, showForContactsAndContactPersons);
			}
		}

		public delegate Task RemoveReminderEventHandler(Guid reminder);
		public static event RemoveReminderEventHandler RemoveReminder;
		public static async Task InvokeRemoveReminder(Guid reminder)
		{
			if (RemoveReminder != null)
			{
				// Each handler receives the same id. This method completes only after every
				// handler's task has completed, and a fault in any of them surfaces here.
				await All(RemoveReminder, h => h(reminder));
			}
		}

		public delegate Task RefreshAppointmentEventHandler(Models.Appointment appointment, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons, List<Guid> showForResources);
		public static event RefreshAppointmentEventHandler RefreshAppointment;
		/// <summary>
		/// Works like the reminder refresh, with one added list: the reply's ShowForResources.
		/// </summary>
		public static async Task InvokeRefreshAppointment(Guid appointment)
		{
			var response = await Client.PostOrGetAsync(new Server.AppointmentsActionsRequest() { Kind = Server.AppointmentsActionsRequestKinds.Refresh, Guids = new List<Guid>() { appointment } });
			// As with reminders, a null ShowInOverview becomes false before the event is raised.
			await InvokeRefreshAppointment(response.Appointment, response.ShowInOverview ?? false, response.ShowForUsersAndGroups, response.ShowForContactsAndContactPersons, response.ShowForResources);
		}
		public static async Task InvokeRefreshAppointment(Models.Appointment appointment, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons, List<Guid> showForResources)
		{
			if (RefreshAppointment != null)
			{
				// Only the last handler's task is awaited here, unlike the appointment removal
				// below.
				await RefreshAppointment(appointment, showInOverview, showForUsersAndGroups, showForContactsAndContactPersons, showForResources);
			}
		}

		public delegate Task RemoveAppointmentEventHandler(Guid appointment);
		public static event RemoveAppointmentEventHandler RemoveAppointment;
		public static async Task InvokeRemoveAppointment(Guid appointment)
		{
			if (RemoveAppointment != null)
			{
				// Runs every appointment removal handler and waits for all of them through All.
				await All(RemoveAppointment, h => h(appointment));
			}
		}

		public delegate Task RefreshContactsCategoryEventHandler(Models.ContactsCategory category);
		public static event RefreshContactsCategoryEventHandler RefreshContactsCategory;
		public static async Task InvokeRefreshContactsCategory(Guid category)
		{
			// Fetches the category with a GetAsync call of kind GetCategory for the single id. The
			// inner await completes before Category is read and passed to the overload that raises
			// the event.
			await InvokeRefreshContactsCategory((await Client.GetAsync(new ContactsRequest() { Kind = ContactsRequestKinds.GetCategory, Guid = category })).Category);
		}
		public static async Task InvokeRefreshContactsCategory(Models.ContactsCategory category)
		{
			if (RefreshContactsCategory != null)
			{
				// Raised with the fetched category as the reply held it, with no further checks.
				await RefreshContactsCategory(category);
			}
		}

		public delegate Task RefreshContactsCategoryContentsEventHandler(Guid category);
		public static event RefreshContactsCategoryContentsEventHandler RefreshContactsCategoryContents;
		/// <summary>
		/// Sends no server request. Handlers get only the category id and must load whatever
		/// contents they need.
		/// </summary>
		public static async Task InvokeRefreshContactsCategoryContents(Guid category)
		{
			if (RefreshContactsCategoryContents != null)
			{
				await RefreshContactsCategoryContents(category);
			}
		}

		public delegate Task RefreshContactEventHandler(Models.ContactOrContactPerson contactOrContactPerson, List<Guid> showForCategories, List<Guid> showForCategoriesLinks, List<Guid> showForContacts);
		public static event RefreshContactEventHandler RefreshContact;
		/// <summary>
		/// The contact refresh reply can hold either a contact person or a contact, and the branch
		/// below picks which one is raised.
		/// </summary>
		public static async Task InvokeRefreshContact(Guid contactOrContactPerson)
		{
			var response = await Client.PostOrGetAsync(new Server.ContactsActionsRequest() { Kind = Server.ContactsActionsRequestKinds.Refresh, Guids = new List<Guid>() { contactOrContactPerson } });
			// ContactPerson is checked first. When it is null, the reply's Contact field is passed
			// as it stands. Both branches pass the same three visibility lists.
			if (response.ContactPerson != null)
			{
				await InvokeRefreshContact(response.ContactPerson, response.ShowForCategories, response.ShowForCategoriesLinks, response.ShowForContacts);
			}
			else
			{
				await InvokeRefreshContact(response.Contact, response.ShowForCategories, response.ShowForCategoriesLinks, response.ShowForContacts);
			}
		}
		public static async Task InvokeRefreshContact(Models.ContactOrContactPerson contactOrContactPerson, List<Guid> showForCategories, List<Guid> showForCategoriesLinks, List<Guid> showForContacts)
		{
			if (RefreshContact != null)
			{
				// Handlers receive the shared ContactOrContactPerson type, so they cannot tell
				// from the parameter type which branch produced it.
				await RefreshContact(contactOrContactPerson, showForCategories, showForCategoriesLinks, showForContacts);
			}
		}

		public delegate Task RemoveContactFromCategoryEventHandler(Guid contactOrContactPerson, Guid category);
		public static event RemoveContactFromCategoryEventHandler RemoveContactFromCategory;
		/// <summary>
		/// Handlers receive both the item id and the category id, in that order.
		/// </summary>
		public static async Task InvokeRemoveContactFromCategory(Guid contactOrContactPerson, Guid category)
		{
			if (RemoveContactFromCategory != null)
			{
				// Awaits every handler through All, so the call returns only after all of them are
				// done with this pair of ids.
				await All(RemoveContactFromCategory, h => h(contactOrContactPerson, category));
			}
		}

		public delegate Task RemoveContactEventHandler(Guid contactOrContactPerson);
		public static event RemoveContactEventHandler RemoveContact;
		public static async Task InvokeRemoveContact(Guid contactOrContactPerson)
		{
			if (RemoveContact != null)
			{
				// Removal of a contact or contact person, given only its id, awaits every handler.
				await All(RemoveContact, h => h(contactOrContactPerson));
			}
		}

		public delegate Task RefreshHistoryEntryEventHandler(Models.HistoryEntry historyEntry, List<Guid> showForContactsAndContactPersons, List<Guid> showForProjects);
		public static event RefreshHistoryEntryEventHandler RefreshHistoryEntry;
		/// <summary>
		/// The history entry is fetched with a contacts request of kind RefreshHistoryEntry, not
		/// with a request type of its own.
		/// </summary>
		public static async Task InvokeRefreshHistoryEntry(Guid historyEntry)
		{
			var response = await Client.PostOrGetAsync(new Server.ContactsActionsRequest() { Kind = Server.ContactsActionsRequestKinds.RefreshHistoryEntry, Guids = new List<Guid>() { historyEntry } });
			// Forwards the entry together with its contact and project lists.
			await InvokeRefreshHistoryEntry(response.HistoryEntry, response.ShowForContactsAndContactPersons, response.ShowForProjects);
		}
		public static async Task InvokeRefreshHistoryEntry(Models.HistoryEntry historyEntry, List<Guid> showForContactsAndContactPersons, List<Guid> showForProjects)
		{
			if (RefreshHistoryEntry != null)
			{
				await RefreshHistoryEntry(historyEntry, showForContactsAndContactPersons, showForProjects);
			}
		}

		public delegate Task RemoveHistoryEntryEventHandler(Guid historyEntry);
		public static event RemoveHistoryEntryEventHandler RemoveHistoryEntry;
		public static async Task InvokeRemoveHistoryEntry(Guid historyEntry)
		{
			if (RemoveHistoryEntry != null)
			{
				// Awaits every history entry removal handler through All.
				await All(RemoveHistoryEntry, h => h(historyEntry));
			}
		}

		public delegate Task RefreshMessagesCategoryEventHandler(Models.MessagesCategory category);
		public static event RefreshMessagesCategoryEventHandler RefreshMessagesCategory;
		public static async Task InvokeRefreshMessagesCategory(Guid category)
		{
			// Uses the same GetCategory fetch pattern as the contacts category, but with a
			// messages request.
			await InvokeRefreshMessagesCategory((await Client.GetAsync(new MessagesRequest() { Kind = MessagesRequestKinds.GetCategory, Guid = category })).Category);
		}
		public static async Task InvokeRefreshMessagesCategory(Models.MessagesCategory category)
		{
			if (RefreshMessagesCategory != null)
			{
				await RefreshMessagesCategory(category);
			}
		}

		public delegate Task RefreshMessagesCategoryContentsEventHandler(Guid category);
		public static event RefreshMessagesCategoryContentsEventHandler RefreshMessagesCategoryContents;
		/// <summary>
		/// Sends no server request, so the handlers receive only the category id.
		/// </summary>
		public static async Task InvokeRefreshMessagesCategoryContents(Guid category)
		{
			if (RefreshMessagesCategoryContents != null)
			{
				await RefreshMessagesCategoryContents(category);
			}
		}

		public delegate Task RecountMessagesCategoryEventHandler(Models.MessagesCategory category);
		public static event RecountMessagesCategoryEventHandler RecountMessagesCategory;
		/// <summary>
		/// Sends the same GetCategory request as the messages category refresh, but raises
		/// RecountMessagesCategory. The two events have separate subscribers, so a recount does not
		/// reach refresh handlers and a refresh does not reach recount handlers.
		/// </summary>
		public static async Task InvokeRecountMessagesCategory(Guid category)
		{
			await InvokeRecountMessagesCategory((await Client.GetAsync(new MessagesRequest() { Kind = MessagesRequestKinds.GetCategory, Guid = category })).Category);
		}
		public static async Task InvokeRecountMessagesCategory(Models.MessagesCategory category)
		{
			if (RecountMessagesCategory != null)
			{
				await RecountMessagesCategory(category);
			}
		}

		public delegate Task RefreshMessageEventHandler(Models.Message message, List<Guid> showForCategories, List<Guid> showForContactsAndContactPersons);
		public static event RefreshMessageEventHandler RefreshMessage;
		public static async Task InvokeRefreshMessage(Guid message)
		{
			// Refreshes a message through a messages request of kind Refresh, carrying this one
			// id.
			var response = await Client.PostOrGetAsync(new Server.MessagesActionsRequest() { Kind = Server.MessagesActionsRequestKinds.Refresh, Guids = new List<Guid>() { message } });
			await InvokeRefreshMessage(response.Message, response.ShowForCategories, response.ShowForContactsAndContactPersons);
		}
		public static async Task InvokeRefreshMessage(Models.Message message, List<Guid> showForCategories, List<Guid> showForContactsAndContactPersons)
		{
			if (RefreshMessage != null)
			{
				await RefreshMessage(message, showForCategories, showForContactsAndContactPersons);
			}
		}

		public delegate Task MessageMarkedAsReadEventHandler(Guid message);
		public static event MessageMarkedAsReadEventHandler MessageMarkedAsRead;
		/// <summary>
		/// Sends no server request. Like the other events that are not removals, it awaits only the
		/// last handler's task and does not go through All.
		/// </summary>
		public static async Task InvokeMessageMarkedAsRead(Guid message)
		{
			if (MessageMarkedAsRead != null)
			{
				await MessageMarkedAsRead(message);
			}
		}

		public delegate Task MessageMarkedAsUnreadEventHandler(Guid message);
		public static event MessageMarkedAsUnreadEventHandler MessageMarkedAsUnread;
		/// <summary>
		/// Mirrors the read case with the unread event. It also awaits only the last handler's
		/// task.
		/// </summary>
		public static async Task InvokeMessageMarkedAsUnread(Guid message)
		{
			if (MessageMarkedAsUnread != null)
			{
				await MessageMarkedAsUnread(message);
			}
		}

		public delegate Task AddMessageToCategoryEventHandler(Models.MessageBase message, Guid category);
		public static event AddMessageToCategoryEventHandler AddMessageToCategory;
		public static async Task InvokeAddMessageToCategory(Guid message, Guid category)
		{
			// Asks for the message in its list form with IncludePreview set, then raises the event
			// with that message and the category id passed in by the caller. The event is raised
			// only after the fetch completes.
			await InvokeAddMessageToCategory((await Client.GetAsync(new MessagesRequest() { Kind = MessagesRequestKinds.GetMessageForList, Guid = message, IncludePreview = true })).MessageForList, category);
		}
		public static async Task InvokeAddMessageToCategory(Models.MessageBase message, Guid category)
		{
			if (AddMessageToCategory != null)
			{
				await AddMessageToCategory(message, category);
			}
		}

		public delegate Task RemoveMessageFromCategoryEventHandler(Guid message, Guid category);
		public static event RemoveMessageFromCategoryEventHandler RemoveMessageFromCategory;
		public static async Task InvokeRemoveMessageFromCategory(Guid message, Guid category)
		{
			if (RemoveMessageFromCategory != null)
			{
				// The message and category ids reach every handler in subscription order, and all
				// of them are awaited.
				await All(RemoveMessageFromCategory, h => h(message, category));
			}
		}

		public delegate Task RemoveMessageEventHandler(Guid message);
		public static event RemoveMessageEventHandler RemoveMessage;
		public static async Task InvokeRemoveMessage(Guid message)
		{
			if (RemoveMessage != null)
			{
				// Removes a whole message by id and awaits every handler.
				await All(RemoveMessage, h => h(message));
			}
		}

		public delegate Task RemoveMessageAttachmentEventHandler(Guid attachment);
		public static event RemoveMessageAttachmentEventHandler RemoveMessageAttachment;
		public static async Task InvokeRemoveMessageAttachment(Guid attachment)
		{
			if (RemoveMessageAttachment != null)
			{
				// Attachment removal passes only the attachment id and awaits every handler
				// through All.
				await All(RemoveMessageAttachment, h => h(attachment));
			}
		}

		public delegate Task RemoveMessageAnnotationEventHandler(Guid annotation);
		public static event RemoveMessageAnnotationEventHandler RemoveMessageAnnotation;
		public static async Task InvokeRemoveMessageAnnotation(Guid annotation)
		{
			if (RemoveMessageAnnotation != null)
			{
				// Annotation removal follows the same pattern and awaits every handler.
				await All(RemoveMessageAnnotation, h => h(annotation));
			}
		}

		public delegate Task RefreshDocumentsCategoryEventHandler(Models.DocumentsCategory category);
		public static event RefreshDocumentsCategoryEventHandler RefreshDocumentsCategory;
		public static async Task InvokeRefreshDocumentsCategory(Guid category)
		{
			// Fetches the documents category with the same GetCategory pattern used for the
			// contacts and messages categories.
			await InvokeRefreshDocumentsCategory((await Client.GetAsync(new DocumentsRequest() { Kind = DocumentsRequestKinds.GetCategory, Guid = category })).Category);
		}
		public static async Task InvokeRefreshDocumentsCategory(Models.DocumentsCategory category)
		{
			if (RefreshDocumentsCategory != null)
			{
				await RefreshDocumentsCategory(category);
			}
		}

		public delegate Task RefreshDocumentsCategoryContentsEventHandler(Guid category);
		public static event RefreshDocumentsCategoryContentsEventHandler RefreshDocumentsCategoryContents;
		/// <summary>
		/// Sends no server request, so handlers get only the documents category id.
		/// </summary>
		public static async Task InvokeRefreshDocumentsCategoryContents(Guid category)
		{
			if (RefreshDocumentsCategoryContents != null)
			{
				await RefreshDocumentsCategoryContents(category);
			}
		}

		public delegate Task RefreshDocumentEventHandler(Models.Document document, List<Guid> showForContactsAndContactPersons, List<Guid> showForCategories);
		public static event RefreshDocumentEventHandler RefreshDocument;
		public static async Task InvokeRefreshDocument(Guid document)
		{
			// Refreshes a document through a documents request of kind Refresh, then forwards the
			// document with its contact and category lists in that order.
			var response = await Client.PostOrGetAsync(new Server.DocumentsActionsRequest() { Kind = Server.DocumentsActionsRequestKinds.Refresh, Guids = new List<Guid>() { document } });
			await InvokeRefreshDocument(response.Document, response.ShowForContactsAndContactPersons, response.ShowForCategories);
		}
		public static async Task InvokeRefreshDocument(Models.Document document, List<Guid> showForContactsAndContactPersons, List<Guid> showForCategories)
		{
			if (RefreshDocument != null)
			{
				await RefreshDocument(document, showForContactsAndContactPersons, showForCategories);
			}
		}

		public delegate Task RemoveDocumentFromCategoryEventHandler(Guid document, Guid category);
		public static event RemoveDocumentFromCategoryEventHandler RemoveDocumentFromCategory;
		public static async Task InvokeRemoveDocumentFromCategory(Guid document, Guid category)
		{
			if (RemoveDocumentFromCategory != null)
			{
				// Awaits every handler for the document and category pair.
				await All(RemoveDocumentFromCategory, h => h(document, category));
			}
		}

		public delegate Task RemoveDocumentEventHandler(Guid document);
		public static event RemoveDocumentEventHandler RemoveDocument;
		public static async Task InvokeRemoveDocument(Guid document)
		{
			if (RemoveDocument != null)
			{
				// Document removal by id awaits every handler.
				await All(RemoveDocument, h => h(document));
			}
		}

		public delegate Task RefreshTasksCategoryEventHandler(Models.TasksCategory category);
		public static event RefreshTasksCategoryEventHandler RefreshTasksCategory;
		public static async Task InvokeRefreshTasksCategory(Guid category)
		{
			// Fetches the tasks category with the same GetCategory pattern as the other
			// categories.
			await InvokeRefreshTasksCategory((await Client.GetAsync(new TasksRequest() { Kind = TasksRequestKinds.GetCategory, Guid = category })).Category);
		}
		public static async Task InvokeRefreshTasksCategory(Models.TasksCategory category)
		{
			if (RefreshTasksCategory != null)
			{
				await RefreshTasksCategory(category);
			}
		}

		public delegate Task RefreshTasksCategoryContentsEventHandler(Guid category);
		public static event RefreshTasksCategoryContentsEventHandler RefreshTasksCategoryContents;
		/// <summary>
		/// Sends no server request, so handlers get only the tasks category id.
		/// </summary>
		public static async Task InvokeRefreshTasksCategoryContents(Guid category)
		{
			if (RefreshTasksCategoryContents != null)
			{
				await RefreshTasksCategoryContents(category);
			}
		}

		/// <summary>
		/// Complete.Task is the app's task item, not System.Threading.Tasks.Task. The full name keeps
		/// the two types apart in this file.
		/// </summary>
		public delegate Task RefreshTaskEventHandler(Complete.Task task, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons, List<Guid> showForCategories);
		public static event RefreshTaskEventHandler RefreshTask;
		public static async Task InvokeRefreshTask(Guid task)
		{
			// Refreshes the task item through a tasks request of kind Refresh for the single id.
			var response = await Client.PostOrGetAsync(new Server.TasksActionsRequest() { Kind = Server.TasksActionsRequestKinds.Refresh, Guids = new List<Guid>() { task } });
			// A null ShowInOverview becomes false. The reply's Task field is the app's task item,
			// matching the delegate's Complete.Task parameter.
			await InvokeRefreshTask(response.Task, response.ShowInOverview ?? false, response.ShowForUsersAndGroups, response.ShowForContactsAndContactPersons, response.ShowForCategories);
		}
		public static async Task InvokeRefreshTask(Complete.Task task, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons, List<Guid> showForCategories)
		{
			if (RefreshTask != null)
			{
				await RefreshTask(task, showInOverview, showForUsersAndGroups, showForContactsAndContactPersons, showForCategories);
			}
		}

		public delegate Task RemoveTaskFromCategoryEventHandler(Guid task, Guid category);
		public static event RemoveTaskFromCategoryEventHandler RemoveTaskFromCategory;
		public static async Task InvokeRemoveTaskFromCategory(Guid task, Guid category)
		{
			if (RemoveTaskFromCategory != null)
			{
				// Awaits every handler for the task and category pair through All.
				await All(RemoveTaskFromCategory, h => h(task, category));
			}
		}

		public delegate Task RemoveTaskEventHandler(Guid task);
		public static event RemoveTaskEventHandler RemoveTask;
		public static async Task InvokeRemoveTask(Guid task)
		{
			if (RemoveTask != null)
			{
				// Task removal by id awaits every handler.
				await All(RemoveTask, h => h(task));
			}
		}

		public delegate Task RefreshOpportunityEventHandler(Models.Opportunity opportunity, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons);
		public static event RefreshOpportunityEventHandler RefreshOpportunity;
		public static async Task InvokeRefreshOpportunity(Guid opportunity)
		{
			// The opportunity reply carries no ShowInOverview value. Only the item and two
			// visibility lists are forwarded.
			var response = await Client.PostOrGetAsync(new Server.OpportunitiesActionsRequest() { Kind = Server.OpportunitiesActionsRequestKinds.Refresh, Guids = new List<Guid>() { opportunity } });
			await InvokeRefreshOpportunity(response.Opportunity, response.ShowForUsersAndGroups, response.ShowForContactsAndContactPersons);
		}
		public static async Task InvokeRefreshOpportunity(Models.Opportunity opportunity, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
		{
			if (RefreshOpportunity != null)
			{
				await RefreshOpportunity(opportunity, showForUsersAndGroups, showForContactsAndContactPersons);
			}
		}

		public delegate Task RemoveOpportunityEventHandler(Guid opportunity);
		public static event RemoveOpportunityEventHandler RemoveOpportunity;
		public static async Task InvokeRemoveOpportunity(Guid opportunity)
		{
			if (RemoveOpportunity != null)
			{
				// Opportunity removal awaits every handler.
				await All(RemoveOpportunity, h => h(opportunity));
			}
		}

		public delegate Task RefreshOfferEventHandler(Models.Offer offer, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons);
		public static event RefreshOfferEventHandler RefreshOffer;
		public static async Task InvokeRefreshOffer(Guid offer)
		{
			// Same shape as the opportunity refresh, using an offers request.
			var response = await Client.PostOrGetAsync(new Server.OffersActionsRequest() { Kind = Server.OffersActionsRequestKinds.Refresh, Guids = new List<Guid>() { offer } });
			await InvokeRefreshOffer(response.Offer, response.ShowForUsersAndGroups, response.ShowForContactsAndContactPersons);
		}
		public static async Task InvokeRefreshOffer(Models.Offer offer, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
		{
			if (RefreshOffer != null)
			{
				await RefreshOffer(offer, showForUsersAndGroups, showForContactsAndContactPersons);
			}
		}

		public delegate Task RemoveOfferEventHandler(Guid offer);
		public static event RemoveOfferEventHandler RemoveOffer;
		public static async Task InvokeRemoveOffer(Guid offer)
		{
			if (RemoveOffer != null)
			{
				// Offer removal awaits every handler.
				await All(RemoveOffer, h => h(offer));
			}
		}

		public delegate Task RefreshOrderEventHandler(Models.Order order, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons);
		public static event RefreshOrderEventHandler RefreshOrder;
		public static async Task InvokeRefreshOrder(Guid order)
		{
			// Same shape as the opportunity refresh, using an orders request.
			var response = await Client.PostOrGetAsync(new Server.OrdersActionsRequest() { Kind = Server.OrdersActionsRequestKinds.Refresh, Guids = new List<Guid>() { order } });
			await InvokeRefreshOrder(response.Order, response.ShowForUsersAndGroups, response.ShowForContactsAndContactPersons);
		}
		public static async Task InvokeRefreshOrder(Models.Order order, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
		{
			if (RefreshOrder != null)
			{
				await RefreshOrder(order, showForUsersAndGroups, showForContactsAndContactPersons);
			}
		}

		public delegate Task RemoveOrderEventHandler(Guid order);
		public static event RemoveOrderEventHandler RemoveOrder;
		public static async Task InvokeRemoveOrder(Guid order)
		{
			if (RemoveOrder != null)
			{
				// Order removal awaits every handler.
				await All(RemoveOrder, h => h(order));
			}
		}

		public delegate Task RefreshProjectEventHandler(Models.Project project, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons);
		public static event RefreshProjectEventHandler RefreshProject;
		public static async Task InvokeRefreshProject(Guid project)
		{
			// Same shape as the opportunity refresh, using a projects request.
			var response = await Client.PostOrGetAsync(new Server.ProjectsActionsRequest() { Kind = Server.ProjectsActionsRequestKinds.Refresh, Guids = new List<Guid>() { project } });
			await InvokeRefreshProject(response.Project, response.ShowForUsersAndGroups, response.ShowForContactsAndContactPersons);
		}
		public static async Task InvokeRefreshProject(Models.Project project, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
		{
			if (RefreshProject != null)
			{
				await RefreshProject(project, showForUsersAndGroups, showForContactsAndContactPersons);
			}
		}

		public delegate Task RemoveProjectEventHandler(Guid project);
		public static event RemoveProjectEventHandler RemoveProject;
		public static async Task InvokeRemoveProject(Guid project)
		{
			if (RemoveProject != null)
			{
				// Project removal awaits every handler.
				await All(RemoveProject, h => h(project));
			}
		}

		public delegate Task RefreshTicketEventHandler(Models.Ticket ticket, List<Guid> showForUsersAndGroups, List<Guid> showForContacts);
		public static event RefreshTicketEventHandler RefreshTicket;
		public static async Task InvokeRefreshTicket(Guid ticket)
		{
			var response = await Client.PostOrGetAsync(new Server.TicketsActionsRequest() { Kind = Server.TicketsActionsRequestKinds.Refresh, Guids = new List<Guid>() { ticket } });
			// The ticket reply exposes ShowForContacts rather than the combined
			// contacts-and-contact-persons list that the other kinds forward. Handlers therefore
			// receive that narrower list as their third argument.
			await InvokeRefreshTicket(response.Ticket, response.ShowForUsersAndGroups, response.ShowForContacts);
		}
		public static async Task InvokeRefreshTicket(Models.Ticket ticket, List<Guid> showForUsersAndGroups, List<Guid> showForContacts)
		{
			if (RefreshTicket != null)
			{
				await RefreshTicket(ticket, showForUsersAndGroups, showForContacts);
			}
		}

		public delegate Task RemoveTicketEventHandler(Guid ticket);
		public static event RemoveTicketEventHandler RemoveTicket;
		public static async Task InvokeRemoveTicket(Guid ticket)
		{
			if (RemoveTicket != null)
			{
				// Ticket removal awaits every handler.
				await All(RemoveTicket, h => h(ticket));
			}
		}

		public delegate Task RefreshCampaignEventHandler(Models.Campaign campaign, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons);
		public static event RefreshCampaignEventHandler RefreshCampaign;
		public static async Task InvokeRefreshCampaign(Guid campaign)
		{
			// Same shape as the opportunity refresh, using a campaigns request.
			var response = await Client.PostOrGetAsync(new Server.CampaignsActionsRequest() { Kind = Server.CampaignsActionsRequestKinds.Refresh, Guids = new List<Guid>() { campaign } });
			await InvokeRefreshCampaign(response.Campaign, response.ShowForUsersAndGroups, response.ShowForContactsAndContactPersons);
		}
		public static async Task InvokeRefreshCampaign(Models.Campaign campaign, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
		{
			if (RefreshCampaign != null)
			{
				await RefreshCampaign(campaign, showForUsersAndGroups, showForContactsAndContactPersons);
			}
		}

		public delegate Task RemoveCampaignEventHandler(Guid campaign);
		public static event RemoveCampaignEventHandler RemoveCampaign;
		public static async Task InvokeRemoveCampaign(Guid campaign)
		{
			if (RemoveCampaign != null)
			{
				// Campaign removal awaits every handler through All, like the other Remove events.
				await All(RemoveCampaign, h => h(campaign));
			}
		}
	}
}
