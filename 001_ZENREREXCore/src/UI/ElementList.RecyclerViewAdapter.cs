/*
 * Supplies the list's nested RecyclerView parts: the adapter that turns sectioned element data
 * into a flat row list, the scroll listener that drives paging and the Scrolled event, and an item
 * decoration that draws a pinned section header. The adapter keeps all data in a Dictionary from
 * Section to its rows, whose enumeration order the code treats as section order.
 * UpdateCurrentElements filters that data by expansion and search text, adds the search bar and
 * loading rows, and flattens it into currentElementsFlat and a position map that every
 * position-based call reads. View types are assigned per runtime element type, each row's view
 * comes from an element's own GetView, and the decoration reads the adapter through
 * IPinnedHeaderAdapter and binds its own copy of the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZENREREX.Core.UI.FastScrollRecyclerView;

using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using Microsoft.AppCenter.Crashes;

namespace ZENREREX.Core.UI
{
	public partial class ElementList
	{
		/// <summary>
		/// direction is 1 when dy is positive and -1 otherwise, including a dy of 0.
		/// </summary>
		public delegate void ScrolledEventHandler(int direction);
		public event ScrolledEventHandler Scrolled;

		public enum ScrollToElementPositions
		{
			Top, Middle, Bottom
		}

		/// <summary>
		/// Draws a copy of the nearest section header at the top of the list. OnDraw clips the rows
		/// below the header and leaves the canvas saved; OnDrawOver restores it and draws the
		/// header, so the two calls work as a pair.
		/// </summary>
		protected class PinnedHeaderItemDecoration : global::Android.Support.V7.Widget.RecyclerView.ItemDecoration
		{
			public interface IPinnedHeaderAdapter
			{
				bool IsPinnedItem(int position);
			}

			// The adapter has to implement IPinnedHeaderAdapter, it is cached here
			private global::Android.Support.V7.Widget.RecyclerView.Adapter mAdapter;

			// Pinned header view and its position
			private Android.Views.View mPinnedHeaderView;
			/// <summary>
			/// -1 means no header is bound; CreatePinnedHeader rebinds only when the wanted
			/// position differs from this one.
			/// </summary>
			private int mHeaderPosition = -1;
			/// <summary>
			/// Top offset of the pinned header; it goes negative while the next header pushes it
			/// up.
			/// </summary>
			private int mPinnedHeaderTop;
			private global::Android.Graphics.Rect mClipBounds; // Cached object

			public override void OnDraw(global::Android.Graphics.Canvas c, global::Android.Support.V7.Widget.RecyclerView parent, global::Android.Support.V7.Widget.RecyclerView.State state)
			{
				// Binds the header of the section that holds the first visible row.
				CreatePinnedHeader(parent, -1);

				if (mPinnedHeaderView == null)
				{
					return;
				}
				// The header was laid out at (0, 0), so this equals its height.
				int pinnedHeaderHeight = mPinnedHeaderView.Top + mPinnedHeaderView.Height;
				// Find the first view under the pinned header view, which is at (bottom middle of pinned view, + 1)
				Android.Views.View firstChildView = parent.FindChildViewUnder(c.Width / 2, pinnedHeaderHeight + 1);
				int firstVisiblePosition = parent.GetChildAdapterPosition(firstChildView);
				// Example: a header 48 px high with the next header row's top at 30 px gives
				// mPinnedHeaderTop = 30 - 48 = -18, sliding the pinned header 18 px up.
				if (firstVisiblePosition != -1 && ((IPinnedHeaderAdapter)mAdapter).IsPinnedItem(firstVisiblePosition))
				{
					// The next pinned item pushes the current header up
					mPinnedHeaderTop = firstChildView.Top - mPinnedHeaderView.Height;
				}
				else
				{
					mPinnedHeaderTop = 0;
				}
				int lastHeaderPosition = -1;
				// Finds where the bound header sits now; a disposed header element gives -1 and
				// forces a rebind.
				if (mAdapter is RecyclerViewAdapter && mPinnedHeaderView is Element.ElementView)
				{
					try
					{
						lastHeaderPosition = ((RecyclerViewAdapter)mAdapter).GetElementPosition(((Element.ElementView)mPinnedHeaderView).element);
					}
					catch (System.ObjectDisposedException ex)
					{
						string name = ex.ObjectName;
						lastHeaderPosition = -1;
						mHeaderPosition = -1;
					}
				}
				else
					lastHeaderPosition = -1;

				int findHeaderPosition = FindPinnedHeaderPosition(firstVisiblePosition);
				// Rebinds when no row is under the header, or when that row is not a header itself
				// and the nearest header above it is not the one bound.
				if (firstVisiblePosition == -1 || (!((IPinnedHeaderAdapter)mAdapter).IsPinnedItem(firstVisiblePosition) && findHeaderPosition != lastHeaderPosition))
				{
					CreatePinnedHeader(parent, findHeaderPosition);
				}

				// Cut off the bottom part of drawing area, draw the current header view this way
				c.Save();
				// Sets the clip top to the header's bottom edge, so rows do not draw under it; the
				// canvas stays saved until OnDrawOver restores it.
				mClipBounds = c.ClipBounds;
				mClipBounds.Top = mPinnedHeaderTop + mPinnedHeaderView.Height;
				c.ClipRect(mClipBounds);
			}

			public override void OnDrawOver(global::Android.Graphics.Canvas c, global::Android.Support.V7.Widget.RecyclerView parent, global::Android.Support.V7.Widget.RecyclerView.State state)
			{
				if (mPinnedHeaderView != null)
				{
					// Restore canvas after drawing
					c.Restore();
					// Make the paint area above the pinned header
					c.Save();
					// Clips from the top of the list again so the header can draw in its strip.
					mClipBounds.Top = 0;
					c.ClipRect(mClipBounds);

					// Moves the header by the push-up offset plus 1 dp before drawing it.
					c.Translate(0, mPinnedHeaderTop + Graphics.DipToPixels(1));
					mPinnedHeaderView.Draw(c);

					c.Restore();
				}
			}

			// Create pinned header view by doing the view holder trick
			private void CreatePinnedHeader(global::Android.Support.V7.Widget.RecyclerView parent, int forceHeaderPosition)
			{
				// Works only with a LinearLayoutManager. A forceHeaderPosition of -1 means use the
				// header above the first visible row.
				CheckCache(parent);

				global::Android.Support.V7.Widget.LinearLayoutManager layoutManager;
				global::Android.Support.V7.Widget.RecyclerView.LayoutManager layoutManager1 = parent.GetLayoutManager();
				if (layoutManager1 is global::Android.Support.V7.Widget.LinearLayoutManager)
				{
					layoutManager = (global::Android.Support.V7.Widget.LinearLayoutManager)layoutManager1;
				}
				else
					return;
				// Get first visible item position
				int firstVisibleItemPosition = layoutManager.FindFirstVisibleItemPosition();
				// Get the pinnedheader position from a visible item
				int headerPosition = FindPinnedHeaderPosition(firstVisibleItemPosition);
				if (forceHeaderPosition != -1)
				{
					headerPosition = forceHeaderPosition;
				}
				// Creates and binds a new view holder from the adapter for the header. That view
				// is not attached to the RecyclerView, so it is measured and laid out by hand
				// below.
				if (headerPosition >= 0 && mHeaderPosition != headerPosition)
				{
					mHeaderPosition = headerPosition;
					// Bind the data
					int headerViewType = mAdapter.GetItemViewType(headerPosition);
					global::Android.Support.V7.Widget.RecyclerView.ViewHolder headerViewHolder = mAdapter.CreateViewHolder(parent, headerViewType);
					mAdapter.BindViewHolder(headerViewHolder, headerPosition);
					mPinnedHeaderView = headerViewHolder.ItemView;

					// If pined header view has layoutParam, we use it; else, we build one.
					global::Android.Views.ViewGroup.LayoutParams layoutParams = mPinnedHeaderView.LayoutParameters;
					if (layoutParams == null)
					{
						layoutParams = new global::Android.Views.ViewGroup.LayoutParams(global::Android.Views.ViewGroup.LayoutParams.MatchParent, global::Android.Views.ViewGroup.LayoutParams.WrapContent);
						mPinnedHeaderView.LayoutParameters = layoutParams;
					}

					// The header is never measured higher than the parent
					MeasureSpecMode ehMode = Android.Views.View.MeasureSpec.GetMode(layoutParams.Height);
					int ehSize = Android.Views.View.MeasureSpec.GetSize(layoutParams.Height);

					if (ehMode == MeasureSpecMode.Unspecified)
					{
						ehMode = MeasureSpecMode.Exactly;
					}

					int height = (parent.Height - parent.PaddingTop - parent.PaddingBottom);
					if (ehSize > height)
					{
						ehSize = height;
					}

					// The width is exactly the parent's width minus its horizontal padding.
					int widthSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec(parent.Width - parent.PaddingLeft - parent.PaddingRight, MeasureSpecMode.Exactly);
					int heightSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec(ehSize, ehMode);
					// These methods should be called before measuring
					mPinnedHeaderView.Measure(widthSpec, heightSpec);
					mPinnedHeaderView.Layout(0, 0, mPinnedHeaderView.MeasuredWidth, mPinnedHeaderView.MeasuredHeight);
				}
			}

			// Searches backwards from the given position for the nearest pinned item
			private int FindPinnedHeaderPosition(int fromPosition)
			{
				// Walks back from fromPosition to the nearest pinned row. Example: headers at 0
				// and 5 with fromPosition 7 return 5. A fromPosition of -1, or no header above,
				// gives -1.
				if (mAdapter == null || fromPosition > mAdapter.ItemCount)
				{
					return -1;
				}
				for (int adapterPos = fromPosition; adapterPos >= 0; adapterPos--)
				{
					if (((IPinnedHeaderAdapter)mAdapter).IsPinnedItem(adapterPos))
					{
						return adapterPos;
					}
				}

				return -1;
			}

			// Caches the adapter of the RecyclerView if it implements IPinnedHeaderAdapter
			private void CheckCache(global::Android.Support.V7.Widget.RecyclerView parent)
			{
				// Compares the adapter on every draw. When it changed, the bound header is
				// dropped, and an adapter without IPinnedHeaderAdapter leaves mAdapter null, so no
				// header is drawn.
				global::Android.Support.V7.Widget.RecyclerView.Adapter adapter = parent.GetAdapter();
				if (mAdapter != adapter)
				{
					DisableCache();
					if (adapter != null && typeof(PinnedHeaderItemDecoration.IPinnedHeaderAdapter).IsAssignableFrom(adapter.GetType()))
					{
						mAdapter = adapter;
					}
					else
					{
						mAdapter = null;
					}
				}
			}

			// Remove the pinned header view's state
			private void DisableCache()
			{
				mPinnedHeaderView = null;
				mHeaderPosition = -1;
			}
		}


		protected class RecyclerViewScrollListener : RecyclerView.OnScrollListener
		{
			private ElementList elementList;
			/// <summary>
			/// Item count when paging last started; paging starts again only after the count has
			/// changed. Example: the end is reached with 40 rows, and the next start needs a count
			/// other than 40.
			/// </summary>
			private int lastTotalItemCount = -1;

			public RecyclerViewScrollListener(ElementList elementList)
			{
				this.elementList = elementList;
			}

			/// <summary>
			/// Being async void, the page load it awaits does not hold up the RecyclerView's scroll
			/// dispatch.
			/// </summary>
			public override async void OnScrolled(RecyclerView recyclerView, int dx, int dy)
			{
				// Scrolled is suppressed until firstElementActivated is set, one second after a
				// load.
				if (elementList.Scrolled != null && elementList.firstElementActivated)
				{
					int direction = (dy > 0) ? 1 : -1;
					elementList.Scrolled(direction);
				}

				if (elementList.recyclerViewAdapter == null)
					return;
				int currentTotalItemCount = elementList.recyclerViewAdapter.ItemCount;
				if (lastTotalItemCount == currentTotalItemCount)
					return;
				// No paging while a filter is active; UpdateCurrentElements also leaves out the
				// loading row then.
				if (elementList.recyclerViewAdapter.filterString != null && elementList.recyclerViewAdapter.filterString.Length > 0)
					return;

				LinearLayoutManager currentLayoutManager = (LinearLayoutManager)elementList.recyclerView.GetLayoutManager();
				currentLayoutManager.FindFirstVisibleItemPosition();
				// Starts paging when the last visible row is the last row. Example: 40 rows with
				// the last visible index 39 gives 39 + 1 >= 40.
				if ((currentLayoutManager.FindLastVisibleItemPosition() + 1) >= currentTotalItemCount)
				{
					lastTotalItemCount = currentTotalItemCount;
					if (elementList.HasMoreElements)
					{
						OverScrollMode oldOverScrollMode = recyclerView.OverScrollMode;
						// The over-scroll glow is off while the page loads and is restored
						// afterwards, even if the load throws.
						recyclerView.OverScrollMode = OverScrollMode.Never;
						try
						{
							await elementList.LoadMoreElements();
						}
						finally
						{
							recyclerView.OverScrollMode = oldOverScrollMode;
						}
					}
				}
			}

			/// <summary>
			/// When a drag starts and HideKeyboardWhenScrolling is set, focus is dropped and the
			/// keyboard hidden.
			/// </summary>
			public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
			{
				base.OnScrollStateChanged(recyclerView, newState);
				if (newState == RecyclerView.ScrollStateDragging && elementList.HideKeyboardWhenScrolling)
				{
					elementList.UnfocusElement();
					Device.HideKeyboard(recyclerView);
				}
			}
		}

		public class RecyclerViewAdapter : RecyclerView.Adapter, PinnedHeaderItemDecoration.IPinnedHeaderAdapter, FastScrollRecyclerView.FastScrollRecyclerView.ISectionedAdapter, FastScrollRecyclerView.FastScrollRecyclerView.IMeasurableAdapter
		{
			private ElementList elementList;

			/// <summary>
			/// All data by section, in insertion order, including rows hidden by a collapsed parent
			/// or a filter.
			/// </summary>
			private Dictionary<Section, List<IElement>> elements;

			/// <summary>
			/// Maps a full type name to a view type id. Ids are the count at first sight (0, 1, 2,
			/// ...) and survive the Elements setter.
			/// </summary>
			private Dictionary<string, int> viewTypes;

			/// <summary>
			/// The shown subset built by UpdateCurrentElements, plus dummy sections for the search
			/// bar and the loading row.
			/// </summary>
			private Dictionary<Section, List<IElement>> currentElements;

			/// <summary>
			/// Sections are keyed by reference. Dummy sections hold the search bar, the loading
			/// row, or rows added before any level-0 header.
			/// </summary>
			protected class Section
			{
				public bool IsDummySection { get; set; }
				public HeaderElement Element { get; set; }
				/// <summary>
				/// Only sections whose header has a non-empty Index contribute fast-scroll labels.
				/// </summary>
				public bool HasIndex => Element != null && Element.Index != null && Element.Index.Length > 0;
			}
			/// <summary>
			/// SectionNr counts only non-dummy sections and is -1 for rows before the first;
			/// GetSectionName reads it.
			/// </summary>
			protected class FlatElement
			{
				public IElement Element { get; set; }
				public Section Section { get; set; }
				public int SectionNr { get; set; }
			}

			private List<FlatElement> currentElementsFlat; // For better performance when accessing the elements by ther indices
			/// <summary>
			/// Maps an element to its flat position. For a duplicate element the first position
			/// wins, because later Add calls throw and are ignored.
			/// </summary>
			private Dictionary<IElement, int> currentElementsPositions;

			/// <summary>
			/// Each UniqueId gets the next number on first request and keeps it for the adapter's
			/// lifetime.
			/// </summary>
			private long maxItemId = -1;
			Dictionary<object, long> itemIds = new Dictionary<object, long>();

			public RecyclerViewAdapter(ElementList elementList, List<IElement> elements)
			{
				// Stable ids let the RecyclerView match rows across NotifyDataSetChanged by
				// UniqueId.
				HasStableIds = true;

				this.elementList = elementList;
				this.Elements = elements;
			}

			protected override void Dispose(bool disposing)
			{
				this.elements = null;
				this.currentElements = null;
				this.currentElementsFlat = null;
				this.currentElementsPositions = null;
				this.filterString = null;
				this.elementList = null;

				base.Dispose(disposing);
			}

			/// <summary>
			/// Example: the first request for id A gives 0, then B gives 1, and A again gives 0.
			/// </summary>
			public override long GetItemId(int position)
			{
				if (HasStableIds)
				{
					var id = (object)(currentElementsFlat[position].Element.UniqueId);
					long itemId;
					if (!itemIds.TryGetValue(id, out itemId))
					{
						maxItemId++;
						itemId = maxItemId;
						try
						{
							itemIds.Add(id, itemId);
						}
						catch (System.ArgumentException)
						{
						}
					}
					return itemId;
				}

				return position;
			}

			/// <summary>
			/// Remembers the last position asked for, so OnCreateViewHolder can build the view from
			/// that row's element.
			/// </summary>
			public override int GetItemViewType(int position)
			{
				var element = currentElementsFlat[position].Element;
				int viewType = viewTypes[element.GetType().FullName];

				lastPositionForGetItemViewType = position;
				lastViewTypeForGetItemViewType = viewType;

				return viewType;
			}

			int lastPositionForGetItemViewType = -1;
			int lastViewTypeForGetItemViewType = -1;

			/// <summary>
			/// Maps the view type back to a type name, then asks an element of that type for a new
			/// view: preferably the row GetItemViewType last returned, otherwise the first such
			/// element in the flat list. An unknown view type returns null.
			/// </summary>
			public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
			{
				string name = null;
				foreach (var itemName in viewTypes.Keys)
				{
					if (viewTypes[itemName] == viewType)
					{
						name = itemName;
						break;
					}
				}

				if (name == null)
					return null;

				Android.Views.View view = null;

				if (currentElementsFlat != null)
				{
					if (lastViewTypeForGetItemViewType == viewType && lastPositionForGetItemViewType >= 0 && lastPositionForGetItemViewType < currentElementsFlat.Count)
					{
						var currentElement = currentElementsFlat[lastPositionForGetItemViewType];
						var elementFromIndex = currentElement != null ? currentElement.Element : null;
						if (elementFromIndex != null && elementFromIndex.GetType().FullName == name)
							view = elementFromIndex.GetView();
					}
					if (view == null)
					{
						foreach (var item in currentElementsFlat)
						{
							if (item.Element != null && item.Element.GetType().FullName == name)
							{
								view = item.Element.GetView();
								break;
							}
						}
					}
				}

				return new ViewHolder(view);
			}

			/// <summary>
			/// Persistent-view elements swap their own view into the holder; all other elements are
			/// bound into the view the holder already carries.
			/// </summary>
			public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
			{
				if (!(holder is ViewHolder))
					return;

				var element = currentElementsFlat[position].Element;

				if (typeof(IElementWithPersistentView).IsAssignableFrom(element.GetType()) && ((ViewHolder)holder).ItemView != element.GetView())
				{
					((ViewHolder)holder).ItemView = element.GetView();
				}

				((ViewHolder)holder).BindElement(element);
			}

			/// <summary>
			/// Fast-scroll popup text: the row's SectionNr indexes the array from GetSections, and
			/// rows outside that range give an empty string.
			/// </summary>
			public string GetSectionName(int position)
			{
				int i;
				if (position >= 0 && position < currentElementsFlat.Count)
				{
					i = currentElementsFlat[position].SectionNr;
				}
				else
					i = -1;

				if (i >= 0)
				{
					var texts = GetSections();
					if (i < texts.Length)
						return texts[i];
					else
						return "";
				}
				else
					return "";
			}

			/// <summary>
			/// Two passes: the first counts indexed non-dummy sections, the second copies their
			/// Index values in order.
			/// </summary>
			string[] GetSections()
			{
				int numSections = 0;

				for (int i = 0; i < currentElements.Count; i++)
				{
					var item = currentElements.Keys.ElementAt(i);
					if (!item.IsDummySection && item.HasIndex)
						numSections++;
				}

				string[] sections = new string[numSections];
				int s = -1;
				for (int i = 0; i < currentElements.Count; i++)
				{
					var item = currentElements.Keys.ElementAt(i);
					if (!item.IsDummySection && item.HasIndex)
					{
						s++;
						sections[s] = currentElements.Keys.ElementAt(i).Element.Index;
					}
				}

				return sections;
			}

			/// <summary>
			/// The getter covers all data, including hidden and filtered entries. The setter
			/// replaces the data; a type keeps its view type, whose row views the RecyclerView
			/// hands on. An empty list is rebuilt directly; otherwise
			/// AddElements posts the rebuild to the UI thread.
			/// </summary>
			public List<IElement> Elements
			{
				get
				{
					List<IElement> unsectionedElements = new List<IElement>();

					foreach (var section in elements.Keys)
					{
						unsectionedElements.Add(section.Element);
						foreach (var element in elements[section])
						{
							unsectionedElements.Add(element);
						}
					}

					return unsectionedElements;
				}
				set
				{
					elements = new Dictionary<Section, List<IElement>>();
					viewTypes = viewTypes ?? new Dictionary<string, int>();
					if (value != null && value.Count > 0)
					{
						AddElements(value);
					}

					if (elements.Count == 0)
						UpdateCurrentElements();
				}
			}

			/// <summary>
			/// Elements whose child rows are shown; AddElements seeds it from each element's
			/// Expanded flag.
			/// </summary>
			private List<IElement> expandedElements = new List<IElement>();

			/// <summary>
			/// A change rebuilds the flat list at once; a call that repeats the current state does
			/// nothing.
			/// </summary>
			internal void SetElementExpanded(IElement element, bool expanded)
			{
				if (expanded)
				{
					if (expandedElements.Contains(element))
						return;
					expandedElements.Add(element);
				}
				else
				{
					if (!expandedElements.Contains(element))
						return;
					expandedElements.Remove(element);
				}
				UpdateCurrentElements();
			}

			/// <summary>
			/// Trimmed search text. A non-empty value hides every element that is not an
			/// IFilterableElement or whose Include rejects it, and it suppresses the loading row
			/// and paging.
			/// </summary>
			internal string filterString = "";

			public void Filter(string filterString)
			{
				filterString = Text.Trim(filterString);
				this.filterString = filterString;
				UpdateCurrentElements();
			}

			/// <summary>
			/// Rebuilds the shown rows from scratch: the search bar section first, then each data
			/// section filtered by expansion and search text, then the loading row. It then
			/// flattens them with a header row for each non-empty real section and ends with
			/// NotifyDataSetChanged; sections with no visible rows are left out together with their
			/// header.
			/// </summary>
			public void UpdateCurrentElements()
			{
				currentElements = new Dictionary<Section, List<IElement>>();

				if (elementList.ShowSearchBar)
				{
					Section dummySection = new Section();
					dummySection.IsDummySection = true;
					currentElements.Add(dummySection, new List<IElement>());
					currentElements[dummySection].Add(elementList.searchBarElement);


					var name = elementList.searchBarElement.GetType().FullName;
					if (!viewTypes.ContainsKey(name))
					{
						int viewType = viewTypes.Count;
						viewTypes.Add(name, viewType);
					}
				}

				List<IElement> currentSectionList = null;
				foreach (var section in elements.Keys)
				{
					List<IElement> elementsFromSection = elements[section];

					currentSectionList = null;

					if (elementsFromSection.Count > 0)
					{
						// activeLevel starts at the section header's level and moves with nested
						// headers; rows at that level are shown without checking their parents.
						int activeLevel = section.Element.Level;
						foreach (IElement element in elementsFromSection)
						{
							bool showElement;

							if (element.Level == 0)
							{
								showElement = true;
							}
							else if (element is HeaderElement)
							{
								showElement = true;
								activeLevel = element.Level;
							}
							else if (element.Level == activeLevel)
							{
								showElement = true;
							}
							else
							{
								// Walks up through earlier rows one level at a time; the row shows
								// only if each ancestor found, up to level 0, is in
								// expandedElements. Example: rows at levels 0, 1 and 2 with the
								// level-1 row collapsed hide the level-2 row.
								showElement = false;
								IElement parent = element;
								bool parentFound;
								do
								{
									parentFound = false;
									for (int i = elementsFromSection.IndexOf(parent); i >= 0; i--)
									{
										IElement prev = elementsFromSection[i];
										if (prev.Level == parent.Level - 1)
										{
											parentFound = true;
											parent = prev;
											if (expandedElements.Contains(parent))
											{
												showElement = true;
												break;
											}
											else
											{
												showElement = false;
												break;
											}
										}
									}
								} while ((parentFound && showElement && parent.Level != 0));
							}

							if (showElement)
							{
								if (filterString != null && filterString.Length > 0)
								{
									if (typeof(IFilterableElement).IsAssignableFrom(element.GetType()))
									{
										if (!((IFilterableElement)element).Include(filterString))
											showElement = false;
									}
									else
									{
										showElement = false;
									}
								}

								if (showElement)
								{
									if (currentSectionList == null)
									{
										// A section's list is created on its first shown row, so
										// sections with nothing to show never enter
										// currentElements.
										currentElements.TryGetValue(section, out currentSectionList);
										if (currentSectionList == null)
										{
											currentSectionList = new List<IElement>();
											currentElements.Add(section, currentSectionList);
										}
									}
									currentSectionList.Add(element);
								}
							}
						}
					}
				}

				if (elementList.HasMoreElements)
				{
					if (filterString == null || filterString.Length == 0)
					{
						Section dummySection = new Section();
						dummySection.IsDummySection = true;
						currentElements.Add(dummySection, new List<IElement>());
						LoadingMoreElement loadingMoreElement = new LoadingMoreElement();
						currentElements[dummySection].Add(loadingMoreElement);

						var name = loadingMoreElement.GetType().FullName;
						if (!viewTypes.ContainsKey(name))
						{
							int viewType = viewTypes.Count;
							viewTypes.Add(name, viewType);
						}
					}
				}

				currentElementsFlat = new List<FlatElement>();
				currentElementsPositions = new Dictionary<IElement, int>();
				int position = -1;
				int sectionNr = -1;
				foreach (var section in currentElements.Keys)
				{
					currentSectionList = currentElements[section];
					if (currentSectionList.Count > 0)
					{
						// Real sections get their header as a row in front of their elements;
						// dummy sections do not.
						if (!section.IsDummySection)
						{
							sectionNr++;
							var element2 = section.Element;
							position++;
							currentElementsFlat.Add(new FlatElement() { Element = element2, Section = section, SectionNr = sectionNr });
							try
							{
								currentElementsPositions.Add(element2, position);
							}
							catch (System.ArgumentException)
							{

							}
						}
						for (int j = 0; j < currentSectionList.Count; j++)
						{
							var element1 = currentSectionList[j];
							position++;
							currentElementsFlat.Add(new FlatElement() { Element = element1, Section = section, SectionNr = sectionNr });
							try
							{
								currentElementsPositions.Add(element1, position);
							}
							catch (System.ArgumentException)
							{

							}
						}
					}
				}

				NotifyDataSetChanged();
			}

			public override int ItemCount
			{
				get
				{
					return currentElementsFlat.Count;
				}
			}

			public override void OnViewAttachedToWindow(Java.Lang.Object holder)
			{
				base.OnViewAttachedToWindow(holder);
			}

			public override void OnViewDetachedFromWindow(Java.Lang.Object holder)
			{
				base.OnViewDetachedFromWindow(holder);
			}

			/// <summary>
			/// Position in the current flat list; -1 for an element that is hidden, filtered out or
			/// not present.
			/// </summary>
			public int GetElementPosition(IElement element)
			{
				int result;
				if (currentElementsPositions.TryGetValue(element, out result))
				{
					return result;
				}
				return -1;
			}

			private IElement GetElementAtPosition(int position)
			{
				return currentElementsFlat[position].Element;
			}

			public IElement this[int index]
			{
				get
				{
					return currentElementsFlat[index].Element;
				}
			}

			/// <summary>
			/// Searches all data, including hidden rows and section headers.
			/// </summary>
			public bool ContainsElement(IElement element)
			{
				foreach (var section in elements.Keys)
				{
					if (section.Element == element)
						return true;
					foreach (var currentElement in elements[section])
					{
						if (currentElement == element)
							return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Searches the shown sections backwards with wrap-around: earlier rows of the same
			/// section, earlier sections, then from the last section back, and finally later rows
			/// of the same section. Only IFocusableElement rows with CanFocus count, section header
			/// rows are not searched, the element itself is never returned, and null comes back if
			/// the element is not shown.
			/// </summary>
			public IFocusableElement GetPreviousFocusableElement(IFocusableElement element)
			{
				int sectionNr = -1;
				int elementNr = -1;
				bool found = false;

				foreach (var currentSection in currentElements)
				{
					sectionNr++;
					elementNr = -1;
					foreach (var currentSectionElement in currentSection.Value)
					{
						elementNr++;
						if (currentSectionElement == element)
						{
							found = true;
							break;
						}
					}
					if (found)
						break;
				}

				if (found)
				{
					for (int j = elementNr - 1; j >= 0; j--)
					{
						if (typeof(IFocusableElement).IsAssignableFrom(currentElements[currentElements.Keys.ElementAt(sectionNr)][j].GetType()))
						{
							if (((IFocusableElement)currentElements[currentElements.Keys.ElementAt(sectionNr)][j]).CanFocus)
								return (IFocusableElement)currentElements[currentElements.Keys.ElementAt(sectionNr)][j];
						}
					}
					for (int i = sectionNr - 1; i >= 0; i--)
					{
						var currentElementsSection = currentElements[currentElements.Keys.ElementAt(i)];
						for (int j = currentElementsSection.Count - 1; j >= 0; j--)
						{
							if (typeof(IFocusableElement).IsAssignableFrom(currentElementsSection[j].GetType()))
							{
								if (((IFocusableElement)currentElementsSection[j]).CanFocus)
									return (IFocusableElement)currentElementsSection[j];
							}
						}
					}
					for (int i = currentElements.Keys.Count - 1; i > sectionNr; i--)
					{
						var currentElementsSection = currentElements[currentElements.Keys.ElementAt(i)];
						for (int j = currentElementsSection.Count - 1; j >= 0; j--)
						{
							if (typeof(IFocusableElement).IsAssignableFrom(currentElementsSection[j].GetType()))
							{
								if (((IFocusableElement)currentElementsSection[j]).CanFocus)
									return (IFocusableElement)currentElementsSection[j];
							}
						}
					}
					for (int j = currentElements[currentElements.Keys.ElementAt(sectionNr)].Count - 1; j > elementNr; j--)
					{
						if (typeof(IFocusableElement).IsAssignableFrom(currentElements[currentElements.Keys.ElementAt(sectionNr)][j].GetType()))
						{
							if (((IFocusableElement)currentElements[currentElements.Keys.ElementAt(sectionNr)][j]).CanFocus)
								return (IFocusableElement)currentElements[currentElements.Keys.ElementAt(sectionNr)][j];
						}
					}
				}

				return null;
			}

			/// <summary>
			/// Mirrors the previous search forwards: later rows of the same section, later
			/// sections, then from the first section on, and finally earlier rows of the same
			/// section.
			/// </summary>
			public IFocusableElement GetNextFocusableElement(IFocusableElement element)
			{
				int sectionNr = -1;
				int elementNr = -1;
				bool found = false;

				foreach (var currentSection in currentElements)
				{
					sectionNr++;
					elementNr = -1;
					foreach (var currentSectionElement in currentSection.Value)
					{
						elementNr++;
						if (currentSectionElement == element)
						{
							found = true;
							break;
						}
					}
					if (found)
						break;
				}

				if (found)
				{
					for (int j = elementNr + 1; j < currentElements[currentElements.Keys.ElementAt(sectionNr)].Count; j++)
					{
						if (typeof(IFocusableElement).IsAssignableFrom(currentElements[currentElements.Keys.ElementAt(sectionNr)][j].GetType()))
						{
							if (((IFocusableElement)currentElements[currentElements.Keys.ElementAt(sectionNr)][j]).CanFocus)
								return (IFocusableElement)currentElements[currentElements.Keys.ElementAt(sectionNr)][j];

						}
					}
					for (int i = sectionNr + 1; i < currentElements.Keys.Count; i++)
					{
						var currentElementsSection = currentElements[currentElements.Keys.ElementAt(i)];
						for (int j = 0; j < currentElementsSection.Count; j++)
						{
							if (typeof(IFocusableElement).IsAssignableFrom(currentElementsSection[j].GetType()))
							{
								if (((IFocusableElement)currentElementsSection[j]).CanFocus)
									return (IFocusableElement)currentElementsSection[j];
							}
						}
					}
					for (int i = 0; i < sectionNr; i++)
					{
						var currentElementsSection = currentElements[currentElements.Keys.ElementAt(i)];
						for (int j = 0; j < currentElementsSection.Count; j++)
						{
							if (typeof(IFocusableElement).IsAssignableFrom(currentElementsSection[j].GetType()))
							{
								if (((IFocusableElement)currentElementsSection[j]).CanFocus)
									return (IFocusableElement)currentElementsSection[j];
							}
						}
					}
					for (int j = 0; j < elementNr; j++)
					{
						if (typeof(IFocusableElement).IsAssignableFrom(currentElements[currentElements.Keys.ElementAt(sectionNr)][j].GetType()))
						{
							if (((IFocusableElement)currentElements[currentElements.Keys.ElementAt(sectionNr)][j]).CanFocus)
								return (IFocusableElement)currentElements[currentElements.Keys.ElementAt(sectionNr)][j];
						}
					}
				}

				return null;
			}

			public void AddElements(List<IElement> elements)
			{
				AddElements(elements, null, false, false);
			}

			public void AddElements(List<IElement> elements, IElement addAfterElement)
			{
				AddElements(elements, addAfterElement, false, false);
			}


			/// <summary>
			/// Finds the insert point: after addAfterElement, where a match on a section header
			/// means the top of that section, or else at the end of the last section. Level-0
			/// headers open a new section after the current one; other rows are inserted in order
			/// or, with no section yet, start a dummy section. Unless called from EndUpdates, the
			/// rebuild and ElementsChanged are posted to the UI thread.
			/// </summary>
			internal void AddElements(List<IElement> elementsToAdd, IElement addAfterElement, bool loading, bool calledFromEndUpdates)
			{
				Section section = null;
				int sectionElementIndex = -1;

				if (elementsToAdd == null || elementsToAdd.Count == 0)
					return;

				if (addAfterElement == null)
				{
					// Appending: the index is the end of the last section, so the rows go there in
					// order.
					if (elements.Count > 0)
					{
						section = elements.Keys.ElementAt(elements.Count - 1);
						sectionElementIndex = elements[section].Count;
					}
				}
				else
				{
					// If addAfterElement is not found, section stays null, so plain rows start a
					// new dummy section at the end.
					foreach (var currentSection in elements.Keys)
					{
						if (currentSection.Element == addAfterElement)
						{
							section = currentSection;
							sectionElementIndex = 0;
							break;
						}
						else
						{
							int elementIndex = -1;
							foreach (var currentSectionElement in elements[currentSection])
							{
								elementIndex++;
								if (currentSectionElement == addAfterElement)
								{
									section = currentSection;
									sectionElementIndex = elementIndex + 1;
									break;
								}
							}
							if (section != null)
								break;
						}
					}
				}

				foreach (IElement element in elementsToAdd)
				{
					// Binds each element to this adapter's list.
					element.ElementList = this.elementList;

					if (element.Expanded && !expandedElements.Contains(element))
						expandedElements.Add(element);

					var name = element.GetType().FullName;

					if (!viewTypes.ContainsKey(name))
					{
						int viewType = viewTypes.Count;
						viewTypes.Add(name, viewType);

						// Persistent-view types get a recycled-view pool size of 0, so their views
						// are not held in the pool for reuse by other rows.
						if (typeof(IElementWithPersistentView).IsAssignableFrom(element.GetType()))
						{
							elementList.recyclerView.GetRecycledViewPool().SetMaxRecycledViews(viewType, 0);
						}
					}

					if (element is HeaderElement && element.Level == 0)
					{
						int positionOfCurrentSection = -1;
						bool sectionFound = false;
						if (section != null)
							foreach (var currentSection in elements.Keys)
							{
								positionOfCurrentSection++;
								if (currentSection == section)
								{
									sectionFound = true;
									break;
								}
							}

						section = new Section();
						section.IsDummySection = false;
						section.Element = (HeaderElement)element;

						// The new section is appended when there is no current section or the
						// current one is last; otherwise the dictionary is rebuilt with the new
						// section placed right after the current one.
						if (!sectionFound || positionOfCurrentSection == elements.Keys.Count - 1)
						{
							elements.Add(section, new List<IElement>());
						}
						else
						{
							var newElements = new Dictionary<Section, List<IElement>>();
							int i = -1;
							foreach (var currentSection in elements.Keys)
							{
								i++;
								if (i == positionOfCurrentSection + 1)
								{
									newElements.Add(section, new List<IElement>());
								}
								newElements.Add(currentSection, elements[currentSection]);
							}

							elements = newElements;
						}
						// -1 makes the rows that follow append to the new section.
						sectionElementIndex = -1;
					}
					else
					{
						if (section == null)
						{
							section = new Section();
							section.IsDummySection = true;
							// A placeholder header with empty text, so the dummy section has a
							// HeaderElement like any other.
							section.Element = new HeaderElement("");
							section.Element.ElementList = elementList;

							var name1 = section.Element.GetType().FullName;

							if (!viewTypes.ContainsKey(name1))
							{
								int viewType = viewTypes.Count;
								viewTypes.Add(name1, viewType);
							}
							elements.Add(section, new List<IElement>());
						}
						if (sectionElementIndex >= 0)
						{
							elements[section].Insert(sectionElementIndex, element);
							sectionElementIndex++;
						}
						else
						{
							elements[section].Add(element);
						}
					}
				}

				if (!calledFromEndUpdates)
				{
					App.RunOnUIThread(() =>
					{
						UpdateImageLabelWithTextEditElementTextWidths();

						UpdateCurrentElements();
						if (!loading)
							elementList.InvokeElementsChanged();
					});
				}
			}

			/// <summary>
			/// Gives every ImageLabelWithTextEditElement and ImageLabelWithSwitchElement the widest
			/// TextWidth among text-edit elements that show text, over all data including hidden
			/// rows; when none shows text the width is zero.
			/// </summary>
			internal void UpdateImageLabelWithTextEditElementTextWidths()
			{
				var effectiveTextWidth = ZENREREX.Core.UI.Width.Zero;
				foreach (var group in elements.Keys)
				{
					foreach (var element in elements[group])
					{
						if (element is ImageLabelWithTextEditElement && ((ImageLabelWithTextEditElement)element).ShowText)
						{
							var textWidth = ((ImageLabelWithTextEditElement)element).TextWidth;
							if (textWidth > effectiveTextWidth)
								effectiveTextWidth = textWidth;
						}
					}
				}
				foreach (var group in elements.Keys)
				{
					foreach (var element in elements[group])
					{
						if (element is ImageLabelWithTextEditElement)
							((ImageLabelWithTextEditElement)element).EffectiveTextWidth = effectiveTextWidth;

						if (element is ImageLabelWithSwitchElement)
							((ImageLabelWithSwitchElement)element).EffectiveTextWidth = effectiveTextWidth;
					}
				}
			}

			public bool RemoveElement(IElement element)
			{
				return RemoveElement(element, false);
			}

			/// <summary>
			/// Removes every occurrence from the rows of all sections and reports whether any was
			/// found; section headers are not matched. A section emptied this way stays in the data
			/// but shows nothing, since UpdateCurrentElements skips sections without visible rows.
			/// </summary>
			internal bool RemoveElement(IElement element, bool calledFromEndUpdates)
			{
				if (elements == null || elements.Count == 0)
					return false;

				bool result = false;
				List<Section> removedSections = new List<Section>();

				foreach (var section in elements.Keys)
				{
					List<IElement> elementsToRemove = new List<IElement>();

					foreach (var currentElement in elements[section])
					{
						if (currentElement == element)
						{
							elementsToRemove.Add(currentElement);
						}
					}

					foreach (var elementToRemove in elementsToRemove)
					{
						elements[section].Remove(elementToRemove);
						result = true;
					}

					if (elementsToRemove.Count > 0 && elements[section].Count == 0)
					{
						removedSections.Add(section);
					}
				}

				if (result && !calledFromEndUpdates)
				{
					App.RunOnUIThread(() =>
					{
						UpdateCurrentElements();
						elementList.InvokeElementsChanged();
					});
				}

				return result;
			}

			/// <summary>
			/// Pins headers that have text, and the search bar at row 0 when a header follows it;
			/// the decoration then treats the search bar as the header above the first section.
			/// </summary>
			public bool IsPinnedItem(int position)
			{
				IElement element = currentElementsFlat[position].Element;

				if (element is HeaderElement && !string.IsNullOrEmpty(((HeaderElement)element).Text))
				{
					return true;
				}
				else if (element is SearchBarElement && position == 0 && currentElementsFlat.Count > 1 && currentElementsFlat[1].Element is HeaderElement)
				{
					return true;
				}
				return false;
			}

			/// <summary>
			/// Supplies row heights for the fast-scroll measurement: ISizableElement rows report
			/// their own height, all others Element.DefaultHeight.
			/// </summary>
			public int GetItemHeight(int position)
			{
				var element = currentElementsFlat[position].Element;
				if (element != null && typeof(ISizableElement).IsAssignableFrom(element.GetType()))
				{
					return (int)((ISizableElement)element).Height;
				}
				else
				{
					return (int)Element.DefaultHeight;
				}
			}

			/// <summary>
			/// Listens for clicks and long clicks on its row view and keeps the element bound last.
			/// </summary>
			public class ViewHolder : RecyclerView.ViewHolder, Android.Views.View.IOnClickListener, Android.Views.View.IOnLongClickListener
			{
				private IElement element;

				public ViewHolder(Android.Views.View itemView) : base(itemView)
				{
					itemView.SetOnClickListener(this);
					ItemView.SetOnLongClickListener(this);
				}

				/// <summary>
				/// Links element and ElementView in both directions, resizes ISizableElement rows
				/// whose height differs, then lets the element fill the view.
				/// </summary>
				public void BindElement(IElement element)
				{
					this.element = element;
					var localView = ItemView;

					if (element is Element && localView is Element.ElementView)
					{
						var currentElementView = (Element.ElementView)localView;

						if (((Element)element).currentView != currentElementView)
						{
							((Element)element).currentView = currentElementView;
						}

						if (currentElementView.element != (Element)element)
						{
							currentElementView.element = (Element)element;
						}
					}

					if (typeof(ISizableElement).IsAssignableFrom(element.GetType()))
					{
						Height currentViewHeight;
						if (localView is Element.ElementView)
						{
							currentViewHeight = ((Element.ElementView)localView).Height;
						}
						else if (localView.LayoutParameters != null)
						{
							currentViewHeight = localView.LayoutParameters.Height;
						}
						else
						{
							currentViewHeight = 0;
						}

						Height wantedHeight = ((ISizableElement)element).Height;
						Height dividerHeight;
						if (element is Element)
						{
							dividerHeight = ((Element)element).DividerHeight;
						}
						else
						{
							dividerHeight = 0;
						}

						// For an ElementView the check compares against wanted plus divider but
						// assigns only the wanted height; a plain view gets the sum in its layout
						// params. Example: wanted 44 with divider 1 gives a plain view height of
						// 45.
						if (currentViewHeight != wantedHeight + dividerHeight)
						{
							if (localView is Element.ElementView)
							{
								((Element.ElementView)localView).Height = wantedHeight;
							}
							else if (localView.LayoutParameters != null)
							{
								var layoutParams = localView.LayoutParameters;
								layoutParams.Height = (int)wantedHeight + (int)dividerHeight;
								localView.LayoutParameters = layoutParams;
							}
						}
					}

					if (element is Element)
						((Element)element).PopulateElementView(localView);
					else
						element.PopulateView(localView);
				}

				/// <summary>
				/// Outside selection mode, a clickable element's handler runs 250 ms later on the
				/// UI thread; in selection mode a tap toggles Selected on selectable Elements. A
				/// tap on a non-clickable element outside selection mode does nothing.
				/// </summary>
				public void OnClick(Android.Views.View v)
				{
					if (element == null)
						return;

					if (element.ElementList == null || !element.ElementList.Selecting)
					{
						if ((element is BaseElement && ((BaseElement)element).CanClick) ||
							(!(element is BaseElement) && element.Clickable))
						{
							App.RunOnUIThreadDelayed(
							async () =>
							{
								if (element is BaseElement)
								{
									await ((BaseElement)element).PerformOnClicked();
								}
								else
								{
									await element.OnClicked(new ClickedEventArgs());
								}
							}, 250);
						}
					}
					else if (element.Selectable && element is Element)
					{
						((Element)element).Selected = !((Element)element).Selected;
					}
				}

				/// <summary>
				/// Removable Elements get their own options when enabled, plus Move and Remove, and
				/// the row is removed only after Remove() returns true. IElementWithOptions
				/// elements get their options plus Move and Delete; other BaseElements use
				/// DoGetOptions and show nothing when it returns null. Returns true only when a
				/// menu is shown.
				/// </summary>
				public bool OnLongClick(Android.Views.View v)
				{
					if (element == null)
						return false;

					bool selecting = false;
					if (element.ElementList != null)
					{
						selecting = element.ElementList.Selecting;
					}
					if (element is Element && ((Element)element).CanRemove)
					{
						OptionsMenu.Options options;
						if (((Element)element).IncludeOptionsForRemovableElement)
						{
							if (typeof(IElementWithOptions).IsAssignableFrom(element.GetType()))
							{
								options = ((IElementWithOptions)element).Options;
							}
							else
							{
								options = ((Element)element).DoGetOptions();
								if (options == null)
									options = new OptionsMenu.Options();
							}
							if (typeof(IMovableElement).IsAssignableFrom(element.GetType()) && ((IMovableElement)element).CanMove && !(element is Element && ((Element)element).DisableMove))
							{
								options.Add(new OptionsMenu.Option(Localization.Move + "...", async () => { await ((IMovableElement)element).Move(); }, true, false));
							}
						}
						else
						{
							options = new OptionsMenu.Options();
						}
						options.Add(new OptionsMenu.Option(Localization.Remove + "...", async () => { if (await ((Element)element).Remove()) { if (element.ElementList != null) await element.ElementList.RemoveElementAsync(element); } }, true, true));
						OptionsMenu.Show(options, v);
						return true;
					}
					else if (typeof(IElementWithOptions).IsAssignableFrom(element.GetType()))
					{
						OptionsMenu.Options options = ((IElementWithOptions)element).Options;
						if (typeof(IMovableElement).IsAssignableFrom(element.GetType()) && ((IMovableElement)element).CanMove)
						{
							if (!(element is Element && ((Element)element).DisableMove))
							{
								options.Add(new OptionsMenu.Option(Localization.Move + "...", async () => { await ((IMovableElement)element).Move(); }, true, false));
							}
						}
						if (typeof(IDeletableElement).IsAssignableFrom(element.GetType()) && ((IDeletableElement)element).CanDelete)
						{
							if (!(element is Element && ((Element)element).DisableDelete))
							{
								options.Add(new OptionsMenu.Option(Localization.Delete + "...", async () => { await ((IDeletableElement)element).Delete(); }, true, true));
							}
						}
						OptionsMenu.Show(options, v);
						return true;
					}
					else if (element is BaseElement)
					{
						OptionsMenu.Options options = ((Element)element).DoGetOptions();
						if (options != null)
						{
							if (typeof(IMovableElement).IsAssignableFrom(element.GetType()) && ((IMovableElement)element).CanMove)
							{
								if (!(element is Element && ((Element)element).DisableMove))
								{
									options.Add(new OptionsMenu.Option(Localization.Move + "...", async () => { await ((IMovableElement)element).Move(); }, true, false));
								}
							}
							if (typeof(IDeletableElement).IsAssignableFrom(element.GetType()) && ((IDeletableElement)element).CanDelete)
							{
								if (!(element is Element && ((Element)element).DisableDelete))
								{
									options.Add(new OptionsMenu.Option(Localization.Delete + "...", async () => { await ((IDeletableElement)element).Delete(); }, true, true));
								}
							}
							OptionsMenu.Show(options, v);
							return true;
						}
					}
					return false;
				}
			}
		}
	}
}
