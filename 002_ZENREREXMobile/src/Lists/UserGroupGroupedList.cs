/*
 * Shows one user group. Each GetElements call fetches the group by the Guid of the UserBase given
 * at construction and stores it. It then lists a title row, followed by one row per member.
 * GetOptions returns the stored group's options, or null before a load or when the server returned
 * no group.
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
    public class UserGroupGroupedList : GroupedList
    {
        private UserBase userGroupToLoad;
        private UserGroup userGroup;


        public UserGroupGroupedList(UserBase userGroup)
        {
            this.userGroupToLoad = userGroup;
        }


        protected override async Task<List<IElement>> GetElements()
        {
            var response = await Client.GetAsync<UsersResponse>(new UsersRequest()
            {
                Kind = UsersRequestKinds.UserGroup,
                Guid = this.userGroupToLoad.Guid
            });
            // A null group in the response leaves the element list empty.
            this.userGroup = response.UserGroup;

            var elements = new List<IElement>();
            if (this.userGroup != null)
            {
                this.userGroup.LinkSubEntries();
                elements.Add(new HeaderElement(Localization.GetString("General")));
                elements.Add(new Elements.GroupedListsTitleElement(Client.ImageFromName("UserGroup"), this.userGroup.Name, Localization.GetString("NoName")));
                // The members header appears only with at least one member, so an empty group
                // shows just the general section.
                if (this.userGroup.Members != null && this.userGroup.Members.Count > 0)
                {
                    elements.Add(new HeaderElement(Localization.GetString("UserGroup.Members")));
                    foreach (var member in this.userGroup.Members)
                        elements.Add(new Elements.UserOrGroupElement(member));
                }
            }
            return elements;
        }


        internal OptionsMenu.Options GetOptions(UserGroupContainer container)
        {
            // Null until GetElements has stored a group.
            if (this.userGroup == null)
                return null;
            return this.userGroup.GetOptions();
        }
    }
}
