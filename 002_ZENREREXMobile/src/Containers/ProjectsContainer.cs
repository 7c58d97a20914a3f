using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
	/// <summary>
	/// Tabbed list of open and closed projects, either all of them (the Projects module) or those
	/// of one contact or contact person.
	/// </summary>
	public class ProjectsContainer : TabbedElementListContainer<ProjectsList>
	{
		private ContactOrContactPerson contactOrContactPerson;

		/// <summary>
		/// Subscribed once per type; each change is forwarded to every open projects list.
		/// </summary>
		static ProjectsContainer()
		{
			Refreshs.RefreshProject += RefreshProject;
			Refreshs.RemoveProject += RemoveProject;
		}

		/// <summary>
		/// The module root; MainActivity creates it by reflection.
		/// </summary>
		public ProjectsContainer() : this(null)
		{
		}

		public ProjectsContainer(ContactOrContactPerson contactOrContactPerson)
		{
			Analytics.TrackEvent(nameof(ProjectsContainer), new Dictionary<string, string> { { "contactOrContactPerson", contactOrContactPerson != null ? (contactOrContactPerson.Guid ?? Guid.Empty).ToString() : "null" } });

			this.contactOrContactPerson = contactOrContactPerson;

			Title = Localization.GetString("Projects");
		}

		public override string[] Tabs
		{
			get { return new[] { Localization.GetString("Projects.Active"), Localization.GetString("Projects.Closed") }; }
		}

		protected override void OnSelectedTabIndexChanged()
		{
			base.OnSelectedTabIndexChanged();

			// Tab 0 lists open projects and tab 1 closed ones; other indices leave the filter as
			// it is.
			switch (SelectedTabIndex)
			{
				case 0:
					List.Done = false;
					break;
				case 1:
					List.Done = true;
					break;
			}
		}

		protected override ProjectsList CreateElementList()
		{
			return new ProjectsList(contactOrContactPerson);
		}

		protected override void SetActions()
		{
			base.SetActions();

			if (Features.AddProjects && !List.Selecting)
				SetAddAction(HandleAddAction);
		}

		/// <summary>
		/// With a contact the new project gets it as participant, otherwise it is created without
		/// one.
		/// </summary>
		private async System.Threading.Tasks.Task HandleAddAction()
		{
			if (contactOrContactPerson != null)
				await Project.New(contactOrContactPerson);
			else
				await Project.New();
		}

		protected override OptionsMenu.Options GetOptionsForSelectedElements()
		{
			OptionsMenu.Options options = base.GetOptionsForSelectedElements();

			List<IElement> selectedElements = List.SelectedElements;
			if (selectedElements.Count > 0)
			{
				if (options == null)
					options = new OptionsMenu.Options();

				Projects projects = new Projects();
				foreach (IElement element in selectedElements)
				{
					if (element is ProjectElement)
						projects.Add(((ProjectElement)element).Project);
				}

				OptionsMenu.Options projectsOptions = projects.GetOptions();
				if (projectsOptions != null)
				{
					foreach (OptionsMenu.Option option in projectsOptions)
						options.Add(option);
				}
			}

			return options;
		}

		protected override async System.Threading.Tasks.Task DeleteElements(List<IDeletableElement> elements)
		{
			Projects projects = new Projects();
			foreach (IDeletableElement element in elements)
			{
				// Each project is deleted once, even if several rows show it.
				if (element.CanDelete && element is ProjectElement && !projects.Contains(((ProjectElement)element).Project))
					projects.Add(((ProjectElement)element).Project);
			}

			List.BeginUpdates();
			try
			{
				await projects.Delete();
			}
			finally
			{
				List.EndUpdates();
			}
		}


		private static async System.Threading.Tasks.Task RefreshProject(Project project, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
		{
			if (project == null || project.Guid == null || project.Guid.Value == Guid.Empty)
				return;

			foreach (ProjectsContainer container in GetContainers())
				await container.DoRefreshProject(project, showForUsersAndGroups, showForContactsAndContactPersons);
		}

		private async System.Threading.Tasks.Task DoRefreshProject(Project project, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
		{
			if (List == null || List.Elements == null)
				return;

			// A closed project belongs only to the closed tab and an open one only to the open
			// tab. A contact's list checks the contact; the module list checks the signed-in user.
			bool show = (project.Closed == true) == List.Done;
			if (contactOrContactPerson != null && contactOrContactPerson.Guid != null)
				show = show && showForContactsAndContactPersons != null && showForContactsAndContactPersons.Contains(contactOrContactPerson.Guid.Value);
			else
				show = show && showForUsersAndGroups != null && showForUsersAndGroups.Contains(Client.User.Guid.Value);

			if (show)
			{
				if (!List.ContainsProject(project))
					await List.AddProject(project);
				else
					await List.RefreshProject(project);
			}
			else if (List.ContainsProject(project))
			{
				await List.RemoveProject(project);
			}
		}

		private static async System.Threading.Tasks.Task RemoveProject(Guid project)
		{
			if (project == Guid.Empty)
				return;

			foreach (ProjectsContainer container in GetContainers())
			{
				if (container.List != null && container.List.Elements != null)
					await container.List.RemoveProject(project);
			}
		}
	}
}
