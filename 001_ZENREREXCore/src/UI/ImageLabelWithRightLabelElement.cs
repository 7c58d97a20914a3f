/*
 * Adds a second text to the right of the image-and-label row. The element stores that text, and a
 * nested view type adds one more TextView to the inherited layout3. GetView builds that view.
 * PopulateView runs the base population first, then sizes the two texts against each other and
 * sets the right text's content, color and visibility. The right text's width and multi-line
 * height are measured with throwaway TextView instances and cached in fields; changing RightText
 * clears the cached height so the next population measures again. MaximumTextWidth and Height are
 * overridden so the base layout leaves room for the right text.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Text.Util;
using Android.Views;
using Android.Widget;

namespace ZENREREX.Core.UI
{
	public class ImageLabelWithRightLabelElement : ImageLabelElement
	{
		#region Public Constructors

		public ImageLabelWithRightLabelElement() : this(null, null, null) {}
		
		public ImageLabelWithRightLabelElement(Image image, string text, string rightText) : this(image, text, Color.Foreground, rightText) {}

		public ImageLabelWithRightLabelElement(Image image, string text, string rightText, Color rightTextColor) : this(image, text, Color.Foreground, rightText, rightTextColor) {}

		/// <summary>
		/// The main text defaults to Color.Foreground through the shorter constructors, and the
		/// right text defaults to Color.ForegroundGray through this one.
		/// </summary>
		public ImageLabelWithRightLabelElement(
			Image image, 
			string text, 
			Color textColor, 
			string rightText
		) : this(image, text, textColor, rightText, Color.ForegroundGray) {}

		public ImageLabelWithRightLabelElement(
			Image image,
			string text,
			Color textColor,
			string rightText,
			Color rightTextColor
		) : base(
			image, 
			text, 
			textColor
		) {

			this.rightText = rightText;
			this.rightTextColor = rightTextColor;
			// The two flags record whether the color matched one of the shared colors, so
			// RightTextColor can return the shared member rather than the stored copy.
			this.rightTextColorIsForeground = this.rightTextColor == Color.Foreground;
			this.rightTextColorIsForegroundGray = this.rightTextColor == Color.ForegroundGray;
		}

		#endregion

		#region Public Properties

		public string RightText
		{
			get { return rightText; }
			set
			{
				if (rightText != value)
				{
				    rightText = value;
				    // A height of 0 marks the multi-line height as unmeasured, which makes the
				    // next PopulateView of a multi-line right text measure it again.
				    RightTextHeight = 0;
				}
			}
		}

		public bool RightTextMultiLine {
			get { return rightTextMultiLine; }
			set { rightTextMultiLine = value; }
		}

		public virtual Color RightTextColor
		{
			// When the color matched Color.Foreground or Color.ForegroundGray at assignment, the
			// getter re-reads that member and returns its current value; any other color comes
			// back as stored.
			get { return rightTextColorIsForeground ? Color.Foreground : rightTextColorIsForegroundGray ? Color.ForegroundGray : rightTextColor; }
		    set
		    {
			    rightTextColor = value;
			    rightTextColorIsForeground = rightTextColor == Color.Foreground;
			    rightTextColorIsForegroundGray = rightTextColor == Color.ForegroundGray;		        
		    }
		}

		public float RightTextFontSize
		{
			get { return rightTextFontSize; }
			set	{ rightTextFontSize = value; }
		}
		
		public HorizontalAlignments RightTextHorizontalAlignment
		{
			get { return rightTextHorizontalAlignment; }
			set	{ rightTextHorizontalAlignment = value; }
		}
		
		public VerticalAlignments RightTextVerticalAlignment
		{
			get { return rightTextVerticalAlignment; }
			set	{ rightTextVerticalAlignment = value; }
		}

		public bool RightTextShowCompletely {
			get
			{
				return rightTextShowCompletely;
			}
			set
			{
				rightTextShowCompletely = value;
			}
		}

		public override Width MaximumTextWidth
		{
			get
			{
				// Blank or whitespace-only right text takes no room. Otherwise the main text loses
				// the right text's natural width plus one spacing: a base of 300, right text of 80
				// and spacing of 8 leave 212.
				return ZENREREX.Core.Text.Trim(rightText).Length > 0 ? base.MaximumTextWidth - RightTextWidth - HorizontalSpacing : base.MaximumTextWidth;
			}
		}

		public Width RightTextWidth
		{
			get
			{
				// The width is measured again only when nothing is cached or the text differs from
				// the last measured text. A result of 0, as for empty text, leaves the cache
				// empty, so the text is measured on every read.
				if (rightTextWidth == 0 || rightText != lastRightText)
				{
					using (TextView textView = new TextView())
					{
						textView.MultiLine = false;
						textView.Text = rightText;
						textView.Ellipsize = TextUtils.TruncateAt.End;
						textView.AutoLinkMask = MatchOptions.None;
						textView.FontSize = rightTextFontSize;
						textView.FontBold = false;
						textView.FontItalic = false;

						// Unspecified specs on both axes give the single-line text's natural
						// width, unconstrained by any parent.
						var maxWidth = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
						var maxHeight = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
						textView.Measure(maxWidth, maxHeight);

						rightTextWidth = textView.MeasuredWidth;
					}
				}

				lastRightText = rightText;
				return rightTextWidth;
			}
		}

		protected Height RightTextHeight
		{
			get { return rightTextHeight; }
			set
			{
				if (rightTextHeight != value)
				{
				    rightTextHeight = value;
				}
			}
		}

		public override Height Height
		{
			get
			{
			    // The row is as tall as the taller of the measured right text and the base height,
			    // capped by MaximumHeight when that is positive. A right text of 60, base of 48
			    // and cap of 56 give 56.
			    var height = (Height)Math.Max(rightTextHeight, base.Height);
				var maximumHeight = MaximumHeight;

			    return maximumHeight > 0 ? (Height)Math.Min(height, maximumHeight) : height;
			}
			set
			{
				base.Height = value;
			}
		}

		public override Type ViewType {
			get { return typeof(ImageLabelWithRightLabelElementView);}
		}

		#endregion

		#region Public Functions

		public override Element.ElementView GetView()
		{
			return new ImageLabelWithRightLabelElementView(Context, this);
		}

		public override void PopulateView(Android.Views.View view)
		{
			// Base population runs first, so the inherited text and image are set before the two
			// texts are sized against each other.
			base.PopulateView(view);

			if (view is ImageLabelWithRightLabelElementView labelView)
			{
			    var textView = labelView.TextView;
			    var rightTextView = labelView.RightTextView;

			    //
			    //  RightText
			    //

			    if (ZENREREX.Core.Text.Trim(rightText).Length > 0)
			    {
					// Weights, margins and the multi-line height are set only for this exact view
					// type; views of a subclass skip straight to the right text's content below.
					if (view.GetType().Equals(typeof(ImageLabelWithRightLabelElementView)))
			        {
			            // When the right text is shown completely, the main text fills the spare
			            // width (-1, weight 1) and the right text keeps its natural width (-2,
			            // weight 0), so the right text is not cut.
			            if (rightTextShowCompletely)
			            {
			                //  Text: weight = 1, expanded
			                var textLayoutParams = (LinearLayout.LayoutParams)textView.LayoutParameters;
			                textLayoutParams.Width = -1;
						    textLayoutParams.Weight = 1;
						    textView.LayoutParameters = textLayoutParams;

							//  Right-Text: weight = 0, no expansion
							var rightTextLayoutParams = (LinearLayout.LayoutParams)rightTextView.LayoutParameters;
							rightTextLayoutParams.Width = -2;				
							rightTextLayoutParams.Weight = 0;

							//  Margins
							if (rightTextVerticalAlignment == VerticalAlignments.Center && CenterRightTextVerticallyWithImage)
							{
								// When centering with the image is requested, the top margin gains
								// 6 dp on top of VerticalSpacing.
								rightTextLayoutParams.SetMargins((int)HorizontalSpacing, (int)VerticalSpacing + Graphics.DipToPixels(6), 0, (int)VerticalSpacing);
							}
							else
							{
								rightTextLayoutParams.SetMargins((int)HorizontalSpacing, (int)VerticalSpacing, 0, (int)VerticalSpacing);
							}

				            rightTextView.LayoutParameters = rightTextLayoutParams;
			            }
			            else
			            {
			                //  Text: weight = 0, no expansion
			                var textLayoutParams = (LinearLayout.LayoutParams)textView.LayoutParameters;
			                textLayoutParams.Width = -2;
			                textLayoutParams.Weight = 0;
				            textView.LayoutParameters = textLayoutParams;

							//  Right-Text: weight = 1, expanded
							var rightTextLayoutParams = (LinearLayout.LayoutParams)rightTextView.LayoutParameters;
							rightTextLayoutParams.Width = -1;				
							rightTextLayoutParams.Weight = 1;

							//  Margins
							if (rightTextVerticalAlignment == VerticalAlignments.Center && CenterRightTextVerticallyWithImage)
							{
								// In this branch the centered case doubles VerticalSpacing for the
								// top margin instead of adding 6 dp.
								rightTextLayoutParams.SetMargins((int)HorizontalSpacing, (int)VerticalSpacing + (int)VerticalSpacing, 0, (int)VerticalSpacing);
							}
							else
							{
								rightTextLayoutParams.SetMargins((int)HorizontalSpacing, (int)VerticalSpacing, 0, (int)VerticalSpacing);
							}

							rightTextView.LayoutParameters = rightTextLayoutParams;

							//
							// Set Right-Text layout values
							//
							var regenerationRequired = rightTextMultiLine && rightTextHeight == 0;
							// A new height is needed when the right text is multi-line and either
							// its height is 0 (as after RightText changes) or the screen width in
							// the current orientation differs from the width recorded at the last
							// measurement.
							if (rightTextMultiLine)
							{
								if (Device.Screen.WidthInCurrentOrientation != lastWidth )
								{
									lastWidth = Device.Screen.WidthInCurrentOrientation;
									regenerationRequired = true;
								}
							}
					        
							if (regenerationRequired)
							{
								// The main text is measured first, at most base.MaximumTextWidth
								// wide. This is the base value, not this class's override, which
								// already subtracts the right text.
								Width textViewWidth;
								using (TextView textView2 = new TextView())
						        {
						            textView2.MultiLine = MultiLine;
						            textView2.Text = Text;
						            textView2.Ellipsize = TextUtils.TruncateAt.End;
						            textView2.AutoLinkMask = MatchOptions.None;
						            textView2.FontSize = FontSize;
						            textView2.FontBold = FontBold;
						            textView2.FontItalic = FontItalic;
						            textView2.VerticalAlignment = TextVerticalAlignment;

						            var maxWidth = View.MeasureSpec.MakeMeasureSpec(base.MaximumTextWidth, MeasureSpecMode.AtMost); 
						            var maxHeight = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
						            textView2.Measure(maxWidth, maxHeight);

						            textViewWidth = textView2.MeasuredWidth;
						        }

								using (var textView2 = new TextView())
						        {
						            textView2.MultiLine = rightTextMultiLine;
						            textView2.Text = rightText;
						            textView2.Ellipsize = TextUtils.TruncateAt.End;
						            textView2.AutoLinkMask = MatchOptions.None;
						            textView2.FontSize = rightTextFontSize;
						            textView2.FontBold = false;
						    		textView2.FontItalic = false;
						            textView2.VerticalAlignment = rightTextVerticalAlignment;

						            // The right text gets what the main text leaves: a base of
						            // 300, main text of 120 and spacing of 8 allow 172. Its
						            // measured height plus spacing above and below becomes
						            // RightTextHeight, which Height then uses.
						            var maxWidth2 = View.MeasureSpec.MakeMeasureSpec((base.MaximumTextWidth - textViewWidth - HorizontalSpacing), MeasureSpecMode.AtMost);
						            var maxHeight2 = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
						            textView2.Measure(maxWidth2, maxHeight2);

						            RightTextHeight = textView2.MeasuredHeight + 2 * VerticalSpacing;
								}

								// When the computed Height no longer matches the current view's
								// height, the view gets the new height and
								// elementList.GetView(this, true) is called.
								if (currentView.Height != Height)
								{
									currentView.Height = Height;
									elementList.GetView(this, true);
								}
							}
				        }
					
					} // if (view.GetType().Equals(typeof(ImageLabelWithRightLabelElementView)))
					
			        // Content, color and alignment are applied to this view type and its
			        // subclasses whenever the right text is not blank.
			        rightTextView.Text = rightText;
			        rightTextView.SetTextColor(RightTextColor);

			        rightTextView.HorizontalAlignment = rightTextHorizontalAlignment;
			        rightTextView.Visibility = ViewStates.Visible;
			    }
			    else
			    {
			        // Gone removes the right text from the layout, so it leaves neither width nor
			        // margins behind.
			        rightTextView.Visibility = ViewStates.Gone;
			    }
			}
		}

		#endregion

		#region Private Classes

		/// <summary>
		/// The view keeps the inherited image-and-label layout and appends one right-hand TextView
		/// to layout3.
		/// </summary>
		protected class ImageLabelWithRightLabelElementView : ImageLabelElementView
		{
			#region Protected Variables

			protected TextView rightTextView;

			#endregion

			#region Public Constructors

			public ImageLabelWithRightLabelElementView(Context context, ImageLabelWithRightLabelElement element) : base(context, element)
			{
				rightTextView = new TextView(context);

				// The right text starts with natural width (-2), full height (-1) and weight 0;
				// PopulateView replaces the width, weight and margins for this exact type.
				var layoutParams = new LinearLayout.LayoutParams(-2, -1);
				layoutParams.SetMargins((int)element.HorizontalSpacing, (int)element.VerticalSpacing, 0, (int)element.VerticalSpacing);
				layoutParams.Weight = 0;
				rightTextView.LayoutParameters = layoutParams;

				rightTextView.Ellipsize = TextUtils.TruncateAt.End;
				rightTextView.AutoLinkMask = MatchOptions.None;
				rightTextView.FontBold = false;
				// Font size, vertical alignment and multi-line are read from the element only
				// here, when the view is built.
				rightTextView.FontSize = element.rightTextFontSize;
				rightTextView.VerticalAlignment = element.rightTextVerticalAlignment;
				rightTextView.MultiLine = element.rightTextMultiLine;

				layout3.AddView(rightTextView);
			}

			#endregion

			#region Public Properties

			public TextView RightTextView
			{
				get { return rightTextView; }
			}

			#endregion

			#region Protected Functions

			protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
			{
				base.OnLayout(changed, left, top, right, bottom);
			}

			#endregion
		}

		#endregion

		#region Private Variables

		private string rightText;
		private bool rightTextMultiLine;
		private Color rightTextColor;
		private bool rightTextColorIsForeground;
		private bool rightTextColorIsForegroundGray;

		private float rightTextFontSize = FontSizes.Small;
		private HorizontalAlignments rightTextHorizontalAlignment = HorizontalAlignments.Right;
		private VerticalAlignments rightTextVerticalAlignment = VerticalAlignments.Center;
		private bool rightTextShowCompletely = true;

		/// <summary>
		/// Cached natural width of the right text; 0 means unmeasured.
		/// </summary>
		private Width rightTextWidth = 0;
		/// <summary>
		/// Height of the multi-line right text including both vertical spacings; 0 means
		/// unmeasured.
		/// </summary>
		private Height rightTextHeight = 0;

		/// <summary>
		/// Right text that the cached width was measured for.
		/// </summary>
		private string lastRightText = null;
		/// <summary>
		/// Screen width in the current orientation at the last multi-line measurement.
		/// </summary>
		private Width lastWidth = 0;

		/// <summary>
		/// This public field is hidden from editor browsing. When it is set and the vertical
		/// alignment is centered, PopulateView gives the right text a larger top margin.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool CenterRightTextVerticallyWithImage;

		#endregion
	}
}
