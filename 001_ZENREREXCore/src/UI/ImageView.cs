/*
 * An ImageView whose Image property passes the stored image straight to SetImageBitmap and whose
 * Alignment property chooses the platform scale type. The constructor sets TopLeft, so a scale
 * type is applied even if Alignment is never assigned.
 */
using Android.Content;
using Android.Graphics;

namespace ZENREREX.Core.UI
{
	public class ImageView : Android.Widget.ImageView
	{
		Image image;
		Alignments alignment;

		public ImageView () : this (App.CurrentActivity) { }
		public ImageView (Context context) : base (context)
		{
			Alignment = Alignments.TopLeft;
		}

		public Image Image {
			get { return image; }
			set {
				image = value;
				SetImageBitmap (image);
			}
		}
		/// <summary>
		/// TopLeft maps to FitStart, BottomRight to FitEnd and ScaleToFit to FitCenter, while
		/// Center maps to Center, which does not scale the image.
		/// </summary>
		public Alignments Alignment {
			get { return alignment; }
			set {
				alignment = value;
				switch (alignment) {
					case Alignments.TopLeft:
						SetScaleType (Android.Widget.ImageView.ScaleType.FitStart);
						break;
					case Alignments.Center:
						SetScaleType (Android.Widget.ImageView.ScaleType.Center);
						break;
					case Alignments.BottomRight:
						SetScaleType (Android.Widget.ImageView.ScaleType.FitEnd);
						break;
					case Alignments.ScaleToFit:
						SetScaleType (Android.Widget.ImageView.ScaleType.FitCenter);
						break;
				}
			}
		}

		public enum Alignments
		{
			TopLeft,
			Center,
			BottomRight,
			ScaleToFit
		}
	}
}
