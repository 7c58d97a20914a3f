/*
 * Containers that show a list of categories or, in the subclass, categories and users, and report
 * the user's pick through events. The list is built in CreateElementList from the kind, publicOnly
 * and type values fixed by the constructor. The list filters through the Include events and picks
 * through the Raise methods. A pick schedules the subscribed handler with
 * App.RunOnUIThreadDelayed, then closes the container. Cancel only closes it.
 */
using System;
using System.Collections.Generic;
using ZENREREX.Core;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Lists;
using Android.OS;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
	public class SelectCategoryContainer : ElementListContainer<SelectCategoryList>
	{
		public enum Kinds { Contacts, Messages, Documents, Tasks }
		public enum Types { See, Add }

		public delegate bool IncludeCategoryEventHandler(ICategory category);
		public event IncludeCategoryEventHandler IncludeCategory;
		protected internal bool RaiseIncludeCategory(ICategory category)
		{
			return (IncludeCategory == null || IncludeCategory(category));
		}

		public delegate Task CategorySelectedEventHandler(ICategory category);
		public event CategorySelectedEventHandler CategorySelected;
		protected internal async Task RaiseCategorySelected(ICategory category)
		{
			// With no subscriber the pick is ignored and the container stays open.
			if (CategorySelected != null) {
				// The handler is passed to RunOnUIThreadDelayed and is not awaited here, so Close
				// is awaited straight after scheduling rather than after the handler finishes.
				App.RunOnUIThreadDelayed(async () => await CategorySelected(category));
				await Close();
			}
		}

		private Kinds kind;
		public Kinds Kind { get { return kind; } }

		private bool publicOnly;
		public bool PublicOnly { get { return publicOnly; } }

		private Types type;
		public Types Type { get { return type; } }

		public SelectCategoryContainer(Kinds kind, Types type) : this(kind, false, type)
		{
		}

		/// <summary>
		/// An analytics event is tracked before the fields are set. The kind, publicOnly and type
		/// values tracked are the same ones later passed to the list.
		/// </summary>
		public SelectCategoryContainer(Kinds kind, bool publicOnly, Types type)
        {
			Analytics.TrackEvent("SelectCategoryContainer", new Dictionary<string, string> {
				{ "kind", kind.ToString() },
				{ "publicOnly", publicOnly.ToString() },
				{ "type", type.ToString() }
			});

			this.kind = kind;
			this.publicOnly = publicOnly;
			this.type = type;

			Title = Localization.GetString("SelectCategory");
			DisableSelection = true;
		}

		protected override SelectCategoryList CreateElementList()
		{
			// The fields set in the constructor decide which list is built, so they are read here
			// and not changed later.
			return new SelectCategoryList(kind, publicOnly, type);
		}

		protected override void SetActions()
		{
			base.SetActions();
			SetCancelAction(HandleCancelAction);
		}

		private async Task HandleCancelAction()
		{
			await Close();
		}
	}

	/// <summary>
	/// Subclass that always uses Types.Add. It builds a list that can also offer users.
	/// </summary>
	public class SelectCategoryOrUserContainer : SelectCategoryContainer
	{
		public delegate bool IncludeUserEventHandler(User user);
		public event IncludeUserEventHandler IncludeUser;
		protected internal bool RaiseIncludeUser(User user)
		{
			// Same default as RaiseIncludeCategory: no subscriber means every user is kept.
			return (IncludeUser == null || IncludeUser(user));
		}

		public delegate Task UserSelectedEventHandler(User user);
		public event UserSelectedEventHandler UserSelected;
		protected internal async Task RaiseUserSelected(User user)
		{
			if (UserSelected != null)
			{
				App.RunOnUIThreadDelayed(async () => await UserSelected(user));
				await Close();
			}
		}

		public SelectCategoryOrUserContainer(Kinds kind) : this(kind, false)
		{
		}

		/// <summary>
		/// The base constructor tracks its own event and sets its own title first. This constructor
		/// tracks a second event and replaces the title.
		/// </summary>
		public SelectCategoryOrUserContainer(Kinds kind, bool publicOnly) : base(kind, publicOnly, Types.Add)
		{
			Analytics.TrackEvent("SelectCategoryOrUserContainer", new Dictionary<string, string> {
				{ "kind", kind.ToString() },
				{ "publicOnly", publicOnly.ToString() }
			});

			Title = Localization.GetString("SelectCategoryOrUser");
			DisableSelection = true;
		}

		protected override SelectCategoryList CreateElementList()
		{
			// Kind and PublicOnly are read through the base properties because the base fields are
			// private.
			SelectCategoryList list = new SelectCategoryOrUserList(Kind, PublicOnly);
			((SelectCategoryOrUserList)list).container = this;
			return list;
		}

		protected override void SetActions()
		{
			base.SetActions();
			SetCancelAction(HandleCancelAction);
		}

		private async Task HandleCancelAction()
		{
			await Close();
		}
	}
}
