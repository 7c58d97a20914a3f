/*
 * Shows a text label as a row of an element list, either on one line with an ellipsis or wrapped
 * over several. For multi-line labels, the row height is found by measuring the text offscreen in
 * a TextView at MaximumTextWidth and adding VerticalSpacing above and below. The result is kept in
 * height until text, fonts or screen width change. Setters write the field, then, when the element
 * is in a list and not populating, either recompute the height or ask elementList to refresh the
 * row. PopulateView copies the state into a reused LabelElementView, checking first what differs
 * from what the view last showed.
 */
using System;
using Android.Widget;
using Android.Views;
using System.ComponentModel;
using Android.Content;
using Android.Text.Util;
using Android.Text;
using Android.Accounts;

namespace ZENREREX.Core.UI
{
	public class LabelElement : Element, IFilterableElement
	{
		private string text = null;
		private Color textColor;
		private bool textColorIsForeground = false;
		private bool textColorIsForegroundGray = false;
		private VerticalAlignments textVerticalAlignment = VerticalAlignments.Center;
		private HorizontalAlignments textHorizontalAlignment;
		private float fontSize = FontSizes.Normal;
		private bool multiLine;
		private bool fontBold;
		private bool fontItalic;
		private Height height = (Height)0;
		/// <summary>
		/// Screen width when the height was last computed; a different width means wrapped text
		/// must be remeasured.
		/// </summary>
		private Width lastWidth = (Width)0;

		// forceUseHeight enables the height to be preserved even though the LabelElement is multiLine == false.
		protected bool forceUseHeight;


		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool ShowAccessory = false;

		public LabelElement() : this(null, false) { }

		public LabelElement(bool multiLine) : this(null, multiLine) { }

		public LabelElement(string text) : this(text, Color.Foreground) { }

		public LabelElement(string text, bool multiLine) : this(text, Color.Foreground, multiLine) { }

		public LabelElement(string text, Color textColor) : this(text, textColor, false) { }

		public LabelElement(string text, Color textColor, bool multiLine)
		{
			// Assigned through the property so line breaks are normalized.
			Text = text;
			this.textColor = textColor;
			this.multiLine = multiLine;

			// cache reference comparisons

			textColorIsForeground = (this.textColor == Color.Foreground);
			textColorIsForegroundGray = (this.textColor == Color.ForegroundGray);
		}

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
					text = ZENREREX.Core.Text.NormalizeLineBreaks(value);
				}
				else
				{
					text = null;
				}

				if (elementList != null && !populating)
				{
					// A multi-line label may change height with its text, so it is remeasured; a
					// single-line label only needs its row refreshed.
					if (multiLine)
					{
						ComputeHeight();
					}
					else
					{
						elementList.RefreshElement(this);
					}
				}
			}
		}

		public virtual Color TextColor
		{
			get
			{
				// Foreground and ForegroundGray come back from Color itself, based on the
				// comparison made at assignment.
				if (textColorIsForeground)
				{
					return Color.Foreground;
				}
				else if (textColorIsForegroundGray)
				{
					return Color.ForegroundGray;
				}
				else
				{
					return textColor;
				}
			}
			set
			{
				textColor = value;

				// cache reference comparisons

				textColorIsForeground = (textColor == Color.Foreground);
				textColorIsForegroundGray = (textColor == Color.ForegroundGray);

				if (elementList != null && !populating)
				{
					elementList.RefreshElement(this);
				}
			}
		}

		public HorizontalAlignments TextHorizontalAlignment
		{
			get
			{
				return textHorizontalAlignment;
			}
			// The alignment setters request no refresh and PopulateView does not copy them; a view
			// takes them when it is created, and ComputeHeight measures with them.
			set
			{
				textHorizontalAlignment = value;
			}
		}

		public VerticalAlignments TextVerticalAlignment
		{
			get
			{
				return textVerticalAlignment;
			}
			set
			{
				textVerticalAlignment = value;
			}
		}

		public bool MultiLine
		{
			get
			{
				return multiLine;
			}
			set
			{
				if (multiLine != value)
				{
					multiLine = value;

					// Turning wrapping on measures the text; turning it off goes back to the
					// default row height.
					if (elementList != null && !populating)
					{
						if (multiLine)
						{
							ComputeHeight();
						}
						else
						{
							Height = DefaultHeight;
						}
					}
				}
			}
		}

		public float FontSize
		{
			get
			{
				return fontSize;
			}
			set
			{
				if (fontSize != value)
				{
					fontSize = value;

					if (elementList != null && !populating)
					{
						elementList.RefreshElement(this);
					}
				}
			}
		}

		public bool FontBold
		{
			get
			{
				return fontBold;
			}
			set
			{
				if (fontBold != value)
				{
					fontBold = value;

					if (elementList != null && !populating)
					{
						elementList.RefreshElement(this);
					}
				}
			}
		}

		public bool FontItalic
		{
			get
			{
				return fontItalic;
			}
			set
			{
				if (fontItalic != value)
				{
					fontItalic = value;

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
				// Computed lazily, then clamped between MinimumHeight and, when positive,
				// MaximumHeight; e.g. 120 with minimum 44 and maximum 100 gives 100.
				if (multiLine)
				{
					if (height == (Height)0)
					{
						ComputeHeight();
					}

					Height clampedHeight = (Height)Math.Max((int)this.height, (int)MinimumHeight);
					Height maximumHeight = MaximumHeight;
					if ((int)maximumHeight > 0)
					{
						clampedHeight = (Height)Math.Min((int)clampedHeight, (int)maximumHeight);
					}

					return clampedHeight;
				}

				return Element.DefaultHeight;
			}
			set
			{
				// A single-line label keeps a given height only when a subclass sets
				// forceUseHeight; otherwise the row falls back to DefaultHeight.
				if (multiLine || forceUseHeight)
				{
					if (height != value)
					{
						height = value;
						base.Height = value;
					}
				}
				else
				{
					base.Height = Element.DefaultHeight;
				}
			}
		}

		public virtual Width MaximumTextWidth
		{
			get
			{
				Width maximumTextWidth;
				// Uses the view's actual width once it is laid out, and before that the screen
				// width in the current orientation. Indentation and outer spacing on both sides
				// come off, e.g. 360 - 16 - 8 - 8 = 328.
				if (currentView != null && currentView.Width > 0)
				{
					maximumTextWidth = (Width)(currentView.Width - (int)Indentation - (int)OuterHorizontalSpacing - (int)RightOuterHorizontalSpacing);
				}
				else
				{
					maximumTextWidth = (Width)((int)Device.Screen.WidthInCurrentOrientation - (int)Indentation - (int)OuterHorizontalSpacing - (int)RightOuterHorizontalSpacing);
				}

				// While selecting, 32dip plus a HorizontalSpacing is reserved; elementList must be
				// set, since it is read unchecked.
				if (elementList.Selecting)
				{
					maximumTextWidth = (Width)((int)maximumTextWidth - Graphics.DipToPixels(32) - (int)HorizontalSpacing); // We don't know the real accessory width.
				}

				return maximumTextWidth;
			}
		}

		internal void ComputeHeight()
		{
			// A null text leaves the current height as it is.
			if (text == null)
			{
				return;
			}

			if (elementList != null)
			{
				// The measuring TextView mirrors the label's font and alignment, so its wrapped
				// height matches what the row will show.
				using (TextView textView = new TextView())
				{
					textView.MultiLine = true;
					textView.Text = text;
					textView.Ellipsize = TextUtils.TruncateAt.End;
					textView.AutoLinkMask = 0;
					textView.FontSize = fontSize;
					textView.FontBold = fontBold;
					textView.FontItalic = fontItalic;
					textView.HorizontalAlignment = textHorizontalAlignment;
					textView.VerticalAlignment = textVerticalAlignment;

					int widthMeasureSpec = View.MeasureSpec.MakeMeasureSpec((int)MaximumTextWidth, MeasureSpecMode.AtMost);
					int heightMeasureSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
					textView.Measure(widthMeasureSpec, heightMeasureSpec);

					// VerticalSpacing is added twice, once for each of the text view's top and
					// bottom margins; e.g. measured 40 with spacing 10 sets 60.
					Height = (Height)(textView.MeasuredHeight + (2 * (int)VerticalSpacing));
				}
			}
			else
			{
				// Outside a list, 0 marks the height as uncomputed so the Height getter tries
				// again.
				Height = (Height)0;
			}
		}

		public virtual bool Include(string filterString)
		{
			// Case-insensitive ordinal match on the label text; a null text never matches.
			if (text != null && text.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) != -1)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Empty virtual hook, called from PopulateView after the base view is populated and before
		/// this element's values are read into the view.
		/// </summary>
		public virtual void BeforePopulate()
		{

		}

		public override Type ViewType
		{
			get
			{
				return typeof(LabelElementView);
			}
		}

		public override Element.ElementView GetView()
		{
			return new LabelElementView(Context, this);
		}

		public override void PopulateView(View view)
		{
			base.PopulateView(view);

			BeforePopulate();

			if (view is LabelElementView)
			{
				LabelElementView labelElementView = (LabelElementView)view;
				TextView textView = labelElementView.TextView;

				// The view is reused: if it last showed a multi-line label and this one is
				// single-line, the row height goes back to the default.
				bool heightWasSet = (!multiLine && textView.MultiLine);
				// Compared against the view's values before they are overwritten below; a change
				// of text or font means the wrapped height may differ.
				bool heightNeedsUpdate = (multiLine && (textView.Text != text || textView.FontSize != fontSize || textView.FontBold != fontBold || textView.FontItalic != fontItalic));


				if (multiLine && Device.Screen.WidthInCurrentOrientation != lastWidth)
				{
					// if view width changes text may be rendered differently

					lastWidth = Device.Screen.WidthInCurrentOrientation;
					heightNeedsUpdate = true;
				}

				textView.MultiLine = multiLine;
				textView.Text = text;
				textView.TextColor = TextColor;
				textView.FontSize = fontSize;
				textView.FontBold = fontBold;
				textView.FontItalic = fontItalic;

				if (heightNeedsUpdate)
				{
					ComputeHeight();
				}
				else if (heightWasSet)
				{
					Height = DefaultHeight;
				}
			}
		}

		/// <summary>
		/// Row view: a vertical layout1 holding a filling RelativeLayout, with the label TextView
		/// inside it.
		/// </summary>
		protected class LabelElementView : Element.ElementView
		{
			protected RelativeLayout layout2;
			protected TextView textView;

			public LabelElementView(Context context, LabelElement element) : base(context, element)
			{
				layout1.Orientation = Orientation.Vertical;
				layout2 = new RelativeLayout(context);
				layout2.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				layout2.SetGravity(Android.Views.GravityFlags.Fill);
				layout1.AddView(layout2);

				textView = new TextView(context);
				RelativeLayout.LayoutParams textViewlayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				// These top and bottom margins are the two VerticalSpacing amounts added in
				// ComputeHeight.
				textViewlayoutParams.SetMargins(0, (int)element.VerticalSpacing, 0, (int)element.VerticalSpacing);
				textView.LayoutParameters = textViewlayoutParams;
				textView.Ellipsize = TextUtils.TruncateAt.End;
				textView.AutoLinkMask = 0;
				textView.HorizontalAlignment = element.textHorizontalAlignment;
				textView.VerticalAlignment = element.textVerticalAlignment;
				layout2.AddView(textView);
			}

			public RelativeLayout Layout2
			{
				get
				{
					return layout2;
				}
			}

			public TextView TextView
			{
				get
				{
					return textView;
				}
			}
		}
	}
}
