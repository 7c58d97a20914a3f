/*
 * Wraps a campaign object as a list element that shows the campaign's image and name and opens the
 * campaign when clicked. A flag chosen at construction marks the element as shown for contacts,
 * which removes its options, selection and deletion. Feature switches separately turn off clicking
 * and deletion.
 */
using System;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile;

namespace ZENREREX.Mobile.Elements
{
    public class CampaignElement : ObjectBaseElement, IElementWithOptions, IElement, IDeletableElement
    {
        /// <summary>
        /// Fixed for the element's lifetime by the constructor; the single-argument constructor
        /// passes false.
        /// </summary>
        bool isForContacts;

        public CampaignElement(CampaignBase campaign) : this(campaign, false) { }

        public CampaignElement(CampaignBase campaign, bool isForContacts) : base(campaign)
        {
            this.isForContacts = isForContacts;
            if (!Features.ShowCampaigns)
            {
                this.Clickable = false;
            }
        }

        public CampaignBase Campaign
        {
            get { return this.ObjectBase as CampaignBase; }
            set { this.ObjectBase = value; }
        }

        public override void BeforePopulate()
        {
            var campaign = Campaign;
            // The cast requires the campaign to derive from ObjectWithImageBase, or an
            // InvalidCastException is thrown.
            this.Image = ((ObjectWithImageBase)campaign).Image;
            this.Text = campaign.Name;
            base.BeforePopulate();
        }


        public override async Task OnClicked(ClickedEventArgs e)
        {
            await base.OnClicked(e);
            // The base handler runs first; if it marks the event handled, the campaign is not
            // shown.
            if (e.Handled)
                return;
            e.Handled = true;
            await Campaign.Show(this);
        }

        Options IElementWithOptions.Options
        {
            get
            {
                if (isForContacts)
                {
                    return null;
                }

                return Campaign.GetOptions(false, true);
            }
        }

        public override bool Selectable
        {
            get
            {
                if (isForContacts)
                {
                    return false;
                }

                return base.Selectable;
            }
        }

        public bool CanDelete
        {
            get
            {
                if (!Features.DeleteCampaigns)
                {
                    return false;
                }

                if (isForContacts)
                {
                    return false;
                }
                else
                {
                    // A null answer from the campaign counts as not deletable.
                    return Campaign.CanDelete ?? false;
                }
            }
        }

        public async Task<bool> Delete()
        {
            // The result comes straight from the campaign's own delete.
            var deleted = await Campaign.Delete();
            return deleted;
        }
    }
}
