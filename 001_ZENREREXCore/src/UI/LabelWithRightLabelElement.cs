/*
 * An ImageLabelWithRightLabelElement with no image: a null image is passed and HideEmptyImage is
 * set. The left text defaults to the foreground color and the right text to ForegroundGray, unless
 * colors are given.
 */
namespace ZENREREX.Core.UI
{
	public class LabelWithRightLabelElement : ImageLabelWithRightLabelElement
	{
		public LabelWithRightLabelElement() : this(null, null) { }

		public LabelWithRightLabelElement(string text, string rightText) : this(text, Color.Foreground, rightText) { }
		public LabelWithRightLabelElement(string text, string rightText, Color rightTextColor) : this(text, Color.Foreground, rightText, rightTextColor) { }
		public LabelWithRightLabelElement(string text, Color textColor, string rightText) : this(text, textColor, rightText, Color.ForegroundGray) { }

		public LabelWithRightLabelElement(string text, Color textColor, string rightText, Color rightTextColor) : base(null, text, textColor, rightText, rightTextColor)
		{
			HideEmptyImage = true;
		}
	}
}
