// Stand-in for the Android support libraries (Android.Support.V4/V7), the parts the toolkit calls: ContextCompat, SwipeRefreshLayout, RecyclerView with its adapter and layout manager, SearchView and AppCompatSpinner.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.Content
{
	public static class ContextCompat
	{
		/// <summary>The colour from the app's values/colors.xml.</summary>
		public static int GetColor(Context context, int id) { return Android.Content.Res.ResourceFiles.Color(id); }

		/// <summary>Drawables are blank placeholders.</summary>
		public static Drawable GetDrawable(Context context, int id) { return new Drawable(); }

		public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) { return context.CheckSelfPermission(permission); }
	}
}

namespace Android.Support.V4.Widget
{
	public class SwipeRefreshLayout : ViewGroup
	{
		public SwipeRefreshLayout(Context context) : base(context) { }

		public bool Refreshing { get; set; }

		public event EventHandler Refresh;

		// host side (not Android API)
		/// <summary>The pull-down gesture: when enabled and not refreshing, shows the spinner and raises Refresh.</summary>
		public void PullToRefresh()
		{
			if (!Enabled || Refreshing)
				return;
			Refreshing = true;
			if (Refresh != null)
				Refresh(this, EventArgs.Empty);
		}
	}
}

namespace Android.Support.V7.AppCompat
{
	public sealed class Resource
	{
		[Register("android/support/v7/appcompat/R$id")]
		public sealed class Id
		{
			public static int search_plate = 2131296471;
			public static int search_src_text = 2131296473;
		}
	}
}

namespace Android.Support.V7.Widget
{
	public class AppCompatSpinner : Spinner
	{
		public AppCompatSpinner(Context context) : base(context) { }
	}

	/// <summary>
	/// A query field: its text box (search_src_text) sits in the search plate (search_plate).
	/// Typing raises QueryTextChange, the keyboard's action key QueryTextSubmit.
	/// </summary>
	public class SearchView : LinearLayout
	{
		readonly EditText textView;

		public SearchView(Context context) : base(context)
		{
			var plate = new LinearLayout(context) { Id = Android.Support.V7.AppCompat.Resource.Id.search_plate };
			textView = new EditText(context) { Id = Android.Support.V7.AppCompat.Resource.Id.search_src_text };
			textView.TextChanged += (sender, e) =>
			{
				if (QueryTextChange != null)
					QueryTextChange(this, new QueryTextChangeEventArgs(false, textView.Text));
			};
			textView.EditorAction += (sender, e) =>
			{
				if (QueryTextSubmit != null)
					QueryTextSubmit(this, new QueryTextSubmitEventArgs(false, textView.Text));
			};
			plate.AddView(textView);
			AddView(plate);
		}

		public string QueryHint
		{
			get { return textView.Hint; }
			set { textView.Hint = value; }
		}

		public void SetIconifiedByDefault(bool iconified) { }

		public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
		public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

		public class QueryTextChangeEventArgs : EventArgs
		{
			public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
			public bool Handled { get; set; }
			public string NewText { get; private set; }
		}

		public class QueryTextSubmitEventArgs : EventArgs
		{
			public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
			public bool Handled { get; set; }
			public string Query { get; private set; }
		}
	}

	/// <summary>
	/// Binds every item through its adapter (a view holder per item, created for the item's view
	/// type) and keeps the item views as its children. A layout pass is posted when the adapter
	/// is set or notified. The visible rows are those that fit its height (the screen's while it
	/// has none) from the scroll position on.
	/// </summary>
	public class RecyclerView : ViewGroup
	{
		public const int NoPosition = -1;
		public const int ScrollStateIdle = 0;
		public const int ScrollStateDragging = 1;

		Adapter adapter, boundAdapter;
		LayoutManager layoutManager;
		readonly List<ViewHolder> holders = new List<ViewHolder>();
		readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
		readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();
		readonly RecycledViewPool pool = new RecycledViewPool();
		bool layoutPosted, computingLayout;
		int firstPosition, reportedFirst = -1, reportedLast = -1;

		public RecyclerView(Context context) : base(context) { }

		public Adapter GetAdapter() { return adapter; }

		public void SetAdapter(Adapter adapter)
		{
			if (this.adapter != null)
				this.adapter.observers.Remove(this);
			this.adapter = adapter;
			if (adapter != null)
				adapter.observers.Add(this);
			firstPosition = 0;
			RequestItemLayout();
		}

		public LayoutManager GetLayoutManager() { return layoutManager; }

		public void SetLayoutManager(LayoutManager layout)
		{
			layoutManager = layout;
			if (layout != null)
				layout.recyclerView = this;
			RequestItemLayout();
		}

		public void AddItemDecoration(ItemDecoration decor) { decorations.Add(decor); }
		public void RemoveItemDecoration(ItemDecoration decor) { decorations.Remove(decor); }
		public void AddOnScrollListener(OnScrollListener listener) { scrollListeners.Add(listener); }
		public void RemoveOnScrollListener(OnScrollListener listener) { scrollListeners.Remove(listener); }
		public RecycledViewPool GetRecycledViewPool() { return pool; }

		public void ScrollToPosition(int position)
		{
			firstPosition = Math.Max(0, position);
			RequestItemLayout();
		}

		public void SmoothScrollToPosition(int position) { ScrollToPosition(position); }

		public ViewHolder FindViewHolderForAdapterPosition(int position)
		{
			return position >= 0 && position < holders.Count ? holders[position] : null;
		}

		public int GetChildAdapterPosition(View child)
		{
			return holders.FindIndex(h => h.ItemView == child);
		}

		public View FindChildViewUnder(float x, float y) { return null; }

		internal void RequestItemLayout()
		{
			if (layoutPosted)
				return;
			layoutPosted = true;
			Post(LayoutItems);
		}

		/// <summary>
		/// The layout pass: every item gets a holder of its view type (the one it had, another
		/// holder of that type no longer needed, or a new one) and is bound again.
		/// </summary>
		void LayoutItems()
		{
			layoutPosted = false;
			var old = new List<ViewHolder>(holders);
			var added = new List<ViewHolder>();
			var views = new List<View>();
			holders.Clear();
			computingLayout = true;
			try
			{
				if (adapter != null && layoutManager != null)
				{
					int count = adapter.ItemCount;
					for (int i = 0; i < count; i++)
					{
						int viewType = adapter.GetItemViewType(i);
						// A holder whose view already stands in this pass (an element's own view it was switched to) is not taken again.
						Predicate<ViewHolder> fits = h => h != null && h.ItemViewType == viewType && !views.Contains(h.ItemView);
						var holder = i < old.Count && fits(old[i]) ? old[i] : old.Find(fits);
						if (holder != null)
							old[old.IndexOf(holder)] = null;
						else
							added.Add(holder = adapter.CreateViewHolder(this, viewType));
						adapter.BindViewHolder(holder, i);
						holders.Add(holder);
						views.Add(holder.ItemView);
					}
				}
				foreach (var holder in old)
				{
					if (holder == null)
						continue;
					holder.position = NoPosition;
					if (boundAdapter != null && attached)
						boundAdapter.OnViewDetachedFromWindow(holder);
				}
				boundAdapter = adapter;
				SetChildren(views);
				if (attached)
					foreach (var holder in added)
						adapter.OnViewAttachedToWindow(holder);
			}
			finally
			{
				computingLayout = false;
			}
			firstPosition = Math.Max(0, Math.Min(firstPosition, holders.Count - 1));
			int first = FirstVisible, last = LastVisible(false);
			if (first != reportedFirst || last != reportedLast)
			{
				reportedFirst = first;
				reportedLast = last;
				foreach (var listener in scrollListeners.ToArray())
					listener.OnScrolled(this, 0, 0);
			}
		}

		internal override void DispatchAttachedToWindow()
		{
			base.DispatchAttachedToWindow();
			if (adapter != null)
				foreach (var holder in holders.ToArray())
					adapter.OnViewAttachedToWindow(holder);
		}

		internal int FirstVisible { get { return holders.Count == 0 ? NoPosition : firstPosition; } }

		internal int LastVisible(bool completely)
		{
			if (holders.Count == 0)
				return NoPosition;
			int viewport = Viewport;
			int top = 0, last = firstPosition;
			for (int i = firstPosition; i < holders.Count && top < viewport; i++)
			{
				int height = ItemHeight(i);
				if (!completely || top + height <= viewport)
					last = i;
				top += height;
			}
			return last;
		}

		int Viewport { get { return Height > 0 ? Height : Android.Content.Res.Resources.System.DisplayMetrics.HeightPixels; } }

		int ItemHeight(int position)
		{
			var lp = holders[position].ItemView.LayoutParameters;
			return lp != null && lp.Height > 0 ? lp.Height : (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 48, Android.Content.Res.Resources.System.DisplayMetrics);
		}

		// host side (not Android API)
		/// <summary>
		/// A user's swipe up to the end of the list: a drag moves the rows until the last one stands at the bottom,
		/// the scroll listeners hear the drag, the scroll by its pixels and the list coming to rest. At the end already, nothing moves.
		/// </summary>
		public void SwipeToEnd()
		{
			int first = holders.Count, top = Viewport;
			for (; first > 0 && top - ItemHeight(first - 1) >= 0; first--)
				top -= ItemHeight(first - 1);
			first = Math.Min(first, holders.Count - 1);
			if (first <= firstPosition)
				return;
			int dy = 0;
			for (int i = firstPosition; i < first; i++)
				dy += ItemHeight(i);
			foreach (var listener in scrollListeners.ToArray())
				listener.OnScrollStateChanged(this, ScrollStateDragging);
			firstPosition = first;
			reportedFirst = FirstVisible;
			reportedLast = LastVisible(false);
			foreach (var listener in scrollListeners.ToArray())
				listener.OnScrolled(this, 0, dy);
			foreach (var listener in scrollListeners.ToArray())
				listener.OnScrollStateChanged(this, ScrollStateIdle);
		}

		public abstract class Adapter : Java.Lang.Object
		{
			internal readonly List<RecyclerView> observers = new List<RecyclerView>();

			public abstract int ItemCount { get; }
			public bool HasStableIds { get; set; }
			public virtual int GetItemViewType(int position) { return 0; }
			public virtual long GetItemId(int position) { return NoPosition; }
			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
			public abstract void OnBindViewHolder(ViewHolder holder, int position);
			public virtual void OnViewAttachedToWindow(Java.Lang.Object holder) { }
			public virtual void OnViewDetachedFromWindow(Java.Lang.Object holder) { }

			public ViewHolder CreateViewHolder(ViewGroup parent, int viewType)
			{
				var holder = OnCreateViewHolder(parent, viewType);
				holder.ItemViewType = viewType;
				return holder;
			}

			public void BindViewHolder(ViewHolder holder, int position)
			{
				holder.position = position;
				OnBindViewHolder(holder, position);
			}

			/// <summary>As on a device, not allowed while a list it feeds is binding its items.</summary>
			public void NotifyDataSetChanged()
			{
				foreach (var recyclerView in observers.ToArray())
				{
					if (recyclerView.computingLayout)
						throw new Java.Lang.IllegalStateException("Cannot call this method while RecyclerView is computing a layout or scrolling " + recyclerView);
					recyclerView.RequestItemLayout();
				}
			}
		}

		public abstract class ViewHolder : Java.Lang.Object
		{
			internal int position = NoPosition;

			protected ViewHolder(View itemView)
			{
				if (itemView == null)
					throw new ArgumentException("itemView may not be null");
				ItemView = itemView;
			}

			public View ItemView { get; set; }
			public int ItemViewType { get; internal set; }
		}

		public abstract class LayoutManager : Java.Lang.Object
		{
			internal RecyclerView recyclerView;

			public View FindViewByPosition(int position)
			{
				var holder = recyclerView == null ? null : recyclerView.FindViewHolderForAdapterPosition(position);
				return holder == null ? null : holder.ItemView;
			}
		}

		public class State : Java.Lang.Object
		{
		}

		public abstract class ItemDecoration : Java.Lang.Object
		{
			public virtual void OnDraw(Canvas c, RecyclerView parent, State state) { }
			public virtual void OnDrawOver(Canvas c, RecyclerView parent, State state) { }
		}

		public abstract class OnScrollListener : Java.Lang.Object
		{
			public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
			public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
		}

		public class RecycledViewPool : Java.Lang.Object
		{
			public void SetMaxRecycledViews(int viewType, int max) { }
		}
	}

	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public LinearLayoutManager(Context context) { }

		public int FindFirstVisibleItemPosition() { return recyclerView == null ? RecyclerView.NoPosition : recyclerView.FirstVisible; }
		public int FindFirstCompletelyVisibleItemPosition() { return FindFirstVisibleItemPosition(); }
		public int FindLastVisibleItemPosition() { return recyclerView == null ? RecyclerView.NoPosition : recyclerView.LastVisible(false); }
		public int FindLastCompletelyVisibleItemPosition() { return recyclerView == null ? RecyclerView.NoPosition : recyclerView.LastVisible(true); }

		public void ScrollToPositionWithOffset(int position, int offset)
		{
			if (recyclerView != null)
				recyclerView.ScrollToPosition(position);
		}
	}
}
