// Stand-in for the AppCompat library (Android.Support.V7.App, Android.Support.V7.Widget.Toolbar): AppCompatActivity with a toolbar as its action bar, the drawer toggle, and AppCompatDelegate.
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.App
{
	/// <summary>
	/// An activity whose action bar is a toolbar of its own views (SetSupportActionBar). The
	/// options menu is the toolbar's menu: InvalidateOptionsMenu rebuilds it from the fragments
	/// after a post, and a pick there or on its navigation button goes to OnOptionsItemSelected.
	/// </summary>
	public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
	{
		public AppCompatActivity() { }

		public ActionBar SupportActionBar { get; private set; }

		public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
		{
			SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
			if (toolbar != null)
				toolbar.SetWindowCallback(this);
			InvalidateOptionsMenu();
		}

		/// <summary>With an action bar, its toolbar's menu is the options menu: it is built again after a post (once for several calls).</summary>
		public override void InvalidateOptionsMenu()
		{
			var actionBar = SupportActionBar;
			if (actionBar == null)
			{
				base.InvalidateOptionsMenu();
				return;
			}
			if (actionBar.menuRebuildPosted)
				return;
			actionBar.menuRebuildPosted = true;
			actionBar.toolbar.Post(() =>
			{
				actionBar.menuRebuildPosted = false;
				if (IsDestroyed)
					return;
				var menu = actionBar.toolbar.Menu;
				menu.Clear();
				if (!DispatchCreateOptionsMenu(menu) || !DispatchPrepareOptionsMenu(menu))
					menu.Clear();
			});
		}
	}

	/// <summary>The action bar over a toolbar: its title is the toolbar's, home-as-up shows the toolbar's navigation button.</summary>
	public class ActionBar : Java.Lang.Object
	{
		internal readonly Android.Support.V7.Widget.Toolbar toolbar;
		internal bool menuRebuildPosted;
		Drawable upIndicator;
		bool homeAsUp;

		internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar)
		{
			this.toolbar = toolbar;
			homeAsUp = toolbar.NavigationIcon != null;
			upIndicator = toolbar.NavigationIcon;
		}

		public string Title
		{
			get { return toolbar.Title; }
			set { toolbar.Title = value; }
		}

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
		{
			homeAsUp = showHomeAsUp;
			UpdateNavigationIcon();
		}

		public void SetHomeButtonEnabled(bool enabled) { }

		/// <summary>Drawables are blank placeholders: the indicator only makes the button show.</summary>
		public void SetHomeAsUpIndicator(int resId)
		{
			upIndicator = resId == 0 ? null : new Drawable();
			UpdateNavigationIcon();
		}

		void UpdateNavigationIcon()
		{
			toolbar.NavigationIcon = homeAsUp ? upIndicator ?? new Drawable() : null;
		}
	}

	/// <summary>
	/// Ties the drawer to the action bar's home button: with the drawer indicator on, home
	/// opens or closes the drawer. The drawer's callbacks only move the indicator's drawing.
	/// </summary>
	public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
	{
		const int GravityStart = 8388611;

		readonly DrawerLayout drawerLayout;

		public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
		{
			this.drawerLayout = drawerLayout;
		}

		public bool DrawerIndicatorEnabled { get; set; } = true;
		public bool DrawerSlideAnimationEnabled { get; set; } = true;

		public void SyncState() { }

		public void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { SyncState(); }

		public bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item == null || item.ItemId != Android.Resource.Id.Home || !DrawerIndicatorEnabled)
				return false;
			if (drawerLayout.IsDrawerVisible(GravityStart))
				drawerLayout.CloseDrawer(GravityStart);
			else
				drawerLayout.OpenDrawer(GravityStart);
			return true;
		}

		public virtual void OnDrawerClosed(View drawerView) { }
		public virtual void OnDrawerOpened(View drawerView) { }
		public virtual void OnDrawerSlide(View drawerView, float slideOffset) { }
		public virtual void OnDrawerStateChanged(int newState) { }
	}

	public class AppCompatDelegate : Java.Lang.Object
	{
		public const int ModeNightFollowSystem = -1;

		public static int DefaultNightMode { get; set; } = ModeNightFollowSystem;
	}
}

namespace Android.Support.V7.Widget
{
	/// <summary>
	/// A title bar: its title (shown in a text view), navigation button and menu. A pick in the
	/// menu goes to MenuItemClick, or to the activity's options item callback once the toolbar
	/// has been its action bar.
	/// </summary>
	public class Toolbar : ViewGroup
	{
		readonly IMenu menu = new MenuImpl();
		TextView titleView;
		string title;
		Android.Support.V7.App.AppCompatActivity windowCallback;
		bool menuToWindow;
		EventHandler<MenuItemClickEventArgs> menuItemClick;

		public Toolbar(Context context) : base(context) { }
		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public IMenu Menu { get { return menu; } }
		public Drawable NavigationIcon { get; set; }

		public string Title
		{
			get { return title; }
			set
			{
				title = value;
				if (!string.IsNullOrEmpty(value) && titleView == null)
				{
					titleView = new TextView(Context);
					AddView(titleView, 0);
				}
				else if (string.IsNullOrEmpty(value) && titleView != null)
				{
					RemoveView(titleView);
					titleView = null;
				}
				if (titleView != null)
					titleView.Text = value;
			}
		}

		/// <summary>Drawables are blank placeholders: any icon makes the button show.</summary>
		public void SetNavigationIcon(int resId) { NavigationIcon = resId == 0 ? null : new Drawable(); }

		public void SetTitleTextAppearance(Context context, int resId) { }
		public void SetSubtitleTextAppearance(Context context, int resId) { }

		/// <summary>Adding a handler makes the event the click listener again (as setting a listener does).</summary>
		public event EventHandler<MenuItemClickEventArgs> MenuItemClick
		{
			add { menuItemClick += value; menuToWindow = false; }
			remove { menuItemClick -= value; }
		}

		public event EventHandler<NavigationClickEventArgs> NavigationClick;

		/// <summary>As the activity's action bar: the activity takes the picks.</summary>
		internal void SetWindowCallback(Android.Support.V7.App.AppCompatActivity activity)
		{
			windowCallback = activity;
			menuToWindow = true;
		}

		// host side (not Android API)

		/// <summary>A tap on the menu item at the index (an enabled one).</summary>
		public void PickMenuItem(int index)
		{
			var item = menu.GetItem(index);
			if (!item.IsEnabled)
				return;
			if (menuToWindow)
				windowCallback.DispatchOptionsItemSelected(item);
			else if (menuItemClick != null)
				menuItemClick(this, new MenuItemClickEventArgs(false, item));
		}


		public class MenuItemClickEventArgs : EventArgs
		{
			public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
			public bool Handled { get; set; }
			public IMenuItem Item { get; private set; }
		}

		public class NavigationClickEventArgs : EventArgs
		{
		}
	}
}

namespace Android.Support.V7.Widget.Helper
{
	/// <summary>Named by a using only; nothing of it is called.</summary>
	public class ItemTouchHelper : RecyclerView.ItemDecoration
	{
	}
}
