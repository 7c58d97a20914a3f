// Replacement for the CRM server: the data it holds in memory, loaded from the data file, and the generic work on the model's objects (copy, patch as a difference object, page, category trees).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ServiceStack.Text;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Complete;

namespace ZENREREX.Server.Stub
{
	/// <summary>
	/// A user's login: the name typed on the login form and the SHA-1 hex of the password, as the client sends it.
	/// </summary>
	public class Login
	{
		public string UserName { get; set; }
		public string PasswordHash { get; set; }
		public Guid UserGuid { get; set; }
	}

	/// <summary>
	/// Everything the server knows. The data file is this class in JSON (or JSV); its dates are written as if
	/// BaseDate were today, and are moved on load by as many days as lie between BaseDate and today.
	/// </summary>
	public class Store
	{
		public DateTime? BaseDate { get; set; }
		public List<Login> Logins { get; set; }
		public List<User> Users { get; set; }
		public List<UserGroup> UserGroups { get; set; }
		public Dictionary<Guid, List<Guid>> GroupMembers { get; set; }
		public List<AppointmentsResource> Resources { get; set; }

		public List<ContactsCategory> ContactsCategories { get; set; }
		public List<ContactsSearch> ContactsSearches { get; set; }
		public Dictionary<Guid, List<Guid>> ContactsCategoryLinks { get; set; }
		/// <summary>The ERP data of a contact, under the contact's Guid.</summary>
		public Dictionary<Guid, ContactERPData> ERPData { get; set; }
		public List<Contact> Contacts { get; set; }
		public List<ContactPerson> ContactPersons { get; set; }
		public List<HistoryEntry> HistoryEntries { get; set; }
		public List<Relationship> Relationships { get; set; }
		public List<Campaign> Campaigns { get; set; }
		/// <summary>The contacts and contact persons taking part in a campaign, under the campaign's Guid.</summary>
		public Dictionary<Guid, List<Guid>> CampaignMembers { get; set; }
		public List<Salutation> Salutations { get; set; }
		public List<Title> Titles { get; set; }
		public List<ContactPersonPosition> Positions { get; set; }
		public List<AddressType> AddressTypes { get; set; }
		public List<Country> Countries { get; set; }
		public List<PhoneNumberType> PhoneNumberTypes { get; set; }

		public List<MessagesCategory> MessagesCategories { get; set; }
		public List<Message> Messages { get; set; }
		public Dictionary<Guid, Guid> MessageFolders { get; set; }
		public List<EmailAccount> EmailAccounts { get; set; }
		public List<EmailSignature> EmailSignatures { get; set; }
		public List<EmailTemplate> EmailTemplates { get; set; }
		/// <summary>The HTML of the e-mail signatures and templates, under their Guid.</summary>
		public Dictionary<Guid, string> EmailTexts { get; set; }

		public List<DocumentsCategory> DocumentsCategories { get; set; }
		public List<Document> Documents { get; set; }
		public Dictionary<Guid, string> Files { get; set; }

		public List<AppointmentsCategory> AppointmentsCategories { get; set; }
		public List<Appointment> Appointments { get; set; }
		public List<Reminder> Reminders { get; set; }
		public List<TasksCategory> TasksCategories { get; set; }
		public List<Task> Tasks { get; set; }
		public List<ProjectPhase> ProjectPhases { get; set; }
		public List<Project> Projects { get; set; }
		public Dictionary<Guid, List<ProjectLink>> ProjectLinks { get; set; }

		/// <summary>E-mail drafts opened in the editor and not yet saved or sent.</summary>
		[IgnoreDataMember]
		public Dictionary<Guid, Message> Drafts { get; } = new Dictionary<Guid, Message>();

		/// <summary>The template and the signature chosen for an e-mail in the editor (Guid.Empty for none), under its Guid.</summary>
		[IgnoreDataMember]
		public Dictionary<Guid, (Guid Template, Guid Signature)> EmailChoices { get; } = new Dictionary<Guid, (Guid Template, Guid Signature)>();

		/// <summary>Push notification tokens of the registered devices, by device id.</summary>
		[IgnoreDataMember]
		public Dictionary<string, string> Devices { get; } = new Dictionary<string, string>();

		/// <summary>Birthday reminders hidden with HideBirthdays (by contact).</summary>
		[IgnoreDataMember]
		public HashSet<Guid> HiddenBirthdays { get; } = new HashSet<Guid>();

		/// <summary>The lists the clients page through, under their paging Guid (see Model.Page).</summary>
		[IgnoreDataMember]
		public Dictionary<Guid, IList> Pagings { get; } = new Dictionary<Guid, IList>();

		private Dictionary<Guid, object> index;

		public static Store Load(string fileName)
		{
			string text = File.ReadAllText(fileName);
			Store store = text.TrimStart().StartsWith("{\"") || fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase)
				? JsonSerializer.DeserializeFromString<Store>(text)
				: TypeSerializer.DeserializeFromString<Store>(text);
			foreach (var property in typeof(Store).GetProperties().Where(p => p.CanWrite && p.GetValue(store) == null))
			{
				property.SetValue(store, Activator.CreateInstance(property.PropertyType));
			}
			if (store.BaseDate != null)
			{
				Model.Shift(store, DateTime.Today - store.BaseDate.Value.Date, new HashSet<object>(ReferenceEqualityComparer.Instance));
			}
			store.Users.ForEach(u => u.IsUserGroup = false);
			store.UserGroups.ForEach(g => g.IsUserGroup = true);
			store.Reindex();
			foreach (object entity in store.index.Values.ToList())
			{
				store.ResolveReferences(entity);
			}
			return store;
		}

		/// <summary>
		/// Every object the others refer to by Guid: users, groups, resources, categories, contacts, contact persons,
		/// history entries, campaigns, messages, documents, appointments, reminders, tasks, projects and the option lists.
		/// </summary>
		public IEnumerable<ObjectBase> Entities()
		{
			return new IEnumerable<ObjectBase>[]
			{
				Users, UserGroups, Resources, ContactsCategories, ContactsSearches, Contacts, ContactPersons, HistoryEntries, Campaigns,
				Salutations, Titles, Positions, AddressTypes, Countries, PhoneNumberTypes, MessagesCategories, Messages,
				EmailAccounts, EmailSignatures, EmailTemplates, DocumentsCategories, Documents, AppointmentsCategories,
				Appointments, Reminders, TasksCategories, Tasks, ProjectPhases, Projects
			}.SelectMany(list => list);
		}

		public void Reindex()
		{
			index = new Dictionary<Guid, object>();
			foreach (ObjectBase entity in Entities())
			{
				if (entity.Guid != null)
				{
					index[entity.Guid.Value] = entity;
				}
			}
		}

		public object Find(Guid? guid)
		{
			object result = null;
			if (guid != null)
			{
				index.TryGetValue(guid.Value, out result);
			}
			return result;
		}

		public T Find<T>(Guid? guid) where T : class
		{
			return Find(guid) as T;
		}

		public void Add<T>(List<T> list, T entity) where T : ObjectBase
		{
			if (entity.Guid == null || entity.Guid == Guid.Empty)
			{
				entity.Guid = Guid.NewGuid();
			}
			list.Add(entity);
			index[entity.Guid.Value] = entity;
		}

		public void Remove<T>(List<T> list, Func<T, bool> match) where T : ObjectBase
		{
			foreach (T entity in list.Where(match).ToList())
			{
				list.Remove(entity);
				index.Remove(entity.Guid ?? Guid.Empty);
			}
		}

		/// <summary>
		/// The object a reference of the given type denotes: the ForList view for ForList types, else a copy of
		/// the scalar members only (a reference never carries the other object's lists or references).
		/// </summary>
		public object Reference(Type type, object entity)
		{
			if (entity == null)
			{
				return null;
			}
			object view = Views.ForList(this, type, entity);
			if (view != null)
			{
				return view;
			}
			if (!type.IsAssignableFrom(entity.GetType()) && !entity.GetType().IsAssignableFrom(type))
			{
				return null;
			}
			return Model.Copy(type, entity, true);
		}

		/// <summary>
		/// Replaces every member of the object that refers to a stored entity by the reference form of it, one level
		/// into the object's own sub-items (addresses, participants, links ...).
		/// </summary>
		public void ResolveReferences(object target)
		{
			ResolveReferences(target, 2);
		}

		private void ResolveReferences(object target, int depth)
		{
			if (target == null || depth == 0)
			{
				return;
			}
			foreach (PropertyInfo property in Model.Properties(target.GetType()))
			{
				object value = property.GetValue(target);
				if (value is ObjectBase reference)
				{
					object entity = Find(reference.Guid);
					if (entity != null && entity != target)
					{
						object resolved = Reference(property.PropertyType, entity);
						if (resolved != null)
						{
							property.SetValue(target, resolved);
						}
					}
					else
					{
						ResolveReferences(value, depth - 1);
					}
				}
				else if (value is IList list && !(value is IList<Guid>))
				{
					foreach (object item in list)
					{
						if (item != null && !(item is string) && Find((item as ObjectBase)?.Guid) == null)
						{
							ResolveReferences(item, depth - 1);
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies a difference object to the stored object: null members are unchanged, the sentinels clear, list
		/// items are inserted, updated or deleted by their ModificationType, references are resolved.
		/// </summary>
		public void Patch(object target, object difference)
		{
			foreach (PropertyInfo property in Model.Properties(target.GetType()))
			{
				if (property.Name == "ModificationType" || property.Name == "Guid" && property.GetValue(target) != null)
				{
					continue;
				}
				PropertyInfo source = Model.Property(difference.GetType(), property.Name);
				object value = source != null ? source.GetValue(difference) : null;
				if (value == null)
				{
					continue;
				}
				Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
				if (value is string s && s == "\0"
					|| value is Guid g && g == Guid.Empty && property.PropertyType == typeof(Guid?)
					|| value is DateTime d && d == DateTime.MinValue
					|| value is TimeSpan t && t == TimeSpan.Zero && !(target is Alarm))
				{
					property.SetValue(target, null);
				}
				else if (value is ObjectBase item)
				{
					object entity = Find(item.Guid);
					object current = property.GetValue(target);
					if (item.Guid == Guid.Empty || item.ModificationType == ModificationTypes.Deleted)
					{
						property.SetValue(target, null);
					}
					else if (entity != null)
					{
						property.SetValue(target, Reference(property.PropertyType, entity) ?? value);
					}
					else if (current != null && ((ObjectBase)current).Guid == item.Guid)
					{
						Patch(current, value);
					}
					else
					{
						item.ModificationType = null;
						ResolveReferences(value);
						property.SetValue(target, value);
					}
				}
				else if (value is IList items && type.IsGenericType && typeof(ObjectWithoutGuidBase).IsAssignableFrom(type.GetGenericArguments()[0]))
				{
					IList current = (IList)property.GetValue(target);
					if (current == null || !items.Cast<ObjectWithoutGuidBase>().Any(i => i.ModificationType != null))
					{
						current = (IList)Activator.CreateInstance(property.PropertyType);
						property.SetValue(target, current);
					}
					foreach (ObjectWithoutGuidBase change in items)
					{
						Guid? guid = (Guid?)Model.Property(change.GetType(), "Guid")?.GetValue(change);
						object existing = current.Cast<object>().FirstOrDefault(i => guid != null && (Guid?)Model.Property(i.GetType(), "Guid")?.GetValue(i) == guid);
						if (change.ModificationType == ModificationTypes.Deleted)
						{
							if (existing != null)
							{
								current.Remove(existing);
							}
						}
						else if (change.ModificationType == ModificationTypes.Modified && existing != null)
						{
							Patch(existing, change);
						}
						else
						{
							change.ModificationType = null;
							if (change is ObjectBase added && (added.Guid == null || added.Guid == Guid.Empty))
							{
								added.Guid = Guid.NewGuid();
							}
							ResolveReferences(change);
							current.Add(change);
						}
					}
				}
				else
				{
					property.SetValue(target, value);
				}
			}
		}

		/// <summary>
		/// Patches the stored object that has the difference object's Guid, or else creates it (created is then true).
		/// A change to an object that no longer exists is refused (Gone).
		/// </summary>
		public T Save<T>(List<T> list, T difference, bool change, out bool created) where T : ObjectBase, new()
		{
			T entity = Find<T>(difference.Guid);
			created = entity == null;
			if (created && change)
			{
				throw Gone(typeof(T));
			}
			if (created)
			{
				return Create(list, difference);
			}
			Patch(entity, difference);
			return entity;
		}

		/// <summary>
		/// The refusal of a change to an object that no longer exists (deleted meanwhile, e.g. from another device); the
		/// client gets its message as the answer's Error.
		/// </summary>
		public static InvalidOperationException Gone(Type type)
		{
			return new InvalidOperationException("The " + System.Text.RegularExpressions.Regex.Replace(type.Name, "(?<=[a-z])(?=[A-Z])", " ").ToLowerInvariant() + " no longer exists. It may have been deleted meanwhile.");
		}

		/// <summary>
		/// Creates the stored object from the difference object of a new one, with a fresh Guid when it came without.
		/// </summary>
		public T Create<T>(List<T> list, T difference) where T : ObjectBase, new()
		{
			T entity = new T();
			entity.Guid = difference.Guid;
			Patch(entity, difference);
			Add(list, entity);
			return entity;
		}
	}

	/// <summary>
	/// Reflection helpers over the model's classes.
	/// </summary>
	public static class Model
	{
		private static readonly Dictionary<Type, PropertyInfo[]> properties = new Dictionary<Type, PropertyInfo[]>();

		/// <summary>
		/// The public members that travel: readable and writable, not IgnoreDataMember; for a member hidden with
		/// "new", only the most derived one.
		/// </summary>
		public static PropertyInfo[] Properties(Type type)
		{
			lock (properties)
			{
				if (!properties.TryGetValue(type, out PropertyInfo[] result))
				{
					var list = new List<PropertyInfo>();
					for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					{
						foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
						{
							if (p.CanRead && p.GetIndexParameters().Length == 0 && !list.Any(q => q.Name == p.Name))
							{
								list.Add(p);
							}
						}
					}
					result = list.Where(p => p.CanWrite && p.SetMethod.IsPublic && p.GetCustomAttribute<IgnoreDataMemberAttribute>() == null).ToArray();
					properties[type] = result;
				}
				return result;
			}
		}

		public static PropertyInfo Property(Type type, string name)
		{
			return Properties(type).FirstOrDefault(p => p.Name == name);
		}

		private static bool IsScalar(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(decimal);
		}

		/// <summary>
		/// A new object of the type with the members of the same name copied from the source (the scalar ones only
		/// if asked).
		/// </summary>
		public static object Copy(Type type, object source, bool scalarsOnly = false)
		{
			object result = Activator.CreateInstance(type);
			foreach (PropertyInfo property in Properties(type))
			{
				if (scalarsOnly && !IsScalar(property.PropertyType) || property.Name == "ModificationType")
				{
					continue;
				}
				PropertyInfo from = Property(source.GetType(), property.Name);
				object value = from != null ? from.GetValue(source) : null;
				if (value != null && property.PropertyType.IsAssignableFrom(value.GetType()))
				{
					property.SetValue(result, value);
				}
			}
			return result;
		}

		public static T Copy<T>(object source) where T : new()
		{
			return source == null ? default(T) : (T)Copy(typeof(T), source);
		}

		public static List<T> Page<T>(IEnumerable<T> items, int? offset, int? limit)
		{
			items = items.Skip(offset ?? 0);
			if (limit != null)
			{
				items = items.Take(limit.Value);
			}
			return items.ToList();
		}

		/// <summary>
		/// A page of a list the client pages through under a paging Guid: the first page keeps the whole list under the Guid and
		/// later pages come from it, so rows added or removed meanwhile do not shift them; the Remove...Paging kinds drop it.
		/// </summary>
		public static List<T> Page<T>(Store store, Guid? paging, IEnumerable<T> items, int? offset, int? limit)
		{
			if (paging != null)
			{
				if ((offset ?? 0) == 0 || !store.Pagings.TryGetValue(paging.Value, out IList kept))
				{
					store.Pagings[paging.Value] = kept = items.ToList();
				}
				items = (List<T>)kept;
			}
			return Page(items, offset, limit);
		}

		/// <summary>
		/// The categories with parents before their children, each subtree in name order; HasChildren set.
		/// </summary>
		public static List<T> Tree<T>(List<T> categories) where T : CategoryBase
		{
			var result = new List<T>();
			void Add(Guid? parent)
			{
				foreach (T category in categories.Where(c => c.Parent == parent && !result.Contains(c)))
				{
					category.HasChildren = categories.Any(c => c.Parent == category.Guid);
					category.CanAdd = category.CanAdd ?? true;
					result.Add(category);
					Add(category.Guid);
				}
			}
			Add(null);
			result.AddRange(categories.Where(c => !result.Contains(c)));
			return result;
		}

		/// <summary>
		/// Moves every date in the object graph by the offset.
		/// </summary>
		public static void Shift(object target, TimeSpan offset, HashSet<object> seen)
		{
			if (target == null || target is string || target.GetType().IsValueType || !seen.Add(target))
			{
				return;
			}
			if (target is IDictionary dictionary)
			{
				foreach (object value in dictionary.Values)
				{
					Shift(value, offset, seen);
				}
				return;
			}
			if (target is IEnumerable list)
			{
				foreach (object item in list)
				{
					Shift(item, offset, seen);
				}
				return;
			}
			foreach (PropertyInfo property in Properties(target.GetType()))
			{
				object value = property.GetValue(target);
				if (value is DateTime date)
				{
					if (date != DateTime.MinValue && property.Name != "BaseDate")
					{
						property.SetValue(target, date + offset);
					}
				}
				else
				{
					Shift(value, offset, seen);
				}
			}
		}

		public static bool Contains(string text, string pattern)
		{
			return text != null && text.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0;
		}
	}
}
