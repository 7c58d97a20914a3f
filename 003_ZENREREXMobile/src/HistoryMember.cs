/*
 * One row of a history timeline that can carry one of many linked records: a history entry,
 * message, document, appointment, order, ticket and others. It carries the same list fields as
 * HistoryEntryForList and implements IHistoryEntryForList as well. Show passes the row to a static
 * event. RemoveFromProject asks for confirmation and unlinks the row by its own Guid. Delete works
 * only when the row wraps a plain history entry and hands it to that entry.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using System;
using System.Threading.Tasks;

namespace ZENREREX.Mobile
{
    public class HistoryMember : ObjectWithImageBase, IHistoryEntryForList
    {
        public DateTime? DateTime { get; set; }

        public string Subject { get; set; }

        public bool? MileStone { get; set; }

        public Moods? Mood { get; set; }

        public string FromTo { get; set; }

        public bool? Read { get; set; }

        public bool? HasAttachments { get; set; }

        public MessagePriorities? Priority { get; set; }

        public string Preview { get; set; }

        [IgnoreDifference]
        public AppointmentForList Appointment { get; set; }

        [IgnoreDifference]
        public CampaignHistoryEntry CampaignHistoryEntry { get; set; }

        [IgnoreDifference]
        public HistoryEntryForList HistoryEntry { get; set; }

        [IgnoreDifference]
        public DocumentForList Document { get; set; }

        [IgnoreDifference]
        public MessageForList Message { get; set; }

        [IgnoreDifference]
        public OpportunityForList Opportunity { get; set; }

        [IgnoreDifference]
        public OfferForList Offer { get; set; }

        [IgnoreDifference]
        public OrderForList Order { get; set; }

        [IgnoreDifference]
        public OrderPayment OrderPayment { get; set; }

        [IgnoreDifference]
        public ProjectForList Project { get; set; }

        [IgnoreDifference]
        public ReminderForList Reminder { get; set; }

        [IgnoreDifference]
        public TaskForList Task { get; set; }

        [IgnoreDifference]
        public TicketForList Ticket { get; set; }

        [IgnoreDifference]
        public bool? CanModify { get; set; }

        [IgnoreDifference]
        public bool? CanDelete { get; set; }

        public delegate Task ShowHistoryMemberEventHandler(HistoryMember historyMember, IElement showForElement);

        public static event ShowHistoryMemberEventHandler ShowHistoryMember;
        public async Task Show()
        {
            await Show(null);
        }

        public async Task Show(IElement showForElement)
        {
            // With no subscriber, Show does nothing.
            if (ShowHistoryMember != null)
                await ShowHistoryMember(this, showForElement);
        }

        /// <summary>
        /// Always uses the singular texts, since exactly one Guid is sent: the row's own, or
        /// Guid.Empty when it is unset.
        /// </summary>
        public async Task<bool> RemoveFromProject(ProjectBase project)
        {
            if (await MessageDialog.Show(
                    Localization.GetString(null, "RemoveHistoryEntry"),
                    Localization.GetString(null, "ConfirmRemoveHistoryEntry"), MessageDialog.DialogButtons.YesNo) ==
                MessageDialog.DialogResult.Yes)
            {
                var response = await Client.PostOrGetAsync<ProjectsActionsResponse>(new ProjectsActionsRequest
                {
                    Kind = ProjectsActionsRequestKinds.RemoveLinks,
                    Parent = project.Guid,
                    Guids = new() { Guid ?? System.Guid.Empty }
                });
                // The property pattern also covers a null response, so it yields false instead of
                // throwing.
                if (response is { Ok: true })
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes only a bare history entry: HistoryEntry set with neither Message nor Document. A
        /// row holding both HistoryEntry and Message returns false without a dialog. Otherwise
        /// HistoryEntryBase.Delete handles the confirmation, request and refresh.
        /// </summary>
        public async Task<bool> Delete()
        {
            if (HistoryEntry != null && Message == null && Document == null)
                return await HistoryEntry.Delete();

            return false;
        }

        /// <summary>
        /// Shown as its trimmed Subject.
        /// </summary>
        public override string ToString()
        {
            return Text.Trim(Subject);
        }
    }
}
