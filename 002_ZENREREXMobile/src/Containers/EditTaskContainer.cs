/*
 * Sets up the screen for editing an existing task or creating a new one in a given category. It
 * follows the reminder container: each constructor passes nulls for the other case. The private
 * constructor logs analytics, chooses the title from whether a task was given and stores the
 * inputs for CreateElementList.
 */
using System;
using System.Collections.Generic;

using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
	public class EditTaskContainer : EditElementListContainer<EditTaskGroupedList>
	{
		#region Constructors

		/// <summary>
		/// Edits an existing task, so the category, text and linked objects are all null.
		/// </summary>
		public EditTaskContainer(TaskBase task)
			: this(task, null, null, null)
		{
		}

		public EditTaskContainer(TasksCategory categoryForNewTask, string textForNewTask, List<ITaskLinkedObject> linkedObjectsForNewTask)
			: this(null, categoryForNewTask, textForNewTask, linkedObjectsForNewTask)
		{
		}

		EditTaskContainer(TaskBase task, TasksCategory categoryForNewTask, string textForNewTask, List<ITaskLinkedObject> linkedObjectsForNewTask)
		{
			// A task with a null Guid is logged as Guid.Empty.
			Microsoft.AppCenter.Analytics.Analytics.TrackEvent(nameof(EditTaskContainer), new System.Collections.Generic.Dictionary<string, string> { { "task", (task == null ? "null" : task.Guid.GetValueOrDefault(Guid.Empty).ToString()) } });

			if (task == null)
				Title = ZENREREX.Core.Localization.GetString("NewTask");
			else
				Title = ZENREREX.Core.Localization.GetString("EditTask");

			this.task = task;
			this.categoryForNewTask = categoryForNewTask;
			this.textForNewTask = textForNewTask;
			this.linkedObjectsForNewTask = linkedObjectsForNewTask;
		}

		#endregion

		#region Protected Methods

		protected override EditTaskGroupedList CreateElementList()
		{
			// The linked object list is passed by reference, not copied.
			return new EditTaskGroupedList(task, categoryForNewTask, textForNewTask, linkedObjectsForNewTask);
		}

		#endregion

		#region Fields

		TaskBase task;
		TasksCategory categoryForNewTask;
		string textForNewTask;
		List<ITaskLinkedObject> linkedObjectsForNewTask;

		#endregion
	}
}
