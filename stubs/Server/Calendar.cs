// Replacement for the CRM server: appointments (by date range, users, groups, resources, contacts), reminders (with birthdays), tasks (by category, user, contact) and the overview.
using System;
using System.Collections.Generic;
using System.Linq;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Complete;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Server.Stub
{
	public static class Calendar
	{
		#region Appointments

		public static AppointmentsResponse Handle(AppointmentsRequest request, Session session)
		{
			Store store = session.Store;
			var response = new AppointmentsResponse();
			Appointment appointment = Occurrence(store, request.Guid, out _);
			switch (request.Kind)
			{
				case AppointmentsRequestKinds.GetAppointmentsForUserGroup:
				case AppointmentsRequestKinds.GetAppointmentsForResource:
				case AppointmentsRequestKinds.Contact:
					if (request.Kind == AppointmentsRequestKinds.GetAppointmentsForResource && request.Parent == null)
					{
						response.Resource = store.Find<AppointmentsResource>(request.Guid);
						break;
					}
					Guid owner = request.Parent ?? session.User.Guid.Value;
					HashSet<Guid> users = request.Kind == AppointmentsRequestKinds.GetAppointmentsForUserGroup ? Views.UserAndGroups(store, owner) : new HashSet<Guid>(Contacts.PersonsOf(store, owner).Select(p => p.Guid.Value)) { owner };
					var appointments = store.Appointments.Where(a => Concerns(a, users, request.IncludeUnconfirmedAppointments == true) && (a.Done == true ? request.InActive ?? true : request.Active ?? true));
					bool range = request.FromDate != null || request.UntilDate != null;
					DateTime from = request.FromDate ?? DateTime.MinValue, until = request.UntilDate ?? DateTime.MaxValue;
					if (until != DateTime.MaxValue && until.TimeOfDay == TimeSpan.Zero)
					{
						// A last day given without a time (as the List view asks by whole days) counts whole.
						until = until.AddDays(1).AddTicks(-1);
					}
					if (range)
					{
						appointments = appointments.SelectMany(a => Occurrences(a, until)).Where(a => a.Start <= until && (a.End ?? a.Start) >= from);
					}
					response.Appointments = Model.Page(appointments.OrderBy(a => a.Start).Select(a => Views.AppointmentForList(a, request.IncludeTimeInSubject == true)), request.PagingOffset, request.PagingLimit);
					response.Appointments.ForEach(a => ForUser(a, Occurrence(store, a.Guid, out _), session.User.Guid.Value));
					if (request.IncludeColor != true && range)
					{
						response.Appointments.ForEach(a => a.Color = null);
					}
					if (request.IncludeReminders == true || request.IncludeBirthdays == true)
					{
						response.Reminders = request.IncludeReminders == true
							? store.Reminders.Where(r => Assigned(r.AssignedTo, users) && r.DateTime >= from && r.DateTime <= until).OrderBy(r => r.DateTime).Select(Views.ReminderForList).ToList()
							: new List<ReminderForList>();
						if (request.IncludeBirthdays == true)
						{
							response.Reminders.AddRange(Birthdays(store, from == DateTime.MinValue ? DateTime.Today : from, until == DateTime.MaxValue ? DateTime.Today.AddDays(7) : until));
						}
					}
					if (request.IncludeTasks == true)
					{
						response.Tasks = store.Tasks.Where(t => Assigned(t.AssignedTo, users) && (request.IncludeDoneTasks == true || t.State != TaskStates.Done) && (t.DueDate ?? t.Date) >= from && (t.DueDate ?? t.Date) <= until)
							.OrderBy(t => t.DueDate ?? t.Date).Select(Views.TaskForList).ToList();
					}
					break;
				case AppointmentsRequestKinds.GetAppointmentForList:
					response.AppointmentForList = appointment != null ? ForUser(Views.AppointmentForList(appointment, false), appointment, session.User.Guid.Value) : null;
					break;
				case AppointmentsRequestKinds.GetAppointment:
					response.Appointment = appointment != null ? ForUser(Views.Rights(Model.Copy<Appointment>(appointment)), appointment, session.User.Guid.Value) : null;
					break;
				case AppointmentsRequestKinds.Appointment:
					if (appointment != null)
					{
						response.Appointment = Views.Rights(Model.Copy<Appointment>(appointment));
					}
					else if (request.Guid == null)
					{
						DateTime start = DateTime.Today.AddHours(DateTime.Now.Hour + 1);
						response.Appointment = Views.Rights(new Appointment
						{
							Guid = Guid.NewGuid(),
							Type = AppointmentTypes.Busy,
							Start = start,
							End = start.AddHours(1),
							AssignedTo = Views.Ref<UserBase>(store, request.Parent ?? session.User.Guid),
							CreatedBy = Views.Ref<UserBase>(store, session.User.Guid),
							Participants = new List<AppointmentParticipant>(),
							Links = new List<AppointmentLink>(),
							Alarms = new List<Alarm>()
						});
					}
					if (response.Appointment != null)
					{
						ForUser(response.Appointment, appointment ?? response.Appointment, session.User.Guid.Value).NotOrganizer = response.Appointment.StateOfUser != AppointmentParticipantStates.Owner;
					}
					response.AssignedToValues = Views.UserValues(store);
					response.CategoryValues = store.AppointmentsCategories;
					break;
				case AppointmentsRequestKinds.UsersGroupsAndResources:
				case AppointmentsRequestKinds.UsersGroupsAndResourcesWithAppointmentRights:
					response.Users = store.Users.Select(u => Model.Copy<User>(u)).ToList();
					response.UserGroups = store.UserGroups;
					response.Resources = store.Resources;
					break;
				case AppointmentsRequestKinds.CategoriesForUser:
					response.CategoryValues = store.AppointmentsCategories;
					break;
			}
			return response;
		}

		public static AppointmentsActionsResponse Handle(AppointmentsActionsRequest request, Session session)
		{
			Store store = session.Store;
			var response = new AppointmentsActionsResponse { Ok = true };
			// An occurrence of a recurring appointment is marked, answered or deleted with its series.
			List<Appointment> appointments = (request.Guids ?? new List<Guid>()).Select(g => Occurrence(store, g, out Appointment series) == null ? null : series).Where(a => a != null).Distinct().ToList();
			switch (request.Kind)
			{
				case AppointmentsActionsRequestKinds.Refresh:
					Show(store, session, response, Occurrence(store, request.Guids?.FirstOrDefault(), out _));
					break;
				case AppointmentsActionsRequestKinds.AddAppointment:
				case AppointmentsActionsRequestKinds.ModifyAppointment:
					if (request.Appointment == null)
					{
						response.Ok = false;
						response.Error = "No appointment to save.";
						break;
					}
					Appointment appointment = Occurrence(store, request.Appointment.Guid, out Appointment series);
					if (appointment != null && request.Kind == AppointmentsActionsRequestKinds.ModifyAppointment && Rule(series.RecurrenceRules) != null)
					{
						// A change to a recurring appointment: the client asks the user whether to split the series first.
						if (request.SplitRecurrenceOnSave == null)
						{
							response.Ok = false;
							response.AskIfSplitRecurrence = true;
							break;
						}
						appointment = ChangeRecurrence(store, series, appointment, request.Appointment, request.SplitRecurrenceOnSave == true);
					}
					else if (appointment != null)
					{
						store.Patch(appointment, request.Appointment);
					}
					else if (request.Kind == AppointmentsActionsRequestKinds.ModifyAppointment)
					{
						throw Store.Gone(typeof(Appointment));
					}
					else
					{
						appointment = store.Create(store.Appointments, request.Appointment);
						appointment.AssignedTo = appointment.AssignedTo ?? Views.Ref<UserBase>(store, session.User.Guid);
						appointment.CreatedBy = Views.Ref<UserBase>(store, session.User.Guid);
						appointment.Type = appointment.Type ?? AppointmentTypes.Busy;
					}
					if (appointment.End < appointment.Start)
					{
						appointment.End = appointment.Start;
					}
					Show(store, session, response, appointment);
					break;
				case AppointmentsActionsRequestKinds.MarkAsDone:
				case AppointmentsActionsRequestKinds.MarkAsNotDone:
					appointments.ForEach(a => a.Done = request.Kind == AppointmentsActionsRequestKinds.MarkAsDone);
					break;
				case AppointmentsActionsRequestKinds.Delete:
					store.Remove(store.Appointments, a => appointments.Contains(a));
					break;
				case AppointmentsActionsRequestKinds.ChangeState:
					appointments.ForEach(a => SetState(a, session.User.Guid.Value, request.State ?? AppointmentParticipantStates.Accepted));
					break;
			}
			return response;
		}

		/// <summary>
		/// The appointment, and if it recurs its further occurrences that start until the date: copies at their own times
		/// (IsVirtual), each with a Guid of its own, the series' Guid with its first four bytes turned by the days since the first.
		/// </summary>
		private static IEnumerable<Appointment> Occurrences(Appointment appointment, DateTime until)
		{
			yield return appointment;
			RecurrenceRule rule = appointment.Start == null ? null : Rule(appointment.RecurrenceRules);
			int count = 1;
			for (DateTime? start = Next(appointment.Start, appointment.RecurrenceRules); rule != null && start <= until && (rule.Count == null || count < rule.Count)
				&& (rule.Until == null || start.Value.Date <= rule.Until.DateTime.Date); start = Next(start, appointment.RecurrenceRules), count++)
			{
				Appointment occurrence = Model.Copy<Appointment>(appointment);
				byte[] bytes = appointment.Guid.Value.ToByteArray();
				BitConverter.GetBytes(BitConverter.ToInt32(bytes, 0) ^ (start.Value.Date - appointment.Start.Value.Date).Days).CopyTo(bytes, 0);
				occurrence.Guid = new Guid(bytes);
				occurrence.End = appointment.End + (start - appointment.Start);
				occurrence.Start = start;
				occurrence.IsVirtual = true;
				yield return occurrence;
			}
		}

		/// <summary>
		/// The stored appointment with the Guid, or the occurrence of a recurring one it names; series is the stored one.
		/// </summary>
		private static Appointment Occurrence(Store store, Guid? guid, out Appointment series)
		{
			series = store.Find<Appointment>(guid);
			if (series != null || guid == null)
			{
				return series;
			}
			byte[] bytes = guid.Value.ToByteArray();
			foreach (Appointment recurring in store.Appointments.Where(a => a.Start != null && Rule(a.RecurrenceRules) != null))
			{
				byte[] own = recurring.Guid.Value.ToByteArray();
				int days = BitConverter.ToInt32(own, 0) ^ BitConverter.ToInt32(bytes, 0);
				Appointment occurrence = own.Skip(4).SequenceEqual(bytes.Skip(4)) && days > 0 && days < 100000
					? Occurrences(recurring, recurring.Start.Value.Date.AddDays(days + 1)).FirstOrDefault(o => o.Guid == guid) : null;
				if (occurrence != null)
				{
					series = recurring;
					return occurrence;
				}
			}
			return null;
		}

		/// <summary>
		/// A change to an occurrence of a recurring appointment, to the whole series (a new start or end moves every
		/// occurrence by as much as this one), or split: the series ends the day before the occurrence, and a new series
		/// with the change starts at it. Returns the appointment changed.
		/// </summary>
		private static Appointment ChangeRecurrence(Store store, Appointment series, Appointment occurrence, Appointment changes, bool split)
		{
			if (!split || occurrence.Start == series.Start)
			{
				TimeSpan shift = series.Start.Value - occurrence.Start.Value;
				changes.Start += shift;
				changes.End += shift;
				store.Patch(series, changes);
				return series;
			}
			Appointment later = Model.Copy<Appointment>(occurrence);
			later.Guid = Guid.NewGuid();
			later.IsVirtual = null;
			later.Participants = occurrence.Participants?.Select(p => Model.Copy<AppointmentParticipant>(p)).ToList();
			later.Links = occurrence.Links?.Select(l => Model.Copy<AppointmentLink>(l)).ToList();
			later.Alarms = occurrence.Alarms?.Select(a => Model.Copy<Alarm>(a)).ToList();
			store.Add(store.Appointments, later);
			store.Patch(later, changes);
			RecurrenceRule rule = Rule(series.RecurrenceRules);
			rule.Until = new DateTimeWithTimeZone(occurrence.Start.Value.Date.AddDays(-1), false);
			rule.Count = null;
			series.RecurrenceRules = "RRULE:" + rule.ToRecurrenceRuleString();
			return later;
		}

		/// <summary>
		/// The user's answer to an invitation: the participant's state, and StateOfUser.
		/// </summary>
		public static void SetState(Appointment appointment, Guid user, AppointmentParticipantStates state)
		{
			AppointmentParticipant participant = appointment.Participants?.FirstOrDefault(p => p.UserOrGroup?.Guid == user || p.ParticipantGuid == user);
			if (participant != null)
			{
				participant.State = state;
			}
			appointment.StateOfUser = state;
		}

		/// <summary>
		/// What the appointment is to the user asking: the owner's if assigned to them, else their participant state,
		/// which is also the appointment's State for them (the calendar drops a declined one) unless it is cancelled.
		/// </summary>
		private static T ForUser<T>(T result, Appointment appointment, Guid user) where T : AppointmentBase
		{
			AppointmentParticipant participant = appointment?.Participants?.FirstOrDefault(p => p.UserOrGroup?.Guid == user || p.ParticipantGuid == user);
			bool owner = appointment?.AssignedTo?.Guid == user;
			result.IsAffectedUser = owner || participant != null;
			result.StateOfUser = owner ? AppointmentParticipantStates.Owner : participant?.State ?? appointment?.StateOfUser;
			if (!owner && result.StateOfUser != null && result.State != AppointmentParticipantStates.Cancelled)
			{
				result.State = result.StateOfUser;
			}
			return result;
		}

		private static bool Assigned(UserBase assignedTo, HashSet<Guid> users)
		{
			return assignedTo?.Guid != null && users.Contains(assignedTo.Guid.Value);
		}

		/// <summary>
		/// The appointment is the user's (or group's, resource's, contact's): assigned to it, or with it among the
		/// participants (an unconfirmed invitation only if asked for, a declined one not).
		/// </summary>
		private static bool Concerns(Appointment appointment, HashSet<Guid> owners, bool includeUnconfirmed)
		{
			if (Assigned(appointment.AssignedTo, owners))
			{
				return true;
			}
			return appointment.Participants != null && appointment.Participants.Any(p =>
				(owners.Contains(p.UserOrGroup?.Guid ?? Guid.Empty) || owners.Contains(p.ContactOrContactPerson?.Guid ?? Guid.Empty) || owners.Contains(p.Resource?.Guid ?? Guid.Empty) || owners.Contains(p.ParticipantGuid ?? Guid.Empty))
				&& (includeUnconfirmed || p.State != AppointmentParticipantStates.Unconfirmed || p.UserOrGroup == null) && p.State != AppointmentParticipantStates.Declined);
		}

		private static void Show(Store store, Session session, AppointmentsActionsResponse response, Appointment appointment)
		{
			if (appointment == null)
			{
				response.Ok = false;
				response.Error = "The appointment does not exist.";
				return;
			}
			var participants = appointment.Participants ?? new List<AppointmentParticipant>();
			response.Appointment = ForUser(Views.Rights(Model.Copy<Appointment>(appointment)), appointment, session.User.Guid.Value);
			response.ShowForUsersAndGroups = new[] { appointment.AssignedTo?.Guid }.Concat(participants.Select(p => p.UserOrGroup?.Guid)).Where(g => g != null).Select(g => g.Value).Distinct().ToList();
			response.ShowForContactsAndContactPersons = participants.Where(p => p.ContactOrContactPerson?.Guid != null).Select(p => p.ContactOrContactPerson.Guid.Value).Distinct().ToList();
			response.ShowForResources = participants.Where(p => p.Resource?.Guid != null).Select(p => p.Resource.Guid.Value).Distinct().ToList();
			response.ShowInOverview = Today(appointment.Start, appointment.End) && Concerns(appointment, Views.UserAndGroups(store, session.User.Guid.Value), true);
		}

		private static bool Today(DateTime? start, DateTime? end)
		{
			return start != null && start.Value.Date <= DateTime.Today && (end ?? start).Value >= DateTime.Today;
		}

		#endregion

		#region Reminders

		public static RemindersResponse Handle(RemindersRequest request, Session session)
		{
			Store store = session.Store;
			var response = new RemindersResponse();
			Reminder reminder = store.Find<Reminder>(request.Guid);
			switch (request.Kind)
			{
				case RemindersRequestKinds.Paging:
					IEnumerable<Reminder> reminders;
					if (request.Parent == null || store.Find(request.Parent) is UserBase)
					{
						HashSet<Guid> users = Views.UserAndGroups(store, request.Parent ?? session.User.Guid.Value);
						reminders = store.Reminders.Where(r => Assigned(r.AssignedTo, users));
					}
					else
					{
						var who = new HashSet<Guid?>(Contacts.PersonsOf(store, request.Parent).Select(p => p.Guid)) { request.Parent };
						reminders = store.Reminders.Where(r => who.Contains(r.LinkedObject?.LinkedObjectGuid));
					}
					response.Reminders = Model.Page(reminders.OrderBy(r => r.DateTime).Select(Views.ReminderForList), request.PagingOffset, request.PagingLimit);
					break;
				case RemindersRequestKinds.ReminderLinks:
					response.ReminderForList = reminder != null ? Views.ReminderForList(reminder) : null;
					break;
				case RemindersRequestKinds.Individual:
					response.Reminder = reminder != null ? Full(reminder) : null;
					break;
				case RemindersRequestKinds.LoadDetails:
					if (reminder != null)
					{
						response.Reminder = Full(reminder);
					}
					else if (request.Guid == null)
					{
						response.Reminder = Views.Rights(new Reminder
						{
							Guid = Guid.NewGuid(),
							DateTime = DateTime.Today.AddHours(DateTime.Now.Hour + 1),
							AssignedTo = Views.Ref<UserBase>(store, request.Parent ?? session.User.Guid),
							CreatedBy = Views.Ref<UserBase>(store, session.User.Guid),
							Alarms = new List<Alarm>()
						});
					}
					response.AssignedToValues = Views.UserValues(store);
					break;
			}
			return response;
		}

		public static RemindersActionsResponse Handle(RemindersActionsRequest request, Session session)
		{
			Store store = session.Store;
			var response = new RemindersActionsResponse { Ok = true };
			List<Guid> guids = request.Guids ?? new List<Guid>();
			List<Reminder> reminders = guids.Select(g => store.Find<Reminder>(g)).Where(r => r != null).ToList();
			switch (request.Kind)
			{
				case RemindersActionsRequestKinds.Refresh:
					Show(store, session, response, reminders.FirstOrDefault());
					break;
				case RemindersActionsRequestKinds.Create:
				case RemindersActionsRequestKinds.Edit:
					if (request.Reminder == null)
					{
						response.Ok = false;
						response.Error = "No reminder to save.";
						break;
					}
					Reminder reminder = store.Save(store.Reminders, request.Reminder, request.Kind == RemindersActionsRequestKinds.Edit, out bool newReminder);
					if (newReminder)
					{
						reminder.AssignedTo = reminder.AssignedTo ?? Views.Ref<UserBase>(store, session.User.Guid);
						reminder.CreatedBy = Views.Ref<UserBase>(store, session.User.Guid);
					}
					Show(store, session, response, reminder);
					break;
				case RemindersActionsRequestKinds.Advance:
					foreach (Reminder advanced in reminders)
					{
						advanced.DateTime = Next(advanced.DateTime, advanced.RecurrenceRules) ?? advanced.DateTime?.AddDays(1);
					}
					// A birthday reminder is done for this year.
					store.HiddenBirthdays.UnionWith(guids.Where(g => store.Find(g) is ContactOrContactPerson));
					break;
				case RemindersActionsRequestKinds.Delete:
					store.Remove(store.Reminders, r => reminders.Contains(r));
					break;
				case RemindersActionsRequestKinds.HideBirthdays:
					store.HiddenBirthdays.UnionWith(guids);
					break;
			}
			return response;
		}

		private static Reminder Full(Reminder reminder)
		{
			return Views.Rights(Model.Copy<Reminder>(reminder));
		}

		private static void Show(Store store, Session session, RemindersActionsResponse response, Reminder reminder)
		{
			if (reminder == null)
			{
				response.Ok = false;
				response.Error = "The reminder does not exist.";
				return;
			}
			response.Reminder = Full(reminder);
			response.ShowForUsersAndGroups = reminder.AssignedTo?.Guid != null ? new List<Guid> { reminder.AssignedTo.Guid.Value } : new List<Guid>();
			response.ShowForContactsAndContactPersons = reminder.LinkedObject?.LinkedObjectType == ReminderLinkedObjectTypes.ContactOrContactPerson && reminder.LinkedObject.LinkedObjectGuid != null ? new List<Guid> { reminder.LinkedObject.LinkedObjectGuid.Value } : new List<Guid>();
			response.ShowInOverview = reminder.DateTime < DateTime.Today.AddDays(1) && Assigned(reminder.AssignedTo, Views.UserAndGroups(store, session.User.Guid.Value));
		}

		/// <summary>
		/// Birthday reminders for the contacts and contact persons whose birthday falls in the range (not hidden).
		/// Each carries the contact's Guid.
		/// </summary>
		private static IEnumerable<ReminderForList> Birthdays(Store store, DateTime from, DateTime until)
		{
			foreach (ContactOrContactPerson contact in store.Contacts.Cast<ContactOrContactPerson>().Concat(store.ContactPersons))
			{
				if (contact.Birthday == null || contact.ShowBirthdayInOverview == false || store.HiddenBirthdays.Contains(contact.Guid.Value))
				{
					continue;
				}
				for (int year = from.Year; year <= until.Year && year < 9999; year++)
				{
					DateTime birthday = contact.Birthday.Value;
					DateTime day = new DateTime(year, birthday.Month, Math.Min(birthday.Day, DateTime.DaysInMonth(year, birthday.Month)));
					if (day >= from.Date && day <= until)
					{
						yield return new ReminderForList
						{
							Guid = contact.Guid,
							DateTime = day,
							Subject = Views.Join(" ", contact.Name2, contact.Name) + " (" + (year - birthday.Year) + ")",
							IsBirthday = true,
							BirthdayContactGuid = contact.Guid,
							IconHash = "Birthday",
							CanAdvance = true,
							CanDelete = false,
							CanModify = false
						};
					}
				}
			}
		}

		/// <summary>
		/// The next date of a recurring item after the given one: its rule's frequency times its interval.
		/// </summary>
		public static DateTime? Next(DateTime? date, string rules)
		{
			RecurrenceRule rule = Rule(rules);
			if (date == null || rule == null)
			{
				return null;
			}
			int interval = Math.Max(1, rule.Interval);
			switch (rule.Frequency)
			{
				case RecurrenceRule.Frequencies.Daily: return date.Value.AddDays(interval);
				case RecurrenceRule.Frequencies.Weekly: return date.Value.AddDays(7 * interval);
				case RecurrenceRule.Frequencies.Monthly: return date.Value.AddMonths(interval);
				case RecurrenceRule.Frequencies.Yearly: return date.Value.AddYears(interval);
				case RecurrenceRule.Frequencies.Hourly: return date.Value.AddHours(interval);
				default: return date.Value.AddMinutes(interval);
			}
		}

		/// <summary>
		/// The first rule of a recurring item's rules (an RRULE line); null when it does not recur.
		/// </summary>
		private static RecurrenceRule Rule(string rules)
		{
			string line = string.IsNullOrWhiteSpace(rules) ? null : rules.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("RRULE:", StringComparison.OrdinalIgnoreCase) || l.StartsWith("FREQ=", StringComparison.OrdinalIgnoreCase));
			return line == null ? null : new RecurrenceRule(line.StartsWith("RRULE:", StringComparison.OrdinalIgnoreCase) ? line.Substring(6) : line);
		}

		#endregion

		#region Tasks

		public static TasksResponse Handle(TasksRequest request, Session session)
		{
			Store store = session.Store;
			var response = new TasksResponse();
			Task task = store.Find<Task>(request.Guid);
			switch (request.Kind)
			{
				case TasksRequestKinds.GetCategories:
					response.Categories = Model.Tree(store.TasksCategories);
					response.DefaultCategory = response.Categories.FirstOrDefault(c => c.SpecialCategory == null);
					break;
				case TasksRequestKinds.GetCategory:
					Model.Tree(store.TasksCategories);
					response.Category = store.Find<TasksCategory>(request.Guid);
					break;
				case TasksRequestKinds.ByCategory:
				case TasksRequestKinds.ByContactOrContactPerson:
					IEnumerable<Task> tasks;
					if (request.Kind == TasksRequestKinds.ByCategory)
					{
						tasks = store.Tasks.Where(t => t.CategoryGuid == request.Parent);
					}
					else if (request.Kind == TasksRequestKinds.ByContactOrContactPerson)
					{
						var who = new HashSet<Guid?>(Contacts.PersonsOf(store, request.Parent).Select(p => p.Guid)) { request.Parent };
						tasks = store.Tasks.Where(t => t.Links != null && t.Links.Any(l => who.Contains(l.LinkedObjectGuid)));
					}
					else
					{
						HashSet<Guid> users = Views.UserAndGroups(store, request.Parent ?? session.User.Guid.Value);
						tasks = store.Tasks.Where(t => Assigned(t.AssignedTo, users));
					}
					if (request.Active != null)
					{
						tasks = tasks.Where(t => (t.State != TaskStates.Done) == request.Active.Value);
					}
					response.Tasks = Model.Page(tasks.OrderBy(t => t.DueDate ?? t.Date ?? DateTime.MaxValue).ThenByDescending(t => t.Priority).Select(Views.TaskForList), request.PagingOffset, request.PagingLimit);
					break;
				case TasksRequestKinds.GetTaskForList:
					response.TaskForList = task != null ? Views.TaskForList(task) : null;
					break;
				case TasksRequestKinds.GetOneTaskByGuid:
					response.Task = task != null ? Views.Rights(Model.Copy<Task>(task)) : null;
					break;
				case TasksRequestKinds.GetTaskEdit:
					if (task != null)
					{
						response.Task = Views.Rights(Model.Copy<Task>(task));
					}
					else if (request.Guid == null)
					{
						Guid? category = store.Find(request.Parent) is TasksCategory ? request.Parent : store.TasksCategories.FirstOrDefault(c => c.SpecialCategory == null)?.Guid;
						response.Task = Views.Rights(new Task
						{
							Guid = Guid.NewGuid(),
							CategoryGuid = category,
							Category = Views.Ref<TasksCategory>(store, category),
							Date = DateTime.Today,
							State = TaskStates.NotBegun,
							Priority = TaskPriorities.Normal,
							AssignedTo = Views.Ref<UserBase>(store, session.User.Guid),
							CreatedBy = Views.Ref<UserBase>(store, session.User.Guid),
							Links = new List<TaskLink>()
						});
					}
					response.AssignedToValues = Views.UserValues(store);
					response.ProcessedByValues = Views.UserValues(store);
					break;
			}
			return response;
		}

		public static TasksActionsResponse Handle(TasksActionsRequest request, Session session)
		{
			Store store = session.Store;
			var response = new TasksActionsResponse { Ok = true };
			List<Task> tasks = (request.Guids ?? new List<Guid>()).Select(g => store.Find<Task>(g)).Where(t => t != null).ToList();
			switch (request.Kind)
			{
				case TasksActionsRequestKinds.Refresh:
					Show(store, session, response, tasks.FirstOrDefault());
					break;
				case TasksActionsRequestKinds.AddTask:
				case TasksActionsRequestKinds.ChangeTask:
					if (request.Task == null)
					{
						response.Ok = false;
						response.Error = "No task to save.";
						break;
					}
					Task task = store.Save(store.Tasks, request.Task, request.Kind == TasksActionsRequestKinds.ChangeTask, out bool newTask);
					if (newTask)
					{
						task.CategoryGuid = store.Find(request.Parent) is TasksCategory ? request.Parent : task.Category?.Guid ?? store.TasksCategories.FirstOrDefault(c => c.SpecialCategory == null)?.Guid;
						task.AssignedTo = task.AssignedTo ?? Views.Ref<UserBase>(store, session.User.Guid);
						task.CreatedBy = Views.Ref<UserBase>(store, session.User.Guid);
						task.State = task.State ?? TaskStates.NotBegun;
					}
					task.CategoryGuid = task.Category?.Guid ?? task.CategoryGuid;
					task.Category = Views.Ref<TasksCategory>(store, task.CategoryGuid);
					Show(store, session, response, task);
					break;
				case TasksActionsRequestKinds.MarkAsNotBegun:
				case TasksActionsRequestKinds.MarkAsInProgress:
					tasks.ForEach(t => t.State = request.Kind == TasksActionsRequestKinds.MarkAsNotBegun ? TaskStates.NotBegun : TaskStates.InProgress);
					break;
				case TasksActionsRequestKinds.MarkAsDone:
					response.NewTasks = new List<Guid>();
					foreach (Task done in tasks)
					{
						DateTime? next = Next(done.DueDate ?? done.Date, done.RecurrenceRules);
						if (next == null)
						{
							done.State = TaskStates.Done;
							continue;
						}
						if (request.CopyInsteadOfAdvance == true)
						{
							var copy = Model.Copy<Task>(done);
							copy.Guid = Guid.NewGuid();
							copy.RecurrenceRules = null;
							copy.State = TaskStates.Done;
							copy.Links = done.Links?.Select(l => { var link = Model.Copy<TaskLink>(l); link.Guid = Guid.NewGuid(); return link; }).ToList();
							store.Add(store.Tasks, copy);
							response.NewTasks.Add(copy.Guid.Value);
						}
						Advance(done);
					}
					break;
				case TasksActionsRequestKinds.Advance:
					tasks.ForEach(Advance);
					break;
				case TasksActionsRequestKinds.Move:
					if (!(store.Find(request.Parent) is TasksCategory target))
					{
						response.Ok = false;
						response.Reason = "The category does not exist.";
						break;
					}
					foreach (Task moved in tasks)
					{
						moved.CategoryGuid = target.Guid;
						moved.Category = Views.Ref<TasksCategory>(store, target.Guid);
					}
					break;
				case TasksActionsRequestKinds.Delete:
					store.Remove(store.Tasks, t => tasks.Contains(t));
					break;
			}
			return response;
		}

		/// <summary>
		/// A recurring task moves on to its next date and starts again.
		/// </summary>
		private static void Advance(Task task)
		{
			DateTime? date = task.DueDate ?? task.Date;
			DateTime? next = Next(date, task.RecurrenceRules);
			if (next == null)
			{
				return;
			}
			TimeSpan step = next.Value - date.Value;
			task.Date = task.Date + step;
			task.DueDate = task.DueDate + step;
			task.StartDate = task.StartDate + step;
			task.EndDate = null;
			task.State = TaskStates.NotBegun;
		}

		private static void Show(Store store, Session session, TasksActionsResponse response, Task task)
		{
			if (task == null)
			{
				response.Ok = false;
				response.Error = "The task does not exist.";
				return;
			}
			response.Task = Views.Rights(Model.Copy<Task>(task));
			response.ShowForCategories = task.CategoryGuid != null ? new List<Guid> { task.CategoryGuid.Value } : new List<Guid>();
			response.ShowForUsersAndGroups = task.AssignedTo?.Guid != null ? new List<Guid> { task.AssignedTo.Guid.Value } : new List<Guid>();
			response.ShowForContactsAndContactPersons = (task.Links ?? new List<TaskLink>()).Where(l => l.LinkedObjectType == TaskLinkedObjectTypes.ContactOrContactPerson && l.LinkedObjectGuid != null).Select(l => l.LinkedObjectGuid.Value).ToList();
			response.ShowInOverview = task.State != TaskStates.Done && (task.DueDate ?? task.Date) < DateTime.Today.AddDays(1) && Assigned(task.AssignedTo, Views.UserAndGroups(store, session.User.Guid.Value));
		}

		#endregion

		#region Overview

		/// <summary>
		/// The user's day: reminders due, today's appointments, open tasks due by today (and birthdays this week).
		/// </summary>
		public static OverviewResponse Handle(OverviewRequest request, Session session)
		{
			Store store = session.Store;
			HashSet<Guid> users = Views.UserAndGroups(store, session.User.Guid.Value);
			DateTime tomorrow = DateTime.Today.AddDays(1);
			var response = new OverviewResponse
			{
				Reminders = store.Reminders.Where(r => Assigned(r.AssignedTo, users) && r.DateTime < tomorrow).OrderBy(r => r.DateTime).Select(Views.ReminderForList).ToList(),
				Appointments = store.Appointments.Where(a => Today(a.Start, a.End) && Concerns(a, users, request.IncludeUnconfirmedAppointments == true)).OrderBy(a => a.Start).Select(a => Views.AppointmentForList(a, false)).ToList(),
				Tasks = store.Tasks.Where(t => Assigned(t.AssignedTo, users) && t.State != TaskStates.Done && (t.DueDate ?? t.Date) < tomorrow).OrderBy(t => t.DueDate ?? t.Date).Select(Views.TaskForList).ToList()
			};
			if (request.IncludeBirthdays == true)
			{
				response.Reminders.AddRange(Birthdays(store, DateTime.Today, DateTime.Today.AddDays(7)));
			}
			return response;
		}

		#endregion
	}
}
