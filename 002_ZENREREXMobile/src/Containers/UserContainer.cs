/*
 * Shows a single user as a grouped list with multi-selection turned off. The list builds the
 * options menu and receives this container for that. Construction logs an analytics event with the
 * user's Guid, or "null" when no user is given.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Microsoft.AppCenter.Analytics;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Controls;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
    public class UserContainer : ElementListContainer<UserGroupedList>
    {
        #region Private Fields

        private UserBase user;

        #endregion

        #region Constructors

        public UserContainer(UserBase user)
        {
            Analytics.TrackEvent(nameof(UserContainer), new Dictionary<string, string>
            {
                ["user"] = user != null ? user.Guid.ToString() : "null"
            });

            this.user = user;
            this.Title = Localization.GetString("User");

            DisableSelection = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// new hides a User member of the same name inherited from the base class.
        /// </summary>
        public new UserBase User => user;

        #endregion

        #region Protected Methods

        protected override UserGroupedList CreateElementList()
        {
            return new UserGroupedList(user);
        }

        protected override Options GetOptions()
        {
            return List.GetOptions(this);
        }

        #endregion
    }
}
