/*
 * Shows one task read-only: it fetches the full task from the server by the Guid of the task
 * passed in, then builds header, assignment, state, date, priority, link and notes rows.
 * RefreshTask lets a caller supply an already-updated task and redraw without a server round trip.
 * It does this by setting doNotLoadData around ReloadElements, which GetElements checks before
 * fetching. GetOptions builds the task's option menu from whatever task was last loaded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;


namespace ZENREREX.Mobile.Lists
{
	/// <summary>
	/// GroupedList für die Aufgabe
	/// </summary>
	public class TaskGroupedList : GroupedList
    {
		/// <summary>
		/// Konstruktor
		/// </summary>
		public TaskGroupedList(TaskBase task, bool includeCategory)
		{
			// Only the Guid of this task is used, as the key for the server request. The displayed
			// data always comes from the fetched or refreshed task.
			this.taskToLoad = task;
			this.includeCategory = includeCategory;
		}


		private TaskBase taskToLoad;
		private bool includeCategory;
		private Complete.Task task;
		/// <summary>
		/// True only while ReloadElementsWithoutLoadingData runs, telling GetElements to reuse the
		/// current task instead of fetching it.
		/// </summary>
		private bool doNotLoadData;


		/// <summary>
		/// Task
		/// </summary>
		public Complete.Task Task
		{
			get { return this.task; }
		}


		/// <summary>
		/// Task aktualisieren und Anzeige dann nur neu ausführen, nicht aber die Daten laden
		/// </summary>
		/// <returns></returns>
		public async System.Threading.Tasks.Task RefreshTask(Complete.Task task)
		{
			// The task must be stored before reloading, because GetElements renders this field
			// when fetching is suppressed.
			this.task = task;
			await this.ReloadElementsWithoutLoadingData();
		}


		/// <summary>
		/// Anzeige nur neu ausführen, nicht aber die Daten laden
		/// </summary>
		/// <returns></returns>
		private async System.Threading.Tasks.Task ReloadElementsWithoutLoadingData()
		{
			this.doNotLoadData = true;
			try
			{
				await this.ReloadElements(false, false, true, true);
			}
			finally
			{
				// Reset in finally so a failed reload cannot leave later reloads permanently
				// skipping the fetch.
				this.doNotLoadData = false;
			}
		}


		/// <summary>
		/// Liefert die GroupedListElements für diesen Task
		/// </summary>
		/// <returns></returns>
		protected override async Task<List<IElement>> GetElements()
		{
			if (!this.doNotLoadData)
			{
				this.task = (await Client.GetAsync(new TasksRequest() { Kind = TasksRequestKinds.GetOneTaskByGuid, Guid = this.taskToLoad.Guid })).Task;
			}

			var list = new List<IElement>();

			// If the server returned no task, the list stays empty.
			if (this.task != null)
			{
				this.task.LinkSubEntries();

				#region Kopfzeile
				// Anmerkung: keine ListTitleElement verwenden, da die Icons und Texte kleiner sein sollen als in der ListTitleElement
				string icon;
				switch (this.task.ProcessingState)
				{
					case TaskProcessingStates.InProgress: icon = "TaskInProgress"; break;
					case TaskProcessingStates.Done: icon = "TaskDone"; break;
					default: icon = "Task"; break;
				}
				list.Add(new HeaderElement(Localization.GetString("General")));
				list.Add(new GroupedListsTitleElement(Client.ImageFromName(icon), this.task.Text, Localization.GetString("NoDescription"), (this.task.Date.HasValue) ? Global.DateToString(this.task.Date.Value) : ""));
				#endregion

				icon = "UserGroup";
				// The assignee row is skipped when the Guid is missing or Guid.Empty.
				if (this.task.AssignedTo != null && this.task.AssignedTo.Guid.HasValue && this.task.AssignedTo.Guid.Value != Guid.Empty)
				{
					list.Add(new UserOrGroupElement(Client.ImageFromName(icon), Localization.GetString("Task.AssignedTo"), this.task.AssignedTo) { TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });
					icon = "Empty";
				}
				// The creator row is skipped when it equals the assignee under the != operator, so
				// the same person is not listed twice.
				if (this.task.CreatedBy != null && this.task.CreatedBy != this.task.AssignedTo)
				{
					list.Add(new UserOrGroupElement(Client.ImageFromName("User"), Localization.GetString("CreatedBy"), this.task.CreatedBy) { TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });
				}

				if (this.includeCategory && this.task.Category != null)
				{
					list.Add(new ImageLabelWithRightLabelElement(this.task.Category.Image, Localization.GetString("Category"), this.task.Category.ToString()) { Clickable = false, RightTextShowCompletely = false, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground } );
				}

				string state;
				switch (this.task.State)
				{
					case TaskStates.InProgress: state = Localization.GetStringLower("Task.InProgress"); break;
					case TaskStates.Done: state = Localization.GetStringLower("Task.Done"); break;
					default: state = Localization.GetStringLower("Task.NotBegun"); break;
				}
				list.Add(new ImageLabelWithRightLabelElement(null, Localization.GetString("Task.State"), state) { Clickable = false, RightTextShowCompletely = true, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });

				// Untitled headers act as group separators between the blocks of rows.
				list.Add(new HeaderElement(""));
				// Only the first row in a group shows the icon; after it is used, icon becomes
				// "Empty". Example: with both start and end dates on a done task, Start gets the
				// Appointment icon and End gets Empty. With only an end date, End gets
				// Appointment.
				icon = "Appointment";
				if (this.task.DueDate.HasValue)
				{
					list.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName(icon), Localization.GetString("DueDate"), Global.DateToString(this.task.DueDate.Value)) { Clickable = false, RightTextShowCompletely = false, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });
					icon = "Empty";
				}
				string interval = this.task.RecurrenceRulesString;
				if (ZENREREX.Core.Text.Trim(interval).Length > 0)
				{
					list.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Periodic"), Localization.GetString("Recurring"), interval) { Clickable = false, RightTextMultiLine = true, RightTextShowCompletely = false, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });
				}
				if (this.task.Priority.HasValue)
				{
					// Priority None shows no row. A value outside the four handled cases leaves
					// priority null and is skipped as well.
					if (this.task.Priority.Value != TaskPriorities.None)
					{
						String priority;
						var priorityIcon = Client.ImageFromName("PriorityHigh");
						switch (this.task.Priority.Value)
						{
							case TaskPriorities.Low: priority = Localization.GetStringLower("Task.Priorities.Low"); break;
							case TaskPriorities.Normal: priority = Localization.GetStringLower("Task.Priorities.Normal"); break;
							case TaskPriorities.High: priority = Localization.GetStringLower("Task.Priorities.High"); break;
							case TaskPriorities.Highest: priority = Localization.GetStringLower("Task.Priorities.Highest"); break;
							default: priority = null; break;
						}
						if (priority != null) list.Add(new ImageLabelWithRightLabelElement(priorityIcon, Localization.GetString("Priority"), priority) { Clickable = false, RightTextShowCompletely = false, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });
					}
				}

				list.Add(new HeaderElement(""));
				icon = "Appointment";
				// The start date and processor are hidden while the task is Waiting. A null
				// processing state counts as not waiting through GetValueOrDefault. The end date
				// appears only when the processing state is Done.
				if (this.task.StartDate.HasValue && this.task.ProcessingState.GetValueOrDefault() != TaskProcessingStates.Waiting)
				{
					list.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName(icon), Localization.GetString("Task.Start"), Global.DateToString(this.task.StartDate.Value)) { Clickable = false, RightTextShowCompletely = false, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });
					icon = "Empty";
				}
				if (this.task.EndDate.HasValue && this.task.ProcessingState == TaskProcessingStates.Done)
				{
					list.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName(icon), Localization.GetString("Task.End"), Global.DateToString(this.task.EndDate.Value)) { Clickable = false, RightTextShowCompletely = false, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });
					icon = "Empty";
				}
				icon = "UserGroup";
				if (this.task.ProcessingState.GetValueOrDefault() != TaskProcessingStates.Waiting && this.task.ProcessedBy != null)
				{
					list.Add(new UserOrGroupElement(Client.ImageFromName(icon), Localization.GetString("Task.ProcessedBy"), this.task.ProcessedBy) { TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });
					icon = "Empty";
				}

				if (this.task.Links != null && this.task.Links.Count > 0)
				{
					// Each group is sorted by the element's label text, or by the linked object's
					// Guid when there is no label.
					var contactOrContactPersonElements = new SortedList<string, Element>();
					var otherElements = new SortedList<string, Element>();
					foreach (var link in this.task.Links)
					{
						var element = link.GetLinkedObjectElement();
						if (element != null)
						{
							element.DisableDelete = true;
							element.DisableMove = true;
							var s = (element is LabelElement) ? ((LabelElement)element).Text : null;
							if (s == null) s = (link.LinkedObjectGuid ?? Guid.Empty).ToString();
							// SortedList.Add throws on a duplicate key, so the link Guid and a
							// fresh Guid are appended. Two links both labelled "Miller" therefore
							// get distinct keys and still sort together under "Miller".
							s = s + (link.Guid ?? Guid.Empty).ToString() + Guid.NewGuid().ToString();
							// Contact and contact-person links get their own header above all
							// other links. An empty group gets no header.
							if (element is ContactOrContactPersonElement) contactOrContactPersonElements.Add(s, element);
							else otherElements.Add(s, element);
						}
					}
					if (contactOrContactPersonElements.Count > 0)
					{
						list.Add(new HeaderElement(Localization.GetString("ContactsOrContactPersons")));
						foreach (var element in contactOrContactPersonElements.Values)
						{
							list.Add(element);
						}
					}
					if (otherElements.Count > 0)
					{
						list.Add(new HeaderElement(Localization.GetString("Links")));
						foreach (var element in otherElements.Values)
						{
							list.Add(element);
						}
					}
				}

				string notes = ZENREREX.Core.Text.Trim(this.task.Notes);
				if (notes.Length > 0)
				{
					list.Add(new HeaderElement(Localization.GetString("Notes")));
					// Notes are trimmed and shown in full with no height limit; whitespace-only
					// notes produce no section.
					list.Add(new LabelElement(notes, true) { Clickable = false, MaximumHeight = ZENREREX.Core.UI.Height.None });
				}
			}

			return list;
		}


		/// <summary>
		/// Liefert die Optionen für diese Aufgabe
		/// </summary>
		/// <returns></returns>
		internal Options GetOptions(TaskContainer container)
		{
			// Returns null until GetElements or RefreshTask has provided a task.
			if (this.task == null) return null;

			return this.task.GetOptions(null, this, true, true, false);
		}
	}
}
