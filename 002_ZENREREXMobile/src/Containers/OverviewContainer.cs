/*
 * Shows the combined overview list of reminders, appointments and tasks, builds its add, view and
 * selection menus, and keeps every open overview in step with change notifications. The static
 * constructor subscribes to six Refreshs events. Each static handler rejects a null or empty Guid,
 * then walks GetContainers() and awaits the matching instance Do method on each container in turn.
 * The instance methods do nothing until the list and its Elements exist; otherwise they add,
 * refresh or remove the item, depending on showInOverview and whether the list already holds it.
 * Menu handlers flip Settings flags and reload the list, and deletions are grouped by type and run
 * between BeginUpdates and EndUpdates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
    public class OverviewContainer : ElementListContainer<OverviewList>
    {
        /// <summary>
        /// A static constructor runs once for the type, so each handler is subscribed once however
        /// many overview containers are created. Because the handlers are static, they reach the
        /// live instances through GetContainers rather than through this.
        /// </summary>
        static OverviewContainer()
        {
            //refresh container
            Refreshs.RefreshReminder += RefreshReminder;
            Refreshs.RemoveReminder += RemoveReminder;
            Refreshs.RefreshAppointment += RefreshAppointment;
            Refreshs.RemoveAppointment += RemoveAppointment;
            Refreshs.RefreshTask += RefreshTask;
            Refreshs.RemoveTask += RemoveTask;
        }

        /// <summary>
        /// Each new container records an analytics event named after the class and takes its title
        /// from the localized "Overview" string.
        /// </summary>
        public OverviewContainer()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(nameof(OverviewContainer));
            Title = Localization.GetString("Overview");
        }

        /// <summary>
        /// Supplies the concrete list this container hosts; the overview list takes no arguments,
        /// unlike the project list.
        /// </summary>
        protected override OverviewList CreateElementList()
        {
            return new OverviewList();
        }

        protected override void SetActions()
        {
            base.SetActions();

            // The add button appears only if at least one of the three add features is on, so a
            // build with all three off shows no add action at all.
            if (Features.AddReminders || Features.AddAppointments || Features.AddTasks)
                SetAddAction(HandleAddAction);
        }

        /// <summary>
        /// Builds one menu entry per enabled add feature, each with "..." appended to its label.
        /// With only AddTasks on, the menu has a single "new task" entry. ShowOptionsMenuForAction
        /// is started on a thread-pool thread through Task.Run, and this method completes when that
        /// call returns.
        /// </summary>
        private async System.Threading.Tasks.Task HandleAddAction()
        {
            Options options = new Options();

            if (Features.AddReminders)
                options.Add(Localization.GetString("NewReminder") + "...", async () => await Reminder.New());
            if (Features.AddAppointments)
                options.Add(Localization.GetString("NewAppointment") + "...", async () => await Appointment.New());
            if (Features.AddTasks)
                options.Add(Localization.GetString("NewTask") + "...", async () => await Complete.Task.New());

            await System.Threading.Tasks.Task.Run(() => ShowOptionsMenuForAction(options));
        }

        protected override Options GetOptions()
        {
            // The birthday and task toggles are offered only when a list exists and is not in
            // selection mode. Each toggle offers the opposite of the current setting. The refresh
            // entry is always appended, so even with a null List the menu holds one item.
            var options = new Options();

            // only show when not selecting
            if (List != null && !List.Selecting)
            {
                if (!Settings.OverviewShowBirthdays)
                    options.Add(Localization.GetString("Overview_ShowBirthdays"), HandleShowBirthdays);
                else
                    options.Add(Localization.GetString("Overview_HideBirthdays"), HandleHideBirthdays);

                if (!Settings.OverviewShowTasks)
                    options.Add(Localization.GetString("Overview_ShowTasks"), HandleShowTasks);
                else
                    options.Add(Localization.GetString("Overview_HideTasks"), HandleHideTasks);
            }

            options.Add(Localization.GetString(Localization.GetString("RefreshView")), HandleRefresh);

            return options;
        }

        /// <summary>
        /// The guard skips the reload when the setting already has the wanted value. Birthday
        /// toggles trigger the same full ReloadElements call that HandleRefresh uses, whereas the
        /// task toggles below only call ReloadElementsWithoutLoadingData.
        /// </summary>
        private async System.Threading.Tasks.Task HandleShowBirthdays()
        {
            if (!Settings.OverviewShowBirthdays)
            {
                Settings.OverviewShowBirthdays = true;
                await List.ReloadElements(true, true, false, false);
            }
        }

        private async System.Threading.Tasks.Task HandleHideBirthdays()
        {
            if (Settings.OverviewShowBirthdays)
            {
                Settings.OverviewShowBirthdays = false;
                await List.ReloadElements(true, true, false, false);
            }
        }

        /// <summary>
        /// Changing task visibility re-filters the list through ReloadElementsWithoutLoadingData
        /// instead of the full ReloadElements used for birthdays and refresh.
        /// </summary>
        private async System.Threading.Tasks.Task HandleShowTasks()
        {
            if (!Settings.OverviewShowTasks)
            {
                Settings.OverviewShowTasks = true;
                await List.ReloadElementsWithoutLoadingData(true);
            }
        }

        private async System.Threading.Tasks.Task HandleHideTasks()
        {
            if (Settings.OverviewShowTasks)
            {
                Settings.OverviewShowTasks = false;
                await List.ReloadElementsWithoutLoadingData(true);
            }
        }

        private async System.Threading.Tasks.Task HandleRefresh()
        {
            await List.ReloadElements(true, true, false, false);
        }

        /// <summary>
        /// Starts from the base selection options. With nothing selected, these are returned
        /// unchanged and may be null. Type-specific actions are added only when every selected
        /// element has the same one of the three types.
        /// </summary>
        protected override Options GetOptionsForSelectedElements()
        {
            var options = base.GetOptionsForSelectedElements();

            var selectedElements = List.SelectedElements;
            if (selectedElements.Count > 0)
            {
                if (options == null)
                    options = new Options();

                // All three flags start true, and each element clears the flags whose type it does
                // not match. For a selection of two appointments and a task, onlyReminders and
                // onlyTasks fall on the first element and onlyAppointments on the task, so the
                // loop breaks and no type actions are added.
                bool onlyAppointments = true;
                bool onlyReminders = true;
                bool onlyTasks = true;

                foreach (var element in selectedElements)
                {
                    if (!(element is Elements.AppointmentElement))
                        onlyAppointments = false;
                    if (!(element is Elements.ReminderElement))
                        onlyReminders = false;
                    if (!(element is Elements.TaskElement))
                        onlyTasks = false;

                    // no common type
                    if (!onlyAppointments && !onlyReminders && !onlyTasks)
                        break;
                }

                if (onlyAppointments)
                {
                    // Because onlyAppointments held for every element, the type check below passes
                    // for each one. The appointments are gathered into a collection whose
                    // GetOptions builds the shared actions for the list, and a null result adds
                    // nothing.
                    var appointments = new Appointments();
                    foreach (var element in selectedElements)
                        if (element is Elements.AppointmentElement)
                            appointments.Add(((Elements.AppointmentElement)element).Appointment);

                    var appointmentOptions = appointments.GetOptions(List);
                    if (appointmentOptions != null)
                        foreach (var option in appointmentOptions)
                            options.Add(option);
                }

                if (onlyReminders)
                {
                    // Same pattern for a selection made only of reminders.
                    var reminders = new Reminders();
                    foreach (var element in selectedElements)
                        if (element is Elements.ReminderElement)
                            reminders.Add(((Elements.ReminderElement)element).Reminder);

                    var reminderOptions = reminders.GetOptions(List);
                    if (reminderOptions != null)
                        foreach (var option in reminderOptions)
                            options.Add(option);
                }

                if (onlyTasks)
                {
                    // Same pattern for a selection made only of tasks.
                    var tasks = new Tasks();
                    foreach (var element in selectedElements)
                        if (element is Elements.TaskElement)
                            tasks.Add(((Elements.TaskElement)element).Task);

                    var taskOptions = tasks.GetOptions(List);
                    if (taskOptions != null)
                        foreach (var option in taskOptions)
                            options.Add(option);
                }
            }

            return options;
        }

        protected override async System.Threading.Tasks.Task DeleteElements(List<IDeletableElement> elements)
        {
            // Splits the elements into three per-type collections. Elements with CanDelete false
            // are skipped, and so are elements of any other type. The Contains checks keep an item
            // from being added twice when several elements refer to it.
            var reminders = new Reminders();
            var appointments = new Appointments();
            var tasks = new Tasks();
            foreach (var element in elements)
            {
                if (element.CanDelete)
                {
                    if (element is Elements.ReminderElement)
                    {
                        if (!reminders.Contains(((Elements.ReminderElement)element).Reminder))
                            reminders.Add(((Elements.ReminderElement)element).Reminder);
                    }
                    else if (element is Elements.AppointmentElement)
                    {
                        if (!appointments.Contains(((Elements.AppointmentElement)element).Appointment))
                            appointments.Add(((Elements.AppointmentElement)element).Appointment);
                    }
                    else if (element is Elements.TaskElement)
                    {
                        if (!tasks.Contains(((Elements.TaskElement)element).Task))
                            tasks.Add(((Elements.TaskElement)element).Task);
                    }
                }
            }

            // Deletion runs inside an update batch on the list. Reminders are deleted first, then
            // appointments, then tasks. The finally block ends the batch even when a Delete
            // throws, and the exception still reaches the caller.
            List.BeginUpdates();

            try
            {
                await reminders.Delete();
                await appointments.Delete();
                await tasks.Delete();
            }
            finally
            {
                List.EndUpdates();
            }
        }

        // Refresh Container

        private static async System.Threading.Tasks.Task RefreshReminder(Reminder reminder, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
        {
            // Only the reminder and showInOverview are passed on to the instances. Containers are
            // awaited one after another, so each finishes its update before the next starts.
            if (reminder == null || reminder.Guid == null || reminder.Guid == Guid.Empty)
                return;

            foreach (OverviewContainer container in GetContainers())
                await container.DoRefreshReminder(reminder, showInOverview);
        }

        /// <summary>
        /// Returns early if the list has not been built yet. When showInOverview is true, a
        /// reminder already in the list is refreshed and any other reminder is added. When it is
        /// false, the reminder is removed only if the list holds it; a hidden reminder that was
        /// never listed causes no call.
        /// </summary>
        private async System.Threading.Tasks.Task DoRefreshReminder(Reminder reminder, bool showInOverview)
        {
            if (reminder == null || reminder.Guid == null || reminder.Guid == Guid.Empty)
                return;

            if (List == null || List.Elements == null)
                return;

            if (showInOverview)
            {
                if (!List.ContainsReminder(reminder))
                    await List.AddReminder(reminder);
                else
                    await List.RefreshReminder(reminder);
            }
            else
            {
                if (List.ContainsReminder(reminder))
                    await List.RemoveReminder(reminder);
            }
        }

        /// <summary>
        /// Removal goes by Guid alone, so the reminder object is not needed. Each container
        /// forwards the Guid to its list without a Contains check.
        /// </summary>
        private static async System.Threading.Tasks.Task RemoveReminder(Guid reminder)
        {
            if (reminder == Guid.Empty)
                return;

            foreach (OverviewContainer container in GetContainers())
                await container.DoRemoveReminder(reminder);
        }

        private async System.Threading.Tasks.Task DoRemoveReminder(Guid reminder)
        {
            if (reminder == Guid.Empty)
                return;

            if (List == null || List.Elements == null)
                return;

            await List.RemoveReminder(reminder);
        }

        /// <summary>
        /// Only the appointment and showInOverview are passed on to the instances.
        /// </summary>
        private static async System.Threading.Tasks.Task RefreshAppointment(Appointment appointment, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons, List<Guid> showForResources)
        {
            if (appointment == null || appointment.Guid == null || appointment.Guid == Guid.Empty)
                return;

            foreach (OverviewContainer container in GetContainers())
                await container.DoRefreshAppointment(appointment, showInOverview);
        }

        /// <summary>
        /// Follows the same add, refresh or remove rule as DoRefreshReminder, using the appointment
        /// checks on the list.
        /// </summary>
        private async System.Threading.Tasks.Task DoRefreshAppointment(Appointment appointment, bool showInOverview)
        {
            if (appointment == null || appointment.Guid == null || appointment.Guid == Guid.Empty)
                return;

            if (List == null || List.Elements == null)
                return;

            if (showInOverview)
            {
                if (!List.ContainsAppointment(appointment))
                    await List.AddAppointment(appointment);
                else
                    await List.RefreshAppointment(appointment);
            }
            else
            {
                if (List.ContainsAppointment(appointment))
                    await List.RemoveAppointment(appointment);
            }
        }

        /// <summary>
        /// Removal by Guid, fanned out to each container like RemoveReminder.
        /// </summary>
        private static async System.Threading.Tasks.Task RemoveAppointment(Guid appointment)
        {
            if (appointment == Guid.Empty)
                return;

            foreach (OverviewContainer container in GetContainers())
                await container.DoRemoveAppointment(appointment);
        }

        private async System.Threading.Tasks.Task DoRemoveAppointment(Guid appointment)
        {
            if (appointment == Guid.Empty)
                return;

            if (List == null || List.Elements == null)
                return;

            await List.RemoveAppointment(appointment);
        }

        /// <summary>
        /// Only the task and showInOverview are passed on to the instances.
        /// </summary>
        private static async System.Threading.Tasks.Task RefreshTask(Complete.Task task, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons, List<Guid> showForCategories)
        {
            if (task == null || task.Guid == null || task.Guid == Guid.Empty)
                return;

            foreach (OverviewContainer container in GetContainers())
                await container.DoRefreshTask(task, showInOverview);
        }

        /// <summary>
        /// Follows the same add, refresh or remove rule as DoRefreshReminder, using the task checks
        /// on the list.
        /// </summary>
        private async System.Threading.Tasks.Task DoRefreshTask(Complete.Task task, bool showInOverview)
        {
            if (task == null || task.Guid == null || task.Guid == Guid.Empty)
                return;

            if (List == null || List.Elements == null)
                return;

            if (showInOverview)
            {
                if (!List.ContainsTask(task))
                    await List.AddTask(task);
                else
                    await List.RefreshTask(task);
            }
            else
            {
                if (List.ContainsTask(task))
                    await List.RemoveTask(task);
            }
        }

        /// <summary>
        /// Removal by Guid, fanned out to each container like RemoveReminder.
        /// </summary>
        private static async System.Threading.Tasks.Task RemoveTask(Guid task)
        {
            if (task == Guid.Empty)
                return;

            foreach (OverviewContainer container in GetContainers())
                await container.DoRemoveTask(task);
        }

        private async System.Threading.Tasks.Task DoRemoveTask(Guid task)
        {
            if (task == Guid.Empty)
                return;

            if (List == null || List.Elements == null)
                return;

            await List.RemoveTask(task);
        }

    }
}
