/*
 * Lists users, groups or both, depending on the kind chosen at construction. The kind is passed
 * straight into the UsersList and logged to analytics. For a selection, the menu combines the base
 * options with the options the selected users and groups produce.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Microsoft.AppCenter.Analytics;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
    public class UsersContainer : ElementListContainer<UsersList>
    {
        #region Private Fields

        private UsersList.UsersListKinds kind;

        #endregion

        #region Constructors

        /// <summary>
        /// Without an argument, the screen shows both users and groups.
        /// </summary>
        public UsersContainer() : this(UsersList.UsersListKinds.UsersAndGroups)
        {
        }

        public UsersContainer(UsersList.UsersListKinds kind)
        {
            Analytics.TrackEvent(nameof(UsersContainer), new Dictionary<string, string>
            {
                ["kind"] = kind.ToString()
            });

            this.kind = kind;
            this.Title = Localization.GetString("Users");
        }

        #endregion

        #region Public Properties

        public UsersList.UsersListKinds Kind => kind;

        #endregion

        #region Protected Methods

        protected override UsersList CreateElementList()
        {
            return new UsersList(kind);
        }

        /// <summary>
        /// Only UserOrGroupElement rows contribute. Unlike the tickets screen, the list is handed
        /// to GetOptions. With nothing selected, the base options are returned unchanged and may be
        /// null.
        /// </summary>
        protected override Options GetOptionsForSelectedElements()
        {
            var options = base.GetOptionsForSelectedElements();
            var elements = List.SelectedElements;

            if (elements.Count > 0)
            {
                if (options == null)
                {
                    // An options object is created only when something is selected and the base
                    // returned none, so the added options always have a target.
                    options = new Options();
                }

                Users users = new Users();

                foreach (var element in elements)
                {
                    if (element is UserOrGroupElement)
                    {
                        users.Add(((UserOrGroupElement)element).UserOrGroup);
                    }
                }

                var o = users.GetOptions(List);

                if (o != null)
                {
                    foreach (var option in o)
                    {
                        options.Add(option);
                    }
                }
            }

            return options;
        }

        #endregion
    }
}
