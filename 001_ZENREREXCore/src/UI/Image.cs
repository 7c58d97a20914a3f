using System;
using Android.Graphics;
using System.ComponentModel;
using Android.Content.Res;
using System.IO;

namespace ZENREREX.Core.UI
{
	/// <summary>
	/// Wraps the native Android type in a platform neutral way.
	/// </summary>
	public class Image : IDisposable
	{
		protected Bitmap bmp;

		/// <summary>
		/// Takes ownership of the bitmap: disposing this wrapper disposes it.
		/// </summary>
		private Image(Bitmap bmp)
		{
			this.bmp = bmp;
		}

		public static implicit operator Bitmap(Image image)
		{
			// A null wrapper converts to a null bitmap, but a disposed one also yields null
			// because Dispose clears the field.
			if (image != null)
				return image.bmp;
			else return null;
		}

		/// <summary>
		/// Wraps without copying, so the bitmap and the new wrapper share one native object.
		/// </summary>
		public static implicit operator Image(Bitmap bmp)
		{
			return new Image(bmp);
		}

		public void Dispose()
		{
			// Clearing the field makes a second Dispose do nothing.
			if (bmp != null)
			{
				bmp.Dispose();
				bmp = null;
			}
		}

		/// <summary>
		/// Returns an Image object from an image file on disk.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static Image FromFile(string fileName)
		{
			// DecodeFile returns null for missing or unreadable files, giving a wrapper whose
			// members throw.
			return new Image(BitmapFactory.DecodeFile(fileName));
		}

		/// <summary>
		/// Returns an Image object from its Base64 representation.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static Image FromBase64String(string data)
		{
			// Throws FormatException on invalid Base64 before any decoding.
			var b = Convert.FromBase64String(data);
			return new Image(BitmapFactory.DecodeByteArray(b, 0, b.Length));
		}

		/// <summary>
		/// Returns an Image object from a resource ID.
		/// </summary>
		/// <param name="resources"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		public static Image FromResource(Resources resources, int id)
		{
			return new Image(BitmapFactory.DecodeResource(resources, id));
		}

		/// <summary>
		/// Save the image to disk.
		/// </summary>
		/// <param name="fileName">The fileName to save the image to.</param>
		public void SaveToFile(string fileName)
		{
			using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
			{
				// PNG is lossless, so the quality value 100 has no effect on the output.
				bmp.Compress(Bitmap.CompressFormat.Png, 100, fs);
				fs.Flush();
				fs.Close();
			}
		}

		/// <summary>
		/// Gets the image width in pixels.
		/// </summary>
		/// <value>The width.</value>
		public Width Width 
		{
			get
			{
                return (Width)bmp.Width;
			}
		}

		/// <summary>
		/// Gets the image height in pixels.
		/// </summary>
		/// <value>The height.</value>
		public Height Height
		{
			get
			{
				return (Height)bmp.Height;
			}
		}

		/// <summary>
		/// Resize the image to the specified width and height.
		/// </summary>
		/// <param name="width">New width of the image.</param>
		/// <param name="height">New height of the image</param>
		public Image ToSize(Width width, Height height)
		{
			return new Image(bmp.ToSize((int) width, (int)height));
		}

		/// <summary>
		/// Clone this image and return the copy.
		/// </summary>
		/// <returns></returns>
		public Image Clone()
		{
			return new Image(bmp.Copy(bmp.GetConfig(), false));
		}

		/// <summary>
		/// Add an overlay image to this image. Will draw the image from the upper-left corner, much
		/// as you would see in CGContext drawing.
		/// </summary>
		/// <param name="overlayImage">The overlay image.</param>
		public void AddOverlay(Image overlayImage)
		{
			if (!bmp.IsMutable) // We need to copy the image and mark it as mutable so we can draw on it.
			{
				var oldBmp = bmp;
				// Swapping in a mutable copy keeps any existing wrappers of the old bitmap
				// pointing at a now disposed object.
				bmp = bmp.Copy(bmp.GetConfig(), true);
				oldBmp.Dispose();
			}

			// Now use the Canvas drawing library to draw the overlay on it.
			using (var canvas = new Canvas(bmp))
			{
				// Drawn at 1:1 from the top-left; parts of a larger overlay beyond this image are
				// clipped.
				canvas.DrawBitmap(overlayImage.bmp, 0, 0, null);
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public static class Image_Extensions
	{
		/// <summary>
		/// Returns a copy of the bitmap scaled to the given size.
		/// </summary>
		public static Bitmap ToSize(this Bitmap bmp, int width, int height)
		{
			// Filtering smooths the result; the aspect ratio is not kept, so pass proportional
			// sizes to avoid stretching.
			return Bitmap.CreateScaledBitmap(bmp, width, height, true);
		}

	}
}
