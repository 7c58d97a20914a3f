using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.Serialization;

namespace ZENREREX.Mobile
{
    /// <summary>
    /// Represents a reminder.
    /// </summary>
    public class Reminder : ReminderBase
    {
        /// <summary>
        /// Delegate to the event of creating a new reminder.
        /// </summary>
        public delegate Task NewReminderEventHandler(DateTime dateTime, string description, IReminderLinkedObject linkedObject);

        /// <summary>
        /// Occurs when a new reminder should be created.
        /// </summary>
        public static NewReminderEventHandler NewReminder;

        #region OBJECT LINKS

        /// <summary>
        /// References a user. Is null if this reminder is private.
        /// </summary>
        [Association]
        public UserBase AssignedTo { get; set; }

        /// <summary>
        /// References the user, who created this reminder.
        /// </summary>
        [Association]
        public UserBase CreatedBy { get; set; }

        #endregion

        /// <summary>
        /// The recurrence rules as a XML string.
        /// </summary>
        public string RecurrenceRules { get; set; }

        /// <summary>
        /// Gets the recurrence rules as a human-readable string.
        /// </summary>
        [IgnoreDataMember]
        public string RecurrenceRulesString { get { return Client.GenerateRecurrenceRulesString(RecurrenceRules); } }

        /// <summary>
        /// The alarms.
        /// </summary>
        public List<Alarm> Alarms { get; set; }

        /// <summary>
        /// The notes.
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// The linked object.
        /// </summary>
        public ReminderLinkedObject LinkedObject { get; set; }

        /// <summary>
        /// Links the sub-entries with the reminder.
        /// </summary>
        public void LinkSubEntries()
        {
        }

        /// <summary>
        /// If the event handler is specified, it creates a new reminder (without date and description).
        /// </summary>
        public static async Task New()
        {
            // DateTime.MinValue means no date; its year is not after 1900, so HasDate is false for
            // it.
            await New(System.DateTime.MinValue, null, null);
        }

        /// <summary>
        /// If the event handler is specified, it creates a new reminder (with date and without description).
        /// </summary>
        public static async Task New(DateTime dateTime)
        {
            // The description and the linked object are passed on as null.
            await New(dateTime, null, null);
        }

        /// <summary>
        /// If the event handler is specified, it creates a new reminder (with description and without date).
        /// </summary>
        public static async Task New(string description)
        {
            // DateTime.MinValue means no date and no linked object is passed.
            await New(System.DateTime.MinValue, description, null);
        }

        /// <summary>
        /// If the event handler is specified, it creates a new reminder (with date and description).
        /// </summary>
        public static async Task New(DateTime dateTime, string description)
        {
            // No linked object is passed.
            await New(dateTime, description, null);
        }

        /// <summary>
        /// If the event handler is specified, it creates a new reminder (with linked object and without date and description).
        /// </summary>
        public static async Task New(IReminderLinkedObject linkedObject)
        {
            // DateTime.MinValue means no date and the description is passed as null.
            await New(System.DateTime.MinValue, null, linkedObject);
        }

        /// <summary>
        /// If the event handler is specified, it creates a new reminder (with date and linked object and without description).
        /// </summary>
        public static async Task New(DateTime dateTime, IReminderLinkedObject linkedObject)
        {
            // The description is passed as null.
            await New(dateTime, null, linkedObject);
        }

        /// <summary>
        /// If the event handler is specified, it creates a new reminder (with description and linked object and without date).
        /// </summary>
        public static async Task New(string description, IReminderLinkedObject linkedObject)
        {
            // DateTime.MinValue means no date.
            await New(System.DateTime.MinValue, description, linkedObject);
        }

        /// <summary>
        /// If the event handler is specified, it creates a new reminder (with date, description and linked object).
        /// </summary>
        public static async Task New(DateTime dateTime, string description, IReminderLinkedObject linkedObject)
        {
            // When no handler is attached, no reminder is created and no error is raised.
            if (NewReminder != null)
                await NewReminder(dateTime, description, linkedObject);
        }
    }

    /// <summary>
    /// Represents the base of a reminder.
    /// </summary>
    public class ReminderBase : ObjectWithImageBase, IProjectLinkedObject
    {
        #region PROPERTIES

        /// <summary>
        /// The date and time.
        /// </summary>
        public DateTime? DateTime { get; set; }

        /// <summary>
        /// Gets a flag indicating whether the date and time contain a date.
        /// </summary>
        [IgnoreDataMember]
        public bool HasDate
        {
            get
            {
                // Any year up to 1900, including DateTime.MinValue, counts as no date.
                if (DateTime == null)
                    return false;
                else
                    return DateTime.Value.Year > 1900;
            }
        }

        /// <summary>
        /// Gets a flag indicating whether the date and time contain a time.
        /// </summary>
        [IgnoreDataMember]
        public bool HasTime
        {
            get
            {
                // Midnight counts as no time, so a reminder set for exactly 00:00 shows as
                // all-day; seconds are ignored.
                if (DateTime == null)
                    return false;
                else
                    return DateTime.Value.Hour != 0 || DateTime.Value.Minute != 0;
            }
        }

        /// <summary>
        /// The subject.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// A flag indicating whether this reminder has an alarm.
        /// </summary>
        [IgnoreDataMember]
        public bool HasAlarm
        {
            // The list form carries a flag from the server; the full form works it out from its
            // alarms.
            get
            {
                // Is this a reminder for a list?
                if (this is ReminderForList)
                    return ((ReminderForList)this).HasAlarm == true;

                // Is this a normal reminder?
                else if (this is Reminder)
                {
                    // Are there any alarms for this reminder?
                    Reminder reminder = (Reminder)this;
                    // True as soon as one non-null alarm is not yet reminded; a null Reminded
                    // counts as still pending.
                    if (reminder.Alarms != null && reminder.Alarms.Count > 0)
                    {
                        // Loop thru alarms
                        foreach (Alarm alarm in reminder.Alarms)
                        {
                            // Is this an alarm and not reminded yet?
                            if (alarm != null && alarm.Reminded != true)
                            {
                                // Report success
                                return true;
                            }
                        }

                        // Report failure
                        return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// A flag indicating whether this is a birthday.
        /// </summary>
        public bool? IsBirthday { get; set; }

        /// <summary>
        /// The unique identifier of the contact if this is a birthday.
        /// </summary>
        public Guid? BirthdayContactGuid { get; set; }

        /// <summary>
        /// A flag indicating whether this reminder is recurring.
        /// </summary>
        [IgnoreDataMember]
        public bool IsRecurring
        {
            // The list form uses the server flag; the full form counts any non-blank rules text as
            // recurring.
            get
            {
                // Is this a reminder for a list?
                if (this is ReminderForList)
                    return ((ReminderForList)this).IsRecurring == true;

                // Is this a normal reminder?
                else if (this is Reminder)
                {
                    // Are there any recurrence rules?
                    Reminder reminder = (Reminder)this;
                    // The rules text is not parsed here; any non-blank content counts.
                    if (reminder.RecurrenceRules != null && Text.Trim(reminder.RecurrenceRules).Length > 0)
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Indicates whether this reminder can be modified.
        /// </summary>
        [IgnoreDifference]
        public bool? CanModify { get; set; }

        /// <summary>
        /// Indicates whether this reminder can be advanced.
        /// </summary>
        [IgnoreDifference]
        public bool? CanAdvance { get; set; }

        /// <summary>
        /// Indicates whether this reminder can be deleted.
        /// </summary>
        [IgnoreDifference]
        public bool? CanDelete { get; set; }

        #endregion
        #region"IProjectLinkedObject"

        /// <summary>
        /// Gets the type of this object.
        /// </summary>
        [IgnoreDataMember]
        ProjectLinkedObjectTypes IProjectLinkedObject.Type { get { return ProjectLinkedObjectTypes.Reminder; } }

        /// <summary>
        /// Gets the unique identifier of this object, which can be used to access any information stored on the server.
        /// </summary>
        [IgnoreDataMember]
        Guid IProjectLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

        #endregion

        /// <summary>
        /// Delegate to the event of showing a reminder.
        /// </summary>
        public delegate Task ShowReminderEventHandler(ReminderBase reminder, IElement showForElement);

        /// <summary>
        /// Occurs when a reminder should be shown.
        /// </summary>
        public static event ShowReminderEventHandler ShowReminder;

        /// <summary>
        /// If the event handler is specified, it shows the reminder's data on the main element.
        /// </summary>
        public async Task Show()
        {
            // A null element means the reminder is shown on the main element.
            await Show(null);
        }

        /// <summary>
        /// If the event handler is specified, it shows the reminder's data in the element.
        /// </summary>
        /// <param name="showForElement">The element, where the reminder's data should be shown. The main element if null.</param>
        public async Task Show(IElement showForElement)
        {
            // When no handler is attached, the call completes without showing anything.
            if (ShowReminder != null)
                await ShowReminder(this, showForElement);
        }

        /// <summary>
        /// Delegate to the event of editing a reminder.
        /// </summary>
        public delegate Task EditReminderEventHandler(ReminderBase reminder);

        /// <summary>
        /// Occurs when a reminder should be edited.
        /// </summary>
        public static event EditReminderEventHandler EditReminder;

        /// <summary>
        /// If the event handler is specified, it switches this reminder into the edit mode.
        /// </summary>
        public async Task Edit()
        {
            // When no handler is attached, the reminder stays out of edit mode.
            if (EditReminder != null)
                await EditReminder(this);
        }

        /// <summary>
        /// Advances the reminder.
        /// </summary>
        public async Task<bool> Advance()
        {
            // A single reminder goes through the list operation, so the same handling applies as
            // for several.
            Reminders reminders = new Reminders();
            reminders.Add(this);
            return await reminders.Advance();
        }

        /// <summary>
        /// Hides this birthday.
        /// </summary>
        public async Task<bool> HideBirthday()
        {
            // Hiding works on the list, like the other actions; whether a non-birthday reminder is
            // accepted is decided there.
            Reminders reminders = new Reminders();
            reminders.Add(this);
            return await reminders.HideBirthdays();
        }

        /// <summary>
        /// Deletes the reminder.
        /// </summary>
        public async Task<bool> Delete()
        {
            // Deleting a single reminder goes through the list path, as with several.
            Reminders reminders = new Reminders();
            reminders.Add(this);
            return await reminders.Delete();
        }

        /// <summary>
        /// Returns the text of this reminder, covering appearance only.
        /// </summary>
        [IgnoreDataMember]
        public string TextForElement
        {
            // Only the full form has a linked object and an assignee; other forms return the raw
            // subject, which may be null.
            get
            {
                // Is this a reminder?
                if (this is Reminder)
                {
                    // Get reminder
                    Reminder reminder = (Reminder)this;

                    // Get the description
                    string description;
                    // The text stored for the linked object is used as given; it is not rebuilt
                    // from the referenced object.
                    if (reminder.LinkedObject != null)
                        description = Text.Trim(reminder.LinkedObject.LinkedObjectString);
                    else
                        description = "";

                    // Get the subject
                    string subject = Text.Trim(reminder.Subject);

                    // Get the description and the subject
                    string text;
                    // Example: linked object "Acme" and subject "Call back" give "Acme: Call
                    // back".
                    if (description.Length > 0)
                    {
                        if (subject.Length > 0)
                            text = description + ": " + subject;
                        else
                            text = description;
                    }
                    else
                        text = subject;

                    // Does the reminder belong to another user?
                    if (reminder.AssignedTo == null || reminder.AssignedTo.Guid == null ||
                        (reminder.AssignedTo.Guid == Client.User.Guid))
                        return text;
                    else
                    {
                        // Show assigned user and subject
                        if (text.Length > 0)
                            return reminder.AssignedTo.ToString() + ": " + text;
                        else
                            return reminder.AssignedTo.ToString() + ": " + Localization.GetStringLower("NoDescription");
                    }
                }
                else
                    return Subject;
            }
        }

        /// <summary>
        /// Returns the text of this reminder, if it should be shown with the time.
        /// </summary>
        [IgnoreDataMember]
        public string TextForElementWithTime
        {
            // The time is added only when it is not midnight; the MinValue fallback is never
            // reached because HasTime is false without a date.
            get
            {
                // Is this to be shown with time?
                if (HasTime)
                    return Text.TimeToString(DateTime ?? System.DateTime.MinValue) + ": " + TextForElement;
                else
                    return TextForElement;
            }
        }

        /// <summary>
        /// Shows the subject of the reminder instance.
        /// </summary>
        /// <returns>Shows the subject of the reminder instance.</returns>
        public override string ToString()
        {
            // The flag is ignored by the overload, so this gives the same result as
            // ToString(true).
            return ToString(false);
        }

        /// <summary>
        /// Shows the subject of the reminder instance, preceded by the time if there is one.
        /// </summary>
        /// <returns>Shows the subject of the reminder instance.</returns>
        public string ToString(bool includeTime)
        {
            // includeTime has no effect; the time is added whenever there is a non-midnight time.
            if (DateTime != null && HasTime)
                return Text.TimeToString(DateTime.Value) + ": " + Text.Trim(Subject);
            else
                return Text.Trim(Subject);
        }
    }

    /// <summary>
    /// Represents a reminder for a list.
    /// </summary>
    public class ReminderForList : ReminderBase
    {
        /// <summary>
        /// A flag indicating whether this reminder is recurring.
        /// </summary>
        public bool? IsRecurring { get; set; }

        /// <summary>
        /// A flag indicating whether this reminder has an alarm.
        /// </summary>
        public bool? HasAlarm { get; set; }
    }

    /// <summary>
    /// Represents a reminder linked object.
    /// </summary>
    public class ReminderLinkedObject : ObjectWithoutGuidBase
    {
        /// <summary>
        /// References the reminder.
        /// </summary>
        [IgnoreDataMember]
        public Reminder Reminder { get; set; }

        /// <summary>
        /// The type of the linked object.
        /// </summary>
        public ReminderLinkedObjectTypes? LinkedObjectType { get; set; }

        /// <summary>
        /// The guid of the linked object.
        /// </summary>
        public Guid? LinkedObjectGuid { get; set; }

        /// <summary>
        /// The represantion of the linked object as a string.
        /// </summary>
        [IgnoreDifference]
        public string LinkedObjectString { get; set; }

        /// <summary>
        /// References an appointment.
        /// </summary>
        [IgnoreDifference]
        public AppointmentForList Appointment { get; set; }

        /// <summary>
        /// References a campaign.
        /// </summary>
        [IgnoreDifference]
        public CampaignForList Campaign { get; set; }

        /// <summary>
        /// References a campaign member.
        /// </summary>
        [IgnoreDifference]
        public CampaignMember CampaignMember { get; set; }

        /// <summary>
        /// References a campaign history entry.
        /// </summary>
        [IgnoreDifference]
        public CampaignHistoryEntry CampaignHistoryEntry { get; set; }

        /// <summary>
        /// References a contact or contact person.
        /// </summary>
        [IgnoreDifference]
        public ContactForList ContactOrContactPerson { get; set; }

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
        /// References a project.
        /// </summary>
        [IgnoreDifference]
        public ProjectForList Project { get; set; }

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

        /// <summary>
        /// Creates a new reminder linked object.
        /// </summary>
        public ReminderLinkedObject()
        {
        }

        /// <summary>
        /// Creates a new reminder linked object.
        /// </summary>
        /// <param name="linkedObject">The linked object.</param>
        public ReminderLinkedObject(IReminderLinkedObject linkedObject) :
            this()
        {
            // Type and guid are always copied; at most the one matching reference below is also
            // kept.
            LinkedObjectType = linkedObject.Type;
            LinkedObjectGuid = linkedObject.Guid;
            // Each check is independent, so any object that matches several of these types fills
            // each matching reference.
            if (linkedObject is AppointmentForList)
                Appointment = (AppointmentForList)linkedObject;
            if (linkedObject is CampaignForList)
                Campaign = (CampaignForList)linkedObject;
            if (linkedObject is CampaignMember)
                CampaignMember = (CampaignMember)linkedObject;
            if (linkedObject is CampaignHistoryEntry)
                CampaignHistoryEntry = (CampaignHistoryEntry)linkedObject;
            if (linkedObject is ContactForList)
                ContactOrContactPerson = (ContactForList)linkedObject;
            if (linkedObject is HistoryEntryForList)
                HistoryEntry = (HistoryEntryForList)linkedObject;
            if (linkedObject is DocumentForList)
                Document = (DocumentForList)linkedObject;
            if (linkedObject is MessageForList)
                Message = (MessageForList)linkedObject;
            if (linkedObject is OpportunityForList)
                Opportunity = (OpportunityForList)linkedObject;
            if (linkedObject is OfferForList)
                Offer = (OfferForList)linkedObject;
            if (linkedObject is OrderForList)
                Order = (OrderForList)linkedObject;
            if (linkedObject is ProjectForList)
                Project = (ProjectForList)linkedObject;
            if (linkedObject is TaskForList)
                Task = (TaskForList)linkedObject;
            if (linkedObject is TicketForList)
                Ticket = (TicketForList)linkedObject;
        }

        /// <summary>
        /// Indicates whether the reminder linked object is empty.
        /// </summary>
        [IgnoreDataMember]
        public override bool IsEmpty
        {
            // A missing guid and an empty guid both count as empty.
            get { return (LinkedObjectGuid ?? Guid.Empty) == Guid.Empty; }
        }
    }
}
