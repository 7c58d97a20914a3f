// Stand-in for Android.Graphics and Android.Graphics.Drawables: colours, bitmaps that keep their size and encoded bytes, a canvas that draws nothing, rectangles, typefaces and placeholder drawables.
using System;
using System.IO;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		public Color(int argb) { this.argb = argb; }
		public Color(byte r, byte g, byte b, byte a) { argb = (a << 24) | (r << 16) | (g << 8) | b; }

		public byte A { get { return (byte)(argb >> 24); } }
		public byte R { get { return (byte)(argb >> 16); } }
		public byte G { get { return (byte)(argb >> 8); } }
		public byte B { get { return (byte)argb; } }
		public int ToArgb() { return argb; }

		public static Color Argb(int alpha, int red, int green, int blue) { return new Color((byte)red, (byte)green, (byte)blue, (byte)alpha); }

		public static Color Transparent { get { return new Color(0); } }
		public static Color Black { get { return new Color(unchecked((int)0xFF000000)); } }
		public static Color White { get { return new Color(unchecked((int)0xFFFFFFFF)); } }
		public static Color Red { get { return new Color(unchecked((int)0xFFFF0000)); } }
		public static Color Green { get { return new Color(unchecked((int)0xFF00FF00)); } }
		public static Color Blue { get { return new Color(unchecked((int)0xFF0000FF)); } }
		public static Color Cyan { get { return new Color(unchecked((int)0xFF00FFFF)); } }
		public static Color Magenta { get { return new Color(unchecked((int)0xFFFF00FF)); } }
		public static Color Yellow { get { return new Color(unchecked((int)0xFFFFFF00)); } }
		public static Color Gray { get { return new Color(unchecked((int)0xFF888888)); } }
		public static Color DarkGray { get { return new Color(unchecked((int)0xFF444444)); } }
		public static Color LightGray { get { return new Color(unchecked((int)0xFFCCCCCC)); } }

		public static implicit operator int(Color color) { return color.argb; }

		public static bool operator ==(Color a, Color b) { return a.argb == b.argb; }
		public static bool operator !=(Color a, Color b) { return a.argb != b.argb; }
		public override bool Equals(object obj) { return obj is Color && ((Color)obj).argb == argb; }
		public override int GetHashCode() { return argb; }
		public override string ToString() { return "#" + argb.ToString("X8"); }
	}

	/// <summary>
	/// A bitmap of a given size. Decoding reads only the size from a PNG, JPEG or GIF header and
	/// keeps the bytes, which Compress writes out again; no pixels are kept.
	/// </summary>
	public sealed class Bitmap : Java.Lang.Object
	{
		readonly byte[] encoded;

		internal Bitmap(int width, int height, Config config, bool mutable, byte[] encoded)
		{
			Width = width;
			Height = height;
			this.config = config;
			IsMutable = mutable;
			this.encoded = encoded;
		}

		readonly Config config;

		public int Width { get; private set; }
		public int Height { get; private set; }
		public bool IsMutable { get; private set; }
		public Config GetConfig() { return config; }

		public Bitmap Copy(Config config, bool isMutable) { return new Bitmap(Width, Height, config, isMutable, encoded); }

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			// A new size keeps no bytes, so Compress on the result returns false; Android scales
			// the pixels and the scaled bitmap can still be compressed.
			return new Bitmap(dstWidth, dstHeight, src.config, false, dstWidth == src.Width && dstHeight == src.Height ? src.encoded : null);
		}

		/// <summary>Writes the bytes the bitmap was decoded from; false for a bitmap that has none.</summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			if (encoded == null)
				return false;
			// Format and quality are ignored and the original bytes are written as they are,
			// unlike Android, which encodes the pixels in the requested format and quality.
			stream.Write(encoded, 0, encoded.Length);
			return true;
		}

		public sealed class Config : Java.Lang.Object
		{
			Config() { }
			public static readonly Config Argb8888 = new Config();
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			CompressFormat() { }
			public static readonly CompressFormat Png = new CompressFormat();
		}
	}

	public static class BitmapFactory
	{
		public static Bitmap DecodeFile(string pathName)
		{
			try { return DecodeByteArray(File.ReadAllBytes(pathName), 0, (int)new FileInfo(pathName).Length); }
			catch (IOException) { return null; }
			catch (UnauthorizedAccessException) { return null; }
		}

		/// <summary>Null when the data is not a PNG, JPEG or GIF image, as for undecodable data on a device.</summary>
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			var b = new byte[length];
			Array.Copy(data, offset, b, 0, length);
			int width = 0, height = 0;
			if (length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
			{
				width = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
				height = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
			}
			else if (length >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
			{
				width = b[6] | (b[7] << 8);
				height = b[8] | (b[9] << 8);
			}
			else if (length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
			{
				for (int i = 2; i + 8 < length && b[i] == 0xFF; i += 2 + ((b[i + 2] << 8) | b[i + 3]))
				{
					int marker = b[i + 1];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						height = (b[i + 5] << 8) | b[i + 6];
						width = (b[i + 7] << 8) | b[i + 8];
						break;
					}
				}
			}
			return width > 0 && height > 0 ? new Bitmap(width, height, Bitmap.Config.Argb8888, false, b) : null;
		}

		/// <summary>Drawables are blank placeholders here.</summary>
		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
		{
			return new Bitmap(1, 1, Bitmap.Config.Argb8888, false, null);
		}
	}

	/// <summary>Draws nothing; keeps its size, clip and the save stack depth.</summary>
	public sealed class Canvas : Java.Lang.Object
	{
		int saveCount = 1;

		public Canvas(Bitmap bitmap)
		{
			if (!bitmap.IsMutable)
				throw new Java.Lang.IllegalStateException("Immutable bitmap passed to Canvas constructor");
			Width = bitmap.Width;
			Height = bitmap.Height;
			ClipBounds = new Rect(0, 0, Width, Height);
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public Rect ClipBounds { get; private set; }

		public int Save() { return saveCount++; }
		public void Restore() { if (saveCount > 1) saveCount--; }
		/// <summary>
		/// The rectangle is ignored and ClipBounds keeps the full bitmap size, unlike Android,
		/// which intersects the clip with the rectangle and returns false when the result is empty.
		/// </summary>
		public bool ClipRect(Rect rect) { return true; }
		/// <summary>
		/// No offset is kept, unlike Android, where Translate moves the origin for later drawing.
		/// </summary>
		public void Translate(float dx, float dy) { }
		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
		public void DrawRect(Rect r, Paint paint) { }
	}

	[Flags]
	public enum PaintFlags
	{
		AntiAlias = 1,
		LinearText = 64,
	}

	/// <summary>
	/// How to draw; as nothing is drawn, only colour and text size are kept. Text is measured as
	/// if every character were 0.55 of the text size wide; no font is loaded.
	/// </summary>
	public class Paint : Java.Lang.Object
	{
		public Paint() { TextSize = 12; }
		public Paint(PaintFlags flags) : this() { Flags = flags; }

		public PaintFlags Flags { get; set; }
		public Color Color { get; set; } = Color.Black;
		public float TextSize { get; set; }
		/// <summary>
		/// The style is dropped, unlike Android's Paint, which keeps it.
		/// </summary>
		public void SetStyle(Style style) { }
		/// <summary>
		/// The shader is returned but not kept on the paint, unlike Android, which stores it for
		/// drawing.
		/// </summary>
		public Shader SetShader(Shader shader) { return shader; }
		public PathEffect SetPathEffect(PathEffect effect) { return effect; }

		public float MeasureText(string text) { return text == null ? 0 : text.Length * TextSize * 0.55f; }

		public sealed class Style : Java.Lang.Object
		{
			Style() { }
			public static readonly Style Fill = new Style();
		}
	}

	public class PathEffect : Java.Lang.Object
	{
	}

	public class DashPathEffect : PathEffect
	{
		public DashPathEffect(float[] intervals, float phase)
		{
			if (intervals.Length < 2)
				throw new Java.Lang.IllegalArgumentException("intervals array must contain at least 2 entries");
		}
	}

	public class Shader : Java.Lang.Object
	{
		public sealed class TileMode : Java.Lang.Object
		{
			TileMode() { }
			public static readonly TileMode Clamp = new TileMode();
		}
	}

	public class LinearGradient : Shader
	{
		public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile) { }
	}

	public sealed class Rect : Java.Lang.Object
	{
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }
		public int Width() { return Right - Left; }
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3,
	}

	public sealed class Typeface : Java.Lang.Object
	{
		Typeface() { }
		public static readonly Typeface Default = new Typeface();
		public static readonly Typeface SansSerif = new Typeface();
	}
}

namespace Android.Graphics.Drawables
{
	/// <summary>A blank placeholder; keeps its bounds.</summary>
	public class Drawable : Java.Lang.Object
	{
		public Rect Bounds { get; private set; } = new Rect();
		public void SetBounds(int left, int top, int right, int bottom) { Bounds = new Rect(left, top, right, bottom); }
		public virtual void SetAlpha(int alpha) { Alpha = alpha; }
		public virtual void SetTint(int tintColor) { Tint = tintColor; }

		// host side (not Android API)
		public int Alpha { get; private set; } = 255;
		public int? Tint { get; private set; }
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) { Color = color; }
		public Color Color { get; private set; }
	}

	/// <summary>An icon for the launcher (shortcuts), made from a bitmap.</summary>
	public sealed class Icon : Java.Lang.Object
	{
		Icon(Bitmap bitmap) { Bitmap = bitmap; }

		public static Icon CreateWithBitmap(Bitmap bits)
		{
			if (bits == null)
				throw new Java.Lang.IllegalArgumentException("Bitmap must not be null.");
			return new Icon(bits);
		}

		// host side (not Android API)
		public Bitmap Bitmap { get; private set; }
	}
}
