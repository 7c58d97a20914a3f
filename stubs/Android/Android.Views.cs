// Stand-in for Android.Views and Android.Views.InputMethods: View and ViewGroup keeping their state, children, focus and listeners; windows, the layout inflater, touch and key events, the input method manager.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views.InputMethods;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	[Flags]
	public enum GravityFlags
	{
		CenterHorizontal = 1,
		Left = 3,
		Right = 5,
		CenterVertical = 16,
		Center = 17,
		Top = 48,
		Bottom = 80,
		Fill = 119,
		Start = 8388611,
		End = 8388613,
	}

	public enum DescendantFocusability
	{
		BeforeDescendants = 131072,
		AfterDescendants = 262144,
		BlocksDescendants = 393216,
	}

	public enum OverScrollMode
	{
		Always = 0,
		Never = 2,
	}

	[Flags]
	public enum SoftInput
	{
		StateHidden = 2,
		AdjustResize = 16,
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 1073741824,
		AtMost = -2147483648,
	}

	public enum FocusSearchDirection
	{
		Down = 130,
	}

	[Flags]
	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
		PointerDown = 5,
		Mask = 255,
	}

	[Flags]
	public enum ScrollAxis
	{
		Vertical = 2,
	}

	[Flags]
	public enum ShowAsAction
	{
		Never = 0,
		IfRoom = 1,
		Always = 2,
	}

	public enum WindowFeatures
	{
		IndeterminateProgress = 5,
	}

	[Flags]
	public enum WindowManagerFlags
	{
		Secure = 0x2000,
	}

	public enum Keycode
	{
		Back = 4,
	}

	public interface IViewParent : IJavaObject
	{
		IViewParent Parent { get; }
		void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
	}

	public sealed class MotionEvent : Java.Lang.Object
	{
		float x, y;

		MotionEvent(MotionEventActions action, float x, float y) { Action = action; this.x = x; this.y = y; }

		/// <summary>
		/// Only the action and position are kept; the down time, event time and meta state are
		/// dropped, unlike Android's MotionEvent, which stores them.
		/// </summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
		{
			return new MotionEvent(action, x, y);
		}

		public static MotionEvent Obtain(MotionEvent other) { return new MotionEvent(other.Action, other.x, other.y); }

		public void OffsetLocation(float deltaX, float deltaY)
		{
			x += deltaX;
			y += deltaY;
		}

		public MotionEventActions Action { get; private set; }
		/// <summary>
		/// Always one pointer here, and GetX(int) and GetY(int) ignore the index, while Android
		/// reads the coordinates of the pointer at that index.
		/// </summary>
		public int PointerCount { get { return 1; } }
		public float GetX() { return x; }
		public float GetY() { return y; }
		public float GetX(int pointerIndex) { return x; }
		public float GetY(int pointerIndex) { return y; }
	}

	public sealed class KeyEvent : Java.Lang.Object
	{
		KeyEvent() { }
		public Keycode KeyCode { get; private set; }
	}

	public class ContextThemeWrapper : ContextWrapper
	{
		/// <summary>
		/// The theme id is ignored here; Android applies that theme on top of the wrapped
		/// context's.
		/// </summary>
		public ContextThemeWrapper(Context context, int themeResId) : base(context) { }
	}

	/// <summary>
	/// A view keeps what the code sets (text, visibility, listeners, layout parameters, ...) and
	/// reads it back. Nothing is drawn; sizes are those set through Layout, else 0.
	/// </summary>
	public class View : Java.Lang.Object
	{
		public const int NoId = -1;

		IOnClickListener onClickListener;
		IOnLongClickListener onLongClickListener;
		IOnTouchListener onTouchListener;
		ViewStates visibility = ViewStates.Visible;
		bool focusable, focusableInTouchMode, focused;
		int left, top, right, bottom;
		internal bool attached;

		public View(Context context) { Context = context; Id = NoId; }
		/// <summary>
		/// The attributes are ignored here, unlike Android, whose View constructor applies the
		/// attributes given in the set.
		/// </summary>
		public View(Context context, Android.Util.IAttributeSet attrs) : this(context) { }
		public View(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : this(context) { }
		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Id = NoId; }

		public Context Context { get; private set; }
		public int Id { get; set; }
		public Java.Lang.Object Tag { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public bool Clickable { get; set; }
		public bool LongClickable { get; set; }
		public virtual bool Selected { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public IViewParent Parent { get; internal set; }
		public Drawable Background { get; set; }
		public float TranslationY { get; set; }
		public int MinimumHeight { get; private set; }
		public Android.Views.Animations.Animation Animation { get; private set; }
		public ViewTreeObserver ViewTreeObserver { get { return RootView.viewTreeObserver ?? (RootView.viewTreeObserver = new ViewTreeObserver()); } }
		ViewTreeObserver viewTreeObserver;

		public View RootView
		{
			get
			{
				View root = this;
				while (root.Parent is View)
					root = (View)root.Parent;
				return root;
			}
		}
		public bool VerticalScrollBarEnabled { get; set; }
		public OverScrollMode OverScrollMode { get; set; }
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public int Top { get { return top; } }
		public int Width { get { return right - left; } }
		public int Height { get { return bottom - top; } }
		public bool IsAttachedToWindow { get { return attached; } }
		public IBinder WindowToken { get { return attached ? WindowTokenImpl.Instance : null; } }

		public ViewStates Visibility
		{
			get { return visibility; }
			set
			{
				visibility = value;
				if (value != ViewStates.Visible)
				{
					var focus = FindFocus();
					if (focus != null)
						focus.ClearFocus();
				}
			}
		}

		public bool Focusable
		{
			get { return focusable; }
			set
			{
				focusable = value;
				if (!value)
				{
					focusableInTouchMode = false;
					if (focused)
						ClearFocus();
				}
			}
		}

		/// <summary>The device is in touch mode, so only views focusable in touch mode take focus.</summary>
		public bool FocusableInTouchMode
		{
			get { return focusableInTouchMode; }
			set
			{
				focusableInTouchMode = value;
				if (value)
					focusable = true;
			}
		}

		public void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
		}

		public virtual void SetBackgroundColor(Color color) { Background = new ColorDrawable(color); }

		// listeners and their Xamarin events (an event shares the slot of its listener)

		public void SetOnClickListener(IOnClickListener l)
		{
			if (l != null)
				Clickable = true;
			onClickListener = l;
		}

		public void SetOnLongClickListener(IOnLongClickListener l)
		{
			if (l != null)
				LongClickable = true;
			onLongClickListener = l;
		}

		public virtual void SetOnTouchListener(IOnTouchListener l) { onTouchListener = l; }

		public IOnFocusChangeListener OnFocusChangeListener { get; set; }

		public event EventHandler Click
		{
			add { EventListener.For(ref onClickListener).Click += value; Clickable = true; }
			remove { var l = onClickListener as EventListener; if (l != null) l.Click -= value; }
		}

		public event EventHandler<FocusChangeEventArgs> FocusChange
		{
			add
			{
				var l = OnFocusChangeListener as EventListener;
				if (l == null)
					OnFocusChangeListener = l = new EventListener();
				l.FocusChange += value;
			}
			remove { var l = OnFocusChangeListener as EventListener; if (l != null) l.FocusChange -= value; }
		}

		/// <summary>A tap: runs the click listener. False when there is none.</summary>
		public virtual bool PerformClick()
		{
			if (onClickListener == null)
				return false;
			onClickListener.OnClick(this);
			return true;
		}

		/// <summary>A long press: runs the long-click listener; true when it consumed the press.</summary>
		public virtual bool PerformLongClick()
		{
			return onLongClickListener != null && onLongClickListener.OnLongClick(this);
		}

		/// <summary>
		/// Returns false even for a clickable view and performs no click, unlike Android, where
		/// onTouchEvent consumes the events of a clickable view and clicks on release.
		/// </summary>
		public virtual bool OnTouchEvent(MotionEvent e) { return false; }

		public virtual bool OnKeyPreIme(Keycode keyCode, KeyEvent e) { return false; }

		public virtual IInputConnection OnCreateInputConnection(EditorInfo outAttrs) { return null; }

		// focus: one focused view per window (the top of the view tree)

		public bool IsFocused { get { return focused; } }
		public virtual bool HasFocus { get { return focused; } }

		public bool RequestFocus() { return RequestFocus(FocusSearchDirection.Down, null); }

		public virtual bool RequestFocus(FocusSearchDirection direction, Rect previouslyFocusedRect)
		{
			if (!focusable || !focusableInTouchMode || visibility != ViewStates.Visible || !Enabled)
				return false;
			if (focused)
				return true;
			View root = this;
			while (root.Parent is View)
				root = (View)root.Parent;
			var old = root.FindFocus();
			if (old != null)
				old.ChangeFocus(false, direction, null);
			ChangeFocus(true, direction, previouslyFocusedRect);
			return true;
		}

		public void ClearFocus()
		{
			if (focused)
				ChangeFocus(false, FocusSearchDirection.Down, null);
		}

		void ChangeFocus(bool gain, FocusSearchDirection direction, Rect previouslyFocusedRect)
		{
			focused = gain;
			OnFocusChanged(gain, direction, previouslyFocusedRect);
		}

		protected virtual void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
		{
			if (OnFocusChangeListener != null)
				OnFocusChangeListener.OnFocusChange(this, gainFocus);
		}

		public virtual View FindFocus() { return focused ? this : null; }

		// finding views

		public View FindViewById(int id) { return id == NoId ? null : FindViewTraversal(id); }
		public T FindViewById<T>(int id) where T : View { return FindViewById(id) as T; }
		internal virtual View FindViewTraversal(int id) { return Id == id ? this : null; }

		// posting to the main thread

		public bool Post(Action action) { return new Handler(Looper.MainLooper).Post(action); }

		// measure and layout: only what the code asks for itself

		public void Measure(int widthMeasureSpec, int heightMeasureSpec) { OnMeasure(widthMeasureSpec, heightMeasureSpec); }

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// Android starts from the suggested minimum size (the minimum width or height, or the
			// background's); here the base is 0, so an unspecified spec measures 0.
			SetMeasuredDimension(GetDefaultSize(0, widthMeasureSpec), GetDefaultSize(0, heightMeasureSpec));
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			MeasuredWidth = measuredWidth;
			MeasuredHeight = measuredHeight;
		}

		public static int GetDefaultSize(int size, int measureSpec)
		{
			return MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);
		}

		public void Layout(int l, int t, int r, int b)
		{
			bool changed = l != left || t != top || r != right || b != bottom;
			int oldWidth = Width, oldHeight = Height;
			left = l;
			top = t;
			right = r;
			bottom = b;
			if (Width != oldWidth || Height != oldHeight)
				OnSizeChanged(Width, Height, oldWidth, oldHeight);
			IsInLayout = true;
			try { OnLayout(changed, l, t, r, b); }
			finally { IsInLayout = false; }
		}

		public event EventHandler<SizeChangedEventArgs> SizeChanged;

		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			if (SizeChanged != null)
				SizeChanged(this, new SizeChangedEventArgs(w, h, oldw, oldh));
		}

		public bool IsInLayout { get; private set; }

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

		/// <summary>
		/// A no-op here; Android marks the view and its parents for a new layout pass.
		/// </summary>
		public void RequestLayout() { }

		public void SetMinimumHeight(int minHeight) { MinimumHeight = minHeight; }

		/// <summary>The view's top edge in its parent, moved by its translation.</summary>
		public float GetY() { return top + TranslationY; }

		/// <summary>Where the view sits on the screen: its and its parents' positions added up.</summary>
		public void GetLocationOnScreen(int[] location)
		{
			float x = 0, y = 0;
			for (View view = this; view != null; view = view.Parent as View)
			{
				// Only each view's left, and its top plus translation Y, are added up; Android
				// also takes off each parent's scroll offset and adds the window's position on
				// screen.
				x += view.left;
				y += view.GetY();
			}
			location[0] = (int)x;
			location[1] = (int)y;
		}

		/// <summary>The window shows the whole screen: no keyboard or bar takes a part of it.</summary>
		public void GetWindowVisibleDisplayFrame(Rect outRect)
		{
			var metrics = Android.Content.Res.Resources.System.DisplayMetrics;
			outRect.Left = 0;
			outRect.Top = 0;
			outRect.Right = metrics.WidthPixels;
			outRect.Bottom = metrics.HeightPixels;
		}

		/// <summary>Puts the view last among its siblings, i.e. in front.</summary>
		public void BringToFront()
		{
			var parent = Parent as ViewGroup;
			if (parent != null)
				parent.MoveToFront(this);
		}

		/// <summary>
		/// Any nonzero id gives a blank Drawable; the resource itself is never loaded, unlike
		/// Android.
		/// </summary>
		public void SetBackgroundResource(int resid) { Background = resid == 0 ? null : new Drawable(); }

		public void StartAnimation(Android.Views.Animations.Animation animation)
		{
			Animation = animation;
			animation.Run();
		}

		// nested scrolling: no parent here takes part, so nothing is consumed

		public virtual bool NestedScrollingEnabled { get; set; }
		public virtual bool HasNestedScrollingParent { get { return false; } }
		public virtual bool StartNestedScroll(ScrollAxis axes) { return false; }
		public virtual void StopNestedScroll() { }
		public virtual bool DispatchNestedScroll(int dxConsumed, int dyConsumed, int dxUnconsumed, int dyUnconsumed, int[] offsetInWindow) { return false; }
		public virtual bool DispatchNestedPreScroll(int dx, int dy, int[] consumed, int[] offsetInWindow) { return false; }
		public virtual bool DispatchNestedFling(float velocityX, float velocityY, bool consumed) { return false; }
		public virtual bool DispatchNestedPreFling(float velocityX, float velocityY) { return false; }

		public virtual void Draw(Canvas canvas) { }

		protected virtual int ComputeVerticalScrollRange() { return Height; }

		protected virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

		// attaching to a window

		protected virtual void OnAttachedToWindow() { }
		protected virtual void OnDetachedFromWindow() { }

		internal virtual void DispatchAttachedToWindow()
		{
			if (attached)
				return;
			attached = true;
			OnAttachedToWindow();
		}

		internal virtual void DispatchDetachedFromWindow()
		{
			if (!attached)
				return;
			attached = false;
			OnDetachedFromWindow();
		}

		public static class MeasureSpec
		{
			const int ModeMask = unchecked((int)0xC0000000);
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) { return (size & ~ModeMask) | ((int)mode & ModeMask); }
			public static MeasureSpecMode GetMode(int measureSpec) { return (MeasureSpecMode)(measureSpec & ModeMask); }
			public static int GetSize(int measureSpec) { return measureSpec & ~ModeMask; }
		}

		public interface IOnClickListener : IJavaObject
		{
			void OnClick(View v);
		}

		public interface IOnLongClickListener : IJavaObject
		{
			bool OnLongClick(View v);
		}

		public interface IOnTouchListener : IJavaObject
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public interface IOnFocusChangeListener : IJavaObject
		{
			void OnFocusChange(View v, bool hasFocus);
		}

		public class SizeChangedEventArgs : EventArgs
		{
			public SizeChangedEventArgs(int w, int h, int oldw, int oldh) { W = w; H = h; OldW = oldw; OldH = oldh; }
			public int W { get; private set; }
			public int H { get; private set; }
			public int OldW { get; private set; }
			public int OldH { get; private set; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
			public bool HasFocus { get; private set; }
		}

		/// <summary>The listener behind the Xamarin events.</summary>
		sealed class EventListener : Java.Lang.Object, IOnClickListener, IOnFocusChangeListener
		{
			public EventHandler Click;
			public EventHandler<FocusChangeEventArgs> FocusChange;

			public static EventListener For<T>(ref T slot) where T : class
			{
				var listener = slot as EventListener;
				if (listener == null)
				{
					listener = new EventListener();
					slot = listener as T;
				}
				return listener;
			}

			public void OnClick(View v) { if (Click != null) Click(v, EventArgs.Empty); }

			public void OnFocusChange(View v, bool hasFocus) { if (FocusChange != null) FocusChange(v, new FocusChangeEventArgs(hasFocus)); }
		}

		sealed class WindowTokenImpl : Java.Lang.Object, IBinder
		{
			public static readonly WindowTokenImpl Instance = new WindowTokenImpl();
		}
	}

	/// <summary>A view with children, kept in order; adding to an attached group attaches the child.</summary>
	public class ViewGroup : View, IViewParent
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
		public ViewGroup(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public DescendantFocusability DescendantFocusability { get; set; } = DescendantFocusability.BeforeDescendants;
		public int ChildCount { get { return children.Count; } }
		public View GetChildAt(int index) { return index >= 0 && index < children.Count ? children[index] : null; }
		public int IndexOfChild(View child) { return children.IndexOf(child); }

		IViewParent IViewParent.Parent { get { return Parent; } }
		/// <summary>
		/// Ignored here; Android records the request and passes it on up to the parent.
		/// </summary>
		public void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }

		public void AddView(View child) { AddView(child, -1); }

		public void AddView(View child, int index)
		{
			var lp = child.LayoutParameters ?? GenerateDefaultLayoutParams();
			AddView(child, index, lp);
		}

		public void AddView(View child, int width, int height)
		{
			var lp = GenerateDefaultLayoutParams();
			lp.Width = width;
			lp.Height = height;
			AddView(child, -1, lp);
		}

		public void AddView(View child, ViewGroup.LayoutParams lp) { AddView(child, -1, lp); }

		public virtual void AddView(View child, int index, ViewGroup.LayoutParams lp)
		{
			if (child.Parent != null)
				throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.LayoutParameters = CheckLayoutParams(lp) ? lp : GenerateLayoutParams(lp);
			// An index past the end appends the child here, whereas Android throws
			// IndexOutOfBoundsException.
			children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
			child.Parent = this;
			if (attached)
				child.DispatchAttachedToWindow();
		}

		public virtual void RemoveView(View view)
		{
			int index = children.IndexOf(view);
			if (index >= 0)
				RemoveViewAt(index);
		}

		public virtual void RemoveViewAt(int index)
		{
			var child = children[index];
			var focus = child.FindFocus();
			if (focus != null)
				focus.ClearFocus();
			children.RemoveAt(index);
			child.Parent = null;
			child.DispatchDetachedFromWindow();
		}

		public virtual void RemoveAllViews()
		{
			while (children.Count > 0)
				RemoveViewAt(children.Count - 1);
		}

		internal void MoveToFront(View child)
		{
			if (children.Remove(child))
				children.Add(child);
		}

		/// <summary>Makes the children these views, in this order; views kept stay attached (and focused).</summary>
		internal void SetChildren(IList<View> views)
		{
			var keep = new HashSet<View>(views);
			foreach (var child in children.ToArray())
				if (!keep.Contains(child))
					RemoveView(child);
			var present = new HashSet<View>(children);
			children.Clear();
			foreach (var view in views)
			{
				if (present.Remove(view))
					children.Add(view);
				else if (!children.Contains(view))
				{
					var oldParent = view.Parent as ViewGroup;
					if (oldParent != null)
						oldParent.RemoveView(view);
					AddView(view);
				}
			}
		}

		internal LayoutParams NewLayoutParams(int width, int height)
		{
			var lp = GenerateDefaultLayoutParams();
			lp.Width = width;
			lp.Height = height;
			return lp;
		}

		public virtual bool OnInterceptTouchEvent(MotionEvent ev) { return false; }

		protected virtual LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent); }
		protected virtual bool CheckLayoutParams(LayoutParams p) { return p != null; }
		protected virtual LayoutParams GenerateLayoutParams(LayoutParams p) { return p; }

		public override bool HasFocus
		{
			get
			{
				if (IsFocused)
					return true;
				foreach (var child in children)
					if (child.HasFocus)
						return true;
				return false;
			}
		}

		public override View FindFocus()
		{
			if (IsFocused)
				return this;
			foreach (var child in children)
			{
				var focus = child.FindFocus();
				if (focus != null)
					return focus;
			}
			return null;
		}

		public override bool RequestFocus(FocusSearchDirection direction, Rect previouslyFocusedRect)
		{
			switch (DescendantFocusability)
			{
				case DescendantFocusability.BlocksDescendants:
					return base.RequestFocus(direction, previouslyFocusedRect);
				case DescendantFocusability.AfterDescendants:
					return RequestChildFocus(direction, previouslyFocusedRect) || base.RequestFocus(direction, previouslyFocusedRect);
				default:
					return base.RequestFocus(direction, previouslyFocusedRect) || RequestChildFocus(direction, previouslyFocusedRect);
			}
		}

		bool RequestChildFocus(FocusSearchDirection direction, Rect previouslyFocusedRect)
		{
			foreach (var child in children.ToArray())
				if (child.Visibility == ViewStates.Visible && child.RequestFocus(direction, previouslyFocusedRect))
					return true;
			return false;
		}

		internal override View FindViewTraversal(int id)
		{
			if (Id == id)
				return this;
			foreach (var child in children)
			{
				var found = child.FindViewTraversal(id);
				if (found != null)
					return found;
			}
			return null;
		}

		internal override void DispatchAttachedToWindow()
		{
			if (attached)
				return;
			base.DispatchAttachedToWindow();
			foreach (var child in children.ToArray())
				child.DispatchAttachedToWindow();
		}

		internal override void DispatchDetachedFromWindow()
		{
			if (!attached)
				return;
			foreach (var child in children.ToArray())
				child.DispatchDetachedFromWindow();
			base.DispatchDetachedFromWindow();
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int FillParent = -1;
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public MarginLayoutParams(LayoutParams source) : base(source)
			{
				var margins = source as MarginLayoutParams;
				if (margins != null)
					SetMargins(margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin);
			}

			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}

	/// <summary>Tells listeners when the window's views have been laid out (after the window is shown).</summary>
	public sealed class ViewTreeObserver : Java.Lang.Object
	{
		readonly List<IOnGlobalLayoutListener> globalLayoutListeners = new List<IOnGlobalLayoutListener>();

		internal ViewTreeObserver() { }

		public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) { globalLayoutListeners.Add(listener); }
		public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim) { globalLayoutListeners.Remove(victim); }

		internal void DispatchOnGlobalLayout()
		{
			foreach (var listener in globalLayoutListeners.ToArray())
				listener.OnGlobalLayout();
		}

		public interface IOnGlobalLayoutListener : IJavaObject
		{
			void OnGlobalLayout();
		}
	}

	/// <summary>An activity's window: the decor view with the content frame inside.</summary>
	public class Window : Java.Lang.Object
	{
		readonly Android.Widget.FrameLayout content;

		internal Window(Context context)
		{
			var decor = new Android.Widget.FrameLayout(context);
			content = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
			decor.AddView(content, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			DecorView = decor;
		}

		public View DecorView { get; private set; }
		public SoftInput SoftInputMode { get; private set; }

		public void SetSoftInputMode(SoftInput mode) { SoftInputMode = mode; }

		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { Flags = (Flags & ~mask) | (flags & mask); }

		public void SetLayout(int width, int height)
		{
			var lp = DecorView.LayoutParameters ?? new ViewGroup.LayoutParams(width, height);
			lp.Width = width;
			lp.Height = height;
			DecorView.LayoutParameters = lp;
		}

		// host side (not Android API)
		public WindowManagerFlags Flags { get; private set; }

		internal void SetContentView(View view)
		{
			content.RemoveAllViews();
			content.AddView(view, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
		}
	}

	public interface IWindowManager : IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	sealed class WindowManager : Java.Lang.Object, IWindowManager
	{
		internal static readonly WindowManager Instance = new WindowManager();
		public Display DefaultDisplay { get { return Display.Instance; } }
	}

	public sealed class Display : Java.Lang.Object
	{
		internal static readonly Display Instance = new Display();

		public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
		{
			outMetrics.SetTo(Android.Content.Res.Resources.System.DisplayMetrics);
		}
	}
}

namespace Android.Views.InputMethods
{
	[Flags]
	public enum ImeAction
	{
		Search = 3,
		Next = 5,
		Done = 6,
		ImeMaskAction = 255,
	}

	[Flags]
	public enum ImeFlags
	{
		NoEnterAction = 1073741824,
	}

	public sealed class EditorInfo : Java.Lang.Object
	{
		public ImeFlags ImeOptions { get; set; }
	}

	public interface IInputConnection : IJavaObject
	{
	}

	[Flags]
	public enum ShowFlags
	{
		Implicit = 1,
	}

	[Flags]
	public enum HideSoftInputFlags
	{
		None = 0,
	}

	/// <summary>The soft keyboard: it only remembers whether it was asked to show.</summary>
	public sealed class InputMethodManager : Java.Lang.Object
	{
		internal static readonly InputMethodManager Instance = new InputMethodManager();

		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			Shown = view != null && view.IsAttachedToWindow;
			return Shown;
		}

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			// The token is ignored here, unlike Android, which hides the keyboard only when the
			// token belongs to the window it is currently serving.
			bool wasShown = Shown;
			Shown = false;
			return wasShown;
		}

		// host side (not Android API)
		public bool Shown { get; private set; }
	}
}
