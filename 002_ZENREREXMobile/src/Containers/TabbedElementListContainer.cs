/*
 * Adds an optional row of tabs to an element list container: subclasses return labels from Tabs,
 * and each tab stores its index as its tag. The selected index lives in selectedTabIndex. A tab
 * tap sets it through SelectedTabIndex, and UpdateControls pushes it back to the tab bar and calls
 * OnSelectedTabIndexChanged and DisplayActions on the UI thread. The ignoreTabSelected counter is
 * raised around every programmatic tab change, so the TabSelected event that change fires does not
 * loop back into the setter.
 */
using System;

using Android.Support.Design.Widget;
using Android.Views;

using ZENREREX.Core.UI;

namespace ZENREREX.Mobile.Containers
{
    public class TabbedElementListContainer<T> : ElementListContainer<T> where T : ElementList
    {
        protected TabLayout tabLayout;
        /// <summary>
        /// A counter rather than a flag, so overlapping suppressions end only after each one has
        /// decreased it again.
        /// </summary>
        private int ignoreTabSelected;

        protected int selectedTabIndex = -1;

        public TabbedElementListContainer()
            : base()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // Unhooks the handler added in OnCreateView; tabLayout is only set when Tabs returned
            // at least one label.
            if (tabLayout != null)
                tabLayout.TabSelected -= new EventHandler<TabLayout.TabSelectedEventArgs>(tabLayout_TabSelected);
            base.Dispose(disposing);
        }

        public virtual string[] Tabs
        {
            get
            {
                // Null by default, so no tab bar is created unless a subclass overrides this.
                return null;
            }
        }

        public int SelectedTabIndex
        {
            get
            {
                return selectedTabIndex;
            }
            set
            {
                // Only a real change triggers UpdateControls; setting the current value again does
                // nothing.
                if (selectedTabIndex != value)
                {
                    selectedTabIndex = value;
                    UpdateControls();
                }
            }
        }

        protected virtual void OnSelectedTabIndexChanged()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var inflatedView = (ViewGroup)base.OnCreateView(inflater, container, savedInstanceState);
            var tabs = Tabs;
            if (tabs != null && tabs.Length > 0)
            {
                tabLayout = (TabLayout)LayoutInflater.Inflate(Resource.Layout.Tabs, null);
                tabLayout.SetBackgroundColor(new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(Context, Resource.Color.blue)));
                tabLayout.TabMode = TabLayout.ModeFixed;
                tabLayout.TabGravity = TabLayout.GravityFill;
                if (Core.UI.Global.IsDarkMode)
                {
                    tabLayout.SetTabTextColors((int)Color.Gray, (int)Color.LightGray);
                    tabLayout.SetSelectedTabIndicatorColor((int)Color.LightGray);
                }
                else
                {
                    tabLayout.SetTabTextColors((int)Color.LightGray, (int)Color.White);
                    tabLayout.SetSelectedTabIndicatorColor((int)Color.White);
                }
                var tabLayoutLayoutParams = new AppBarLayout.LayoutParams
                (
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.WrapContent
                );
                // No scroll flags, so the tab bar stays in the app bar instead of scrolling away
                // with the content.
                tabLayoutLayoutParams.ScrollFlags = 0;
                tabLayout.LayoutParameters = tabLayoutLayoutParams;

                ignoreTabSelected++;
                try
                {
                    // Set directly instead of through SelectedTabIndex, because the UpdateControls
                    // call at the end of this method applies it once the tabs exist.
                    selectedTabIndex = 0;
                    for (int i = 0; i < tabs.Length; i++)
                    {
                        var tab = tabLayout.NewTab();
                        tab.SetText(tabs[i]);
                        tab.SetTag(new Java.Lang.Integer(i));
                        tabLayout.AddTab(tab);
                    }
                }
                finally
                {
                    ignoreTabSelected--;
                }
                tabLayout.TabSelected += new EventHandler<TabLayout.TabSelectedEventArgs>(tabLayout_TabSelected);

                appBarLayout.AddView(tabLayout);
            }
            UpdateControls();
            return inflatedView;
        }

        void tabLayout_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            if (ignoreTabSelected > 0)
                return;
            if (e.Tab != null && e.Tab.Tag is Java.Lang.Number)
            {
                // The tag holds the index given when the tab was added. A tab without it yields
                // -1, which UpdateControls treats as no tab to select.
                SelectedTabIndex = ((Java.Lang.Number)e.Tab.Tag).IntValue();
            }
            else
            {
                SelectedTabIndex = -1;
            }
        }

        protected void UpdateTabs()
        {
            Core.App.RunOnUIThread(() =>
            {
                // Tabs is read again so that changed labels can be applied. It is used without a
                // null check, so it must return an array whenever tabLayout exists.
                var tabs = Tabs;
                if (tabLayout != null)
                {
                    ignoreTabSelected++;
                    try
                    {
                        tabLayout.RemoveAllTabs();
                        for (int i = 0; i < tabs.Length; i++)
                        {
                            var tab = tabLayout.NewTab();
                            tab.SetText(tabs[i]);
                            tab.SetTag(new Java.Lang.Integer(i));
                            tabLayout.AddTab(tab);
                        }

                        // Keeps the stored selection when it is still in range. If there are now
                        // fewer tabs, the index is out of range and no tab is reselected here.
                        if (selectedTabIndex >= 0 && selectedTabIndex < tabLayout.TabCount)
                        {
                            tabLayout.GetTabAt(selectedTabIndex).Select();
                        }
                    }
                    finally
                    {
                        ignoreTabSelected--;
                    }
                }
            });
        }

        private void UpdateControls()
        {
            Core.App.RunOnUIThread(() =>
            {
                if (tabLayout != null)
                {
                    ignoreTabSelected++;
                    try
                    {
                        if (selectedTabIndex >= 0 && selectedTabIndex < tabLayout.TabCount)
                        {
                            var tabAt = tabLayout.GetTabAt(selectedTabIndex);
                            tabAt.Select();
                            var selected = tabAt.IsSelected;
                        }
                    }
                    finally
                    {
                        ignoreTabSelected--;
                    }
                }
                // Runs on every call, including the one from OnCreateView, not only when the index
                // changed.
                OnSelectedTabIndexChanged();
                DisplayActions();
            });
        }
    }
}
