/*
 * Bulk actions for a Messages collection: moving them to a category or to another user's inbound
 * category, and building the action menu for a multi-selection. GetOptions scans the collection to
 * decide which entries apply to the whole selection. Most entries wrap the bulk call in
 * list.BeginUpdates/EndUpdates inside try/finally, so EndUpdates runs even when the action throws.
 * All three Move overloads end in the View-based one, which picks the category picker, attaches
 * its selection handlers and shows it as a popup or modal.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZENREREX.Mobile.Server;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Lists;
using ServiceStack;

namespace ZENREREX.Mobile
{
    public static class Messages_Extensions
    {
        public static async System.Threading.Tasks.Task Move(this Messages messages)
        {
            await Move(messages, (View)null);
        }

        /// <summary>
        /// The element is turned into its on-screen view through its ElementList, and that view
        /// anchors the picker.
        /// </summary>
        public static async System.Threading.Tasks.Task Move(this Messages messages, IElement showForElement)
        {
            await Move(messages, showForElement.ElementList.GetView(showForElement));
        }

        public static async System.Threading.Tasks.Task Move(this Messages messages, View showForView)
        {
            SelectCategoryContainer selectCategoryContainer;
            // From server build 137 on, the picker also lists users. The current user is filtered
            // out, and picking a user moves the messages to that user's
            // SpecialMessageCategoryInbound.
            if (Client.ServerBuild >= 137)
            {
                selectCategoryContainer = new SelectCategoryOrUserContainer(SelectCategoryContainer.Kinds.Messages);
                ((SelectCategoryOrUserContainer)selectCategoryContainer).IncludeUser += (user) => { return user != Client.User; };
                ((SelectCategoryOrUserContainer)selectCategoryContainer).UserSelected += async (user) =>
                {
                    // The move to a user's inbound category happens only when the user has a
                    // non-empty Guid and a non-empty inbound category.
                    if ((user != null) && (user.Guid.HasValue) && (user.Guid != Guid.Empty) && (user.SpecialMessageCategoryInbound != Guid.Empty))
                    {
                        await messages.Move(user.SpecialMessageCategoryInbound);
                    }
                };
            }
            else selectCategoryContainer = new SelectCategoryContainer(SelectCategoryContainer.Kinds.Messages, SelectCategoryContainer.Types.Add);

            // Attached to whichever picker was created; SelectCategoryOrUserContainer is used
            // through its SelectCategoryContainer base here.
            selectCategoryContainer.CategorySelected += async (category) =>
            {
                // Nothing moves for a null category, a missing or empty Guid, or a category whose
                // CanAdd is not true.
                if (category != null && (category.Guid.HasValue) && (category.Guid != Guid.Empty))
                {
                    if (category.CanAdd == true)
                        await messages.Move((Guid)category.Guid);
                }
            };
            // With a view the picker is anchored to it; without one the call has no anchor.
            if (showForView != null) await selectCategoryContainer.ShowInPopupOrModal(showForView);
            else await selectCategoryContainer.ShowInPopupOrModal();
        }

        /// <summary>
        /// Unlike the single-message version, entries are offered only when every message
        /// qualifies. An empty collection passes the "all" checks, so Approve appears while
        /// MarkAsTrusted and both read entries do not.
        /// </summary>
        public static Options GetOptions(this Messages messages, MessagesList list)
        {
            var options = new Options();

            if (Features.ApproveMessages)
            {
                // Starts true and is cleared by the first message whose CanApprove is not true.
                bool canApprove = true;
                foreach (var message in messages)
                {
                    if (message.CanApprove != true)
                    {
                        canApprove = false;
                        break;
                    }
                }
                if (canApprove == true) options.Add(Localization.GetString("Approve"), async () =>
                {
                    if (list != null) list.BeginUpdates();
                    try
                    {
                        await messages.Approve();
                    }
                    finally
                    {
                        if (list != null) list.EndUpdates();
                    }
                });
            }

            if (Features.MarkMessagesAsTrusted)
            {
                bool trusted = true;
                foreach (var message in messages)
                {
                    if (message.Trusted != true)
                    {
                        trusted = false;
                        break;
                    }
                }
                // MarkAsTrusted is offered as soon as any message is not trusted.
                if (trusted == false) options.Add(Localization.GetString("MarkAsTrusted"), async () =>
                {
                    if (list != null) list.BeginUpdates();
                    try
                    {
                        await messages.MarkAsTrusted();
                    }
                    finally
                    {
                        if (list != null) list.EndUpdates();
                    }
                });
            }

            // These flags start true and are cleared while scanning. Each ends true only if every
            // message matches.
            bool hasRead = true;
            bool hasUnread = true;
            bool hasInProgress = true;
            bool hasDone = true;
            bool cannotFileToHistoryEntry = true;
            // hasUnread ends true only if all messages are read, and hasRead only if none are.
            // With one read and one unread message, both are cleared, so both MarkAsRead and
            // MarkAsUnread are offered.
            foreach (var message in messages)
            {
                if (message.Read == true) hasUnread = false;
                else hasRead = false;
            }
            if (hasRead == false) options.Add(Localization.GetString("MarkAsRead"), async () =>
            {
                if (list != null) list.BeginUpdates();
                try
                {
                    await messages.MarkAsRead();
                }
                finally
                {
                    if (list != null) list.EndUpdates();
                }
            });
            if (hasUnread == false) options.Add(Localization.GetString("MarkAsUnread"), async () =>
            {
                if (list != null) list.BeginUpdates();
                try
                {
                    await messages.MarkAsUnread();
                }
                finally
                {
                    if (list != null) list.EndUpdates();
                }
            });

            if (Features.ModifyMessages)
            {
                // If any message has CanModify not true, the loop breaks early. The other flags
                // are then only partly computed, but none of these entries is added in that case.
                bool canModify = true;
                bool hasNotProcessing = true;
                foreach (var message in messages)
                {
                    if (message.CanModify != true)
                    {
                        canModify = false;
                        break;
                    }
                    // hasNotProcessing stays true only while no message has a processing state;
                    // MarkAsNotProcessing is offered once any message has one.
                    if (message.ProcessingState != null) hasNotProcessing = false;
                    // hasInProgress survives only if every message is InProgress, so
                    // MarkAsInProgress is offered unless all already are.
                    if ((message.ProcessingState == null) || ((MessageProcessingStates)message.ProcessingState != MessageProcessingStates.InProgress)) hasInProgress = false;
                    // Same rule for Done: MarkAsDone is hidden only when every message is already
                    // Done.
                    if ((message.ProcessingState == null) || ((MessageProcessingStates)message.ProcessingState != MessageProcessingStates.Done)) hasDone = false;
                    // cannotFileToHistoryEntry stays true only if every message has
                    // CanBeFiledToHistoryEntry true, and that is the case in which the entry is
                    // added.
                    if (message.CanBeFiledToHistoryEntry != true) cannotFileToHistoryEntry = false;
                }
                if (canModify == true)
                {
                    if (hasInProgress == false) options.Add(Localization.GetString("MarkAsInProgress"), async () =>
                    {
                        if (list != null) list.BeginUpdates();
                        try
                        {
                            await messages.MarkAsInProgress();
                        }
                        finally
                        {
                            if (list != null) list.EndUpdates();
                        }
                    });
                    if (hasDone == false) options.Add(Localization.GetString("MarkAsDone"), async () =>
                    {
                        if (list != null) list.BeginUpdates();
                        try
                        {
                            await messages.MarkAsDone();
                        }
                        finally
                        {
                            if (list != null) list.EndUpdates();
                        }
                    });
                    if (hasNotProcessing == false) options.Add(Localization.GetString("MarkAsNotProcessing") + "...", async () =>
                    {
                        if (list != null) list.BeginUpdates();
                        try
                        {
                            await messages.MarkAsNotProcessing();
                        }
                        finally
                        {
                            if (list != null) list.EndUpdates();
                        }
                    });
                    if (cannotFileToHistoryEntry == true) options.Add(Localization.GetString("Message.FileToHistoryEntry"), async () =>
                    {
                        if (list != null) list.BeginUpdates();
                        try
                        {
                            await messages.FileToHistoryEntries();
                        }
                        finally
                        {
                            if (list != null) list.EndUpdates();
                        }
                    });
                }
            }

            if (Features.AddAppointments) options.Add(Localization.GetString("NewAppointment") + "...", async () =>
            {
                // The messages are copied into a list of the linked-object interface expected by
                // Appointment.New; the same pattern follows for tasks.
                List<IAppointmentLinkedObject> linkedObjects = new List<IAppointmentLinkedObject>();
                foreach (var message in messages) linkedObjects.Add(message);
                await Appointment.New(linkedObjects);
            });
            if (Features.AddTasks) options.Add(Localization.GetString("NewTask") + "...", async () =>
            {
                List<ITaskLinkedObject> linkedObjects = new List<ITaskLinkedObject>();
                foreach (var message in messages) linkedObjects.Add(message);
                await Complete.Task.New(linkedObjects);
            });

            if (Features.MoveMessages)
            {
                bool canMove = true;
                foreach (var message in messages)
                {
                    if (message.CanMove != true)
                    {
                        canMove = false;
                        break;
                    }
                }
                // Move is offered only if every message has CanMove true. It calls the
                // parameterless overload, so the picker has no anchor view.
                if (canMove == true) options.Add(Localization.GetString("Move") + "...", async () =>
                {
                    if (list != null) list.BeginUpdates();
                    try
                    {
                        await Move(messages);
                    }
                    finally
                    {
                        if (list != null) list.EndUpdates();
                    }
                });
            }

            return options;
        }
    }
}
