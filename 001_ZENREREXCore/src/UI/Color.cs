/*
 * Wraps Android.Graphics.Color in a reference type that converts implicitly to and from the
 * platform colour and to its packed int, so UI code can pass either form. The theme properties
 * read Global.IsDarkMode on every access, so a mode switch changes what later calls return.
 * Equality compares the four channels, so a wrapper matches another wrapper or a boxed platform
 * colour with the same ARGB values, and == and != deal with nulls before calling Equals.
 */
using System;

using Android.Graphics;

namespace ZENREREX.Core.UI
{
	public class Color
	{
		Android.Graphics.Color deviceColor;
		Color (Android.Graphics.Color deviceColor)
		{
			this.deviceColor = deviceColor;
		}

		/// <summary>
		/// Reads the argument's field, so converting a null wrapper throws NullReferenceException.
		/// </summary>
		public static implicit operator Android.Graphics.Color (Color color)
		{
			return color.deviceColor;
		}
		public static implicit operator Color (Android.Graphics.Color color)
		{
			return new Color (color);
		}

		public byte A { get { return deviceColor.A; } }
		public byte R { get { return deviceColor.R; } }
		public byte G { get { return deviceColor.G; } }
		public byte B { get { return deviceColor.B; } }

		public static Color FromArgb (byte alpha, byte red, byte green, byte blue)
		{
			return new Color (Android.Graphics.Color.Argb (alpha, red, green, blue));
		}



		public static Color Transparent { get { return Android.Graphics.Color.Transparent; } }
		public static Color Black { get { return Android.Graphics.Color.Black; } }
		public static Color Red { get { return Android.Graphics.Color.Red; } }
		public static Color Green { get { return Android.Graphics.Color.Green; } }
		public static Color Blue { get { return Android.Graphics.Color.Blue; } }
		public static Color Cyan { get { return Android.Graphics.Color.Cyan; } }
		public static Color Magenta { get { return Android.Graphics.Color.Magenta; } }
		public static Color Yellow { get { return Android.Graphics.Color.Yellow; } }
		public static Color White { get { return Android.Graphics.Color.White; } }
		public static Color Gray { get { return Android.Graphics.Color.Gray; } }
		public static Color DarkGray { get { return Android.Graphics.Color.DarkGray; } }
		public static Color LightGray { get { return Android.Graphics.Color.LightGray; } }

		/// <summary>
		/// A brightness of 200 scales each RGB channel to 200/255 of its value, so 255 becomes 200;
		/// alpha is kept.
		/// </summary>
		public static Color GetDarkerColor (Color color)
		{
			return GetColorWithBrightness (color, 200);
		}

		public Color GetDarkerColor ()
		{
			return GetDarkerColor (this);
		}

		/// <summary>
		/// Each channel is divided by 255, multiplied by brightness and truncated by the byte cast:
		/// for R = 100 and brightness 200, 100 / 255 * 200 ≈ 78.4 gives 78.
		/// </summary>
		public static Color GetColorWithBrightness (Color color, byte brightness)
		{
			return FromArgb (color.A, (byte)((float)color.R / 255 * brightness), (byte)((float)color.G / 255 * brightness), (byte)((float)color.B / 255 * brightness));
		}

		/// <summary>
		/// Keeps RGB and halves alpha with integer division, so 255 becomes 127.
		/// </summary>
		public static Color GetLighterColor (Color color)
		{
			return FromArgb ((byte)(color.A / 2), color.R, color.G, color.B);
		}



		/// <summary>
		/// These are evaluated on each read, so they follow the current value of Global.IsDarkMode.
		/// </summary>
		public static Color Background { get { return Global.IsDarkMode ? Black : White; } }
		public static Color DisabledBackground { get { return Global.IsDarkMode ? FromArgb(255, 20, 20, 22) : FromArgb(255, 251, 251, 251); } }
		public static Color ElevatedBackground { get { return Global.IsDarkMode ? FromArgb(255, 28, 28, 30) : FromArgb(255, 247, 247, 247); } }
		public static Color Foreground { get { return Global.IsDarkMode ? White : Black; } }
		public static Color ForegroundGray { get { return Global.IsDarkMode ? LightGray : Gray; } }
		public static Color Border { get { return Global.IsDarkMode ? DarkGray : LightGray; } }



		/// <summary>
		/// A reference match returns true at once. Wrappers and boxed platform colours are compared
		/// channel by channel, and any other type falls back to reference equality.
		/// </summary>
		public override bool Equals (object obj)
		{
			if (obj == this)
				return true;
			if (obj == null)
				return false;
			else if (obj is Color)
				return ((Color)obj).A == A && ((Color)obj).R == R && ((Color)obj).G == G && ((Color)obj).B == B;
			else if (obj is global::Android.Graphics.Color)
				return ((global::Android.Graphics.Color)obj).A == A && ((global::Android.Graphics.Color)obj).R == R && ((global::Android.Graphics.Color)obj).G == G && ((global::Android.Graphics.Color)obj).B == B;
			else
				return base.Equals (obj);
		}

		public override int GetHashCode ()
		{
			// Packs A, R, G and B into one int, so colours that Equals treats as equal share a
			// hash; an alpha of 128 or more makes the result negative.
			return (A << 24) | (R << 16) | (G << 8) | B;
		}

		/// <summary>
		/// Casting to object compares references without calling this operator again.
		/// </summary>
		public static bool operator == (Color a, Color b)
		{
			if ((object)a == (object)b)
				return true;
			if ((object)a == null || (object)b == null)
				return false;
			return a.Equals (b);
		}

		public static bool operator != (Color a, Color b)
		{
			if ((object)a == (object)b)
				return false;
			if ((object)a == null || (object)b == null)
				return true;
			return !a.Equals (b);
		}

		/// <summary>
		/// Goes through the platform colour's int conversion, which gives the packed ARGB value.
		/// </summary>
		public static implicit operator int (Color color)
		{
			return (int)(Android.Graphics.Color)color;
		}
	}
}
