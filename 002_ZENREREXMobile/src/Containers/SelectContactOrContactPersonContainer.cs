/*
 * Screen for choosing a contact or contact person. It puts its own search bar above the element
 * list and reports the pick through ContactOrContactPersonSelected. OnCreateView builds the search
 * bar and moves the list under it. Opened starts the list's search, and Shown focuses the bar and
 * opens the keyboard. WillBeClosed hides the keyboard again. Submitting a query passes it to
 * List.PerformSearch, and a pick schedules the handler and closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Lists;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Microsoft.AppCenter.Analytics;
using SearchView = Android.Support.V7.Widget.SearchView;

namespace ZENREREX.Mobile.Containers
{
	public class SelectContactOrContactPersonContainer : ElementListContainer<SelectContactOrContactPersonList>
	{
		public delegate Task ContactOrContactPersonSelectedEventHandler(ContactBase contactOrContactPerson);
		public event ContactOrContactPersonSelectedEventHandler ContactOrContactPersonSelected;
		protected internal async Task RaiseContactOrContactPersonSelected(ContactBase contactOrContactPerson)
		{
			// With no subscriber the pick is ignored and the screen stays open. Otherwise the
			// handler is scheduled but not awaited before Close.
			if (ContactOrContactPersonSelected != null)
			{
				App.RunOnUIThreadDelayed(async () => await ContactOrContactPersonSelected(contactOrContactPerson));
				await Close();
			}
		}

		public SelectContactOrContactPersonContainer()
		{
			Analytics.TrackEvent("SelectContactOrContactPersonContainer");

			Title = Localization.GetString("SelectContactOrContactPerson");
			DisableSelection = true;
		}

		protected override SelectContactOrContactPersonList CreateElementList()
		{
			var list = new SelectContactOrContactPersonList();
			// The list's own search bar is turned off because OnCreateView adds one above the
			// list.
			list.ShowSearchBar = false;
			return list;
		}

		public override void Opened()
		{
			base.Opened();

			List.BeginSearch();
		}

		private SearchView searchBar;

		public override void Shown()
		{
			base.Shown();

			App.RunOnUIThreadDelayed(() =>
			{
				// Runs through RunOnUIThreadDelayed with a delay argument of 100. The focus
				// request and keyboard call are made from the scheduled callback, not at once.
				searchBar.RequestFocus();
				Device.ShowKeyboard(searchBar.FindFocus());
			}, 100);
		}

		public override void WillBeClosed()
		{
			base.WillBeClosed();

			// The null check covers a close before OnCreateView has created the search bar.
			if (searchBar != null)
			{
				Device.HideKeyboard(searchBar);
				searchBar.ClearFocus();
			}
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

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = (ViewGroup)base.OnCreateView(inflater, container, savedInstanceState);

			var layout = new LinearLayout(Context);
			layout.Orientation = Orientation.Vertical;
			layout.SetBackgroundColor(ZENREREX.Core.UI.Color.Background);

			searchBar = new SearchView(Context);
			searchBar.QueryHint = Localization.GetString("Search");
			searchBar.SetIconifiedByDefault(false);
			// The appcompat R$id class is read through Java reflection to get the integer id of
			// the bar's "search_plate" view. That view's background is then made transparent.
			Class searchPlateClass = Class.ForName("android.support.v7.appcompat.R$id");
			int searchPlateResId = (int)searchPlateClass.GetField("search_plate").Get(searchPlateClass);
			searchBar.FindViewById(searchPlateResId).SetBackgroundColor(Android.Graphics.Color.Transparent);
			searchBar.FocusChange += (sender, e) =>
			{
				if (e.HasFocus)
					Device.ShowKeyboard(searchBar);
				else
					Device.HideKeyboard(searchBar);
			};
			// A search runs only when the query is submitted, not on each text change.
			searchBar.QueryTextSubmit += (sender, e) =>
			{
				List.PerformSearch(e.Query);
			};

			layout.AddView(searchBar, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

			var line = new FrameLayout(Context);
			line.SetBackgroundColor(Android.Graphics.Color.LightGray);

			// A one-dip-high light gray line separates the search bar from the list.
			layout.AddView(line, ViewGroup.LayoutParams.MatchParent, Core.UI.Graphics.DipToPixels(1));

			// An Android view can have only one parent, so the list must be removed from
			// clientView before it is added to the new layout. The layout then takes the list's
			// place in clientView.
			clientView.RemoveView(list);
			layout.AddView(list, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

			clientView.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

			return view;
		}
	}
}
