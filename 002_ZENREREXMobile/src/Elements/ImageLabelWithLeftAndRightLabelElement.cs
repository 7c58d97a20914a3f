/*
 * Extends the image-with-right-label list element with a fixed-width, multi-line label placed to
 * the left of the main text. The nested view moves the main text out of layout3 into a new
 * RelativeLayout, puts the left label in front of it and moves the right label back to the end of
 * layout3. BeforePopulate copies the trimmed left text, its colour and its font size onto that
 * label. When the label has text, PopulateView measures it and stores its height, which the Height
 * override combines with the base height. MaximumTextWidth reserves the left label's width plus
 * spacing whenever the left text is not blank.
 */
namespace ZENREREX.Mobile.Elements
{
	public class ImageLabelWithLeftAndRightLabelElement : ZENREREX.Core.UI.ImageLabelWithRightLabelElement
	{
		private string leftText;
		/// <summary>
		/// Together with leftTextColorIsForeground, records whether leftTextColor equals one of the
		/// two standard foreground colours; the setter and the full constructor refresh both flags
		/// along with the colour.
		/// </summary>
		private bool leftTextColorIsForegroundGray;
		private ZENREREX.Core.UI.Color leftTextColor = ZENREREX.Core.UI.Color.Foreground;
		private bool leftTextColorIsForeground = true;
		private float leftTextFontSize = ZENREREX.Core.UI.FontSizes.Small;
		/// <summary>
		/// Zero means no minimum, so LeftTextWidth falls back to its mode-based width.
		/// </summary>
		private ZENREREX.Core.UI.Width leftTextMinimumWidth = (ZENREREX.Core.UI.Width)0;
		/// <summary>
		/// Measured height of the left label including vertical spacing, written by PopulateView;
		/// zero while the label is hidden or not yet measured.
		/// </summary>
		private ZENREREX.Core.UI.Height leftTextHeight = (ZENREREX.Core.UI.Height)0;
		public ImageLabelWithLeftAndRightLabelElement()
		{
		}
		/// <summary>
		/// The colour flags are derived here the same way as in the LeftTextColor setter, so the
		/// getter behaves the same for an element built this way.
		/// </summary>
		public ImageLabelWithLeftAndRightLabelElement(ZENREREX.Core.UI.Image image, string leftText, ZENREREX.Core.UI.Color leftTextColor, string text, ZENREREX.Core.UI.Color textColor, string rightText, ZENREREX.Core.UI.Color rightTextColor) : 
				base(image, text, textColor, rightText, rightTextColor)
		{
			this.leftText = leftText;
			this.leftTextColor = leftTextColor;
			leftTextColorIsForeground = this.leftTextColor == ZENREREX.Core.UI.Color.Foreground;
			leftTextColorIsForegroundGray = this.leftTextColor == ZENREREX.Core.UI.Color.ForegroundGray;
		}
		public string LeftText
		{
			get
			{
				return leftText;
			}
			set
			{
				leftText = value;
			}
		}
		public ZENREREX.Core.UI.Color LeftTextColor
		{
			get
			{
				// When a flag is set, the named standard colour is returned instead of the stored
				// value; any other colour is returned as stored.
				if (!leftTextColorIsForeground)
				{
					if (!leftTextColorIsForegroundGray)
					{
						return leftTextColor;
					}
					return ZENREREX.Core.UI.Color.ForegroundGray;
				}
				return ZENREREX.Core.UI.Color.Foreground;
			}
			set
			{
				leftTextColor = value;
				leftTextColorIsForeground = leftTextColor == ZENREREX.Core.UI.Color.Foreground;
				leftTextColorIsForegroundGray = leftTextColor == ZENREREX.Core.UI.Color.ForegroundGray;
			}
		}
		public float LeftTextFontSize
		{
			get
			{
				return leftTextFontSize;
			}
			set
			{
				leftTextFontSize = value;
			}
		}
		public override ZENREREX.Core.UI.Width MaximumTextWidth
		{
			get
			{
				// Only non-blank left text reserves room. Example: base width 600, LeftTextWidth
				// 128 and HorizontalSpacing 8 leave 600 - 128 - 8 = 464 for the main text.
				if (ZENREREX.Core.Text.Trim(leftText).Length > 0)
				{
					return (ZENREREX.Core.UI.Width)((int)base.MaximumTextWidth - (int)LeftTextWidth - (int)this.HorizontalSpacing);
				}
				return base.MaximumTextWidth;
			}
		}
		public ZENREREX.Core.UI.Width LeftTextMinimumWidth
		{
			get
			{
				return leftTextMinimumWidth;
			}
			set
			{
				leftTextMinimumWidth = value;
			}
		}
		public ZENREREX.Core.UI.Width LeftTextWidth
		{
			get
			{
				// The width is chosen from the device mode and orientation at each read, then
				// raised to LeftTextMinimumWidth.
				ZENREREX.Core.UI.Width simpleLeftTextWidth;
				if (Global.UseTabletMode)
				{
					simpleLeftTextWidth = (ZENREREX.Core.UI.Width)ZENREREX.Core.UI.Graphics.DipToPixels(128f);
				}
				else if (ZENREREX.Core.Device.IsLandscape)
				{
					simpleLeftTextWidth = (ZENREREX.Core.UI.Width)ZENREREX.Core.UI.Graphics.DipToPixels(92f);
				}
				else
				{
					simpleLeftTextWidth = (ZENREREX.Core.UI.Width)ZENREREX.Core.UI.Graphics.DipToPixels(64f);
				}
				// Example: if the mode-based width converts to 128 pixels and LeftTextMinimumWidth
				// is 150, the result is 150; with the default minimum of 0 it stays 128.
				return (ZENREREX.Core.UI.Width)System.Math.Max((int)simpleLeftTextWidth, (int)leftTextMinimumWidth);
			}
		}
		protected ZENREREX.Core.UI.Height LeftTextHeight
		{
			get
			{
				return leftTextHeight;
			}
			set
			{
				if (leftTextHeight != value)
				{
					leftTextHeight = value;
				}
			}
		}
		public override ZENREREX.Core.UI.Height Height
		{
			get
			{
				// The row is as tall as the taller of the base content and the measured left
				// label. Example: base 80 and left label 120 give 120; a MaximumHeight of 100 caps
				// this to 100, and a MaximumHeight of 0 applies no cap.
				ZENREREX.Core.UI.Height newHeight = (ZENREREX.Core.UI.Height)System.Math.Max((int)base.Height, (int)leftTextHeight);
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
				return typeof(ZENREREX.Mobile.Elements.ImageLabelWithLeftAndRightLabelElement.ImageLabelWithLeftAndRightLabelElementView);
			}
		}
		public override ZENREREX.Core.UI.Element.ElementView GetView()
		{
			return new ZENREREX.Mobile.Elements.ImageLabelWithLeftAndRightLabelElement.ImageLabelWithLeftAndRightLabelElementView(base.Context, this);
		}
		public override void PopulateView(Android.Views.View view)
		{
			base.PopulateView(view);
			if (view is ZENREREX.Mobile.Elements.ImageLabelWithLeftAndRightLabelElement.ImageLabelWithLeftAndRightLabelElementView)
			{
				ZENREREX.Mobile.Elements.ImageLabelWithLeftAndRightLabelElement.ImageLabelWithLeftAndRightLabelElementView currentView = (ZENREREX.Mobile.Elements.ImageLabelWithLeftAndRightLabelElement.ImageLabelWithLeftAndRightLabelElementView)view;
				ZENREREX.Core.UI.TextView leftTextView = currentView.LeftTextView;
				ZENREREX.Core.UI.TextView textView = currentView.TextView;
				// The text checked here is the trimmed text set by BeforePopulate, so
				// whitespace-only left text hides the label.
				if (leftTextView.Text != null && leftTextView.Text.Length > 0)
				{
					leftTextView.Visibility = Android.Views.ViewStates.Visible;
					if (leftTextView.MultiLine)
					{
						int heightMeasureSpec;
						// Measuring at most LeftTextWidth wide makes the multi-line label wrap at
						// that width; the unspecified height spec lets it report its full wrapped
						// height.
						int widthMeasureSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec((int)LeftTextWidth, Android.Views.MeasureSpecMode.AtMost);
						heightMeasureSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec(0, Android.Views.MeasureSpecMode.Unspecified);
						leftTextView.Measure(widthMeasureSpec, heightMeasureSpec);
						// Vertical spacing is added above and below to match the label's margins,
						// so Height reserves room for them too.
						int newLeftTextHeight = leftTextView.MeasuredHeight + 2 * (int)this.VerticalSpacing;
						LeftTextHeight = (ZENREREX.Core.UI.Height)newLeftTextHeight;
						return;
					}
				}
				else
				{
					leftTextView.Visibility = Android.Views.ViewStates.Gone;
					// Resetting to zero keeps an earlier measurement from holding the row tall
					// after the left text is removed.
					LeftTextHeight = (ZENREREX.Core.UI.Height)0;
				}
			}
		}
		public override void BeforePopulate()
		{
			// Views of another type are skipped here, but the base populate still runs.
			if (currentView is ZENREREX.Mobile.Elements.ImageLabelWithLeftAndRightLabelElement.ImageLabelWithLeftAndRightLabelElementView)
			{
				ZENREREX.Mobile.Elements.ImageLabelWithLeftAndRightLabelElement.ImageLabelWithLeftAndRightLabelElementView elementView = (ZENREREX.Mobile.Elements.ImageLabelWithLeftAndRightLabelElement.ImageLabelWithLeftAndRightLabelElementView)currentView;
				elementView.LeftTextView.Text = ZENREREX.Core.Text.Trim(leftText);
				elementView.LeftTextView.TextColor = LeftTextColor;
				elementView.LeftTextView.FontSize = leftTextFontSize;
			}
			base.BeforePopulate();
		}
		protected class ImageLabelWithLeftAndRightLabelElementView : ZENREREX.Core.UI.ImageLabelWithRightLabelElement.ImageLabelWithRightLabelElementView
		{
			protected Android.Widget.RelativeLayout layout4;
			protected ZENREREX.Core.UI.TextView leftTextView;
			public ImageLabelWithLeftAndRightLabelElementView(Android.Content.Context context, ZENREREX.Mobile.Elements.ImageLabelWithLeftAndRightLabelElement element) : base(context, element)
			{
				// Remove views
				layout3.RemoveView(textView);
				// Set up layout
				layout4 = new Android.Widget.RelativeLayout(context);
				Android.Widget.LinearLayout.LayoutParams layoutParams = new Android.Widget.LinearLayout.LayoutParams(
						Android.Views.ViewGroup.LayoutParams.MatchParent,
						Android.Views.ViewGroup.LayoutParams.MatchParent);
				layoutParams.Weight = 1;
				layout4.LayoutParameters = layoutParams;
				layout3.AddView(layout4);
				// Set up left text
				leftTextView = new ZENREREX.Core.UI.TextView(context);
				leftTextView.Id = 2;
				// The label's width is taken from LeftTextWidth once, when the view is built, and
				// nothing in this element updates it afterwards; -1 is MatchParent for the height.
				Android.Widget.RelativeLayout.LayoutParams leftTextLayoutParams = new Android.Widget.RelativeLayout.LayoutParams((int)element.LeftTextWidth, -1);
				leftTextLayoutParams.SetMargins(0, (int)element.VerticalSpacing, (int)element.HorizontalSpacing, (int)element.VerticalSpacing);
				leftTextView.LayoutParameters = leftTextLayoutParams;
				leftTextView.FontSize = element.leftTextFontSize;
				// This gray is only the starting colour; BeforePopulate replaces it with
				// LeftTextColor.
				leftTextView.TextColor = ZENREREX.Core.UI.Color.ForegroundGray;
				leftTextView.VerticalAlignment = ZENREREX.Core.UI.VerticalAlignments.Top;
				leftTextView.MultiLine = true;
				layout4.AddView(leftTextView);
				// Set up text
				Android.Widget.RelativeLayout.LayoutParams newTextLayoutParams = new Android.Widget.RelativeLayout.LayoutParams(
						Android.Views.ViewGroup.LayoutParams.MatchParent,
						Android.Views.ViewGroup.LayoutParams.MatchParent);
				// The main text is placed right of the left label through Id 2, so that id must
				// stay unique within layout4.
				newTextLayoutParams.AddRule(Android.Widget.LayoutRules.RightOf, leftTextView.Id);
				newTextLayoutParams.SetMargins(0, (int)element.VerticalSpacing, 0, (int)element.VerticalSpacing);
				textView.LayoutParameters = newTextLayoutParams;
				layout4.AddView(textView);
				// Re-add to move the right text to the end
				layout3.RemoveView(rightTextView);
				layout3.AddView(rightTextView);
			}
			public Android.Widget.RelativeLayout Layout4
			{
				get
				{
					return layout4;
				}
			}
			public ZENREREX.Core.UI.TextView LeftTextView
			{
				get
				{
					return leftTextView;
				}
			}
		}
	}
}
