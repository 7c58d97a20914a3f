/*
 * Extends the image-with-right-label list element with a 28-dip star icon pinned to the right edge
 * of the row. The element holds two flags. PopulateView receives a view built by GetView and reads
 * both flags to set the star's visibility: HideStarImage removes the star from the layout, and
 * otherwise ShowStar switches it between visible and invisible. The nested view class creates the
 * star, adds it to the base view's layout2 container and moves layout3 to the star's left.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

using ZENREREX.Core;
using ZENREREX.Core.UI;

using ImageView = ZENREREX.Core.UI.ImageView;

namespace ZENREREX.Mobile.Elements
{
	public class ImageLabelWithRightLabelAndStarElement : ImageLabelWithRightLabelElement
	{
		#region fields
		/// <summary>
		/// Whether the star is drawn. When false the icon is made Invisible, so it still takes up
		/// its space in the row.
		/// </summary>
		bool showStar;
		/// <summary>
		/// Overrides showStar: when true the star is Gone and gives up its space. It is internal,
		/// so only this assembly can set it.
		/// </summary>
		bool hideStarImage;
		#endregion

		#region constructors
		/// <summary>
		/// Chains to the main constructor with no image, no texts and no star.
		/// </summary>
		public ImageLabelWithRightLabelAndStarElement() : this(null, null, null, false) { }

		public ImageLabelWithRightLabelAndStarElement(Image image, string text, string rightText, bool showStar) : base(image, text, rightText)
		{
			this.showStar = showStar;
		}
		#endregion

		#region implementation
		public bool ShowStar
		{
			get
			{
				return showStar;
			}
			set
			{
				if (showStar != value) { showStar = value; }
			}
		}

		internal bool HideStarImage
		{
			get
			{
				return hideStarImage;
			}
			set
			{
				if (hideStarImage != value) { hideStarImage = value; }
			}
		}

		public override System.Type ViewType
		{
			get
			{
				return typeof(ImageLabelWithRightLabelAndStarElementView);
			}
		}

		public override Element.ElementView GetView()
		{
			return new ImageLabelWithRightLabelAndStarElementView(Context, this);
		}

		public override void PopulateView(View view)
		{
			base.PopulateView(view);

			if (view is ImageLabelWithRightLabelAndStarElementView)
			{
				var thisView = (ImageLabelWithRightLabelAndStarElementView)view;

				var starImageView = thisView.StarImageView;

				// The star image is loaded and scaled to 28x28 dip on every populate, matching the
				// layout size the view gives it in its constructor.
				starImageView.Image = Client.ImageFromName("Favorites").ToSize(Graphics.DipToPixels(28), Graphics.DipToPixels(28));

				// For example, hideStarImage true with showStar true gives Gone, and both flags
				// false gives Invisible.
				if (hideStarImage)
				{
					starImageView.Visibility = ViewStates.Gone;
				}
				else
				{
					if (showStar)
					{
						starImageView.Visibility = ViewStates.Visible;
					}
					else
					{
						starImageView.Visibility = ViewStates.Invisible;
					}
				}
			}
		}
		#endregion

		#region ImageLabelWithRightLabelAndStarElementView
		protected class ImageLabelWithRightLabelAndStarElementView : ImageLabelWithRightLabelElementView
		{
			#region fields
			protected ImageView starImageView;
			#endregion

			#region constructors
			public ImageLabelWithRightLabelAndStarElementView(Context context, ImageLabelWithRightLabelAndStarElement element) : base(context, element)
			{
				starImageView = new ImageView(context);
				// This id lets the LeftOf rule on layout3 below point at the star. It must be set
				// before that rule is added.
				starImageView.Id = 2;

				RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(Graphics.DipToPixels(28), Graphics.DipToPixels(28));
				// The top margin equals the element's VerticalSpacing, cast to whole pixels.
				layoutParams.SetMargins(0, (int)element.VerticalSpacing, 0, 0);
				layoutParams.AddRule(LayoutRules.AlignParentRight);

				starImageView.LayoutParameters = layoutParams;

				((ViewGroup)layout2).AddView(starImageView);

				RelativeLayout.LayoutParams layoutParams3 = (RelativeLayout.LayoutParams)layout3.LayoutParameters;
				// Places the right-label container left of the star with a HorizontalSpacing gap,
				// so its text stops before the icon. Assigning LayoutParameters again applies the
				// changed rules.
				layoutParams3.AddRule(LayoutRules.LeftOf, starImageView.Id);
				layoutParams3.SetMargins(0, 0, (int)element.HorizontalSpacing, 0);
				layout3.LayoutParameters = layoutParams3;
			}
			#endregion

			#region implementation
			public ImageView StarImageView
			{
				get
				{
					return starImageView;
				}
			}
			#endregion
		}
		#endregion
	}
}
