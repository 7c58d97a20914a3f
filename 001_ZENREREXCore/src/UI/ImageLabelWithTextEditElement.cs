/*
 * Adds an editable text field beside an image-and-label row in an element list. The element keeps
 * the field's text, placeholder, color and options. PopulateView copies them into a reused view,
 * and that view's TextEdit writes user edits back through its Changed handler. When multiLine is
 * set, the row height comes from measuring the edit text (or the placeholder) offscreen in a
 * TextView at the width left after the label. That measurement is cached by width, text and mode,
 * then VerticalSpacing is added above and below. Several setters refresh the row through
 * elementList, but only when the element is attached and not populating.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Text.Util;
using Android.Graphics;
using Android.Content.Res;
using Android.OS;

namespace ZENREREX.Core.UI
{
	public class ImageLabelWithTextEditElement : ImageLabelElement, IFilterableElement, IElement, IFocusableElement
	{
		/// <summary>
		/// multiLine governs the edit field's own height computation. It starts true and nothing in
		/// this class changes it, while the base label is forced single-line in the constructor.
		/// </summary>
		protected bool multiLine = true;
		private bool showText = true;
		private bool showClearButton = true;
		private Height height = (Height)0;
		/// <summary>
		/// Cache for NeededHeight: the last measured height and the width, text and mode it was
		/// measured for.
		/// </summary>
		private Height lastNeededHeight = (Height)0;
		private Width lastNeededHeightForWidth = (Width)0;
		/// <summary>
		/// Screen width seen by the last PopulateView; a change means multi-line text wraps
		/// differently and the height must be recomputed.
		/// </summary>
		private Width lastWidth = (Width)0;
		private string textEditText;
		private Color textEditTextColor = Color.Foreground;
		private bool textEditTextColorIsForeground = true;
		private bool textEditTextColorIsForegroundGray;
		private HorizontalAlignments textEditHorizontalAlignment;
		private VerticalAlignments textEditVerticalAlignment;
		/// <summary>
		/// Measured width of the label Text, reused until Text differs from lastText.
		/// </summary>
		private Width textWidth = (Width)0;
		private string lastText;
		/// <summary>
		/// Width assigned from outside; used in place of the measured label width only while
		/// alignWithText is true.
		/// </summary>
		private Width effectiveTextWidth = (Width)0;
		private bool alignWithText;
		private bool allowLineBreaks;
		private string placeHolderText;
		private TextEdit.Kinds kind;
		private string lastNeededHeightForText;
		private bool lastNeededHeightForMultiLine;

		public ImageLabelWithTextEditElement() : this(null, null, null) { }

		public ImageLabelWithTextEditElement(Image image, string text, string textEditText) 
			: this(image, text, Color.Foreground, textEditText)
		{

		}

		/// <summary>
		/// The label itself stays single-line and the row is not clickable. forceUseHeight lets
		/// LabelElement's Height setter keep the height this class computes, even though the
		/// label's own multiLine is false.
		/// </summary>
		public ImageLabelWithTextEditElement(Image image, string text, Color textColor, string textEditText) 
			: base(image, text, textColor)
		{
			this.textEditText = textEditText;
			Clickable = false;
			base.MultiLine = false;
			forceUseHeight = true;
		}

		public string TextEditText
		{
			get
			{
				return textEditText;
			}
			set
			{
				if (value != null)
				{
					// Line breaks are normalized as LabelElement.Text does, so measuring and the
					// comparison in PopulateView see one form.
					textEditText = ZENREREX.Core.Text.NormalizeLineBreaks(value);
				}
				else
				{
					textEditText = null;
				}

				// Only a multi-line field changes height with its text; no refresh is requested
				// here for a single-line field.
				if (elementList != null && !populating)
				{
					if (multiLine)
					{
						ComputeTextEditHeight();
					}
				}
			}
		}

		public Color TextEditTextColor
		{
			get
			{
				// Foreground and ForegroundGray are returned from Color itself rather than from
				// the stored copy, based on a comparison made when the color was assigned.
				if (textEditTextColorIsForeground)
				{
					return Color.Foreground;
				}
				else if (textEditTextColorIsForegroundGray)
				{
					return Color.ForegroundGray;
				}
				else
				{
					return textEditTextColor;
				}
			}
			set
			{
				textEditTextColor = value;
				textEditTextColorIsForeground = (textEditTextColor == Color.Foreground);
				textEditTextColorIsForegroundGray = (textEditTextColor == Color.ForegroundGray);
			}
		}

		public HorizontalAlignments TextEditHorizontalAlignment
		{
			get
			{
				return textEditHorizontalAlignment;
			}
			set
			{
				textEditHorizontalAlignment = value;
			}
		}

		public VerticalAlignments TextEditVerticalAlignment
		{
			get
			{
				return textEditVerticalAlignment;
			}
			set
			{
				textEditVerticalAlignment = value;
			}
		}

		public event EventHandler TextEditTextChanged;

		public Width TextWidth
		{
			get
			{
				// Remeasures when nothing is cached or the label Text changed; a text that
				// measures 0 wide is remeasured on every read.
				if (textWidth == (Width)0 || Text != lastText)
				{
					using (TextView textView = new TextView())
					{
						textView.MultiLine = false;
						textView.Text = Text;
						textView.Ellipsize = TextUtils.TruncateAt.End;
						textView.AutoLinkMask = 0;
						textView.FontSize = FontSize;
						textView.FontBold = false;
						textView.FontItalic = false;

						// Both specs are unspecified, so MeasuredWidth is the full one-line width
						// of the text at FontSize, not bold or italic.
						int widthMeasureSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
						int heightMeasureSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
						textView.Measure(widthMeasureSpec, heightMeasureSpec);

						textWidth = (Width)textView.MeasuredWidth;
					}
				}

				lastText = Text;

				return textWidth;
			}
		}

		internal Width EffectiveTextWidth
		{
			get
			{
				// Falls back to the measured width when alignment is off or no width was assigned
				// (0).
				if (effectiveTextWidth == (Width)0 || !alignWithText)
				{
					return TextWidth;
				}

				return effectiveTextWidth;
			}
			set
			{
				effectiveTextWidth = value;
			}
		}

		public bool AlignWithText
		{
			get
			{
				return alignWithText;
			}
			set
			{
				alignWithText = value;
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
			// Only stored; it reaches the TextEdit on the next PopulateView.
			set
			{
				if (allowLineBreaks != value)
				{
					allowLineBreaks = value;
				}
			}
		}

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

					// The placeholder is what NeededHeight measures only when the edit text trims
					// to empty, so only then does a change need a refresh.
					if (elementList != null && !populating && ZENREREX.Core.Text.Trim(textEditText).Length == 0)
					{
						elementList.RefreshElement(this);
					}
				}
			}
		}

		public bool ShowText
		{
			get
			{
				return showText;
			}
			set
			{
				showText = value;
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
				// A change refreshes the row; the new value reaches the TextEdit in PopulateView
				// and also changes the width NeededHeight measures at.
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

		public override Height Height
		{
			get
			{
				// Height is computed lazily on first read, then clamped to at least MinimumHeight
				// and, if MaximumHeight is positive, to at most MaximumHeight; e.g. computed 30
				// with minimum 44 and maximum 0 returns 44.
				if (multiLine)
				{
					if (height == (Height)0)
					{
						ComputeTextEditHeight();
					}

					Height clampedHeight = (Height)Math.Max((int)this.height, (int)MinimumHeight);
					Height maximumHeight = MaximumHeight;
					if ((int)maximumHeight > 0)
					{
						clampedHeight = (Height)Math.Min((int)clampedHeight, (int)maximumHeight);
					}

					return clampedHeight;
				}

				// A single-line field always reports the default row height.
				return Element.DefaultHeight;
			}
			set
			{
				// Unlike LabelElement, this setter ignores forceUseHeight: a single-line field
				// forwards DefaultHeight whatever value is given.
				if (multiLine)
				{
					if (height != value)
					{
						height = value;
						// Passed on to LabelElement's setter, which keeps it because
						// forceUseHeight is set.
						base.Height = value;
					}
				}
				else
				{
					base.Height = Element.DefaultHeight;
				}
			}
		}

		internal void ComputeTextEditHeight()
		{
			// Row height is the text's measured height plus VerticalSpacing above and below; e.g.
			// measured 38 with spacing 10 gives 58. Without a list, 0 marks the height as
			// uncomputed for the Height getter.
			if (elementList != null)
			{
				Height = (Height)((int)NeededHeight + (2 * (int)VerticalSpacing));
			}
			else
			{
				Height = (Height)0;
			}
		}

		public override Width MaximumTextWidth
		{
			get
			{
				// With the label shown and aligned, the label gets exactly EffectiveTextWidth.
				// Otherwise the label width and one HorizontalSpacing are taken off the base
				// width, e.g. 320 - 100 - 8 = 212.
				if (showText)
				{
					if (alignWithText)
					{
						return EffectiveTextWidth;
					}
					else
					{
						return (Width)((int)base.MaximumTextWidth - (int)EffectiveTextWidth - (int)HorizontalSpacing);
					}
				}
				else
				{
					return base.MaximumTextWidth;
				}
			}
		}

		private Height NeededHeight
		{
			get
			{
				// Width left for the edit text after the label and its spacing, or the full width
				// when the label is hidden.
				Width width;
				if (showText)
				{
					width = (Width)((int)base.MaximumTextWidth - (int)EffectiveTextWidth - (int)HorizontalSpacing);
				}
				else
				{
					width = base.MaximumTextWidth;
				}

				// A blank edit text is measured as the placeholder, so an empty field still sizes
				// to its hint.
				string text = ZENREREX.Core.Text.Trim(textEditText).Length > 0 ? textEditText : placeHolderText;

				// Reuse the last measurement when width, mode and measured text all match the
				// previous call.
				if (width == lastNeededHeightForWidth && multiLine == lastNeededHeightForMultiLine && lastNeededHeightForText == text)
				{
					// cached

					return lastNeededHeight;
				}

				using (TextView textView = new TextView())
				{
					textView.MultiLine = multiLine;
					textView.Text = text;
					textView.Ellipsize = TextUtils.TruncateAt.End;
					textView.AutoLinkMask = 0;
					textView.VerticalAlignment = VerticalAlignments.Center;

					// With the clear button hidden, its width goes back to the text; the button
					// width can only be read while the current view is this element's view.
					if (!showClearButton && currentView is ImageLabelWithTextEditElementView )
					{

						width = (Width)((int)width + (int)((ImageLabelWithTextEditElementView)currentView).TextEdit.ClearButtonWidth);
					}

					// AtMost caps the width so multi-line text wraps there, and the unspecified
					// height lets it grow to all its lines.
					int widthMeasureSpec = View.MeasureSpec.MakeMeasureSpec((int)width, MeasureSpecMode.AtMost);
					int heightMeasureSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
					textView.Measure(widthMeasureSpec, heightMeasureSpec);

					Height neededHeight = (Height)textView.MeasuredHeight;

					lastNeededHeight = neededHeight;
					lastNeededHeightForWidth = width;
					lastNeededHeightForMultiLine = multiLine;
					lastNeededHeightForText = text;

					return neededHeight;
				}
			}
		}

		/// <summary>
		/// Filtering matches the edit text only, ignoring case; a null edit text never matches.
		/// </summary>
		public override bool Include(string filterString)
		{
			if (textEditText != null && textEditText.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) != -1)
			{
				return true;
			}
			return false;
		}

		public virtual bool CanFocus
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Does nothing until the element is in a list.
		/// </summary>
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

		public override Type ViewType
		{
			get
			{
				return typeof(ImageLabelWithTextEditElementView);
			}
		}

		public override Element.ElementView GetView()
		{
			return new ImageLabelWithTextEditElementView(Context, this);
		}

		public override void PopulateView(Android.Views.View view)
		{
			base.PopulateView(view);

			if (view is ImageLabelWithTextEditElementView)
			{
				ImageLabelWithTextEditElementView imageLabelWithTextEditElementView = (ImageLabelWithTextEditElementView)view;
				TextEdit textEdit = imageLabelWithTextEditElementView.TextEdit;
				TextView TextView = imageLabelWithTextEditElementView.TextView;

				// Links the reused TextEdit back to this element.
				textEdit.element = this;

				// heightWasSet is true for a single-line field, so its height is reset to the
				// default at the end; a multi-line field recomputes only on change.
				bool heightWasSet = !multiLine;
				bool heightNeedsUpdate = false;

				if (multiLine)
				{
					// These comparisons must run before the TextEdit is overwritten below, or a
					// text change would go unnoticed.
					if (textEdit.Text != textEditText)
					{
						heightNeedsUpdate = true;
					}
					if (Device.Screen.WidthInCurrentOrientation != lastWidth)
					{
						// set heightNeedsUpdate because the text is going to wrap at a different width
						lastWidth = Device.Screen.WidthInCurrentOrientation;
						heightNeedsUpdate = true;
					}
				}

				textEdit.AllowLineBreaks = allowLineBreaks;
				textEdit.Text = textEditText;
				textEdit.TextColor = TextEditTextColor;
				textEdit.HorizontalAlignment = textEditHorizontalAlignment;
				textEdit.VerticalAlignment = textEditVerticalAlignment;
				textEdit.PlaceHolderText = placeHolderText;
				textEdit.Kind = kind;
				textEdit.ShowClearButton = ShowClearButton;

				// Layout parameters are left alone for PickerEditElement rows.
				if (!(this is PickerEditElement))
				{
					// Aligned label: fixed width and no weight, with the edit taking all remaining
					// space after a HorizontalSpacing gap.
					if (showText && alignWithText)
					{
						LinearLayout.LayoutParams textLayoutParams = (LinearLayout.LayoutParams)TextView.LayoutParameters;
						textLayoutParams.Width = (int)EffectiveTextWidth;
						textLayoutParams.Weight = 0;
						TextView.LayoutParameters = textLayoutParams;

						LinearLayout.LayoutParams textEditLayoutParams = (LinearLayout.LayoutParams)textEdit.LayoutParameters;
						textEditLayoutParams.Width = ViewGroup.LayoutParams.MatchParent;
						textEditLayoutParams.Weight = 1;
						// The edit's top margin is VerticalSpacing plus 3dip; its bottom margin is
						// VerticalSpacing.
						textEditLayoutParams.SetMargins((int)HorizontalSpacing, (int)VerticalSpacing + Graphics.DipToPixels(3), 0, (int)VerticalSpacing);
						textEdit.LayoutParameters = textEditLayoutParams;
					}
					else if (showText)
					{
						LinearLayout.LayoutParams textLayoutParams = (LinearLayout.LayoutParams)TextView.LayoutParameters;
						textLayoutParams.Width = ViewGroup.LayoutParams.MatchParent;
						textLayoutParams.Weight = 1;
						TextView.LayoutParameters = textLayoutParams;

						LinearLayout.LayoutParams textEditLayoutParams = (LinearLayout.LayoutParams)textEdit.LayoutParameters;
						textEditLayoutParams.Width = ViewGroup.LayoutParams.WrapContent;
						textEditLayoutParams.Weight = 0;
						textEditLayoutParams.SetMargins(0, (int)VerticalSpacing + Graphics.DipToPixels(3), 0, (int)VerticalSpacing);
						textEdit.LayoutParameters = textEditLayoutParams;
					}
					else
					{
						TextView.Visibility = ViewStates.Gone;

						LinearLayout.LayoutParams textEditLayoutParams = (LinearLayout.LayoutParams)textEdit.LayoutParameters;
						textEditLayoutParams.Width = ViewGroup.LayoutParams.MatchParent;
						textEditLayoutParams.Weight = 0;
						textEditLayoutParams.SetMargins(0, (int)VerticalSpacing + Graphics.DipToPixels(3), 0, (int)VerticalSpacing);
						textEdit.LayoutParameters = textEditLayoutParams;
					}
				}

				// Done last, after the view has the new text and options.
				if (heightNeedsUpdate)
				{
					ComputeTextEditHeight();
				}
				else if (heightWasSet)
				{
					Height = DefaultHeight;
				}
			}
		}

		/// <summary>
		/// View for this element: the label view from ImageLabelElementView with a borderless,
		/// unpadded TextEdit appended to layout3.
		/// </summary>
		protected class ImageLabelWithTextEditElementView : ImageLabelElementView, IElementViewWithEditableView
		{
			protected TextEdit textEdit;

			public ImageLabelWithTextEditElementView(Context context, ImageLabelWithTextEditElement element) : base(context, element)
			{
				textEdit = new TextEdit(context);
				textEdit.Background = null;
				textEdit.VerticalAlignment = VerticalAlignments.Center;
				textEdit.SetPadding(0, 0, 0, 0);

				LinearLayout.LayoutParams textEditLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
				textEditLayoutParams.Weight = 0;
				textEditLayoutParams.SetMargins((int)element.HorizontalSpacing, (int)element.VerticalSpacing + Graphics.DipToPixels(3), 0, (int)element.VerticalSpacing);
				textEdit.LayoutParameters = textEditLayoutParams;

				// User edits go straight into the field, bypassing the TextEditText setter and its
				// normalization. The height is recomputed and TextEditTextChanged is raised with
				// the element as sender. All of this is skipped while the element is populating,
				// so text set by PopulateView is not echoed back.
				textEdit.Changed += (sender, e) =>
				{
					if (!((ImageLabelWithTextEditElement)this.element).populating)
					{
						((ImageLabelWithTextEditElement)this.element).textEditText = textEdit.Text;
						((ImageLabelWithTextEditElement)this.element).ComputeTextEditHeight();

						if (((ImageLabelWithTextEditElement)this.element).TextEditTextChanged != null)
						{
							((ImageLabelWithTextEditElement)this.element).TextEditTextChanged(this.element, EventArgs.Empty);
						}
					}
				};

				layout3.AddView(textEdit);
			}

			public TextEdit TextEdit
			{
				get
				{
					return textEdit;
				}
			}

			/// <summary>
			/// Exposes the TextEdit as the editable view through the interface.
			/// </summary>
			View IElementViewWithEditableView.EditableView
			{
				get
				{
					return textEdit;
				}
			}
		}
	}
}
