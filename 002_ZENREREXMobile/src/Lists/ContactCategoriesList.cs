using ZENREREX.Core.UI;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Mobile.Server;
using ZENREREX.Core;
using ZENREREX.Mobile.Elements;

#if __ANDROID__
using Android.Content;
using ZENREREX.Mobile;
using ServiceStack;
#endif
namespace ZENREREX.Mobile.Lists {
    public class ContactCategoriesList : GroupedList {
        private Contact contact;

        public ContactCategoriesList(Contact contact) {
            this.contact = contact;

            this.PullToRefresh = false;
        }

        public Contact Contact { get { return contact; } }

        protected override async Task<List<IElement>> GetElements() {
            var list = new List<IElement>();

            if (contact.Category != null) {
                list.Add(new CategoryElement(contact.Category) { MultiLine = true });
            }

            if (contact.Categories != null && contact.Categories.Count > 0) {
                foreach (var cat in contact.Categories) {
                    list.Add(new CategoryElement(cat) { MultiLine = true });
                }
            }

            return list;
        }
    }
}
