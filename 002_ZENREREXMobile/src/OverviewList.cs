/*
 * Builds a date-grouped overview of reminders, appointments and tasks from one Overview request.
 * GetElements fetches all three lists unless doNotLoadData is set. It then files each item under a
 * day in a SortedDictionary, puts a header before each day and remembers an element near today,
 * which ActivateFirstElement scrolls to. Items without a usable date are filed under today, and
 * today's header says it also holds undated entries. The Add, Refresh and Remove methods edit the
 * loaded lists and rebuild through ReloadElementsWithoutLoadingData without a new request, and
 * each rebuild creates new element objects for every item.
 */
using System;
using System.Collections.Generic;

using System.Threading.Tasks;

namespace ZENREREX.Mobile
{
	namespace Lists
	{
		public class OverviewList: ZENREREX.Core.UI.ElementList
		{
			#region Data

			/// <summary>
			/// Each list stays null until the first load, and until then the Contains, Add, Refresh
			/// and Remove methods for it do nothing.
			/// </summary>
			List<ReminderBase> reminders = null;
			List<AppointmentBase> appointments = null;
			List<TaskBase> tasks = null;

			bool doNotLoadData = false;

			#endregion

			#region Interface

			public OverviewList()
			{
			}

			async Task ReloadElementsWithoutLoadingData()
			{
				await ReloadElementsWithoutLoadingData(false);
			}

			/// <summary>
			/// Passes activateFirstElement as the first argument and its opposite as the last two;
			/// the finally block clears the flag even when the reload throws.
			/// </summary>
			internal async Task ReloadElementsWithoutLoadingData(bool activateFirstElement)
			{
				doNotLoadData = true;

				try
				{
					await ReloadElements(activateFirstElement, false, !activateFirstElement, !activateFirstElement);
				}
				finally
				{
					doNotLoadData = false;
				}
			}

			#endregion

			#region Methods

			protected async override Task<List<ZENREREX.Core.UI.IElement>> GetElements()
			{
				SortedDictionary<DateTime, SortedList<string, ZENREREX.Core.UI.IElement>> sortedElements;

				List<ZENREREX.Core.UI.IElement> result;

				if (!doNotLoadData)
				{
					// One request returns all three kinds, always including unconfirmed
					// appointments; birthdays are requested only while the setting is on.
					Server.OverviewResponse response = await Client.GetAsync(new Server.OverviewRequest()
					{
						Kind = Server.OverviewRequestKinds.Reminders,
						IncludeUnconfirmedAppointments = true,
						IncludeBirthdays = Settings.OverviewShowBirthdays
					});

					// On each full load the lists are replaced, not cleared, and a null collection
					// in the response leaves the matching list empty.
					reminders = new List<ReminderBase>();

					if (response.Reminders != null)
					{
						foreach (ReminderForList reminder in response.Reminders)
						{
							reminders.Add(reminder);
						}
					}

					appointments = new List<AppointmentBase>();
					if (response.Appointments != null)
					{
						foreach (AppointmentForList appointment in response.Appointments)
						{
							appointments.Add(appointment);
						}
					}

					tasks = new List<TaskBase>();
					if (response.Tasks != null)
					{
						foreach (TaskForList task in response.Tasks)
						{
							tasks.Add(task);
						}
					}
				}

				sortedElements = new SortedDictionary<DateTime, SortedList<string, ZENREREX.Core.UI.IElement>>();

				if (reminders != null)
				{
					SortedList<string, ZENREREX.Core.UI.IElement> subList = null;
					foreach (ReminderBase reminder in reminders)
					{
						// Birthday reminders are skipped while the setting is off, and this also
						// applies when rebuilding from data loaded before the setting changed.
						if (reminder.IsBirthday == true && !Settings.OverviewShowBirthdays)
						{
                        }
                        else
						{
							DateTime key;
							// Only the date part is kept, so all reminders of one day share one
							// group and header; a reminder without a date goes under today.
							if (reminder.DateTime != null && reminder.HasDate)
							{
								key = reminder.DateTime.Value.Date;
							}
							else
							{
								key = DateTime.Now.Date; // aka without date
							}

							// TryGetValue sets subList to null on a miss, so the check below
							// creates the day's group instead of reusing the previous item's
							// group.
							sortedElements.TryGetValue(key, out subList);

							if (subList == null)
							{
								subList = new SortedList<string, ZENREREX.Core.UI.IElement>();
								sortedElements.Add(key, subList);
							}

							// Within a day, keys sort by the item's text and then its Guid; the
							// random Guid suffix keeps keys unique, because SortedList.Add throws
							// on a duplicate.
							subList.Add(reminder.ToString(true) + reminder.Guid.ToString() + Guid.NewGuid().ToString(), new Elements.ReminderElement(reminder));
						}
					}
				}

				if (appointments != null)
				{
					SortedList<string, ZENREREX.Core.UI.IElement> subList = null;
					foreach (AppointmentBase appointment in appointments)
					{
						DateTime key;
						if (appointment.Start != null)
						{
							key = appointment.Start.Value.Date;
						}
						else
						{
							key = DateTime.MinValue;
						}
						// A missing start becomes MinValue, so it and any start in or before 1900
						// count as undated and are filed under today.
						if (key.Year <= 1900)
						{
							key = DateTime.Now.Date; // aka without date
						}

						sortedElements.TryGetValue(key, out subList);

						if (subList == null)
						{
							subList = new SortedList<string, ZENREREX.Core.UI.IElement>();
							sortedElements.Add(key, subList);
						}

						subList.Add(appointment.ToString(true) + appointment.Guid.ToString() + Guid.NewGuid().ToString(), new Elements.AppointmentElement(appointment));
					}
				}
				
				// While the setting is off, tasks stay loaded but get no elements, so RemoveTask
				// then finds no TaskElement and only edits the list.
				if (tasks != null && Settings.OverviewShowTasks)
				{
					SortedList<string, ZENREREX.Core.UI.IElement> subList = null;
					foreach (TaskBase task in tasks)
					{
						DateTime key;
						// DueDate takes precedence over Date; with neither, or with a year up to
						// 1900, the task is filed under today.
						if (task.DueDate != null)
						{
							// Like reminders and appointments, the task is grouped by its date
							// only, so it joins the single group and header of that day.
							key = task.DueDate.Value.Date;
						}
						else if (task.Date != null)
						{
							key = task.Date.Value.Date;
						}
						else
						{
							key = DateTime.MinValue;
						}
						if (key.Year <= 1900)
						{
							key = DateTime.Now.Date; // aka without date
						}

						sortedElements.TryGetValue(key, out subList);

						if (subList == null)
						{
							subList = new SortedList<string, ZENREREX.Core.UI.IElement>();
							sortedElements.Add(key, subList);
						}

						subList.Add(task.ToString(true) + task.Guid.ToString() + Guid.NewGuid().ToString(), new Elements.TaskElement(task));
					}
				}

				result = new List<ZENREREX.Core.UI.IElement>();

				// Reset on every build so that a target from an earlier build is never scrolled
				// to.
				elementToActivate = null;
				foreach (DateTime date in sortedElements.Keys)
				{
					string s = Global.DateToString(date, true, true);
					// Today's group also holds undated items, so its header gains the without-date
					// text.
					if (date.Date == DateTime.Now.Date)
					{
						s += " / " + LocalizedStrings.WithoutDateLower;
					}

					result.Add(new ZENREREX.Core.UI.HeaderElement(s));

					SortedList<string, ZENREREX.Core.UI.IElement> subList = sortedElements[date];
					foreach (ZENREREX.Core.UI.IElement element in subList.Values)
					{
						if (elementToActivate == null)
						{
							// The first element of the first day on or after today sets the
							// target: the entry just before that day's header, or the header
							// itself when it is first. Yesterday with items a and b, then today,
							// gives [H1, a, b, H2] here, Count 4, so b is chosen; if today is the
							// first day, [H2] gives H2.
							if (date.Date >= DateTime.Now.Date)
							{
								if (result.Count > 1)
								{
									elementToActivate = result[result.Count - 1 - 1];
								}
								else
								{
									elementToActivate = result[result.Count - 1];
								}
							}
						}

						result.Add(element);
					}
				}
                
				return result;
			}

			ZENREREX.Core.UI.IElement elementToActivate = null;

			protected override void ActivateFirstElement()
			{
				// The base activation runs first; the scroll follows only when a target was found,
				// so with all items in the past nothing is scrolled.
				base.ActivateFirstElement();

				if (elementToActivate != null)
				{
					ScrollToElement(elementToActivate);
				}
			}

			#region Reminder

			/// <summary>
			/// Matches by Guid, not by object; a null, missing or empty Guid never matches.
			/// </summary>
			public bool ContainsReminder(ReminderBase reminder)
			{
				if (reminders == null)
				{
					return false;
				}

				if (reminder == null || !reminder.Guid.HasValue || reminder.Guid.Value == Guid.Empty)
				{
					return false;
				}
				
				foreach (ReminderBase current in reminders)
				{
					if (current.Guid == reminder.Guid)
					{
						return true;
					}
				}

				return false;
			}

			public async Task AddReminder(ReminderBase reminder)
			{
				if (reminders == null)
				{
					return;
				}

				if (reminder == null || !reminder.Guid.HasValue || reminder.Guid.Value == Guid.Empty)
				{
					return;
				}

				// The reminder is added only in memory, and the rebuild places it in its day
				// group.
				reminders.Add(reminder);

				await ReloadElementsWithoutLoadingData();
			}

			public async Task RefreshReminder(ReminderBase reminder)
			{
				if (reminders == null)
				{
					return;
				}

				if (reminder == null || !reminder.Guid.HasValue || reminder.Guid.Value == Guid.Empty)
				{
					return;
				}

				foreach (ReminderBase current in reminders)
				{
					if (current.Guid == reminder.Guid)
					{
						// Any selection is ended before the item with the same Guid is replaced;
						// the break below is needed because the list changed during enumeration.
						this.GetContainer().EndSelection();

						reminders.Remove(current);

						reminders.Add(reminder);

						await ReloadElementsWithoutLoadingData();
						break;
					}
				}
			}

			public async Task RemoveReminder(ReminderBase reminder)
			{
				if (reminder == null || !reminder.Guid.HasValue || reminder.Guid.Value == Guid.Empty)
				{
					return;
				}

				await RemoveReminder(reminder.Guid.Value);
			}

			public async Task RemoveReminder(Guid reminder)
			{
				if (reminders == null)
				{
					return;
				}

				if (reminder == Guid.Empty)
				{
					return;
				}

				// The shown element is removed directly without a rebuild, then the reminder
				// leaves the backing list so later rebuilds do not restore it; each loop stops at
				// its first match.
				foreach (ZENREREX.Core.UI.IElement element in Elements)
				{
					if (element is Mobile.Elements.ReminderElement && ((Mobile.Elements.ReminderElement)element).Reminder != null)
					{
						if (((Mobile.Elements.ReminderElement)element).Reminder.Guid == reminder)
						{
							this.GetContainer().EndSelection();

							await RemoveElementAsync(element);

							break;
						}
					}
				}

				foreach (ReminderBase current in reminders)
				{
					if (current.Guid == reminder)
					{
						reminders.Remove(current);

						break;
					}
				}
			}

			#endregion

			#region Appointment

			public bool ContainsAppointment(AppointmentBase appointment)
			{
				if (appointments == null)
				{
					return false;
				}

				if (appointment == null || !appointment.Guid.HasValue || appointment.Guid.Value == Guid.Empty)
				{
					return false;
				}

				foreach (AppointmentBase current in appointments)
				{
					if (current.Guid == appointment.Guid)
					{
						return true;
					}
				}

				return false;
			}

			public async Task AddAppointment(AppointmentBase appointment)
			{
				if (appointments == null)
				{
					return;
				}

				if (appointment == null || !appointment.Guid.HasValue || appointment.Guid.Value == Guid.Empty)
				{
					return;
				}

				// Like reminders, the appointment is added only in memory and shown under its
				// start date, or under today when it has none.
				appointments.Add(appointment);

				await ReloadElementsWithoutLoadingData();
			}

			public async Task RefreshAppointment(AppointmentBase appointment)
			{
				if (appointments == null)
				{
					return;
				}

				if (appointment == null || !appointment.Guid.HasValue || appointment.Guid.Value == Guid.Empty)
				{
					return;
				}

				foreach (AppointmentBase current in appointments)
				{
					if (current.Guid == appointment.Guid)
					{
						// Replacement is by Guid, and the break right after is needed because the
						// list was modified during enumeration.
						this.GetContainer().EndSelection();

						appointments.Remove(current);

						appointments.Add(appointment);

						await ReloadElementsWithoutLoadingData();
						break;
					}
				}
			}

			public async Task RemoveAppointment(AppointmentBase appointment)
			{
				if (appointment == null || !appointment.Guid.HasValue || appointment.Guid.Value == Guid.Empty)
				{
					return;
				}

				await RemoveAppointment(appointment.Guid.Value);
			}

			public async Task RemoveAppointment(Guid appointment)
			{
				if (appointments == null)
				{
					return;
				}

				if (appointment == Guid.Empty)
				{
					return;
				}

				// The same two steps as for reminders: the visible element first, then the backing
				// list.
				foreach (ZENREREX.Core.UI.IElement element in Elements)
				{
					if (element is Mobile.Elements.AppointmentElement && ((Mobile.Elements.AppointmentElement)element).Appointment != null)
					{
						if (((Mobile.Elements.AppointmentElement)element).Appointment.Guid == appointment)
						{
							this.GetContainer().EndSelection();

							await RemoveElementAsync(element);

							break;
						}
					}
				}

				foreach (AppointmentBase current in appointments)
				{
					if (current.Guid == appointment)
					{
						appointments.Remove(current);

						break;
					}
				}
			}

			#endregion

			#region Task

			public bool ContainsTask(TaskBase task)
			{
				if (tasks == null)
				{
					return false;
				}

				if (task == null || !task.Guid.HasValue || task.Guid.Value == Guid.Empty)
				{
					return false;
				}

				foreach (TaskBase current in tasks)
				{
					if (current.Guid == task.Guid)
					{
						return true;
					}
				}

				return false;
			}

			public async Task AddTask(TaskBase task)
			{
				if (tasks == null)
				{
					return;
				}

				if (task == null || !task.Guid.HasValue || task.Guid.Value == Guid.Empty)
				{
					return;
				}

				// The task is added in memory and gets an element only while tasks are shown.
				tasks.Add(task);

				await ReloadElementsWithoutLoadingData();
			}

			public async Task RefreshTask(TaskBase task)
			{
				if (tasks == null)
				{
					return;
				}

				if (task == null || !task.Guid.HasValue || task.Guid.Value == Guid.Empty)
				{
					return;
				}

				foreach (TaskBase current in tasks)
				{
					if (current.Guid == task.Guid)
					{
						this.GetContainer().EndSelection();

						tasks.Remove(current);

						tasks.Add(task);

						await ReloadElementsWithoutLoadingData();
						break;
					}
				}
			}

			public async Task RemoveTask(TaskBase task)
			{
				if (task == null || !task.Guid.HasValue || task.Guid.Value == Guid.Empty)
				{
					return;
				}

				await RemoveTask(task.Guid.Value);
			}

			public async Task RemoveTask(Guid task)
			{
				if (tasks == null)
				{
					return;
				}

				if (task == Guid.Empty)
				{
					return;
				}

				// The element is removed directly, then the task leaves the backing list; each
				// loop stops at its first match.
				foreach (ZENREREX.Core.UI.IElement element in Elements)
				{
					if (element is Mobile.Elements.TaskElement && ((Mobile.Elements.TaskElement)element).Task != null)
					{
						if (((Mobile.Elements.TaskElement)element).Task.Guid == task)
						{
							this.GetContainer().EndSelection();

							await RemoveElementAsync(element);

							break;
						}
					}
				}

				foreach (TaskBase current in tasks)
				{
					if (current.Guid == task)
					{
						tasks.Remove(current);

						break;
					}
				}
			}

			#endregion

			#endregion
		}
	}
}
