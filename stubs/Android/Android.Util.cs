// Stand-in for Android.Util: display metrics of the stand-in phone, TypedValue with its dimension units, and IAttributeSet.
using System;

namespace Android.Util
{
	public interface IAttributeSet : Android.Runtime.IJavaObject
	{
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
	}

	/// <summary>The stand-in phone: 1080 x 1920 pixels at 480 dpi (density 3).</summary>
	public sealed class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; private set; } = 1080;
		public int HeightPixels { get; private set; } = 1920;
		public float Density { get; private set; } = 3f;
		public float ScaledDensity { get; private set; } = 3f;
		public float Xdpi { get; private set; } = 480f;

		internal void SetTo(DisplayMetrics other)
		{
			WidthPixels = other.WidthPixels;
			HeightPixels = other.HeightPixels;
			Density = other.Density;
			ScaledDensity = other.ScaledDensity;
			Xdpi = other.Xdpi;
		}
	}

	public sealed class TypedValue : Java.Lang.Object
	{
		public int Data { get; set; }
		public int ResourceId { get; set; }

		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			switch (unit)
			{
				case ComplexUnitType.Dip: return value * metrics.Density;
				case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
				default: return value;
			}
		}

		/// <summary>Decodes a complex dimension: the unit in the low 4 bits, an integer value from bit 8 (radix 23p0).</summary>
		public static int ComplexToDimensionPixelSize(int data, DisplayMetrics metrics)
		{
			float value = ApplyDimension((ComplexUnitType)(data & 15), data >> 8, metrics);
			int size = (int)(value >= 0 ? value + 0.5f : value - 0.5f);
			return size != 0 ? size : value == 0 ? 0 : value > 0 ? 1 : -1;
		}

		internal static int DipData(int dip) { return (dip << 8) | (int)ComplexUnitType.Dip; }
	}

	/// <summary>The system log: lines go to standard error with their level and tag.</summary>
	public static class Log
	{
		public static int Debug(string tag, string msg) { return Write("D", tag, msg); }
		public static int Warn(string tag, string msg) { return Write("W", tag, msg); }

		static int Write(string level, string tag, string msg)
		{
			string line = level + "/" + tag + ": " + msg;
			Console.Error.WriteLine(line);
			return line.Length;
		}
	}

	public class AndroidException : Java.Lang.Exception
	{
		public AndroidException() { }
	}
}
