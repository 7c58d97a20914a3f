/*
 * Screen for choosing a user, a user group, or either. A single Kinds value picks both the title
 * and the UsersList kind. The list filters entries through IncludeUserOrGroup and reports a pick
 * through UserOrGroupSelected. The handler is passed to App.RunOnUIThreadDelayed, and the screen
 * closes afterwards only when closeOnSelectUserOrGroup is true. Cancel always closes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Lists;
using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
    public class SelectUserOrGroupContainer : ElementListContainer<UsersList>
    {
        public enum Kinds { Users, UserGroups, UsersAndGroups }

        public delegate bool IncludeUserOrGroupEventHandler(UserBase userOrGroup);
        public event IncludeUserOrGroupEventHandler IncludeUserOrGroup;
        protected internal bool RaiseIncludeUserOrGroup(UserBase userOrGroup)
        {
            // No subscriber means every user and group is kept. With several subscribers, only the
            // last handler's return value counts.
            return (IncludeUserOrGroup == null || IncludeUserOrGroup(userOrGroup));
        }

        public delegate Task UserOrGroupSelectedEventHandler(UserBase userOrGroup);
        public event UserOrGroupSelectedEventHandler UserOrGroupSelected;
        protected internal async Task RaiseUserOrGroupSelected(UserBase userOrGroup)
        {
            // Without a subscriber nothing happens and the screen stays open. The handler is not
            // awaited before Close.
            if (UserOrGroupSelected != null) {
                App.RunOnUIThreadDelayed(async () => await UserOrGroupSelected(userOrGroup));
                if (closeOnSelectUserOrGroup)
                {
                    await Close();
                }
            }
        }

        private Kinds kind;
        public Kinds Kind { get { return kind; } }

        public SelectUserOrGroupContainer() : this(Kinds.UsersAndGroups)
        {
        }

        /// <summary>
        /// Protected and true by default, so subclasses can keep the screen open after a pick.
        /// </summary>
        protected bool closeOnSelectUserOrGroup = true;

        public SelectUserOrGroupContainer(Kinds kind)
        {
            Analytics.TrackEvent("SelectUserOrGroupContainer", new Dictionary<string, string> {
                { "kind", kind.ToString() },
            });

            this.kind = kind;

            // Any value other than Users or UserGroups, which here means only UsersAndGroups,
            // falls to the default title.
            switch (kind)
            {
                case Kinds.Users:
                    Title = Localization.GetString("SelectUser");
                    break;
                case Kinds.UserGroups:
                    Title = Localization.GetString("SelectUserGroup");
                    break;
                default:
                    Title = Localization.GetString("SelectUserOrGroup");
                    break;
            }

            DisableSelection = true;
        }

        protected override UsersList CreateElementList()
        {
            // Follows the same mapping as the constructor's title switch. Kinds.Users gives
            // UsersListKinds.Users, and the default branch gives UsersAndGroups.
            switch (kind)
            {
                case Kinds.Users:
                    return new UsersList(UsersList.UsersListKinds.Users);
                case Kinds.UserGroups:
                    return new UsersList(UsersList.UsersListKinds.UserGroups);
                default:
                    return new UsersList(UsersList.UsersListKinds.UsersAndGroups);
            }
        }

        protected override void SetActions()
        {
			base.SetActions();
			SetCancelAction(HandleCancelAction);
        }

        private async Task HandleCancelAction()
        {
            await Close(); 
        }
    }
}
