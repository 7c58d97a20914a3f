/*
 * Lets the main activity react to drawer movement through C# events. Each overridden drawer
 * callback raises its event with a DrawerEventArgs and then passes the call on to the base toggle,
 * so the toggle's own icon and state handling still runs. Only the fields that belong to the
 * callback are filled and the others keep their defaults: SlideOffset is 0 on open and close, and
 * DrawerView is null on a state change.
 */
using System;
using Android.Support.V7.App;
using ZENREREX.Core.UI;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Content.Res;
using Android.Util;

namespace ZENREREX.Mobile
{
	public partial class MainActivity : Android.Support.V7.App.AppCompatActivity
	{
		public delegate void DrawerEventHandler(object s, DrawerEventArgs e);

		/// <summary>
		/// One argument type is shared by all four events; unused properties stay at their default
		/// values.
		/// </summary>
		public class DrawerEventArgs : EventArgs
		{
			public Android.Views.View DrawerView {get; set;}
			public float SlideOffset { get; set; }
			public int NewState { get; set; }
		}

		public class DrawerToggle : ActionBarDrawerToggle
		{
			public event DrawerEventHandler DrawerClosed;
			public event DrawerEventHandler DrawerOpened;
			public event DrawerEventHandler DrawerSlide;
			public event DrawerEventHandler DrawerStateChanged;

			public DrawerToggle(Android.App.Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes) : base (activity, drawerLayout, openDrawerContentDescRes, closeDrawerContentDescRes)
			{
			}

			public override void OnDrawerClosed(Android.Views.View drawerView)
			{
				// Subscribers run before the base toggle updates its state; the null check skips
				// an event that has no subscribers.
				if (DrawerClosed != null) DrawerClosed(this, new DrawerEventArgs() { DrawerView = drawerView });
				base.OnDrawerClosed(drawerView);
			}

			public override void OnDrawerOpened(Android.Views.View drawerView)
			{
				if (DrawerOpened != null) DrawerOpened(this, new DrawerEventArgs() { DrawerView = drawerView });
				base.OnDrawerOpened(drawerView);
			}

			public override void OnDrawerSlide(Android.Views.View drawerView, float slideOffset)
			{
				if (DrawerSlide != null) DrawerSlide(this, new DrawerEventArgs() { DrawerView = drawerView, SlideOffset = slideOffset });
				base.OnDrawerSlide(drawerView, slideOffset);
			}

			public override void OnDrawerStateChanged(int newState)
			{
				if (DrawerStateChanged != null) DrawerStateChanged(this, new DrawerEventArgs() { NewState = newState });
				base.OnDrawerStateChanged(newState);
			}
		}
	}
}
