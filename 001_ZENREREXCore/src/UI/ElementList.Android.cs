/*
 * Shows a list of IElement objects in a fast-scroll RecyclerView, wrapped in a SwipeRefreshLayout
 * inside this FrameLayout. Subclasses supply the data through GetElements and GetMoreElements.
 * LoadElements, ReloadElements and the pull-to-refresh handler fetch it and hand it to
 * SetElements, which creates the RecyclerViewAdapter on first use and refills it afterwards.
 * Single adds, removals and refreshes are queued between BeginUpdates and EndUpdates under one
 * lock, and the outermost EndUpdates applies them together on the UI thread. Focus, visibility and
 * scrolling look elements up by their position in the adapter's current flat list, and the
 * disposed flag is checked after each awaited fetch so that results arriving late are disposed
 * instead of shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Microsoft.AppCenter.Crashes;

using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;

using ZENREREX.Core.UI.FastScrollRecyclerView;

namespace ZENREREX.Core.UI
{
	public partial class ElementList : FrameLayout, FastScrollRecyclerView.IOnFastScrollStateChangeListener
	{
		public ElementList() : this(App.CurrentActivity) { }

		private FastScrollRecyclerView.FastScrollRecyclerView recyclerView;
		private RecyclerViewScrollListener recyclerViewScrollListener;
		private PinnedHeaderItemDecoration pinnedHeaderItemDecoration;

		private SwipeRefreshLayout swipeRefreshLayout;

		private ProgressBar activityIndicator;

		/// <summary>
		/// When true, the first attach to a window does not call LoadElements, so the owner has to
		/// set Elements or call LoadElements itself.
		/// </summary>
		public bool DelaySettingOfElements = false;
		/// <summary>
		/// Gates the Scrolled event in RecyclerViewScrollListener. It is cleared while a load or
		/// reload runs and set again one second after it ends, so scrolls caused by loading and by
		/// ActivateFirstElement are not reported.
		/// </summary>
		private bool firstElementActivated = false;
		private bool isDarkMode = Global.IsDarkMode;

		/// <summary>
		/// Makes OnAttachedToWindow load elements only on the first attach; later re-attachments
		/// keep the current list.
		/// </summary>
		private bool firstAttachedToWindow = true;

		/// <summary>
		/// The last list passed to SetElements. Once an adapter exists, the Elements getter returns
		/// the adapter's data instead, while ActivateFirstElement and Dispose keep reading this
		/// field.
		/// </summary>
		private List<IElement> elements;
		protected RecyclerViewAdapter recyclerViewAdapter;
		/// <summary>
		/// Set at the start of Dispose. Async paths check it after their awaits, and elements that
		/// were fetched after disposal are disposed instead of being applied.
		/// </summary>
		protected bool disposed;
		/// <summary>
		/// Stops LoadMoreElements from running a second time while a page is still being fetched,
		/// because the scroll listener can fire again during the fetch.
		/// </summary>
		private bool loadingMoreElements;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static int DelayDeselectionFor;

		public ElementList(Activity context) : base(context)
		{
			// With AdjustResize the window shrinks while the soft keyboard is open; OnLayout
			// detects the keyboard by measuring that change. StateHidden starts with the keyboard
			// closed.
			context.Window.SetSoftInputMode(SoftInput.AdjustResize | SoftInput.StateHidden);

			recyclerView = new FastScrollRecyclerView.FastScrollRecyclerView(new ContextThemeWrapper(context, Resource.Style.ScrollbarRecyclerView));
			recyclerView.DescendantFocusability = DescendantFocusability.BeforeDescendants;
			recyclerView.FocusableInTouchMode = true;
			recyclerView.OverScrollMode = OverScrollMode.Always;
			// UpdateBackgroundColor is virtual, so an override runs here, before the body of any
			// subclass constructor has run.
			UpdateBackgroundColor();

			recyclerView.SetLayoutManager(new LinearLayoutManager(context));
			// The listener raises Scrolled, starts LoadMoreElements when the last row comes into
			// view and hides the keyboard when a drag starts.
			recyclerViewScrollListener = new RecyclerViewScrollListener(this);
			recyclerView.AddOnScrollListener(recyclerViewScrollListener);
			recyclerView.SetFastScrollEnabled(true);
			recyclerView.SetAutoHideEnabled(true);
			recyclerView.SetOnFastScrollStateChangeListener(this);
			// The built-in scrollbar is off; the fast-scroll thumb, which auto-hides, takes its
			// place.
			recyclerView.VerticalScrollBarEnabled = false;
			recyclerView.SetPopupBgColor(new Android.Graphics.Color(ContextCompat.GetColor(this.Context, Resource.Color.color_zenrerex_blue)));
			recyclerView.SetPopupTextColor(Color.Background);
			pinnedHeaderItemDecoration = new PinnedHeaderItemDecoration();
			recyclerView.AddItemDecoration(pinnedHeaderItemDecoration);

			// Passes the field default through the setter so the search bar element exists before
			// any adapter is built; UpdateCurrentElements puts it at row 0.
			ShowSearchBar = showSearchBar;
			HideKeyboardWhenScrolling = false;

			swipeRefreshLayout = new SwipeRefreshLayout(context);
			swipeRefreshLayout.AddView(recyclerView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			// Pull-to-refresh reloads without the indicator and without keeping scroll position or
			// selection. If the list is still alive it then stops the spinner and scrolls to the
			// first row. The Scrolled gate reopens one second later in every case.
			swipeRefreshLayout.Refresh += async (a, b) =>
			{
				firstElementActivated = false;
				await ReloadElements(false, false, false, false);
				if (!disposed)
				{
					App.RunOnUIThread(() =>
					{
						swipeRefreshLayout.Refreshing = false;
						ActivateFirstElement();
					});
				}
				App.RunOnUIThreadDelayed(() => { firstElementActivated = true; }, 1000);
			};
			// Enabled follows PullToRefresh, whose field default is true.
			swipeRefreshLayout.Enabled = PullToRefresh;
			AddView(swipeRefreshLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
		}

		/// <summary>
		/// Repaints the background and rebinds every bound row through NotifyDataSetChanged, so the
		/// rows pick up the new colors.
		/// </summary>
		protected virtual void UpdateColors()
		{
			UpdateBackgroundColor();
			RefreshElements();
		}

		/// <summary>
		/// Dark mode wins: black even for GroupedElementList. Otherwise GroupedElementList gets the
		/// elevated background and every other list gets the plain one.
		/// </summary>
		protected virtual void UpdateBackgroundColor()
		{
			if (Global.IsDarkMode)
			{
				this.SetBackgroundColor(Color.Black);
				return;
			}
			if (this is GroupedElementList)
			{
				this.SetBackgroundColor(Element.ColorElevatedBackground);
				return;
			}
			this.SetBackgroundColor(Element.ColorBackground);
		}

		/// <summary>
		/// Read by the scroll listener when a drag starts; the constructor sets it to false.
		/// </summary>
		public bool HideKeyboardWhenScrolling { get; set; }

		/// <summary>
		/// Creates the centered ProgressBar and hides the recycler view only when no indicator
		/// exists yet, so repeated calls do not stack indicators and one HideActivityIndicator
		/// undoes them all.
		/// </summary>
		public void ShowActivityIndicator()
		{
			App.RunOnUIThread(() =>
			{
				if (activityIndicator == null)
				{
					activityIndicator = new ProgressBar(Context);
					FrameLayout.LayoutParams activityIndicatorLayoutParams = new FrameLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
					activityIndicatorLayoutParams.Gravity = GravityFlags.Center;
					activityIndicator.LayoutParameters = activityIndicatorLayoutParams;
					AddView(activityIndicator);
					activityIndicator.Visibility = ViewStates.Visible;
					recyclerView.Visibility = ViewStates.Gone;
				}
			});
		}

		/// <summary>
		/// Does nothing when no indicator exists, so LoadElements can call it in its body and again
		/// in finally without harm.
		/// </summary>
		public void HideActivityIndicator()
		{
			App.RunOnUIThread(() =>
			{
				if (activityIndicator != null)
				{
					recyclerView.Visibility = ViewStates.Visible;
					activityIndicator.Visibility = ViewStates.Gone;
					if (IndexOfChild(activityIndicator) != -1)
					{
						RemoveView(activityIndicator);
					}
					activityIndicator.Dispose();
					activityIndicator = null;
				}
			});
		}

		/// <summary>
		/// Screen width at the last attach or configuration change; OnConfigurationChanged rebinds
		/// rows only when the width differs.
		/// </summary>
		private Width lastWidth = 0;
		/// <summary>
		/// Written only by OnLayout when it judges the keyboard open, so it keeps its last value
		/// after the keyboard closes.
		/// </summary>
		private Height keyboardHeight = 0;

		/// <summary>
		/// Being async void, this returns to the framework at the first await, and an exception
		/// rethrown by LoadElements is not observed by the caller.
		/// </summary>
		protected async override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();

			lastWidth = Device.Screen.WidthInCurrentOrientation;

			if (firstAttachedToWindow)
			{
				firstAttachedToWindow = false;

				if (!DelaySettingOfElements)
				{
					await LoadElements();
				}
			}
		}

		/// <summary>
		/// When the search bar is shown and auto-hidden, row 0 is the search bar, so scrolling to
		/// position 1 leaves it just above the top edge; otherwise the list scrolls to row 0. A
		/// null or empty list does nothing.
		/// </summary>
		protected virtual void ActivateFirstElement()
		{
			if (showSearchBar && autoHideSearchBar)
			{
				if (elements != null && elements.Count > 0)
				{
					App.RunOnUIThread(() =>
					{
						recyclerView.ScrollToPosition(1);
					});
				}
			}
			else if (elements != null && elements.Count > 0)
			{
				App.RunOnUIThread(() =>
				{
					recyclerView.ScrollToPosition(0);
				});
			}
		}

		/// <summary>
		/// Fetches the initial list through GetElements behind the activity indicator and installs
		/// it through the Elements setter. The string stelle records the last step reached and is
		/// sent with the error report if something throws.
		/// </summary>
		public async Task LoadElements()
		{
			if (disposed)
				return;
			// Progress marker for the error report; each assignment below names the step that was
			// reached.
			string stelle = "1";

			ShowActivityIndicator();
			firstElementActivated = false;
			try
			{
				stelle = "2";
				List<IElement> elementsToSet = await GetElements();
				stelle = "3";
				if (!disposed)
				{
					stelle = "3a";
					HideActivityIndicator();
					stelle = "3b";

					// Goes through SetElements, which creates the adapter on first use; a null
					// result leaves no adapter and nothing shown.
					Elements = elementsToSet;
					stelle = "3c";
					ActivateFirstElement();
				}
				else
				{
					// The list was disposed during the fetch, so the fetched elements are never
					// shown and any IDisposable ones are disposed here.
					stelle = "3e";
					if (elementsToSet != null && elementsToSet.Count > 0)
					{
						foreach (var element in elementsToSet)
						{
							if (typeof(System.IDisposable).IsAssignableFrom(element.GetType()))
								((System.IDisposable)element).Dispose();
						}
					}
				}
				stelle = "4";
			}
			catch (System.Exception ex)
			{
				// Errors are reported with the step marker and rethrown only while the list is
				// alive; after disposal they are dropped silently.
				if (!disposed)
				{
					Crashes.TrackError(ex, new Dictionary<string, string>() { { "disposed", disposed.ToString() }, { "stelle", stelle } });
					throw ex;
				}
			}
			finally
			{
				// Runs on every path, including the disposed and rethrow paths, and reopens the
				// Scrolled gate one second later.
				HideActivityIndicator();
				App.RunOnUIThreadDelayed(() => { firstElementActivated = true; }, 1000);
			}
		}

		/// <summary>
		/// Uses completely visible positions, so a row that is partly cut off counts as not
		/// visible. An element missing from the current flat list (hidden, filtered or absent)
		/// gives -1 and false; with nothing laid out both bounds are -1, so no element counts as
		/// visible.
		/// </summary>
		public bool IsElementVisible(IElement element)
		{
			int elementPos = recyclerViewAdapter.GetElementPosition(element);
			if (elementPos == -1)
				return false;
			var layoutManager = (LinearLayoutManager)recyclerView.GetLayoutManager();
			int firstVisiblePosition = layoutManager.FindFirstCompletelyVisibleItemPosition();
			int lastVisiblePosition = layoutManager.FindLastCompletelyVisibleItemPosition();

			if (elementPos >= firstVisiblePosition && elementPos <= lastVisiblePosition)
				return true;
			else
				return false;
		}

		public void MakeElementVisible(IElement element)
		{
			MakeElementVisible(element, null);
		}

		/// <summary>
		/// Returns at once if the element is absent or already fully visible. Otherwise, on a later
		/// UI pass, it either retries when nothing was fully visible or smooth-scrolls to the row
		/// and runs completionAction 100 ms later.
		/// </summary>
		private void MakeElementVisible(IElement element, System.Action completionAction)
		{
			int pos = recyclerViewAdapter.GetElementPosition(element);
			if (pos == -1)
				return;
			var layoutManager = (LinearLayoutManager)recyclerView.GetLayoutManager();
			int firstVisiblePosition = layoutManager.FindFirstCompletelyVisibleItemPosition();
			int lastVisiblePosition = layoutManager.FindLastCompletelyVisibleItemPosition();

			if (pos >= firstVisiblePosition && pos <= lastVisiblePosition)
				return;

			App.RunOnUIThreadDelayed(() =>
			{
				if (disposed)
					return;
				// A last visible position of -1 means no row was fully visible, as when nothing is
				// laid out yet; the whole call is retried on a later pass without
				// completionAction.
				if (lastVisiblePosition == -1)
				{
					App.RunOnUIThreadDelayed(() =>
					{
						if (disposed)
							return;
						MakeElementVisible(element);
					});
					return;
				}

				if (pos >= firstVisiblePosition && pos <= lastVisiblePosition)
				{
					return;
				}
				else
				{
					recyclerView.SmoothScrollToPosition(pos);
					// FocusElement passes a callback that calls it again with
					// alreadyCalledMakeElementVisible set, so the second attempt focuses without
					// scrolling again.
					if (completionAction != null)
					{
						App.RunOnUIThreadDelayed(completionAction, 100);
					}
				}
			});
		}

		#region Elements

		/// <summary>
		/// Cleared by SetElements and UnfocusElement. FocusElement sets it before the row view
		/// actually takes focus.
		/// </summary>
		private IFocusableElement focusedElement;

		public IFocusableElement FocusedElement
		{
			get { return focusedElement; }
			set
			{
				focusedElement = value;
			}
		}

		private IFocusableElement GetPreviousFocusableElement(IFocusableElement focusedElement)
		{
			return recyclerViewAdapter.GetPreviousFocusableElement(focusedElement);
		}

		private IFocusableElement GetNextFocusableElement(IFocusableElement focusedElement)
		{
			return recyclerViewAdapter.GetNextFocusableElement(focusedElement);
		}

		public void FocusElement(IFocusableElement element)
		{
			FocusElement(element, false);
		}

		/// <summary>
		/// Records the element as focused at once. On the UI thread it then scrolls the row into
		/// view once, waits for a bound row view, requests focus and opens the keyboard for rows
		/// with an editable view. A null element or one that cannot focus only clears the previous
		/// focus.
		/// </summary>
		private void FocusElement(IFocusableElement element, bool alreadyCalledMakeElementVisible)
		{
			var oldFocusedElement = FocusedElement;

			if (element == null || !element.CanFocus)
			{
				if (oldFocusedElement != null && oldFocusedElement != element)
					UnfocusElement();
				return;
			}

			FocusedElement = element;

			App.RunOnUIThread(() =>
			{
				// The flag stops a second scroll when the MakeElementVisible callback re-enters
				// this method.
				if (!IsElementVisible(element) && !alreadyCalledMakeElementVisible)
				{
					MakeElementVisible(element, () =>
					{
						if (disposed || element == null)
						{
							return;
						}
						FocusElement(element, true);
					});
					return;
				}

				// GetView returns null while the row has no bound holder; the call is then retried
				// every 100 ms until a view appears or the list is disposed.
				var view = GetView(element);
				if (view != null)
				{
					view.RequestFocus();

					if (typeof(IElementViewWithEditableView).IsAssignableFrom(view.GetType()))
					{
						var editableView = ((IElementViewWithEditableView)view).EditableView;
						if (editableView != null)
						{
							Device.ShowKeyboard(editableView);
						}
					}
				}
				else
				{
					App.RunOnUIThreadDelayed(() =>
					{
						if (!disposed && element != null)
						{
							FocusElement(element);
						}
					}, 100);
					return;
				}

				// Re-reads FocusedElement: if another FocusElement or UnfocusElement ran in
				// between, Focused is not called on an element that lost focus.
				focusedElement = FocusedElement;
				if (focusedElement == element)
				{
					focusedElement.Focused();
				}
			});
		}

		public void UnfocusElement()
		{
			IFocusableElement scrolledFocusedElement = FocusedElement;
			if (scrolledFocusedElement == null)
			{
				return;
			}
			UnfocusElement(scrolledFocusedElement);
		}

		/// <summary>
		/// Acts only when element is the one currently focused. The field is cleared at once; the
		/// view's focus and the keyboard are dropped later on the UI thread, and only if the row
		/// has a bound holder.
		/// </summary>
		public void UnfocusElement(IFocusableElement element)
		{
			if (element == null) return;
			var scrolledFocusedElement = FocusedElement;
			if (scrolledFocusedElement == null)
			{
				return;
			}
			if (scrolledFocusedElement == element)
			{
				FocusedElement = null;
				App.RunOnUIThread(() =>
				{
					// For an element missing from the flat list the position is -1; when no holder
					// is found only the field was cleared.
					var viewHolder = this.recyclerView.FindViewHolderForAdapterPosition(recyclerViewAdapter.GetElementPosition(element));
					Android.Views.View view = viewHolder?.ItemView;
					if (view != null)
					{
						view.ClearFocus();
						Device.HideKeyboard(view);
					}
				});
			}
		}

		/// <summary>
		/// The adapter search wraps around all shown sections, so this is true whenever the focused
		/// element is shown and any other shown focusable row has CanFocus set; CanFocusNextElement
		/// behaves the same way.
		/// </summary>
		public bool CanFocusPreviousElement
		{
			get
			{
				var focusedElement = FocusedElement;
				if (focusedElement == null)
					return false;
				return (GetPreviousFocusableElement(focusedElement) != null);
			}
		}

		public bool CanFocusNextElement
		{
			get
			{
				var focusedElement = FocusedElement;
				if (focusedElement == null)
					return false;
				return (GetNextFocusableElement(focusedElement) != null);
			}
		}

		public void FocusPreviousElement()
		{
			var focusedElement = FocusedElement;
			if (focusedElement == null)
				return;
			var element = GetPreviousFocusableElement(focusedElement);
			if (element != null)
				FocusElement(element);
		}

		public void FocusNextElement()
		{
			var focusedElement = FocusedElement;
			if (focusedElement == null)
				return;
			var element = GetNextFocusableElement(focusedElement);
			if (element != null)
				FocusElement(element);
		}

		/// <summary>
		/// Clears every selection mark before selection mode starts, rebinds all rows so they show
		/// the selection state, and disables pull-to-refresh when
		/// DisablePullToRefreshWhileSelecting is set.
		/// </summary>
		public void BeginSelection()
		{
			if (Selecting)
				return;
			App.RunOnUIThread(() =>
			{
				foreach (var element in recyclerViewAdapter.Elements)
				{
					if (element is Element)
						((Element)element).Selected = false;
				}
				selecting = true;
				recyclerViewAdapter.NotifyDataSetChanged();
				if (PullToRefresh && DisablePullToRefreshWhileSelecting)
					swipeRefreshLayout.Enabled = false;
			});
		}

		/// <summary>
		/// Clears the marks, leaves selection mode and re-enables pull-to-refresh on the UI thread.
		/// SelectedElementsChanged is raised on the calling thread after that work has been posted,
		/// not from inside it.
		/// </summary>
		public void EndSelection()
		{
			if (!Selecting)
				return;
			App.RunOnUIThread(() =>
			{
				foreach (var element in recyclerViewAdapter.Elements)
				{
					if (element is Element)
						((Element)element).Selected = false;
				}
				selecting = false;
				recyclerViewAdapter.NotifyDataSetChanged();
				if (PullToRefresh && DisablePullToRefreshWhileSelecting)
					swipeRefreshLayout.Enabled = true;
			});
			InvokeSelectedElementsChanged();
		}

		/// <summary>
		/// Changed only inside the UI-thread work posted by BeginSelection and EndSelection.
		/// </summary>
		private bool selecting;

		public bool Selecting
		{
			get { return selecting; }
		}

		private IElement highlightedElement;

		/// <summary>
		/// A change queues a refresh of the old element and of the new one in one batch, so both
		/// end in a single NotifyDataSetChanged when the batch closes. Before any list is set, only
		/// the field changes.
		/// </summary>
		public virtual IElement HighlightedElement
		{
			get
			{
				return highlightedElement;
			}
			set
			{
				if (highlightedElement != value)
				{
					if (elements != null)
					{
						BeginUpdates();
						try
						{
							if (highlightedElement != null)
							{
								IElement element = highlightedElement;
								highlightedElement = null;
								RefreshElement(element);
							}
							highlightedElement = value;
							if (highlightedElement != null)
							{
								RefreshElement(highlightedElement);
							}
						}
						finally
						{
							EndUpdates();
						}
					}
					else
					{
						highlightedElement = value;
					}
				}
			}
		}

		/// <summary>
		/// Returns a new list, empty outside selection mode. It walks the adapter's full data, so
		/// selected elements that are hidden by a filter or a collapsed parent are included.
		/// </summary>
		public List<IElement> SelectedElements
		{
			get
			{
				List<IElement> selectedElements = new List<IElement>();
				if (Selecting && recyclerViewAdapter != null && recyclerViewAdapter.Elements != null)
				{
					foreach (IElement element in recyclerViewAdapter.Elements)
					{
						if (element.Selectable && element is Element && ((Element)element).Selected)
						{
							selectedElements.Add(element);
						}
					}
				}
				return selectedElements;
			}
		}

		public event EventHandler SelectedElementsChanged;

		internal void InvokeSelectedElementsChanged()
		{
			if (SelectedElementsChanged != null)
			{
				SelectedElementsChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Every overload ends in the four-argument version, which calls ScrollToPosition on the UI
		/// thread with the element's current flat position.
		/// </summary>
		public void ScrollToElement(IElement element)
		{
			ScrollToElement(element, ScrollToElementPositions.Top, false);
		}

		public void ScrollToElement(IElement element, bool animated)
		{
			ScrollToElement(element, ScrollToElementPositions.Top, animated);
		}

		public void ScrollToElement(IElement element, ScrollToElementPositions position)
		{
			ScrollToElement(element, position, false);
		}

		public void ScrollToElement(IElement element, ScrollToElementPositions position, bool animated)
		{
			App.RunOnUIThread(() =>
			{
				recyclerView.ScrollToPosition(recyclerViewAdapter.GetElementPosition(element));
			});
		}

		#endregion Elements

		#region Index

		private bool showIndex = true;

		protected bool ShowIndex
		{
			get { return showIndex; }
			set { showIndex = value; }
		}

		#endregion Index

		#region ElementList

		/// <summary>
		/// Once an adapter exists, the getter returns the adapter's data rebuilt by section, with
		/// each section's header (including generated empty ones) in front of its rows, so it is
		/// not the list that was set.
		/// </summary>
		public List<IElement> Elements
		{
			get
			{
				if (recyclerViewAdapter != null)
					return recyclerViewAdapter.Elements;
				return elements;
			}
			set
			{
				SetElements(value, false);
			}
		}

		/// <summary>
		/// Installs a new list: the first non-null list creates the adapter; later lists refill it
		/// and restore the first visible row and its top offset. Old elements that are not in the
		/// new list are disposed afterwards, so callers must not reuse them.
		/// </summary>
		private void SetElements(List<IElement> elements, bool keepScrollPosition)
		{
			List<IElement> oldElements = this.elements;
			this.elements = elements;
			// Cleared directly, without the view and keyboard work that UnfocusElement does.
			focusedElement = null;

			if (elements != null)
			{
				if (recyclerViewAdapter == null)
				{
					recyclerViewAdapter = new RecyclerViewAdapter(this, elements);
					recyclerView.SetAdapter(recyclerViewAdapter);
				}
				else
				{
					// After the refill, the first visible position and its top pixel offset are
					// read and applied again, so the list stays where it was instead of jumping to
					// the top.
					recyclerViewAdapter.Elements = elements;

					LinearLayoutManager layoutManager = (LinearLayoutManager)recyclerView.GetLayoutManager();
					int firstVisibleItem = -1;
					int firstVisibleItemDisplayTopOffset = 0;
					firstVisibleItem = layoutManager.FindFirstVisibleItemPosition();
					if (firstVisibleItem != RecyclerView.NoPosition)
					{
						var view = layoutManager.FindViewByPosition(firstVisibleItem);
						if (view != null)
							firstVisibleItemDisplayTopOffset = view.Top;
						else
							firstVisibleItemDisplayTopOffset = 0;
					}
					else
						firstVisibleItemDisplayTopOffset = 0;
					try
					{
						if (firstVisibleItem != RecyclerView.NoPosition)
							layoutManager.ScrollToPositionWithOffset(firstVisibleItem, firstVisibleItemDisplayTopOffset);
					}
					catch
					{
					}
				}
				// Raised only for non-null lists; setting null leaves the adapter untouched and
				// raises nothing.
				InvokeElementsChanged();
			}

			// Example: old [a, b, c] and new [b, d] dispose a and c, while b survives because the
			// new list still holds it. Elements that do not implement IDisposable are left alone.
			if (oldElements != null)
			{
				foreach (IElement element in oldElements)
				{
					if (element != null && (elements == null || !elements.Contains(element)) && typeof(System.IDisposable).IsAssignableFrom(element.GetType()))
						((System.IDisposable)element).Dispose();
				}
			}
		}

		public event EventHandler ElementsChanged;

		/// <summary>
		/// Suppressed until an adapter exists, so ElementsChanged never fires before the first
		/// non-null list.
		/// </summary>
		protected void InvokeElementsChanged()
		{
			if (recyclerViewAdapter == null)
				return;

			if (ElementsChanged != null)
				ElementsChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Subclasses override this to supply the list. The base result null leaves LoadElements
		/// and ReloadElements without an adapter or with no rows.
		/// </summary>
		protected virtual async Task<List<IElement>> GetElements()
		{
			return null;
		}

		/// <summary>
		/// When true, UpdateCurrentElements appends the loading row and the scroll listener calls
		/// LoadMoreElements once the last row is visible.
		/// </summary>
		protected virtual bool HasMoreElements
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Fetches the next page through GetMoreElements and appends it through the batched
		/// AddElementsAsync; pages that arrive after disposal are disposed. The loading flag is
		/// reset in finally, even when the fetch throws.
		/// </summary>
		protected virtual async Task LoadMoreElements()
		{
			if (loadingMoreElements) return;
			string stelle = "1";

			loadingMoreElements = true;
			try
			{
				stelle = "2";
				if (HasMoreElements)
				{
					stelle = "2a";
					List<IElement> elements = await GetMoreElements();
					stelle = "2b";
					if (!disposed)
					{
						stelle = "2b1";
						// Appended at the end with no anchor, queued from a worker thread;
						// EndUpdates posts the actual adapter change to the UI thread. A null page
						// is ignored by AddElements.
						await AddElementsAsync(elements, true);
					}
					else
					{
						stelle = "2b2";
						if (elements != null && elements.Count > 0)
						{
							foreach (var element in elements)
							{
								if (typeof(System.IDisposable).IsAssignableFrom(element.GetType()))
									((System.IDisposable)element).Dispose();
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (!disposed)
				{
					Crashes.TrackError(ex, new Dictionary<string, string>() { { "stelle", stelle } });
					throw ex;
				}
			}
			finally
			{
				loadingMoreElements = false;
			}
		}

		protected virtual async Task<List<IElement>> GetMoreElements()
		{
			return null;
		}

		/// <summary>
		/// Nesting depth of BeginUpdates; only the EndUpdates call that brings it back to zero
		/// applies the queued changes.
		/// </summary>
		private int isUpdating = 0;

		/// <summary>
		/// Guards the depth counter and the three queues. AddElements, RemoveElements and
		/// RefreshElements hold it while queuing, and because the lock is re-entrant their nested
		/// BeginUpdates and EndUpdates can take it again.
		/// </summary>
		private object isUpdatingSyncRoot = new object();

		/// <summary>
		/// One queued change: the element, the element to insert it after (used by adds only) and
		/// the animated flag.
		/// </summary>
		protected class ElementUpdate
		{
			private IElement element;
			private IElement addAfterElement;
			private bool animated;

			public ElementUpdate(IElement element, IElement addAfterElement, bool animated)
			{
				this.element = element;
				this.addAfterElement = addAfterElement;
				this.animated = animated;
			}

			public IElement Element
			{
				get { return element; }
			}

			public IElement AddAfterElement
			{
				get { return addAfterElement; }
			}

			public bool Animated
			{
				get { return animated; }
			}
		}

		/// <summary>
		/// Filled between BeginUpdates and EndUpdates; EndUpdates puts new empty lists here when it
		/// posts a batch.
		/// </summary>
		private List<ElementUpdate> elementsToAddInCurrentUpdate = new List<ElementUpdate>();
		private List<ElementUpdate> elementsToRefreshInCurrentUpdate = new List<ElementUpdate>();
		private List<ElementUpdate> elementsToRemoveInCurrentUpdate = new List<ElementUpdate>();

		/// <summary>
		/// Only the outermost call clears the queues, so nested batches add to the same lists.
		/// </summary>
		public void BeginUpdates()
		{
			lock (isUpdatingSyncRoot)
			{
				isUpdating++;
				if (isUpdating == 1)
				{
					elementsToAddInCurrentUpdate.Clear();
					elementsToRefreshInCurrentUpdate.Clear();
					elementsToRemoveInCurrentUpdate.Clear();
				}
			}
		}

		/// <summary>
		/// When the depth returns to zero, the queued lists are handed to a UI-thread action that
		/// reconciles them: refreshes of elements that are also added or removed are dropped, and
		/// an add and a remove of the same element cancel out. Adds are then applied in queue
		/// order, all refreshes become one NotifyDataSetChanged, and removals run from the highest
		/// position down.
		/// </summary>
		public void EndUpdates()
		{
			lock (isUpdatingSyncRoot)
			{
				isUpdating--;
				if (isUpdating == 0)
				{
					// The posted action works on this batch's own lists, so the next batch starts
					// new ones instead of clearing these before they are applied.
					var elementsToAddInCurrentUpdate = this.elementsToAddInCurrentUpdate;
					var elementsToRefreshInCurrentUpdate = this.elementsToRefreshInCurrentUpdate;
					var elementsToRemoveInCurrentUpdate = this.elementsToRemoveInCurrentUpdate;
					this.elementsToAddInCurrentUpdate = new List<ElementUpdate>();
					this.elementsToRefreshInCurrentUpdate = new List<ElementUpdate>();
					this.elementsToRemoveInCurrentUpdate = new List<ElementUpdate>();
					App.RunOnUIThread(() =>
					{
						if (elementsToAddInCurrentUpdate.Count > 0 || elementsToRefreshInCurrentUpdate.Count > 0 || elementsToRemoveInCurrentUpdate.Count > 0)
						{
							// A refresh of an element that is added in the same batch is dropped.
							for (int i = 0; i < elementsToAddInCurrentUpdate.Count; i++)
							{
								int j = 0;
								while (j < elementsToRefreshInCurrentUpdate.Count)
								{
									if (elementsToRefreshInCurrentUpdate[j].Element == elementsToAddInCurrentUpdate[i].Element)
									{
										elementsToRefreshInCurrentUpdate.RemoveAt(j);
									}
									else
									{
										j++;
									}
								}
							}
							// A refresh of an element that is removed in the same batch is dropped
							// as well.
							for (int i = 0; i < elementsToRemoveInCurrentUpdate.Count; i++)
							{
								int j = 0;
								while (j < elementsToRefreshInCurrentUpdate.Count)
								{
									if (elementsToRefreshInCurrentUpdate[j].Element == elementsToRemoveInCurrentUpdate[i].Element)
									{
										elementsToRefreshInCurrentUpdate.RemoveAt(j);
									}
									else
									{
										j++;
									}
								}
							}
							// An add and a remove of the same element cancel out. Each add entry
							// that matches takes every remove entry for its element with it and is
							// dropped itself, so adding x and then removing x leaves both queues
							// without x and x is never inserted.
							for (int i = 0; i < elementsToAddInCurrentUpdate.Count;)
							{
								int j = 0;
								bool removeFromElementsToAdd = false;
								while (j < elementsToRemoveInCurrentUpdate.Count)
								{
									if (elementsToRemoveInCurrentUpdate[j].Element == elementsToAddInCurrentUpdate[i].Element)
									{
										removeFromElementsToAdd = true;
										elementsToRemoveInCurrentUpdate.RemoveAt(j);
									}
									else
									{
										j++;
									}
								}
								if (removeFromElementsToAdd)
								{
									elementsToAddInCurrentUpdate.RemoveAt(i);
								}
								else
								{
									i++;
								}
							}

							if (elementsToAddInCurrentUpdate.Count > 0 || elementsToRefreshInCurrentUpdate.Count > 0 || elementsToRemoveInCurrentUpdate.Count > 0)
							{
								bool invokeElementsChanged = false;
								if (elementsToAddInCurrentUpdate.Count > 0)
								{
									List<IElement> addedElements = new List<IElement>();
									foreach (var itemToAdd in elementsToAddInCurrentUpdate)
									{
										// Duplicate adds are skipped. Each element goes in after
										// its own queued anchor, and a list queued by AddElements
										// lands in order because each element's anchor is the one
										// before it.
										if (!addedElements.Contains(itemToAdd.Element))
										{
											recyclerViewAdapter.AddElements(new List<IElement>() { itemToAdd.Element }, itemToAdd.AddAfterElement);
											addedElements.Add(itemToAdd.Element);
										}
									}
									// Aligns label widths over all data, then rebuilds the flat
									// list once after the adds.
									recyclerViewAdapter.UpdateImageLabelWithTextEditElementTextWidths();
									recyclerViewAdapter.UpdateCurrentElements();
									invokeElementsChanged = true;
								}
								if (elementsToRefreshInCurrentUpdate.Count > 0)
								{
									List<IElement> refreshedElements = new List<IElement>();
									foreach (var itemToRefresh in elementsToRefreshInCurrentUpdate)
									{
										if (!refreshedElements.Contains(itemToRefresh.Element))
										{
											refreshedElements.Add(itemToRefresh.Element);
										}
									}
									// All refreshes collapse into one full rebind of the bound
									// rows.
									recyclerViewAdapter.NotifyDataSetChanged();
									invokeElementsChanged = true;
								}
								if (elementsToRemoveInCurrentUpdate.Count > 0)
								{
									List<IElement> removedElements = new List<IElement>();
									// Keys are int.MaxValue minus the position, so the ascending
									// SortedList yields the highest position first. Example:
									// positions 2 and 7 give keys MaxValue-2 and MaxValue-7, so
									// row 7 is removed before row 2. Only elements with a position
									// in the current flat list are handed to the adapter here.
									SortedList<int, ElementUpdate> positionForElementToRemove = new SortedList<int, ElementUpdate>();
									foreach (var itemToRemove in elementsToRemoveInCurrentUpdate)
									{
										if (!removedElements.Contains(itemToRemove.Element))
										{
											int position = recyclerViewAdapter.GetElementPosition(itemToRemove.Element);
											if (position >= 0)
											{
												positionForElementToRemove.Add(int.MaxValue - position, itemToRemove);
											}
											removedElements.Add(itemToRemove.Element);
										}
									}
									foreach (int position in positionForElementToRemove.Keys)
									{
										var elementToRemove = positionForElementToRemove[position];
										recyclerViewAdapter.RemoveElement(elementToRemove.Element);
									}
									recyclerViewAdapter.UpdateCurrentElements();
								}
								if (invokeElementsChanged)
								{
									InvokeElementsChanged();
								}
							}
						}
					});
				}
			}
		}

		/// <summary>
		/// Checks the adapter's full data first. While a batch is open it also counts a queued add,
		/// unless a removal of the same element is queued too. Example: queued add of x plus queued
		/// remove of x gives false, but an element already in the adapter counts as contained even
		/// when its removal is queued.
		/// </summary>
		public bool ContainsElement(IElement element)
		{
			if (recyclerViewAdapter == null)
				return false;
			var contained = recyclerViewAdapter.ContainsElement(element);
			if (!contained)
			{
				lock (isUpdatingSyncRoot)
				{
					if (isUpdating > 0)
					{
						foreach (var elementToAdd in elementsToAddInCurrentUpdate)
						{
							if (elementToAdd.Element == element)
							{
								contained = true;
								break;
							}
						}
						if (contained)
						{
							foreach (var elementToRemove in elementsToRemoveInCurrentUpdate)
							{
								if (elementToRemove.Element == element)
								{
									contained = false;
									break;
								}
							}
						}
					}
				}
			}
			return contained;
		}

		public async Task AddElementAsync(IElement element)
		{
			await AddElementAsync(element, null, true);
		}

		public async Task AddElementAsync(IElement element, bool animated)
		{
			await AddElementAsync(element, null, animated);
		}

		public async Task AddElementAsync(IElement element, IElement addAfterElement)
		{
			await AddElementAsync(element, addAfterElement, true);
		}

		/// <summary>
		/// Queues from a worker thread through Task.Run; the visible change still happens later on
		/// the UI thread when EndUpdates posts it.
		/// </summary>
		public async Task AddElementAsync(IElement element, IElement addAfterElement, bool animated)
		{
			await Task.Run(() =>
			{
				AddElement(element, addAfterElement, animated);
			});
		}

		public void AddElement(IElement element)
		{
			AddElement(element, null, true);
		}

		public void AddElement(IElement element, bool animated)
		{
			AddElement(element, null, animated);
		}

		public void AddElement(IElement element, IElement addAfterElement)
		{
			AddElement(element, addAfterElement, true);
		}

		public void AddElement(IElement element, IElement addAfterElement, bool animated)
		{
			List<IElement> elements = new List<IElement>();
			elements.Add(element);
			AddElements(elements, addAfterElement, animated);
		}

		public async Task AddElementsAsync(List<IElement> elements, bool animated)
		{
			await AddElementsAsync(elements, null, animated);
		}

		public async Task AddElementsAsync(List<IElement> elements, IElement addAfterElement, bool animated)
		{
			await Task.Run(() =>
			{
				AddElements(elements, addAfterElement, animated);
			});
		}

		public void AddElements(List<IElement> elements, bool animated)
		{
			AddElements(elements, null, animated);
		}

		public void AddElements(List<IElement> elements, IElement addAfterElement)
		{
			AddElements(elements, addAfterElement, true);
		}

		/// <summary>
		/// Queues each element with the previous one as its anchor, so the whole list keeps its
		/// order after addAfterElement. Example: [a, b, c] after h queues a after h, b after a and
		/// c after b. Null or empty lists are ignored.
		/// </summary>
		public void AddElements(List<IElement> elements, IElement addAfterElement, bool animated)
		{
			if (elements == null || elements.Count == 0)
			{
				return;
			}
			// The lock is taken before BeginUpdates so the whole list lands in one batch.
			lock (isUpdatingSyncRoot)
			{
				BeginUpdates();
				try
				{
					IElement cascadedAddAfterElement = addAfterElement;
					foreach (var element in elements)
					{
						elementsToAddInCurrentUpdate.Add(new ElementUpdate(element, cascadedAddAfterElement, animated));
						cascadedAddAfterElement = element;
					}
				}
				finally
				{
					EndUpdates();
				}
			}
		}

		public async Task<bool> RemoveElementAsync(IElement element)
		{
			return await RemoveElementAsync(element, true);
		}

		public async Task<bool> RemoveElementAsync(IElement element, bool animated)
		{
			return await Task.Run(() =>
			{
				return RemoveElement(element, animated);
			});
		}

		public bool RemoveElement(IElement element)
		{
			return RemoveElement(element, true);
		}

		public bool RemoveElement(IElement element, bool animated)
		{
			List<IElement> elements = new List<IElement>();
			elements.Add(element);
			return RemoveElements(elements, animated);
		}

		public bool RemoveElements(List<IElement> elements)
		{
			return RemoveElements(elements, true);
		}

		/// <summary>
		/// Drops focus first if the focused element is among those removed, then queues each
		/// removal. It returns true in every case, including null or empty input, because the
		/// adapter change happens later on the UI thread.
		/// </summary>
		public bool RemoveElements(List<IElement> elements, bool animated)
		{
			if (elements == null || elements.Count == 0)
			{
				return true;
			}
			var focusedElement = FocusedElement;
			foreach (var element in elements)
			{
				if (focusedElement == element)
					UnfocusElement();
			}
			lock (isUpdatingSyncRoot)
			{
				BeginUpdates();
				try
				{
					foreach (var element in elements)
					{
						elementsToRemoveInCurrentUpdate.Add(new ElementUpdate(element, null, animated));
					}
				}
				finally
				{
					EndUpdates();
				}
			}
			return true;
		}

		public async Task RefreshElementAsync(IElement element)
		{
			await RefreshElementAsync(element, true);
		}

		public async Task RefreshElementAsync(IElement element, bool animated)
		{
			await Task.Run(() =>
			{
				RefreshElement(element, animated);
			});
		}

		public void RefreshElement(IElement element)
		{
			RefreshElement(element, true);
		}

		public void RefreshElement(IElement element, bool animated)
		{
			List<IElement> elements = new List<IElement>();
			elements.Add(element);
			RefreshElements(elements, animated);
		}
		public void RefreshElements(List<IElement> elements)
		{
			RefreshElements(elements, true);
		}

		/// <summary>
		/// Queued refreshes end in one full NotifyDataSetChanged, so refreshing one element rebinds
		/// every bound row.
		/// </summary>
		public void RefreshElements(List<IElement> elements, bool animated)
		{
			if (elements == null || elements.Count == 0)
			{
				return;
			}
			lock (isUpdatingSyncRoot)
			{
				BeginUpdates();
				try
				{
					foreach (IElement element in elements)
					{
						elementsToRefreshInCurrentUpdate.Add(new ElementUpdate(element, null, animated));
					}
				}
				finally
				{
					EndUpdates();
				}
			}
		}

		/// <summary>
		/// Rebinds all rows at once, outside the batch queues.
		/// </summary>
		public void RefreshElements()
		{
			App.RunOnUIThread(() =>
			{
				if (recyclerViewAdapter != null)
				{
					recyclerViewAdapter.NotifyDataSetChanged();
				}
			});
		}

		/// <summary>
		/// Shows the indicator in place of the rows and keeps both the scroll position and the
		/// selection; it does not scroll to the first row.
		/// </summary>
		public async Task ReloadElements()
		{
			await ReloadElements(false, true, true, true);
		}

		/// <summary>
		/// Shows the indicator and keeps neither the scroll position nor the selection.
		/// </summary>
		public async Task ReloadElements(bool activateFirstElement)
		{
			await ReloadElements(activateFirstElement, true, false, false);
		}

		public async Task ReloadElements(bool activateFirstElement, bool showActivityIndicatorInsteadOfElements)
		{
			await ReloadElements(activateFirstElement, showActivityIndicatorInsteadOfElements, false, false);
		}

		/// <summary>
		/// The selection is kept exactly when the scroll position is.
		/// </summary>
		public async Task ReloadElements(bool activateFirstElement, bool showActivityIndicatorInsteadOfElements, bool keepScrollPosition)
		{
			await ReloadElements(activateFirstElement, showActivityIndicatorInsteadOfElements, keepScrollPosition, keepScrollPosition);
		}

		/// <summary>
		/// Remembers selected rows by their index in the adapter's full data, optionally blanks the
		/// list behind the indicator, fetches again and marks whatever sits at the same indices.
		/// Example: with rows 3 and 5 selected, the new list's rows 3 and 5 are selected, whatever
		/// elements they are.
		/// </summary>
		public async Task ReloadElements(bool activateFirstElement, bool showActivityIndicatorInsteadOfElements, bool keepScrollPosition, bool keepSelection)
		{
			if (activateFirstElement)
			{
				firstElementActivated = false;
			}
			List<int> selectedItemIds;
			if (Selecting && keepSelection && recyclerViewAdapter != null)
			{
				selectedItemIds = new List<int>();

				var selectedElements = recyclerViewAdapter.Elements;
				if (selectedElements != null)
				{
					for (int i = 0; i < selectedElements.Count; i++)
					{
						if (selectedElements[i].Selectable && selectedElements[i] is Element && ((Element)selectedElements[i]).Selected)
							selectedItemIds.Add(i);
					}
				}
			}
			else
				selectedItemIds = null;

			if (showActivityIndicatorInsteadOfElements)
			{
				if (Elements != null && Elements.Count > 0)
				{
					// Installing an empty list disposes the old elements right here, so the rows
					// that come back are always the newly fetched ones.
					SetElements(new List<IElement>(), keepScrollPosition);
				}
				ShowActivityIndicator();
			}
			var elements = await GetElements();
			if (!disposed)
			{
				if (showActivityIndicatorInsteadOfElements)
					HideActivityIndicator();
				SetElements(elements, keepScrollPosition);
				if (keepSelection && selectedItemIds != null && selectedItemIds.Count > 0 && recyclerViewAdapter != null)
				{
					var elementsInList = recyclerViewAdapter.Elements;
					if (elementsInList != null)
					{
						for (int i = 0; i < elementsInList.Count; i++)
						{
							try
							{
								// Sets the field, not the Selected property, for each index;
								// SelectedElementsChanged is raised once after the loop.
								if (selectedItemIds.Contains(i) && elementsInList[i].Selectable && elementsInList[i] is Element)
									((Element)elementsInList[i]).selected = true;
							}
							catch (System.Exception)
							{
							}
						}
					}

					InvokeSelectedElementsChanged();
				}
				if (activateFirstElement)
				{
					ActivateFirstElement();
					App.RunOnUIThreadDelayed(() => { firstElementActivated = true; }, 1000);
				}
			}
			else
			{
				// The list was disposed during the fetch, so the new elements are disposed instead
				// of shown.
				if (elements != null && elements.Count > 0)
				{
					foreach (var element in elements)
					{
						if (typeof(System.IDisposable).IsAssignableFrom(element.GetType()))
							((System.IDisposable)element).Dispose();
					}
				}
			}
		}
		#endregion ElementList

		#region Elements

		[EditorBrowsable(EditorBrowsableState.Never)]
		public Android.Views.View GetView(IElement element)
		{
			return GetView(element, false);
		}

		/// <summary>
		/// Elements with a persistent view return it even when their row is off screen; all others
		/// return the bound row view, or null when no holder is bound at their position.
		/// </summary>
		internal Android.Views.View GetView(IElement element, bool forceAdapterGetView)
		{
			if (typeof(IElementWithPersistentView).IsAssignableFrom(element.GetType()))
			{
				return ((IElementWithPersistentView)element).GetView();
			}
			else
			{
				RecyclerView.ViewHolder viewHolder = this.recyclerView.FindViewHolderForAdapterPosition(recyclerViewAdapter.GetElementPosition(element));
				if (viewHolder != null)
					return viewHolder.ItemView;
			}
			return null;
		}

		#endregion Elements

		#region PullToRefresh

		private bool disablePullToRefreshWhileSelecting = true;
		private bool pullToRefresh = true;

		public bool DisablePullToRefreshWhileSelecting
		{
			get
			{
				return disablePullToRefreshWhileSelecting;
			}
			set
			{
				disablePullToRefreshWhileSelecting = value;
			}
		}

		/// <summary>
		/// The setter enables or disables the refresh layout at once. Selection mode and fast
		/// scrolling switch it off for a while and restore it from this value.
		/// </summary>
		public bool PullToRefresh
		{
			get
			{
				return pullToRefresh;
			}
			set
			{
				pullToRefresh = value;
				swipeRefreshLayout.Enabled = pullToRefresh;
			}
		}

		#endregion PullToRefresh

		/// <summary>
		/// Marks the list disposed at once, then tears it down on the UI thread: indicator,
		/// pull-to-refresh, search bar, listener, decoration, recycler view, adapter and every
		/// element with its view link. base.Dispose is called after that work has been posted, and
		/// any exception is reported with the step marker instead of being rethrown.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			string stelle = "0";
			try
			{
				stelle = "2";
				if (disposed)
				{
					stelle = "2a*";
					return;
				}
				stelle = "3";
				disposed = true;
				stelle = "4";
				App.RunOnUIThread(() =>
				{
					stelle = "4b";
					HideActivityIndicator();
					stelle = "4c";
					PullToRefresh = false;
					stelle = "4d";
					// Turning the search bar off disposes its element and rebuilds the flat list
					// while the adapter still exists.
					ShowSearchBar = false;
					stelle = "4f";
					if (recyclerViewScrollListener != null)
					{
						recyclerView.RemoveOnScrollListener(recyclerViewScrollListener);
						recyclerViewScrollListener.Dispose();
						recyclerViewScrollListener = null;
					}
					stelle = "4g";
					if (pinnedHeaderItemDecoration != null)
					{
						recyclerView.RemoveItemDecoration(pinnedHeaderItemDecoration);
						pinnedHeaderItemDecoration.Dispose();
						pinnedHeaderItemDecoration = null;
					}
					stelle = "4h";
					if (IndexOfChild(recyclerView) != -1)
					{
						stelle = "4h1";
						RemoveView(recyclerView);
					}
					stelle = "4i";
					var adapter = recyclerView.GetAdapter();
					stelle = "4j";
					if (adapter != null)
					{
						stelle = "4j1";
						recyclerView.SetAdapter(null);
						stelle = "4j2";
						adapter.Dispose();
					}
					stelle = "4k";
					if (elements != null && elements.Count > 0)
					{
						stelle = "4k1";
						foreach (var element in elements)
						{
							if (typeof(System.IDisposable).IsAssignableFrom(element.GetType()))
								((System.IDisposable)element).Dispose();
							// Breaks the two-way link between the element and its ElementView that
							// ViewHolder.BindElement set up.
							if (element is Element && ((Element)element).currentView != null)
							{
								((Element)element).currentView.element = null;
								((Element)element).currentView = null;
							}
						}
					}
					stelle = "4l";
					elements = null;
				});
				stelle = "5";
				base.Dispose(disposing);
			}
			catch (System.Exception ex)
			{
				Crashes.TrackError(ex, new Dictionary<string, string>() { { "stelle", stelle } });
			}
		}

		/// <summary>
		/// Pull-to-refresh is off while the fast-scroll thumb is dragged, so a downward drag on the
		/// thumb does not start a refresh; OnFastScrollStop restores it from PullToRefresh.
		/// </summary>
		void FastScrollRecyclerView.IOnFastScrollStateChangeListener.OnFastScrollStart()
		{
			swipeRefreshLayout.Enabled = false;
		}

		void FastScrollRecyclerView.IOnFastScrollStateChangeListener.OnFastScrollStop()
		{
			swipeRefreshLayout.Enabled = PullToRefresh;
		}
	}
}
