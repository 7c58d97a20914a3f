/*
 * Adds the search bar, filtering, expansion and keyboard tracking to the list. The search bar is a
 * persistent-view element that UpdateCurrentElements places at row 0 while ShowSearchBar is on;
 * its SearchView sends typed or submitted text to the virtual Search, which filters the adapter.
 * OnLayout estimates the soft keyboard from the gap between display height and view height, and a
 * nested element supplies the spinner row shown while more pages exist.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Java.Lang;

using AndroidSearchView = Android.Support.V7.Widget.SearchView;

namespace ZENREREX.Core.UI
{
	public partial class ElementList
	{
		private string searchBarPlaceHolder = null;
		private SearchBarElement searchBarElement = null;
		private bool searchOnlyOnSearchButtonClicked = false;

		/// <summary>
		/// A null value falls back to Localization.Filter; a change is pushed to the existing
		/// search bar right away.
		/// </summary>
		public string SearchBarPlaceHolder
		{
			get
			{
				if (searchBarPlaceHolder == null)
					return Localization.Filter;
				else
					return searchBarPlaceHolder;
			}
			set
			{
				if (SearchBarPlaceHolder != value)
				{
					searchBarPlaceHolder = value;
					if (searchBarElement != null)
					{
						searchBarElement.PlaceHolder = SearchBarPlaceHolder;
					}
				}
			}
		}

		private bool showSearchBar = true;

		/// <summary>
		/// Creating or disposing the search bar element rebuilds the flat list when an adapter
		/// exists; setting the same state again leaves the element as it is.
		/// </summary>
		public bool ShowSearchBar
		{
			get
			{
				return showSearchBar;
			}
			set
			{
				showSearchBar = value;
				if (showSearchBar)
				{
					if (searchBarElement == null)
					{
						searchBarElement = new SearchBarElement();
						searchBarElement.elementList = this;
						if (recyclerViewAdapter != null)
							recyclerViewAdapter.UpdateCurrentElements();
					}
				}
				else
				{
					if (searchBarElement != null)
					{
						searchBarElement.Dispose();
						searchBarElement = null;
						if (recyclerViewAdapter != null)
							recyclerViewAdapter.UpdateCurrentElements();
					}
				}
			}
		}

		/// <summary>
		/// When true, typing does not filter; only submitting the query does.
		/// </summary>
		public bool SearchOnlyOnSearchButtonClicked
        {
			get
            {
				return searchOnlyOnSearchButtonClicked;
            }
			set
            {
				searchOnlyOnSearchButtonClicked = value;
            }
        }

		private bool clearSearchTextOnCancelButtonClicked = true;

		public bool ClearSearchTextOnCancelButtonClicked
		{
			get
			{
				return clearSearchTextOnCancelButtonClicked;
			}
			set
			{
				clearSearchTextOnCancelButtonClicked = value;
			}
		}

		/// <summary>
		/// Makes ActivateFirstElement scroll to row 1, which leaves the search bar just above the
		/// top.
		/// </summary>
		private bool autoHideSearchBar = true;

		public bool AutoHideSearchBar
		{
			get
			{
				return autoHideSearchBar;
			}
			set
			{
				autoHideSearchBar = value;
			}
		}

		/// <summary>
		/// Scrolls to the top so the search bar row gets bound, then focuses it 100 ms later unless
		/// the list was disposed.
		/// </summary>
		public void BeginSearch()
		{
			if (!showSearchBar)
				return;

			recyclerView.ScrollToPosition(0);
			App.RunOnUIThreadDelayed(() =>
			{
				if (disposed)
					return;
				if (searchBarElement == null)
					return;
				FocusElement(searchBarElement);
			}, 100);
		}

		public void EndSearch()
		{
			if (!showSearchBar)
				return;

			if (disposed)
				return;
			if (searchBarElement == null)
				return;
			if (FocusedElement == searchBarElement)
				UnfocusElement(searchBarElement);
		}

		protected virtual void Search(string searchString)
		{
			Filter(searchString);
		}

		/// <summary>
		/// Needs an adapter, so a list has to have been set at least once.
		/// </summary>
		public void Filter(string filterString)
		{
			recyclerViewAdapter.Filter(filterString);
			RequestLayout();
		}

		internal void SetElementExpanded(IElement element, bool expanded)
		{
			recyclerViewAdapter.SetElementExpanded(element, expanded);
			OnElementExpanded(element, expanded);
		}

		protected virtual void OnElementExpanded(IElement element, bool expanded)
		{

		}

		/// <summary>
		/// Rows are rebound only when the screen width changes, as on rotation.
		/// </summary>
		protected override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);

			int width = (int)Device.Screen.WidthInCurrentOrientation;
			if (width != lastWidth)
			{
				lastWidth = width;
				RefreshElements();
			}
		}

		private bool keyboardVisible = false;

		public bool KeyboardVisible
		{
			get
			{
				return keyboardVisible;
			}
		}

		public Height KeyboardHeight
		{
			get
			{
				return keyboardHeight;
			}
		}

		/// <summary>
		/// Treats the keyboard as open when the display is taller than this view by more than
		/// DipToPixels(128) times ScaleFactor. Example: a 2000 px display with a view 1200 px high
		/// gives an 800 px gap. keyboardHeight keeps its last value after the keyboard closes.
		/// </summary>
		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			using (var windowManager = Android.App.Application.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>())
			{
				using (var metrics = new DisplayMetrics())
				{
					windowManager.DefaultDisplay.GetMetrics(metrics);

					int heightDiff = metrics.HeightPixels - (bottom - top);
					if (heightDiff > Graphics.DipToPixels(128) * Graphics.ScaleFactor)
					{
						keyboardVisible = true;
						keyboardHeight = heightDiff;
					}
					else
						keyboardVisible = false;
				}
			}

			base.OnLayout(changed, left, top, right, bottom);
		}

		/// <summary>
		/// The non-clickable row with a centered 24 dp spinner that UpdateCurrentElements appends
		/// while HasMoreElements is true and no filter is set.
		/// </summary>
		protected class LoadingMoreElement : Element
		{
			public LoadingMoreElement()
			{
				Clickable = false;
			}
			public override System.Type ViewType
			{
				get
				{
					return typeof(LoadingMoreElementView);
				}
			}

			public override ElementView GetView()
			{
				return new LoadingMoreElementView(Context, this);
			}

			protected class LoadingMoreElementView : ElementView
			{
				protected RelativeLayout layout2;
				protected ProgressBar progressBar;

				public LoadingMoreElementView(Context context, LoadingMoreElement element) : base(context, element)
				{
					layout2 = new RelativeLayout(context);
					layout1.AddView(layout2, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
					progressBar = new ProgressBar(context);
					RelativeLayout.LayoutParams progressBarLayoutParams = new RelativeLayout.LayoutParams(Graphics.DipToPixels(24), Graphics.DipToPixels(24));
					progressBarLayoutParams.AddRule(LayoutRules.CenterVertical);
					layout2.SetGravity(GravityFlags.Center);
					progressBar.LayoutParameters = progressBarLayoutParams;
					layout2.AddView(progressBar);
				}

				public RelativeLayout Layout2
				{
					get
					{
						return layout2;
					}
				}

				public ProgressBar ProgressBar
				{
					get
					{
						return progressBar;
					}
				}
			}
		}

		/// <summary>
		/// Its UniqueId is the type name, so it keeps one stable item id. GetView returns one
		/// cached view each time, which OnBindViewHolder swaps into whichever holder binds this
		/// row.
		/// </summary>
		protected class SearchBarElement : Element, IFocusableElement, IElementWithPersistentView
		{
			public SearchBarElement() : base()
			{
				Clickable = false;
			}

			public override object UniqueId => GetType().FullName;

			private string placeHolder;

			public string PlaceHolder
			{
				get { return placeHolder; }
				set
				{
					if (placeHolder != value)
					{
						placeHolder = value;
						var view = GetView();
						if (view is SearchBarElementView)
							((SearchBarElementView)view).SearchView.QueryHint = placeHolder;
					}
				}
			}

			public override System.Type ViewType
			{
				get
				{
					return typeof(SearchBarElementView);
				}
			}

			private SearchBarElementView view;

			public override ElementView GetView()
			{
				if (view == null)
					view = new SearchBarElementView(Context, this);
				return view;
			}

			public bool CanFocus
			{
				get
				{
					return true;
				}
			}

			public void Focus()
			{
				var view = GetView();
				if (view is SearchBarElementView)
				{
					((SearchBarElementView)view).SearchView.RequestFocus();
					Device.ShowKeyboard(((SearchBarElementView)view).SearchView.FindFocus());
				}
			}

			public void Focused()
			{

			}

			protected class SearchBarElementView : ElementView, IElementViewWithEditableView
			{
				protected AndroidSearchView searchView;

				public SearchBarElementView(Context context, SearchBarElement element) : base(context, element)
				{
					searchView = new AndroidSearchView(context);

					searchView.QueryHint = element.PlaceHolder;

					searchView.SetIconifiedByDefault(false);

					// Looks up the appcompat search_plate id by reflection and makes that child of
					// the SearchView transparent.
					Class klass = Class.ForName("android.support.v7.appcompat.R$id");
					int num = (int)klass.GetField("search_plate").Get(klass);

					searchView.FindViewById(num).SetBackgroundColor(Android.Graphics.Color.Transparent);

					searchView.FocusChange += (sender, e) =>
					{
						if (e.HasFocus)
						{
							Device.ShowKeyboard(searchView);
						}
						else
						{
							Device.HideKeyboard(searchView);
						}
					};
					// Unless SearchOnlyOnSearchButtonClicked is set, each text change filters at
					// once, then focuses the bar again both immediately and on a later UI pass.
					searchView.QueryTextChange += delegate (object sender, AndroidSearchView.QueryTextChangeEventArgs e)
					{
						if (!element.elementList.SearchOnlyOnSearchButtonClicked)
						{
							element.elementList.Search(e.NewText);
							element.elementList.FocusElement(element);
							App.RunOnUIThreadDelayed(() =>
							{
								element.elementList.FocusElement(element);
							});
						}
					};
					searchView.QueryTextSubmit += (sender, e) =>
					{
						element.elementList.Search(e.Query);
					};

					LinearLayout.LayoutParams searchViewLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
					searchViewLayoutParams.SetMargins(0, 0, 0, 0);
					// Negative horizontal padding of 24 dp pulls the SearchView out to the row
					// edges; the vertical padding is the element's VerticalSpacing.
					searchView.SetPadding(-Graphics.DipToPixels(24), (int)element.VerticalSpacing, -Graphics.DipToPixels(24), (int)element.VerticalSpacing);
					searchView.LayoutParameters = searchViewLayoutParams;

					layout1.AddView(searchView);

					var dividerView = new FrameLayout(base.Context);
					dividerView.SetBackgroundColor(Element.ColorDivider);
					layout1.AddView(dividerView, ViewGroup.LayoutParams.MatchParent, Graphics.DipToPixels(1));
				}

				public AndroidSearchView SearchView
				{
					get
					{
						return searchView;
					}
				}

				Android.Views.View IElementViewWithEditableView.EditableView
				{
					get
					{
						return searchView;
					}
				}
			}
		}
	}
}
