/*
 * Shows one user's details. Each GetElements call fetches the user by the Guid of the UserBase
 * passed in, stores it, and builds sections for general info, phone numbers, email and website.
 * Each section is added only when its data is present. GetOptions reads the stored user and yields
 * null until a load has found one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using ZENREREX.Mobile.Containers;

namespace ZENREREX.Mobile.Lists
{
    public class UserGroupedList : GroupedList
    {
        private UserBase userToLoad;
        private User user;


        public UserGroupedList(UserBase user)
        {
            this.userToLoad = user;
        }


        protected override async Task<List<IElement>> GetElements()
        {
            var response = await Client.GetAsync<UsersResponse>(new UsersRequest()
            {
                Kind = UsersRequestKinds.User,
                Guid = this.userToLoad.Guid
            });
            this.user = response.User;

            var elements = new List<IElement>();
            if (this.user != null)
            {
                this.user.LinkSubEntries();
                elements.Add(new HeaderElement(Localization.GetString("General")));
                elements.Add(new Elements.GroupedListsTitleElement(Client.ImageFromName("User"), this.user.Name, Localization.GetString("NoName")));
                // The state row appears only when the ShowUserStates feature is on. Its icon is
                // looked up by the user's state icon hash, and its text is small and may wrap over
                // several lines.
                if (Features.ShowUserStates)
                    elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromHash(this.user.StateIconHash), Localization.GetString("User.State"), this.user.StateString) { Clickable = false, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground, RightTextFontSize = FontSizes.Small, RightTextMultiLine = true, RightTextShowCompletely = false });

                // One header covers all phone rows and is added when at least one of the four
                // numbers is non-null. Each non-null number then gets its own labelled row.
                if (this.user.PhoneWork != null || this.user.PhoneHome != null || this.user.PhoneMobile != null || this.user.PhoneInternal != null)
                    elements.Add(new HeaderElement(Localization.GetString("PhoneNumbers")));
                if (this.user.PhoneWork != null)
                    elements.Add(new Elements.PhoneNumberElement(this.user.PhoneWork, Localization.GetString("PhoneNumber.Work"), PhoneNumberKinds.Work));
                if (this.user.PhoneHome != null)
                    elements.Add(new Elements.PhoneNumberElement(this.user.PhoneHome, Localization.GetString("PhoneNumber.Home"), PhoneNumberKinds.Work));
                if (this.user.PhoneMobile != null)
                    elements.Add(new Elements.PhoneNumberElement(this.user.PhoneMobile, Localization.GetString("PhoneNumber.Mobile"), PhoneNumberKinds.Mobile));
                if (this.user.PhoneInternal != null)
                    elements.Add(new Elements.PhoneNumberElement(this.user.PhoneInternal, Localization.GetString("PhoneNumber.Internal"), PhoneNumberKinds.Work)); 

                // Email and website each get their own header, added together with their row only
                // when the value is non-null.
                if (this.user.EmailAddress != null)
                {
                    elements.Add(new HeaderElement(Localization.GetString("EmailAddresses")));
                    elements.Add(new Elements.EmailAddressElement(this.user.EmailAddress));
                }

                if (this.user.Website != null)
                {
                    elements.Add(new HeaderElement(Localization.GetString("Website")));
                    elements.Add(new Elements.WebsiteElement(this.user.Website));
                }
            }
            return elements;
        }


        internal OptionsMenu.Options GetOptions(UserContainer container)
        {
            // Null before the first load or when the response held no user.
            if (this.user == null)
                return null;
            return this.user.GetOptions();
        }
    }
}
