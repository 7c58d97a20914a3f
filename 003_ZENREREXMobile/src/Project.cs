using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.Serialization;

namespace ZENREREX.Mobile
{
    /// <summary>
    /// Represents a project.
    /// </summary>
    public class Project : ProjectBase
    {
        /// <summary>
        /// Delegate to the event of creating a new project.
        /// </summary>
        public delegate Task NewProjectEventHandler(ContactBase contactOrContactPerson);

        /// <summary>
        /// Occurs when a new project should be created.
        /// </summary>
        public static NewProjectEventHandler NewProject;

        /// <summary>
        /// Delegate to the event of adding an object to a project.
        /// </summary>
        public delegate Task AddToProjectEventHandler(IProjectLinkedObject objectToAdd);

        /// <summary>
        /// Occurs when an object should be added to the current project.
        /// </summary>
        public static AddToProjectEventHandler AddToProject;

        #region OBJECT LINKS

        /// <summary>
        /// References a contact or a contact person.
        /// </summary>
        [Association]
        public ContactForList ContactOrContactPerson { get; set; }

        /// <summary>
        /// References a user or a user team.
        /// </summary>
        [Association]
        public UserBase AssignedTo { get; set; }

        /// <summary>
        /// References a project phase.
        /// </summary>
        [Association]
        public ProjectPhase Phase { get; set; }

        #endregion

        /// <summary>
        /// Indicates whether the project is closed.
        /// </summary>
        public bool? Closed { get; set; }

        /// <summary>
        /// A list with the project participants.
        /// </summary>
        public List<ProjectParticipant> Participants { get; set; }

        /// <summary>
        /// The notes.
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Links the sub-entries with the project.
        /// </summary>
        public void LinkSubEntries()
        {
            // Link the project participants with this project
            if (Participants != null)
            {
                // The back-reference is not serialized, so it has to be restored after loading;
                // participants added to the list later are not linked until this is called again.
                foreach (ProjectParticipant projectParticipant in Participants)
                    projectParticipant.Project = this;
            }
        }

        /// <summary>
        /// If the event handler is specified, it creates a new project.
        /// </summary>
        public static async Task New()
        {
            // Passing null means no contact or contact person is preassigned to the new project.
            await New(null);
        }

        /// <summary>
        /// If the event handler is specified, it creates a new project.
        /// </summary>
        /// <param name="contactOrContactPerson">This contact or contact person is automatically assigned to the new project.</param>
        public static async Task New(ContactBase contactOrContactPerson)
        {
            // When no handler is attached, nothing happens and the task completes at once.
            if (NewProject != null)
                await NewProject(contactOrContactPerson);
        }

        /// <summary>
        /// If the event handler is specified, it adds the object to the current project.
        /// </summary>
        /// <param name="objectToAdd">The object that should be added to the current project.</param>
        public static async Task Add(IProjectLinkedObject objectToAdd)
        {
            // When no handler is attached, the object is not added and no error is raised.
            if (AddToProject != null)
                await AddToProject(objectToAdd);
        }
    }

    /// <summary>
    /// Represents the base of a project.
    /// </summary>
    public class ProjectBase : ObjectWithImageBase, IReminderLinkedObject, IAppointmentLinkedObject, ITaskLinkedObject
    {
        #region PROPERTIES

        /// <summary>
        /// The project number.
        /// </summary>
        public string ProjectNo { get; set; }

        /// <summary>
        /// The description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The date.
        /// </summary>
        public DateTime? Date { get; set; }

        /// <summary>
        /// The planned end.
        /// </summary>
        public DateTime? PlannedEnd { get; set; }

        /// <summary>
        /// The end.
        /// </summary>
        public DateTime? End { get; set; }

        /// <summary>
        /// Indicates whether this project can be modified.
        /// </summary>
        [IgnoreDifference]
        public bool? CanModify { get; set; }

        /// <summary>
        /// Indicates whether this project can be deleted.
        /// </summary>
        [IgnoreDifference]
        public bool? CanDelete { get; set; }

        #endregion

        #region"IReminderLinkedObject"

        /// <summary>
        /// Gets the type of this object.
        /// </summary>
        [IgnoreDataMember]
        ReminderLinkedObjectTypes IReminderLinkedObject.Type { get { return ReminderLinkedObjectTypes.Project; } }

        /// <summary>
        /// Gets the unique identifier of this object, which can be used to access any information stored on the server.
        /// </summary>
        [IgnoreDataMember]
        Guid IReminderLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

        #endregion

        #region"IAppointmentLinkedObject"

        /// <summary>
        /// Gets the type of this object.
        /// </summary>
        [IgnoreDataMember]
        AppointmentLinkedObjectTypes IAppointmentLinkedObject.Type { get { return AppointmentLinkedObjectTypes.Project; } }

        /// <summary>
        /// Gets the unique identifier of this object, which can be used to access any information stored on the server.
        /// </summary>
        [IgnoreDataMember]
        Guid IAppointmentLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

        #endregion

        #region"ITaskLinkedObject"

        /// <summary>
        /// Gets the type of this object.
        /// </summary>
        [IgnoreDataMember]
        TaskLinkedObjectTypes ITaskLinkedObject.Type { get { return TaskLinkedObjectTypes.Project; } }

        /// <summary>
        /// Gets the unique identifier of this object, which can be used to access any information stored on the server.
        /// </summary>
        [IgnoreDataMember]
        Guid ITaskLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

        #endregion

        /// <summary>
        /// Delegate to the event of showing a project.
        /// </summary>
        public delegate Task ShowProjectEventHandler(ProjectBase project, IElement showForElement);

        /// <summary>
        /// Occurs when a project should be shown.
        /// </summary>
        public static event ShowProjectEventHandler ShowProject;

        /// <summary>
        /// If the event handler is specified, it shows the project's data on the main element.
        /// </summary>
        public async Task Show()
        {
            // A null element means the project is shown on the main element.
            await Show(null);
        }

        /// <summary>
        /// If the event handler is specified, it shows the project's data in the element.
        /// </summary>
        /// <param name="showForElement">The element, where the project's data should be shown. The main element if null.</param>
        public async Task Show(IElement showForElement)
        {
            // When no handler is attached, the call completes without showing anything.
            if (ShowProject != null)
                await ShowProject(this, showForElement);
        }

        /// <summary>
        /// Delegate to the event of editing a project.
        /// </summary>
        public delegate Task EditProjectEventHandler(ProjectBase project);

        /// <summary>
        /// Occurs when a project should be edited.
        /// </summary>
        public static event EditProjectEventHandler EditProject;

        /// <summary>
        /// If the event handler is specified, it switches this project into the edit mode.
        /// </summary>
        public async Task Edit()
        {
            // When no handler is attached, the project stays out of edit mode.
            if (EditProject != null)
                await EditProject(this);
        }

        /// <summary>
        /// Deletes the project.
        /// </summary>
        public async Task<bool> Delete()
        {
            // Deleting a single project goes through the list path, so the user is asked to
            // confirm and removal is reported the same way as for several projects.
            Projects projects = new Projects();
            projects.Add(this);
            return await projects.Delete();
        }

        /// <summary>
        /// Shows the project number and the description of the project instance.
        /// </summary>
        public override string ToString()
        {
            // Both parts are trimmed first, so a value that is only whitespace counts as missing.
            string projectNo = Text.Trim(ProjectNo);
            string description = Text.Trim(Description);

            // Example: number "P-7" and description "Roof" give "P-7: Roof"; with no number only
            // "Roof" is returned, and with neither an empty string.
            if (projectNo.Length > 0)
            {
                if (description.Length > 0)
                    return projectNo + ": " + description;
                else
                    return projectNo;
            }
            else
                return description;
        }
    }

    /// <summary>
    /// Represents a project for a list.
    /// </summary>
    public class ProjectForList : ProjectBase
    {
    }

    /// <summary>
    /// Represents a project link.
    /// </summary>
    public class ProjectLink : ObjectBase
    {
        /// <summary>
        /// The type of the linked object.
        /// </summary>
        public ProjectLinkedObjectTypes? LinkedObjectType { get; set; }

        /// <summary>
        /// The guid of the linked object.
        /// </summary>
        public Guid? LinkedObjectGuid { get; set; }

        /// <summary>
        /// References an appointment.
        /// </summary>
        [IgnoreDifference]
        public AppointmentForList Appointment { get; set; }

        /// <summary>
        /// References a campaign history entry.
        /// </summary>
        [IgnoreDifference]
        public CampaignHistoryEntry CampaignHistoryEntry { get; set; }

        /// <summary>
        /// References a history entry.
        /// </summary>
        [IgnoreDifference]
        public HistoryEntryForList HistoryEntry { get; set; }

        /// <summary>
        /// References a document.
        /// </summary>
        [IgnoreDifference]
        public DocumentForList Document { get; set; }

        /// <summary>
        /// References a message.
        /// </summary>
        [IgnoreDifference]
        public MessageForList Message { get; set; }

        /// <summary>
        /// References an opportunity.
        /// </summary>
        [IgnoreDifference]
        public OpportunityForList Opportunity { get; set; }

        /// <summary>
        /// References an offer.
        /// </summary>
        [IgnoreDifference]
        public OfferForList Offer { get; set; }

        /// <summary>
        /// References an order.
        /// </summary>
        [IgnoreDifference]
        public OrderForList Order { get; set; }

        /// <summary>
        /// References a reminder.
        /// </summary>
        [IgnoreDifference]
        public ReminderForList Reminder { get; set; }

        /// <summary>
        /// References a task.
        /// </summary>
        [IgnoreDifference]
        public TaskForList Task { get; set; }

        /// <summary>
        /// References a ticket.
        /// </summary>
        [IgnoreDifference]
        public TicketForList Ticket { get; set; }
    }

    /// <summary>
    /// Represents a project participant.
    /// </summary>
    public class ProjectParticipant : ObjectBase
    {
        /// <summary>
        /// References the project.
        /// </summary>
        [IgnoreDataMember]
        public Project Project { get; set; }

        /// <summary>
        /// The type of the participant.
        /// </summary>
        public ProjectParticipantTypes? ParticipantType { get; set; }

        /// <summary>
        /// The guid of the participant.
        /// </summary>
        public Guid? ParticipantGuid { get; set; }

        /// <summary>
        /// The role.
        /// </summary>
        public ProjectRole Role { get; set; }

        /// <summary>
        /// References the user- or usergroup.
        /// </summary>
        [Association]
        public UserBase UserOrGroup { get; set; }

        /// <summary>
        /// References the contact or the contact person.
        /// </summary>
        [Association]
        public ContactForList ContactOrContactPerson { get; set; }

        /// <summary>
        /// Creates a new project participant.
        /// </summary>
        public ProjectParticipant()
        {
            Guid = System.Guid.NewGuid();
        }

        /// <summary>
        /// Creates a new project participant.
        /// </summary>
        /// <param name="participant">The object on which this project participant is based.</param>
        public ProjectParticipant(IProjectParticipant participant) :
            this()
        {
            // The type and guid are copied from the participant even when it is neither a user nor
            // a contact, so the link is kept by identity alone.
            ParticipantType = participant.Type;
            ParticipantGuid = participant.Guid;
            // At most one of the two references is set, depending on what the participant is.
            if (participant is UserBase)
                UserOrGroup = (UserBase)participant;
            // Only the list form of a contact can be stored here; any other contact type leaves
            // the reference null.
            if (participant is ContactBase && participant is ContactForList)
                ContactOrContactPerson = (ContactForList)participant;
        }
    }

    /// <summary>
    /// Represents a project phase.
    /// </summary>
    public class ProjectPhase : ObjectBase
    {
        /// <summary>
        /// The name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Shows the name of the phase.
        /// </summary>
        public override string ToString()
        {
            // Trimmed, so a null or blank name shows as an empty string.
            return Text.Trim(Name);
        }
    }

    /// <summary>
    /// Represents a project role.
    /// </summary>
    public class ProjectRole : ObjectBase
    {
        /// <summary>
        /// The name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Shows the name of the role.
        /// </summary>
        public override string ToString()
        {
            // Trimmed, so a null or blank name shows as an empty string.
            return Text.Trim(Name);
        }
    }

    /// <summary>
    /// Represents a list of projects.
    /// </summary>
    public class Projects : List<ProjectBase>
    {
        /// <summary>
        /// Deletes the objects in this list. On success, the objects are removed from the list of the selected element.
        /// </summary>
        public async Task<bool> Delete()
        {
            // Is the list empty?
            if (Count == 0)
                return false;

            // Create list with guids
            List<Guid> guids = new List<Guid>();

            // Loop thru projects
            foreach (ProjectBase project in this)
            {
                // Get guid
                if (project.Guid != null)
                    guids.Add((Guid)project.Guid);
            }

            // Ask the user
            bool delete;
            // The singular or plural texts are chosen by the list size, not by how many guids were
            // collected.
            string title, text;
            if (Count == 1)
            {
                title = Localization.GetString("DeleteProject");
                text = Localization.GetString("ConfirmDeleteProject");
            }
            else
            {
                title = Localization.GetString("DeleteProjects");
                text = Localization.GetString("ConfirmDeleteProjects");
            }
            // Any answer other than Yes, including closing the dialog, cancels and returns false
            // without contacting the server.
            if (await MessageDialog.Show(title, text, MessageDialog.DialogButtons.YesNo) == MessageDialog.DialogResult.Yes)
                delete = true;
            else
                delete = false;
            // Projects without a guid are left out of the request but still count towards the
            // dialog text; if none has a guid, an empty guid list is sent.
            if (delete)
            {
                // Tell the server to delete the projects
                var projectsActionsResponse = await Client.PostOrGetAsync<ProjectsActionsResponse>(new ProjectsActionsRequest
                {
                    Kind = ProjectsActionsRequestKinds.Delete,
                    Guids = guids
                });

                // Did it succeed?
                if (projectsActionsResponse.Ok)
                {
                    // Loop thru projects
                    foreach (ProjectBase project in this)
                    {
                        // Notify all interested parties, that the project has been removed
                        if (project.Guid != null)
                            await Refreshs.InvokeRemoveProject(project.Guid.Value);
                    }

                    // Report success
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }
    }
}
