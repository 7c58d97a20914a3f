/*
 * Builds a calendar view for a user or group, or for a resource, from appointments, reminders and
 * tasks. GetElements fetches a one-month window from the server, sorts every entry under a header
 * for its day, and reuses element objects through elementsCache. GetMoreElements pulls the next
 * month, appends it to the same lists and regroups without fetching again. The reminder and task
 * methods change those lists in place, then either regroup or remove the one visible element. The
 * lists, elementsCache, lastUntilDate and count are shared by every method here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using ServiceStack.ServiceHost;

namespace ZENREREX.Mobile.Lists
{
	public class CalendarList : AppointmentsList
	{
		/// <summary>
		/// Last day of the loaded window. It stays at MinValue until the first fetch, and each
		/// GetMoreElements call moves it forward one month.
		/// </summary>
		private DateTime lastUntilDate = DateTime.MinValue;
		private List<ReminderBase> reminders;
		private List<TaskBase> tasks;
		/// <summary>
		/// Set only after a server fetch. HasMoreElements returns it, so paging is offered only
		/// once a first window exists.
		/// </summary>
		private bool loaded = false;
        /// <summary>
        /// Picked while GetElements builds the list and used as the scroll target by
        /// ActivateFirstElement.
        /// </summary>
        private IElement elementToActivate;

		public CalendarList()
			: base()
		{
		}

		public CalendarList(UserBase userOrGroup)
			: base(userOrGroup)
		{
		}

        public CalendarList(AppointmentsResource resource)
            : base(resource)
		{
		}

        protected override async Task<List<IElement>> GetElements()
		{
			// With neither a user or group nor a resource, nothing is fetched, and any lists
			// already held are still grouped below.
			if (userOrGroup != null || resource != null)
			{
				// When doNotLoadData is set, the lists held from earlier are regrouped without a
				// server call.
				if (!this.doNotLoadData)
				{
                    // The window ends one month from today, minus a day. For example, day 15 of a
                    // month gives day 14 of the next month.
                    this.lastUntilDate = DateTime.Now.Date.AddMonths(1).AddDays(-1);
                    // A resource takes priority over userOrGroup for both Kind and Parent.
                    // Reminders and tasks are requested only for a user or group whose settings
                    // allow them.
                    var response = await Client.GetAsync(new AppointmentsRequest() { Kind = this.resource != null ? AppointmentsRequestKinds.Resource : AppointmentsRequestKinds.Group, Parent = this.resource != null ? this.resource.Guid : this.userOrGroup.Guid, Active = true, InActive = false, IncludeUnconfirmedAppointments = true, IncludeReminders = this.userOrGroup != null && Settings.CalendarShowReminders, IncludeBirthdays = Settings.CalendarShowBirthdays, IncludeTasks = this.userOrGroup != null && Settings.CalendarShowTasks, UntilDate = this.lastUntilDate });
					// A fresh fetch starts a new cache, so every element is rebuilt from the new
					// objects rather than reused.
					this.elementsCache = new Dictionary<object, IElement>();

					this.appointments = new List<AppointmentBase>();

                    if (response.Appointments != null)
                    {
                        foreach (var appointment in response.Appointments)
                        {
                            this.appointments.Add(appointment);
                            this.count++;
                        }
                    }

					this.reminders = new List<ReminderBase>();

					if (response.Reminders != null)
					{
                        foreach (var reminder in response.Reminders)
						{
                            this.reminders.Add(reminder);
							this.count++;
						}
					}

					this.tasks = new List<TaskBase>();

					if (response.Tasks != null)
					{
                        foreach (var task in response.Tasks)
						{
                            this.tasks.Add(task);
							this.count++;
						}
					}

                    this.loaded = true;
				}
            }

			// The outer SortedDictionary keeps day headers in date order. Each inner SortedList
			// orders a day's entries by their string key.
			var datesToItem = new SortedDictionary<DateTime, SortedList<string, IElement>>();

			if (this.appointments != null)
			{
				SortedList<string, IElement> itemList = null;

				foreach (var item in this.appointments)
				{
                    // A missing start, or any year up to 1900, files the appointment under today.
                    var key = item.Start.HasValue ? item.Start.Value.Date : DateTime.MinValue;
                    if (key.Year <= 1900)
					{
                        key = DateTime.Now.Date;
					}
                    // When the day is absent, TryGetValue sets itemList to null. The previous
                    // day's list is therefore never reused by mistake.
                    datesToItem.TryGetValue(key, out itemList);

					if (itemList == null)
					{
						itemList = new SortedList<string, IElement>();
                        datesToItem.Add(key, itemList);
					}

					AppointmentElement element;
					IElement cachedElement;

					// The cache is keyed by the item object itself. Regrouping the same objects
					// returns the same elements instead of new ones.
					if (!this.elementsCache.TryGetValue(item, out cachedElement))
					{
						element = new AppointmentElement(item);
                        this.elementsCache.Add(item, element);
					}
					else
					{
						element = (AppointmentElement)cachedElement;
					}

                    // The key is the item's text, then its Guid, then a new random Guid. The
                    // random suffix keeps keys unique, so SortedList.Add cannot throw on duplicate
                    // text. Entries with equal text and Guid end up in arbitrary order.
                    itemList.Add(item.ToString(true) + item.Guid.ToString() + Guid.NewGuid().ToString(), element);
				}
			}

			if (this.reminders != null)
			{
				SortedList<string, IElement> itemList = null;

				foreach (var item in this.reminders)
				{
                    // Birthdays are filtered here as well as in the request. Turning the setting
                    // off and regrouping without a fetch therefore hides birthdays already held.
                    if(!item.IsBirthday.GetValueOrDefault() || Settings.CalendarShowBirthdays) {
                        // A reminder without a date goes under today. Unlike appointments and
                        // tasks, no check for year 1900 is applied.
                        var key = item.DateTime.HasValue ? item.DateTime.Value.Date : DateTime.Now.Date;
                        datesToItem.TryGetValue(key, out itemList);

                        if (itemList == null)
                        {
                            itemList = new SortedList<string, IElement>();
                            datesToItem.Add(key, itemList);
                        }

                        ReminderElement element;
                        IElement cachedElement;

                        if (!this.elementsCache.TryGetValue(item, out cachedElement))
                        {
                            element = new ReminderElement(item);
                            this.elementsCache.Add(item, element);
                        }
                        else
                        {
                            element = (ReminderElement)cachedElement;
                        }

                        itemList.Add(item.ToString(true) + item.Guid.ToString() + Guid.NewGuid().ToString(), element);
					}
				}
			}

			if (this.tasks != null)
			{
				SortedList<string, IElement> itemList = null;

				foreach (var item in this.tasks)
				{
                    DateTime key;
                    if (item.DueDate.HasValue)
                    {
                        // The due date takes priority over the task date. Only the calendar day is
                        // used, so a due date with a time of day falls under that day's header.
                        key = item.DueDate.Value.Date;
                    }
                    else if (item.Date.HasValue)
                    {
                        key = item.Date.Value.Date;
                    }
                    else
                    {
                        // MinValue fails the year check below, so a task with neither date lands
                        // under today.
                        key = DateTime.MinValue;
                    }
                    if (key.Year <= 1900)
                    {
                        key = DateTime.Now.Date;
                    }
                    datesToItem.TryGetValue(key, out itemList);

					if (itemList == null)
					{
						itemList = new SortedList<string, IElement>();
                        datesToItem.Add(key, itemList);
					}

					TaskElement element;
					IElement cachedElement;

					if (!this.elementsCache.TryGetValue(item, out cachedElement))
					{
						element = new TaskElement(item);
                        this.elementsCache.Add(item, element);
					}
					else
					{
						element = (TaskElement)cachedElement;
					}

                    itemList.Add(item.ToString(true) + item.Guid.ToString() + Guid.NewGuid().ToString(), element);
				}
			}

			var elements = new List<IElement>();
            // Reset on every build so a target from an earlier build is not kept.
            this.elementToActivate = null;

			foreach (var key in datesToItem.Keys)
			{
				// Undated entries are filed under today, so today's header also carries the
				// "without date" label.
				var headerText = Global.DateToString(key, true, true);
                if (key.Date == DateTime.Now.Date)
				{
					headerText = headerText + " / " + LocalizedStrings.WithoutDateLower;
				}

				HeaderElement headerElement;
				IElement cachedElement;

				// Headers are cached under their DateTime key, in the same dictionary that holds
				// item objects.
				if (!this.elementsCache.TryGetValue(key, out cachedElement))
				{
					headerElement = new HeaderElement(headerText);
					this.elementsCache.Add(key, headerElement);
				}
				else
				{
					headerElement = (HeaderElement)cachedElement;
				}

				elements.Add(headerElement);

                var itemList = datesToItem[key];

				foreach (var element in itemList.Values)
				{
                    // The target is set once, at the first entry dated today or later. At that
                    // point the last element is that day's header. With more than one element, the
                    // element just before the header is taken instead. Example: for [H1, A, H2],
                    // where H2 is today's header, Count is 3 and index 1, entry A, is chosen. When
                    // only the header exists, the header itself is taken.
                    if (this.elementToActivate == null && key.Date >= DateTime.Now.Date) {
                        if (elements.Count > 1) {
                            this.elementToActivate = elements[elements.Count - 1 - 1];
                        } else {
                            this.elementToActivate = elements[elements.Count - 1];
                        }
                    }

                    elements.Add(element);
				}
			}

            // With no entries at all, the list gets one placeholder row that cannot be clicked.
            if (elements.Count == 0) {
                elements.Add(new ImageLabelElement(Client.ImageFromName("Information"), Core.Localization.GetString("NoEntriesAvailable"), Color.ForegroundGray) { Clickable = false });
            }

            return elements;
		}

        /// <summary>
        /// Changes the parent that the request is built from, then reloads the list through the
        /// base class.
        /// </summary>
        internal async Task ReloadForOtherParent(UserBase userOrGroup, AppointmentsResource resource) {
            this.userOrGroup = userOrGroup;
            this.resource = resource;
            await ReloadElements(true, true, false, false);
        }

        protected override void ActivateFirstElement()
		{
			// The base activation runs first. The scroll then moves the view to the entry picked
			// in GetElements, if there is one.
			base.ActivateFirstElement();

            if (this.elementToActivate != null) {
                this.ScrollToElement(this.elementToActivate);
            }
		}

		/// <summary>
		/// True once data has been fetched, so paging keeps asking for another month from then on.
		/// </summary>
		protected override bool HasMoreElements
		{
			get
			{
				return this.loaded;
			}
		}

		protected override async Task<List<IElement>> GetMoreElements()
		{
            // Requests the month after the current window. Example: an end of day 14 gives a
            // request from day 15 to day 14 of the following month. The request uses the same
            // parent, kind and include rules as GetElements.
            var response = await Client.GetAsync(new AppointmentsRequest() { Kind = this.resource != null ? AppointmentsRequestKinds.Resource : AppointmentsRequestKinds.Group, Parent = this.resource != null ? this.resource.Guid : this.userOrGroup.Guid, Active = true, InActive = false, IncludeUnconfirmedAppointments = true, IncludeReminders = this.userOrGroup != null && Settings.CalendarShowReminders, IncludeBirthdays = Settings.CalendarShowBirthdays, IncludeTasks = this.userOrGroup != null && Settings.CalendarShowTasks, FromDate = this.lastUntilDate.AddDays(1), UntilDate = this.lastUntilDate.AddMonths(1) });

            // The window end moves forward even when the month turns out empty. A later call
            // therefore asks for the month after.
            this.lastUntilDate = this.lastUntilDate.AddMonths(1);

			var anyEntryFound = false;

            if (response.Appointments != null && response.Appointments.Count > 0)
            {
                foreach (var appointment in response.Appointments)
                {
                    this.appointments.Add(appointment);
                    this.count++;
                }

				anyEntryFound = true;
            }

            if (response.Reminders != null && response.Reminders.Count > 0)
            {
                foreach (var reminder in response.Reminders)
                {
                    this.reminders.Add(reminder);
                    this.count++;
                }

				anyEntryFound = true;
            }

            if (response.Tasks != null && response.Tasks.Count > 0)
            {
                foreach (var task in response.Tasks)
                {
                    this.tasks.Add(task);
                    this.count++;
                }

				anyEntryFound = true;
            }

			// The list is regrouped only when something new arrived. An empty month leaves the
			// shown elements as they were.
			if (anyEntryFound)
			{
				await this.ReloadElementsWithoutLoadingData();
			}

			// The updated list comes from the regroup above, so this method returns no elements of
			// its own.
			return null;
		}

		/// <summary>
		/// Matches on Guid, not on object identity. A null reminder, a missing Guid or an empty
		/// Guid gives false.
		/// </summary>
		public bool ContainsReminder(ReminderBase reminder)
		{
            if (this.reminders == null)
            {
                return false;
            }

            if (reminder == null || reminder.Guid == null || reminder.Guid.Value == Guid.Empty)
            {
                return false;
            }

            foreach (var itemReminder in this.reminders)
            {
                if (itemReminder.Guid == reminder.Guid)
                {
                    return true;
                }
            }

			return false;
		}

		/// <summary>
		/// Expects a loaded calendar, since reminders is only created by GetElements. The regroup
		/// files the new entry under its day.
		/// </summary>
		public async Task AddReminder(ReminderBase reminder)
		{
            this.reminders.Add(reminder);
			await this.ReloadElementsWithoutLoadingData();
		}

        /// <summary>
        /// Swaps the held reminder that has the same Guid for the given object. If none matches,
        /// nothing happens.
        /// </summary>
        public async Task RefreshReminder(ReminderBase reminder)
        {
            if (this.reminders == null)
            {
                return;
            }

            if (reminder == null || reminder.Guid == null || reminder.Guid.Value == Guid.Empty)
            {
                return;
            }

            foreach (var itemReminder in this.reminders)
            {
                if (itemReminder.Guid == reminder.Guid)
                {
                    // Any selection is ended before the list changes. The calendar container is
                    // used when one is set, and GetContainer otherwise.
                    if (this.calendarContainer != null) {
                        this.calendarContainer.EndSelection();
                    } else {
                        this.GetContainer().EndSelection();
                    }

                    this.reminders.Remove(itemReminder);

                    // Dropping the old object's cache entry forces a new element to be built from
                    // the updated reminder.
                    if (this.elementsCache.ContainsKey(itemReminder))
                    {
                        this.elementsCache.Remove(itemReminder);
                    }

                    this.reminders.Add(reminder);
                    await this.ReloadElementsWithoutLoadingData();
                    // Returns right away, because going on with the foreach after changing the
                    // list would throw.
                    return;
                }
            }
        }

		public async Task RemoveReminder(ReminderBase reminder)
		{
            // The same guards as ContainsReminder apply before delegating to the Guid overload.
            if (reminder == null || reminder.Guid == null || reminder.Guid.Value == Guid.Empty)
            {
                return;
            }

            await this.RemoveReminder(reminder.Guid.Value);
		}

		public async Task RemoveReminder(Guid reminder)
		{
            if (this.reminders == null)
            {
                return;
            }

            if (reminder == Guid.Empty)
            {
                return;
            }

            // Removes at most one visible element, the first ReminderElement with a matching Guid.
            // There is no regroup, so no other element is rebuilt.
            foreach (var element in this.Elements)
			{
				if (element is ReminderElement && ((ReminderElement)element).Reminder != null && ((ReminderElement)element).Reminder.Guid == reminder)
				{
                    if (this.calendarContainer != null) {
                        this.calendarContainer.EndSelection();
                    } else {
                        this.GetContainer().EndSelection();
                    }

                    await this.RemoveElementAsync(element);
					break;
				}
			}

            // Then removes the held reminder and its cache entry. The break ends the loop before
            // the changed list can be enumerated again.
            foreach (var itemReminder in this.reminders)
            {
                if (itemReminder.Guid == reminder)
                {
                    this.reminders.Remove(itemReminder);

                    if (this.elementsCache.ContainsKey(itemReminder))
                    {
                        this.elementsCache.Remove(itemReminder);
                    }

                    break;
                }
            }
		}

        /// <summary>
        /// Same Guid-based matching as ContainsReminder, applied to tasks.
        /// </summary>
        public bool ContainsTask(TaskBase task)
        {
            if (this.tasks == null)
            {
                return false;
            }

            if (task == null || task.Guid == null || task.Guid.Value == Guid.Empty)
            {
                return false;
            }

            foreach (var itemTask in this.tasks)
            {
                if (itemTask.Guid == task.Guid)
                {
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Like AddReminder, this expects tasks to exist already from a load.
		/// </summary>
		public async Task AddTask(TaskBase task)
        {
            this.tasks.Add(task);
			await this.ReloadElementsWithoutLoadingData();
		}

        /// <summary>
        /// Replaces the held task that has the same Guid, drops its cached element and regroups. If
        /// no task matches, nothing happens.
        /// </summary>
        public async Task RefreshTask(TaskBase task)
        {
            if (this.tasks == null)
            {
                return;
            }

            if (task == null || task.Guid == null || task.Guid.Value == Guid.Empty)
            {
                return;
            }

            foreach (var itemTask in this.tasks)
            {
                if (itemTask.Guid == task.Guid)
                {
                    if (this.calendarContainer != null) {
                        this.calendarContainer.EndSelection();
                    } else {
                        this.GetContainer().EndSelection();
                    }

                    // The old object leaves both the list and the cache before the new one is
                    // added.
                    this.tasks.Remove(itemTask);

                    if (this.elementsCache.ContainsKey(itemTask))
                    {
                        this.elementsCache.Remove(itemTask);
                    }

                    this.tasks.Add(task);
                    await this.ReloadElementsWithoutLoadingData();
                    // Returns at once, so the loop never continues over the changed list.
                    return;
                }
            }
        }

        public async Task RemoveTask(TaskBase task)
		{
            if (task == null || task.Guid == null || task.Guid.Value == Guid.Empty)
            {
				return;
			}

            await this.RemoveTask(task.Guid.Value);
		}

		/// <summary>
		/// Removes the first matching TaskElement from the view, then the matching held task and
		/// its cache entry. Each loop breaks straight after its change.
		/// </summary>
		public async Task RemoveTask(Guid task)
		{
            if (this.tasks == null)
            {
                return;
            }

            if (task == Guid.Empty)
            {
                return;
            }

            foreach (var element in this.Elements)
			{
				if (element is TaskElement && ((TaskElement)element).Task != null && ((TaskElement)element).Task.Guid == task)
				{
                    if (this.calendarContainer != null) {
                        this.calendarContainer.EndSelection();
                    } else {
                        this.GetContainer().EndSelection();
                    }

                    await this.RemoveElementAsync(element);
					break;
				}
			}

            foreach (var itemTask in this.tasks)
            {
                if (itemTask.Guid == task)
                {
                    this.tasks.Remove(itemTask);

                    if (this.elementsCache.ContainsKey(itemTask))
                    {
                        this.elementsCache.Remove(itemTask);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Drops the reminder and task lists before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			this.reminders = null;
            this.tasks = null;

			base.Dispose(disposing);
		}
	}
}
