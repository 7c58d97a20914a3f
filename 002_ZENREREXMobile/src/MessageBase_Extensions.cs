/*
 * Extension methods on a single MessageBase that open the compose, print, move and contact-picker
 * flows, plus GetOptions, which builds the action menu for one message. Most actions open an
 * EditEmailContainer modally in a given mode. The exceptions are task replies, which go to a short
 * message; printing, which downloads the message first; and contact assignment, which sends a
 * server request from a picker's selection event. GetOptions adds one entry per action that
 * feature switches, server build and the message's own permission flags allow. Each entry's
 * delegate calls back into one of these methods. The Move overloads wrap the message in a one-item
 * Messages collection so the bulk code in Messages_Extensions does the work.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Print;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using ZENREREX.Mobile.Server;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;
using ServiceStack;

namespace ZENREREX.Mobile
{
    public static class MessageBase_Extensions
    {
        /// <summary>
        /// Opens the email editor modally in ReSend mode, seeded with this message.
        /// </summary>
        public static async System.Threading.Tasks.Task ReSend(this MessageBase message)
        {
            var editEmailContainer = new EditEmailContainer(message, EditEmailContainer.Kinds.ReSend);
            await editEmailContainer.ShowModal();
        }

        public static async System.Threading.Tasks.Task Reply(this MessageBase message)
        {
            // Task messages are not answered by email: the reply goes as a short message to
            // whoever sent the task, so the sender has to be looked up first.
            if (message.Kind == MessageKinds.Task)
            {
                // Synchronous server call that returns the task's message and its annotated
                // messages; only the returned Message's From is used below.
                var replyResponse = Client.Get(new MessagesRequest() { Kind = MessagesRequestKinds.GetMessageAndAnnotatedMessagesFromTask, Guid = message.Guid });
                // If the server returns no message or no sender, the method ends silently without
                // opening any UI.
                if ((replyResponse.Message != null) && (replyResponse.Message.From != null))
                {
                    // Builds a minimal user carrying only the sender's Guid and Name; that is all
                    // NewShortMessage gets as a recipient.
                    var user = new UserBase { Guid = replyResponse.Message.From.Guid, Name = replyResponse.Message.From.Name };
                    await Global.NewShortMessage(user, message);
                }
            }
            else
            {
                // Every non-task kind opens the email editor in Reply mode, the same as
                // ReplyByEmail.
                var editEmailContainer = new EditEmailContainer(message, EditEmailContainer.Kinds.Reply);
                await editEmailContainer.ShowModal();
            }
        }

        /// <summary>
        /// Forces an email reply, even for a task message, which Reply would send as a short
        /// message instead.
        /// </summary>
        public static async System.Threading.Tasks.Task ReplyByEmail(this MessageBase message)
        {
            var editEmailContainer = new EditEmailContainer(message, EditEmailContainer.Kinds.Reply);
            await editEmailContainer.ShowModal();
        }

        public static async System.Threading.Tasks.Task ReplyToAll(this MessageBase message)
        {
            // A null CanReplyToAll counts as false, so the editor opens only when the flag is
            // explicitly true.
            if (message.CanReplyToAll != true) return;
            var editEmailContainer = new EditEmailContainer(message, EditEmailContainer.Kinds.ReplyToAll);
            await editEmailContainer.ShowModal();
        }

        public static async System.Threading.Tasks.Task ReplyWithAttachments(this MessageBase message)
        {
            var editEmailContainer = new EditEmailContainer(message, EditEmailContainer.Kinds.ReplyWithAttachments);
            await editEmailContainer.ShowModal();
        }

        public static async System.Threading.Tasks.Task Forward(this MessageBase message)
        {
            var editEmailContainer = new EditEmailContainer(message, EditEmailContainer.Kinds.Forward);
            await editEmailContainer.ShowModal();
        }

        public static async System.Threading.Tasks.Task PrintPreview(this MessageBase message)
        {
            // API level 19 is where Android's PrintManager becomes available. Older devices skip
            // printing and hand the message to Global.ShowISavable instead.
            if ((int)Build.VERSION.SdkInt >= 19)
            {
                PrintManager printManager = (PrintManager)MainActivity.Instance.GetSystemService(Context.PrintService);
                // A fresh Guid gives each print job its own temp file, so repeated prints never
                // collide on a name.
                string tempFileName = IO.TempDirectory + Guid.NewGuid().ToString() + ".tmp";
                // The using block disposes the progress dialog once the download and the print
                // call finish, whether or not the download succeeded.
                using (var progress = new ProgressDialog(MainActivity.Instance))
                {
                    progress.Title = Localization.GetString("Print");
                    progress.Message = Localization.GetString("Print.Preparing");
                    progress.Indeterminate = true;
                    progress.Show();
                    // The progress dialog goes into the download call. If the download reports
                    // failure, nothing is sent to the print system.
                    if (await Network.DownloadFileAsync(((ISavable)message).Url, tempFileName, true, progress))
                    {
                        string jobName = "ZENREREX " + message.Guid.ToString();
                        // The downloaded file is handed to the print framework as a PDF. The job
                        // name includes the message Guid, so jobs for different messages can be
                        // told apart.
                        PdfPrintDocumentAdapter printDocumentAdapter = new PdfPrintDocumentAdapter(tempFileName);
                        printManager.Print(jobName, printDocumentAdapter, null);
                    }
                }
            }
            else await Global.ShowISavable(message);
        }

        /// <summary>
        /// The three Move overloads wrap the message in a one-element Messages list and reuse the
        /// bulk move. They differ only in the anchor the picker is shown for.
        /// </summary>
        public static async System.Threading.Tasks.Task Move(this MessageBase message)
        {
            Messages messages = new Messages();
            messages.Add(message);
            await messages.Move();
        }

        public static async System.Threading.Tasks.Task Move(this MessageBase message, IElement showForElement)
        {
            Messages messages = new Messages();
            messages.Add(message);
            await messages.Move(showForElement);
        }

        public static async System.Threading.Tasks.Task Move(this MessageBase message, View showForView)
        {
            Messages messages = new Messages();
            messages.Add(message);
            await messages.Move(showForView);
        }

        /// <summary>
        /// Entries are added in a fixed order, and each one appears only when its gate passes.
        /// element and list may be null: they only choose the Move anchor, the reload after
        /// MarkAsTrusted and the AddAnnotation entry.
        /// </summary>
        public static Options GetOptions(this MessageBase message, MessageElement element, MessageGroupedList list, bool includeMove, bool includeDelete, bool includeAddAnnotation)
        {
            var options = new Options();

            // Accept/decline entries exist only for the Message subtype, only for calendar
            // messages, only on server build 158 or later, and only when CanAcceptOrDecline is
            // true.
            if (message is Message)
            {
                if ((((Message)message).IsCalendarMessage == true) && (Client.ServerBuild >= 158))
                {
                    var calendarMessage = (Message)message;
                    if (calendarMessage.CanAcceptOrDecline == true)
                    {
                        // Each of the three responses is offered unless it is already the current
                        // state. With no state all three appear; with Accepted, only
                        // AcceptConditionally and Decline appear.
                        if ((calendarMessage.ParticipantState == null) || ((AppointmentParticipantStates)calendarMessage.ParticipantState != AppointmentParticipantStates.Accepted)) options.Add(Localization.GetString("Appointment.Accept"), async () =>
                        {
                            await calendarMessage.ChangeParticipantState(AppointmentParticipantStates.Accepted);
                        });
                        if ((calendarMessage.ParticipantState == null) || ((AppointmentParticipantStates)calendarMessage.ParticipantState != AppointmentParticipantStates.AcceptedConditionally)) options.Add(Localization.GetString("Appointment.AcceptConditionally"), async () =>
                        {
                            await calendarMessage.ChangeParticipantState(AppointmentParticipantStates.AcceptedConditionally);
                        });
                        if ((calendarMessage.ParticipantState == null) || ((AppointmentParticipantStates)calendarMessage.ParticipantState != AppointmentParticipantStates.Declined)) options.Add(Localization.GetString("Appointment.Decline"), async () =>
                        {
                            await calendarMessage.ChangeParticipantState(AppointmentParticipantStates.Declined);
                        });
                    }
                }
            }

            if (Features.ApproveMessages)
            {
                if (message.CanApprove == true) options.Add(Localization.GetString("Approve"), async () =>
                {
                    await message.Approve();
                });
            }

            if (Features.MarkMessagesAsTrusted)
            {
                // Shown while Trusted is false or null.
                if (message.Trusted != true) options.Add(Localization.GetString("MarkAsTrusted"), async () =>
                {
                    var marked = await message.MarkAsTrusted();
                    // The list is reloaded only when MarkAsTrusted returns true and a list was
                    // supplied.
                    if ((marked == true) && (list != null)) await list.ReloadElements(false, true);
                });
            }

            // Exactly one of MarkAsUnread or MarkAsRead is offered, depending on whether Read is
            // true.
            if (message.Read == true) options.Add(Localization.GetString("MarkAsUnread"), async () =>
            {
                await message.MarkAsUnread();
            });
            else options.Add(Localization.GetString("MarkAsRead"), async () =>
            {
                await message.MarkAsRead();
            });

            // ReSend needs an email message, the NewEmails feature, server build 148 or later, and
            // CanReSend true.
            if ((message.Kind == MessageKinds.Email) && (Features.NewEmails == true) && (Client.ServerBuild >= 148))
            {
                if (message.CanReSend == true) options.Add(Localization.GetString("ReSend") + "...", async () =>
                {
                    await message.ReSend();
                });
            }

            // Task messages always get Reply, which routes to a short message, whatever NewEmails
            // says. ReplyByEmail is added only when NewEmails is on.
            if ((message.Kind == MessageKinds.Task))
            {
                options.Add(Localization.GetString("Reply") + "...", async () =>
                {
                    await message.Reply();
                });
                if (Features.NewEmails == true)
                {
                    options.Add(Localization.GetString("ReplyByEmail") + "...", async () =>
                    {
                        await message.ReplyByEmail();
                    });
                }
            }
            else if (Features.NewEmails == true)
            {
                // For non-task messages every reply entry depends on NewEmails. ReplyToAll and
                // ReplyWithAttachments also need their own per-message flags.
                options.Add(Localization.GetString("Reply") + "...", async () =>
                {
                    await message.Reply();
                });
                if (message.CanReplyToAll == true)
                {
                    options.Add(Localization.GetString("ReplyToAll") + "...", async () =>
                    {
                        await message.ReplyToAll();
                    });
                }
                if (message.HasAttachments)
                {
                    options.Add(Localization.GetString("ReplyWithAttachments") + "...", async () =>
                    {
                        await message.ReplyWithAttachments();
                    });
                }
            }

            if (Features.NewEmails == true) options.Add(Localization.GetString("Forward") + "...", async () =>
            {
                await message.Forward();
            });

            if (Features.ModifyMessages)
            {
                // AddAnnotation needs a list, because its handler is the list's own
                // HandleAddAnnotationAction.
                if ((list != null) && (includeAddAnnotation == true)) options.Add(Localization.GetString("AddAnnotation") + "...", list.HandleAddAnnotationAction);

                if (Client.ServerBuild >= 137)
                {
                    // The three processing entries follow ProcessingState. With no state, only
                    // MarkAsInProgress appears; with InProgress, MarkAsDone and
                    // MarkAsNotProcessing appear; with any other state, only MarkAsNotProcessing
                    // appears.
                    if (message.ProcessingState == null) options.Add(Localization.GetString("MarkAsInProgress") + "...", async () =>
                    {
                        await message.MarkAsInProgress();
                    });
                    if ((message.ProcessingState != null) && ((MessageProcessingStates)message.ProcessingState == MessageProcessingStates.InProgress)) options.Add(Localization.GetString("MarkAsDone"), async () =>
                    {
                        await message.MarkAsDone();
                    });
                    if (message.ProcessingState != null) options.Add(Localization.GetString("MarkAsNotProcessing") + "...", async () =>
                    {
                        await message.MarkAsNotProcessing();
                    });

                    // A message that already has a contact can be assigned to an additional or a
                    // different contact. A message without one can only be assigned to a contact.
                    if (message.HasContact == true)
                    {
                        if (message.CanBeAssignedToAdditionalContact == true) options.Add(Localization.GetString("Message.AssignToAdditionalContact") + "...", async () =>
                        {
                            await message.AssignToAdditionalContact();
                        });
                        if (message.CanBeAssignedToOtherContact == true) options.Add(Localization.GetString("Message.AssignToOtherContact") + "...", async () =>
                        {
                            await message.AssignToOtherContact();
                        });
                    }
                    else
                    {
                        if (message.CanBeAssignedToContact == true) options.Add(Localization.GetString("Message.AssignToContact") + "...", async () =>
                        {
                            await message.AssignToContact();
                        });
                    }

                    if (message.CanBeFiledToHistoryEntry == true) options.Add(Localization.GetString("Message.FileToHistoryEntry"), async () =>
                    {
                        await message.FileToHistoryEntry();
                    });
                }
            }

            if (Features.AddReminders) options.Add(Localization.GetString("NewReminder") + "...", async () =>
            {
                await Reminder.New(message);
            });
            if (Features.AddAppointments) options.Add(Localization.GetString("NewAppointment") + "...", async () =>
            {
                await Appointment.New(message);
            });
            if (Features.AddTasks) options.Add(Localization.GetString("NewTask") + "...", async () =>
            {
                await Complete.Task.New(message);
            });
            if (Features.AddToProjects) options.Add(Localization.GetString("AssociateProject") + "...", async () =>
            {
                await Project.Add(message);
            });

            // Both labels run PrintPreview, which repeats the same SDK check and either prints or
            // opens the message.
            if (Features.PrintMessages)
            {
                if ((int)Build.VERSION.SdkInt >= 19) options.Add(Localization.GetString("Print") + "...", async () =>
                {
                    await message.PrintPreview();
                });
                else options.Add(Localization.GetString("OpenAsPdf") + "...", async () =>
                {
                    await message.PrintPreview();
                });
            }

            if (Features.MoveMessages)
            {
                if (includeMove == true)
                {
                    // The Move entry needs includeMove and CanMove true. Its anchor is picked in
                    // order: the element, then the list, then no anchor.
                    if (message.CanMove == true) options.Add(Localization.GetString("Move") + "...", async () =>
                    {
                        if (element != null) await message.Move(element);
                        else if (list != null) await message.Move(list);
                        else await message.Move();
                    });
                }
            }

            if (Features.DeleteMessages)
            {
                if (includeDelete == true)
                {
                    // Delete needs includeDelete and CanDelete true.
                    if (message.CanDelete == true) options.Add(Localization.GetString("Delete") + "...", async () =>
                    {
                        await message.Delete();
                    }, true);
                }
            }

            return options;
        }

        public static async System.Threading.Tasks.Task AssignToContact(this MessageBase message)
        {
            // Returns without any UI for a null message, a missing or empty Guid, or a
            // CanBeAssignedToContact that is not true.
            if ((message == null) || (message.Guid == null) || (message.Guid == Guid.Empty)) return;
            if (message.CanBeAssignedToContact != true) return;

            var container = new SelectContactOrContactPersonContainer();
            // The handler is attached before ShowModal, so a choice made inside the modal picker
            // triggers the request directly.
            container.ContactOrContactPersonSelected += new SelectContactOrContactPersonContainer.ContactOrContactPersonSelectedEventHandler(async (contactOrContactPerson) =>
            {
                // Assigns the selected contact or contact person with AssignAllMessagesToContact
                // set.
                var response = await Client.PostOrGetAsync(new MessagesActionsRequest() { Kind = MessagesActionsRequestKinds.AssignToContact, Parent = contactOrContactPerson.Guid, AssignAllMessagesToContact = true, Guids = new List<Guid>() { message.Guid.Value } });
                // The message is refreshed only when the server answers Ok.
                if (response.Ok == true) await Refreshs.InvokeRefreshMessage(message.Guid.Value);
            });
            await container.ShowModal();
        }

        public static async System.Threading.Tasks.Task AssignToAdditionalContact(this MessageBase message)
        {
            if ((message == null) || (message.Guid == null) || (message.Guid == Guid.Empty)) return;
            if (message.CanBeAssignedToAdditionalContact != true) return;

            var container = new SelectContactOrContactPersonContainer();
            container.ContactOrContactPersonSelected += new SelectContactOrContactPersonContainer.ContactOrContactPersonSelectedEventHandler(async (contactOrContactPerson) =>
            {
                // Sends only the single message Guid with the chosen contact as Parent. The
                // response is not inspected.
                var response = await Client.PostOrGetAsync(new MessagesActionsRequest() { Kind = MessagesActionsRequestKinds.AssignToAdditionalContact, Parent = contactOrContactPerson.Guid, Guids = new List<Guid>() { message.Guid.Value } });
            });
            await container.ShowModal();
        }

        public static async System.Threading.Tasks.Task AssignToOtherContact(this MessageBase message)
        {
            if ((message == null) || (message.Guid == null) || (message.Guid == Guid.Empty)) return;
            if (message.CanBeAssignedToOtherContact != true) return;

            var container = new SelectContactOrContactPersonContainer();
            container.ContactOrContactPersonSelected += new SelectContactOrContactPersonContainer.ContactOrContactPersonSelectedEventHandler(async (contactOrContactPerson) =>
            {
                var response = await Client.PostOrGetAsync(new MessagesActionsRequest() { Kind = MessagesActionsRequestKinds.AssignToOtherContact, Parent = contactOrContactPerson.Guid, Guids = new List<Guid>() { message.Guid.Value } });
                // As in AssignToContact, a refresh of the message follows only an Ok response.
                if (response.Ok == true) await Refreshs.InvokeRefreshMessage(message.Guid.Value);
            });
            await container.ShowModal();
        }
    }
}
