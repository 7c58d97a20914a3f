/*
 * Adds a switch after the text of the image-and-label row, keeping its enabled state and value on
 * the element. GetView builds a nested view that appends a SwitchView to the inherited layout3.
 * PopulateView copies the state into that view and lays out text and switch in one of two ways,
 * chosen by AlignWithText. When the user toggles the switch, its CheckedChange handler writes the
 * value back to switchValue and raises SwitchValueChanged. Text and switch widths are measured
 * with throwaway views and cached, and MaximumTextWidth uses them to limit the label.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Text.Util;
using Android.Views;
using Android.Widget;

namespace ZENREREX.Core.UI
{
	public class ImageLabelWithSwitchElement : ImageLabelElement
	{
		#region Public Events

		public event EventHandler SwitchValueChanged;

		#endregion

		#region Public Constructors

		public ImageLabelWithSwitchElement() : this(null, null, false) {}

		public ImageLabelWithSwitchElement(Image image, string text, bool switchValue) : this(image, text, Color.Foreground, switchValue) {}

		public ImageLabelWithSwitchElement(Image image, string text, Color textColor, bool switchValue) : base(image, text, textColor)
		{
		    this.switchValue = switchValue;
		    Clickable = false;
		}

		#endregion

		#region Public Properties

		public bool SwitchEnabled
		{
			get { return switchEnabled; }
			set
			{
				switchEnabled = value;
			}
		}
		
		public bool SwitchValue
		{
			get { return switchValue; }
			set { switchValue = value; }
		}

		public override Width MaximumTextWidth
		{
			get
			{
				// With alignment on, the label is limited to EffectiveTextWidth. Otherwise it
				// loses the switch width and one spacing: a base of 300, switch of 60 and spacing
				// of 8 leave 232.
				if (alignWithText)
				{
					return EffectiveTextWidth;
				}
				
				return base.MaximumTextWidth - SwitchWidth - HorizontalSpacing;
			}
		}

		/// <summary>
		/// The field is static, so one measurement of an unconstrained SwitchView is shared by
		/// every instance of this element.
		/// </summary>
		private static Width switchWidth = 0;
		private Width SwitchWidth
		{
			get
			{
				if (switchWidth == 0)
				{
					using (var switchView = new SwitchView())
					{
						var maxWidth = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
						var maxHeight = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
						switchView.Measure(maxWidth, maxHeight);
						switchWidth = switchView.MeasuredWidth;
					}
				}

				return switchWidth;
			}
		}

		public Width TextWidth
		{
			get
			{
				// The text is measured as one line at the element's font size, neither bold nor
				// italic. It is measured again when nothing is cached or Text differs from
				// lastText.
				if (textWidth == 0 || Text != lastText)
				{
					using (var textView = new TextView())
					{
						textView.MultiLine = false;
						textView.Text = Text;
						textView.Ellipsize = TextUtils.TruncateAt.End;
						textView.AutoLinkMask = MatchOptions.None;
						textView.FontSize = FontSize;
						textView.FontBold = false;
						textView.FontItalic = false;

						var maxWidth = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
						var maxHeight = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);

						textView.Measure(maxWidth, maxHeight);
						textWidth = textView.MeasuredWidth;
					}
				}

				lastText = Text;
				return textWidth;
			}
		}

		internal Width EffectiveTextWidth
		{
			// A nonzero value set from within the assembly wins only while alignWithText is on;
			// otherwise the measured TextWidth is used. Setting 150 gives 150 with alignment on
			// and the text's own width with it off.
			get { return effectiveTextWidth == 0 || !alignWithText ? TextWidth : effectiveTextWidth; }
			set { effectiveTextWidth = value; }
		}

		public bool AlignWithText
		{
			get { return alignWithText; }
			set { alignWithText = value; }
		}

		public override Type ViewType {
			get { return typeof(ImageLabelWithSwitchElementView);}
		}

		#endregion

		#region Public Functions

		public override Element.ElementView GetView()
		{
			return new ImageLabelWithSwitchElementView(Context, this);
		}
		
		public override void PopulateView(Android.Views.View view)
		{
			base.PopulateView(view);
			
			if (view is ImageLabelWithSwitchElementView switchView)
			{
			    var wSwitch = switchView.SwitchView;
			    var textView = switchView.TextView;

			    //  Switch
			    wSwitch.Enabled = switchEnabled;
			    // Assigning the value can fire CheckedChange; the handler skips it while
			    // element.populating is set.
			    wSwitch.Value = switchValue;

				// With alignment, the label is fixed at EffectiveTextWidth with no weight, so the
				// switch sits right after it. Without it, the label takes all spare width (-1,
				// weight 1) and pushes the switch to the end.
				if (alignWithText)
				{
					//  Text
					var textLayoutParams = (LinearLayout.LayoutParams)textView.LayoutParameters;
				    textLayoutParams.Width = EffectiveTextWidth;
				    textLayoutParams.Weight = 0;
				    textView.LayoutParameters = textLayoutParams;

					//  Switch
					var switchLayoutParams = (LinearLayout.LayoutParams)wSwitch.LayoutParameters;
					switchLayoutParams.Width = -2;
					switchLayoutParams.Weight = 0;
					switchLayoutParams.SetMargins((int)HorizontalSpacing, (int)VerticalSpacing, 0, (int)VerticalSpacing);
					wSwitch.LayoutParameters = switchLayoutParams;
				}
				else
				{
					//  Text
					var textLayoutParams = (LinearLayout.LayoutParams)textView.LayoutParameters;
				    textLayoutParams.Width = -1;
				    textLayoutParams.Weight = 1;
				    textView.LayoutParameters = textLayoutParams;

					//  Switch
					var switchLayoutParams = (LinearLayout.LayoutParams)wSwitch.LayoutParameters;
					switchLayoutParams.Width = -2;
					switchLayoutParams.Weight = 0;
					switchLayoutParams.SetMargins((int)HorizontalSpacing, (int)VerticalSpacing, 0, (int)VerticalSpacing);
					wSwitch.LayoutParameters = switchLayoutParams;
				}
			}
		}

		#endregion

		#region Private Classes

		protected class ImageLabelWithSwitchElementView : ImageLabelElementView
		{
			#region Protected Variables

			protected SwitchView switchView;

			#endregion

			#region Public Constructors

			public ImageLabelWithSwitchElementView(Context context, ImageLabelWithSwitchElement element) : base(context, element)
			{
				switchView = new SwitchView(context);

				// The switch starts with natural width, full height, no padding and weight 0;
				// PopulateView sets width, weight and margins again on each population.
				var layoutParams = new LinearLayout.LayoutParams(-2, -1);
				switchView.SetPadding(0, 0, 0, 0);
				layoutParams.Weight = 0;
				layoutParams.SetMargins((int)element.HorizontalSpacing, (int)element.VerticalSpacing, 0, (int)element.VerticalSpacing);
				switchView.LayoutParameters = layoutParams;
				switchView.CheckedChange += (sender, e) =>
				{
				    // Only changes made while element.populating is false are copied into
				    // switchValue and reported through SwitchValueChanged, with the element as
				    // sender.
				    if (!element.populating)
				    {
				        element.switchValue = switchView.Checked;

				        if (element.SwitchValueChanged != null)
				        {
				            element.SwitchValueChanged(element, EventArgs.Empty);
				        }
				    }
				};

				layout3.AddView(switchView);
			}

			#endregion

			#region Public Properties

			public SwitchView SwitchView
			{
				get { return switchView; }
			}

			#endregion
		}

		#endregion

		#region Private Variables

		/// <summary>
		/// The switch is enabled unless set otherwise.
		/// </summary>
		private bool switchEnabled = true;
		private bool switchValue;
		
		/// <summary>
		/// Cached single-line width of Text; 0 means unmeasured.
		/// </summary>
		private Width textWidth = 0;
		/// <summary>
		/// 0 means unset, which makes EffectiveTextWidth fall back to TextWidth.
		/// </summary>
		private Width effectiveTextWidth = 0;
		private string lastText;

		private bool alignWithText;
		
		#endregion
	}
}
