/*
 * Shared base for history entries. Through explicit interface members it serves as a linked object
 * for reminders, appointments, tasks and projects. Each of those reports the HistoryEntry type and
 * the entry's Guid, or Guid.Empty when none is set. Show and Edit pass the entry to static events
 * that some handler must subscribe to. RemoveFromProject and Delete wrap the entry in a one-item
 * HistoryEntries, so a single entry goes through the same confirmation, request and refresh steps
 * as a batch.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile
{
    public class HistoryEntryBase : ObjectWithImageBase, IReminderLinkedObject, IAppointmentLinkedObject, ITaskLinkedObject, IProjectLinkedObject
    {
        public HistoryEntryKinds? Kind { get; set; }

        public DateTime? DateTime { get; set; }

        public string Subject { get; set; }

        public bool? MileStone { get; set; }

        public Moods? Mood { get; set; }

        [IgnoreDifference]
        public AppointmentForList Appointment { get; set; }

        [IgnoreDifference]
        public DocumentForList Document { get; set; }

        [IgnoreDifference]
        public MessageForList Message { get; set; }

        [IgnoreDifference]
        public bool? CanModify { get; set; }

        [IgnoreDifference]
        public bool? CanDelete { get; set; }

        /// <summary>
        /// These explicit members are kept out of serialization and are reachable only through the
        /// interface type; an unsaved entry exposes Guid.Empty.
        /// </summary>
        [IgnoreDataMember]
        ReminderLinkedObjectTypes IReminderLinkedObject.Type { get { return ReminderLinkedObjectTypes.HistoryEntry; } }
        [IgnoreDataMember]
        Guid IReminderLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

        [IgnoreDataMember]
        AppointmentLinkedObjectTypes IAppointmentLinkedObject.Type { get { return AppointmentLinkedObjectTypes.HistoryEntry; } }
        [IgnoreDataMember]
        Guid IAppointmentLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

        [IgnoreDataMember]
        TaskLinkedObjectTypes ITaskLinkedObject.Type { get { return TaskLinkedObjectTypes.HistoryEntry; } }
        [IgnoreDataMember]
        Guid ITaskLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

        [IgnoreDataMember]
        ProjectLinkedObjectTypes IProjectLinkedObject.Type { get { return ProjectLinkedObjectTypes.HistoryEntry; } }
        [IgnoreDataMember]
        Guid IProjectLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

        public delegate Task ShowHistoryEntryEventHandler(HistoryEntryBase historyEntry, IElement showForElement);
        public static event ShowHistoryEntryEventHandler ShowHistoryEntry;
        /// <summary>
        /// Calling Show without an element passes null to the handler as showForElement.
        /// </summary>
        public async Task Show()
        {
            await Show(null);
        }
        public async Task Show(IElement showForElement)
        {
            if (ShowHistoryEntry is { })
                await ShowHistoryEntry(this, showForElement);
        }

        public delegate Task EditHistoryEntryEventHandler(HistoryEntryBase historyEntry);

        public static event EditHistoryEntryEventHandler EditHistoryEntry;
        public async Task Edit()
        {
            if (EditHistoryEntry is { })
                await EditHistoryEntry(this);
        }

        /// <summary>
        /// A one-item list always has Count 1, so the user sees the singular "RemoveHistoryEntry"
        /// texts.
        /// </summary>
        public async Task<bool> RemoveFromProject(ProjectBase project)
        {
            var array = new HistoryEntries();
            array.Add(this);

            return await array.RemoveFromProject(project);
        }

        /// <summary>
        /// On success the batch Delete raises the removal refresh for this entry, provided its Guid
        /// is set.
        /// </summary>
        public async Task<bool> Delete()
        {
            var array = new HistoryEntries();
            array.Add(this);

            return await array.Delete();
        }
    }
}
