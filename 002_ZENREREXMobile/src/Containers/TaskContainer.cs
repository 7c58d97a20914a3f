/*
 * Shows one task's details in a grouped list and keeps every open instance in step with task
 * changes broadcast elsewhere. A static constructor subscribes three static handlers to the
 * Refreshs events; each handler ignores empty ids, then walks GetContainers() and awaits the
 * matching per-instance method one container at a time. An instance replaces its task and
 * refreshes the list when the same task is updated. It closes itself when that task is done,
 * removed, or removed from the category it had when opened.
 */
using ZENREREX.Core;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Lists;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
namespace ZENREREX.Mobile.Containers
{
    /// <summary>
    /// Task container.
    /// </summary>
    public class TaskContainer : ElementListContainer<TaskGroupedList>
    {
        /// <summary>
        /// The task.
        /// </summary>
        private TaskBase task;

        /// <summary>
        /// Runs once for the type, so each handler is subscribed once however many containers are
        /// created; nothing here unsubscribes them.
        /// </summary>
        static TaskContainer()
        {
            Refreshs.RefreshTask += RefreshTask;
            Refreshs.RemoveTask += RemoveTask;
            Refreshs.RemoveTaskFromCategory += RemoveTaskFromCategory;
        }

        public TaskContainer(TaskBase task) : this(task, true)
        {
        }

        /// <summary>
        /// Captured at construction and not changed by later refreshes, so a category removal
        /// closes the container only for the category the task had when it was opened.
        /// </summary>
        private Guid originalCategoryGuid = Guid.Empty;
        private bool includeCategory = true;
        public TaskContainer(TaskBase task, bool includeCategory)
        {
            // The task id is sent as text: "null" when no task is given, and an all-zero Guid when
            // the task has no Guid.
            Analytics.TrackEvent("TaskContainer", new Dictionary<string, string>
            {
                { "task", task != null ? (task.Guid ?? Guid.Empty).ToString() : "null" },
                { "includeCategory", includeCategory.ToString() }
            });
            this.task = task;
            originalCategoryGuid = task?.CategoryGuid ?? Guid.Empty;
            this.includeCategory = includeCategory;
            Title = Localization.GetString("Task");
            DisableSelection = true;
        }

        protected override TaskGroupedList CreateElementList()
        {
            return new TaskGroupedList(task, includeCategory);
        }

        protected override void SetActions()
        {
            base.SetActions();
            // The edit action is added only once the list holds a task and the feature flag allows
            // modifying tasks; a null CanModify counts as not modifiable.
            if (List != null && List.Task != null)
                if (Features.ModifyTasks)
                {
                    SetEditAction(HandleEditAction, List.Task.CanModify ?? false);
                }
        }
        private async System.Threading.Tasks.Task HandleEditAction()
        {
            // Edits the field, which DoRefreshTask may have replaced with a newer task object.
            await task.Edit();
        }
        protected override Options GetOptions()
        {
            // The list builds the options and receives this container as their owner.
            return List.GetOptions(this);
        }

        /// <summary>
        /// Only the task is passed on; the visibility lists are not used here.
        /// </summary>
        private static async System.Threading.Tasks.Task RefreshTask(Complete.Task task, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons, List<Guid> showForCategories)
        {
            if (task == null || task.Guid == null || task.Guid.Value == Guid.Empty)
                return;
            foreach (TaskContainer container in GetContainers())
            {
                await container.DoRefreshTask(task);
            }
        }

        private async System.Threading.Tasks.Task DoRefreshTask(Complete.Task task)
        {
            if (task == null || task.Guid == null || task.Guid == Guid.Empty)
                return;
            // Updates that arrive before the list and its elements exist are dropped.
            if (List == null || List.Elements == null)
                return;
            if (this.task != null && this.task.Guid == task. Guid)
            {
                this.task = task;
                // A task that reaches Done closes the container instead of being redrawn.
                if (task.State == TaskStates.Done)
                    await Close();
                else
                    await List.RefreshTask(task);
            }
        }

        private static async System.Threading.Tasks.Task RemoveTask(Guid task)
        {
            if (task == Guid.Empty)
                return;
            foreach (TaskContainer container in GetContainers())
            {
                await container.DoRemoveTask(task);
            }
        }

        private async System.Threading.Tasks.Task DoRemoveTask(Guid task)
        {
            if (task == Guid.Empty)
                return;
            if (this.task != null && this.task.Guid == task)
            {
                await Close();
            }
        }

        private static async System.Threading.Tasks.Task RemoveTaskFromCategory(Guid task, Guid category)
        {
            if (task == Guid.Empty || category == Guid.Empty)
                return;
            foreach (TaskContainer container in GetContainers())
            {
                await container.DoRemoveTaskFromCategory(task, category);
            }
        }

        private async System.Threading.Tasks.Task DoRemoveTaskFromCategory(Guid task, Guid category)
        {
            if (task == Guid.Empty || category == Guid.Empty)
                return;
            // All three conditions must hold, so removing the task from any other category leaves
            // it open.
            if (this.task != null && this.task.Guid == task && originalCategoryGuid == category)
            {
                await Close();
            }
        }
    }
}
