/*
 * Models mobile tasks and the batch actions on them. Complete.Task carries the full task data, and
 * its New overloads reduce a category, text and linked objects to one call of the static NewTask
 * hook. TaskBase holds the shared fields and serves as a linked object of reminders, appointments
 * and projects. It turns each single-task action into a one-element Tasks list. Tasks sends one
 * server request per action with its members' Guids, and once the response is Ok it asks Refreshs
 * to refresh, remove or re-file each task. TaskLink ties a task to one linked object of a known
 * list type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile.Complete
	{
	public class Task : TaskBase
		{
		public delegate System.Threading.Tasks.Task NewTaskEventHandler(TasksCategory category, string text, List<ITaskLinkedObject> linkedObjects);
		/// <summary>
		/// NewTask is a plain static delegate field, not an event. Any assignment replaces the
		/// previous handler, and New does nothing while it is null.
		/// </summary>
		public static NewTaskEventHandler NewTask;

		[IgnoreDifference]
		public TasksCategory Category {get; set;}

		[Association]
		public UserBase AssignedTo {get; set;}

		[Association]
		public UserBase CreatedBy {get; set;}

		public TaskProcessingStates? ProcessingState {get; set;}

		[Association]
		public UserBase ProcessedBy {get; set;}

		public string RecurrenceRules {get; set;}

		public string Notes {get; set;}
 
		public List<TaskLink> Links {get; set;}

		/// <summary>
		/// This property is computed from RecurrenceRules by Client.GenerateRecurrenceRulesString
		/// on each read. It is marked IgnoreDataMember so data contract serialization skips it.
		/// </summary>
		[IgnoreDataMember]
		public string RecurrenceRulesString
			{
			get
				{
				return Client.GenerateRecurrenceRulesString(RecurrenceRules);
				}
			}

		/// <summary>
		/// Points each TaskLink back at this task. TaskLink.Task is marked IgnoreDataMember and is
		/// not serialized, so links built from serialized data need this call to get their owner. A
		/// null Links list is skipped.
		/// </summary>
		public void LinkSubEntries()
			{
			if (Links != null)
				{
				foreach (TaskLink tasLink in Links)
					{
					tasLink.Task = this;
					}
				}
			}

		/// <summary>
		/// Every overload ends in New(category, text, linkedObjects) and passes null for each
		/// argument it does not take. The (List&lt;ITaskLinkedObject&gt;) cast on null is what
		/// selects that overload over the ITaskLinkedObject ones.
		/// </summary>
		public static async System.Threading.Tasks.Task New()
			{
			await New(null, null, (List<ITaskLinkedObject>)null);
			}

		public static async System.Threading.Tasks.Task New(TasksCategory category)
			{
			await New(category, null, (List<ITaskLinkedObject>)null);
			}

		public static async System.Threading.Tasks.Task New(string text)
			{
			await New(null, text, (List<ITaskLinkedObject>)null);
			}

		public static async System.Threading.Tasks.Task New(TasksCategory category, string text)
			{
			await New(category, text, (List<ITaskLinkedObject>)null);
			}

		/// <summary>
		/// A single linked object is wrapped in a one-element list. A null object becomes a null
		/// list, not a list holding null.
		/// </summary>
		public static async System.Threading.Tasks.Task New(ITaskLinkedObject linkedObject)
			{
			List<ITaskLinkedObject> linkedObjects;
			if (linkedObject == null)
				linkedObjects = null;
			else
				{
				linkedObjects = new List<ITaskLinkedObject>();
				linkedObjects.Add(linkedObject);
				}
			await New(null, null, linkedObjects);
			}

		public static async System.Threading.Tasks.Task New(TasksCategory category, ITaskLinkedObject linkedObject)
			{
			List<ITaskLinkedObject> linkedObjects;
			if (linkedObject == null)
				linkedObjects = null;
			else
				{
				linkedObjects = new List<ITaskLinkedObject>();
				linkedObjects.Add(linkedObject);
				}
			await New(category, null, linkedObjects);
			}

		public static async System.Threading.Tasks.Task New(List<ITaskLinkedObject> linkedObjects)
			{
			await New(null, null, linkedObjects);
			}

		public static async System.Threading.Tasks.Task New(TasksCategory category, List<ITaskLinkedObject> linkedObjects)
			{
			await New(category, null, linkedObjects);
			}

		public static async System.Threading.Tasks.Task New(string text, ITaskLinkedObject linkedObject)
			{
			List<ITaskLinkedObject> linkedObjects;
			if (linkedObject == null)
				linkedObjects = null;
			else
				{
				linkedObjects = new List<ITaskLinkedObject>();
				linkedObjects.Add(linkedObject);
				}
			await New(null, text, linkedObjects);
			}

		public static async System.Threading.Tasks.Task New(TasksCategory category, string text, ITaskLinkedObject linkedObject)
			{
			List<ITaskLinkedObject> linkedObjects;
			if (linkedObject == null)
				linkedObjects = null;
			else
				{
				linkedObjects = new List<ITaskLinkedObject>();
				linkedObjects.Add(linkedObject);
				}
			await New(category, text, linkedObjects);
			}

		public static async System.Threading.Tasks.Task New(string text, List<ITaskLinkedObject> linkedObjects)
			{
			await New(null, text, linkedObjects);
			}

		/// <summary>
		/// Passes the arguments unchanged to the assigned handler, or does nothing when none is
		/// set.
		/// </summary>
		public static async System.Threading.Tasks.Task New(TasksCategory category, string text, List<ITaskLinkedObject> linkedObjects)
			{
			if (NewTask != null)
				await NewTask(category, text, linkedObjects);
			}
		}
	}

namespace ZENREREX.Mobile
	{

	/// <summary>
	/// Holds the fields shared by full and list tasks. ShowTask and EditTask are static events, so
	/// one subscription serves every task instance.
	/// </summary>
	public class TaskBase : ObjectWithImageBase, IReminderLinkedObject, IAppointmentLinkedObject, IProjectLinkedObject
		{
		public delegate System.Threading.Tasks.Task ShowTaskEventHandler(TaskBase task, IElement showForElement);
		public static event ShowTaskEventHandler ShowTask;

		public delegate System.Threading.Tasks.Task EditTaskEventHandler(TaskBase task);
		public static event EditTaskEventHandler EditTask;

		[IgnoreDifference]
		public Guid? CategoryGuid {get; set;}

		public DateTime? Date {get; set;}

		public DateTime? DueDate {get; set;}

		public DateTime? StartDate {get; set;}

		public DateTime? EndDate {get; set;}

		public TaskPriorities? Priority {get; set;}

		public string Text {get; set;}

		public TaskStates? State {get; set;}

		[IgnoreDifference]
		public bool? CanMove {get; set;}

		[IgnoreDifference]
		public bool? CanModify {get; set;}

		[IgnoreDifference]
		public bool? CanAdvance {get; set;}

		[IgnoreDifference]
		public bool? CanDelete {get; set;}

		/// <summary>
		/// A TaskForList uses its own IsRecurring flag, with null counting as false. A
		/// Complete.Task counts as recurring when RecurrenceRules has text left after
		/// Core.Text.Trim, so "  " gives false. Any other TaskBase is not recurring. The cast
		/// reaches TaskForList's bool? IsRecurring, which hides this property.
		/// </summary>
		[IgnoreDataMember]
		public bool IsRecurring
			{
			get
				{
				if (this is TaskForList)
					return ((TaskForList)this).IsRecurring == true;
				else if (this is Complete.Task)
					{
					if (((Complete.Task)this).RecurrenceRules != null && ZENREREX.Core.Text.Trim(((Complete.Task)this).RecurrenceRules).Length > 0)
						return true;
					else
						return false;
					}
				else
					return false;
				}
			}

		[IgnoreDataMember]
		ReminderLinkedObjectTypes IReminderLinkedObject.Type
			{
			get
				{
				return ReminderLinkedObjectTypes.Task;
				}
			}

		/// <summary>
		/// A task without a Guid is reported as Guid.Empty to all three linked-object interfaces.
		/// </summary>
		[IgnoreDataMember]
		Guid IReminderLinkedObject.Guid
			{
			get
				{
				return Guid == null ? System.Guid.Empty : (Guid)Guid;
				}
			}

		[IgnoreDataMember]
		AppointmentLinkedObjectTypes IAppointmentLinkedObject.Type
			{
			get
				{
				return AppointmentLinkedObjectTypes.Task;
				}
			}

		[IgnoreDataMember]
		Guid IAppointmentLinkedObject.Guid
			{
			get
				{
				return Guid == null ? System.Guid.Empty : (Guid)Guid;
				}
			}

		[IgnoreDataMember]
		ProjectLinkedObjectTypes IProjectLinkedObject.Type
			{
			get
				{
				return ProjectLinkedObjectTypes.Task;
				}
			}

		[IgnoreDataMember]
		Guid IProjectLinkedObject.Guid
			{
			get
				{
				return Guid == null ? System.Guid.Empty : (Guid)Guid;
				}
			}

		public async System.Threading.Tasks.Task Show()
			{
			await Show(null);
			}

		/// <summary>
		/// A null showForElement is passed on to the ShowTask handlers. With no subscriber, nothing
		/// happens.
		/// </summary>
		public async System.Threading.Tasks.Task Show(IElement showForElement)
			{
			if (ShowTask != null)
				await ShowTask(this, showForElement);
			}

		public async System.Threading.Tasks.Task Edit()
			{
			if (EditTask != null)
				await EditTask(this);
			}

		/// <summary>
		/// Each single-task action wraps this task in a new one-element Tasks list. It therefore
		/// goes through the same confirmation dialogs, server request and refresh calls as a batch.
		/// </summary>
		public async Task<bool> Advance()
			{
			Tasks tasks = new Tasks();
			tasks.Add(this);
			return await tasks.Advance();
			}

		public async Task<bool> MarkAsNotBegun()
			{
			Tasks tasks = new Tasks();
			tasks.Add(this);
			return await tasks.MarkAsNotBegun();
			}

		public async Task<bool> MarkAsInProgress()
			{
			Tasks tasks = new Tasks();
			tasks.Add(this);
			return await tasks.MarkAsInProgress();
			}

		public async Task<bool> MarkAsDone()
			{
			Tasks tasks = new Tasks();
			tasks.Add(this);
			return await tasks.MarkAsDone();
			}

		public async Task<bool> Move(Guid category)
			{
			Tasks tasks = new Tasks();
			tasks.Add(this);
			return await tasks.Move(category);
			}

		public async Task<bool> Delete()
			{
			Tasks tasks = new Tasks();
			tasks.Add(this);
			return await tasks.Delete();
			}

		public override string ToString()
			{
			return this.ToString(false);
			}
	
		public string ToString(bool includeTime)
			{
			return ZENREREX.Core.Text.Trim(this.Text);
			}
		}

	/// <summary>
	/// List form of a task, where recurrence arrives as a nullable flag instead of RecurrenceRules.
	/// </summary>
	public class TaskForList : TaskBase
		{
		public bool? IsRecurring {get; set;}
		}

	public class TaskLink : ObjectBase
		{
		[IgnoreDataMember]
		public Complete.Task Task {get; set;}

		public TaskLinkedObjectTypes? LinkedObjectType {get; set;}

		public Guid? LinkedObjectGuid {get; set;}

		[IgnoreDifference]
		public AppointmentForList Appointment {get; set;}

		[IgnoreDifference]
		public CampaignForList Campaign {get; set;}

		[IgnoreDifference]
		public ContactForList ContactOrContactPerson {get; set;}

		[IgnoreDifference]
		public HistoryEntryForList HistoryEntry {get; set;}

		[IgnoreDifference]
		public DocumentForList Document {get; set;}

		[IgnoreDifference]
		public MessageForList Message {get; set;}

		[IgnoreDifference]
		public OpportunityForList Opportunity {get; set;}

		[IgnoreDifference]
		public OfferForList Offer {get; set;}

		[IgnoreDifference]
		public OrderForList Order {get; set;}

		[IgnoreDifference]
		public ProjectForList Project {get; set;}

		[IgnoreDifference]
		public TicketForList Ticket {get; set;}

		/// <summary>
		/// Every link gets a fresh Guid of its own, separate from LinkedObjectGuid.
		/// </summary>
		public TaskLink()
			: base()
			{
			this.Guid = System.Guid.NewGuid();
			}

		/// <summary>
		/// linkedObject must not be null, because its Type and Guid are read first. The object is
		/// then stored in the typed property matching its runtime class. An object of none of these
		/// classes keeps only its type and Guid.
		/// </summary>
		public TaskLink(ITaskLinkedObject linkedObject)
			: this()
			{
			this.LinkedObjectType = linkedObject.Type;
			this.LinkedObjectGuid = linkedObject.Guid;
			if (linkedObject is AppointmentForList)
				this.Appointment = (AppointmentForList)linkedObject;
			if (linkedObject is CampaignForList)
				this.Campaign = (CampaignForList)linkedObject;
			if (linkedObject is ContactForList)
				this.ContactOrContactPerson = (ContactForList)linkedObject;
			if (linkedObject is HistoryEntryForList)
				this.HistoryEntry = (HistoryEntryForList)linkedObject;
			if (linkedObject is DocumentForList)
				this.Document = (DocumentForList)linkedObject;
			if (linkedObject is MessageForList)
				this.Message = (MessageForList)linkedObject;
			if (linkedObject is OpportunityForList)
				this.Opportunity = (OpportunityForList)linkedObject;
			if (linkedObject is OfferForList)
				this.Offer = (OfferForList)linkedObject;
			if (linkedObject is OrderForList)
				this.Order = (OrderForList)linkedObject;
			if (linkedObject is ProjectForList)
				this.Project = (ProjectForList)linkedObject;
			if (linkedObject is TicketForList)
				this.Ticket = (TicketForList)linkedObject;
			}
		}

	/// <summary>
	/// Runs batch actions on tasks. Each action returns false on an empty list, leaves tasks with a
	/// null Guid out of the request, and changes local state only after an Ok response.
	/// </summary>
	public class Tasks : List<TaskBase>
		{
		public Tasks()
			: base()
			{
			}

		public async Task<bool> Advance()
			{
			if (Count == 0)
				return false;

			List<Guid> guids = new List<Guid>();
			foreach (Mobile.TaskBase task in this)
				{
				if (task.Guid != null)
					guids.Add((Guid)task.Guid);
				}

			Server.TasksActionsResponse response = await Client.PostOrGetAsync<Server.TasksActionsResponse>(new Mobile.Server.TasksActionsRequest() {Kind = Server.TasksActionsRequestKinds.Advance, Guids = guids});
			if (response.Ok)
				{
				foreach (Mobile.TaskBase task in this)
					{
					// Advanced tasks stay listed and are refreshed in place rather than removed.
					if (task.Guid != null)
						await Refreshs.InvokeRefreshTask((Guid)task.Guid);
					}

				return true;
				}
			else
				return false;			
			}

		/// <summary>
		/// Follows the same steps as Advance, with kind MarkAsNotBegun.
		/// </summary>
		public async Task<bool> MarkAsNotBegun()
			{
			if (Count == 0)
				return false;

			List<Guid> guids = new List<Guid>();
			foreach (Mobile.TaskBase task in this)
				{
				if (task.Guid != null)
					guids.Add((Guid)task.Guid);
				}

			Server.TasksActionsResponse response = await Client.PostOrGetAsync<Server.TasksActionsResponse>(new Mobile.Server.TasksActionsRequest() {Kind = Server.TasksActionsRequestKinds.MarkAsNotBegun, Guids = guids});
			if (response.Ok)
				{
				foreach (Mobile.TaskBase task in this)
					{
					if (task.Guid != null)
						await Refreshs.InvokeRefreshTask((Guid)task.Guid);
					}

				return true;
				}
			else
				return false;			
			}

		/// <summary>
		/// Follows the same steps as Advance, with kind MarkAsInProgress.
		/// </summary>
		public async Task<bool> MarkAsInProgress()
			{
			if (Count == 0)
				return false;

			List<Guid> guids = new List<Guid>();
			foreach (Mobile.TaskBase task in this)
				{
				if (task.Guid != null)
					guids.Add((Guid)task.Guid);
				}

			Server.TasksActionsResponse response = await Client.PostOrGetAsync<Server.TasksActionsResponse>(new Mobile.Server.TasksActionsRequest() {Kind = Server.TasksActionsRequestKinds.MarkAsInProgress, Guids = guids});
			if (response.Ok)
				{
				foreach (Mobile.TaskBase task in this)
					{
					if (task.Guid != null)
						await Refreshs.InvokeRefreshTask((Guid)task.Guid);
					}

				return true;
				}
			else
				return false;			
			}

		/// <summary>
		/// Before marking tasks done, asks how recurring tasks are to continue, then refreshes both
		/// the marked tasks and any tasks the server reports as new.
		/// </summary>
		public async Task<bool> MarkAsDone()
			{
			if (Count == 0)
				return false;

			List<Guid> guids = new List<Guid>();

			// Counts recurring tasks by the same rules as TaskBase.IsRecurring. For example, a
			// TaskForList with IsRecurring true plus a Complete.Task whose RecurrenceRules is only
			// spaces gives a count of 1.
			int recurringTasksCount = 0;
			foreach (Mobile.TaskBase task in this)
				{
				if (task is TaskForList)
					{
					if (((TaskForList)task).IsRecurring == true)
						recurringTasksCount++;
					}
				else if (task is Complete.Task)
					{
					if (((Complete.Task)task).RecurrenceRules != null && Text.Trim(((Complete.Task)task).RecurrenceRules).Length > 0)
						recurringTasksCount++;
					}

				if (task.Guid != null)
					guids.Add((Guid)task.Guid);
				}

			int confirmationResult;
			if (recurringTasksCount > 0)
				{
				// Recurring tasks need a server build of at least 160. On an older server the user
				// is shown a message and nothing is sent.
				if (Client.ServerBuild < 160)
					{
					await MessageDialog.Show("Task_ConfirmationDoneRecurring_ServerTooOld");
					return false;
					}

				string recurrenceRuleHandlingMessage;
				// Exactly one recurring task gets the singular text; two or more get the plural.
				if (recurringTasksCount == 1)
					recurrenceRuleHandlingMessage = Localization.GetString("Task_ConfirmationDoneRecurring");
				else
					recurrenceRuleHandlingMessage = Localization.GetString("Task_ConfirmationDoneRecurringTasks");
				confirmationResult = await MessageDialog.Show(Localization.GetString("Task_ConfirmationDoneRecurring_Question"), recurrenceRuleHandlingMessage, new string[] {Localization.GetString("Task_ConfirmationDoneRecurring_Advance"), Localization.GetString("Task_ConfirmationDoneRecurring_Copy"), Localization.GetString("Task_ConfirmationDoneRecurring_Cancel")}, 0, 2);
				// Only results 0 and 1, the Advance and Copy buttons, go on. Any other result
				// returns false without a request.
				if (confirmationResult != 0 && confirmationResult != 1)
					return false;
				}
			else
				{
				// -1 records that no recurrence question was asked.
				confirmationResult = -1;
				}

			// CopyInsteadOfAdvance is null when no recurring task is involved, false for result 0
			// and true for result 1. For example, choosing Copy sends true.
			Server.TasksActionsResponse response = await Client.PostOrGetAsync<Server.TasksActionsResponse>(new Mobile.Server.TasksActionsRequest() {Kind = Server.TasksActionsRequestKinds.MarkAsDone, CopyInsteadOfAdvance = confirmationResult < 0 ? (bool?)null : confirmationResult == 1, Guids = guids});
			if (response.Ok)
				{
				foreach (Mobile.TaskBase task in this)
					{
					if (task.Guid != null)
						await Refreshs.InvokeRefreshTask((Guid)task.Guid);
					}

				// Guids the server returns in NewTasks are refreshed as well, so those tasks show
				// up locally.
				if (response.NewTasks != null && response.NewTasks.Count > 0)
					{
					foreach (Guid task in response.NewTasks)
						{
						await Refreshs.InvokeRefreshTask(task);
						}
					}

				return true;
				}
			else
				return false;			
			}

		public async Task<bool> Move(Guid category)
			{
			if (Count == 0)
				return false;

			List<Guid> guids = new List<Guid>();
			foreach (Mobile.TaskBase task in this)
				{
				if (task.Guid != null)
					guids.Add((Guid)task.Guid);
				}

			// The target category travels in Parent, next to the moved task Guids.
			Server.TasksActionsResponse response = await Client.PostOrGetAsync<Server.TasksActionsResponse>(new Mobile.Server.TasksActionsRequest() {Kind = Server.TasksActionsRequestKinds.Move, Guids = guids, Parent = category});

			if (response.Ok)
				{
				foreach (Mobile.TaskBase task in this)
					{
					// The old category must be read before CategoryGuid is overwritten, because
					// the removal below needs it. A task with no category reports Guid.Empty.
					// CategoryGuid is also updated on tasks without a Guid, which are then not
					// refreshed.
					Guid oldCategory = task.CategoryGuid == null ? System.Guid.Empty : (Guid)task.CategoryGuid;
					task.CategoryGuid = category;
					if (task.Guid != null)
						await Refreshs.InvokeRemoveTaskFromCategory((Guid)task.Guid, oldCategory);
					}

				return true;
				}
			else
				{
				// Unlike the other actions, Move shows the server's Reason to the user when the
				// request fails, if one is given.
				if (response.Reason != null)
					await MessageDialog.Show(response.Reason);

				return false;
				}			
			}

		public async Task<bool> Delete()
			{
			if (Count == 0)
				return false;

			List<Guid> guids = new List<Guid>();
			foreach (Mobile.TaskBase task in this)
				{
				if (task.Guid != null)
					guids.Add((Guid)task.Guid);
				}

			bool deleteConfirmed;
			string header, message;
			// Uses the singular texts for exactly one task and the plural texts otherwise. Count
			// includes tasks with a null Guid.
			if (Count == 1)
				{
				header = Localization.GetString((System.Reflection.Assembly)null, "DeleteTask");
				message = Localization.GetString((System.Reflection.Assembly)null, "ConfirmDeleteTask");
				}
			else
				{
				header = Localization.GetString((System.Reflection.Assembly)null, "DeleteTasks");
				message = Localization.GetString((System.Reflection.Assembly)null, "ConfirmDeleteTasks");
				}
			if (await MessageDialog.Show(header, message, MessageDialog.DialogButtons.OkCancel) == MessageDialog.DialogResult.Ok)
				deleteConfirmed = true;
			else
				deleteConfirmed = false;
			// Cancelling returns false before any request is sent.
			if (deleteConfirmed == true)
				{
				Server.TasksActionsResponse response = await Client.PostOrGetAsync<Server.TasksActionsResponse>(new Mobile.Server.TasksActionsRequest() {Kind = Server.TasksActionsRequestKinds.Delete, Guids = guids});
				if (response.Ok)
					{
					foreach (Mobile.TaskBase task in this)
						{
						// Deleted tasks are removed from local views rather than refreshed.
						if (task.Guid != null)
							await Refreshs.InvokeRemoveTask((Guid)task.Guid);
						}

					return true;
					}
				else
					return false;			
				}
			else
				return false;
			}
		}

	public class TasksCategory : CategoryBase
		{
		public TasksSpecialCategories? SpecialCategory {get; set;}
		}
	}
