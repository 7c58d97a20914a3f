using ZENREREX.Core.UI;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using ZENREREX.Core;
#if __ANDROID__
using Android.Content;
using ZENREREX.Mobile;
using ServiceStack;

#endif

namespace ZENREREX.Mobile.Lists {
    public class CampaignsList : ElementList {
        private Guid pagingGuid = Guid.NewGuid();
        private int pagingLimit = 25;
        private int pagingOffset;
        private int count;
        private List<CampaignBase> campaigns;

        private Dictionary<object, IElement> elementsCache = new Dictionary<object, IElement>();
        private ContactOrContactPerson contactOrContactPerson;
        private bool done;

        public CampaignsList() : this(null) { }

        public CampaignsList(ContactOrContactPerson contactOrContactPerson) {
            this.contactOrContactPerson = contactOrContactPerson;
        }

        public ContactOrContactPerson ContactOrContactPerson { get { return contactOrContactPerson; } }

        public bool Done {
            get { return done; }
            set {
                if (done != value) {
                    done = value;
                    ReloadElements(false, true, false, false);
                }
            }
        }

        private bool doNotLoadData; //used by ReloadElementsWithoutLoadingData below

        private async Task ReloadElementsWithoutLoadingData() {
            this.doNotLoadData = true;

            try {
                await this.ReloadElements(false, false, true, true);
            } finally {
                this.doNotLoadData = false;
            }
        }

        private void RemovePaging() {
            if (this.pagingGuid != Guid.Empty) {
                var response = Client.Get(new CampaignsRequest {
                    Kind = CampaignsRequestKinds.RemovePaging,
                    PagingGuid = this.pagingGuid,
                });

                this.pagingGuid = Guid.Empty;
            }
        }

        protected override async Task<List<IElement>> GetElements() {
            if (!this.doNotLoadData) {
                this.pagingOffset = 0;
                this.count = 0;
                this.campaigns = null;

                var request = new CampaignsRequest {
                    Kind = (this.contactOrContactPerson != null ? CampaignsRequestKinds.Contact : CampaignsRequestKinds.None),
                    Parent = (this.contactOrContactPerson != null ? this.contactOrContactPerson.Guid : null),
                    Active = !this.done,
                    PagingGuid = (this.pagingGuid != Guid.Empty ? this.pagingGuid : (Guid?)null),
                    PagingOffset = (this.pagingOffset > 0 ? this.pagingOffset : (int?)null),
                    PagingLimit = (this.pagingLimit > 0 ? this.pagingLimit : (int?)null),
                };
                var r = await Client.GetAsync(request);

                this.elementsCache = new Dictionary<object, IElement>();
                this.campaigns = new List<CampaignBase>();

                if (r.Campaigns != null) {
                    foreach (var item in r.Campaigns) {
                        this.campaigns.Add(item);
                        this.count++;
                    }
                }
            }


            var list = new List<IElement>();

            if (this.campaigns != null) {
                var sortedList = new SortedList<string, IElement>();

                foreach (var campaign in this.campaigns) {
                    CampaignElement campaignElement;

                    IElement element;
                    if (!this.elementsCache.TryGetValue(campaign, out element)) {
                        campaignElement = new CampaignElement(campaign);
                        this.elementsCache.Add(campaign, campaignElement);
                    } else {
                        campaignElement = ((CampaignElement)element);
                    }

                    sortedList.Add(campaign.ToString() + campaign.Guid.ToString() + Guid.NewGuid().ToString(), campaignElement);
                }

                foreach (var campaignElement in sortedList.Values) {
                    list.Add(campaignElement);
                }
            }

            if (list.Count == 0) {
                list.Add(
                    new ImageLabelElement(
                        Client.ImageFromName("Information"),
                        Localization.GetString("NoEntriesAvailable"),
                        Color.ForegroundGray
                    ) { Clickable = false }
                );
            }

            return list;
        }

        protected override bool HasMoreElements {
            get { return this.count > 0 && this.pagingLimit > 0 && (this.count == (this.pagingOffset + this.pagingLimit)); }
        }

        protected override async Task<List<IElement>> GetMoreElements() {
            this.pagingOffset += this.pagingLimit;

            var request = new CampaignsRequest {
                Kind = (this.contactOrContactPerson != null ? CampaignsRequestKinds.Contact : CampaignsRequestKinds.None),
                    Parent = (this.contactOrContactPerson != null ? this.contactOrContactPerson.Guid : null),
                    Active = !this.done,
                    PagingGuid = (this.pagingGuid != Guid.Empty ? this.pagingGuid : (Guid?)null),
                    PagingOffset = (this.pagingOffset > 0 ? this.pagingOffset : (int?)null),
                    PagingLimit = (this.pagingLimit > 0 ? this.pagingLimit : (int?)null),
            };
            var r = await Client.GetAsync(request);

            if (r.Campaigns != null) {
                foreach (var item in r.Campaigns) {
                    this.campaigns.Add(item);
                    this.count++;
                }

                await this.ReloadElementsWithoutLoadingData();
            }

            return null;
        }

        public bool ContainsCampaign(CampaignBase campaign) {
            if (this.campaigns == null) {
                return false;
            }
            if (campaign == null || (!campaign.Guid.HasValue || campaign.Guid.Value == Guid.Empty)) {
                return false;
            }

            foreach (var c in this.campaigns) {
                if (c.Guid == campaign.Guid) {
                    return true;
                }
            }

            return false;
        }

        public async Task AddCampaign(CampaignBase campaign) {
            if (this.campaigns == null) {
                return;
            }
            if (campaign == null || (!campaign.Guid.HasValue || campaign.Guid.Value == Guid.Empty)) {
                return;
            }

            this.campaigns.Add(campaign);

            await this.ReloadElementsWithoutLoadingData();
        }


        public async Task RefreshCampaign(CampaignBase campaign) {
            if (this.campaigns == null) {
                return;
            }
            if (campaign == null || (!campaign.Guid.HasValue || campaign.Guid.Value == Guid.Empty)) {
                return;
            }

            foreach (var c in this.campaigns) {
                if (c.Guid == campaign.Guid) {
                    this.GetContainer().EndSelection();

                    this.campaigns.Remove(c);

                    if (this.elementsCache.ContainsKey(c)) {
                        this.elementsCache.Remove(c);
                    }

                    this.campaigns.Add(campaign);

                    await this.ReloadElementsWithoutLoadingData();

                    return;
                }
            }
        }

        public async Task RemoveCampaign(CampaignBase campaign) {
            if (campaign == null || (!campaign.Guid.HasValue || campaign.Guid.Value == Guid.Empty)) {
                return;
            }

            await this.RemoveCampaign(campaign.Guid.Value);
        }

        public async Task RemoveCampaign(Guid campaign) {
            if (this.campaigns == null) {
                return;
            }
            if (campaign == Guid.Empty) {
                return;
            }

            foreach (var element in this.Elements) {
                if (element is CampaignElement) {
                    if (((CampaignElement)element).Campaign != null && ((CampaignElement)element).Campaign.Guid == campaign) {
                        this.GetContainer().EndSelection();

                        await this.RemoveElementAsync(element);

                        break;
                    }
                }
            }

            foreach (var c in this.campaigns) {
                if (c.Guid == campaign) {
                    this.campaigns.Remove(c);

                    if (this.elementsCache.ContainsKey(c)) {
                        this.elementsCache.Remove(c);
                    }

                    break;
                }
            }
        }

        protected override void Dispose(bool disposing) {
            this.RemovePaging();
            this.campaigns = null;

            this.elementsCache = null;

            base.Dispose(disposing);
        }
    }
}
