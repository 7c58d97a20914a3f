/*
 * A TextView that applies the same alignment, theme-aware colour and font settings as TextEdit,
 * without editing. MultiLine switches between one line and unlimited lines. Alignment changes go
 * through DoSetGravity and font flag changes through DoSetTypeface, so the native view stays in
 * step with the stored fields.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace ZENREREX.Core.UI
{
	public class TextView : Android.Widget.TextView
    {
        public TextView () : this (App.CurrentActivity) { }
		public TextView(Context context) : base(context)
        {
            HorizontalAlignment = HorizontalAlignments.Left;
            VerticalAlignment = VerticalAlignments.Top;
            TextColor = Color.Foreground;
			// FontSize, FontBold and FontItalic already hold these values, so their setters do
			// nothing here. This is why the text size and typeface are applied explicitly at the
			// end.
			FontSize = FontSizes.Normal;
			FontBold = false;
			FontItalic = false;
            // This setter has no equality check, so single-line mode is applied to the native view
            // at once.
            MultiLine = false;
			textColorIsForeground = textColor == Color.Foreground;
			textColorIsForegroundGray = textColor == Color.ForegroundGray;
			SetTextSize(global::Android.Util.ComplexUnitType.Sp, fontSize / Graphics.ScaleFactor);
			DoSetTypeface();
        }

		/// <summary>
		/// False sets single-line mode with a maximum of one line; true removes both limits.
		/// </summary>
		public bool MultiLine
        {
            get { return multiLine; }
            set
            {
                multiLine = value;
                if (multiLine)
                {
                    SetSingleLine(false);
                    SetMaxLines(int.MaxValue);
                }
                else
                {
                    SetSingleLine(true);
                    SetMaxLines(1);
                }
            }
        }
        bool multiLine;

		/// <summary>
		/// Each change recomputes Gravity from both alignments.
		/// </summary>
		public HorizontalAlignments HorizontalAlignment
		{
			get { return horizontalAlignment; }
			set
			{
				horizontalAlignment = value;
				DoSetGravity();
			}
		}
        HorizontalAlignments horizontalAlignment;

		public VerticalAlignments VerticalAlignment
		{
			get { return verticalAlignment; }
			set
			{
				verticalAlignment = value;
				DoSetGravity();
			}
		}
        VerticalAlignments verticalAlignment;

		public new Color TextColor {
			// If the stored colour matched Foreground or ForegroundGray when it was set, the
			// getter returns the current theme colour. The native text colour changes only in the
			// setter.
			get { return textColorIsForeground ? Color.Foreground : textColorIsForegroundGray ? Color.ForegroundGray : textColor; }
			set {
				textColor = value;
				textColorIsForeground = textColor == Color.Foreground;
				textColorIsForegroundGray = textColor == Color.ForegroundGray;
				SetTextColor (textColor);
			}
		}
		Color textColor = Color.Foreground;
		bool textColorIsForeground = true;
		bool textColorIsForegroundGray;

		/// <summary>
		/// Divides by Graphics.ScaleFactor before applying the size in sp units, and skips the
		/// native call when the value is unchanged.
		/// </summary>
		public float FontSize
		{
			get { return fontSize; }
			set
			{
				if (fontSize != value)
				{
					fontSize = value;
					SetTextSize(global::Android.Util.ComplexUnitType.Sp, fontSize / Graphics.ScaleFactor);
				}
			}
		}
		float fontSize = FontSizes.Normal;

		/// <summary>
		/// The native typeface is updated only when the flag actually changes.
		/// </summary>
		public bool FontBold
		{
			get { return fontBold; }
			set
			{
				if (fontBold != value)
				{
					fontBold = value;
					DoSetTypeface();
				}
			}
		}
		bool fontBold;
        public bool FontItalic
        {
            get { return fontItalic; }
            set
            {
                if (fontItalic != value)
                {
                    fontItalic = value;
                    DoSetTypeface();
                }
            }
        }
        bool fontItalic;

        /// <summary>
        /// Maps the nine alignment pairs to gravity flags: for example, Right with Bottom gives
        /// Bottom | Right, and Center with Center gives GravityFlags.Center.
        /// </summary>
        void DoSetGravity()
        {
            switch (horizontalAlignment)
            {
                case HorizontalAlignments.Left:
                    switch (verticalAlignment)
                    {
                        case VerticalAlignments.Top:
                            Gravity = GravityFlags.Top | GravityFlags.Left;
                            break;
                        case VerticalAlignments.Center:
                            Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
                            break;
                        case VerticalAlignments.Bottom:
                            Gravity = GravityFlags.Bottom | GravityFlags.Left;
                            break;
                    }
                    break;
                case HorizontalAlignments.Center:
                    switch (verticalAlignment)
                    {
                        case VerticalAlignments.Top:
                            Gravity = GravityFlags.Top | GravityFlags.CenterHorizontal;
                            break;
                        case VerticalAlignments.Center:
                            Gravity = GravityFlags.Center;
                            break;
                        case VerticalAlignments.Bottom:
                            Gravity = GravityFlags.Bottom | GravityFlags.CenterHorizontal;
                            break;
                    }
                    break;
                case HorizontalAlignments.Right:
                    switch (verticalAlignment)
                    {
                        case VerticalAlignments.Top:
                            Gravity = GravityFlags.Top | GravityFlags.Right;
                            break;
                        case VerticalAlignments.Center:
                            Gravity = GravityFlags.CenterVertical | GravityFlags.Right;
                            break;
                        case VerticalAlignments.Bottom:
                            Gravity = GravityFlags.Bottom | GravityFlags.Right;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Always uses SansSerif and combines the two flags into Normal, Bold, Italic or
        /// BoldItalic.
        /// </summary>
        void DoSetTypeface()
        {
            if (fontBold && fontItalic)
            {
                SetTypeface(Typeface.SansSerif, TypefaceStyle.BoldItalic);
            }
            else if (fontBold)
            {
                SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);
            }
            else if (fontItalic)
            {
                SetTypeface(Typeface.SansSerif, TypefaceStyle.Italic);
            }
            else
            {
                SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
            }
        }
    }
}
