// Replacement for the CRM server: projects (with their links and history), login, users and groups, and the small requests (device, images).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Complete;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Server.Stub
{
	/// <summary>
	/// Static handlers each take a request and the Session, and read or change session.Store.
	/// Project lists are filtered in one of two ways: by default they keep the projects the session
	/// user is assigned to or takes part in; for a contact, they keep the projects of that contact
	/// or its persons. They can also be limited to open or closed projects, and are ordered by
	/// ProjectNo and paged. Links are kept in Store.ProjectLinks under the project Guid. A new
	/// project without a number gets "P" and the largest number formed from the digits of the
	/// stored numbers plus one, four digits wide, so P0007 gives P0008. Image requests ignore the
	/// hash and answer the same 16×16 transparent PNG, built once for the class.
	/// </summary>
	public static class Projects
	{
		#region Projects

		public static ProjectsResponse Handle(ProjectsRequest request, Session session)
		{
			Store store = session.Store;
			var response = new ProjectsResponse();
			Project project = store.Find<Project>(request.Guid);
			switch (request.Kind)
			{
				case ProjectsRequestKinds.GetProjects:
				case ProjectsRequestKinds.OfContactOrContactPerson:
					IEnumerable<Project> projects = store.Projects;
					if (request.Kind == ProjectsRequestKinds.OfContactOrContactPerson)
					{
						var who = new HashSet<Guid?>(Contacts.PersonsOf(store, request.Parent).Select(p => p.Guid)) { request.Parent };
						projects = projects.Where(p => who.Contains(p.ContactOrContactPerson?.Guid) || p.Participants != null && p.Participants.Any(x => who.Contains(x.ContactOrContactPerson?.Guid) || who.Contains(x.ParticipantGuid)));
					}
					else
					{
						// The module lists the user's projects, as the app's refresh keeps them (ShowForUsersAndGroups).
						projects = projects.Where(p => ShownFor(p).Contains(session.User.Guid.Value));
					}
					if (request.Active != null)
					{
						projects = projects.Where(p => (p.Closed != true) == request.Active.Value);
					}
					response.Projects = Model.Page(projects.OrderBy(p => p.ProjectNo).Select(Views.ProjectForList), request.PagingOffset, request.PagingLimit);
					break;
				case ProjectsRequestKinds.ProjectGetLinks:
					List<ProjectLink> links = store.ProjectLinks.TryGetValue(request.Parent ?? Guid.Empty, out List<ProjectLink> stored) ? stored : new List<ProjectLink>();
					response.Links = Model.Page(links.Where(l => Of(l, request.LinksKind ?? ProjectsLinksKinds.All)).Select(l => Filled(store, l)).OrderByDescending(l => Date(store, l)), request.PagingOffset, request.PagingLimit);
					break;
				case ProjectsRequestKinds.GetProjectForList:
					response.ProjectForList = project != null ? Views.ProjectForList(project) : null;
					break;
				case ProjectsRequestKinds.ProjectGetFromHeaderWithSubEntries:
					response.Project = project != null ? Views.Rights(Model.Copy<Project>(project)) : null;
					break;
				case ProjectsRequestKinds.GetProjectForEditing:
					if (project != null)
					{
						response.Project = Views.Rights(Model.Copy<Project>(project));
					}
					else if (request.Guid == null)
					{
						object parent = store.Find(request.Parent);
						response.Project = Views.Rights(new Project
						{
							Guid = Guid.NewGuid(),
							Date = DateTime.Today,
							Closed = false,
							AssignedTo = Views.Ref<UserBase>(store, parent is UserBase ? request.Parent : session.User.Guid),
							ContactOrContactPerson = parent is ContactOrContactPerson ? Views.Ref<ContactForList>(store, request.Parent) : null,
							Phase = store.ProjectPhases.FirstOrDefault(),
							Participants = new List<ProjectParticipant>()
						});
					}
					response.AutoProjectNo = true;
					response.AssignedToValues = Views.UserValues(store);
					response.Phases = store.ProjectPhases;
					break;
			}
			return response;
		}

		public static ProjectsActionsResponse Handle(ProjectsActionsRequest request, Session session)
		{
			Store store = session.Store;
			var response = new ProjectsActionsResponse { Ok = true };
			List<Guid> guids = request.Guids ?? new List<Guid>();
			switch (request.Kind)
			{
				case ProjectsActionsRequestKinds.Refresh:
					Show(response, store.Find<Project>(guids.FirstOrDefault()));
					break;
				case ProjectsActionsRequestKinds.Add:
				case ProjectsActionsRequestKinds.Modify:
					if (request.Project == null)
					{
						response.Ok = false;
						response.Error = "No project to save.";
						break;
					}
					Project project = store.Save(store.Projects, request.Project, request.Kind == ProjectsActionsRequestKinds.Modify, out bool newProject);
					if (newProject)
					{
						project.AssignedTo = project.AssignedTo ?? Views.Ref<UserBase>(store, session.User.Guid);
						project.Date = project.Date ?? DateTime.Today;
						if (string.IsNullOrWhiteSpace(project.ProjectNo))
						{
							int number = store.Projects.Select(p => int.TryParse(new string((p.ProjectNo ?? "").Where(char.IsDigit).ToArray()), out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
							project.ProjectNo = "P" + number.ToString("D4");
						}
					}
					Show(response, project);
					break;
				case ProjectsActionsRequestKinds.Delete:
					store.Remove(store.Projects, p => guids.Contains(p.Guid ?? Guid.Empty));
					guids.ForEach(g => store.ProjectLinks.Remove(g));
					break;
				case ProjectsActionsRequestKinds.AddLink:
					if (!(store.Find(request.Parent) is Project linked) || request.Link?.LinkedObjectGuid == null)
					{
						response.Ok = false;
						response.Error = "Nothing to link.";
						break;
					}
					if (!store.ProjectLinks.TryGetValue(linked.Guid.Value, out List<ProjectLink> links))
					{
						store.ProjectLinks[linked.Guid.Value] = links = new List<ProjectLink>();
					}
					if (!links.Any(l => l.LinkedObjectGuid == request.Link.LinkedObjectGuid))
					{
						links.Add(new ProjectLink { Guid = request.Link.Guid ?? Guid.NewGuid(), LinkedObjectGuid = request.Link.LinkedObjectGuid, LinkedObjectType = request.Link.LinkedObjectType ?? TypeOf(store.Find(request.Link.LinkedObjectGuid)) });
					}
					break;
				case ProjectsActionsRequestKinds.RemoveLinks:
					if (store.ProjectLinks.TryGetValue(request.Parent ?? Guid.Empty, out List<ProjectLink> removed))
					{
						removed.RemoveAll(l => guids.Contains(l.Guid ?? Guid.Empty) || guids.Contains(l.LinkedObjectGuid ?? Guid.Empty));
					}
					break;
			}
			return response;
		}

		/// <summary>
		/// The objects linked to a project, of the kind asked for.
		/// </summary>
		public static IEnumerable<object> LinkedObjects(Store store, Guid? project, ProjectsLinksKinds kind)
		{
			List<ProjectLink> links = store.ProjectLinks.TryGetValue(project ?? Guid.Empty, out List<ProjectLink> stored) ? stored : new List<ProjectLink>();
			return links.Where(l => Of(l, kind)).Select(l => store.Find(l.LinkedObjectGuid)).Where(o => o != null);
		}

		private static bool Of(ProjectLink link, ProjectsLinksKinds kind)
		{
			switch (kind)
			{
				case ProjectsLinksKinds.Messages: return link.LinkedObjectType == ProjectLinkedObjectTypes.Message;
				case ProjectsLinksKinds.Documents: return link.LinkedObjectType == ProjectLinkedObjectTypes.Document;
				case ProjectsLinksKinds.Tasks: return link.LinkedObjectType == ProjectLinkedObjectTypes.Task;
				default: return true;
			}
		}

		private static ProjectLinkedObjectTypes? TypeOf(object entity)
		{
			switch (entity)
			{
				case Appointment _: return ProjectLinkedObjectTypes.Appointment;
				case HistoryEntry _: return ProjectLinkedObjectTypes.HistoryEntry;
				case Document _: return ProjectLinkedObjectTypes.Document;
				case Message _: return ProjectLinkedObjectTypes.Message;
				case Reminder _: return ProjectLinkedObjectTypes.Reminder;
				case Task _: return ProjectLinkedObjectTypes.Task;
				default: return null;
			}
		}

		/// <summary>
		/// The link with the ForList form of its object filled in, so the client need not fetch it.
		/// </summary>
		private static ProjectLink Filled(Store store, ProjectLink link)
		{
			var result = new ProjectLink { Guid = link.Guid, LinkedObjectGuid = link.LinkedObjectGuid, LinkedObjectType = link.LinkedObjectType };
			object entity = store.Find(link.LinkedObjectGuid);
			result.Appointment = entity is Appointment ? Views.Ref<AppointmentForList>(store, link.LinkedObjectGuid) : null;
			result.HistoryEntry = entity is HistoryEntry ? Views.Ref<HistoryEntryForList>(store, link.LinkedObjectGuid) : null;
			result.Document = entity is Document ? Views.Ref<DocumentForList>(store, link.LinkedObjectGuid) : null;
			result.Message = entity is Message ? Views.Ref<MessageForList>(store, link.LinkedObjectGuid) : null;
			result.Reminder = entity is Reminder ? Views.Ref<ReminderForList>(store, link.LinkedObjectGuid) : null;
			result.Task = entity is Task ? Views.Ref<TaskForList>(store, link.LinkedObjectGuid) : null;
			return result;
		}

		private static DateTime? Date(Store store, ProjectLink link)
		{
			switch (store.Find(link.LinkedObjectGuid))
			{
				case Appointment a: return a.Start;
				case HistoryEntry h: return h.DateTime;
				case Document d: return d.DateTime;
				case Message m: return m.DateTime;
				case Reminder r: return r.DateTime;
				case Task t: return t.DueDate ?? t.Date;
				default: return null;
			}
		}

		private static List<Guid> ShownFor(Project project)
		{
			var participants = project.Participants ?? new List<ProjectParticipant>();
			return new[] { project.AssignedTo?.Guid }.Concat(participants.Select(p => p.UserOrGroup?.Guid)).Where(g => g != null).Select(g => g.Value).Distinct().ToList();
		}

		private static void Show(ProjectsActionsResponse response, Project project)
		{
			if (project == null)
			{
				response.Ok = false;
				response.Error = "The project does not exist.";
				return;
			}
			var participants = project.Participants ?? new List<ProjectParticipant>();
			response.Project = Views.Rights(Model.Copy<Project>(project));
			response.ShowForUsersAndGroups = ShownFor(project);
			response.ShowForContactsAndContactPersons = new[] { project.ContactOrContactPerson?.Guid }.Concat(participants.Select(p => p.ContactOrContactPerson?.Guid)).Where(g => g != null).Select(g => g.Value).Distinct().ToList();
		}

		#endregion

		#region Users

		/// <summary>
		/// A good login (the session is started by the HTTP side): the user, the server's version and build, and the
		/// special categories.
		/// </summary>
		public static AuthResponse Handle(AuthRequest request, Session session)
		{
			Store store = session.Store;
			Guid Messages(MessagesSpecialCategories special) => Stub.Messages.Special(store, special);
			return new AuthResponse
			{
				SessionId = session.Id,
				Version = "3.0.200",
				ZENREREXVersion = "6.0",
				User = Model.Copy<User>(session.User),
				ContactsSpecialCategoryFavorites = store.ContactsCategories.FirstOrDefault(c => c.SpecialCategory == ContactsSpecialCategories.Favorites)?.Guid ?? Guid.Empty,
				DocumentsSpecialCategoryFavorites = store.DocumentsCategories.FirstOrDefault(c => c.SpecialCategory == DocumentsSpecialCategories.Favorites)?.Guid ?? Guid.Empty,
				TasksSpecialCategoryFavorites = store.TasksCategories.FirstOrDefault(c => c.SpecialCategory == TasksSpecialCategories.Favorites)?.Guid ?? Guid.Empty,
				MessagesSpecialCategoryInbound = Messages(MessagesSpecialCategories.Inbound),
				MessagesSpecialCategoryNotifications = Messages(MessagesSpecialCategories.Notifications),
				MessagesSpecialCategoryUnread = Messages(MessagesSpecialCategories.Unread),
				MessagesSpecialCategoryFavorites = Messages(MessagesSpecialCategories.Favorites),
				MessagesSpecialCategoryProcessing = Messages(MessagesSpecialCategories.Processing),
				MessagesSpecialCategoryDrafts = Messages(MessagesSpecialCategories.Drafts),
				MessagesSpecialCategoryOutbound = Messages(MessagesSpecialCategories.Outbound),
				MessagesSpecialCategoryApprove = Messages(MessagesSpecialCategories.Approve),
				MessagesSpecialCategorySent = Messages(MessagesSpecialCategories.Sent),
				MessagesSpecialCategorySpam = Messages(MessagesSpecialCategories.Spam),
				MessagesSpecialCategoryDeleted = Messages(MessagesSpecialCategories.Deleted)
			};
		}

		public static UsersResponse Handle(UsersRequest request, Session session)
		{
			Store store = session.Store;
			var response = new UsersResponse();
			switch (request.Kind)
			{
				case UsersRequestKinds.GetUsers:
					response.Users = store.Users.Select(u => Model.Copy<User>(u)).ToList();
					break;
				case UsersRequestKinds.UserGroups:
					response.UserGroups = store.UserGroups;
					break;
				case UsersRequestKinds.UsersAndGroups:
					response.Users = store.Users.Select(u => Model.Copy<User>(u)).ToList();
					response.UserGroups = store.UserGroups;
					break;
				case UsersRequestKinds.GetUserForList:
					response.UserForList = Views.Ref<UserForList>(store, request.Guid);
					break;
				case UsersRequestKinds.User:
				case UsersRequestKinds.UserGroup:
					response.User = store.Find<User>(request.Guid);
					response.UserGroup = store.Find<UserGroup>(request.Guid);
					if (response.UserGroup != null)
					{
						response.UserGroup = Model.Copy<UserGroup>(response.UserGroup);
						response.UserGroup.Members = (store.GroupMembers.TryGetValue(request.Guid ?? Guid.Empty, out List<Guid> members) ? members : new List<Guid>()).Select(m => Views.Ref<UserBase>(store, m)).Where(m => m != null).ToList();
					}
					break;
			}
			return response;
		}

		#endregion

		#region Device and images

		/// <summary>
		/// A device registers its push token; an empty token unregisters it.
		/// </summary>
		public static DeviceResponse Handle(DeviceRequest request, Session session)
		{
			if (string.IsNullOrEmpty(request.PushNotificationsToken))
			{
				session.Store.Devices.Remove(request.Id ?? "");
			}
			else
			{
				session.Store.Devices[request.Id ?? ""] = request.PushNotificationsToken;
			}
			return new DeviceResponse();
		}

		/// <summary>
		/// Every image name has a hash: the name itself.
		/// </summary>
		public static ImageHashResponse Handle(ImageHashRequest request, Session session)
		{
			return new ImageHashResponse { Hash = string.IsNullOrEmpty(request.Name) ? null : request.Name };
		}

		/// <summary>
		/// Every hash answers the same blank placeholder PNG.
		/// </summary>
		public static ImageResponse Handle(ImageRequest request, Session session)
		{
			return new ImageResponse { Data = Convert.ToBase64String(BlankPng) };
		}

		private static readonly byte[] BlankPng = Png(16, 16);

		/// <summary>
		/// A transparent RGBA PNG of the size.
		/// </summary>
		private static byte[] Png(int width, int height)
		{
			var raw = new byte[height * (width * 4 + 1)];
			byte[] pixels;
			using (var memory = new MemoryStream())
			{
				using (var zlib = new ZLibStream(memory, CompressionLevel.Optimal))
				{
					zlib.Write(raw, 0, raw.Length);
				}
				pixels = memory.ToArray();
			}
			using (var png = new MemoryStream())
			{
				png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
				void Chunk(string type, byte[] data)
				{
					byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
					png.Write(BigEndian((uint)data.Length));
					png.Write(typeBytes);
					png.Write(data);
					png.Write(BigEndian(Crc32(typeBytes.Concat(data))));
				}
				Chunk("IHDR", BigEndian((uint)width).Concat(BigEndian((uint)height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
				Chunk("IDAT", pixels);
				Chunk("IEND", new byte[0]);
				return png.ToArray();
			}
		}

		private static uint Crc32(IEnumerable<byte> data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			return ~crc;
		}

		private static byte[] BigEndian(uint value)
		{
			return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}

		#endregion
	}
}
