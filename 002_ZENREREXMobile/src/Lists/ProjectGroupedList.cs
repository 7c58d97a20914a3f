/*
 * Builds a read-only detail view of one project as a flat list of section headers and rows. The
 * constructor keeps only a header object. Each element load fetches the full project with its
 * sub-entries from the server, unless RefreshProject supplied the project, in which case the list
 * is rebuilt from that object. The doNotLoadData flag is the state that links RefreshProject to
 * GetElements. Optional rows appear only when their data is present, and the further-data rows
 * open history or link lists when clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZENREREX.Core;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using ZENREREX.Core.UI;
using System.Threading.Tasks;

namespace ZENREREX.Mobile.Lists
{
	/// <summary>
	/// The project grouped list.
	/// </summary>
	public class ProjectGroupedList : GroupedList
	{		
		/// <summary>
		/// The project to load.
		/// </summary>
		private ProjectBase projectToLoad;
		
		/// <summary>
		/// The project.
		/// </summary>
		private Project project;
		
		/// <summary>
		/// The do not load data.
		/// </summary>
		private bool doNotLoadData = false;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectGroupedList"/> class.
		/// </summary>
		/// <param name="project">The Project-Header object.</param>
		public ProjectGroupedList(ProjectBase project) : base()
		{
			// Only the header is kept here, so Project and GetOptions yield null until the first
			// GetElements call has loaded the full project.
			projectToLoad = project;
		}
		
		#region [public properties]
		
		/// <summary>
		/// Gets the project.
		/// </summary>
		/// <value>The project.</value>
		public Project Project
		{
			get { return project; }
		}
		
		#endregion [public properties]
		
		#region [public methods]
		
        /// <summary>
        /// Refreshs the project.
        /// </summary>
		/// <param name="project">The project.</param>
        public async Task RefreshProject(Project project)
        {
			// The new project must be stored before the reload, because GetElements then builds
			// from this field instead of fetching.
			this.project = project;
            await ReloadElementsWithoutLoadingData();
        }
        
        /// <summary>
        /// Reloads the elements without loading from server.
        /// </summary>
        private async Task ReloadElementsWithoutLoadingData()
        {
        	// GetElements reads this flag to skip the server call, and the finally block clears it
        	// even if the reload throws, so later ordinary reloads fetch again.
        	doNotLoadData = true;
            try
            {
                await ReloadElements(false, false, true, true);
            }
            finally
            {
                doNotLoadData = false;
            }
        }
				
		#endregion [public methods]
		
		#region [protected / private methods]
		
		/// <summary>
		/// Gets the elements.
		/// </summary>
		/// <returns>The elements.</returns>
		protected async override Task<List<IElement>> GetElements()
		{
			// On a normal load, the project is refetched by the header's Guid, which replaces any
			// project passed to RefreshProject earlier.
			if (!doNotLoadData)
			{
				// load from server
				ProjectsResponse response = await Client.GetAsync(
				    new ProjectsRequest(){
				    	Kind = ProjectsRequestKinds.ProjectGetFromHeaderWithSubEntries,
				    	Guid = projectToLoad.Guid
				    });
				project = response.Project;
			}
			
			List<IElement> result = new List<IElement>();
			// A missing project, for example a null Project in the server response, yields an
			// empty list rather than an error.
			if (project != null)
			{
				// link subentries to project
				project.LinkSubEntries();
				
				// create elements
				result.Add(new HeaderElement(Localization.GetString("General")));
				result.Add(new GroupedListsTitleElement(Client.ImageFromName("Project"), project.ToString(), Localization.GetString("NoDescription")));
				
				if (project.AssignedTo != null)
				{
					result.Add(new UserOrGroupElement(Client.ImageFromName("UserGroup"), Localization.GetString("AssignedTo"), project.AssignedTo) { TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });
				}
				
				// phase
				if (project.Phase != null)
				{
					result.Add(new ImageLabelWithRightLabelElement(null, Localization.GetString("Project.Phase"), project.Phase.ToString()) { Clickable = false, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });
				}
				
				// closed
				if (project.Closed == true)
				{
					// Closed is only shown when it is exactly true, so a null or false value hides
					// the row; the switch is display-only.
					result.Add(new ImageLabelWithSwitchElement(null, Localization.GetString("Project.Closed"), true) { Clickable = false, TextColor = Color.ForegroundGray, SwitchEnabled = false });
				}
				
				// A header with empty text separates the general rows from the date rows.
				result.Add(new HeaderElement(""));
				
				// start
				string imageName = "Appointment";
				if (project.Date.HasValue)
				{
					result.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName(imageName), Localization.GetString("Project.Start"), Text.DateToString(project.Date.Value)) { Clickable = false, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });
					// Only the first date row shown gets the appointment icon, and later ones get
					// the empty image so they stay aligned. For example, with no start date but a
					// planned end and an end, the planned end row carries the icon and the end row
					// gets Empty.
					imageName = "Empty";
				}
				
				// planned end
				if (project.PlannedEnd.HasValue)
				{
					// Planned end dates in the year 1900 or earlier are left out, just like actual
					// end dates.
					if (project.PlannedEnd.Value.Year > 1900)
					{
						result.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName(imageName), Localization.GetString("Project.PlannedEnd"), Text.DateToString(project.PlannedEnd.Value)) { Clickable = false, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });
						imageName = "Empty";
					}
				}
				
				// end
				if (project.End.HasValue)
				{				
					if (project.End.Value.Year > 1900)
					{
						result.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName(imageName), Localization.GetString("Project.ActualEnd"), Text.DateToString(project.End.Value)) { Clickable = false, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });
						imageName = "Empty";
					}
				}
				
				// contact person
				if (project.ContactOrContactPerson != null)
				{
					result.Add(new HeaderElement(Localization.GetString("ContactOrContactPerson")));
					ContactOrContactPersonElement contactAddress = new ContactOrContactPersonElement(project.ContactOrContactPerson);
					if (contactAddress!=null)
					{
						contactAddress.DisableDelete = true;	// client does not allow empty address lists...
						contactAddress.DisableMove = true;
					}
					result.Add(contactAddress);
				}
				
				// participants
				if (project.Participants!=null && project.Participants.Count>0)
				{
					result.Add(new HeaderElement(Localization.GetString("Participants")));
					// Participants are ordered through a sorted key: a type digit, then the
					// trimmed name, then a fresh Guid.
					SortedList<string, ProjectParticipant> sorted = new SortedList<string, ProjectParticipant>();
					foreach (ProjectParticipant participant in project.Participants)
					{
						// The digit groups participants as follows: 0 for no type or an unhandled
						// type, 1 for user groups, 2 for users or user entries without a
						// UserOrGroup, and 3 for contact persons.
						int key = 0;
						if (participant.ParticipantType.HasValue)
						{
							switch (participant.ParticipantType.Value)
							{
								case ProjectParticipantTypes.User:
									if (participant.UserOrGroup != null)
									{
										if (participant.UserOrGroup.IsUserGroup == true)
										{
											key = 1;
										}
										else
										{
											key = 2;
										}
									}
									else
									{
										key = 2;
									}
									break;
								case ProjectParticipantTypes.ContactPerson:
									key = 3;
									break;
							}
						}
                        
                        string name;
                        if (participant.UserOrGroup != null)
                        {
                            name = Text.Trim(participant.UserOrGroup.Name);
                        }
                        else if (participant.ContactOrContactPerson != null)
                        {
                            name = Text.Trim(participant.ContactOrContactPerson.Name);
                        }
                        else
                        {
                            name = "";
                        }
						// The random Guid suffix keeps keys unique, because SortedList throws on a
						// duplicate key. For example, two users named "Anna" give "2Anna" plus
						// different Guids, while a group named "Sales" gives "1Sales…" and sorts
						// before both.
						sorted.Add(key.ToString() + name + Guid.NewGuid().ToString(), participant);
					}
					foreach (ProjectParticipant participant in sorted.Values)
					{
                        // Participants for which no element can be built are left out of the list.
                        Element element = participant.GetParticipantElement();
                        if (element != null)
                        {
                            element.DisableDelete = true;   // client does not allow empty address lists...
                            element.DisableMove = true;
                            result.Add(element);
                        }
					}
				}
				
				// further data
				result.Add(new HeaderElement(Localization.GetString("FurtherData")));
				
				var entry = new ImageLabelElement(Client.ImageFromName("HistoryEntry"), Localization.GetString("History"));
				// The handler reads the project field at click time, so after RefreshProject it
				// opens the history of the current project, not the one present when the row was
				// built.
				entry.Clicked += async (sender, e) => { e.Handled = true; ContactHistoryContainer container = new ContactHistoryContainer(project); await container.Show(); };
				result.Add(entry);
				
				// Each feature switch decides whether a row appears that opens the project's
				// links, filtered to the matching kind.
				if (Features.ProjectsMessages)
				{
					entry = new ImageLabelElement(Client.ImageFromName("Email"), Localization.GetString("Messages"));
					entry.Clicked += async (sender, e) => { e.Handled = true; ProjectLinksContainer container = new ProjectLinksContainer(project, ProjectLinksList.ShowLinksKinds.Messages); await container.Show(); };
					result.Add(entry);
				}
				
				if (Features.ProjectsDocuments)
				{
					entry = new ImageLabelElement(Client.ImageFromName("Documents"), Localization.GetString("Documents"));
					entry.Clicked += async (sender, e) => { e.Handled = true; ProjectLinksContainer container = new ProjectLinksContainer(project, ProjectLinksList.ShowLinksKinds.Documents); await container.Show(); };
					result.Add(entry);
				}
				
				if (Features.ProjectsTasks)
				{
					entry = new ImageLabelElement(Client.ImageFromName("Task"), Localization.GetString("Tasks"));
					entry.Clicked += async (sender, e) => { e.Handled = true; ProjectLinksContainer container = new ProjectLinksContainer(project, ProjectLinksList.ShowLinksKinds.Tasks); await container.Show(); };
					result.Add(entry);
				}
				
				// further notes
				string notes = Text.Trim(project.Notes);
				if (notes.Length>0)
				{
					result.Add(new HeaderElement(Localization.GetString("Notes")));
					result.Add(new LabelElement(notes, true) { Clickable = false, FontBold = false, MaximumHeight = 0 }); // for word-wrap
				}
				
			}
			return result;
		}
		
		internal OptionsMenu.Options GetOptions(ProjectContainer container)
		{
			// Before a project is loaded, there are no options, and the caller receives null.
			if (project == null) return(null);
			return project.GetOptions(this, true, false);
		}
		
		#endregion [protected methods]

	}
}
