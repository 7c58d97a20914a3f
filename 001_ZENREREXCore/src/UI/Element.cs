using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace ZENREREX.Core.UI
{
	/// <summary>
	/// Base element of a list.
	/// </summary>
	public class Element : BaseElement, ISizableElement
	{
		/// <summary>
		/// Background color of elements that are highlighted, e.g. under drag in reorderable sections.
		/// </summary>
		private static Color highlightedBackgroundColor = Color.FromArgb(255, 221, 221, 221);

		/// <summary>
		/// Background color of elements that are selected.
		/// </summary>
		private static Color selectedBackgroundColor = Color.FromArgb(255, 238, 238, 238);

		/// <summary>
		/// The normal height of elements.
		/// </summary>
		public static Height DefaultHeight = (Height)Graphics.DipToPixels(48);

		/// <summary>
		/// Add | Delete | Move: Only delete is active.
		/// </summary>
		public bool CanRemove;

		public bool IncludeOptionsForRemovableElement = false;
		public bool DisableDelete = false;
		public bool DisableMove = false;

		public object Tag;

		/// <summary>
		/// The height of the divider that comes after the element. The divider is also put below the last element.
		/// </summary>
		private Height dividerHeight = (Height)Graphics.DipToPixels(1);

		/// <summary>
		/// The height of the element.
		/// </summary>
		private Height height = DefaultHeight;

		/// <summary>
		/// The minimum height of the element.
		/// </summary>
		private Height minimumHeight = DefaultHeight;

		/// <summary>
		/// The maximum height of the element.
		/// </summary>
		private Height maximumHeight = 0;

		protected Color backgroundColor = ColorBackground;

		/// <summary>
		/// True if the background color is the color used when ColorBackground is set as the background color.
		/// In this case the element will follow potential modification to the ColorBackground property.
		/// </summary>
		private bool backgroundColorIsBackground = true;

		/// <summary>
		/// True if the element has been selected.
		/// </summary>
		internal bool selected =false;

		/// <summary>
		/// The identifier of the standard ?android:attr/selectableItemBackground drawable resource.
		/// </summary>
		private static int selectableItemBackgroundNr = -1;

		/// <summary>
		/// True if the element is currently being populated with values. While it is we need to
		/// ignore callbacks from various elements, like checkbox changes.
		/// </summary>
		protected bool populating = false;

		/// <summary>
		/// Gets or sets the DividerHeight.
		/// </summary>
		/// <value>The DividerHeight.</value>
		public Height DividerHeight
		{
			get
			{
				return dividerHeight;
			}
			set
			{
				dividerHeight = value;
			}
		}

		/// <summary>
		/// A delegate for the OnRemove event.
		/// </summary>
		public delegate Task<bool> RemovedEventHandler(Element element);

		/// <summary>
		/// Triggered after the element has been removed by the user from the sections it belongs to
		/// using the element's context menu.
		/// If the event handler returns false the element will not be removed.
		/// The event handler has the option of doing the removal in a separate thread and
		/// returning true before the element is actually removed. In that case the event handler
		/// must ensure that it returns control before the element has finished animating out of view.
		/// Alternatively, you can disable the animation alltogether.
		/// </summary>
		public event RemovedEventHandler OnRemove;

		/// <summary>
		/// Calls the OnRemove event handler if there is one. Override this method to do the removal yourself.
		/// </summary>
		/// <returns>Returns true if the removal is confirmed.</returns>
		public async Task<bool> Remove()
		{
			if (OnRemove != null)
			{
				if (!await OnRemove(this))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Gets the height of the element excluding DividerHeight. The actual views
		/// get this height plus DividerHeight.
		/// </summary>
		/// <value>The height.</value>
		public virtual Height Height
		{
			get
			{
				// The stored height is raised to MinimumHeight first and then capped by
				// MaximumHeight when that is positive, so the cap wins: with height 30, minimum 48
				// and maximum 40 the result is 40.
				Height realMinHeight = Math.Max(height, MinimumHeight);
				Height realMaxHeight = MaximumHeight;
				// A MaximumHeight of zero or less means no upper limit.
				if (realMaxHeight > 0)
					return Math.Min(realMinHeight, realMaxHeight);
				else
					return realMinHeight;
			}
			set
			{
				// If the height is actually changed we need to redraw the element.
				if (height != value)
				{
					height = value;
					// Without a list or a live view there is nothing to redraw; the new value is
					// picked up the next time the view is built.
					if (elementList == null || currentView == null)
					{
						return;
					}
					// A non-negative layout height is a fixed pixel size, so the view can be
					// resized in place; MatchParent or WrapContent are negative and need a full
					// refresh from the list.
					if (currentView.LayoutParameters != null && currentView.LayoutParameters.Height >= 0)
					{
						Height newHeight = Height;
						// Compares against the clamped Height, not the raw value, so a change that
						// min or max cancels out causes no relayout.
						if (currentView.Height == newHeight)
						{
							return;
						}
						currentView.Height = Height;
					}
					else
					{
						elementList.RefreshElement(this);
					}
					// If the element is currently focused we need to make sure it's still visible.
					if (typeof(IFocusableElement).IsAssignableFrom(GetType()))
					{
						if (elementList.FocusedElement == this)
						{
							elementList.MakeElementVisible(this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the minimum height of the element. If Height is less than this it will override Height.
		/// </summary>
		/// <value>The minimum height.</value>
		public virtual Height MinimumHeight
		{
			get
			{
				return minimumHeight;
			}
			set
			{
				// If the height is actually changed we need to redraw the element.
				if (minimumHeight != value)
				{
					minimumHeight = value;
					if (elementList == null || currentView == null)
					{
						return;
					}

					if (currentView.LayoutParameters != null && currentView.LayoutParameters.Height >= 0)
					{
						// This sizes the view with the clamped Height, like the Height setter; the
						// view adds the divider because it holds both the element and its divider.
						currentView.Height = Height;
					}
					else
					{
						elementList.RefreshElement(this);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximum height of the element. If Height is larger than this it will be clipped.
		/// </summary>
		/// <value>The maximum height.</value>
		public virtual Height MaximumHeight
		{
			get
			{
				// We may not be able to respect maximum height if we're focused and a soft keyboard is
				// up, or will be up. It's not trivial to calculate, so just return the root view height.
				if (typeof(IFocusableElement).IsAssignableFrom(GetType()) && elementList != null &&
					elementList.KeyboardVisible)
				{
					Height elementListHeight = ((View)elementList).Height;
					if (maximumHeight <= 0 || elementListHeight < maximumHeight)
						return elementListHeight;
				}

				return maximumHeight;
			}
			set
			{
				// If the height is actually changed we need to redraw the element.
				if (maximumHeight != value)
				{
					maximumHeight = value;
					if (elementList == null || currentView == null)
					{
						return;
					}

					// MaximumHeight always triggers a full refresh, even when the view has a fixed
					// height.
					elementList.RefreshElement(this);
				}
			}
		}

		/// <summary>
		/// The default background color of the element. Most Elements,
		/// but not HeaderElement and FooterElement, will inherit this
		/// color if it's not changed.
		/// If you want to have different colors at the same page you can use BackgroundColor
		/// to change each element's BackgroundColor.
		/// Only applies to repositories with items.
		/// </summary>
		/// <value>The color of the background.</value>
		public static Color ColorBackground
		{
			get
			{
				if (Global.IsDarkMode)
					return Color.FromArgb(255, 28, 28, 30);

				return Color.Background;
			}
		}

		/// <summary>
		/// The default foreground color of the element.
		/// </summary>
		/// <value>The color of the foreground.</value>
		public static Color ColorForeground
		{
			get
			{
				if (Global.IsDarkMode)
					return Color.White;

				return Color.Foreground;
			}
		}

		/// <summary>
		/// The default background color of the HeaderElement and FooterElement.
		/// </summary>
		/// <value>The color of the disabled background.</value>
		public static Color ColorDisabledBackground
		{
			get
			{
				return Color.DisabledBackground;
			}
		}

		/// <summary>
		/// The default background color of the HeaderElement, FooterElement and repository.
		/// </summary>
		/// <value>The color of the hid background.</value>
		public static Color ColorElevatedBackground
		{
			get
			{
				if (Global.IsDarkMode)
					return Color.Black;

				return Color.ElevatedBackground;
			}
		}

		public static Color ColorElevatedForeground
		{
			get
			{
				if (Global.IsDarkMode)
					return Color.LightGray;

				return Color.Foreground;
			}
		}

		/// <summary>
		/// The default color of the dividers between the elements.
		/// </summary>
		/// <value>The color of the divider.</value>
		public static Color ColorDivider
		{
			get
			{
				return Color.Border;
			}
		}

		/// <summary>
		/// Gets or sets the color of the background.
		/// </summary>
		/// <value>The color of the background.</value>
		public Color BackgroundColor
		{
			get
			{
				// In a grouped list, headers take the elevated colour unless a custom colour was
				// set.
				if (elementList is GroupedElementList && backgroundColorIsBackground)
				{
					if (this is HeaderElement)
						return ColorElevatedBackground;

					return ColorBackground;
				}

				if (!backgroundColorIsBackground)
					return backgroundColor;

				return ColorBackground;
			}
			set
			{
				backgroundColor = value;
				// Setting the colour equal to ColorBackground re-attaches the element to the
				// default, so it follows later changes such as a switch to dark mode.
				backgroundColorIsBackground = (backgroundColor == ColorBackground);

				// Skipped while populating, because PopulateView applies the colour itself and a
				// refresh would recurse.
				if (elementList != null && !populating)
				{
					elementList.RefreshElement(this);
				}
			}
		}

		public virtual Width RightOuterHorizontalSpacing
		{
			get
			{
				return OuterHorizontalSpacing;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Element"/> is selected.
		/// Only applies to list with items.
		/// </summary>
		/// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
		public bool Selected
		{
			get
			{
				return selected;
			}
			set
			{
				if (selected != value)
				{
					selected = value;
					// If the element is visible we need to select/unselect it
					if (currentView != null)
					{
						// Setting Checked raises CheckedChange, which writes Selected back; this
						// does nothing in selection mode because selected already holds the new value.
						// Outside selection mode the checkbox is hidden and left untouched.
						if (elementList != null && elementList.Selecting)
							currentView.CheckBox.Checked = selected;
						if (selected)
						{
							currentView.SetBackgroundColor(selectedBackgroundColor);
						}
						else
						{
							currentView.SetBackgroundColor(BackgroundColor);
						}
					}
					else if (elementList != null)
					{
						elementList.RefreshElement(this);
					}
					if (elementList != null)
					{
						// Store selected element in list
						elementList.InvokeSelectedElementsChanged();
					}
				}
			}
		}

		protected internal ElementView currentView;

		/// <summary>
		/// Creates a view for the element. Do not override this method, override
		/// GetView() instead.
		/// </summary>
		/// <returns>The view.</returns>
		View IElement.GetView()
		{
			// The returned view is cached as currentView so property setters can update it
			// directly.
			currentView = GetView();
			if (currentView == null)
			{
				throw new Exception(GetType().FullName + ": GetView returned null.");
			}
			// The list reuses views by ViewType, so a mismatched view would be handed to another
			// element type's PopulateView.
			if (!(currentView.GetType().Equals(ViewType)))
			{
				throw new Exception(GetType().FullName + ": view returned by GetView is of wrong type: "
								+ currentView.GetType().FullName + " instead of " + ViewType.FullName +
								". You probably forgot to override ViewType in your element class.");
			}
			return currentView;
		}

		/// <summary>
		/// Gets the type of the view returned by GetView(). You need to override this
		/// if you override GetView().
		/// </summary>
		/// <value>The type of the view.</value>
		public virtual Type ViewType
		{
			get
			{
				return typeof(ElementView);
			}
		}

		/// <summary>
		/// Gets the view for the element. Override this method in elements that
		/// need other views than the default.
		/// </summary>
		/// <returns>The view.</returns>
		public virtual ElementView GetView()
		{
			return new ElementView(Context, this);
		}

		/// <summary>
		/// Populates a view with cells and text etc for this element.
		/// </summary>
		/// <param name="view">View.</param>
		void IElement.PopulateView(Android.Views.View view)
		{
			PopulateElementView(view);
		}

		/// <summary>
		/// The above, for the list's adapter: element types that list an interface derived from IElement
		/// re-implement IElement.PopulateView with their own override and would skip this part.
		/// </summary>
		internal void PopulateElementView(Android.Views.View view)
		{
			currentView = (ElementView)view;

			// Marks population so callbacks such as CheckedChange and BackgroundColor refreshes
			// raised by the code below are ignored or skipped.
			populating = true;
			try
			{
				PopulateView(currentView);

				// Make visible checkbox if selecting
				if (elementList != null && elementList.Selecting && Selectable)
				{
					currentView.CheckBox.Visibility = ViewStates.Visible;
					// Views are recycled, so the checkbox state and visibility must be reset for
					// every element, not only selectable ones.
					currentView.CheckBox.Checked = selected;
				}
				else
				{
					currentView.CheckBox.Visibility = ViewStates.Gone;
					currentView.CheckBox.Checked = false;
				}

				// Color if highlighted
				if (elementList != null && elementList.HighlightedElement == this)
				{
					if (Global.IsDarkMode)
						currentView.SetBackgroundColor(Color.FromArgb(255, 221, 221, 221));
					else
						currentView.SetBackgroundColor(highlightedBackgroundColor);
				}
				// Color if selected
				else if (selected)
				{
					currentView.SetBackgroundColor(selectedBackgroundColor);
				}
				// else use default color
				else
				{
					currentView.SetBackgroundColor(BackgroundColor);
				}
				// Have to do this here too because views are reused

				if ((int)Build.VERSION.SdkInt >= 21)
				{
					if (Clickable)
					{
						// The attribute is resolved once and cached in a static for all elements;
						// -1 marks it as not yet resolved.
						if (selectableItemBackgroundNr == -1)
						{
							TypedValue typedValueAttr = new TypedValue();
							Context.Theme.ResolveAttribute(Android.Resource.Attribute.SelectableItemBackground, typedValueAttr, true);
							selectableItemBackgroundNr = typedValueAttr.ResourceId;
						}

						currentView.Foreground = Context.Theme.GetDrawable(selectableItemBackgroundNr);
					}
					else
					{
						// A recycled view may still carry the ripple from a clickable element, so
						// it is cleared here.
						currentView.Foreground = null;
					}
				}
			}
			finally
			{
				populating = false;
			}
		}

		/// <summary>
		/// Populates a view with cell and text etc for this element.
		/// This class must call PopulateView in the base class, and ensure that
		/// the view is of the correct type.
		/// </summary>
		/// <param name="view">View.</param>
		public virtual void PopulateView(Android.Views.View view)
		{
			if (view is ElementView)
			{
				var realView = (ElementView)view;

				if (realView.Layout1 != null)
				{
					var layoutParams = (RelativeLayout.LayoutParams)realView.Layout1.LayoutParameters;
					layoutParams.SetMargins(
						(int)(OuterHorizontalSpacing + Indentation), 0,
						RightOuterHorizontalSpacing, 0);
					realView.Layout1.LayoutParameters = layoutParams;
				}
			}
		}

		public T FindViewById<T>(int id) where T : View
		{
			return currentView.FindViewById(id) as T;
		}

		public class ElementView : FrameLayout
		{
			#region Protected Fields
			protected internal Element element;
			readonly RelativeLayout checkBoxLayout;
			protected CheckBox checkBox;
			protected LinearLayout layout1;
			#endregion

			public ElementView(Context context, Element element) : base(context)
			{
				this.element = element;

				// Use default background color to hide list background
				this.SetBackgroundColor(element.BackgroundColor);


				// The view height covers the element plus its divider, which overlays the bottom
				// of the frame.
				LayoutParameters = LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, element.Height + element.DividerHeight);
				LayoutParameters.Height = element.Height + element.DividerHeight;

				// Init checkbox
				checkBoxLayout = new RelativeLayout(context);
				checkBox = new CheckBox(context);
				// A fixed id is needed so layout1 can be placed RightOf the checkbox inside the
				// RelativeLayout.
				checkBox.Id = 23456;
				// The checkbox takes no focus or touches, so row taps reach the list; it changes
				// only through code.
				checkBox.Focusable = false;
				checkBox.FocusableInTouchMode = false;
				checkBox.Clickable = false;
				checkBox.LongClickable = false;
				checkBox.Visibility = ViewStates.Gone;  // By default it's invisible
				RelativeLayout.LayoutParams checkBoxLp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, element.Height);
				checkBoxLp.AddRule(LayoutRules.CenterVertical);
				// No left indentation on checkbox
				checkBoxLp.SetMargins(element.OuterHorizontalSpacing, 0,
									  element.HorizontalSpacing - element.OuterHorizontalSpacing, 0);
				checkBox.LayoutParameters = checkBoxLp;

				// Listen to checkbox changes
				checkBox.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e)
				{
					// Outside selection mode any checkbox change clears the selection instead.
					if (this.element.elementList != null && this.element.elementList.Selecting)
					{
						this.element.Selected = this.checkBox.Checked;
					}
					else
					{
						this.element.Selected = false;
					}
				};
				checkBoxLayout.AddView(checkBox);

				// Create layout1 to put in element views
				layout1 = new LinearLayout(context);
				// One dip less than the element height, keeping content clear of the default
				// divider.
				RelativeLayout.LayoutParams layout1Params = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, element.Height - Graphics.DipToPixels(1));
				layout1Params.SetMargins(element.OuterHorizontalSpacing + element.Indentation, 0, element.RightOuterHorizontalSpacing, 0);
				layout1Params.AddRule(LayoutRules.RightOf, checkBox.Id);
				layout1.LayoutParameters = layout1Params;
				checkBoxLayout.AddView(layout1);

				// Keep layout1 centered if higher than view
				FrameLayout.LayoutParams checkBoxLayoutParams = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, element.Height);
				checkBoxLayoutParams.Gravity = GravityFlags.Top;
				checkBoxLayout.LayoutParameters = checkBoxLayoutParams;

				// Add layout to element view
				AddView(checkBoxLayout);

				// Add divider view below the element view
				View divider = new View(context);
				FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, element.DividerHeight);
				layoutParams.Gravity = GravityFlags.Bottom;
				divider.LayoutParameters = layoutParams;
				divider.SetBackgroundColor(Element.ColorDivider);
				if (element.DividerHeight > 0)
				{
					divider.Visibility = ViewStates.Visible;
				}
				else
				{
					divider.Visibility = ViewStates.Gone;
				}
				// Index 0 puts the divider under the content in z order.
				AddView(divider, 0);

			}
			public ElementView(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
			{
			}
			public Height Height
			{
				get
				{
					return (Height)base.Height;
				}
				set
				{
					ViewGroup.LayoutParams lp = LayoutParameters;
					// The frame includes the divider while the inner layouts get only the content
					// height.
					lp.Height = value + element.DividerHeight;
					LayoutParameters = lp;

					RelativeLayout.LayoutParams lp1 = (RelativeLayout.LayoutParams)layout1.LayoutParameters;
					lp1.Height = value;
					layout1.LayoutParameters = lp1;

					ViewGroup.LayoutParams lpCheckBoxLayout = checkBoxLayout.LayoutParameters;
					lpCheckBoxLayout.Height = value;
					checkBoxLayout.LayoutParameters = lpCheckBoxLayout;
				}
			}

			public CheckBox CheckBox
			{
				get
				{
					return checkBox;
				}
			}

			public LinearLayout Layout1
			{
				get
				{
					return layout1;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (currentView != null)
			{
				// Have to set to null at once here because even though the view is recyceled and re-given
				// to us by the framework at a later time, we can't access it after the call to Dispose
				// below. Not getting inside the if means we'll recreate the view the next time it's accessed.
				currentView = null;
			}
			base.Dispose(disposing);
		}
	}
}
