/*
 * An ImageLabelWithTextEditElement without an image; passes null and sets HideEmptyImage, with the
 * label defaulting to the foreground color.
 */
namespace ZENREREX.Core.UI
{
	public class LabelWithTextEditElement : ImageLabelWithTextEditElement
	{
		public LabelWithTextEditElement() : this(null, null) { }

		public LabelWithTextEditElement(string text, string editText) : this(text, Color.Foreground, editText) { }

		public LabelWithTextEditElement(string text, Color textColor, string editText) : base(null, text, textColor, editText)
		{
			HideEmptyImage = true;
		}
	}
}
