/*
 * Builds the Android view for an image-plus-text label by moving the base label view's text view
 * out of layout2 into a horizontal row placed to the right of a fixed-width image container. Sizes
 * and spacing are read from the element once, at construction. PopulateView later sets the bitmap,
 * clickability, Tag and container visibility on the built view. Tapping the image flips Expanded
 * on the element held in Tag, but only while that element's ImageTogglesExpanded is set.
 */
using Android.Content;
using Android.Widget;
using Android.Views;

namespace ZENREREX.Core.UI
{
    public partial class ImageLabelElement : LabelElement
    {
        protected class ImageLabelElementView : LabelElementView
        {
            protected LinearLayout layout3;
            protected RelativeLayout imageViewContainer;
            protected ImageView imageView;

            public ImageLabelElementView(Context context, ImageLabelElement element)
                : base(context, element)
            {
                // The text view is detached first so it can be re-added inside layout3; a view can
                // have only one parent.
                layout2.RemoveView(textView);

                imageViewContainer = new RelativeLayout(context);
                // layout3 refers to this id in its RightOf rule, so the two must match.
                imageViewContainer.Id = 1;
                // EffectiveImageWidth is the image width plus horizontal spacing, or 0 when there
                // is no image and HideEmptyImage is set, which lets the text take the full width.
                RelativeLayout.LayoutParams imageViewContainer_rlp = new RelativeLayout.LayoutParams(
                    (int)element.EffectiveImageWidth,
                    ViewGroup.LayoutParams.MatchParent);
                imageViewContainer.LayoutParameters = imageViewContainer_rlp;
                layout2.AddView(imageViewContainer);

                imageView = new ImageView(context);
                // Height includes the vertical spacing twice, matching the top and bottom padding
                // below; for example, a 28 px image with 8 px spacing gives 44 px.
                RelativeLayout.LayoutParams imageView_rlp = new RelativeLayout.LayoutParams(
                    (int)element.EffectiveImageWidth,
                    element.ImageHeight + (int)element.VerticalSpacing + (int)element.VerticalSpacing);
                imageView_rlp.SetMargins(
                    (int)0,
                    (int)0,
                    (int)0,
                    (int)0);
                imageView.SetPadding(
                    (int)0,
                    (int)element.VerticalSpacing,
                    (int)element.HorizontalSpacing,
                    (int)element.VerticalSpacing);
                // Values not listed here add no rule, so the image stays at the container's
                // top-left.
                switch (element.imageVerticalAlignment)
                {
                    case VerticalAlignments.Top:
                        imageView_rlp.AddRule(LayoutRules.AlignParentRight);
                        break;
                    case VerticalAlignments.Center:
                        imageView_rlp.AddRule(LayoutRules.CenterVertical);
                        break;
                    case VerticalAlignments.Bottom:
                        imageView_rlp.AddRule(LayoutRules.AlignParentBottom);
                        break;
                }
                imageView.LayoutParameters = imageView_rlp;
                imageViewContainer.AddView(imageView);
                imageView.Tag = this;
                // The element is read from Tag on each click, and PopulateView sets Tag to the
                // element, so a reused view acts on the element it currently shows.
                imageView.Click += (a, b) =>
                {
                    if (((ImageLabelElement)imageView.Tag).ImageTogglesExpanded)
                        ((ImageLabelElement)imageView.Tag).Expanded = !((ImageLabelElement)imageView.Tag).Expanded;
                };

                layout3 = new LinearLayout(context);
                layout3.Orientation = Orientation.Horizontal;
                RelativeLayout.LayoutParams layout3_rlp = new RelativeLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.MatchParent);
                layout3_rlp.AddRule(LayoutRules.RightOf, imageViewContainer.Id);
                layout3_rlp.SetMargins(
                    (int)0,
                    (int)0,
                    (int)0,
                    (int)0);
                layout3.LayoutParameters = layout3_rlp;
                layout2.AddView(layout3);

                LinearLayout.LayoutParams textView_llp = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.MatchParent);
                textView_llp.SetMargins(
                    (int)0,
                    (int)element.VerticalSpacing,
                    (int)0,
                   (int) element.VerticalSpacing);
                // Weight 1 makes the text fill the width left in layout3.
                textView_llp.Weight = 1f;
                textView.LayoutParameters = textView_llp;
                layout3.AddView(textView);
            }

            public LinearLayout Layout3 { get { return this.layout3; } }
            public RelativeLayout ImageViewContainer { get { return this.imageViewContainer; } }
            public ImageView ImageView { get { return this.imageView; } }

			protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
			{
				base.OnLayout(changed, left, top, right, bottom);
			}
		}
    }
}
