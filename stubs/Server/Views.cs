// Replacement for the CRM server: the "ForList" forms of the stored objects, and the members the server works out for the client (names, previews, icons, rights).
using System;
using System.Collections.Generic;
using System.Linq;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Complete;

namespace ZENREREX.Server.Stub
{
	public static class Views
	{
		/// <summary>
		/// The ForList view of a stored object when the type asked for is a ForList type, else null.
		/// </summary>
		public static object ForList(Store store, Type type, object entity)
		{
			if (type == typeof(ContactForList) && entity is ContactOrContactPerson contact) return ContactForList(store, contact);
			if (type == typeof(MessageForList) && entity is Message message) return MessageForList(store, message, true);
			if (type == typeof(DocumentForList) && entity is Document document) return DocumentForList(document);
			if (type == typeof(AppointmentForList) && entity is Appointment appointment) return AppointmentForList(appointment, false);
			if (type == typeof(ReminderForList) && entity is Reminder reminder) return ReminderForList(reminder);
			if (type == typeof(TaskForList) && entity is Task task) return TaskForList(task);
			if (type == typeof(ProjectForList) && entity is Project project) return ProjectForList(project);
			if (type == typeof(HistoryEntryForList) && entity is HistoryEntry historyEntry) return HistoryEntryForList(historyEntry);
			if (type == typeof(UserForList) && entity is UserBase user) return Rights(Model.Copy(typeof(UserForList), user, true));
			return null;
		}

		/// <summary>
		/// The reference form of the stored object with that Guid, as the type asked for (null if there is none).
		/// </summary>
		public static T Ref<T>(Store store, Guid? guid) where T : class
		{
			return store.Reference(typeof(T), store.Find(guid)) as T;
		}

		/// <summary>
		/// The users and groups one can assign things to.
		/// </summary>
		public static List<UserBase> UserValues(Store store)
		{
			return store.Users.Cast<UserBase>().Concat(store.UserGroups).Select(u => (UserBase)Model.Copy(typeof(UserBase), u, true)).ToList();
		}

		/// <summary>
		/// The user or group and, for a group, its members; for a user, the groups it is in.
		/// </summary>
		public static HashSet<Guid> UserAndGroups(Store store, Guid user)
		{
			var result = new HashSet<Guid> { user };
			foreach (var group in store.GroupMembers)
			{
				if (group.Key == user) result.UnionWith(group.Value);
				if (group.Value.Contains(user)) result.Add(group.Key);
			}
			return result;
		}

		/// <summary>
		/// Everything the sample user may do: the Can… rights the data does not set are granted.
		/// </summary>
		public static T Rights<T>(T item)
		{
			foreach (string name in new[] { "CanModify", "CanDelete", "CanMove", "CanAdvance" })
			{
				var property = Model.Property(item.GetType(), name);
				if (property != null && property.PropertyType == typeof(bool?) && property.GetValue(item) == null)
				{
					// Only what recurs (or a birthday) can be advanced to its next date.
					property.SetValue(item, name != "CanAdvance" || !string.IsNullOrWhiteSpace(Model.Property(item.GetType(), "RecurrenceRules")?.GetValue(item) as string)
						|| Model.Property(item.GetType(), "IsRecurring")?.GetValue(item) as bool? == true || Model.Property(item.GetType(), "IsBirthday")?.GetValue(item) as bool? == true);
				}
			}
			return item;
		}

		public static string Join(string separator, params string[] parts)
		{
			return string.Join(separator, parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
		}

		public static string FullName(ContactOrContactPerson contact)
		{
			return Join(" ", contact.Name2, contact.Name);
		}

		public static ContactForList ContactForList(Store store, ContactOrContactPerson contact)
		{
			var result = (ContactForList)Model.Copy(typeof(ContactForList), contact, true);
			if (contact is ContactPerson person)
			{
				result.Kind = ContactKinds.ContactPerson;
				result.Name = FullName(person);
				var company = store.Find<Contact>(person.Contact?.Guid);
				result.AddressOrContact = company != null ? company.Name : null;
				result.CategoryGuid = company != null ? company.CategoryGuid : null;
			}
			else
			{
				var company = (Contact)contact;
				result.Kind = company.Parent != null ? ContactKinds.SubContact : company.Kind ?? ContactKinds.Contact;
				result.Name = company.Name2 != null && company.Kind != ContactKinds.Contact ? FullName(company) : company.Name;
				var address = company.Addresses?.FirstOrDefault(a => a.IsDefault == true) ?? company.Addresses?.FirstOrDefault();
				result.AddressOrContact = address != null ? Join(", ", address.Street, Join(" ", address.Zip, address.City)) : null;
			}
			result.IconHash = contact.IconHash ?? (contact is ContactPerson ? "ContactPersons" : "Contact");
			return Rights(result);
		}

		public static string Preview(string plainText, string htmlText)
		{
			string text = plainText ?? System.Text.RegularExpressions.Regex.Replace(htmlText ?? "", "<[^>]*>", " ");
			text = System.Text.RegularExpressions.Regex.Replace(System.Net.WebUtility.HtmlDecode(text), @"\s+", " ").Trim();
			return text.Length > 200 ? text.Substring(0, 200) : text;
		}

		public static MessageForList MessageForList(Store store, Message message, bool includePreview)
		{
			var result = (MessageForList)Model.Copy(typeof(MessageForList), message, true);
			Recipient other = message.Incoming == false ? message.To?.FirstOrDefault() : message.From;
			result.FromTo = other != null ? (string.IsNullOrWhiteSpace(other.FullName) ? other.EmailAddress : other.FullName) : null;
			result.FromToKind = other?.Kind;
			result.Preview = includePreview ? Preview(message.PlainText, message.HtmlText) : null;
			result.HasAttachments = message.Attachments != null && message.Attachments.Count > 0;
			result.HasContact = message.ContactOrContactPerson != null;
			result.IconHash = MessageIcon(message);
			return Messages.Flags(store, message, result);
		}

		/// <summary>
		/// A message's icon name: its kind's icon (Email, Sms, Fax, …) with New, InProgress or Done after it.
		/// </summary>
		public static string MessageIcon(MessageBase message)
		{
			string icon = message.IconHash ?? "Email";
			foreach (string suffix in new[] { "New", "InProgress", "Done" })
			{
				if (icon.EndsWith(suffix) && icon.Length > suffix.Length)
				{
					icon = icon.Substring(0, icon.Length - suffix.Length);
				}
			}
			if (message.ProcessingState == MessageProcessingStates.Done) return icon + "Done";
			if (message.ProcessingState == MessageProcessingStates.InProgress) return icon + "InProgress";
			if (message.Read != true && (icon == "Email" || icon == "ShortMessage")) return icon + "New";
			return icon;
		}

		public static DocumentForList DocumentForList(Document document)
		{
			var result = (DocumentForList)Model.Copy(typeof(DocumentForList), document, true);
			result.CategoryGuid = document.CategoryGuid ?? document.Category?.Guid;
			result.CategoryName = document.Category?.Name;
			result.Keywords = document.Keywords != null ? string.Join(", ", document.Keywords.Where(k => k.Keyword != null).Select(k => k.Keyword.Name)) : null;
			result.IconHash = document.IconHash ?? "Document";
			return Rights(result);
		}

		public static AppointmentForList AppointmentForList(Appointment appointment, bool timeInSubject)
		{
			var result = (AppointmentForList)Model.Copy(typeof(AppointmentForList), appointment, true);
			result.IsRecurring = !string.IsNullOrWhiteSpace(appointment.RecurrenceRules);
			result.HasAlarms = appointment.Alarms != null && appointment.Alarms.Count > 0;
			result.IconHash = appointment.IconHash ?? (appointment.Done == true ? "AppointmentDone" : "Appointment");
			if (timeInSubject && appointment.AllDay != true && appointment.Start != null)
			{
				result.Subject = appointment.Start.Value.ToString("HH:mm") + " " + appointment.Subject;
			}
			return Rights(result);
		}

		public static ReminderForList ReminderForList(Reminder reminder)
		{
			var result = (ReminderForList)Model.Copy(typeof(ReminderForList), reminder, true);
			result.IsRecurring = !string.IsNullOrWhiteSpace(reminder.RecurrenceRules);
			result.HasAlarm = reminder.Alarms != null && reminder.Alarms.Count > 0;
			result.IconHash = reminder.IconHash ?? (reminder.IsBirthday == true ? "Birthday" : "Reminder");
			return Rights(result);
		}

		public static TaskForList TaskForList(Task task)
		{
			var result = (TaskForList)Model.Copy(typeof(TaskForList), task, true);
			result.CategoryGuid = task.CategoryGuid ?? task.Category?.Guid;
			result.IsRecurring = !string.IsNullOrWhiteSpace(task.RecurrenceRules);
			result.IconHash = task.IconHash ?? "Task";
			return Rights(result);
		}

		public static ProjectForList ProjectForList(Project project)
		{
			var result = (ProjectForList)Model.Copy(typeof(ProjectForList), project, true);
			result.IconHash = project.IconHash ?? "Project";
			return Rights(result);
		}

		public static HistoryEntryForList HistoryEntryForList(HistoryEntry entry)
		{
			var result = (HistoryEntryForList)Model.Copy(typeof(HistoryEntryForList), entry, true);
			result.FromTo = entry.User?.Name;
			result.Preview = Preview(entry.Notes, null);
			result.IconHash = entry.IconHash ?? "HistoryEntry";
			return Rights(result);
		}

		/// <summary>
		/// A contact's history: its history entries, messages, documents and appointments, newest first.
		/// </summary>
		public static HistoryMember HistoryMember(Store store, object item, bool includePreview)
		{
			var member = new HistoryMember();
			switch (item)
			{
				case HistoryEntry entry:
					member.HistoryEntry = HistoryEntryForList(entry);
					member.Subject = entry.Subject;
					member.DateTime = entry.DateTime;
					member.MileStone = entry.MileStone;
					member.Mood = entry.Mood;
					member.FromTo = member.HistoryEntry.FromTo;
					member.Preview = includePreview ? member.HistoryEntry.Preview : null;
					member.IconHash = member.HistoryEntry.IconHash;
					member.Guid = entry.Guid;
					break;
				case Message message:
					member.Message = MessageForList(store, message, includePreview);
					member.Subject = message.Subject;
					member.DateTime = message.DateTime;
					member.FromTo = member.Message.FromTo;
					member.Read = message.Read;
					member.HasAttachments = member.Message.HasAttachments;
					member.Priority = message.Priority;
					member.Preview = member.Message.Preview;
					member.IconHash = member.Message.IconHash;
					member.Guid = message.Guid;
					break;
				case Document document:
					member.Document = DocumentForList(document);
					member.Subject = document.Description;
					member.DateTime = document.DateTime;
					member.IconHash = member.Document.IconHash;
					member.Guid = document.Guid;
					break;
				case Appointment appointment:
					member.Appointment = AppointmentForList(appointment, false);
					member.Subject = appointment.Subject;
					member.DateTime = appointment.Start;
					member.Preview = includePreview ? Preview(appointment.Notes, null) : null;
					member.IconHash = member.Appointment.IconHash;
					member.Guid = appointment.Guid;
					break;
				case Task task:
					member.Task = TaskForList(task);
					member.Subject = task.Text;
					member.DateTime = task.Date ?? task.DueDate;
					member.IconHash = member.Task.IconHash;
					member.Guid = task.Guid;
					break;
				case Reminder reminder:
					member.Reminder = ReminderForList(reminder);
					member.Subject = reminder.Subject;
					member.DateTime = reminder.DateTime;
					member.IconHash = member.Reminder.IconHash;
					member.Guid = reminder.Guid;
					break;
				default:
					return null;
			}
			return Rights(member);
		}
	}
}
