// Stand-in for Android.Text and Android.Text.Util: input types, text change events, the ellipsis and link options of a TextView, and text layout (wrapping words into lines measured by the paint).
using System;
using System.Collections.Generic;

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		ClassText = 1,
		ClassNumber = 2,
		TextVariationNormal = 0,
		TextVariationUri = 16,
		TextVariationEmailAddress = 32,
		TextVariationPassword = 128,
		TextFlagCapSentences = 16384,
		TextFlagAutoCorrect = 32768,
		TextFlagAutoComplete = 65536,
		TextFlagMultiLine = 131072,
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
		{
			Text = text;
			Start = start;
			BeforeCount = beforeCount;
			AfterCount = afterCount;
		}

		public IEnumerable<char> Text { get; private set; }
		public int Start { get; private set; }
		public int BeforeCount { get; private set; }
		public int AfterCount { get; private set; }
	}

	public static class TextUtils
	{
		/// <summary>The text, or as much of it as fits the width followed by an ellipsis (only the end is supported).</summary>
		public static Java.Lang.ICharSequence Ellipsize(string text, TextPaint p, float avail, TruncateAt where)
		{
			if (p.MeasureText(text) <= avail)
				return new Java.Lang.String(text);
			int length = text.Length;
			while (length > 0 && p.MeasureText(text.Substring(0, length) + "\u2026") > avail)
				length--;
			return new Java.Lang.String(length == 0 ? "" : text.Substring(0, length) + "\u2026");
		}

		public sealed class TruncateAt : Java.Lang.Object
		{
			TruncateAt() { }
			public static readonly TruncateAt End = new TruncateAt();
		}
	}

	public class TextPaint : Android.Graphics.Paint
	{
		public TextPaint() { }
		public TextPaint(Android.Graphics.PaintFlags flags) : base(flags) { }
	}

	/// <summary>Text broken into lines; a line is the paint's text size times 1.2 high (rounded up).</summary>
	public abstract class Layout : Java.Lang.Object
	{
		internal Layout(TextPaint paint, int width)
		{
			Paint = paint;
			Width = width;
		}

		public TextPaint Paint { get; private set; }
		public int Width { get; private set; }
		public abstract int LineCount { get; }
		public int Height { get { return LineCount * (int)Math.Ceiling(Paint.TextSize * 1.2f); } }

		public void Draw(Android.Graphics.Canvas canvas) { }

		public sealed class Alignment : Java.Lang.Object
		{
			Alignment() { }
			public static readonly Alignment AlignNormal = new Alignment();
		}
	}

	/// <summary>Breaks at spaces (or inside a word too long for a line) so each line fits the width.</summary>
	public class StaticLayout : Layout
	{
		readonly List<string> lines = new List<string>();

		public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad) : base(paint, width)
		{
			foreach (var paragraph in (source ?? "").Split('\n'))
			{
				string line = "";
				foreach (var word in paragraph.Split(' '))
				{
					string candidate = line.Length == 0 ? word : line + " " + word;
					if (line.Length > 0 && paint.MeasureText(candidate) > width)
					{
						lines.Add(line);
						candidate = word;
					}
					while (candidate.Length > 1 && paint.MeasureText(candidate) > width)
					{
						int fit = candidate.Length - 1;
						while (fit > 1 && paint.MeasureText(candidate.Substring(0, fit)) > width)
							fit--;
						lines.Add(candidate.Substring(0, fit));
						candidate = candidate.Substring(fit);
					}
					line = candidate;
				}
				lines.Add(line);
			}
		}

		public StaticLayout(Java.Lang.ICharSequence source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad) : this(source == null ? "" : source.ToString(), paint, width, align, spacingmult, spacingadd, includepad) { }

		public override int LineCount { get { return lines.Count; } }
	}
}

namespace Android.Text.Util
{
	[Flags]
	public enum MatchOptions
	{
		None = 0,
	}
}
