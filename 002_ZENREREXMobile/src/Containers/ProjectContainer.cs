/*
 * Hosts a grouped list for one project, offers its edit action and menu, and follows project
 * change and removal events. The static constructor subscribes once to RefreshProject and
 * RemoveProject. Their static handlers skip null or empty Guids and await the instance method on
 * each container from GetContainers. A container reacts only when the event's Guid matches its own
 * project. On a refresh it stores the newer project object, then closes if that project is closed
 * and otherwise refreshes the list. On a removal it closes.
 */
using System.Collections.Generic;

using ZENREREX.Core;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
    public class ProjectContainer : ElementListContainer<ProjectGroupedList>
    {
        private ProjectBase project;

        static ProjectContainer()
        {
            //refresh container
            Refreshs.RefreshProject += RefreshProject;
            Refreshs.RemoveProject += RemoveProject;
        }

        public ProjectContainer(ProjectBase project)
        {
            // The analytics payload is the project's Guid, Guid.Empty when that Guid is null, or
            // "null" when no project was given.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(nameof(ProjectContainer), new System.Collections.Generic.Dictionary<string, string> { { nameof(project), (project == null ? "null" : (project.Guid ?? System.Guid.Empty).ToString()) } });

            this.project = project;

            Title = Localization.GetString("Project");

            DisableSelection = true;
        }

        public ProjectBase Project
        {
            get
            {
                return project;
            }
        }

        protected override ProjectGroupedList CreateElementList()
        {
            return new ProjectGroupedList(project);
        }

        protected override void SetActions()
        {
            base.SetActions();

            // The edit action needs a list, a project on that list and the ModifyProjects feature.
            // Its enabled state comes from CanModify, with null counted as false.
            if (List != null && List.Project != null && Features.ModifyProjects)
                SetEditAction(HandleEditAction, List.Project.CanModify ?? false);
        }

        /// <summary>
        /// Edits the project held in the field, which DoRefreshProject replaces with the newest
        /// object it receives.
        /// </summary>
        private async System.Threading.Tasks.Task HandleEditAction()
        {
            await project.Edit();
        }

        /// <summary>
        /// The whole menu comes from the list.
        /// </summary>
        protected override Options GetOptions()
        {
            return List.GetOptions(this);
        }


        // RefreshContainer

        private static async System.Threading.Tasks.Task RefreshProject(Project project, List<System.Guid> showForUsersAndGroups, List<System.Guid> showForContactsAndContactPersons)
        {
            if (project == null || project.Guid == null || project.Guid == System.Guid.Empty)
                return;

            foreach (ProjectContainer container in GetContainers())
                await container.DoRefreshProject(project);
        }

        private async System.Threading.Tasks.Task DoRefreshProject(Project project)
        {
            if (project == null || project.Guid == null || project.Guid == System.Guid.Empty)
                return;

            // This check comes before the Guid match, so a container whose list is not built yet
            // ignores refreshes even for its own project.
            if (List == null || List.Elements == null)
                return;

            // show current project
            if (this.project != null && this.project.Guid == project.Guid)
            {
                // The incoming object replaces the stored one, so later edits and menus use the
                // newest data. A Closed value of null is treated as open.
                this.project = project;

                if (project.Closed == true)
                    await Close();
                else
                    await List.RefreshProject(project);
            }
        }

        private static async System.Threading.Tasks.Task RemoveProject(System.Guid project)
        {
            if (project == System.Guid.Empty)
                return;

            foreach (ProjectContainer container in GetContainers())
                await container.DoRemoveProject(project);
        }

        private async System.Threading.Tasks.Task DoRemoveProject(System.Guid project)
        {
            if (project == System.Guid.Empty)
                return;

            // Unlike a refresh, removal does not need a built list; a Guid match alone closes the
            // container.
            if (this.project != null && this.project.Guid == project)
                await Close();
        }

    }
}
