/*
 * Shows, in tablet mode, a list of users, groups and resources with appointment rights next to one
 * calendar detail view that follows the selection. Opened starts on the signed-in user and creates
 * the calendar container. The two selection handlers then reuse that same instance, switching it
 * between a user or group and a resource. The fields userOrGroup and resource exclude each other:
 * setting one clears the other, and the one that is set decides which list element is highlighted.
 */
using System.Threading.Tasks;

namespace ZENREREX.Mobile.Containers
{
    public class SyncfusionCalendarContainerTablet : SelectUserGroupOrResourceContainer
    {
        private SyncfusionCalendarContainer currentCalendarContainer;

        private UserBase userOrGroup;

        private AppointmentsResource resource;

        public SyncfusionCalendarContainerTablet()
			: base(Lists.UsersList.UsersListKinds.UsersGroupsAndResourcesWithAppointmentRights)
        {
            Title = Core.Localization.GetString("Appointments");
            // Both flags are off so the list stays visible after a pick, and the calendar beside
            // it is updated instead.
            closeOnSelectUserOrGroup = false;
            closeOnSelectResource = false;
            UserOrGroupSelected += SyncfusionCalendarContainerTablet_UserOrGroupSelected;
            ResourceSelected += SyncfusionCalendarContainerTablet_ResourceSelected;
        }

        protected override void SetActions()
        {
            base.SetActions();
            // Actions added by the base are removed again, so this container shows none.
            ClearActions();
        }

        public override void Opened()
        {
            base.Opened();
            userOrGroup = Client.User;
            resource = null;
            // Captured by the handler below so that only the first list fill after opening also
            // activates the current user's element and scrolls it to the top. Later refreshes only
            // re-highlight it.
            var firstElementsChanged = true;
            List.ElementsChanged += (sender, e) =>
            {
                foreach (var element in List.Elements)
                {
                    if (element is Elements.UserOrGroupElement && ((Elements.UserOrGroupElement)element).UserOrGroup == userOrGroup)
                    {
                        List.HighlightedElement = element;
                        if (firstElementsChanged)
                        {
                            List.ElementToActivate = element;
                            List.ElementToActivatePosition = Core.UI.ElementList.ScrollToElementPositions.Top;
                        }
                        break;
                    }
                }
                firstElementsChanged = false;
            };
            currentCalendarContainer = new SyncfusionCalendarContainer(Client.User);
            Global.SetDetailContainer(currentCalendarContainer);
        }

        private async Task SyncfusionCalendarContainerTablet_UserOrGroupSelected(UserBase userOrGroup)
        {
            // Picking the entry that is already shown does nothing, so the detail container is not
            // set again.
            if (this.userOrGroup == userOrGroup)
                return;
            this.userOrGroup = userOrGroup;
            resource = null;
            List.BeginUpdates();
            foreach (var element in List.Elements)
            {
                if (element is Elements.UserOrGroupElement && ((Elements.UserOrGroupElement)element).UserOrGroup == userOrGroup)
                {
                    List.HighlightedElement = element;
                    break;
                }
            }
            List.EndUpdates();
            currentCalendarContainer.UserOrGroup = userOrGroup;
            await Global.SetDetailContainer(currentCalendarContainer);
        }

        private async Task SyncfusionCalendarContainerTablet_ResourceSelected(AppointmentsResource resource)
        {
            if (this.resource == resource)
                return;
            this.resource = resource;
            // Clearing the user or group leaves the resource as the only active selection.
            userOrGroup = null;
            List.BeginUpdates();
            foreach (var element in List.Elements)
            {
                if (element is Elements.AppointmentsResourceElement && ((Elements.AppointmentsResourceElement)element).Resource == resource)
                {
                    List.HighlightedElement = element;
                    break;
                }
            }
            List.EndUpdates();
            currentCalendarContainer.Resource = resource;
            await Global.SetDetailContainer(currentCalendarContainer);
        }
    }
}
