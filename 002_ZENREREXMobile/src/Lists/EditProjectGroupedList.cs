#if __ANDROID__ || __IOS__ || __WINDOWS__ || WINDOWS_UWP 
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Server;
using Microsoft.AppCenter.Crashes;
using ServiceStack;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Containers;

namespace ZENREREX.Mobile.Lists
{
    public class EditProjectGroupedList : EditGroupedList
    {
        #region Construction und Destruction

        public EditProjectGroupedList(ProjectBase project, ContactBase contactOrContactPersonForNewProject)
        {
            // Projekt wird als ProjectBase übergeben, um auch das Laden eines Projektes zu ermöglichen, welches
            // vom aktuellen Benutzer nicht ausgelesen werden kann.

            projectToLoad = project;
            this.contactOrContactPersonForNewProject = contactOrContactPersonForNewProject;

            isNew = project == null;
        }

        protected override async Task<List<IElement>> GetElements()
        {
            if (projectToLoad != null)
            {
                var response = await Client.GetAsync<ProjectsResponse>(new ProjectsRequest
                {
                    Kind = ProjectsRequestKinds.GetProjectForEditing,
                    Guid = projectToLoad.Guid
                });

                project = response.Project;
                autoProjectNo = response.AutoProjectNo.GetValueOrDefault();
                assignedToValues = response.AssignedToValues;
                phases = response.Phases;

                participants.Clear();
                if (project != null && project.Participants != null && project.Participants.Count > 0)
                {
                    foreach (var participant in project.Participants)
                    {
                        participants.Add(participant);
                    }
                }
            }
            else
            {
                var response = await Client.GetAsync<ProjectsResponse>(new ProjectsRequest
                {
                    Kind = ProjectsRequestKinds.GetProjectForEditing,
                    Parent = contactOrContactPersonForNewProject != null ? contactOrContactPersonForNewProject.Guid : Client.User.Guid
                });

                project = response.Project;
                autoProjectNo = response.AutoProjectNo.GetValueOrDefault();
                assignedToValues = response.AssignedToValues;
                phases = response.Phases;
            }

            var elements = new List<IElement>();
            if (project != null)
            {
                project.LinkSubEntries();

                // Allgemein
                elements.Add(new HeaderElement(Localization.GetString("General")));

                string projectNo = Text.Trim(project.ProjectNo);
                if (autoProjectNo && (projectToLoad == null || projectNo.Length > 0))
                {
                    // Projektnummer wird automatisch erzeugt
                    elements.Add(new LabelElement(projectNo.Length > 0 ? projectNo : Localization.GetString("Project.ProjectNoAutomatic"), false)
                    {
                        Clickable = false,
                        TextColor = projectNo.Length > 0 ? Color.Foreground : Color.ForegroundGray
                    });
                }
                else
                {
                    projectNoElement = new TextEditElement(projectNo, false, Localization.GetString("Project.ProjectNo"));
                    elements.Add(projectNoElement);
                }

                descriptionElement = new TextEditElement(Text.Trim(project.Description), false, Localization.GetString("Description"));
                elements.Add(descriptionElement);

                assignedToElement = new PickerEditElement(Localization.GetString("AssignedTo"), project.AssignedTo, assignedToValues)
                {
                    Image = Client.ImageFromName("UserGroup"),
                    TextColor = Color.ForegroundGray
                };
                elements.Add(assignedToElement);

                phaseElement = new PickerEditElement(Localization.GetString("Project.Phase"), project.Phase, phases)
                {
                    TextColor = Color.ForegroundGray,
                    Image = Client.ImageFromName("Project")
                };
                elements.Add(phaseElement);

                closedElement = new ImageLabelWithSwitchElement(Client.ImageFromName("Empty"), Localization.GetString("Project.Closed"), project.Closed.GetValueOrDefault())
                {
                    TextColor = Color.ForegroundGray
                };
                elements.Add(closedElement);

                // Termine
                elements.Add(new HeaderElement(""));

                startElement = new DateTimeEditElement(Localization.GetString("Project.Start"), project.Date ?? DateTime.MinValue)
                {
                    Kind = DateTimeEditElement.Kinds.Date,
                    Image = Client.ImageFromName("Appointment"),
                    TextColor = Color.ForegroundGray
                };
                elements.Add(startElement);

                plannedEndElement = new DateTimeEditElement(Localization.GetString("Project.PlannedEnd"), project.PlannedEnd ?? DateTime.MinValue)
                {
                    Kind = DateTimeEditElement.Kinds.Date,
                    ShowEmptyDateAsUnknown = true,
                    TextColor = Color.ForegroundGray,
                    HideEmptyImage = false
                };
                elements.Add(plannedEndElement);

                endElement = new DateTimeEditElement(Localization.GetString("Project.ActualEnd"), project.End ?? DateTime.MinValue)
                {
                    Kind = DateTimeEditElement.Kinds.Date,
                    ShowEmptyDateAsUnknown = true,
                    TextColor = Color.ForegroundGray,
                    HideEmptyImage = false
                };
                elements.Add(endElement);

                // Auftraggeber
                if (project.ContactOrContactPerson != null)
                {
                    elements.Add(new HeaderElement(Localization.GetString("ContactOrContactPerson")));
                    elements.Add(new ContactOrContactPersonElement(project.ContactOrContactPerson));
                }

                // Teilnehmer
                participantsHeaderElement = new HeaderElement(Localization.GetString("Participants"));
                elements.Add(participantsHeaderElement);
                AddParticipants(elements);

                // Notizen
                elements.Add(new HeaderElement(Localization.GetString("Notes")));
                notesElement = new TextEditElement(Text.Trim(project.Notes), true, "")
                {
                    MaximumHeight = 0
                };
                elements.Add(notesElement);
            }

            return elements;
        }

        protected override void Dispose(bool disposing)
        {
            projectNoElement = null;
            descriptionElement = null;
            assignedToElement = null;
            startElement = null;
            plannedEndElement = null;
            endElement = null;
            phaseElement = null;
            closedElement = null;
            participantsHeaderElement = null;
            participantsElements = null;
            notesElement = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Private Hilfsmethoden

        private void ReloadParticipants()
        {
            foreach (var element in participantsElements)
            {
                RemoveElement(element, false);
            }

            AddParticipants(null);
        }

        private void AddParticipants(List<IElement> elements)
        {
            foreach (var participant in participants)
            {
                participant.Project = project;
            }

            SortedList<string, ProjectParticipant> sorted = new SortedList<string, ProjectParticipant>();
            foreach (var participant in participants)
            {
                int group;

                switch (participant.ParticipantType)
                {
                    case ProjectParticipantTypes.User:
                        group = participant.UserOrGroup != null && participant.UserOrGroup.IsUserGroup.GetValueOrDefault() ? 1 : 2;
                        break;
                    case ProjectParticipantTypes.Groups:
                        group = 3;
                        break;
                    default:
                        group = 0;
                        break;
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

                sorted.Add($"{group}{name}{Guid.NewGuid().ToString()}", participant);
            }

            participantsElements.Clear();

            var newElements = new List<IElement>();
            IElement insertAfterElement = participantsHeaderElement;

            foreach (var participant in sorted.Values)
            {
                var element = participant.GetParticipantElement();
                if (element != null)
                {
                    element.Tag = participant;
                    element.CanRemove = true;
                    element.OnRemove += async removedElement =>
                    {
                        participants.Remove((ProjectParticipant)removedElement.Tag);

                        return true;
                    };

                    participantsElements.Add(element);

                    if (elements != null)
                    {
                        elements.Add(element);
                    }
                    else
                    {
                        newElements.Add(element);
                    }
                }
            }

            if (elements == null)
            {
                AddElements(newElements, insertAfterElement);

                MakeElementVisible(Elements[Elements.IndexOf(insertAfterElement) + 1]);
            }
        }

        internal async Task HandleAddUserOrGroupAction()
        {
            var container = new SelectUserOrGroupContainer();
            container.IncludeUserOrGroup += (userOrGroup) =>
            {
                // Benutzer oder Gruppe nicht bereits in der Liste vorhanden und auf keinen Fall der aktuelle Benutzer
                bool found = false;
                foreach (var participant in participants)
                {
                    if (participant.UserOrGroup == userOrGroup)
                    {
                        found = true;
                        break;
                    }
                }

                return !found && userOrGroup != Client.User;
            };
            container.UserOrGroupSelected += async (userOrGroup) =>
            {
                var participant = new ProjectParticipant(userOrGroup);

                participants.Add(participant);

                ReloadParticipants();
            };

            await container.ShowModal();
        }

        internal async Task HandleAddContactOrContactPersonAction()
        {
            var container = new SelectContactOrContactPersonContainer();
            container.ContactOrContactPersonSelected += async (contactOrContactPerson) =>
            {
                var participant = new ProjectParticipant(contactOrContactPerson);

                participants.Add(participant);

                ReloadParticipants();
            };

            await Global.ShowContainerInPopupOrModal(container);
        }

        #endregion

        #region Überschriebene Methoden

        protected override void ActivateFirstElement()
        {
            if (isNew)
            {
                FocusElement(descriptionElement);
            }
        }

        private Project GetProject()
        {
            var project = new Project();

            project.Guid = this.project.Guid;
            
            if (projectNoElement != null)
            {
                project.ProjectNo = projectNoElement.Text;
            }
            else
            {
                project.ProjectNo = this.project.ProjectNo;
            }

            project.Description = descriptionElement.Text;

            if (assignedToElement.Value is UserBase)
            {
                project.AssignedTo = (UserBase)assignedToElement.Value;
            }
            else
            {
                project.AssignedTo = null;
            }

            project.Date = startElement.DateTime.Date;
            project.PlannedEnd = plannedEndElement.DateTime.Date;
            project.End = endElement.DateTime.Date;

            if (phaseElement.Value is ProjectPhase)
            {
                project.Phase = (ProjectPhase)phaseElement.Value;
            }
            else
            {
                project.Phase = null;
            }

            project.Closed = closedElement.SwitchValue;

            project.Participants = new List<ProjectParticipant>();
            foreach (var participant in participants)
            {
                project.Participants.Add(participant);
            }

            project.Notes = notesElement.Text != null ? Text.NormalizeLineBreaks(notesElement.Text).Trim() : null;

            project.ContactOrContactPerson = this.project.ContactOrContactPerson;

            return project;
        }

        public override bool Modified
        {
            get
            {
                return IsDifferent(project, GetProject());
            }
        }

        public override async Task<bool> Save()
        {
            Project projectNew = (Project)GetDifferences(project, GetProject(), isNew, out bool hasChanges);

            if (!hasChanges)
            {
                // Keine Änderungen vorhanden
                return true;
            }

            var response = await Client.PostOrGetAsync<ProjectsActionsResponse>(new ProjectsActionsRequest
            {
                Kind = isNew ? ProjectsActionsRequestKinds.Add : ProjectsActionsRequestKinds.Modify,
                Project = projectNew
            });
            if (response.Ok)
            {
                if (response.Project != null)
                {
                    await Refreshs.InvokeRefreshProject(response.Project, response.ShowForUsersAndGroups, response.ShowForContactsAndContactPersons);
                }

                return true;
            }
            else
            {
                saveErrorMessage = response.Error;
                
                return false;
            }
        }

        #endregion

        #region Private Eigenschaften

        private ProjectBase projectToLoad;
        private ContactBase contactOrContactPersonForNewProject;

        private Project project;
        private bool isNew;
        private bool autoProjectNo;
        private List<UserBase> assignedToValues;
        private List<ProjectPhase> phases;

        private List<ProjectParticipant> participants = new List<ProjectParticipant>();

        private TextEditElement projectNoElement;
        private TextEditElement descriptionElement;
        private PickerEditElement assignedToElement;
        private DateTimeEditElement startElement;
        private DateTimeEditElement plannedEndElement;
        private DateTimeEditElement endElement;
        private PickerEditElement phaseElement;
        private ImageLabelWithSwitchElement closedElement;
        private HeaderElement participantsHeaderElement;
        private List<IElement> participantsElements = new List<IElement>();
        private TextEditElement notesElement;

        #endregion
    }
}
#endif
