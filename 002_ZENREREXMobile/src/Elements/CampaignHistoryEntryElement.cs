/*
 * Shows a campaign history entry as a row, using its image and its ToString text. The row is
 * tappable only when the matching feature is enabled.
 */
using System;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile.Elements
{
	public class CampaignHistoryEntryElement : ObjectBaseElement
	{
		public CampaignHistoryEntryElement(CampaignHistoryEntry historyEntry)
			: base(historyEntry)
		{
			if (!Features.ShowCampaignHistoryEntries)
			{
				this.Clickable = false;
			}
		}

		public CampaignHistoryEntry HistoryEntry
		{
			get
			{
				return (this.ObjectBase as CampaignHistoryEntry);
			}
			set
			{
				this.ObjectBase = value;
			}
		}

		public override void BeforePopulate()
		{
			var historyEntry = this.HistoryEntry;

			this.Image = historyEntry.Image;
			this.Text = historyEntry.ToString();

			base.BeforePopulate();
		}

		/// <summary>
		/// Once the base handler has had its chance, this claims the click by marking it handled,
		/// but performs no further action of its own.
		/// </summary>
		public override async System.Threading.Tasks.Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);

			if (e.Handled)
			{
				return;
			}

			e.Handled = true;
		}
	}

}
