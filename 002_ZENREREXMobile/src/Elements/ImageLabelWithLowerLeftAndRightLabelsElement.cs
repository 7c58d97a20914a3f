/*
 * Extends the image-with-right-label list element with a second row of text beneath the main and
 * right labels. The nested view turns layout3 vertical, moves the main and right labels into an
 * upper horizontal row and builds a lower row holding a multi-line left label and a right label.
 * BeforePopulate copies trimmed texts, colours and font sizes onto the lower labels. PopulateView
 * decides which lower label gets the leftover row width, and it hides the lower-right label when
 * that label's text is blank. Height adds the lower row to the base height by measuring the
 * lower-left text in a throwaway TextView. LowerRightTextWidth measures and caches the natural
 * width of the lower-right text, which also narrows the width left for the lower-left text.
 */
namespace ZENREREX.Mobile.Elements
{
	public class ImageLabelWithLowerLeftAndRightLabelsElement : ZENREREX.Core.UI.ImageLabelWithRightLabelElement
	{
		private string lowerLeftText;
		/// <summary>
		/// Together with lowerLeftTextColorIsForeground, records whether lowerLeftTextColor equals
		/// one of the two standard foreground colours; the setter and the full constructor keep
		/// these flags in step with the colour.
		/// </summary>
		private bool lowerLeftTextColorIsForegroundGray;
		private string lowerRightText;
		private bool lowerRightTextColorIsForeground;
		/// <summary>
		/// The lower-right text seen at the last width read; LowerRightTextWidth measures again
		/// when the current text differs from it.
		/// </summary>
		private string lastLowerRightText;
		private ZENREREX.Core.UI.Color lowerLeftTextColor = ZENREREX.Core.UI.Color.Foreground;
		private bool lowerLeftTextColorIsForeground = true;
		private float lowerLeftTextFontSize = ZENREREX.Core.UI.FontSizes.Small;
		/// <summary>
		/// These defaults agree with each other: the gray colour has its gray flag set, and the
		/// foreground flag is left false.
		/// </summary>
		private ZENREREX.Core.UI.Color lowerRightTextColor = ZENREREX.Core.UI.Color.ForegroundGray;
		private bool lowerRightTextColorIsForegroundGray = true;
		private float lowerRightTextFontSize = ZENREREX.Core.UI.FontSizes.Small;
		/// <summary>
		/// True gives the lower-right label its natural width and lets the lower-left label take
		/// the rest of the row; false reverses the roles. Only PopulateView reads it.
		/// </summary>
		private bool lowerRightTextShowCompletely = true;
		/// <summary>
		/// Cached natural width of the lower-right text in pixels; zero forces a fresh measure on
		/// the next read.
		/// </summary>
		private ZENREREX.Core.UI.Width lowerRightTextWidth = (ZENREREX.Core.UI.Width)0;
		/// <summary>
		/// Used by Height, which subtracts twice the vertical spacing from it before comparing it
		/// with the lower-left row height.
		/// </summary>
		private ZENREREX.Core.UI.Height lowerRightTextHeight = (ZENREREX.Core.UI.Height)0;
		public ImageLabelWithLowerLeftAndRightLabelsElement()
		{
		}
		public ImageLabelWithLowerLeftAndRightLabelsElement(ZENREREX.Core.UI.Image image, string text, ZENREREX.Core.UI.Color textColor, string rightText, ZENREREX.Core.UI.Color rightTextColor, string lowerLeftText, ZENREREX.Core.UI.Color lowerLeftTextColor, string lowerRightText, ZENREREX.Core.UI.Color lowerRightTextColor) : 
				base(image, text, textColor, rightText, rightTextColor)
		{
			// Both upper labels are top-aligned, matching the lower labels, which the view
			// constructor also aligns to the top.
			TextVerticalAlignment = ZENREREX.Core.UI.VerticalAlignments.Top;
			RightTextVerticalAlignment = ZENREREX.Core.UI.VerticalAlignments.Top;
			this.lowerLeftText = lowerLeftText;
			this.lowerLeftTextColor = lowerLeftTextColor;
			lowerLeftTextColorIsForeground = this.lowerLeftTextColor == ZENREREX.Core.UI.Color.Foreground;
			lowerLeftTextColorIsForegroundGray = this.lowerLeftTextColor == ZENREREX.Core.UI.Color.ForegroundGray;
			this.lowerRightText = lowerRightText;
			this.lowerRightTextColor = lowerRightTextColor;
			lowerRightTextColorIsForeground = this.lowerRightTextColor == ZENREREX.Core.UI.Color.Foreground;
			lowerRightTextColorIsForegroundGray = this.lowerRightTextColor == ZENREREX.Core.UI.Color.ForegroundGray;
		}
		public string LowerLeftText
		{
			get
			{
				return lowerLeftText;
			}
			set
			{
				lowerLeftText = value;
			}
		}
		public ZENREREX.Core.UI.Color LowerLeftTextColor
		{
			get
			{
				// When a flag is set, the named standard colour is returned; any other colour is
				// returned as stored.
				if (!lowerLeftTextColorIsForeground)
				{
					if (!lowerLeftTextColorIsForegroundGray)
					{
						return lowerLeftTextColor;
					}
					return ZENREREX.Core.UI.Color.ForegroundGray;
				}
				return ZENREREX.Core.UI.Color.Foreground;
			}
			set
			{
				lowerLeftTextColor = value;
				lowerLeftTextColorIsForeground = lowerLeftTextColor == ZENREREX.Core.UI.Color.Foreground;
				lowerLeftTextColorIsForegroundGray = lowerLeftTextColor == ZENREREX.Core.UI.Color.ForegroundGray;
			}
		}
		public float LowerLeftTextFontSize
		{
			get
			{
				return lowerLeftTextFontSize;
			}
			set
			{
				lowerLeftTextFontSize = value;
			}
		}
		public string LowerRightText
		{
			get
			{
				return lowerRightText;
			}
			set
			{
				lowerRightText = value;
			}
		}
		public ZENREREX.Core.UI.Color LowerRightTextColor
		{
			get
			{
				if (!lowerRightTextColorIsForeground)
				{
					if (!lowerRightTextColorIsForegroundGray)
					{
						return lowerRightTextColor;
					}
					return ZENREREX.Core.UI.Color.ForegroundGray;
				}
				return ZENREREX.Core.UI.Color.Foreground;
			}
			set
			{
				lowerRightTextColor = value;
				lowerRightTextColorIsForeground = lowerRightTextColor == ZENREREX.Core.UI.Color.Foreground;
				lowerRightTextColorIsForegroundGray = lowerRightTextColor == ZENREREX.Core.UI.Color.ForegroundGray;
			}
		}
		public float LowerRightTextFontSize
		{
			get
			{
				return lowerRightTextFontSize;
			}
			set
			{
				lowerRightTextFontSize = value;
			}
		}
		public bool LowerRightTextShowCompletely
		{
			get
			{
				return lowerRightTextShowCompletely;
			}
			set
			{
				lowerRightTextShowCompletely = value;
			}
		}
		public ZENREREX.Core.UI.Width LowerMaximumTextWidth
		{
			get
			{
				// Only non-blank lower-right text reserves room. Example: base width 600,
				// lower-right text measuring 90 and HorizontalSpacing 8 leave 600 - 90 - 8 = 502
				// for the lower-left text.
				if (ZENREREX.Core.Text.Trim(lowerRightText).Length > 0)
				{
					return (ZENREREX.Core.UI.Width)((int)base.MaximumTextWidth - (int)LowerRightTextWidth - (int)this.HorizontalSpacing);
				}
				return base.MaximumTextWidth;
			}
		}
		public ZENREREX.Core.UI.Width LowerRightTextWidth
		{
			get
			{
				// String != compares by value, so only a changed text or an empty cache triggers a
				// new measure; a changed font size alone reuses the cached width.
				if (lowerRightTextWidth == (ZENREREX.Core.UI.Width)0 || lowerRightText != lastLowerRightText)
				{
					// A temporary single-line view measures the text without touching the live
					// label, and the using block disposes it afterwards.
					using (ZENREREX.Core.UI.TextView newLowerRightTextView = new ZENREREX.Core.UI.TextView())
					{
						// Initialize
						newLowerRightTextView.MultiLine = false;
						newLowerRightTextView.Text = lowerRightText;
						newLowerRightTextView.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
						newLowerRightTextView.AutoLinkMask = 0;
						newLowerRightTextView.FontSize = lowerRightTextFontSize;
						newLowerRightTextView.FontBold = false;
						newLowerRightTextView.FontItalic = false;
						// Measure
						int widthMeasureSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec(0, Android.Views.MeasureSpecMode.Unspecified);
						int heightMeasureSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec(0, Android.Views.MeasureSpecMode.Unspecified);
						newLowerRightTextView.Measure(widthMeasureSpec, heightMeasureSpec);
						lowerRightTextWidth = (ZENREREX.Core.UI.Width)newLowerRightTextView.MeasuredWidth;
					}
				}
				// Recorded on every read, so a later read with the same text returns the cached
				// width.
				lastLowerRightText = lowerRightText;
				return lowerRightTextWidth;
			}
		}
		protected ZENREREX.Core.UI.Height LowerRightTextHeight
		{
			get
			{
				return lowerRightTextHeight;
			}
			set
			{
				if (lowerRightTextHeight != value)
				{
					lowerRightTextHeight = value;
				}
			}
		}
		public override ZENREREX.Core.UI.Height Height
		{
			get
			{
				// Determine height of lower left text
				ZENREREX.Core.UI.Height lowerLeftTextRowHeight;
				// The lower-left text is measured only when ElementList is set; otherwise its row
				// height counts as zero.
				if (ElementList != null)
				{
					// A throwaway multi-line view measures how the lower-left text wraps,
					// independent of any live view.
					using (ZENREREX.Core.UI.TextView newLowerLeftTextView = new ZENREREX.Core.UI.TextView())
					{
						// Initialize
						newLowerLeftTextView.MultiLine = true;
						newLowerLeftTextView.Text = lowerLeftText;
						newLowerLeftTextView.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
						newLowerLeftTextView.AutoLinkMask = 0;
						newLowerLeftTextView.FontSize = lowerLeftTextFontSize;
						newLowerLeftTextView.FontBold = false;
						newLowerLeftTextView.FontItalic = false;
						newLowerLeftTextView.VerticalAlignment = ZENREREX.Core.UI.VerticalAlignments.Top;
						// Measure
						ZENREREX.Core.UI.Width maximumTextWidth = LowerMaximumTextWidth;
						int widthMeasureSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec((int)maximumTextWidth, Android.Views.MeasureSpecMode.AtMost);
						int heightMeasureSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec(0, Android.Views.MeasureSpecMode.Unspecified);
						newLowerLeftTextView.Measure(widthMeasureSpec, heightMeasureSpec);
						lowerLeftTextRowHeight = (ZENREREX.Core.UI.Height)newLowerLeftTextView.MeasuredHeight;
					}
				}
				else
				{
					lowerLeftTextRowHeight = (ZENREREX.Core.UI.Height)0;
				}
				// Calculate new height
				ZENREREX.Core.UI.Height newHeight = (ZENREREX.Core.UI.Height)(
						(int)(base.Height)
						+
						(int)this.VerticalSpacing / 2
						+
						System.Math.Max((int)lowerRightTextHeight - 2 * (int)this.VerticalSpacing, (int)lowerLeftTextRowHeight)
						-
						4
				);
				// The expression above adds half the vertical spacing (integer division) plus the
				// larger of two values: the lower-right height less twice the spacing, or the
				// lower-left row. It then subtracts 4. Example: base 100, VerticalSpacing 10,
				// lower-right height 0 and lower-left row 40 give 100 + 5 + max(-20, 40) - 4 =
				// 141. A positive MaximumHeight of 120 caps this to 120, while zero or less leaves
				// it uncapped.
				ZENREREX.Core.UI.Height maximumNewHeight = this.MaximumHeight;
				if ((int)maximumNewHeight > 0)
				{
					return (ZENREREX.Core.UI.Height)System.Math.Min((int)newHeight, (int)maximumNewHeight);
				}
				return newHeight;
			}
			set
			{
				base.Height = value;
			}
		}
		public override System.Type ViewType
		{
			get
			{
				return typeof(ZENREREX.Mobile.Elements.ImageLabelWithLowerLeftAndRightLabelsElement.ImageLabelWithLowerLeftAndRightLabelsElementView);
			}
		}
		public override ZENREREX.Core.UI.Element.ElementView GetView()
		{
			return new ZENREREX.Mobile.Elements.ImageLabelWithLowerLeftAndRightLabelsElement.ImageLabelWithLowerLeftAndRightLabelsElementView(base.Context, this);
		}
		public override void PopulateView(Android.Views.View view)
		{
			base.PopulateView(view);
			if (view is ZENREREX.Mobile.Elements.ImageLabelWithLowerLeftAndRightLabelsElement.ImageLabelWithLowerLeftAndRightLabelsElementView)
			{
				ZENREREX.Mobile.Elements.ImageLabelWithLowerLeftAndRightLabelsElement.ImageLabelWithLowerLeftAndRightLabelsElementView currentView = (ZENREREX.Mobile.Elements.ImageLabelWithLowerLeftAndRightLabelsElement.ImageLabelWithLowerLeftAndRightLabelsElementView)view;
				ZENREREX.Core.UI.TextView lowerLeftTextView = currentView.LowerLeftTextView;
				ZENREREX.Core.UI.TextView lowerRightTextView = currentView.LowerRightTextView;
				// Widths, texts and colours of the lower row are set only for non-blank
				// lower-right text. Otherwise only the lower-right label is hidden, and the
				// lower-left label keeps its earlier layout and the text BeforePopulate gave it.
				if (ZENREREX.Core.Text.Trim(lowerRightText).Length > 0)
				{
					// In a horizontal LinearLayout, the MatchParent label with weight 1 absorbs
					// the space left after the WrapContent label takes its natural width. So here
					// the lower-right text is shown in full and the lower-left text gets the
					// remainder.
					if (lowerRightTextShowCompletely)
					{
						ZENREREX.Core.UI.TextView newLowerLeftTextView = currentView.LowerLeftTextView;
						// The cast relies on the label sitting in layout5, a LinearLayout; other
						// layout params would throw InvalidCastException.
						Android.Widget.LinearLayout.LayoutParams newLowerLeftLayoutParams = (Android.Widget.LinearLayout.LayoutParams)newLowerLeftTextView.LayoutParameters;
						newLowerLeftLayoutParams.Width = Android.Views.ViewGroup.LayoutParams.MatchParent;
						newLowerLeftLayoutParams.Weight = 1;
						newLowerLeftTextView.LayoutParameters = newLowerLeftLayoutParams;
						ZENREREX.Core.UI.TextView newLowerRightTextView = currentView.LowerRightTextView;
						Android.Widget.LinearLayout.LayoutParams newLowerRightLayoutParams = (Android.Widget.LinearLayout.LayoutParams)newLowerRightTextView.LayoutParameters;
						newLowerRightLayoutParams.Width = Android.Views.ViewGroup.LayoutParams.WrapContent;
						newLowerRightLayoutParams.Weight = 0;
						newLowerRightTextView.LayoutParameters = newLowerRightLayoutParams;
					}
					else
					{
						// The roles are reversed: the lower-left label keeps its natural width and
						// the lower-right label takes the remainder.
						ZENREREX.Core.UI.TextView newLowerLeftTextView = currentView.LowerLeftTextView;
						Android.Widget.LinearLayout.LayoutParams newLowerLeftLayoutParams = (Android.Widget.LinearLayout.LayoutParams)newLowerLeftTextView.LayoutParameters;
						newLowerLeftLayoutParams.Width = Android.Views.ViewGroup.LayoutParams.WrapContent;
						newLowerLeftLayoutParams.Weight = 0;
						newLowerLeftTextView.LayoutParameters = newLowerLeftLayoutParams;
						ZENREREX.Core.UI.TextView newLowerRightTextView = currentView.LowerRightTextView;
						Android.Widget.LinearLayout.LayoutParams newLowerRightLayoutParams = (Android.Widget.LinearLayout.LayoutParams)newLowerRightTextView.LayoutParameters;
						newLowerRightLayoutParams.Width = Android.Views.ViewGroup.LayoutParams.MatchParent;
						newLowerRightLayoutParams.Weight = 1;
						newLowerRightTextView.LayoutParameters = newLowerRightLayoutParams;
					}
					// Lower left text
					lowerLeftTextView.Text = lowerLeftText;
					// The core colour is converted to an Android colour and applied directly to
					// the label.
					lowerLeftTextView.SetTextColor((Android.Graphics.Color)LowerLeftTextColor);
					lowerLeftTextView.HorizontalAlignment = ZENREREX.Core.UI.HorizontalAlignments.Left;
					// Lower right text
					lowerRightTextView.Text = lowerRightText;
					lowerRightTextView.SetTextColor((Android.Graphics.Color)LowerRightTextColor);
					lowerRightTextView.HorizontalAlignment = ZENREREX.Core.UI.HorizontalAlignments.Right;
					lowerRightTextView.Visibility = Android.Views.ViewStates.Visible;
				}
				else
				{
					lowerRightTextView.Visibility = Android.Views.ViewStates.Gone;
				}
			}
		}
		public override void BeforePopulate()
		{
			// This direct cast requires currentView to be this element's view type; any other view
			// type throws InvalidCastException, and a null view fails at the first member access.
			ZENREREX.Mobile.Elements.ImageLabelWithLowerLeftAndRightLabelsElement.ImageLabelWithLowerLeftAndRightLabelsElementView elementView = (ZENREREX.Mobile.Elements.ImageLabelWithLowerLeftAndRightLabelsElement.ImageLabelWithLowerLeftAndRightLabelsElementView)currentView;
			elementView.LowerLeftTextView.Text = ZENREREX.Core.Text.Trim(lowerLeftText);
			elementView.LowerLeftTextView.TextColor = LowerLeftTextColor;
			elementView.LowerLeftTextView.FontSize = lowerLeftTextFontSize;
			elementView.LowerRightTextView.Text = ZENREREX.Core.Text.Trim(lowerRightText);
			elementView.LowerRightTextView.TextColor = LowerRightTextColor;
			elementView.LowerRightTextView.FontSize = lowerRightTextFontSize;
			// The lower labels are filled before the base populate runs.
			base.BeforePopulate();
		}
		protected class ImageLabelWithLowerLeftAndRightLabelsElementView : ZENREREX.Core.UI.ImageLabelWithRightLabelElement.ImageLabelWithRightLabelElementView
		{
			protected ZENREREX.Core.UI.TextView lowerLeftTextView;
			protected ZENREREX.Core.UI.TextView lowerRightTextView;
			protected Android.Widget.LinearLayout layout4;
			protected Android.Widget.LinearLayout layout5;
			public ImageLabelWithLowerLeftAndRightLabelsElementView(Android.Content.Context context, ZENREREX.Mobile.Elements.ImageLabelWithLowerLeftAndRightLabelsElement element) : base(context, element)
			{
				// Remove views
				layout3.RemoveView(textView);
				// Both upper labels are detached so they can be re-parented into the upper row;
				// Android will not add a view that already has a parent.
				layout3.RemoveView(rightTextView);
				// Change layout of text views
				layout3.Orientation = Android.Widget.Orientation.Vertical;
				// The cast assumes the base view gave the main label LinearLayout params;
				// SetMargins overwrites all four margins.
				Android.Widget.LinearLayout.LayoutParams textViewLayoutParams = (Android.Widget.LinearLayout.LayoutParams)textView.LayoutParameters;
				textViewLayoutParams.SetMargins(0, (int)element.VerticalSpacing, 0, (int)element.VerticalSpacing);
				textViewLayoutParams.Height = Android.Views.ViewGroup.LayoutParams.WrapContent;
				textView.LayoutParameters = textViewLayoutParams;
				Android.Widget.LinearLayout.LayoutParams rightTextViewLayoutParams = (Android.Widget.LinearLayout.LayoutParams)rightTextView.LayoutParameters;
				// The left margin separates the right label from the main text within the upper
				// row.
				rightTextViewLayoutParams.SetMargins((int)element.HorizontalSpacing, (int)element.VerticalSpacing, 0, (int)element.VerticalSpacing);
				rightTextViewLayoutParams.Height = Android.Views.ViewGroup.LayoutParams.WrapContent;
				rightTextView.LayoutParameters = rightTextViewLayoutParams;
				// Set up upper layout
				layout4 = new Android.Widget.LinearLayout(context);
				layout4.Orientation = Android.Widget.Orientation.Horizontal;
				Android.Widget.LinearLayout.LayoutParams upperLayoutLayoutParams = new Android.Widget.LinearLayout.LayoutParams(
						Android.Views.ViewGroup.LayoutParams.MatchParent,
						Android.Views.ViewGroup.LayoutParams.WrapContent);
				upperLayoutLayoutParams.SetMargins(0, 0, 0, 0);
				layout4.LayoutParameters = upperLayoutLayoutParams;
				layout4.AddView(textView);
				layout4.AddView(rightTextView);
				// layout4 is added before layout5, which puts the upper row above the lower row.
				layout3.AddView(layout4);
				// Set up lower layout
				layout5 = new Android.Widget.LinearLayout(context);
				layout5.Orientation = Android.Widget.Orientation.Horizontal;
				Android.Widget.LinearLayout.LayoutParams lowerLayoutLayoutParams = new Android.Widget.LinearLayout.LayoutParams(
						Android.Views.ViewGroup.LayoutParams.MatchParent,
						Android.Views.ViewGroup.LayoutParams.WrapContent);
				lowerLayoutLayoutParams.SetMargins(0, 0, 0, 0);
				layout5.LayoutParameters = lowerLayoutLayoutParams;
				layout3.AddView(layout5);
				// Set up lower left text
				lowerLeftTextView = new ZENREREX.Core.UI.TextView(context);
				lowerLeftTextView.Id = 2;
				Android.Widget.LinearLayout.LayoutParams lowerLeftTextLayoutParams = new Android.Widget.LinearLayout.LayoutParams(
						Android.Views.ViewGroup.LayoutParams.MatchParent,
						Android.Views.ViewGroup.LayoutParams.WrapContent);
				// Only a bottom margin is set, because the upper labels' own bottom margins
				// already separate the two rows.
				lowerLeftTextLayoutParams.SetMargins(0, 0, 0, (int)element.VerticalSpacing);
				lowerLeftTextView.LayoutParameters = lowerLeftTextLayoutParams;
				lowerLeftTextView.FontSize = element.lowerLeftTextFontSize;
				// Gray is only the starting colour; BeforePopulate and PopulateView apply the
				// configured colours.
				lowerLeftTextView.TextColor = ZENREREX.Core.UI.Color.ForegroundGray;
				lowerLeftTextView.VerticalAlignment = ZENREREX.Core.UI.VerticalAlignments.Top;
				lowerLeftTextView.MultiLine = true;
				layout5.AddView(lowerLeftTextView);
				// Set up lower right text
				lowerRightTextView = new ZENREREX.Core.UI.TextView(context);
				lowerRightTextView.Id = 3;
				// The starting width is the natural width from LowerRightTextWidth, which also
				// fills the element's cache. PopulateView switches it to WrapContent or
				// MatchParent whenever lower-right text is present.
				Android.Widget.LinearLayout.LayoutParams lowerRightTextLayoutParams = new Android.Widget.LinearLayout.LayoutParams(
						(int)element.LowerRightTextWidth,
						Android.Views.ViewGroup.LayoutParams.WrapContent);
				// The left margin equals the HorizontalSpacing that LowerMaximumTextWidth
				// subtracts, so the measured lower-left height follows the real row layout.
				lowerRightTextLayoutParams.SetMargins((int)element.HorizontalSpacing, 0, 0, (int)element.VerticalSpacing);
				lowerRightTextView.LayoutParameters = lowerRightTextLayoutParams;
				lowerRightTextView.FontSize = element.lowerRightTextFontSize;
				lowerRightTextView.TextColor = ZENREREX.Core.UI.Color.ForegroundGray;
				lowerRightTextView.VerticalAlignment = ZENREREX.Core.UI.VerticalAlignments.Top;
				lowerRightTextView.MultiLine = true;
				layout5.AddView(lowerRightTextView);
			}
			public ZENREREX.Core.UI.TextView LowerLeftTextView
			{
				get
				{
					return lowerLeftTextView;
				}
			}
			public ZENREREX.Core.UI.TextView LowerRightTextView
			{
				get
				{
					return lowerRightTextView;
				}
			}
			public Android.Widget.LinearLayout Layout4
			{
				get
				{
					return layout4;
				}
			}
			public Android.Widget.LinearLayout Layout5
			{
				get
				{
					return layout5;
				}
			}
		}
	}
}
