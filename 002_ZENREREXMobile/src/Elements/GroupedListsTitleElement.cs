/*
 * A header row for grouped lists that cannot be tapped, with bold, multi-line text aligned to the
 * top next to its image. The two shorter constructors pass null for the missing placeholder and
 * right text and end in the full one.
 */
using System;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile;

namespace ZENREREX.Mobile.Elements
{
	public class GroupedListsTitleElement : ImageLabelWithRightLabelElement
	{
		public GroupedListsTitleElement(Image image, string text) : this(image, text, null, null)
		{
		}
		public GroupedListsTitleElement(Image image, string text, string placeHolderText) : this(image, text, placeHolderText, null)
		{
		}
		public GroupedListsTitleElement(Image image, string text, string placeHolderText, string rightText): base(image, Core.Text.Trim(text), Core.Text.Trim(rightText))
		{
			this.Clickable = false;
			this.MultiLine = true;
			this.FontSize = FontSizes.Normal;
			this.FontBold = true;
			// When the trimmed title is empty, the placeholder replaces it in gray. The
			// placeholder is not trimmed and may be null.
			if (Core.Text.Trim(text).Length == 0)
			{
				this.Text = placeHolderText;
				this.TextColor = Color.ForegroundGray;
			}
			this.ImageVerticalAlignment = VerticalAlignments.Top;
			this.RightTextVerticalAlignment = VerticalAlignments.Top;
			this.CenterRightTextVerticallyWithImage = true;
		}
	}
}
