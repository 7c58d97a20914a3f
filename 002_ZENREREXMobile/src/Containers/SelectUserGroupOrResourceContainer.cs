/*
 * Extends the user-or-group picker so its list can also offer appointment resources. The list is
 * built from a UsersList kind plus an optional user or group and an optional resource. The chained
 * constructors pass null for any of these not given. Resources are filtered through
 * IncludeResource and reported through ResourceSelected, with closing controlled by
 * closeOnSelectResource.
 */
using System;
using ZENREREX.Core;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Lists;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
	public class SelectUserGroupOrResourceContainer : SelectUserOrGroupContainer
	{
		private UsersList.UsersListKinds kind;
		private UserBase userOrGroup;
		private AppointmentsResource resource;

		public SelectUserGroupOrResourceContainer(UsersList.UsersListKinds kind) : this(kind, null, null)
		{
		}

		public SelectUserGroupOrResourceContainer(UsersList.UsersListKinds kind, UserBase userOrGroup) : this(kind, userOrGroup, null)
		{
		}

		public SelectUserGroupOrResourceContainer(UsersList.UsersListKinds kind, AppointmentsResource resource) : this(kind, null, resource)
		{
		}

		/// <summary>
		/// This implicitly calls the base parameterless constructor, which uses
		/// Kinds.UsersAndGroups and sets a title. That title is replaced here, and DisableSelection
		/// and the cancel action come from the base.
		/// </summary>
		public SelectUserGroupOrResourceContainer(UsersList.UsersListKinds kind, UserBase userOrGroup, AppointmentsResource resource)
        {
			Analytics.TrackEvent("SelectUserGroupOrResourceContainer");

			Title = Localization.GetString("SelectUserGroupOrResource");

			this.kind = kind;
			this.userOrGroup = userOrGroup;
			this.resource = resource;
        }

		public delegate bool IncludeResourceEventHandler(AppointmentsResource resource);
		public event IncludeResourceEventHandler IncludeResource;
		protected internal bool RaiseIncludeResource(AppointmentsResource resource)
		{
			// Returns true with no subscriber, so all resources are kept by default.
			return (IncludeResource == null || IncludeResource(resource));
		}

		public delegate Task ResourceSelectedEventHandler(AppointmentsResource resource);
		public event ResourceSelectedEventHandler ResourceSelected;
		protected internal async Task RaiseResourceSelected(AppointmentsResource resource)
		{
			if (ResourceSelected != null)
			{
				App.RunOnUIThreadDelayed(async () => await ResourceSelected(resource));
				if (closeOnSelectResource)
				{
					await Close();
				}
			}
		}

		/// <summary>
		/// Protected and true by default. A subclass that sets it false keeps the screen open after
		/// a resource is picked.
		/// </summary>
		protected bool closeOnSelectResource = true;

		protected override UsersList CreateElementList()
		{
			// Uses this class's own kind field and ignores the base Kind. Both userOrGroup and
			// resource may be null.
			return new UsersList(kind, userOrGroup, resource);
		}
	}
}
