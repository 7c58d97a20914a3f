/*
 * Shows a website address as a row with a fixed icon and no star, and opens the address on click
 * unless the base already handled the click.
 */
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile.Elements
{
	public class WebsiteElement : ImageLabelWithRightLabelAndStarElement
	{
		#region Constructors

		private string website;

		public WebsiteElement(string website)
		{
			this.website = website;
		}

		#endregion Constructors

		#region Properties

		public string Website => website;

		#endregion Properties

		#region Methods

		public override void BeforePopulate()
		{
			Image = Client.ImageFromName("Website");
			// Only the displayed text is trimmed; the click opens the stored, untrimmed string.
			Text = ZENREREX.Core.Text.Trim(website);
			RightText = "";
			ShowStar = false;

			base.BeforePopulate();
		}

		#endregion Methods

		#region IElementWithClick

		public override async Task OnClicked(ClickedEventArgs e)
        {
            await base.OnClicked(e);

            if (e.Handled) { return; }

            e.Handled = true;
			// OpenUrl is called synchronously, so this handler has nothing left to await.
			Network.OpenUrl(website);
		}

		#endregion IElementWithClick
	}
}
