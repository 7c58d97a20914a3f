/*
 * Builds the edit form for one task: the task is either fetched by its guid or, when none is
 * given, a template is fetched for a category and prefilled with preset text and linked objects.
 * GetElements must run before anything else, because it stores the loaded task as the baseline and
 * creates the element fields. GetTask, Modified and Save all read those fields. GetTask builds a
 * fresh task from the element values and copies unedited fields from the baseline. Modified
 * compares that task with the baseline, while Save sends only the differences and then triggers a
 * refresh. The links list is shared between the removable link elements and GetTask.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile.Lists
{
	public class EditTaskGroupedList : EditGroupedList
	{
		/// <summary>
		/// Label order is the priority mapping: index 0 is Highest through index 3 Low, both when
		/// showing a priority and when reading it back in GetTask, so reordering these labels
		/// changes which priority is saved.
		/// </summary>
		private static List<string> priorities;

		static EditTaskGroupedList()
		{
			priorities = new List<string>();
			priorities.Add(Localization.GetStringLower("Task.Priorities.Highest"));
			priorities.Add(Localization.GetStringLower("Task.Priorities.High"));
			priorities.Add(Localization.GetStringLower("Task.Priorities.Normal"));
			priorities.Add(Localization.GetStringLower("Task.Priorities.Low"));
		}

		/// <summary>
		/// A null taskToLoad marks a new task; the three fields after it are only read in that
		/// case.
		/// </summary>
		private TaskBase taskToLoad;
		private TasksCategory categoryForNewTask;
		private string textForNewTask;
		private List<ITaskLinkedObject> linkedObjectsForNewTask;
		/// <summary>
		/// Working set of links: shown as removable elements, shrunk by their remove handlers, and
		/// copied into the task built by GetTask.
		/// </summary>
		private List<TaskLink> links = new List<TaskLink>();

		/// <summary>
		/// Baseline task as loaded from the server; Modified and Save compare against it, and
		/// GetTask takes its guid and non-editable fields from it.
		/// </summary>
		private Complete.Task task;
		private bool isNew;
		private List<UserBase> assignedToValues;
		private List<UserBase> processedByValues;

		private TextEditElement subjectElement;
		private PickerEditElement priorityElement;
		private PickerEditElement assignedToElement;
		private DateTimeEditElement dateElement;
		private DateTimeEditElement dueDateElement;
		private DateTimeEditElement startDateElement;
		private DateTimeEditElement endDateElement;
		private PickerEditElement processedByElement;
		private TextEditElement notesElement;

		public EditTaskGroupedList(TaskBase task, TasksCategory categoryForNewTask, string textForNewTask, List<ITaskLinkedObject> linkedObjectsForNewTask)
		{
			taskToLoad = task;
			this.categoryForNewTask = categoryForNewTask;
			this.textForNewTask = textForNewTask;
			this.linkedObjectsForNewTask = linkedObjectsForNewTask;

			isNew = task == null;
		}

		protected override async Task<List<IElement>> GetElements()
		{
			if (taskToLoad != null)
			{
				// Editing an existing task: the server returns the full task plus the users
				// offered in both pickers.
				var response = await Client.GetAsync(new TasksRequest() { Kind = TasksRequestKinds.GetTaskEdit, Guid = taskToLoad.Guid });

				task = response.Task;
				assignedToValues = response.AssignedToValues;
				processedByValues = response.ProcessedByValues;

				// Clearing first keeps a repeated load from duplicating links.
				links.Clear();
				if (task.Links != null && task.Links.Count > 0)
					foreach (TaskLink link in task.Links)
						links.Add(link);
			}
			else
			{
				// New task: the request names the parent category instead of a guid, and the
				// returned template gets the preset text.
				var response = await Client.GetAsync(new TasksRequest() { Kind = TasksRequestKinds.GetTaskEdit, Parent = categoryForNewTask.Guid });

				task = response.Task;
				task.Text = textForNewTask;
				assignedToValues = response.AssignedToValues;
				processedByValues = response.ProcessedByValues;

				links.Clear();
				if (linkedObjectsForNewTask != null && linkedObjectsForNewTask.Count > 0)
					foreach (ITaskLinkedObject linkedObject in linkedObjectsForNewTask)
						links.Add(new TaskLink(linkedObject));

				// The baseline gets the same preset links, so they alone do not make the form
				// count as modified.
				task.Links = new List<TaskLink>();
				foreach (TaskLink link in links)
					task.Links.Add(link);
			}

			var elements = new List<IElement>();

			if (task != null)
			{
				task.LinkSubEntries();

				// Each working link is pointed back at the loaded task.
				foreach (TaskLink link in links)
					link.Task = task;

				elements.Add(new HeaderElement(Localization.GetString("General")));

				subjectElement = new TextEditElement(Text.Trim(task.Text), false, Localization.GetString("Description"));
				elements.Add(subjectElement);

				// Maps the stored priority to a picker label, e.g. TaskPriorities.High gives
				// priorities[1]. Default gives an empty string and no priority gives null; neither
				// matches any label.
				string priority = null;
				if (task.Priority.HasValue)
				{
					switch (task.Priority.Value)
					{
						case TaskPriorities.Highest:
							priority = priorities[0];
							break;
						case TaskPriorities.High:
							priority = priorities[1];
							break;
						case TaskPriorities.Normal:
							priority = priorities[2];
							break;
						case TaskPriorities.Low:
							priority = priorities[3];
							break;
						case TaskPriorities.Default:
							priority = "";
							break;
					}
				}
				priorityElement = new PickerEditElement(Localization.GetString("Priority"), priority, priorities);
				priorityElement.Image = Client.ImageFromName("PriorityHigh");
				priorityElement.TextColor = Color.ForegroundGray;
				priorityElement.AllowNullValue = true;
				elements.Add(priorityElement);

				assignedToElement = new PickerEditElement(Localization.GetString("Task.AssignedTo"), task.AssignedTo, assignedToValues);
				assignedToElement.AllowNullValue = true;
				assignedToElement.Image = Client.ImageFromName("UserGroup");
				assignedToElement.TextColor = Color.ForegroundGray;
				elements.Add(assignedToElement);

				elements.Add(new HeaderElement(""));

				dateElement = new DateTimeEditElement(Localization.GetString("Date"), task.Date.Value, DateTimeEditElement.Kinds.Date, true, true);
				dateElement.Image = Client.ImageFromName("Appointment");
				dateElement.TextColor = Color.ForegroundGray;
				elements.Add(dateElement);

				// A missing due date is shown by passing DateTime.MinValue to the element.
				dueDateElement = new DateTimeEditElement(Localization.GetString("DueDate"), task.DueDate ?? DateTime.MinValue, DateTimeEditElement.Kinds.Date, true, true);
				dueDateElement.Image = Client.ImageFromName("Empty");
				dueDateElement.TextColor = Color.ForegroundGray;
				elements.Add(dueDateElement);

				// Start date, end date and processed-by appear only for tasks that are not closed
				// and only when the server build is at least 166. When they are not created,
				// GetTask copies these values from the baseline.
				if (task.ProcessingState.GetValueOrDefault() != TaskProcessingStates.Closed && Client.ServerBuild >= 166)
				{
					elements.Add(new HeaderElement(""));

					startDateElement = new DateTimeEditElement(Localization.GetString("StartDate"), task.StartDate ?? DateTime.MinValue, DateTimeEditElement.Kinds.Date, true, true);
					startDateElement.Image = Client.ImageFromName("Appointment");
					startDateElement.TextColor = Color.ForegroundGray;
					elements.Add(startDateElement);

					// The end date is editable only while the task is in progress.
					if (task.ProcessingState == TaskProcessingStates.InProgress)
					{
						endDateElement = new DateTimeEditElement(Localization.GetString("EndDate"), task.EndDate ?? DateTime.MinValue, DateTimeEditElement.Kinds.Date, true, true);
						endDateElement.Image = Client.ImageFromName("Empty");
						endDateElement.TextColor = Color.ForegroundGray;
						elements.Add(endDateElement);
					}

					processedByElement = new PickerEditElement(Localization.GetString("Task.ProcessedBy"), task.ProcessedBy, processedByValues);
					processedByElement.AllowNullValue = true;
					processedByElement.Image = Client.ImageFromName("UserGroup");
					processedByElement.TextColor = Color.ForegroundGray;
					elements.Add(processedByElement);
				}

				if (links != null && links.Count > 0)
				{
					elements.Add(new HeaderElement(Localization.GetString("Links")));

					foreach (TaskLink link in links)
					{
						var linkElement = link.GetLinkedObjectElement();
						if (linkElement != null)
						{
							// The Tag carries the link so the remove handler knows which entry to
							// drop from links.
							linkElement.Tag = link;
							linkElement.CanRemove = true;
							linkElement.OnRemove += new Element.RemovedEventHandler(async delegate(Element element) {
								links.Remove((TaskLink)element.Tag);
								return true;
							});
							elements.Add(linkElement);
						}
					}
				}

				// The notes element is always added last, after any links section.
				elements.Add(new HeaderElement(Localization.GetString("Notes")));
				
				notesElement = new TextEditElement(Text.Trim(task.Notes), true, "");
				notesElement.MaximumHeight = 0;
				elements.Add(notesElement);
			}

			return elements;
		}

		/// <summary>
		/// Drops the references to the form elements before the base disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			subjectElement = null;
			priorityElement = null;
			assignedToElement = null;
			dateElement = null;
			dueDateElement = null;
			startDateElement = null;
			endDateElement = null;
			processedByElement = null;
			notesElement = null;

			base.Dispose(disposing);
		}

		protected override void ActivateFirstElement()
		{
			// Only new tasks start with focus in the description field.
			if (isNew)
				FocusElement(subjectElement);
		}

		/// <summary>
		/// Builds a new task from the current element values instead of changing the baseline, so
		/// the two can be compared.
		/// </summary>
		private Complete.Task GetTask()
		{
			Complete.Task task = new Complete.Task();
			task.Guid = this.task.Guid;

			task.Text = subjectElement.Text;

			// Reverse of the label mapping, e.g. the High label is found at index 1 and gives
			// TaskPriorities.High. An empty string, a label not in the list, or a non-string value
			// gives a null priority.
			if (priorityElement.Value is string && priorities.IndexOf((string)priorityElement.Value) != -1)
			{
				switch (priorities.IndexOf((string)priorityElement.Value))
				{
					case 0:
						task.Priority = TaskPriorities.Highest;
						break;
					case 1:
						task.Priority = TaskPriorities.High;
						break;
					case 2:
						task.Priority = TaskPriorities.Normal;
						break;
					case 3:
						task.Priority = TaskPriorities.Low;
						break;
					default:
						task.Priority = null;
						break;
				}
			}
			else
				task.Priority = null;

			if (assignedToElement.Value is UserBase)
				task.AssignedTo = (UserBase)assignedToElement.Value;
			else
				task.AssignedTo = null;

			// Only the date part of each chosen value is kept.
			task.Date = dateElement.DateTime.Date;
			task.DueDate = dueDateElement.DateTime.Date;
			if (startDateElement != null)
				task.StartDate = startDateElement.DateTime.Date;
			else
				task.StartDate = this.task.StartDate;
			if (endDateElement != null)
				task.EndDate = endDateElement.DateTime.Date;
			else
				task.EndDate = this.task.EndDate;
			if (processedByElement != null)
			{
				if (processedByElement.Value is UserBase)
					task.ProcessedBy = (UserBase)processedByElement.Value;
				else
					task.ProcessedBy = null;
			}
			else
				task.ProcessedBy = this.task.ProcessedBy;

			// Line breaks are normalized before trimming; a null text stays null.
			task.Notes = notesElement.Text == null ? null : Text.NormalizeLineBreaks(notesElement.Text).Trim();

			task.Links = new List<TaskLink>();
			foreach (TaskLink link in links)
				task.Links.Add(link);

			// Fields the form cannot edit are copied from the baseline so they never count as
			// differences.
			task.Category = this.task.Category;
			task.CategoryGuid = this.task.CategoryGuid;
			task.CreatedBy = this.task.CreatedBy;
			task.ProcessingState = this.task.ProcessingState;
			task.State = this.task.State;
			task.RecurrenceRules = this.task.RecurrenceRules;

			return task;
		}

		public override bool Modified
		{
			get { return IsDifferent(task, GetTask()); }
		}

		/// <summary>
		/// Sends only what GetDifferences reports, and returns true without a request when nothing
		/// changed.
		/// </summary>
		public override async Task<bool> Save()
		{
			bool changes;
			var taskForSave = (Complete.Task)GetDifferences(task, GetTask(), isNew, out changes);
			if (!changes)
				return true;

			// New tasks are added under the baseline's category guid; changes use ChangeTask with
			// no parent.
			var response = await Client.PostOrGetAsync(new TasksActionsRequest() { Kind = isNew ? TasksActionsRequestKinds.AddTask : TasksActionsRequestKinds.ChangeTask, Parent = isNew ? (Guid?)task.Category.Guid : null, Task = taskForSave });

			if (response.Ok)
			{
				// A refresh is only triggered when the server returns the saved task.
				if (response.Task != null)
					await Refreshs.InvokeRefreshTask(response.Task, response.ShowInOverview.GetValueOrDefault (), response.ShowForUsersAndGroups, response.ShowForContactsAndContactPersons, response.ShowForCategories);
				return true;
			}
			else
			{
				// On failure the server's error is kept in saveErrorMessage and false is returned.
				saveErrorMessage = response.Error;
				return false;
			}
		}
	}
}
