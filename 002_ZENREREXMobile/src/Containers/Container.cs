/*
 * A base Android support fragment for one screen: it builds a CoordinatorLayout that holds an app
 * bar with its own toolbar, a client view that subclasses supply through CreateClientView, and a
 * floating action button (FAB). On each menu rebuild, OnCreateOptionsMenu clears the registered
 * actions and calls SetActions, where subclasses register them again. The first non-null of add,
 * edit, new-email and search drives the FAB, and the rest become toolbar menu items. Rebuilds are
 * requested through InvalidateOptionsMenu once the container is opened and its view exists.
 * Showing and closing go through Global, MainActivity or ModalContainerActivity, depending on
 * isModal and isDetail.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using ZENREREX.Core;
using static ZENREREX.Core.Logging;
using ZENREREX.Core.UI;
using static ZENREREX.Core.Device;
using static ZENREREX.Core.UI.OptionsMenu;
using ContextThemeWrapper = Android.Views.ContextThemeWrapper;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;

namespace ZENREREX.Mobile.Containers
{
	public class Container : Android.Support.V4.App.Fragment, IContainer
	{
		public Stack<Container> Stack;

		private string title;
		/// <summary>
		/// The value is stored at once, and the toolbar is updated later on the UI thread.
		/// OnCreateView also copies Title into the toolbar, so a title set before the view exists
		/// still appears.
		/// </summary>
		public virtual string Title
		{
			get { return this.title; }
			set
			{
				this.title = value;
				App.RunOnUIThread(() =>
				{
					if (this.disposed) return;

					if (this.toolbar != null)
					{
						this.toolbar.Title = this.title;
					}
				});
			}
		}

		/// <summary>
		/// OnCreateView reads both flags, so they must be set before the view is created. Close and
		/// the toolbar click handlers also branch on them.
		/// </summary>
		internal bool isModal = false;
		internal bool isDetail = false;

		protected bool opened;
		private bool isDarkMode = ZENREREX.Core.UI.Global.IsDarkMode;
		public enum AnimationDirections
		{
			None,
			Pushing,
			Popping
		}
		public AnimationDirections AnimationDirection;

		/// <summary>
		/// Assigned as the client view's Id so the FAB can use the client view as its layout
		/// anchor.
		/// </summary>
		private int idClientView = 12345;

		protected CoordinatorLayout coordinatorLayout;
		protected ControllableAppBarLayout appBarLayout;
		protected FrameLayout clientView;
		private Android.Support.V7.Widget.Toolbar toolbar;
		private Android.Support.Design.Widget.FloatingActionButton fab;
		private Func<Task> fabAction;
		/// <summary>
		/// A counter, not a flag. While it is above zero, UpdateFab still picks the FAB action and
		/// icon but does not show or hide the button, so the FAB does not flicker while
		/// OnCreateOptionsMenu clears and re-adds actions.
		/// </summary>
		private int ignoreFabUpdates;
		/// <summary>
		/// True from a FAB click until the delayed action finishes. ShowOptionsMenuForAction reads
		/// it to decide whether a popup anchors to the FAB.
		/// </summary>
		private bool invokingFabAction;

		internal bool viewCreated;
		private bool closed;

		protected bool disposed;

		/// <summary>
		/// Static, so menu item ids keep growing across rebuilds and across every container. For
		/// example, a first build that takes ids 2 and 3 is followed by a rebuild that takes 4 and
		/// 5, so an id from an earlier build never matches a current one.
		/// </summary>
		private static int idNextMenuItem = 2;

		private Width lastWidth = Screen.WidthInCurrentOrientation;

		#region Actions
		
		private Func<Task> selectAction = null;
		private bool selectActionEnabled;
		/// <summary>
		/// Each id* field holds the menu item id of its action from the latest menu build, or -1
		/// when that action has no menu item. MenuItemClicked only dispatches ids other than -1.
		/// </summary>
		private int idSelectAction = -1;

		private Func<Task> addAction = null;
		private bool addActionEnabled;
		private int idAddAction = -1;

		private Func<Task> editAction = null;
		private bool editActionEnabled;
		private int idEditAction = -1;

		private Func<Task> newEmailAction = null;
		private bool newEmailActionEnabled;
		private int idNewEmailAction = -1;

		private Func<Task> searchAction = null;
		private bool searchActionEnabled;
		private int idSearchAction = -1;

		private Func<Task> cancelAction = null;
		private bool cancelActionEnabled;
		private int idCancelAction = -1;

		private Func<Task> doneAction = null;
		private bool doneActionEnabled;
		private int idDoneAction = -1;

		/// <summary>
		/// Maps the menu item ids of the current build to their options. It is cleared at the start
		/// of each OnCreateOptionsMenu that gets past the opened check.
		/// </summary>
		private Dictionary<int, Option> optionsItems = new Dictionary<int, Option>();

		/// <summary>
		/// The view of the last clicked menu item. ShowOptionsMenuForAction uses it as the popup
		/// anchor.
		/// </summary>
		private View selectedOptionsItemView;

		/// <summary>
		/// Starts at MinValue so the first click always passes the one-second debounce in
		/// MenuItemClicked.
		/// </summary>
		private DateTime lastOpensItemSelectedTime = DateTime.MinValue;

		#endregion

		public virtual bool CanClose
		{
			get
			{
				return true;
			}
		}

		Android.Support.V4.App.FragmentActivity IContainer.Activity
		{
			get
			{
				return this.Activity;
			}
		}

		protected virtual void UpdateColors()
		{
		}

		/// <summary>
		/// Asks the activity to rebuild the options menu, which leads to OnCreateOptionsMenu. The
		/// disposed check is repeated inside the callback because the container may be disposed
		/// before the posted work runs.
		/// </summary>
		protected virtual void DisplayActions()
		{
			if (disposed) return;

			App.RunOnUIThread(() =>
			{
				if (this.disposed) return;

				try
				{
					this.Activity.InvalidateOptionsMenu();
				}
				catch (Exception exc)
				{
					string message = exc.Message; // catch error when container is closed at the same time
				}
			});
		}

		public async Task Show()
		{
			await Global.ShowContainer(this);
		}

		public async Task Show(IElement element)
		{
			await Global.ShowContainerForElement(this, element);
		}

		public async Task ShowModal()
		{
			await Global.ShowContainerModal(this);
		}

		public async Task ShowInPopupOrModal()
		{
			await Global.ShowContainerInPopupOrModal(this);
		}

		public async Task ShowInPopupOrModal(IElement showForElement)
		{
			await Global.ShowContainerInPopupOrModal(this, showForElement.ElementList.GetView(showForElement));
		}

		public async Task ShowInPopupOrModal(View showForView)
		{
			await Global.ShowContainerInPopupOrModal(this, showForView);
		}

		/// <summary>
		/// Detail containers are closed by MainActivity. Modal containers finish their host
		/// activity with an Ok result, which assumes that activity is a ModalContainerActivity. All
		/// other containers are closed through Global.
		/// </summary>
		public async Task Close()
		{
			if (this.disposed) return;

			if (this.isDetail)
			{
				await MainActivity.Instance.CloseCurrentDetailContainer();
			}
			else if (this.isModal)
			{
				Activity activity = this.Activity;
				((ModalContainerActivity)activity).SetResult(Result.Ok);
				activity.Finish();
			}
			else
			{
				await Global.CloseContainer(this);
			}
		}

		public virtual void WillBeOpened()
		{
		}

		/// <summary>
		/// Both HasBeenOpened and OnViewCreated call DisplayActions only when the other step has
		/// already happened. Whichever of "opened" and "view created" comes last therefore triggers
		/// the first menu build.
		/// </summary>
		internal void HasBeenOpened()
		{
			this.opened = true;
			this.Opened();
		}

		public virtual void Opened()
		{
			if (this.View != null)
			{
				this.DisplayActions();
			}
		}

		public virtual void Shown()
		{
		}

		public virtual void Hidden()
		{
		}

		/// <summary>
		/// Only the entering fragment gets an animation: slide_in when pushing, slide_out when
		/// popping. The exiting fragment, and any call made while the direction is None, gets null.
		/// The direction is reset after every call, so a direction set before one transaction
		/// applies to that transaction only.
		/// </summary>
		public override Android.Views.Animations.Animation OnCreateAnimation(int transit, bool enter, int nextAnim)
		{
			Android.Views.Animations.Animation result;
			if (this.AnimationDirection != AnimationDirections.None)
			{
				if (enter)
				{
					if (this.AnimationDirection == AnimationDirections.Pushing)
					{
						result = AnimationUtils.LoadAnimation(this.Activity, Resource.Animation.slide_in);
					}
					else
					{
						result = AnimationUtils.LoadAnimation(this.Activity, Resource.Animation.slide_out);
					}
					result.SetAnimationListener(new AnimationListener(this));
				}
				else
				{
					result = null;
				}
			}
			else
			{
				result = null;
			}

			this.AnimationDirection = AnimationDirections.None;
			return result;
		}

		protected class AnimationListener : Java.Lang.Object, Android.Views.Animations.Animation.IAnimationListener
		{
			private Container container;

			public AnimationListener(Container container)
			{
				this.container = container;
			}

			void Android.Views.Animations.Animation.IAnimationListener.OnAnimationEnd(Android.Views.Animations.Animation animation)
			{
				container.InvokeAnimationEnded(animation);
			}

			void Android.Views.Animations.Animation.IAnimationListener.OnAnimationRepeat(Android.Views.Animations.Animation animation)
			{
			}

			void Android.Views.Animations.Animation.IAnimationListener.OnAnimationStart(Android.Views.Animations.Animation animation)
			{
			}

			protected override void Dispose(bool disposing)
			{
				base.Dispose(disposing);
			}
		}

		public event EventHandler AnimationEnded;
		/// <summary>
		/// Detaches the listener and raises AnimationEnded. It then drops every subscriber, so each
		/// handler fires at most once and must be attached again for the next animation.
		/// </summary>
		public void InvokeAnimationEnded(Android.Views.Animations.Animation animation)
		{
			animation.SetAnimationListener(null);
			if (this.AnimationEnded != null)
			{
				this.AnimationEnded(this, new EventArgs());
			}
			this.AnimationEnded = null;
		}

		protected virtual void CreateClientView()
		{
			this.clientView = new FrameLayout(this.Activity);
		}

		internal Android.Support.V7.Widget.Toolbar Toolbar
		{
			get
			{
				return this.toolbar;
			}
		}

		/// <summary>
		/// Attached to the client view when the title bar can scroll away. It keeps the child's
		/// bottom padding equal to the app bar's total scroll range plus its Top.
		/// </summary>
		public class ScrollBehavior : Android.Support.Design.Widget.AppBarLayout.ScrollingViewBehavior
		{
			private AppBarLayout appBarLayout;

			public ScrollBehavior()
				: base()
			{
			}

			public ScrollBehavior(Context context, IAttributeSet attrs) :
				base(context, attrs)
			{
			}

			public override bool OnDependentViewChanged(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
			{
				if (this.appBarLayout == null)
				{
					this.appBarLayout = (AppBarLayout)dependency;
				}
				var childView = (View)child;
				var eventHandled = base.OnDependentViewChanged(parent, child, dependency);

				// With a 56 px scroll range, a fully shown bar (Top 0) gives 56 px of padding and
				// a fully scrolled-away bar (Top -56) gives 0. Layout is requested only when the
				// value actually changes.
				var bottomPadding = CalculateBottomPadding(this.appBarLayout);
				var paddingChanged = bottomPadding != childView.PaddingBottom;
				if (paddingChanged)
				{
					childView.SetPadding(childView.PaddingLeft,
										childView.PaddingTop,
										childView.PaddingRight,
										bottomPadding);
					childView.RequestLayout();
				}
				return paddingChanged || eventHandled;
			}

			private int CalculateBottomPadding(AppBarLayout dependency)
			{
				var totalScrollRange = dependency.TotalScrollRange;
				return totalScrollRange + dependency.Top;
			}

		}

		/// <summary>
		/// Slides the FAB off the bottom as the app bar scrolls away, in proportion to the app
		/// bar's Y position relative to the title bar height.
		/// </summary>
		public class ScrollingFabBehavior : CoordinatorLayout.Behavior
		{
			private FloatingActionButton fab;

			public ScrollingFabBehavior(FloatingActionButton fab)
			{
				this.fab = fab;
			}

			public override bool LayoutDependsOn(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
			{
				return dependency is AppBarLayout;
			}

			public override bool OnDependentViewChanged(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
			{
				if (dependency is AppBarLayout)
				{
					CoordinatorLayout.LayoutParams lp = (CoordinatorLayout.LayoutParams)this.fab.LayoutParameters;
					int fabBottomMargin = lp.BottomMargin;
					int distanceToScroll = this.fab.Height + fabBottomMargin;
					// Worked example: FAB height 56 and bottom margin 16 give a distance of 72. An
					// app bar Y of -28 with a title bar height of 56 gives a ratio of -0.5, so
					// TranslationY is 36 and the FAB moves halfway down and out.
					float ratio = (float)dependency.GetY() / (int)Device.TitleBarHeight;
					this.fab.TranslationY = -distanceToScroll * ratio;
				}
				return true;
			}
		}

		/// <summary>
		/// An app bar that follows its own scroll offset and reports changes between Expanded,
		/// Collapsed and Idle to an optional listener.
		/// </summary>
		public class ControllableAppBarLayout : AppBarLayout,
			AppBarLayout.IOnOffsetChangedListener
		{
			public interface OnStateChangeListener
			{
				void OnStateChange(States toolbarChange);
			}

			public enum States
			{
				Collapsed,
				Expanded,
				Idle
			}

			private AppBarLayout.Behavior mBehavior;
			private System.WeakReference<CoordinatorLayout> mParent;
			private States mState;
			private OnStateChangeListener mStateChangeListener;

			public ControllableAppBarLayout(Context context) :
				base(context)
			{
			}

			public ControllableAppBarLayout(Context context, IAttributeSet attrs) :
				base(context, attrs)
			{
			}

			protected override void OnAttachedToWindow()
			{
				base.OnAttachedToWindow();
				// OnCreateView adds this layout directly to the container's CoordinatorLayout,
				// which satisfies this check.
				if (!(this.LayoutParameters is CoordinatorLayout.LayoutParams) ||
					!(this.Parent is CoordinatorLayout))
				{
					throw new Java.Lang.IllegalStateException("ControllableAppBarLayout must be a direct child of CoordinatorLayout.");
				}
				this.mParent = new System.WeakReference<CoordinatorLayout>((CoordinatorLayout)this.Parent);
				this.AddOnOffsetChangedListener(this);
			}

			protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
			{
				base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
				if (this.mBehavior == null)
				{
					this.mBehavior = (AppBarLayout.Behavior)((CoordinatorLayout.LayoutParams)this.LayoutParameters).Behavior;
				}
			}

			/// <summary>
			/// Offsets within 1 px of zero count as Expanded, and offsets of at least
			/// TotalScrollRange count as Collapsed. For example, with a range of 56, an offset of
			/// -30 gives Idle. The listener is called only when the state differs from the last
			/// stored one.
			/// </summary>
			public void OnOffsetChanged(AppBarLayout appBarLayout, int i)
			{
				if (Math.Abs(i) <= 1)
				{
					if (this.mStateChangeListener != null && this.mState != States.Expanded)
					{
						this.mStateChangeListener.OnStateChange(States.Expanded);
					}
					this.mState = States.Expanded;
				}
				else if (Math.Abs(i) >= this.TotalScrollRange)
				{
					if (this.mStateChangeListener != null && this.mState != States.Collapsed)
					{
						this.mStateChangeListener.OnStateChange(States.Collapsed);
					}
					this.mState = States.Collapsed;
				}
				else
				{
					if (this.mStateChangeListener != null && this.mState != States.Idle)
					{
						this.mStateChangeListener.OnStateChange(States.Idle);
					}
					this.mState = States.Idle;
				}
			}

			public void SetOnStateChangeListener(OnStateChangeListener listener)
			{
				this.mStateChangeListener = listener;
			}

			public States State
			{
				get
				{
					return this.mState;
				}
			}
		}

		/// <summary>
		/// Builds the view tree in order: coordinator, app bar with toolbar, client view, FAB. The
		/// client view must exist and have its Id before the FAB params anchor to it.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			this.coordinatorLayout = new CoordinatorLayout(this.Context);

			this.appBarLayout = new ControllableAppBarLayout(this.Context);
			this.coordinatorLayout.AddView(this.appBarLayout,
				LinearLayout.LayoutParams.MatchParent,
				LinearLayout.LayoutParams.WrapContent);

			// Inflated without a parent, so the AppBarLayout params are set explicitly below.
			this.toolbar = (Android.Support.V7.Widget.Toolbar)this.LayoutInflater.Inflate(Resource.Layout.toolbar, null);
			this.toolbar.MenuItemClick += this.Toolbar_MenuItemClick;
			this.toolbar.NavigationClick += this.Toolbar_NavigationClick;

			var titleBarParams = new AppBarLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			// The same condition (setting on, not modal, not a login screen) decides scrolling in
			// UpdateHideTitleBar. Snap lets the title bar settle fully shown or fully hidden.
			if (Settings.HideTitleBar && !this.isModal && !(this is LoginContainer))
			{
				titleBarParams.ScrollFlags = AppBarLayout.LayoutParams.ScrollFlagScroll | AppBarLayout.LayoutParams.ScrollFlagEnterAlways | AppBarLayout.LayoutParams.ScrollFlagSnap;
			}
			else
			{
				titleBarParams.ScrollFlags = 0;
			}
			this.toolbar.LayoutParameters = titleBarParams;
			this.toolbar.Title = this.Title;
			this.appBarLayout.AddView(this.toolbar);

			this.CreateClientView();
			this.clientView.Id = this.idClientView;
			var clientViewParams = new CoordinatorLayout.LayoutParams(CoordinatorLayout.LayoutParams.MatchParent, CoordinatorLayout.LayoutParams.MatchParent);
			if (Settings.HideTitleBar && !this.isModal && !(this is LoginContainer))
			{
				clientViewParams.Behavior = new ScrollBehavior();
			}
			else
			{
				// Without the scroll behavior nothing offsets the client view below the app bar,
				// so a fixed top margin reserves the bar's height.
				clientViewParams.TopMargin = (int)Device.ActionBarHeight;
			}
			this.clientView.LayoutParameters = clientViewParams;
			this.coordinatorLayout.AddView(this.clientView);

			ContextThemeWrapper fabContext = new ContextThemeWrapper(this.Context, Resource.Style.FabStyle);
			this.fab = new Android.Support.Design.Widget.FloatingActionButton(fabContext);
			this.fab.SetImageResource(Resource.Drawable.ic_add_white);
			this.fab.Click += this.Fab_Click;
			// Starts hidden. UpdateFab shows it once an add, edit, new-email or search action is
			// set.
			this.fab.Hide();
			CoordinatorLayout.LayoutParams fabParams = new CoordinatorLayout.LayoutParams(
					ViewGroup.LayoutParams.WrapContent,
					ViewGroup.LayoutParams.WrapContent);
			fabParams.AnchorId = this.clientView.Id;
			fabParams.AnchorGravity = (int)(GravityFlags.End | GravityFlags.Bottom);
			fabParams.SetMargins(0, 0, Graphics.DipToPixels(16f), Graphics.DipToPixels(16f));
			if (Settings.HideFab && !this.isModal && !(this is LoginContainer))
			{
				fabParams.Behavior = new ScrollingFabBehavior(this.fab);
			}
			this.fab.LayoutParameters = fabParams;
			this.coordinatorLayout.AddView(this.fab);

			return this.coordinatorLayout;
		}

		/// <summary>
		/// Only detail containers handle toolbar clicks here. Other containers reach
		/// MenuItemClicked only through OnOptionsItemSelected.
		/// </summary>
		private void Toolbar_MenuItemClick(object sender, Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs e)
		{
			if (this.isDetail)
			{
				this.MenuItemClicked(e.Item);
			}
		}

		private void Toolbar_NavigationClick(object sender, Android.Support.V7.Widget.Toolbar.NavigationClickEventArgs e)
		{
			if (this.isDetail)
			{
				// Close is started but not awaited.
				this.Close();
			}
		}

		public override void OnAttach(Context context)
		{
			base.OnAttach(context);
			// Makes the host call this fragment's menu callbacks, which DisplayActions relies on.
			this.HasOptionsMenu = true;
		}

		protected void ShowFabIfNeeded()
		{
			try
			{
				if (this.fab != null && this.fabAction != null)
				{
					this.fab.Show();
					this.fab.BringToFront();
				}
				else
				{
					this.fab.Hide();
				}
			}
			catch (ObjectDisposedException)
			{
			}
		}

		protected void HideFab()
		{
			try
			{
				if (this.fab != null)
				{
					this.fab.Hide();
				}
			}
			catch (ObjectDisposedException)
			{
			}
		}

		/// <summary>
		/// Picks the FAB action in priority order: add, then edit, then new email, then search. For
		/// example, when both add and search are set, add drives the FAB and search becomes a menu
		/// item. If none is set, fabAction becomes null and the FAB is hidden, unless updates are
		/// being ignored.
		/// </summary>
		private void UpdateFab()
		{
			if (this.fab == null) return;

			try
			{
				this.fabAction = null;
				if (this.addAction != null)
				{
					this.fabAction = this.addAction;
					this.fab.SetImageResource(Resource.Drawable.ic_add_white);
					this.fab.Enabled = this.addActionEnabled;
				}
				else if (this.editAction != null)
				{
					this.fabAction = this.editAction;
					this.fab.SetImageResource(Resource.Drawable.ic_create_white);
					this.fab.Enabled = this.editActionEnabled;
				}
				else if (this.newEmailAction != null)
				{
					this.fabAction = this.newEmailAction;
					this.fab.SetImageResource(Resource.Drawable.ic_mail_white);
					this.fab.Enabled = this.newEmailActionEnabled;
				}
				else if (this.searchAction != null)
				{
					this.fabAction = this.searchAction;
					this.fab.SetImageResource(Resource.Drawable.ic_search_white);
					this.fab.Enabled = this.searchActionEnabled;
				}
				if (this.ignoreFabUpdates == 0)
				{
					this.ShowFabIfNeeded();
				}
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private void Fab_Click(object sender, EventArgs e)
		{
			// The action runs 250 ms after the click. fabAction is read when the delayed callback
			// runs, so a menu rebuild in that interval runs the newer action. The flag is cleared
			// in finally, even when the action throws.
			if (this.fabAction != null && this.fab.Enabled)
			{
				this.invokingFabAction = true;
				App.RunOnUIThreadDelayed(async () =>
				{
					try
					{
						await this.fabAction();
					}
					finally
					{
						this.invokingFabAction = false;
					}
				},
				250);
			}
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			// The navigation refresh is routed to whichever activity hosts the container, with the
			// detail pane handled separately in MainActivity.
			this.viewCreated = true;
			if (this.opened)
			{
				this.DisplayActions();
			}

			if (this.Activity is MainActivity)
			{
				if (this.isDetail)
				{
					((MainActivity)this.Activity).UpdateDetailNavigation();
				}
				else
				{
					((MainActivity)this.Activity).UpdateNavigation();
				}
			}
			else if (this.Activity is ModalContainerActivity)
			{
				((ModalContainerActivity)this.Activity).UpdateNavigation();
			}
		}

		/// <summary>
		/// Reapplies the hide-title-bar and hide-FAB settings to the existing views. It is the
		/// runtime counterpart of the layout choices made in OnCreateView.
		/// </summary>
		internal void UpdateHideTitleBar()
		{
			var titleBarParams = (AppBarLayout.LayoutParams)this.toolbar.LayoutParameters;
			if (Settings.HideTitleBar && !this.isModal && !(this is LoginContainer))
			{
				titleBarParams.ScrollFlags = AppBarLayout.LayoutParams.ScrollFlagScroll | AppBarLayout.LayoutParams.ScrollFlagEnterAlways | AppBarLayout.LayoutParams.ScrollFlagSnap;
			}
			else
			{
				titleBarParams.ScrollFlags = 0;
			}
			this.toolbar.LayoutParameters = titleBarParams;

			var clientViewParams = (CoordinatorLayout.LayoutParams)this.clientView.LayoutParameters;
			if (Settings.HideTitleBar && !this.isModal && !(this is LoginContainer))
			{
				if (!(clientViewParams.Behavior is ScrollBehavior))
				{
					clientViewParams.Behavior = new ScrollBehavior();
				}
				clientViewParams.TopMargin = 0;
			}
			else
			{
				// When scrolling is turned off, the behavior is removed and disposed. The app bar
				// is then measured with unspecified specs to get its height for the top margin,
				// and the bottom padding that ScrollBehavior added is cleared.
				if (clientViewParams.Behavior is ScrollBehavior)
				{
					var behavior = (ScrollBehavior)clientViewParams.Behavior;
					clientViewParams.Behavior = null;
					behavior.Dispose();
					behavior = null;
				}

				var widthSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
				var heightSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
				this.appBarLayout.Measure(widthSpec, heightSpec);

				clientViewParams.TopMargin = this.appBarLayout.MeasuredHeight;

				this.clientView.SetPadding(this.clientView.PaddingLeft,
															this.clientView.PaddingTop,
															this.clientView.PaddingRight,
															0);
			}
			this.clientView.LayoutParameters = clientViewParams;

			var fabParams = (CoordinatorLayout.LayoutParams)this.fab.LayoutParameters;
			if (Settings.HideFab && !this.isModal && !(this is LoginContainer))
			{
				if (!(fabParams.Behavior is ScrollingFabBehavior))
				{
					fabParams.Behavior = new ScrollingFabBehavior(this.fab);
				}
			}
			else
			{
				if (fabParams.Behavior is ScrollingFabBehavior)
				{
					var behavior = (ScrollingFabBehavior)fabParams.Behavior;
					fabParams.Behavior = null;
					behavior.Dispose();
					behavior = null;
				}
			}
			this.fab.LayoutParameters = fabParams;

			// The FAB is shown again (if it has an action) only when the scrolling FAB behavior is
			// not in use.
			if (!(Settings.HideFab && !this.isModal && !(this is LoginContainer)))
			{
				this.ShowFabIfNeeded();
			}
		}

		public override void OnConfigurationChanged(Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);

			Width newWidth = Screen.WidthInCurrentOrientation;
			// Only a change in the width class reported by Screen triggers OrientationChanged, not
			// every configuration change.
			if (newWidth != this.lastWidth)
			{
				this.lastWidth = newWidth;
				this.OrientationChanged();
			}
		}

		public virtual void OrientationChanged()
		{
			if (this.toolbar != null)
			{
				this.UpdateToolbar();
				this.UpdateHideTitleBar();
			}
		}

		/// <summary>
		/// Re-reads the action bar height from the theme, since that attribute can differ between
		/// orientations, and reapplies it to the toolbar. A zero value leaves the height unchanged.
		/// </summary>
		private void UpdateToolbar()
		{
			var ctx = this.toolbar.Context;

			var dimAttrs = new[] { Android.Resource.Attribute.ActionBarSize, Android.Resource.Attribute.ToolbarStyle };
			var dimIdxActionBarSize = 0;
			var dimIdxSelectableItemBackground = 1;
			var abStyledAttributes = ctx.ObtainStyledAttributes(dimAttrs);
			var actionBarHeight = abStyledAttributes.GetDimensionPixelSize(dimIdxActionBarSize, 0);
			var itemBackgroundResource = abStyledAttributes.GetResourceId(dimIdxSelectableItemBackground, 0);
			abStyledAttributes.Recycle();

			if (actionBarHeight != 0)
			{
				var toolbarLayoutParams = this.toolbar.LayoutParameters;
				if (toolbarLayoutParams != null) toolbarLayoutParams.Height = actionBarHeight;
				this.toolbar.SetMinimumHeight(actionBarHeight);
			}

			var textAttrs = new[] { Android.Resource.Attribute.TitleTextAppearance, Android.Resource.Attribute.SubtitleTextAppearance };
			var textIdxTitle = 0;
			var textIdxSubtitle = 1;
			// The title and subtitle text appearances are read from the style resource returned at
			// index 1 of the first lookup. Zero results are skipped.
			var tbStyledAttributes = ctx.ObtainStyledAttributes(itemBackgroundResource, textAttrs);
			var titleTextAppearance = tbStyledAttributes.GetResourceId(textIdxTitle, 0);
			var subtitleTextAppearance = tbStyledAttributes.GetResourceId(textIdxSubtitle, 0);
			tbStyledAttributes.Recycle();

			if (titleTextAppearance != 0)
			{
				this.toolbar.SetTitleTextAppearance(ctx, titleTextAppearance);
			}
			if (subtitleTextAppearance != 0)
			{
				this.toolbar.SetSubtitleTextAppearance(ctx, subtitleTextAppearance);
			}
			this.toolbar.RequestLayout();
		}

		/// <summary>
		/// Detaches the FAB from its parent before the close. ObjectDisposedException is ignored
		/// because the FAB may already be released.
		/// </summary>
		public virtual void WillBeClosed()
		{
			if (this.fab != null)
			{
				try
				{
					if (this.fab.Parent is ViewGroup)
					{
						((ViewGroup)this.fab.Parent).RemoveView(this.fab);
					}
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

		public virtual void Closed()
		{
			this.closed = true;
			// Pops MainActivity's modal stack only when this container is on top, so a container
			// lower in the stack leaves the stack unchanged.
			if (this.isModal && MainActivity.Instance.modalContainers.Count > 0 && MainActivity.Instance.modalContainers.Peek() == this)
			{
				MainActivity.Instance.modalContainers.Pop();
			}
		}

		/// <summary>
		/// The disposed flag makes repeated calls no-ops. ClearActions runs before the FAB is
		/// disposed because it calls UpdateFab on the FAB. The FAB is then detached, disposed and
		/// set to null, so later FAB helpers see null.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.disposed) return;

			this.disposed = true;

			this.ClearActions();

			if (this.fab != null)
			{
				try
				{
					if (this.fab.Parent is ViewGroup)
					{
						((ViewGroup)this.fab.Parent).RemoveView(this.fab);
					}
					this.fab.Dispose();
				}
				catch (ObjectDisposedException)
				{
				}
				this.fab = null;
			}

			base.Dispose(disposing);
			System.GC.Collect();
		}

		protected virtual void SetActions()
		{
		}

		/// <summary>
		/// Containers that implement IElementListContainer take their options from that interface's
		/// GetOptions instead of the virtual GetOptions.
		/// </summary>
		private Options DoGetOptions()
		{
			if (typeof(IElementListContainer).IsAssignableFrom(this.GetType()))
			{
				return ((IElementListContainer)this).GetOptions();
			}
			else
			{
				return this.GetOptions();
			}
		}

		protected virtual ZENREREX.Core.UI.OptionsMenu.Options GetOptions()
		{
			return null;
		}

		/// <summary>
		/// Resets every action and menu id, but not the enabled flags, which each setter
		/// overwrites. UpdateFab then clears the FAB action.
		/// </summary>
		protected void ClearActions()
		{
			selectAction = null;
			idSelectAction = -1;
			addAction = null;
			idAddAction = -1;
			editAction = null;
			idEditAction = -1;
			newEmailAction = null;
			idNewEmailAction = -1;
			searchAction = null;
			idSearchAction = -1;
			cancelAction = null;
			idCancelAction = -1;
			doneAction = null;
			idDoneAction = -1;
			this.UpdateFab();
		}

		public void SetSelectAction(Func<Task> action)
		{
			this.SetSelectAction(action, true);
		}

		/// <summary>
		/// Select, cancel and done never drive the FAB, so their setters skip UpdateFab. None of
		/// the setters rebuild the menu; the change appears on the next DisplayActions or menu
		/// rebuild.
		/// </summary>
		public void SetSelectAction(Func<Task> action, bool enabled)
		{
			selectAction = action;
			selectActionEnabled = enabled;
		}

		public void SetAddAction(Func<Task> action)
		{
			this.SetAddAction(action, true);
		}

		public virtual void SetAddAction(Func<Task> action, bool enabled)
		{
			addAction = action;
			addActionEnabled = enabled;
			this.UpdateFab();
		}

		public void SetEditAction(Func<Task> action)
		{
			this.SetEditAction(action, true);
		}

		public void SetEditAction(Func<Task> action, bool enabled)
		{
			editAction = action;
			editActionEnabled = enabled;
			this.UpdateFab();
		}

		public void SetNewEmailAction(Func<Task> action)
		{
			this.SetNewEmailAction(action, true);
		}

		public virtual void SetNewEmailAction(Func<Task> action, bool enabled)
		{
			newEmailAction = action;
			newEmailActionEnabled = enabled;
			this.UpdateFab();
		}

		public void SetSearchAction(Func<Task> action)
		{
			this.SetSearchAction(action, true);
		}

		public virtual void SetSearchAction(Func<Task> action, bool enabled)
		{
			searchAction = action;
			searchActionEnabled = enabled;
			this.UpdateFab();
		}

		public void SetCancelAction(Func<Task> action)
		{
			this.SetCancelAction(action, true);
		}

		public void SetCancelAction(Func<Task> action, bool enabled)
		{
			cancelAction = action;
			cancelActionEnabled = enabled;
		}

		public void SetDoneAction(Func<Task> action)
		{
			this.SetDoneAction(action, true);
		}

		public void SetDoneAction(Func<Task> action, bool enabled)
		{
			doneAction = action;
			doneActionEnabled = enabled;
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			// The menu passed in is replaced by the container's own toolbar menu, so items appear
			// on this toolbar. Before the container is opened, the toolbar menu is left empty.
			menu = this.toolbar.Menu;
			menu.Clear();

			if (!this.opened) return;

			this.optionsItems.Clear();
			this.ignoreFabUpdates++;
			// Remembers the FAB action so that the finally block shows or hides the FAB only when
			// SetActions changed it.
			Func<Task> storeFabAction = this.fabAction;
			try
			{
				this.ClearActions();
				// While an element list is in selection mode, the subclass's actions are replaced
				// by a single done action that ends the selection on a thread-pool task.
				if (typeof(IElementListContainer).IsAssignableFrom(this.GetType()) &&
					((IElementListContainer)this).ElementList != null &&
					((IElementListContainer)this).ElementList.Selecting)
				{
					this.SetDoneAction(async () =>
					{
						await Task.Run((Action)(() =>
						{
							((IElementListContainer)this).EndSelection();
						}));
					});
				}
				else
				{
					this.SetActions();
				}
			}
			finally
			{
				this.ignoreFabUpdates--;
				if (storeFabAction != this.fabAction)
				{
					this.ShowFabIfNeeded();
				}
			}

			if (this.selectAction != null)
			{
				idSelectAction = this.AddMenuItem(menu, LocalizedStrings.Select, Resource.Drawable.ic_filter_white, this.selectActionEnabled, ShowAsAction.IfRoom);
			}
			// An action that already drives the FAB is not added again to the menu.
			if (this.addAction != null && this.fabAction != this.addAction)
			{
				idAddAction = this.AddMenuItem(menu, LocalizedStrings.Add, Resource.Drawable.ic_add_white, this.addActionEnabled, ShowAsAction.IfRoom);
			}
			if (this.editAction != null && this.fabAction != this.editAction)
			{
				idEditAction = this.AddMenuItem(menu, LocalizedStrings.Edit, Resource.Drawable.ic_create_white, this.editActionEnabled, ShowAsAction.IfRoom);
			}
			if (this.newEmailAction != null && this.fabAction != this.newEmailAction)
			{
				idNewEmailAction = this.AddMenuItem(menu, LocalizedStrings.New, Resource.Drawable.ic_mail_white, this.newEmailActionEnabled, ShowAsAction.IfRoom);
			}
			if (this.searchAction != null && this.fabAction != this.searchAction)
			{
				idSearchAction = this.AddMenuItem(menu, LocalizedStrings.Search, Resource.Drawable.ic_search_white, this.searchActionEnabled, ShowAsAction.IfRoom);
			}
			Options options = this.DoGetOptions();
			List<Option> enabledOptions = new List<Option>();
			if (options != null)
			{
				foreach (Option option in options)
				{
					if (option.Enabled)
					{
						enabledOptions.Add(option);
					}
				}
			}
			// Only enabled options are listed, in their original order. The first delete option is
			// held back and added last.
			if (enabledOptions.Count > 0)
			{
				Option deleteOption = null;
				foreach (Option option in enabledOptions)
				{
					if (option.IsDeleteOption)
					{
						deleteOption = option;
						break;
					}
				}
				foreach (Option option in enabledOptions)
				{
					if (option != deleteOption)
					{
						int idOption = this.AddMenuItem(menu, option.Title, 0, true, ShowAsAction.Never);
						this.optionsItems.Add(idOption, option);
					}
				}
				if (deleteOption != null)
				{
					int idOption = this.AddMenuItem(menu, deleteOption.Title, 0, true, ShowAsAction.Never);
					this.optionsItems.Add(idOption, deleteOption);
				}
			}

			// Cancel is not shown for modal containers. Cancel and done are always shown as
			// toolbar icons, while options go to the overflow menu.
			if (this.cancelAction != null && !this.isModal)
			{
				idCancelAction = this.AddMenuItem(menu, LocalizedStrings.Cancel, Resource.Drawable.ic_cancel_white, this.cancelActionEnabled, ShowAsAction.Always);
			}
			if (this.doneAction != null)
			{
				idDoneAction = this.AddMenuItem(menu, LocalizedStrings.Done, Resource.Drawable.ic_save_white, this.doneActionEnabled, ShowAsAction.Always);
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			return this.MenuItemClicked(item);
		}

		public virtual bool MenuItemClicked(IMenuItem item)
		{
			if (!this.opened) return false;
			// Debounce: a second click within one second is reported as handled without running
			// anything.
			if ((DateTime.Now - this.lastOpensItemSelectedTime).TotalMilliseconds <= 1000) return true;
			this.lastOpensItemSelectedTime = DateTime.Now;

			bool closesMenu = false;
			try
			{
				// The clicked item's view is stored so that an option popup opened by the action
				// can anchor to it.
				this.selectedOptionsItemView = this.Activity.FindViewById(item.ItemId);
				if (this.optionsItems.ContainsKey(item.ItemId))
				{
					closesMenu = true;
					// An option's action is not awaited. The menu is rebuilt once it finishes,
					// because it may change which options are enabled; a screen the action removed
					// (a tablet's detail, removed without animation) has no activity by then.
					this.optionsItems[item.ItemId].InvokeAction().ContinueWith(new Action<Task>(a =>
					{
						App.RunOnUIThread(() => {
							if (this.disposed || this.closed) return;

							this.Activity?.InvalidateOptionsMenu();
						});
					}));
					return true;
				}

				if (this.idSelectAction != -1 && item.ItemId == this.idSelectAction)
				{
					// Actions are started and not awaited. Setting closesMenu makes the finally
					// block rebuild the menu.
					if (this.selectAction != null) { closesMenu = true; this.selectAction(); }
					return true;
				}
				if (this.idAddAction != -1 && item.ItemId == this.idAddAction)
				{
					if (this.addAction != null) { closesMenu = true; this.addAction(); }
					return true;
				}
				if (this.idEditAction != -1 && item.ItemId == this.idEditAction)
				{
					if (this.editAction != null) { closesMenu = true; this.editAction(); }
					return true;
				}
				if (this.idNewEmailAction != -1 && item.ItemId == this.idNewEmailAction)
				{
					if (this.newEmailAction != null) { closesMenu = true; this.newEmailAction(); }
					return true;
				}
				if (this.idSearchAction != -1 && item.ItemId == this.idSearchAction)
				{
					if (this.searchAction != null) { closesMenu = true; this.searchAction(); }
					return true;
				}
				if (this.idCancelAction != -1 && item.ItemId == this.idCancelAction)
				{
					if (this.cancelAction != null) { closesMenu = true; this.cancelAction(); }
					return true;
				}
				if (this.idDoneAction != -1 && item.ItemId == this.idDoneAction)
				{
					if (this.doneAction != null) { closesMenu = true; this.doneAction(); }
					return true;
				}
				return false;
			}
			finally
			{
				// Runs after any action has been started, including an option, whose
				// post-completion rebuild is scheduled separately. A closed container skips the
				// rebuild.
				if (closesMenu && !closed)
				{
					App.RunOnUIThread(() => {
						if (this.disposed) return;

						this.Activity.InvalidateOptionsMenu();
					});
				}
			}
		}

		/// <summary>
		/// Each overload takes the next id from the shared static counter, so the returned id is
		/// unique for the process lifetime, and records the item's show-as-action mode and enabled
		/// state.
		/// </summary>
		protected int AddMenuItem(IMenu menu, string title, Drawable drawable, bool enabled, ShowAsAction showAsAction)
		{
			var menuItem = menu.Add(0, idNextMenuItem, 0, title);
			idNextMenuItem++;

			menuItem.SetIcon(drawable);
			if (menuItem.Icon != null)
			{
				menuItem.Icon.SetAlpha(menuItem.IsEnabled ? 255 : 130);
			}
			menuItem.SetShowAsAction(showAsAction);
			menuItem.SetEnabled(enabled);
			return menuItem.ItemId;
		}

		protected int AddMenuItem(IMenu menu, string title, int drawable, bool enabled, ShowAsAction showAsAction)
		{
			var menuItem = menu.Add(0, idNextMenuItem, 0, title);
			idNextMenuItem++;

			menuItem.SetIcon(drawable);
			if (menuItem.Icon != null)
			{
				// Only this overload (string title, drawable resource id) tints the icon with
				// colorIconTint.
				menuItem.Icon.SetTint(this.Context.GetColor(Resource.Color.colorIconTint));
				menuItem.Icon.SetAlpha(menuItem.IsEnabled ? 255 : 130);
			}
			menuItem.SetShowAsAction(showAsAction);
			menuItem.SetEnabled(enabled);
			return menuItem.ItemId;
		}

		protected int AddMenuItem(IMenu menu, int title, Drawable drawable, bool enabled, ShowAsAction showAsAction)
		{
			var menuItem = menu.Add(0, idNextMenuItem, 0, title);
			idNextMenuItem++;

			menuItem.SetIcon(drawable);
			if (menuItem.Icon != null)
			{
				menuItem.Icon.SetAlpha(menuItem.IsEnabled ? 255 : 130);
			}
			menuItem.SetShowAsAction(showAsAction);
			menuItem.SetEnabled(enabled);
			return menuItem.ItemId;
		}

		protected int AddMenuItem(IMenu menu, int title, int drawable, bool enabled)
		{
			var menuItem = menu.Add(0, idNextMenuItem, 0, title);
			idNextMenuItem++;

			menuItem.SetIcon(drawable);
			if (menuItem.Icon != null)
			{
				menuItem.Icon.SetAlpha(menuItem.IsEnabled ? 255 : 130);
			}
			menuItem.SetShowAsAction(ShowAsAction.IfRoom);
			menuItem.SetEnabled(enabled);
			return menuItem.ItemId;
		}

		/// <summary>
		/// A popup opened while a FAB action is running anchors to the FAB. Otherwise it anchors to
		/// the view of the last clicked menu item.
		/// </summary>
		public virtual void ShowOptionsMenuForAction(Options options)
		{
			if (this.invokingFabAction)
			{
				OptionsMenu.Show(options, this.fab);
			}
			else
			{
				OptionsMenu.Show(options, this.selectedOptionsItemView);
			}
		}
	}
}
