/*
 * An ImageLabelWithSwitchElement without an image; passes null and sets HideEmptyImage, with text
 * defaulting to the foreground color.
 */
namespace ZENREREX.Core.UI
{
	public class LabelWithSwitchElement : ImageLabelWithSwitchElement
	{
		public LabelWithSwitchElement() : this(null, false) { }

		public LabelWithSwitchElement(string text, bool switchValue) : this(text, Color.Foreground, switchValue) { }

		public LabelWithSwitchElement(string text, Color textColor, bool switchValue) : base(null, text, textColor, switchValue)
		{
			HideEmptyImage = true;
		}
	}
}
