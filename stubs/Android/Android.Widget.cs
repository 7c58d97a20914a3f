// Stand-in for Android.Widget: the layouts, TextView/EditText, check boxes and switches, images, progress bars, the spinner with its adapters, and the popup menu.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	/// <summary>
	/// Imitates Android's widget classes for code that runs without a device. Layouts only build
	/// and check their layout parameters, while text views keep their text, color and size and
	/// raise change and editor events. Adapters feed ListView and Spinner through layout passes
	/// posted to the view, and filters run on a worker thread before publishing back on the main
	/// thread.
	/// </summary>
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1,
	}

	public enum LayoutRules
	{
		LeftOf = 0,
		RightOf = 1,
		AlignParentRight = 11,
		AlignParentBottom = 12,
		CenterInParent = 13,
		CenterVertical = 15,
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Drawable Foreground { get; set; }

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent); }
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p); }

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
			public GravityFlags Gravity { get; set; }
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
	}

	public class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public Orientation Orientation { get; set; }
		public float WeightSum { get; set; } = -1;
		public GravityFlags Gravity { get; private set; }
		public void SetGravity(GravityFlags gravity) { Gravity = gravity; }

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
		{
			return Orientation == Orientation.Horizontal ? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) : new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
		}
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p); }

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
			public float Weight { get; set; }
			public GravityFlags Gravity { get; set; }
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public GravityFlags Gravity { get; private set; }
		public void SetGravity(GravityFlags gravity) { Gravity = gravity; }

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent); }
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p); }

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			readonly Dictionary<LayoutRules, int> rules = new Dictionary<LayoutRules, int>();

			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

			public void AddRule(LayoutRules verb) { rules[verb] = -1; }
			public void AddRule(LayoutRules verb, int subject) { rules[verb] = subject; }
		}
	}

	/// <summary>Shows text: keeps it with its look, and tells the text watchers when it changes.</summary>
	public class TextView : View
	{
		string text = "";
		readonly Drawable[] compoundDrawables = new Drawable[4];
		int selectionStart = -1, selectionEnd = -1;

		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public string Text
		{
			get { return text; }
			set
			{
				string old = text;
				text = value ?? "";
				if (this is EditText)
					selectionStart = selectionEnd = 0;
				if (TextChanged != null)
					TextChanged(this, new TextChangedEventArgs(text, 0, old.Length, text.Length));
				OnTextChanged(new Java.Lang.String(text), 0, old.Length, text.Length);
			}
		}

		public string Hint { get; set; }

		public void SetText(string text, BufferType type) { Text = text; }

		/// <summary>The text laid out in the view's width (less padding); null until the view has been measured or laid out.</summary>
		public Android.Text.Layout Layout
		{
			get
			{
				int width = (Width > 0 ? Width : MeasuredWidth) - PaddingLeft - PaddingRight;
				if (Width <= 0 && MeasuredWidth <= 0)
					return null;
				return new Android.Text.StaticLayout(text, new Android.Text.TextPaint { TextSize = TextSize }, Math.Max(0, width), Android.Text.Layout.Alignment.AlignNormal, 1f, 0f, true);
			}
		}

		public enum BufferType
		{
			Normal = 0,
		}
		public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Left;
		public TextUtils.TruncateAt Ellipsize { get; set; }
		public Android.Text.Util.MatchOptions AutoLinkMask { get; set; }
		public InputTypes InputType { get; set; }
		public int SelectionStart { get { return selectionStart; } }
		public int SelectionEnd { get { return selectionEnd; } }

		public int CurrentTextColor { get; private set; } = Color.Black.ToArgb();
		public float TextSize { get; private set; } = TypedValue.ApplyDimension(ComplexUnitType.Sp, 14, Android.Content.Res.Resources.System.DisplayMetrics);

		public void SetTextColor(Color color) { CurrentTextColor = color.ToArgb(); }
		public void SetTextSize(ComplexUnitType unit, float size) { TextSize = TypedValue.ApplyDimension(unit, size, Android.Content.Res.Resources.System.DisplayMetrics); }
		/// <summary>
		/// SetTypeface and the five setters after it keep nothing in this stub, so no font, line
		/// limit, caps or cursor change reaches the text; on Android each of these changes how the
		/// text is shown.
		/// </summary>
		public void SetTypeface(Typeface tf, TypefaceStyle style) { }
		public void SetMaxLines(int maxLines) { }
		public void SetMinLines(int minLines) { }
		public void SetSingleLine(bool singleLine) { }
		public void SetAllCaps(bool allCaps) { }
		public void SetCursorVisible(bool visible) { }

		public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
		{
			compoundDrawables[0] = left;
			compoundDrawables[1] = top;
			compoundDrawables[2] = right;
			compoundDrawables[3] = bottom;
		}

		public Drawable[] GetCompoundDrawables() { return (Drawable[])compoundDrawables.Clone(); }

		internal void Select(int start, int stop)
		{
			if (start < 0 || stop < 0 || start > text.Length || stop > text.Length)
				throw new Java.Lang.IndexOutOfBoundsException("setSpan (" + start + " ... " + stop + ") ends beyond length " + text.Length);
			selectionStart = start;
			selectionEnd = stop;
		}

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<EditorActionEventArgs> EditorAction;

		protected virtual void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter) { }

		/// <summary>The keyboard's action key (done, next, search, ...): goes to the EditorAction listeners.</summary>
		public virtual void OnEditorAction(ImeAction actionCode)
		{
			// Only the listeners run here, and the Handled flag is never read; on Android, when no
			// listener handles the action, the view acts on it itself, such as moving focus for
			// Next or closing the keyboard for Done.
			if (EditorAction != null)
				EditorAction(this, new EditorActionEventArgs(false, actionCode, null));
		}

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
			public bool Handled { get; set; }
			public ImeAction ActionId { get; private set; }
			public KeyEvent Event { get; private set; }
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { Init(); }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Init(); }
		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(); }

		void Init()
		{
			FocusableInTouchMode = true;
			Clickable = true;
			Select(0, 0);
		}

		public void SetSelection(int index) { Select(index, index); }
		public void SetSelection(int start, int stop) { Select(start, stop); }
	}

	/// <summary>
	/// A text field that asks its adapter's filter for suggestions while the user types (once the
	/// text has Threshold characters); the adapter then holds the suggestions.
	/// </summary>
	public class AutoCompleteTextView : EditText
	{
		public AutoCompleteTextView(Context context) : base(context) { }
		public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public IListAdapter Adapter { get; set; }
		public int Threshold { get; set; } = 2;

		protected override void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
		{
			base.OnTextChanged(text, start, lengthBefore, lengthAfter);
			var filterable = Adapter as IFilterable;
			string constraint = Constraint(text.ToString());
			if (IsFocused && filterable != null && constraint.Length >= Math.Max(1, Threshold))
				filterable.Filter.InvokeFilter(constraint);
		}

		internal virtual string Constraint(string text) { return text; }
	}

	/// <summary>Filters on the text after the last comma (the comma tokenizer's token), so each entry gets suggestions.</summary>
	public class MultiAutoCompleteTextView : AutoCompleteTextView
	{
		public MultiAutoCompleteTextView(Context context) : base(context) { }
		public MultiAutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>
		/// The token here is always the text after the last comma, wherever the cursor is; Android
		/// asks the tokenizer set on the view for the token that ends at the cursor.
		/// </summary>
		internal override string Constraint(string text) { return text.Substring(text.LastIndexOf(',') + 1).TrimStart(); }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { Focusable = true; Clickable = true; }
	}

	public abstract class CompoundButton : Button
	{
		bool isChecked;

		protected CompoundButton(Context context) : base(context) { }

		public bool Checked
		{
			get { return isChecked; }
			set
			{
				if (isChecked == value)
					return;
				isChecked = value;
				if (CheckedChange != null)
					CheckedChange(this, new CheckedChangeEventArgs(value));
			}
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public void Toggle() { Checked = !Checked; }

		/// <summary>A tap toggles the button, then runs the click listener.</summary>
		public override bool PerformClick()
		{
			Toggle();
			return base.PerformClick();
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; private set; }
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
	}

	public class Switch : CompoundButton
	{
		public Switch(Context context) : base(context) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		// host side (not Android API): the picture shown
		public Bitmap Bitmap { get; private set; }

		public int ImageResource { get; private set; }

		public void SetImageBitmap(Bitmap bm) { Bitmap = bm; ImageResource = 0; }
		public void SetImageResource(int resId) { Bitmap = null; ImageResource = resId; }
		/// <summary>
		/// The scale type is not kept here, so nothing reflects it; Android uses it to scale and
		/// place the picture in the view.
		/// </summary>
		public void SetScaleType(ScaleType scaleType) { }

		public sealed class ScaleType : Java.Lang.Object
		{
			ScaleType() { }
			public static readonly ScaleType Center = new ScaleType();
			public static readonly ScaleType FitCenter = new ScaleType();
			public static readonly ScaleType FitEnd = new ScaleType();
			public static readonly ScaleType FitStart = new ScaleType();
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { Focusable = true; Clickable = true; }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = true; Clickable = true; }
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public interface IAdapter : IJavaObject
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public interface ISpinnerAdapter : IAdapter
	{
		View GetDropDownView(int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter
	{
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		internal event Action Changed;

		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) { return GetView(position, convertView, parent); }
		public virtual int GetItemViewType(int position) { return 0; }
		public virtual int ViewTypeCount { get { return 1; } }
		public virtual bool AreAllItemsEnabled() { return true; }
		public virtual bool IsEnabled(int position) { return true; }

		public void NotifyDataSetChanged() { if (Changed != null) Changed(); }
		/// <summary>
		/// Invalidation raises the same event as a change here, so a ListView or Spinner just
		/// rebuilds its views; Android tells observers about invalidation separately.
		/// </summary>
		public void NotifyDataSetInvalidated() { if (Changed != null) Changed(); }
	}

	public interface IFilterable : IJavaObject
	{
		Filter Filter { get; }
	}

	/// <summary>
	/// Filters on a worker thread and publishes the results on the main thread, one request at a
	/// time; a request still waiting when a newer one comes is dropped, as Android's filter does.
	/// </summary>
	public abstract class Filter : Java.Lang.Object
	{
		readonly object gate = new object();
		int latest;

		protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);
		protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);

		public void InvokeFilter(string constraint) { InvokeFilter(constraint == null ? null : new Java.Lang.String(constraint)); }

		public void InvokeFilter(Java.Lang.ICharSequence constraint)
		{
			int request = System.Threading.Interlocked.Increment(ref latest);
			System.Threading.Tasks.Task.Run(() =>
			{
				lock (gate)
				{
					if (request != System.Threading.Volatile.Read(ref latest))
						return;
					FilterResults results;
					try { results = PerformFiltering(constraint); }
					catch (Exception e)
					{
						Log.Warn("Filter", "An exception occured during performFiltering()! " + e);
						results = new FilterResults();
					}
					new Handler(Looper.MainLooper).Post(() => PublishResults(constraint, results));
				}
			});
		}

		public class FilterResults : Java.Lang.Object
		{
			public int Count { get; set; }
			public Java.Lang.Object Values { get; set; }
		}
	}

	/// <summary>Shows each object's ToString in the text view of the given layout; its filter keeps the objects whose text starts with the constraint.</summary>
	public class ArrayAdapter<T> : BaseAdapter, IFilterable
	{
		readonly Context context;
		readonly int resource, textViewResourceId;
		IList<T> objects;
		ArrayFilter filter;

		public ArrayAdapter(Context context, int resource, int textViewResourceId) : this(context, resource, textViewResourceId, new List<T>()) { }

		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
		{
			this.context = context;
			this.resource = resource;
			this.textViewResourceId = textViewResourceId;
			this.objects = objects;
		}

		public virtual Filter Filter { get { return filter ?? (filter = new ArrayFilter(this)); } }

		public void Add(T @object) { objects.Add(@object); NotifyDataSetChanged(); }
		public void Clear() { objects.Clear(); NotifyDataSetChanged(); }

		/// <summary>Filters the objects the adapter had when the filter was first asked for.</summary>
		sealed class ArrayFilter : Filter
		{
			readonly ArrayAdapter<T> adapter;
			readonly List<T> all;

			/// <summary>
			/// The snapshot is taken once, so Add or Clear after the filter exists never reach what
			/// it searches; Android's adapter adds to and clears its kept original list as well.
			/// </summary>
			public ArrayFilter(ArrayAdapter<T> adapter) { this.adapter = adapter; all = new List<T>(adapter.objects); }

			protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
			{
				string prefix = constraint == null ? "" : constraint.ToString().ToLowerInvariant();
				// Only the start of the whole text is matched here, so "york" does not find "New
				// York"; Android's filter also keeps an object when any space-separated word of
				// its text starts with the constraint.
				var found = all.FindAll(o => o != null && o.ToString().ToLowerInvariant().StartsWith(prefix));
				return new FilterResults { Count = found.Count, Values = new Found { Items = found } };
			}

			protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
			{
				adapter.objects = ((Found)results.Values).Items;
				adapter.NotifyDataSetChanged();
			}

			sealed class Found : Java.Lang.Object
			{
				public List<T> Items;
			}
		}

		public override int Count { get { return objects.Count; } }
		public override Java.Lang.Object GetItem(int position) { return objects[position] as Java.Lang.Object; }
		public override long GetItemId(int position) { return position; }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
			var textView = textViewResourceId == 0 ? view as TextView : view.FindViewById<TextView>(textViewResourceId);
			if (textView == null)
				throw new Java.Lang.IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
			object item = objects[position];
			textView.Text = item == null ? "" : item.ToString();
			return view;
		}
	}

	public enum ChoiceMode
	{
		None = 0,
		Single = 1,
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context) { }

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		public event EventHandler<ItemClickEventArgs> ItemClick;

		/// <summary>A tap on the item's view: runs ItemClick; false when nobody listens.</summary>
		public virtual bool PerformItemClick(View view, int position, long id)
		{
			if (ItemClick == null)
				return false;
			ItemClick(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}

		internal void OnItemSelected(View view, int position, long id)
		{
			if (ItemSelected != null)
				ItemSelected(this, new ItemSelectedEventArgs(this, view, position, id));
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}
	}

	public abstract class AbsListView : AdapterView
	{
		int checkedPosition = -1;

		protected AbsListView(Context context) : base(context) { }

		public ChoiceMode ChoiceMode { get; set; }
		public Drawable Selector { get; private set; }

		/// <summary>
		/// The resource id is not read: the selector is always a new empty drawable, unlike
		/// Android, which loads the drawable for that id.
		/// </summary>
		public void SetSelector(int resID) { Selector = new Drawable(); }

		/// <summary>In single choice mode the item becomes the checked one (or none when unchecked).</summary>
		public void SetItemChecked(int position, bool value)
		{
			if (ChoiceMode == ChoiceMode.None)
				return;
			if (value)
				checkedPosition = position;
			else if (checkedPosition == position)
				checkedPosition = -1;
		}

		/// <summary>A click checks the item (in a choice mode) before ItemClick runs.</summary>
		public override bool PerformItemClick(View view, int position, long id)
		{
			if (ChoiceMode == ChoiceMode.Single)
				checkedPosition = position;
			return base.PerformItemClick(view, position, id);
		}

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent); }
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p.Width, p.Height); }

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
		}
	}

	/// <summary>
	/// Shows every item of its adapter: a layout pass, posted when the adapter is set or
	/// notified, makes the item views (from the adapter, reusing the old view of a position with
	/// the same view type) its children.
	/// </summary>
	public class ListView : AbsListView
	{
		IListAdapter adapter;
		List<int> shownTypes = new List<int>();
		bool layoutPosted;

		public ListView(Context context) : base(context) { }

		/// <summary>
		/// Divider and DividerHeight are only kept here; no divider is drawn or counted in the
		/// list's height, as it is on Android.
		/// </summary>
		public Drawable Divider { get; set; }
		public int DividerHeight { get; set; }

		public IListAdapter Adapter
		{
			get { return adapter; }
			set
			{
				if (adapter is BaseAdapter)
					((BaseAdapter)adapter).Changed -= RequestItemLayout;
				adapter = value;
				if (adapter is BaseAdapter)
					((BaseAdapter)adapter).Changed += RequestItemLayout;
				RequestItemLayout();
			}
		}

		void RequestItemLayout()
		{
			if (layoutPosted)
				return;
			layoutPosted = true;
			// Each pass makes a view for every item of the adapter, however many there are;
			// Android's list only makes views for the rows that fit on screen.
			Post(() =>
			{
				layoutPosted = false;
				var views = new List<View>();
				var types = new List<int>();
				int count = adapter == null ? 0 : adapter.Count;
				for (int i = 0; i < count; i++)
				{
					int type = adapter is BaseAdapter ? ((BaseAdapter)adapter).GetItemViewType(i) : 0;
					View convert = i < shownTypes.Count && shownTypes[i] == type ? GetChildAt(i) : null;
					views.Add(adapter.GetView(i, convert, this));
					types.Add(type);
				}
				shownTypes = types;
				SetChildren(views);
			});
		}
	}

	/// <summary>
	/// Shows the selected item's view (from the adapter) as its child. A change of selection is
	/// reported to ItemSelected after a post, as the spinner's next layout does on a device.
	/// </summary>
	public class Spinner : AdapterView
	{
		ISpinnerAdapter adapter;
		int selected = -1, reported = -1;
		bool checkPosted;

		public Spinner(Context context) : base(context) { }

		public ISpinnerAdapter Adapter
		{
			get { return adapter; }
			set
			{
				if (adapter is BaseAdapter)
					((BaseAdapter)adapter).Changed -= Refresh;
				adapter = value;
				if (adapter is BaseAdapter)
					((BaseAdapter)adapter).Changed += Refresh;
				selected = adapter != null && adapter.Count > 0 ? 0 : -1;
				reported = -1;
				Refresh();
			}
		}

		public int SelectedItemPosition { get { return selected; } }
		public GravityFlags Gravity { get; private set; }
		public void SetGravity(GravityFlags gravity) { Gravity = gravity; }

		public void SetSelection(int position)
		{
			selected = adapter == null || position < 0 || position >= adapter.Count ? -1 : position;
			Refresh();
		}

		/// <summary>A tap opens the list of the adapter's items (the text of their drop-down views); a pick selects one.</summary>
		public override bool PerformClick()
		{
			if (adapter == null || adapter.Count == 0)
				return false;
			// The dialog lists just the text found in each drop-down view; Android's spinner shows
			// the drop-down views themselves, in a popup or a dialog depending on its mode.
			var items = new string[adapter.Count];
			for (int i = 0; i < items.Length; i++)
				items[i] = TextIn(adapter.GetDropDownView(i, null, this));
			new AlertDialog.Builder(Context).SetItems(items, (sender, e) => SetSelection(e.Which)).Show();
			return true;
		}

		static string TextIn(View view)
		{
			if (view is TextView)
				return ((TextView)view).Text;
			var group = view as ViewGroup;
			for (int i = 0; group != null && i < group.ChildCount; i++)
			{
				string text = TextIn(group.GetChildAt(i));
				if (!string.IsNullOrEmpty(text))
					return text;
			}
			return "";
		}

		void Refresh()
		{
			if (checkPosted)
				return;
			checkPosted = true;
			Post(() =>
			{
				checkPosted = false;
				View shown = ChildCount > 0 ? GetChildAt(0) : null;
				RemoveAllViews();
				if (adapter == null || selected < 0 || selected >= adapter.Count)
					return;
				shown = adapter.GetView(selected, shown, this);
				AddView(shown);
				if (selected != reported)
				{
					reported = selected;
					OnItemSelected(shown, selected, adapter.GetItemId(selected));
				}
			});
		}
	}

	/// <summary>A menu shown at a view. Show puts it on the host's list of open windows; a pick runs MenuItemClick.</summary>
	public class PopupMenu : Java.Lang.Object
	{
		public PopupMenu(Context context, View anchor) { Menu = new MenuImpl(); Anchor = anchor; }

		public IMenu Menu { get; private set; }

		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

		public void Show() { AndroidHost.AddOpen(this); }
		public void Dismiss() { AndroidHost.RemoveOpen(this); }

		// host side (not Android API)
		public View Anchor { get; private set; }

		/// <summary>A tap on the item at the index: the menu closes and MenuItemClick runs.</summary>
		public void PickItem(int index)
		{
			var item = Menu.GetItem(index);
			Dismiss();
			if (MenuItemClick != null)
				MenuItemClick(this, new MenuItemClickEventArgs(true, item));
		}

		public class MenuItemClickEventArgs : EventArgs
		{
			public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
			public bool Handled { get; set; }
			public IMenuItem Item { get; private set; }
		}
	}
}
