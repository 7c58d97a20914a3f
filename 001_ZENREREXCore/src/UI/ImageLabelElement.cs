using System;
using System.ComponentModel;

namespace ZENREREX.Core.UI
{
    public partial class ImageLabelElement : LabelElement
    {
		/// <summary>
		/// The default width of the Image.
		/// </summary>
		internal static Width DefaultImageWidth = (Width)Graphics.DipToPixels(28f);

        private Image image = null;
        private bool hideEmptyImage = false;
        private bool imageTogglesExpanded = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageLabelElement" /> class.
        /// </summary>
        public ImageLabelElement()
            : this(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageLabelElement" /> class.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="text">The text.</param>
        public ImageLabelElement(Image image, string text)
            : this(image, text, Color.Foreground)
        {
        }

        private Width imageWidth = DefaultImageWidth;
        private int imageHeight = Graphics.DipToPixels(28f);
        private VerticalAlignments imageVerticalAlignment = VerticalAlignments.Center;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageLabelElement" /> class.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="text">The text.</param>
        /// <param name="textColor">The color of the text.</param>
        public ImageLabelElement(Image image, string text, Color textColor)
            : base(text, textColor)
        {
            this.image = image;
        }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        public Image Image { get { return this.image; } set { this.image = value; } }

        /// <summary>
        /// When true and Image is null, no width is reserved and the image container is hidden.
        /// </summary>
        public bool HideEmptyImage { get { return this.hideEmptyImage; } set { this.hideEmptyImage = value; } }

        /// <summary>
		/// Gets or sets the width of the image.
		/// </summary>
		/// <value>
		/// The width of the image.
		/// </value>
		public Width ImageWidth { get { return this.imageWidth; } set { this.imageWidth = value; } }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public Width EffectiveImageWidth {
			get {
                // The image column's width is reserved unless there is no image and HideEmptyImage
                // is set. The visibility check in PopulateView uses the same condition, so the two
                // must stay in step.
                if (image != null || !hideEmptyImage)
                    return (Width)((int)this.ImageWidth + (int)this.HorizontalSpacing);

                // With no image and HideEmptyImage set, the text gets the full base width.
                return (Width)0;
			}
		}

        /// <summary>
        /// Gets or sets the vertical alignment.
        /// </summary>
        public VerticalAlignments ImageVerticalAlignment {
			get { return this.imageVerticalAlignment; }
			set { this.imageVerticalAlignment = value; }
		}

        /// <summary>
        /// Gets or sets the height of the image.
        /// </summary>
        public int ImageHeight { get { return this.imageHeight; } set { this.imageHeight = value; } }

        /// <summary>
        /// Gets or sets a value indicating whether toggle the expanded state of the element when the image is touched.
        /// </summary>
        public bool ImageTogglesExpanded { get { return this.imageTogglesExpanded; } set { this.imageTogglesExpanded = value; } }

        /// <summary>
        /// Gets the maximum width of the note; this is after reducing it by all margins and paddings.
        /// </summary>
        /// <value>
        /// The maximum width of the note.
        /// </value>
        public override Width MaximumTextWidth {
			get {
				// For example, a base width of 600 px with an ImageWidth of 84 px and a
				// HorizontalSpacing of 12 px leaves 600 - (84 + 12) = 504 px for the text.
				return (Width)((int)base.MaximumTextWidth - (int)this.EffectiveImageWidth);
			}
        }

        public override Type ViewType {
            get { return typeof(ImageLabelElementView); }
        }

        public override Element.ElementView GetView()
        {
            return new ImageLabelElementView(this.Context, this);
        }

        public override void PopulateView(Android.Views.View view)
        {
            base.PopulateView(view);

            if (view is ImageLabelElementView)
            {
                ImageLabelElementView underlyingView = (ImageLabelElementView)view;

                Android.Widget.RelativeLayout imageViewContainer = underlyingView.ImageViewContainer;
                ImageView imageView = underlyingView.ImageView;

                // The click handler casts Tag back to ImageLabelElement. This assignment replaces
                // the view-typed Tag set when the view was built, so it must run before any tap
                // reaches the handler.
                imageView.Tag = this;
                // The tap handler also rechecks ImageTogglesExpanded, so a stale Clickable value
                // cannot toggle the element on its own.
                imageView.Clickable = imageTogglesExpanded;

                Android.Widget.RelativeLayout.LayoutParams imageViewContainer_rlp = (Android.Widget.RelativeLayout.LayoutParams)imageViewContainer.LayoutParameters;
                imageViewContainer_rlp.SetMargins(
                    (int)0,
                    (int)0,
                    (int)0,
                    (int)0);
                // Reassigning the parameters makes Android lay the container out again.
                imageViewContainer.LayoutParameters = imageViewContainer_rlp;

                // The bitmap is sized to ImageWidth by ImageHeight only. The horizontal spacing is
                // supplied by the image view's right padding.
                if (this.image != null)
                    imageView.Image = image.ToSize(this.ImageWidth, (Height)this.ImageHeight);
                else
                    imageView.Image = null;

                Android.Widget.RelativeLayout.LayoutParams layout3_rlp = (Android.Widget.RelativeLayout.LayoutParams)underlyingView.Layout3.LayoutParameters;
                // Gone frees the space, not just the pixels, matching the zero width that
                // EffectiveImageWidth returns in the same case.
                if (image != null || !hideEmptyImage)
                    imageViewContainer.Visibility = Android.Views.ViewStates.Visible;
                else
                    imageViewContainer.Visibility = Android.Views.ViewStates.Gone;
                underlyingView.Layout3.LayoutParameters = layout3_rlp;
            }
        }
    }
}
