/*
 * Shows a campaign member as a row, using its image and ToString text. Taps are enabled only by
 * the campaign member feature.
 */
using System;
using System.Threading.Tasks;

namespace ZENREREX.Mobile.Elements
{
	public class CampaignMemberElement : ObjectBaseElement
	{
		public CampaignMemberElement(CampaignMember member)
			: base(member)
		{
			if (!Features.ShowCampaignMembers)
			{
				this.Clickable = false;
			}
		}

		public CampaignMember Member
		{
			get
			{
				return (this.ObjectBase as CampaignMember);
			}
			set
			{
				this.ObjectBase = value;
			}
		}

		public override void BeforePopulate()
		{
			var member = this.Member;

			this.Image = member.Image;
			this.Text = member.ToString();

			base.BeforePopulate();
		}

		/// <summary>
		/// If the base handler leaves the click unhandled, it is marked handled here without any
		/// further action.
		/// </summary>
		public override async System.Threading.Tasks.Task OnClicked(ZENREREX.Core.UI.ClickedEventArgs e)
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
