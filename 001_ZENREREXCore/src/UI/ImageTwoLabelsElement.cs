/*
 * Shows an image-and-label row with an optional second line of text under the label. The view
 * switches layout3 to vertical and appends a second TextView. PopulateView shows that TextView
 * only when Text2 has visible characters, and shifts the first label's margins to suit. Text2Color
 * keeps the same Foreground and ForegroundGray comparison flags as the label color.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Widget;
namespace ZENREREX.Core.UI
{
	public class ImageTwoLabelsElement : ImageLabelElement
	{
		private string text2;
		private Color text2Color;
		private bool text2ColorIsForeground;
		private bool text2ColorIsForegroundGray;

		public ImageTwoLabelsElement() : this(null, null, null) { }

		public ImageTwoLabelsElement(Image image, string text, string text2) : this(image, text, Color.Foreground, text2) { }

		public ImageTwoLabelsElement(Image image, string text, string text2, Color text2Color) : this(image, text, Color.Foreground, text2, text2Color) { }

		/// <summary>
		/// The second line defaults to the foreground color.
		/// </summary>
		public ImageTwoLabelsElement(Image image, string text, Color textColor, string text2) : this(image, text, textColor, text2, Color.Foreground) { }

		public ImageTwoLabelsElement(Image image, string text, Color textColor, string text2, Color text2Color) : base(image, text, textColor)
		{
			this.text2 = text2;
			this.text2Color = text2Color;
			text2ColorIsForeground = (this.text2Color == Color.Foreground);
			text2ColorIsForegroundGray = (this.text2Color == Color.ForegroundGray);
		}

		public string Text2
		{
			get
			{
				return text2;
			}
			set
			{
				// Only stored; no refresh is requested, so the row picks it up on its next
				// populate.
				text2 = value;
			}
		}

		public Color Text2Color
		{
			get
			{
				// Returns Color.Foreground or Color.ForegroundGray themselves when the assigned
				// color compared equal to them.
				if (text2ColorIsForeground)
				{
					return Color.Foreground;
				}
				else if (text2ColorIsForegroundGray)
				{
					return Color.ForegroundGray;
				}
				else
				{
					return text2Color;
				}
			}
			set
			{
				text2Color = value;
				text2ColorIsForeground = (text2Color == Color.Foreground);
				text2ColorIsForegroundGray = (text2Color == Color.ForegroundGray);
			}
		}

		public override Type ViewType
		{
			get
			{
				return typeof(ImageTwoLabelsElementView);
			}
		}

		public override Element.ElementView GetView()
		{
			return new ImageTwoLabelsElementView(Context, this);
		}

		public override void PopulateView(Android.Views.View view)
		{
			base.PopulateView(view);

			if (view is ImageTwoLabelsElementView)
			{
				ImageTwoLabelsElementView imageLabelElementView = (ImageTwoLabelsElementView)view;
				TextView textView = imageLabelElementView.TextView;
				TextView text2View = imageLabelElementView.Text2View;

				LinearLayout.LayoutParams textViewLayoutParams;
				// A blank or whitespace-only Text2 hides the second line.
				if (ZENREREX.Core.Text.Trim(text2).Length > 0)
				{
					text2View.Text = text2;
					text2View.SetTextColor((Android.Graphics.Color)Text2Color);
					text2View.Visibility = ViewStates.Visible;
					textViewLayoutParams = (LinearLayout.LayoutParams)textView.LayoutParameters;
					// With two lines the label sits 2dip from the top and the second line follows
					// it.
					textViewLayoutParams.SetMargins(0, Graphics.DipToPixels(2), 0, 0);
					textView.LayoutParameters = textViewLayoutParams;
				}
				else
				{
					text2View.Visibility = ViewStates.Gone;
					textViewLayoutParams = (LinearLayout.LayoutParams)textView.LayoutParameters;
					// With one line the label gets VerticalSpacing above and below, as in
					// LabelElementView.
					textViewLayoutParams.SetMargins(0, (int)VerticalSpacing, 0, (int)VerticalSpacing);
					textView.LayoutParameters = textViewLayoutParams;
				}
			}
		}

		protected class ImageTwoLabelsElementView : ImageLabelElementView
		{
			protected TextView text2View;

			public ImageTwoLabelsElementView(Context context, ImageTwoLabelsElement element) : base(context, element)
			{
				// Vertical, so the second TextView stacks under the content the base view put in
				// layout3.
				layout3.Orientation = Orientation.Vertical;

				text2View = new TextView(Context);
				LinearLayout.LayoutParams text2Params = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				text2Params.SetMargins(0, 0, 0, Graphics.DipToPixels(4));
				text2View.LayoutParameters = text2Params;
				text2View.Ellipsize = TextUtils.TruncateAt.End;
				text2View.AutoLinkMask = 0;
				// Text size is 13sp divided by Graphics.ScaleFactor, with the 4dip bottom margin
				// set above.
				text2View.SetTextSize(ComplexUnitType.Sp, 13f / Graphics.ScaleFactor);
				text2View.VerticalAlignment = VerticalAlignments.Center;
				layout3.AddView(text2View);
			}

			public TextView Text2View
			{
				get
				{
					return text2View;
				}
			}
		}
	}
}
