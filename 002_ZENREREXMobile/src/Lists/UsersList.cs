/*
 * Builds the element list for picking or showing users, user groups and, for the appointment
 * kinds, resources, all loaded from the server under section headers. The list kind chooses
 * between an AppointmentsRequest and a UsersRequest. When the enclosing container is a selection
 * container, that container filters which entries appear and receives the click. The entry
 * matching the supplied user, group or resource is highlighted, made unclickable and kept in
 * ElementToActivate, which ActivateFirstElement later scrolls into view.
 */
using System;
using ZENREREX.Core;
using ZENREREX.Mobile.Server;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Containers;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace ZENREREX.Mobile.Lists
{
	/// <summary>
	/// Element list whose contents depend on the kind and on the optional current user, group or
	/// resource given at construction.
	/// </summary>
	public class UsersList : ElementList
	{
		/// <summary>
		/// Selects which request is sent and which sections appear; see the kind enum at the end of
		/// the class.
		/// </summary>
		private UsersListKinds kind;
		/// <summary>
		/// User or group to highlight; null means no user or group entry is marked.
		/// </summary>
		private UserBase userOrGroup;
		private AppointmentsResource resource;
		
		/// <summary>
		/// Set during GetElements to the last element that matched the current user, group or
		/// resource, and null if none matched.
		/// </summary>
		internal IElement ElementToActivate;
		internal ScrollToElementPositions ElementToActivatePosition;
		
		/// <summary>
		/// Each shorter constructor passes null for the selection it lacks into the full
		/// constructor.
		/// </summary>
		public UsersList(UsersListKinds kind)
			: this(kind, null, null)
		{
			// intentionally left blank
		}
		
		public UsersList(UsersListKinds kind, UserBase userOrGroup)
			: this(kind, userOrGroup, null)
		{
			// intentionally left blank
		}
		
		public UsersList(UsersListKinds kind, AppointmentsResource resource)
			: this(kind, null, resource)
		{
			// intentionally left blank
		}
		
		public UsersList(UsersListKinds kind, UserBase userOrGroup, AppointmentsResource resource)
		{
			this.kind = kind;
			this.userOrGroup = userOrGroup;
			this.resource = resource;
		}
		
		/// <summary>
		/// Each entry is kept only if the container's include callback accepts it. When several
		/// entries share the selected Guid, the one processed last ends up as ElementToActivate.
		/// </summary>
		protected override async Task<List<IElement>> GetElements()
		{
			var container = this.GetContainer();
			var result = new List<IElement>();
			if (kind == UsersListKinds.UsersGroupsAndResourcesWithAppointmentRights ||
					kind == UsersListKinds.UsersGroupsAndResources) 
			{
				// Servers before build 187 get the appointment-rights request even for the plain
				// kind; for example, kind UsersGroupsAndResources on build 186 still sends
				// UsersGroupsAndResourcesWithAppointmentRights.
				var requestKind = kind == UsersListKinds.UsersGroupsAndResources && Client.ServerBuild >= 187 ? AppointmentsRequestKinds.UsersGroupsAndResources : AppointmentsRequestKinds.UsersGroupsAndResourcesWithAppointmentRights;
				var response = await Client.GetAsync(new AppointmentsRequest
				{
					Kind = requestKind,
				});
				
				// The own-user header is added before the loop, so it appears whenever the
				// response has any users.
				if (response.Users != null && response.Users.Count > 0)
				{
					result.Add(new HeaderElement(Localization.GetString("OwnUser")));
					foreach (var u in response.Users)
					{
						// Only the signed-in user's entry goes into this section; the break stops
						// after the first accepted match.
						if (u.Guid == Client.User.Guid)
						{
							if (!(container is SelectUserOrGroupContainer) || ((SelectUserOrGroupContainer)container).RaiseIncludeUserOrGroup(u))
							{
								var e = new UserOrGroupElement(u) { Clickable = true };
								
								// The Guid is checked for null first, so entries without a Guid
								// never match. The selected entry is not clickable, so the current
								// choice cannot be picked again.
								if (userOrGroup != null && u.Guid != null && u.Guid == userOrGroup.Guid)
								{
									this.HighlightedElement = e;
									this.ElementToActivate = e;
									e.Clickable = false;
								}
								
								if (container is SelectUserOrGroupContainer)
								{
									e.ShowAccessory = false;
									// The handler captures e, so the container receives exactly
									// the entity this element shows, and marks the event handled
									// once selection finishes.
									e.Clicked += async (sender, ea) => 
									{
										await ((SelectUserOrGroupContainer)container).RaiseUserOrGroupSelected(e.UserOrGroup);
										ea.Handled = true;
									};
								}
								
								result.Add(e);
								break;
							}
						}
					}
				}
				
				if (response.UserGroups != null && response.UserGroups.Count > 0)
				{
					result.Add(new HeaderElement(Localization.GetString("UserGroups"), "G"));
					foreach (var g in response.UserGroups)
					{
						if (!(container is SelectUserOrGroupContainer) || ((SelectUserOrGroupContainer)container).RaiseIncludeUserOrGroup(g))
						{
							var e = new UserOrGroupElement(g) { Clickable = true };
							
							if (userOrGroup != null && g.Guid != null && g.Guid == userOrGroup.Guid)
							{
								this.HighlightedElement = e;
								this.ElementToActivate = e;
								e.Clickable = false;
							}
							
							if (container is SelectUserOrGroupContainer)
							{
								e.ShowAccessory = false;
								e.Clicked += async (sender, ea) => 
								{
									await ((SelectUserOrGroupContainer)container).RaiseUserOrGroupSelected(e.UserOrGroup);
									ea.Handled = true;
								};
							}
							
							result.Add(e);
						}
					}
				}
				
				// A second pass over the same users skips the signed-in user, who is already
				// listed under the own-user header.
				if (response.Users != null && response.Users.Count > 0)
				{
					result.Add(new HeaderElement(Localization.GetString("Users")));
					foreach (var u in response.Users)
					{
						if (u.Guid != Client.User.Guid)
						{
							if (!(container is SelectUserOrGroupContainer) || ((SelectUserOrGroupContainer)container).RaiseIncludeUserOrGroup(u))
							{
								var e = new UserOrGroupElement(u) { Clickable = true };
								
								if (userOrGroup != null && u.Guid != null && u.Guid == userOrGroup.Guid)
								{
									this.HighlightedElement = e;
									this.ElementToActivate = e;
									e.Clickable = false;
								}
								
								if (container is SelectUserOrGroupContainer)
								{
									e.ShowAccessory = false;
									e.Clicked += async (sender, ea) => 
									{
										await ((SelectUserOrGroupContainer)container).RaiseUserOrGroupSelected(e.UserOrGroup);
										ea.Handled = true;
									};
								}
								
								result.Add(e);
							}
						}
					}
				}
				
				if (response.Resources != null && response.Resources.Count > 0)
				{
					result.Add(new HeaderElement(Localization.GetString("Resources")));
					foreach (var r in response.Resources)
					{
						// The resource filter is asked only when the container is of both
						// selection types; otherwise every resource is kept.
						if (!(container is SelectUserGroupOrResourceContainer) || !(container is SelectUserOrGroupContainer) || ((SelectUserGroupOrResourceContainer)container).RaiseIncludeResource(r))
						{
							var e = new AppointmentsResourceElement(r) { Clickable = true };
							
							// Resources match against the resource field, not userOrGroup.
							if (resource != null && r.Guid != null && r.Guid == resource.Guid)
							{
								this.HighlightedElement = e;
								this.ElementToActivate = e;
								e.Clickable = false;
							}
							
							// Clicks on resources go to the resource-selected callback, not the
							// user-or-group one.
							if (container is SelectUserGroupOrResourceContainer)
							{
								e.ShowAccessory = false;
								e.Clicked += async (sender, ea) => 
								{
									await ((SelectUserGroupOrResourceContainer)container).RaiseResourceSelected(e.Resource);
									ea.Handled = true;
								};
							}
							
							result.Add(e);
						}
					}
				}
			}
			else
			{
				// The two appointment kinds are handled above, so the default case is reached only
				// by values outside the other three kinds.
				UsersRequestKinds reqKind;
				switch (kind)
				{
					case UsersListKinds.Users:
						reqKind = UsersRequestKinds.Users;
						break;
					case UsersListKinds.UserGroups:
						reqKind = UsersRequestKinds.UserGroups;
						break;
					case UsersListKinds.UsersAndGroups:
						reqKind = UsersRequestKinds.UsersAndGroups;
						break;
					default:
						throw new Exception("UsersList.GetElements: unknown kind: " + kind);
				}
				var response = await Client.GetAsync(new UsersRequest
				{
					Kind = reqKind,
					UseStateImages = Features.ShowUserStates
				});
				
				// This branch lists groups before users and has no own-user section, so the
				// signed-in user appears among the other users.
				if (response.UserGroups != null && response.UserGroups.Count > 0)
				{
					result.Add(new HeaderElement(Localization.GetString("UserGroups"), "G"));
					foreach (var g in response.UserGroups)
					{
						if (!(container is SelectUserOrGroupContainer) || ((SelectUserOrGroupContainer)container).RaiseIncludeUserOrGroup(g))
						{
							var e = new UserOrGroupElement(g) { Clickable = true };
							
							if (userOrGroup != null && g.Guid != null && g.Guid == userOrGroup.Guid)
							{
								this.HighlightedElement = e;
								this.ElementToActivate = e;
								e.Clickable = false;
							}
							
							if (container is SelectUserOrGroupContainer)
							{
								e.ShowAccessory = false;
								e.Clicked += async (sender, ea) => 
								{
									await ((SelectUserOrGroupContainer)container).RaiseUserOrGroupSelected(e.UserOrGroup);
									ea.Handled = true;
								};
							}
							
							result.Add(e);
						}
					}
				}
				
				if (response.Users != null && response.Users.Count > 0)
				{
					result.Add(new HeaderElement(Localization.GetString("Users")));
					foreach (var u in response.Users)
					{
						if (!(container is SelectUserOrGroupContainer) || ((SelectUserOrGroupContainer)container).RaiseIncludeUserOrGroup(u))
						{
							var e = new UserOrGroupElement(u) { Clickable = true };
							
							if (userOrGroup != null && u.Guid != null && u.Guid == userOrGroup.Guid)
							{
								this.HighlightedElement = e;
								this.ElementToActivate = e;
								e.Clickable = false;
							}
							
							if (container is SelectUserOrGroupContainer)
							{
								e.ShowAccessory = false;
								e.Clicked += async (sender, ea) => 
								{
									await ((SelectUserOrGroupContainer)container).RaiseUserOrGroupSelected(e.UserOrGroup);
									ea.Handled = true;
								};
							}
							
							result.Add(e);
						}
					}
				}
			}
			
			// Null or empty collections in the response produce no headers, so the result can be
			// an empty list.
			return result;
		}
		
		protected override void ActivateFirstElement()
		{
			// The base activation runs first. Then the remembered selection, if there is one, is
			// scrolled into view.
			base.ActivateFirstElement();
			if (this.ElementToActivate != null)
			{
				this.MakeElementVisible(this.ElementToActivate);
			}
		}
		
		/// <summary>
		/// Only the last two values use the appointments request and can include resources; the
		/// first three map one-to-one onto UsersRequestKinds.
		/// </summary>
		public enum UsersListKinds
		{
			Users,
			UserGroups,
			UsersAndGroups,
			UsersGroupsAndResourcesWithAppointmentRights,
			UsersGroupsAndResources
		}
	}
}
