/*
 * Backs the screen for editing a project, either an existing one or a new one started from a
 * contact or contact person. The constructor logs an analytics event, chooses the title and stores
 * both values, which CreateElementList passes to EditProjectGroupedList. Unlike the simpler edit
 * screens, it also registers an add action. That action opens a menu for adding either a user or
 * group, or a contact or contact person, through the list's handlers.
 */
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using ZENREREX.Core;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
	public class EditProjectContainer : EditElementListContainer<EditProjectGroupedList>
    {
        private ProjectBase project;
        private ContactBase contactOrContactPersonForNewProject;

        public EditProjectContainer(ContactBase contactOrContactPersonForNewProject) : this(null, contactOrContactPersonForNewProject) {}

        public EditProjectContainer(ProjectBase project) : this(project, null) { }

        /// <summary>
        /// Each public constructor passes null for the argument it does not take. A null project
        /// selects the "NewProject" title.
        /// </summary>
        private EditProjectContainer(ProjectBase project, ContactBase contactOrContactPersonForNewProject)
        {
            Analytics.TrackEvent($"{nameof(EditProjectContainer)}", new Dictionary<string, string> {{"project", project == null ? "null" : project.Guid.GetValueOrDefault().ToString()}});
            if (project == null)
            {
                this.Title = Localization.GetString("NewProject");
            }
            else
            {
                this.Title = Localization.GetString("EditProject");
            }

            this.project = project;
            this.contactOrContactPersonForNewProject = contactOrContactPersonForNewProject;
        }


        protected override EditProjectGroupedList CreateElementList()
        {
            return new EditProjectGroupedList(project, contactOrContactPersonForNewProject);
        }

        /// <summary>
        /// The base actions are set up first, then HandleAddAction is registered as the add action.
        /// </summary>
        protected override void SetActions()
        {
            base.SetActions();

            SetAddAction(HandleAddAction);
        }

        /// <summary>
        /// The menu has two entries, each wired straight to a handler on List. The "..." suffix
        /// marks that another step follows the choice.
        /// </summary>
        private async Task HandleAddAction()
        {
            Options optionsMenu = new Options();
            optionsMenu.Add(Localization.GetString("UserOrGroup") + "...", List.HandleAddUserOrGroupAction);
            optionsMenu.Add(Localization.GetString("ContactOrContactPerson") + "...", List.HandleAddContactOrContactPersonAction);

            // Task.Run starts ShowOptionsMenuForAction on a thread-pool thread rather than on the
            // caller's thread.
            await Task.Run(() => ShowOptionsMenuForAction(optionsMenu));
        }
    }
}
