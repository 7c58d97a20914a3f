// Replacement for the CRM server: the contacts module (categories, contacts, contact persons, sub-contacts, addresses, phone numbers, e-mail addresses, history, relationships, campaigns, search, links).
using System;
using System.Collections.Generic;
using System.Linq;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Server.Stub
{
	public static class Contacts
	{
		public static ContactsResponse Handle(ContactsRequest request, Session session)
		{
			Store store = session.Store;
			var response = new ContactsResponse();
			object item = store.Find(request.Guid);
			object parent = store.Find(request.Parent);
			switch (request.Kind)
			{
				case ContactsRequestKinds.SearchAllBySavedCategory:
				case ContactsRequestKinds.ContactsSpecial:
					response.Categories = Model.Tree(store.ContactsCategories);
					response.Searches = store.ContactsSearches;
					response.Campaigns = Campaigns(store, null, true);
					response.DefaultCategory = response.Categories.FirstOrDefault(c => c.SpecialCategory == null);
					break;
				case ContactsRequestKinds.GetCategory:
					Model.Tree(store.ContactsCategories);
					response.Category = item as ContactsCategory;
					break;
				case ContactsRequestKinds.Category:
					response.Contacts = Model.Page(store, request.PagingGuid, InCategory(store, request.Parent).OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase), request.PagingOffset, request.PagingLimit);
					break;
				case ContactsRequestKinds.Contacts:
				case ContactsRequestKinds.Campaign:
					// The data file lists what a saved search finds under its Guid in ContactsCategoryLinks, a campaign's members in CampaignMembers.
					var lists = request.Kind == ContactsRequestKinds.Campaign ? store.CampaignMembers : store.ContactsCategoryLinks;
					response.Contacts = Model.Page(store, request.PagingGuid, (lists.TryGetValue(request.Parent ?? Guid.Empty, out List<Guid> members) ? members : new List<Guid>())
						.Select(g => store.Find<ContactOrContactPerson>(g)).Where(c => c != null).Select(c => Views.ContactForList(store, c)).OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase), request.PagingOffset, request.PagingLimit);
					break;
				case ContactsRequestKinds.Search:
					string pattern = request.SearchPattern ?? "";
					response.Contacts = Model.Page(store, request.PagingGuid, store.Contacts.Cast<ContactOrContactPerson>().Concat(store.ContactPersons).Where(c => Matches(c, pattern))
						.Select(c => Views.ContactForList(store, c)).OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase), request.PagingOffset, request.PagingLimit);
					if ((request.PagingOffset ?? 0) == 0)
					{
						response.Categories = Model.Tree(store.ContactsCategories).Where(c => Model.Contains(c.Name, pattern)).ToList();
						response.Searches = store.ContactsSearches.Where(s => Model.Contains(s.Name, pattern)).ToList();
						response.Campaigns = Campaigns(store, null, null).Where(c => Model.Contains(c.Name, pattern)).ToList();
					}
					break;
				case ContactsRequestKinds.RemoveContactsPaging:
				case ContactsRequestKinds.RemovePaging:
					store.Pagings.Remove(request.PagingGuid ?? Guid.Empty);
					break;
				case ContactsRequestKinds.ContactPerson:
					if (request.Parent != null)
					{
						response.ContactPersons = Model.Page(PersonsOf(store, request.Parent).Where(p => request.Active != true || p.Active != false).Select(p => Full(store, p)), request.PagingOffset, request.PagingLimit);
					}
					else
					{
						SetContact(store, response, item);
					}
					break;
				case ContactsRequestKinds.AClassWithContact:
					response.Contacts = Model.Page(store.Contacts.Where(c => c.Parent != null && c.Parent.Guid == request.Parent).Select(c => Views.ContactForList(store, c)), request.PagingOffset, request.PagingLimit);
					break;
				case ContactsRequestKinds.RelationshipsOfContact:
					response.Relationships = Model.Page(store.Relationships.Where(r => r.Source?.Guid == request.Parent || r.Destination?.Guid == request.Parent)
						.Select(r => r.Source?.Guid == request.Parent ? r : new Relationship { Guid = r.Guid, Source = r.Destination, Destination = r.Source, Type = r.ReverseType ?? r.Type, ReverseType = r.Type })
						.Select(r => new Relationship { Guid = r.Guid, Source = Listed(store, r.Source), Destination = Listed(store, r.Destination), Type = r.Type, ReverseType = r.ReverseType }), request.PagingOffset, request.PagingLimit);
					break;
				case ContactsRequestKinds.GetContactForList:
					response.ContactForList = item is ContactOrContactPerson found ? Views.ContactForList(store, found) : null;
					break;
				case ContactsRequestKinds.GetContactOrContactPerson:
					SetContact(store, response, item);
					break;
				case ContactsRequestKinds.Single:
					if (request.Guid != null)
					{
						SetContact(store, response, item);
					}
					else if (request.CreateNewContactPerson == true || parent is ContactPerson)
					{
						Contact company = parent as Contact ?? store.Find<Contact>((parent as ContactPerson)?.Contact?.Guid);
						response.ContactPerson = Views.Rights(new ContactPerson { Guid = Guid.NewGuid(), Active = true, Contact = Views.Ref<Contact>(store, company?.Guid) });
					}
					else
					{
						var contact = new Contact { Guid = Guid.NewGuid(), Kind = ContactKinds.Contact, AssignedTo = Views.Ref<UserBase>(store, session.User.Guid) };
						if (parent is Contact over)
						{
							contact.Parent = Views.Ref<Contact>(store, over.Guid);
							contact.CategoryGuid = over.CategoryGuid;
						}
						else
						{
							contact.CategoryGuid = request.Parent ?? store.ContactsCategories.FirstOrDefault(c => c.SpecialCategory == null)?.Guid;
						}
						contact.Category = Views.Ref<ContactsCategory>(store, contact.CategoryGuid);
						response.Contact = Views.Rights(contact);
					}
					response.Salutations = store.Salutations;
					response.Titles = store.Titles;
					response.AssignedToValues = Views.UserValues(store);
					response.Departments = store.ContactPersons.Select(p => p.Department).Where(d => !string.IsNullOrWhiteSpace(d)).Distinct().OrderBy(d => d).ToList();
					response.Positions = store.Positions;
					break;
				case ContactsRequestKinds.History:
				case ContactsRequestKinds.ProjectHistory:
					IEnumerable<object> history = request.Kind == ContactsRequestKinds.History ? HistoryOf(store, request.Parent) : Projects.LinkedObjects(store, request.Parent, ProjectsLinksKinds.All);
					if (request.IncludeOnlyMilestones == true)
					{
						history = history.Where(h => h is HistoryEntry entry && entry.MileStone == true);
					}
					response.History = Model.Page(history.Select(h => Views.HistoryMember(store, h, request.IncludePreview == true)).Where(h => h != null).OrderByDescending(h => h.DateTime), request.PagingOffset, request.PagingLimit);
					break;
				case ContactsRequestKinds.GetHistoryEntryForList:
					response.HistoryEntryForList = item is HistoryEntry listed ? Views.HistoryEntryForList(listed) : null;
					break;
				case ContactsRequestKinds.HistoryEntry:
					HistoryEntry historyEntry = item as HistoryEntry;
					if (historyEntry != null)
					{
						historyEntry = Views.Rights(Model.Copy<HistoryEntry>(historyEntry));
					}
					else if (request.Guid == null)
					{
						var person = parent as ContactPerson;
						historyEntry = Views.Rights(new HistoryEntry
						{
							Guid = Guid.NewGuid(),
							Kind = HistoryEntryKinds.General,
							DateTime = DateTime.Now,
							User = Views.Ref<UserBase>(store, session.User.Guid),
							Contact = Views.Ref<ContactForList>(store, person != null ? person.Contact?.Guid : request.Parent),
							ContactPerson = person != null ? Views.Ref<ContactPerson>(store, person.Guid) : null
						});
					}
					response.HistoryEntry = historyEntry;
					response.UserValues = Views.UserValues(store);
					response.ContactPersons = historyEntry != null ? PersonsOf(store, historyEntry.Contact?.Guid).Select(p => Views.Ref<ContactPerson>(store, p.Guid)).ToList() : null;
					break;
				case ContactsRequestKinds.NewAddress:
					response.AddressTypes = store.AddressTypes;
					response.Countries = store.Countries;
					if (request.Guid == null)
					{
						response.Address = new Address { Guid = Guid.NewGuid(), Country = store.Countries.FirstOrDefault() };
					}
					break;
				case ContactsRequestKinds.GetOptionsForPhoneNumber:
					response.PhoneNumberTypes = store.PhoneNumberTypes;
					break;
				case ContactsRequestKinds.ERPData:
					response.ERPData = store.ERPData != null && store.ERPData.TryGetValue(request.Guid ?? Guid.Empty, out ContactERPData erpData) ? erpData : new ContactERPData();
					break;
			}
			return response;
		}

		/// <summary>
		/// A contact's campaigns (Features.ContactsCampaigns) with their Active/Closed tabs. The Campaigns module is switched
		/// off, so its own list is not served.
		/// </summary>
		public static CampaignsResponse Handle(CampaignsRequest request, Session session)
		{
			Store store = session.Store;
			var response = new CampaignsResponse();
			switch (request.Kind)
			{
				case CampaignsRequestKinds.Contact:
					response.Campaigns = Model.Page(store, request.PagingGuid, Campaigns(store, request.Parent, request.Active), request.PagingOffset, request.PagingLimit);
					break;
				case CampaignsRequestKinds.RemovePaging:
					store.Pagings.Remove(request.PagingGuid ?? Guid.Empty);
					break;
			}
			return response;
		}

		/// <summary>
		/// The open (active) or closed campaigns, or both, by name; with a contact, those it or one of its contact persons takes part in.
		/// </summary>
		private static List<CampaignForList> Campaigns(Store store, Guid? contact, bool? active)
		{
			var who = new HashSet<Guid?>(PersonsOf(store, contact).Select(p => p.Guid)) { contact };
			return store.Campaigns.Where(c => (active == null || (c.Closed != true) == active)
					&& (contact == null || store.CampaignMembers.TryGetValue(c.Guid.Value, out List<Guid> members) && members.Any(m => who.Contains(m))))
				.OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase)
				.Select(c => new CampaignForList { Guid = c.Guid, Name = c.Name, IconHash = c.IconHash ?? "Campaign" }).ToList();
		}

		// A relationship's ends as the list shows them (the data file names them by Guid only).
		static ContactForList Listed(Store store, ContactForList end)
		{
			var found = store.Find<ContactOrContactPerson>(end?.Guid);
			return found != null ? Views.ContactForList(store, found) : end;
		}

		public static ContactsActionsResponse Handle(ContactsActionsRequest request, Session session)
		{
			Store store = session.Store;
			var response = new ContactsActionsResponse { Ok = true };
			List<Guid> guids = request.Guids ?? new List<Guid>();
			switch (request.Kind)
			{
				case ContactsActionsRequestKinds.Refresh:
					Show(store, response, store.Find(guids.FirstOrDefault()));
					break;
				case ContactsActionsRequestKinds.New:
				case ContactsActionsRequestKinds.Update:
					object parent = store.Find(request.Parent);
					if (request.ContactPerson != null)
					{
						ContactPerson person = store.Save(store.ContactPersons, request.ContactPerson, request.Kind == ContactsActionsRequestKinds.Update, out bool newContactPerson);
						if (newContactPerson)
						{
							person.Contact = person.Contact ?? Views.Ref<Contact>(store, (parent as Contact)?.Guid);
							person.Active = person.Active ?? true;
						}
						Show(store, response, person);
					}
					else if (request.Contact != null)
					{
						Contact contact = store.Save(store.Contacts, request.Contact, request.Kind == ContactsActionsRequestKinds.Update, out bool newContact);
						if (newContact)
						{
							contact.Kind = contact.Kind ?? ContactKinds.Contact;
							if (parent is Contact over)
							{
								contact.Parent = Views.Ref<Contact>(store, over.Guid);
								contact.CategoryGuid = over.CategoryGuid;
							}
							else if (parent is ContactsCategory)
							{
								contact.CategoryGuid = request.Parent;
							}
							contact.Category = Views.Ref<ContactsCategory>(store, contact.CategoryGuid);
						}
						Show(store, response, contact);
					}
					else
					{
						response.Ok = false;
						response.Error = "No contact to save.";
					}
					break;
				case ContactsActionsRequestKinds.Unlock:
					break;
				case ContactsActionsRequestKinds.Move:
					if (!(store.Find(request.Parent) is ContactsCategory target) || target.SpecialCategory != null)
					{
						response.Ok = false;
						response.Reason = "Contacts can only be moved into a category of their own.";
						break;
					}
					foreach (Contact contact in guids.Select(g => store.Find<Contact>(g)).Where(c => c != null))
					{
						contact.CategoryGuid = target.Guid;
						contact.Category = Views.Ref<ContactsCategory>(store, target.Guid);
					}
					break;
				case ContactsActionsRequestKinds.Delete:
					var deleted = new HashSet<Guid>(guids);
					deleted.UnionWith(store.Contacts.Where(c => c.Parent != null && deleted.Contains(c.Parent.Guid ?? Guid.Empty)).Select(c => c.Guid.Value));
					store.Remove(store.Contacts, c => deleted.Contains(c.Guid ?? Guid.Empty));
					store.Remove(store.ContactPersons, p => deleted.Contains(p.Guid ?? Guid.Empty) || deleted.Contains(p.Contact?.Guid ?? Guid.Empty));
					foreach (List<Guid> links in store.ContactsCategoryLinks.Values)
					{
						links.RemoveAll(deleted.Contains);
					}
					break;
				case ContactsActionsRequestKinds.CopyAsLink:
					if (!(store.Find(request.Parent) is ContactsCategory category))
					{
						response.Ok = false;
						response.Reason = "The category does not exist.";
						break;
					}
					if (!store.ContactsCategoryLinks.TryGetValue(category.Guid.Value, out List<Guid> linked))
					{
						store.ContactsCategoryLinks[category.Guid.Value] = linked = new List<Guid>();
					}
					foreach (Guid guid in guids.Where(g => store.Find(g) is Contact contact && contact.CategoryGuid != category.Guid && !linked.Contains(g)))
					{
						linked.Add(guid);
					}
					break;
				case ContactsActionsRequestKinds.DeleteLinks:
					foreach (var links in store.ContactsCategoryLinks.Where(l => request.Parent == null || l.Key == request.Parent))
					{
						links.Value.RemoveAll(guids.Contains);
					}
					break;
				case ContactsActionsRequestKinds.NewAddress:
				case ContactsActionsRequestKinds.UpdateAddress:
					SaveSubItem(store, request.Address, request.Parent, c => c is Contact contact ? contact.Addresses ?? (contact.Addresses = new List<Address>()) : null, (c, a) => ((ContactPerson)c).Address = a, c => (c as ContactPerson)?.Address);
					break;
				case ContactsActionsRequestKinds.PhoneNumberForContact:
				case ContactsActionsRequestKinds.EditPhoneNumberForContactOrContactPerson:
					SaveSubItem(store, request.PhoneNumber, request.Parent, c => c.PhoneNumbers ?? (c.PhoneNumbers = new List<PhoneNumber>()), null, null);
					break;
				case ContactsActionsRequestKinds.NewEmailAddress:
				case ContactsActionsRequestKinds.UpdateEmailAddress:
					SaveSubItem(store, request.EmailAddress, request.Parent, c => c.EmailAddresses ?? (c.EmailAddresses = new List<EmailAddress>()), null, null);
					break;
				case ContactsActionsRequestKinds.RefreshHistoryEntry:
					ShowHistoryEntry(store, response, store.Find<HistoryEntry>(guids.FirstOrDefault()));
					break;
				case ContactsActionsRequestKinds.AddHistoryEntry:
				case ContactsActionsRequestKinds.SetHistoryEntry:
					if (request.HistoryEntry == null)
					{
						response.Ok = false;
						response.Error = "No history entry to save.";
						break;
					}
					HistoryEntry entry = store.Save(store.HistoryEntries, request.HistoryEntry, request.Kind == ContactsActionsRequestKinds.SetHistoryEntry, out bool newHistoryEntry);
					if (newHistoryEntry)
					{
						object owner = store.Find(request.Parent);
						if (entry.Contact == null)
						{
							entry.Contact = Views.Ref<ContactForList>(store, owner is ContactPerson p ? p.Contact?.Guid : request.Parent);
						}
						if (entry.ContactPerson == null && owner is ContactPerson)
						{
							entry.ContactPerson = Views.Ref<ContactPerson>(store, request.Parent);
						}
						entry.User = entry.User ?? Views.Ref<UserBase>(store, session.User.Guid);
						entry.DateTime = entry.DateTime ?? DateTime.Now;
					}
					ShowHistoryEntry(store, response, entry);
					break;
				case ContactsActionsRequestKinds.DeleteHistoryEntries:
					store.Remove(store.HistoryEntries, h => guids.Contains(h.Guid ?? Guid.Empty));
					break;
			}
			return response;
		}

		public static IEnumerable<ContactForList> InCategory(Store store, Guid? category)
		{
			var result = store.Contacts.Where(c => c.Parent == null && c.CategoryGuid == category).Select(c => Views.ContactForList(store, c)).ToList();
			if (category != null && store.ContactsCategoryLinks.TryGetValue(category.Value, out List<Guid> links))
			{
				foreach (Contact contact in links.Select(g => store.Find<Contact>(g)).Where(c => c != null))
				{
					ContactForList link = Views.ContactForList(store, contact);
					link.IsLink = true;
					link.IsLinkInCategory = category;
					result.Add(link);
				}
			}
			return result;
		}

		public static IEnumerable<ContactPerson> PersonsOf(Store store, Guid? contact)
		{
			return store.ContactPersons.Where(p => p.Contact != null && p.Contact.Guid == contact).OrderByDescending(p => p.IsDefault == true).ThenBy(p => p.Name);
		}

		private static bool Matches(ContactOrContactPerson contact, string pattern)
		{
			return Model.Contains(contact.Name, pattern) || Model.Contains(contact.Name2, pattern) || Model.Contains(contact.MatchCode, pattern)
				|| contact is Contact company && company.Addresses != null && company.Addresses.Any(a => Model.Contains(a.City, pattern))
				|| contact.EmailAddresses != null && contact.EmailAddresses.Any(e => Model.Contains(e.Email, pattern));
		}

		/// <summary>
		/// Everything recorded with a contact or contact person (and, for a contact, with its persons).
		/// </summary>
		public static IEnumerable<object> HistoryOf(Store store, Guid? contact)
		{
			var who = new HashSet<Guid?>(PersonsOf(store, contact).Select(p => p.Guid)) { contact };
			return store.HistoryEntries.Where(h => who.Contains(h.Contact?.Guid) || who.Contains(h.ContactPerson?.Guid)).Cast<object>()
				.Concat(store.Messages.Where(m => who.Contains(m.ContactOrContactPerson?.Guid) || who.Contains(m.LinkedContactOrContactPerson?.Guid)))
				.Concat(store.Documents.Where(d => who.Contains(d.ContactOrContactPerson?.Guid)))
				.Concat(store.Appointments.Where(a => a.Participants != null && a.Participants.Any(p => who.Contains(p.ContactOrContactPerson?.Guid))));
		}

		public static Contact Full(Store store, Contact contact)
		{
			var result = Views.Rights(Model.Copy<Contact>(contact));
			result.Category = Views.Ref<ContactsCategory>(store, contact.CategoryGuid);
			result.Categories = store.ContactsCategoryLinks.Where(l => l.Value.Contains(contact.Guid.Value)).Select(l => Views.Ref<ContactsCategory>(store, l.Key)).Where(c => c != null).ToList();
			var persons = PersonsOf(store, contact.Guid).ToList();
			result.DefaultContactPerson = persons.Count > 0 ? Views.Ref<ContactPerson>(store, persons[0].Guid) : null;
			result.HasOtherContactPersons = persons.Count > 1;
			result.HasInactiveContactPersons = persons.Any(p => p.Active == false);
			result.HasSubContacts = store.Contacts.Any(c => c.Parent != null && c.Parent.Guid == contact.Guid);
			result.HasRelationships = store.Relationships.Any(r => r.Source?.Guid == contact.Guid || r.Destination?.Guid == contact.Guid);
			return FirstAndLastContact(result, store.HistoryEntries.Where(h => h.Contact?.Guid == contact.Guid));
		}

		public static ContactPerson Full(Store store, ContactPerson person)
		{
			var result = Views.Rights(Model.Copy<ContactPerson>(person));
			result.Contact = Views.Ref<Contact>(store, person.Contact?.Guid);
			result.HasRelationships = store.Relationships.Any(r => r.Source?.Guid == person.Guid || r.Destination?.Guid == person.Guid);
			return FirstAndLastContact(result, store.HistoryEntries.Where(h => h.ContactPerson != null ? h.ContactPerson.Guid == person.Guid : h.Contact != null && h.Contact.Guid == person.Contact?.Guid));
		}

		/// <summary>
		/// The first and the last of the history entries with the contact (for a contact person, its own and its contact's
		/// that name no contact person).
		/// </summary>
		private static T FirstAndLastContact<T>(T result, IEnumerable<HistoryEntry> history) where T : ContactOrContactPerson
		{
			List<HistoryEntry> entries = history.Where(h => h.DateTime != null).OrderBy(h => h.DateTime).ToList();
			result.FirstContact = entries.FirstOrDefault()?.DateTime;
			result.FirstContactGuid = entries.FirstOrDefault()?.Guid;
			result.LastContact = entries.LastOrDefault()?.DateTime;
			result.LastContactGuid = entries.LastOrDefault()?.Guid;
			return result;
		}

		private static void SetContact(Store store, ContactsResponse response, object item)
		{
			if (item is Contact contact) response.Contact = Full(store, contact);
			if (item is ContactPerson person) response.ContactPerson = Full(store, person);
		}

		/// <summary>
		/// The contact or contact person and where it shows: its category, the categories linking it, its contact.
		/// </summary>
		private static void Show(Store store, ContactsActionsResponse response, object item)
		{
			if (item is Contact contact)
			{
				response.Contact = Full(store, contact);
				response.ShowForCategories = contact.Parent == null && contact.CategoryGuid != null ? new List<Guid> { contact.CategoryGuid.Value } : new List<Guid>();
				response.ShowForCategoriesLinks = store.ContactsCategoryLinks.Where(l => l.Value.Contains(contact.Guid.Value)).Select(l => l.Key).ToList();
				response.ShowForContacts = contact.Parent?.Guid != null ? new List<Guid> { contact.Parent.Guid.Value } : new List<Guid>();
			}
			else if (item is ContactPerson person)
			{
				response.ContactPerson = Full(store, person);
				response.ShowForCategories = new List<Guid>();
				response.ShowForCategoriesLinks = new List<Guid>();
				response.ShowForContacts = person.Contact?.Guid != null ? new List<Guid> { person.Contact.Guid.Value } : new List<Guid>();
			}
			else
			{
				response.Ok = false;
				response.Error = "The contact does not exist.";
			}
		}

		private static void ShowHistoryEntry(Store store, ContactsActionsResponse response, HistoryEntry entry)
		{
			if (entry == null)
			{
				response.Ok = false;
				response.Error = "The history entry does not exist.";
				return;
			}
			response.HistoryEntry = Views.Rights(Model.Copy<HistoryEntry>(entry));
			response.ShowForContactsAndContactPersons = new[] { entry.Contact?.Guid, entry.ContactPerson?.Guid }.Where(g => g != null).Select(g => g.Value).ToList();
			response.ShowForProjects = store.ProjectLinks.Where(l => l.Value.Any(link => link.LinkedObjectGuid == entry.Guid)).Select(l => l.Key).ToList();
		}

		/// <summary>
		/// Saves an address, phone number or e-mail address of a contact or contact person: the stored one with its
		/// Guid is patched, a new one is added to the contact given as Parent (one default per contact).
		/// </summary>
		private static void SaveSubItem<T>(Store store, T item, Guid? parent, Func<ContactOrContactPerson, List<T>> listOf, Action<ContactOrContactPerson, T> setSingle, Func<ContactOrContactPerson, T> getSingle) where T : ObjectBase
		{
			if (item == null)
			{
				return;
			}
			var contacts = store.Contacts.Cast<ContactOrContactPerson>().Concat(store.ContactPersons).ToList();
			ContactOrContactPerson owner = null;
			T stored = null;
			foreach (ContactOrContactPerson contact in contacts)
			{
				T single = getSingle != null ? getSingle(contact) : null;
				stored = single != null && single.Guid == item.Guid ? single : listOf(contact)?.FirstOrDefault(i => i.Guid == item.Guid);
				if (stored != null)
				{
					owner = contact;
					break;
				}
			}
			if (stored != null)
			{
				store.Patch(stored, item);
			}
			else
			{
				owner = store.Find<ContactOrContactPerson>(parent);
				if (owner == null)
				{
					throw new InvalidOperationException("The contact does not exist.");
				}
				stored = (T)Activator.CreateInstance(typeof(T));
				stored.Guid = item.Guid ?? Guid.NewGuid();
				store.Patch(stored, item);
				List<T> list = listOf(owner);
				if (list != null)
				{
					list.Add(stored);
				}
				else
				{
					setSingle(owner, stored);
				}
			}
			var isDefault = typeof(T).GetProperty("IsDefault");
			if (isDefault != null && (bool?)isDefault.GetValue(stored) == true)
			{
				foreach (T other in listOf(owner) ?? new List<T>())
				{
					if (other != stored) isDefault.SetValue(other, false);
				}
			}
		}
	}
}
