using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Util;
using Android.Views;
using Android.Widget;

namespace ZENREREX.Core.UI
{
	/// <summary>
	/// Text row whose height follows its text while multiLine is set. Height is measured with a
	/// throwaway TextView and cached per width, text and multiLine.
	/// </summary>
	public class TextEditElement : Element, IFilterableElement, IFocusableElement
	{
		#region Fields
		private string text;

		private Color textColor;
		private bool textColorIsForeground;
		private bool textColorIsForegroundGray;

		/// <summary>
		/// There is no public setter, so only subclasses change multiLine. When it is false, Height
		/// is always DefaultHeight.
		/// </summary>
		protected bool multiLine = true;
		private bool allowLineBreaks;

		private bool showClearButton = true;

		private string placeHolderText;

		private TextEdit.Kinds kind;
		#endregion

		#region Constructor
		public TextEditElement () : this((string)null, false)
		{
		}

		public TextEditElement (bool allowLineBreaks) : this(null, allowLineBreaks)
		{
		}

		public TextEditElement (string text) : this(text, (string)null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ZENREREX.Core.UI.TextEditElement"/> class.
		/// </summary>
		/// <param name="text">Text.</param>
		/// <param name="placeHolderText">Place holder text. An example placeholder text would provide a hint what the text is used for. This is usually shown in a different color so that the user can tell the difference between what text is the placeholder text or text that the user inputted. </param>
		public TextEditElement (string text, string placeHolderText) : this(text, ZENREREX.Core.UI.Color.Foreground, placeHolderText)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ZENREREX.Core.UI.TextEditElement"/> class.
		/// </summary>
		/// <param name="text">Text.</param>
		/// <param name="allowLineBreaks">If set to <c>true</c> allow line breaks.</param>
		public TextEditElement (string text, bool allowLineBreaks) : this(text, allowLineBreaks, (string)null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ZENREREX.Core.UI.TextEditElement"/> class.
		/// </summary>
		/// <param name="text">Text.</param>
		/// <param name="allowLineBreaks">If set to <c>true</c> allow line breaks.</param>
		/// <param name="placeHolderText">Place holder text. An example placeholder text would provide a hint what the text is used for. This is usually shown in a different color so that the user can tell the difference between what text is the placeholder text or text that the user inputted. </param>
		public TextEditElement (string text, bool allowLineBreaks, string placeHolderText) : this(text, ZENREREX.Core.UI.Color.Foreground, allowLineBreaks, placeHolderText)
		{
		}

		public TextEditElement (string text, Color textColor) : this(text, textColor, (string)null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ZENREREX.Core.UI.TextEditElement"/> class.
		/// </summary>
		/// <param name="text">Text.</param>
		/// <param name="textColor">Text color.</param>
		/// <param name="placeHolderText">Place holder text. An example placeholder text would provide a hint what the text is used for. This is usually shown in a different color so that the user can tell the difference between what text is the placeholder text or text that the user inputted. </param>
		public TextEditElement (string text, Color textColor, string placeHolderText) : this(text, textColor, false, placeHolderText)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ZENREREX.Core.UI.TextEditElement"/> class.
		/// </summary>
		/// <param name="text">Text.</param>
		/// <param name="textColor">Text color.</param>
		/// <param name="allowLineBreaks">If set to <c>true</c> allow line breaks.</param>
		public TextEditElement (string text, Color textColor, bool allowLineBreaks) : this(text, textColor, allowLineBreaks, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ZENREREX.Core.UI.TextEditElement"/> class.
		/// </summary>
		/// <param name="text">Text.</param>
		/// <param name="textColor">Text color.</param>
		/// <param name="allowLineBreaks">If set to <c>true</c> allow line breaks.</param>
		/// <param name="placeHolderText">Place holder text. An example placeholder text would provide a hint what the text is used for. This is usually shown in a different color so that the user can tell the difference between what text is the placeholder text or text that the user inputted. </param>
		public TextEditElement (string text, Color textColor, bool allowLineBreaks, string placeHolderText)
		{
			this.Text = text;
			this.textColor = textColor;
			this.allowLineBreaks = allowLineBreaks;
			// These flags make the TextColor getter return Color.Foreground or
			// Color.ForegroundGray itself rather than the stored copy, so reads follow whatever
			// those colors yield at that time.
			this.textColorIsForeground = this.textColor == ZENREREX.Core.UI.Color.Foreground;
			this.textColorIsForegroundGray = this.textColor == ZENREREX.Core.UI.Color.ForegroundGray;
			this.placeHolderText = placeHolderText;
		}
		#endregion

		#region Properties
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				if (value != null)
				{
					// Line breaks are normalized on every assignment, and PopulateView compares
					// the editor text against this normalized form. Null is kept as null.
					text = Core.Text.NormalizeLineBreaks (value);
				}
				else
				{
					text = (string)null;
				}

				// Height is not recomputed before the element is in a list or while it is being
				// populated.
				if (elementList != null && !populating)
				{
					if (multiLine)
					{
						ComputeHeight ();
					}
				}
			}
		}

		public ZENREREX.Core.UI.Color TextColor
		{
			get
			{
				if (textColorIsForeground)
				{
					return ZENREREX.Core.UI.Color.Foreground;
				}
				else if (textColorIsForegroundGray)
				{
					return ZENREREX.Core.UI.Color.ForegroundGray;
				}
				else
				{
					return textColor;
				}
			}
			set
			{
				if (textColor != value)
				{
					textColor = value;
					this.textColorIsForeground = this.textColor == ZENREREX.Core.UI.Color.Foreground;
					this.textColorIsForegroundGray = this.textColor == ZENREREX.Core.UI.Color.ForegroundGray;

					if (elementList != null && !populating)
					{
						elementList.RefreshElement(this);
					}
				}
			}
		}

		public bool MultiLine
		{
			get
			{
				return multiLine;
			}
		}

		public bool AllowLineBreaks
		{
			get
			{
				return allowLineBreaks;
			}
			set
			{
				if (allowLineBreaks != value)
				{
					// No refresh happens here; the new setting reaches the editor on the next
					// PopulateView.
					allowLineBreaks = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the place holder text. An example placeholder text would provide a hint what the text is used for. This is usually shown in a different color so that the user can tell the difference between what text is the placeholder text or text that the user inputted.
		/// </summary>
		/// <value>The place holder text.</value>
		public string PlaceHolderText
		{
			get
			{
				return placeHolderText;
			}
			set
			{
				if (placeHolderText != value)
				{
					placeHolderText = value;

					if (elementList != null && !populating)
					{
						// Refreshes only when the text is empty or whitespace, because the
						// placeholder is only visible then.
						if (Core.Text.Trim(this.text).Length == 0)
						{
							elementList.RefreshElement(this);
						}
					}
				}
			}
		}

		public bool ShowClearButton
		{
			get
			{
				return showClearButton;
			}
			set
			{
				if (showClearButton != value)
				{
					showClearButton = value;

					if (elementList != null && !populating)
					{
						elementList.RefreshElement(this);
					}
				}
			}
		}

		public TextEdit.Kinds Kind
		{
			get
			{
				return kind;
			}
			set
			{
				if (kind != value)
				{
					kind = value;

					if (elementList != null && !populating)
					{
						elementList.RefreshElement(this);
					}
				}
			}
		}

		#endregion

		#region Size Measurements

		#region Height
		/// <summary>
		/// A value of 0 means not yet computed. The Height getter then computes it on first read.
		/// </summary>
		private Height height = (Height) 0;
		/// <summary>
		/// Height of the element
		/// </summary>
		/// <returns>The element height in dip</returns>
		public override Height Height
		{
			get
			{
				if (multiLine)
				{
					if (height == (Height) 0)
					{
						ComputeHeight();
					}

					Height neededHeight = height;

					// The measured height is clamped. Below MinimumHeight it is raised; above a
					// positive MaximumHeight it is capped, and a MaximumHeight of 0 or less means
					// no cap. For example, needed 30 with minimum 44 gives 44, and needed 200 with
					// maximum 120 gives 120.
					Height minimumHeight = MinimumHeight;
					if (neededHeight < minimumHeight)
					{
						neededHeight = minimumHeight;
					}

					Height maximumHeight = MaximumHeight;
					if (maximumHeight > 0 && neededHeight > maximumHeight)
					{
						return maximumHeight;
					}

					return neededHeight;
				}
				else
				{
					return DefaultHeight;
				}
			}
			// For single-line rows the value passed in is ignored and DefaultHeight is applied.
			set
			{
				if (multiLine)
				{
					if (height != value)
					{
						height = value;
						base.Height = value;
					}
				}
				else
				{
					base.Height = DefaultHeight;
				}
			}
		}

		public virtual Width MaximumTextWidth
		{
			get
			{
				Width maximumWidth;

				if (currentView != null && currentView.Width > 0)
				{
					// The width available for text is the view width minus indentation and outer
					// spacings. The screen width is used instead until the view has a width.
					maximumWidth = currentView.Width - Indentation - OuterHorizontalSpacing - RightOuterHorizontalSpacing;
				}
				else
				{
					maximumWidth = Device.Screen.WidthInCurrentOrientation - Indentation - OuterHorizontalSpacing - RightOuterHorizontalSpacing;
				}

				// With the clear button hidden, its width is given back to the text.
				if (!showClearButton && currentView is TextEditElementView)
				{
					maximumWidth += ((TextEditElementView)currentView).TextEdit.ClearButtonWidth;
				}

				return maximumWidth;
			}
		}

		internal void ComputeHeight()
		{
			if (elementList != null)
			{
				// The extra 2 * VerticalSpacing matches the top and bottom margins set on the text
				// edit. Outside a list the height is set to 0, so the next Height read measures
				// again.
				Height = NeededHeight + 2 * VerticalSpacing;
			}
			else
			{
				Height = (Height) 0;
			}
		}

		private Height lastNeededHeight = 0;
		private Width lastNeededHeightForWidth = 0;
		private Width lastWidth = 0;
		private string lastNeededHeightForText;
		private bool lastNeededHeightForMultiLine;

		private Height NeededHeight
		{
			get
			{
				Width maximumTextWidth = MaximumTextWidth;
				// Whitespace-only text measures the placeholder instead, so the row fits the hint.
				string text = Core.Text.Trim(this.text).Length > 0 ? this.text : this.placeHolderText;
				// The cached height is reused only while width, multiLine and text are all
				// unchanged.
				if (maximumTextWidth == lastNeededHeightForWidth && multiLine == lastNeededHeightForMultiLine && lastNeededHeightForText == text)
				{
					return lastNeededHeight;
				}

				using (TextView tempView = new TextView())
				{
					tempView.MultiLine = multiLine;
					tempView.Text = text;
					tempView.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
					tempView.AutoLinkMask = 0;

					tempView.VerticalAlignment = Core.UI.VerticalAlignments.Center;

					// AtMost lets the text wrap at the available width, and Unspecified lets it
					// take as many lines as it needs.
					int widthSpec = View.MeasureSpec.MakeMeasureSpec(maximumTextWidth, MeasureSpecMode.AtMost);
					int heightSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
					tempView.Measure(widthSpec, heightSpec);


					// Adds a fixed 8 dip (6 + 2) beyond the measured text height.
					Height neededHeight = tempView.MeasuredHeight + Graphics.DipToPixels(6) + Graphics.DipToPixels(2);

					lastNeededHeight = neededHeight;
					lastNeededHeightForWidth = maximumTextWidth;
					lastNeededHeightForMultiLine = multiLine;
					lastNeededHeightForText = text;

					return neededHeight;
				}
			}
		}
		#endregion
		#endregion

		#region Filtering
		/// <see cref="Core.IFilterableElement"/> for more details.
		public virtual bool Include (string filterString)
		{
			// Matching is a case-insensitive substring test in the current culture. Null text
			// never matches, and an empty filter matches any non-null text.
			if (text != null && text.IndexOf (filterString, StringComparison.CurrentCultureIgnoreCase) != -1)
			{
				return true;
			}

			return false;
		}
		#endregion

		#region IFocusableElement
		public virtual bool CanFocus
		{
			get
			{
				return true;
			}
		}

		public virtual void Focus()
		{
			if (elementList != null)
			{
				elementList.FocusElement(this);
			}
		}

		public virtual void Focused()
		{

		}
		#endregion

        #region View
        /// <see cref="Core.Element.ViewType"/> for more details.
		public override System.Type ViewType
		{
			get
			{
				return typeof (TextEditElementView);
			}
		}

		/// <see cref="Core.Element.GetView"/> for more details.
		public override Element.ElementView GetView ()
		{
			// Do not cache the view because this element does not support re-usable views
			// see TextEdit.RebuildEditable
			return new TextEditElementView(Context, this);
		}

		/// <see cref="Core.Element.PopulateView"/> for more details.
		public override void PopulateView (Android.Views.View view)
		{
			base.PopulateView (view);

			if (view is TextEditElementView)
			{
				TextEditElementView v = (TextEditElementView)view;
				TextEdit textEdit = v.TextEdit;
				// The editor is pointed at this element again on every populate.
				textEdit.element = this;

				// The change test runs before textEdit.Text is assigned below; otherwise the
				// comparison would always be equal. Multi-line rows remeasure only when the text
				// differs or the screen width has changed, for example after rotation.
				bool textViewHeightChanged = !multiLine;
				bool contentChanged = multiLine && textEdit.Text != text;	// Test if text has changed
				if (multiLine && Device.Screen.WidthInCurrentOrientation != lastWidth)
				{
					lastWidth = Device.Screen.WidthInCurrentOrientation;
					contentChanged = true;
				}

				textEdit.AllowLineBreaks = allowLineBreaks;
				textEdit.Text = text;

				textEdit.TextColor = TextColor;
				textEdit.PlaceHolderText = placeHolderText;

				textEdit.Kind = kind;

				if (contentChanged)
				{
					ComputeHeight();
				}
				else if (textViewHeightChanged)
				{
					Height = DefaultHeight;
				}
			}
		}

		protected class TextEditElementView : ElementView, IElementViewWithEditableView
		{
			protected global::Android.Widget.RelativeLayout layout2;
			protected TextEdit textEdit;

			public TextEditElementView (global::Android.Content.Context context, TextEditElement element) : base(context, element)
			{
				layout1.Orientation = global::Android.Widget.Orientation.Vertical;
				SetBackgroundColor(ColorBackground);

				layout2 = new global::Android.Widget.RelativeLayout (base.Context);
				layout2.LayoutParameters = new Android.Widget.LinearLayout.LayoutParams (ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent);
				layout2.SetGravity (global::Android.Views.GravityFlags.Fill);
				layout1.AddView (layout2);

				textEdit = new TextEdit (base.Context);
				var textView_layoutParameters = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent);
				// Top and bottom margins of VerticalSpacing, which ComputeHeight adds back as 2 *
				// VerticalSpacing.
				textView_layoutParameters.SetMargins (0, (int)element.VerticalSpacing, 0, (int)element.VerticalSpacing);
				textEdit.LayoutParameters = textView_layoutParameters;
				((Android.Widget.TextView)textEdit).Ellipsize = TextUtils.TruncateAt.End;
				((Android.Widget.TextView)textEdit).AutoLinkMask = 0;
				textEdit.ShowClearButton = element.ShowClearButton;
				textEdit.VerticalAlignment = VerticalAlignments.Center;
				textEdit.Background = null;
				textEdit.SetPadding (0, 0, 0, 0);
				// User edits write the field directly rather than through Text, then remeasure.
				// The handler skips edits made while populating, so PopulateView's own assignment
				// does not echo back.
				textEdit.Changed += delegate(object sender, EventArgs e) {
					if (!((TextEditElement)this.element).populating)
					{
						((TextEditElement)this.element).text = textEdit.Text;
						((TextEditElement)this.element).ComputeHeight();
					}
				};
				layout2.AddView (textEdit);
			}

			public RelativeLayout Layout2
			{
				get
				{
					return layout2;
				}
			}

			public TextEdit TextEdit
			{
				get
				{
					return textEdit;
				}
			}

			Android.Views.View IElementViewWithEditableView.EditableView
			{
				get
				{
					return textEdit;
				}
			}
		}
		#endregion
	}
}
