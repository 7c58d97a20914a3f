/*
 * Shows one user group as a grouped list with multi-selection turned off. The group is held as a
 * UserBase, the same type the single-user screen takes. The list builds the options menu and is
 * handed this container. Construction logs the group's Guid, or "null".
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
    public class UserGroupContainer : ElementListContainer<UserGroupGroupedList>
    {
        #region Private Fields

        private UserBase userGroup;

        #endregion

        #region Constructors

        public UserGroupContainer(UserBase userGroup)
        {
            Analytics.TrackEvent(nameof(UserGroupContainer), new Dictionary<string, string>
            {
                ["userGroup"] = userGroup != null ? userGroup.Guid.ToString() : "null"
            });

            this.userGroup = userGroup;
            this.Title = Localization.GetString("UserGroup");

            DisableSelection = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// new hides an inherited UserGroup member of the same name and returns the object passed
        /// to the constructor.
        /// </summary>
        public new UserBase UserGroup => userGroup;

        #endregion

        #region Protected Methods

        protected override UserGroupGroupedList CreateElementList()
        {
            return new UserGroupGroupedList(userGroup);
        }

        protected override Options GetOptions()
        {
            return List.GetOptions(this);
        }

        #endregion
    }
}
