/*
 * Shows tasks either for one category or for one contact or contact person, with Active and Done
 * tabs when that owner has a non-empty Guid. The static constructor subscribes once to the shared
 * Refreshs events. Each handler filters its arguments, walks GetContainers and forwards the change
 * to every TasksContainer, whose instance method updates, adds or removes elements in its own
 * List. The selected tab drives List.Done, which DoRefreshTask also uses to decide whether a
 * changed task belongs in a given container. Selection options, deletion and the add action all
 * work on Complete.Task objects taken from TaskElement entries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using ZENREREX.Core.UI;
using ZENREREX.Mobile.Elements;

namespace ZENREREX.Mobile.Containers
{
    public class TasksContainer : TabbedElementListContainer<Lists.TasksList>
    {
        private TasksCategory category;
        private ContactOrContactPerson contactOrContactPerson;

        static TasksContainer()
        {
            // Static handlers are hooked once for the type rather than per instance, and they
            // reach live instances through GetContainers.
            Refreshs.RefreshTasksCategory += RefreshCategory;
            Refreshs.RefreshTasksCategoryContents += RefreshCategoryContents;
            Refreshs.RefreshTask += RefreshTask;
            Refreshs.RemoveTask += RemoveTask;
            Refreshs.RemoveTaskFromCategory += RemoveTaskFromCategory;
        }

        public TasksContainer()
			: this((TasksCategory)null)
        {
        }

        public TasksContainer(TasksCategory category)
            : base()
        {
            // The event records the category Guid, the text null when there is no category, and
            // Guid.Empty when the category has no Guid.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("TasksContainer", new Dictionary<string, string> { { "category", category == null ? "null" : (category.Guid ?? Guid.Empty).ToString() } });
            this.category = category;
            // A category whose Guid is null is not equal to Guid.Empty here, so it takes its own
            // name as the title. Only a missing category or an empty Guid gives the generic title.
            if (this.category == null || this.category.Guid == Guid.Empty)
                Title = Core.Localization.GetString("Tasks");
            else
                Title = category.Name;
        }

        public TasksContainer(ContactOrContactPerson contactOrContactPerson)
            : base()
        {
            this.contactOrContactPerson = contactOrContactPerson;
            Title = Core.Localization.GetString("Tasks");
        }

        public TasksCategory Category
        {
            get
            {
                return category;
            }
        }

        public ContactOrContactPerson ContactOrContactPerson
        {
            get
            {
                return contactOrContactPerson;
            }
        }

        public override string[] Tabs
        {
            get
            {
                // Both kinds of owner need a non-null, non-empty Guid. Otherwise the base creates
                // no tab bar, and List.Done keeps whatever value TasksList starts with.
                if ((category != null && category.Guid != null && category.Guid.Value != Guid.Empty)
                    || (contactOrContactPerson != null && contactOrContactPerson.Guid != null && contactOrContactPerson.Guid.Value != Guid.Empty))
                {
                    return new string[]
                    {
                        Core.Localization.GetString("Tasks.Active"),
                        Core.Localization.GetString("Tasks.Done"),
                    };
                }
                return null;
            }
        }

        protected override void OnSelectedTabIndexChanged()
        {
            base.OnSelectedTabIndexChanged();
            // Tab 0 shows active tasks and tab 1 done ones. Any other index, such as -1, leaves
            // List.Done unchanged.
            switch (SelectedTabIndex)
            {
                case 0:
                    List.Done = false;
                    break;
                case 1:
                    List.Done = true;
                    break;
            }
        }

        protected override Lists.TasksList CreateElementList()
        {
            // A contact takes precedence over the category when the list is built.
            if (contactOrContactPerson != null)
            {
                return new Lists.TasksList(contactOrContactPerson);
            }
            return new Lists.TasksList(category);
        }

        protected override void SetActions()
        {
            base.SetActions();
            if (Features.AddTasks && !List.Selecting)
            {
                if ((category != null && category.CanAdd == true)
                    || (contactOrContactPerson != null && contactOrContactPerson.Guid != null && contactOrContactPerson.Guid.Value != Guid.Empty))
                {
                    // In tablet mode the add action appears only on the detail container, or when
                    // the detail pane is not showing a TasksContainer. So when a TasksContainer
                    // fills the detail pane, only that one offers it.
                    if (!Global.UseTabletMode || isDetail || !(MainActivity.Instance.CurrentDetailContainer is TasksContainer))
                    {
                        SetAddAction(HandleAddAction);
                    }
                }
            }
        }

        private async Task HandleAddAction()
        {
            if (contactOrContactPerson != null)
            {
                await Complete.Task.New(contactOrContactPerson);
            }
            else if (category == null || category.CanAdd == true)
            {
                await Complete.Task.New(category);
            }
        }

        protected override OptionsMenu.Options GetOptionsForSelectedElements()
        {
            var options = base.GetOptionsForSelectedElements();
            var selectedElements = List.SelectedElements;
            if (selectedElements.Count > 0)
            {
                // The base may return no options; a new set is created only when something is
                // selected.
                if (options == null)
                    options = new OptionsMenu.Options();
                var tasks = new Tasks();
                foreach (IElement element in selectedElements)
                {
                    // Non-task elements are skipped, so the task options come only from
                    // TaskElement entries.
                    if (element is TaskElement)
                    {
                        tasks.Add(((TaskElement)element).Task);
                    }
                }
                var taskOptions = tasks.GetOptions(List);
                if (taskOptions != null)
                {
                    foreach (var item in taskOptions)
                    {
                        options.Add(item);
                    }
                }
            }
            return options;
        }

        protected override async Task DeleteElements(List<IDeletableElement> elements)
        {
            var tasks = new Tasks();
            foreach (var element in elements)
            {
                // Only deletable task elements are collected, and the Contains check stops a task
                // that appears in several elements from being added twice.
                if (element.CanDelete && element is TaskElement && !tasks.Contains(((TaskElement)element).Task))
                {
                    tasks.Add(((TaskElement)element).Task);
                }
            }
            List.BeginUpdates();
            try
            {
                await tasks.Delete();
            }
            finally
            {
                // EndUpdates runs even if the delete throws, so the list is never left in update
                // mode.
                List.EndUpdates();
            }
        }

        private static async Task RefreshCategory(TasksCategory category)
        {
            if (category == null || category.Guid == null || category.Guid.Value == Guid.Empty)
                return;
            foreach (TasksContainer container in GetContainers())
            {
                await container.DoRefreshCategory(category);
            }
        }

        private async Task DoRefreshCategory(TasksCategory category)
        {
            if (category == null || category.Guid == null || category.Guid == Guid.Empty)
                return;
            if (List == null || List.Elements == null)
                return;
            foreach (var element in List.Elements)
            {
                if (element is CategoryElement && ((CategoryElement)element).Category != null)
                {
                    // Elements are matched by Guid, and the element takes the new category object
                    // before it is redrawn.
                    if (((CategoryElement)element).Category.Guid == category.Guid)
                    {
                        ((CategoryElement)element).Category = category;
                        await List.RefreshElementAsync(element);
                    }
                }
            }
        }

        private static async Task RefreshCategoryContents(Guid category)
        {
            if (category == Guid.Empty)
                return;
            foreach (TasksContainer container in GetContainers())
            {
                // Only containers showing that category reload; contact-based containers are not
                // touched.
                if (container.Category != null
                    && container.Category.Guid != null
                    && container.Category.Guid == category)
                {
                    await container.List.ReloadElements(false, false, true, true);
                }
            }
        }

        private static async Task RefreshTask(Complete.Task task, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons, List<Guid> showForCategories)
        {
            if (task == null || task.Guid == null || task.Guid.Value == Guid.Empty)
                return;
            foreach (TasksContainer container in GetContainers())
            {
                await container.DoRefreshTask(task, showInOverview, showForContactsAndContactPersons, showForCategories);
            }
        }

        private async Task DoRefreshTask(Complete.Task task, bool showInOverview, List<Guid> showForContactsAndContactPersons, List<Guid> showForCategories)
        {
            if (task == null || task.Guid == null || task.Guid.Value == Guid.Empty)
                return;
            if (List == null || List.Elements == null)
                return;
            // The equality operators chain left to right, so the task's done state must match the
            // list's Done filter. A contact-based container then checks the contact list, and any
            // other container checks the category list. For a done task while the Active tab is
            // selected, true == false gives false, so the task is hidden and removed if present.
            var show = task.State == TaskStates.Done == List.Done
                && (contactOrContactPerson != null && contactOrContactPerson.Guid != null
                    ? showForContactsAndContactPersons != null && showForContactsAndContactPersons.Contains(contactOrContactPerson.Guid.Value)
                    : category != null && category.Guid != null && showForCategories != null && showForCategories.Contains(category.Guid.Value));
            if (show)
            {
                // An element that is already present is refreshed instead of being added a second
                // time.
                if (!List.ContainsTask(task))
                {
                    await List.AddTask(task);
                }
                else
                {
                    await List.RefreshTask(task);
                }
            }
            else if (List.ContainsTask(task))
            {
                // A task that no longer matches is removed only if this list holds it.
                await List.RemoveTask(task);
            }
        }

        private static async Task RemoveTask(Guid task)
        {
            if (task == Guid.Empty)
                return;
            foreach (TasksContainer container in GetContainers())
            {
                await container.DoRemoveTask(task);
            }
        }

        private static async Task RemoveTaskFromCategory(Guid task, Guid category)
        {
            if (task == Guid.Empty)
                return;
            if (category == Guid.Empty)
                return;
            foreach (TasksContainer container in GetContainers())
            {
                // Unlike RemoveTask, this reaches only containers for the given category.
                if (container.Category != null
                    && container.Category.Guid != null
                    && container.Category.Guid == category)
                {
                    await container.DoRemoveTask(task);
                }
            }
        }

        private async Task DoRemoveTask(Guid task)
        {
            if (task == Guid.Empty)
                return;
            // A container whose list is not built yet skips the removal.
            if (List == null || List.Elements == null)
                return;
            await List.RemoveTask(task);
        }
    }
}
