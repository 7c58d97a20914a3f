// Stand-in for the design support library (Android.Support.Design.Widget): CoordinatorLayout with its layout params and behaviors, AppBarLayout, FloatingActionButton and TabLayout.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
	/// <summary>
	/// Keeps its children with their anchors and behaviors. Behaviors react to where views
	/// have been laid out or scrolled to; nothing is laid out or scrolled here, so they are not called.
	/// </summary>
	public class CoordinatorLayout : ViewGroup
	{
		public CoordinatorLayout(Context context) : base(context) { }

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent); }
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p); }

		public abstract class Behavior : Java.Lang.Object
		{
			protected Behavior() { }
			protected Behavior(Context context, IAttributeSet attrs) { }

			public virtual bool LayoutDependsOn(CoordinatorLayout parent, Java.Lang.Object child, View dependency) { return false; }
			public virtual bool OnDependentViewChanged(CoordinatorLayout parent, Java.Lang.Object child, View dependency) { return false; }
		}

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

			public Behavior Behavior { get; set; }
			public int AnchorId { get; set; } = View.NoId;
			public int AnchorGravity { get; set; }
		}
	}

	/// <summary>A vertical bar of views (toolbar, tabs) at the top of a CoordinatorLayout.</summary>
	public class AppBarLayout : LinearLayout
	{
		readonly List<IOnOffsetChangedListener> offsetListeners = new List<IOnOffsetChangedListener>();

		public AppBarLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
		public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }

		/// <summary>Listeners for the bar's scroll offset, which stays 0 here (nothing scrolls it).</summary>
		public void AddOnOffsetChangedListener(IOnOffsetChangedListener listener)
		{
			if (listener != null && !offsetListeners.Contains(listener))
				offsetListeners.Add(listener);
		}

		/// <summary>How far the bar scrolls away: the heights of its leading children that scroll.</summary>
		public int TotalScrollRange
		{
			get
			{
				int range = 0;
				for (int i = 0; i < ChildCount; i++)
				{
					var child = GetChildAt(i);
					var lp = (LayoutParams)child.LayoutParameters;
					if ((lp.ScrollFlags & LayoutParams.ScrollFlagScroll) == 0)
						break;
					// Unlike the library, this range does not subtract a child's minimum height
					// for exit-until-collapsed scrolling, nor the top window inset.
					range += child.MeasuredHeight + lp.TopMargin + lp.BottomMargin;
				}
				return range;
			}
		}

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent); }
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p); }

		public interface IOnOffsetChangedListener : IJavaObject
		{
			void OnOffsetChanged(AppBarLayout appBarLayout, int verticalOffset);
		}

		public class Behavior : CoordinatorLayout.Behavior
		{
			public Behavior() { }
		}

		public class ScrollingViewBehavior : CoordinatorLayout.Behavior
		{
			public ScrollingViewBehavior() { }
			public ScrollingViewBehavior(Context context, IAttributeSet attrs) : base(context, attrs) { }
		}

		public new class LayoutParams : LinearLayout.LayoutParams
		{
			public const int ScrollFlagScroll = 1;
			public const int ScrollFlagEnterAlways = 4;
			public const int ScrollFlagSnap = 16;

			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
				var bar = source as LayoutParams;
				if (bar != null)
					ScrollFlags = bar.ScrollFlags;
			}

			public int ScrollFlags { get; set; }
		}
	}

	/// <summary>A round action button; Hide and Show make it gone and visible (at once, as it has not been laid out).</summary>
	public class FloatingActionButton : ImageButton
	{
		public FloatingActionButton(Context context) : base(context) { }

		public void Show() { Visibility = ViewStates.Visible; }
		public void Hide() { Visibility = ViewStates.Gone; }
	}

	/// <summary>
	/// A row of tabs, each shown as a text view that selects its tab when tapped. Adding the
	/// first tab selects it; a change of selected tab raises TabSelected.
	/// </summary>
	public class TabLayout : HorizontalScrollView
	{
		public const int ModeFixed = 1;
		public const int GravityFill = 0;

		readonly List<Tab> tabs = new List<Tab>();
		readonly LinearLayout strip;
		Tab selectedTab;
		int textColor = Color.Black.ToArgb(), selectedTextColor = Color.Black.ToArgb();

		public TabLayout(Context context) : this(context, null) { }

		public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			strip = new LinearLayout(context);
			AddView(strip, LayoutParams.MatchParent, LayoutParams.WrapContent);
		}

		public int TabMode { get; set; } = ModeFixed;
		public int TabGravity { get; set; } = GravityFill;
		public int TabCount { get { return tabs.Count; } }

		public event EventHandler<TabSelectedEventArgs> TabSelected;

		public void SetTabTextColors(int normalColor, int selectedColor)
		{
			textColor = normalColor;
			selectedTextColor = selectedColor;
			UpdateTabViews();
		}

		/// <summary>
		/// Unlike the library, which draws the line under the selected tab in this colour, this
		/// stub ignores the colour and has no indicator at all.
		/// </summary>
		public void SetSelectedTabIndicatorColor(int color) { }

		public Tab NewTab() { return new Tab(this); }

		public void AddTab(Tab tab)
		{
			if (tab.parent != this)
				throw new Java.Lang.IllegalArgumentException("Tab belongs to a different TabLayout.");
			bool select = tabs.Count == 0;
			tab.Position = tabs.Count;
			tabs.Add(tab);
			// Every tab takes an equal share of the row, whatever TabMode and TabGravity hold; the
			// library lays tabs out according to those two settings.
			strip.AddView(tab.view, new LinearLayout.LayoutParams(0, LayoutParams.WrapContent, 1));
			UpdateTabViews();
			if (select)
				tab.Select();
		}

		public void RemoveAllTabs()
		{
			strip.RemoveAllViews();
			foreach (var tab in tabs)
				tab.Position = -1;
			tabs.Clear();
			selectedTab = null;
		}

		public Tab GetTabAt(int index) { return index < 0 || index >= tabs.Count ? null : tabs[index]; }

		void SelectTab(Tab tab)
		{
			// Tapping the tab that is already selected does nothing here; in the library it raises
			// a reselected event, which this stub does not offer.
			if (tab == selectedTab)
				return;
			selectedTab = tab;
			UpdateTabViews();
			if (TabSelected != null)
				TabSelected(this, new TabSelectedEventArgs(tab));
		}

		void UpdateTabViews()
		{
			foreach (var tab in tabs)
			{
				tab.view.Selected = tab == selectedTab;
				tab.view.SetTextColor(new Color(tab == selectedTab ? selectedTextColor : textColor));
			}
		}

		public sealed class Tab : Java.Lang.Object
		{
			internal readonly TabLayout parent;
			internal readonly TextView view;

			internal Tab(TabLayout parent)
			{
				this.parent = parent;
				Position = -1;
				view = new TextView(parent.Context) { Clickable = true };
				view.Click += (sender, e) => Select();
			}

			public Java.Lang.Object Tag { get; private set; }
			public int Position { get; internal set; }
			public bool IsSelected { get { return Position >= 0 && parent.selectedTab == this; } }

			public Tab SetText(string text) { view.Text = text; return this; }
			public Tab SetTag(Java.Lang.Object tag) { Tag = tag; return this; }

			public void Select()
			{
				if (Position < 0)
					throw new Java.Lang.IllegalArgumentException("Tab not attached to a TabLayout");
				parent.SelectTab(this);
			}
		}

		public class TabSelectedEventArgs : EventArgs
		{
			public TabSelectedEventArgs(Tab tab) { Tab = tab; }
			public Tab Tab { get; private set; }
		}
	}
}
