/*
 * Provides a non-clickable, left-aligned status label that can show a 24-dip progress spinner to
 * the left of its text. The nested view rebuilds the label's layout: it moves the text view out of
 * layout2 into a new horizontal layout3. Layout3 is placed right of a fixed-width container that
 * holds the spinner. PopulateView indents that container and shows or hides it according to
 * ShowProgress. MaximumTextWidth and EffectiveProgressWidth account for the same reserved width
 * (spinner plus HorizontalSpacing), so text measurement agrees with the view.
 */
using System.ComponentModel;

using Android.Content;
using Android.Widget;
using Android.Views;

using ZENREREX.Core.UI;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Elements
{
	public class StatusElement : LabelElement
	{
		#region Constructors

		private bool showProgress;

		public StatusElement() : this(null) { }

		public StatusElement(string text) : base(text)
		{
			Clickable = false;

			FontItalic = false;
			TextHorizontalAlignment = HorizontalAlignments.Left;
		}

		#endregion Constructors

		#region Properties

		public bool ShowProgress { get => showProgress; set => showProgress = value; }

		/// <summary>
		/// Breite der Progressbar.
		/// </summary>
		private Width ProgressWidth => (Width)Graphics.DipToPixels(24f);

		/// <summary>
		/// Höhe der Progressbar.
		/// </summary>
		private Height ProgressHeight => (Height)Graphics.DipToPixels(24f);

		public override Width MaximumTextWidth
		{
			get
			{
				// Reserves the spinner and its gap: with a base width of 300, a spinner of 24 and
				// spacing of 8, the text may use 300 - 24 - 8 = 268.
				if (showProgress)
				{ return (Width)((int)base.MaximumTextWidth - (int)ProgressWidth - (int)HorizontalSpacing); }
				else { return base.MaximumTextWidth; }
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public Width EffectiveProgressWidth
		{
			get
			{
				// Yields 0 when hidden so callers can add it without checking ShowProgress
				// themselves.
				if (showProgress) { return (Width)((int)ProgressWidth + (int)HorizontalSpacing); }
				else { return (Width)0; }
			}
		}

		#endregion Properties

		#region View

		public override System.Type ViewType => typeof(StatusElementView);

		public override Element.ElementView GetView() { return new StatusElementView(Context, this); }

		public override void PopulateView(View view)
		{
			base.PopulateView(view);

			if (view is StatusElementView)
			{
				StatusElementView statusElementView = (StatusElementView)view;

				RelativeLayout progressBarContainer = statusElementView.ProgressBarContainer;
				ProgressBar progressBar = statusElementView.ProgressBar;

				RelativeLayout.LayoutParams layoutParams;

				layoutParams = (RelativeLayout.LayoutParams)progressBarContainer.LayoutParameters;
				// The container's left margin carries the indentation, and layout3 is anchored to
				// the container's right side.
				layoutParams.SetMargins((int)Indentation, 0, 0, 0);
				progressBarContainer.LayoutParameters = layoutParams;

				layoutParams = (RelativeLayout.LayoutParams)statusElementView.Layout3.LayoutParameters;
				// Both branches reset layout3's margins to zero; only the spinner container's
				// visibility differs.
				if (showProgress)
				{
					progressBarContainer.Visibility = ViewStates.Visible;
					layoutParams.SetMargins(0, 0, 0, 0);
				}
				else
				{
					progressBarContainer.Visibility = ViewStates.Gone;
					layoutParams.SetMargins(0, 0, 0, 0);
				}
				statusElementView.Layout3.LayoutParameters = layoutParams;
			}
		}

		protected class StatusElementView : LabelElementView
		{
			#region Constructors

			protected LinearLayout layout3;

			protected RelativeLayout progressBarContainer;
			protected ProgressBar progressBar;

			public StatusElementView(Context context, StatusElement element) : base(context, element)
			{
				// An Android view can have only one parent, so textView must be detached before
				// being added to layout3 below.
				layout2.RemoveView(textView);

				progressBarContainer = new RelativeLayout(context);
				// The id lets layout3's RightOf rule refer to this container; it must be unique
				// among layout2's children.
				progressBarContainer.Id = 1;

				// Width is spinner plus spacing, the same amount EffectiveProgressWidth reports.
				RelativeLayout.LayoutParams layoutParamsProgressBarContainer = new RelativeLayout.LayoutParams((int)element.ProgressWidth + (int)element.HorizontalSpacing, LayoutParams.MatchParent);
				progressBarContainer.LayoutParameters = layoutParamsProgressBarContainer;

				layout2.AddView(progressBarContainer);

				progressBar = new ProgressBar(context);

				RelativeLayout.LayoutParams layoutParamsProgressBar = new RelativeLayout.LayoutParams((int)element.ProgressWidth, (int)element.ProgressHeight);
				// The right margin forms the gap between spinner and text; the bar is centred
				// vertically in the full-height container.
				layoutParamsProgressBar.SetMargins(0, (int)element.VerticalSpacing, (int)element.HorizontalSpacing, (int)element.VerticalSpacing);
				layoutParamsProgressBar.AddRule(LayoutRules.CenterVertical);
				progressBar.LayoutParameters = layoutParamsProgressBar;

				progressBarContainer.AddView(progressBar);

				layout3 = new LinearLayout(context);

				layout3.Orientation = Android.Widget.Orientation.Horizontal;

				RelativeLayout.LayoutParams layoutParamsLayout3 = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
				layoutParamsLayout3.AddRule(LayoutRules.RightOf, progressBarContainer.Id);
				layoutParamsLayout3.SetMargins(0, 0, 0, 0);
				layout3.LayoutParameters = layoutParamsLayout3;

				layout2.AddView(layout3);

				LinearLayout.LayoutParams layoutParamsText = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
				layoutParamsText.SetMargins(0, (int)element.VerticalSpacing, 0, (int)element.VerticalSpacing);
				// Weight 1 makes the text take all remaining width in layout3.
				layoutParamsText.Weight = 1;
				textView.LayoutParameters = layoutParamsText;

				layout3.AddView(textView);
			}

			#endregion Constructors

			#region Properties

			/// <summary>
			/// Exposed so PopulateView can reset layout3's margins on each populate.
			/// </summary>
			public LinearLayout Layout3 => layout3;

			public RelativeLayout ProgressBarContainer => progressBarContainer;

			public ProgressBar ProgressBar => progressBar;

			#endregion Properties
		}

		#endregion View
	}
}
