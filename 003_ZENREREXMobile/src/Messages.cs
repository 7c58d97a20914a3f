using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile
{
    /// <summary>
    /// Represents a list of messages.
    /// </summary>
    public class Messages : List<MessageBase>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Messages"/> class.
        /// </summary>
        public Messages() : base()
        {
        }

        #region Perform actions on server

        /// <summary>
        /// Performs 'Mark as read' request for all contained messages 
        /// and refreshes the affected messages and categories.
        /// </summary>
        /// <returns>Flag, indicating of the operation was sucessfully completed.</returns>
        /// <remarks>
        /// The list must contain some message, or false will be immediately returned.
        /// All messages will be checked if they are already read;
        /// if so, the method will stop immediately and return false.
        /// </remarks>
        public async System.Threading.Tasks.Task<bool> MarkAsRead()
        {
            // Returns false for an empty list, before any request is sent or any view is
            // refreshed.
            if (base.Count == 0)
                return false;

            #region Check if there are any items to mark as read
            
            // Only messages with a Guid go into the request. Messages without one are still
            // flagged as read locally once the server answers Ok.
            var items = new List<Guid>();
            var allRead = true;

            foreach (var item in this)
            {
                if (item.Guid != null)
                    items.Add(item.Guid.Value);
                
                // A Read value of null counts as unread, so such a message alone is enough to send
                // the request.
                if(item.Read != true)
                    allRead = false;
            }

            if (allRead)
                return false;

            #endregion

            // On a failed response nothing is changed locally and no refresh is raised. The caller
            // only gets false.
            var response = await 
                Client.PostOrGetAsync<MessagesActionsResponse>(new MessagesActionsRequest()
                {
                    Kind = MessagesActionsRequestKinds.MarkAsRead,
                    Guids = items,

                });

            if (response.Ok)
            {
                foreach (var msg in this)
                {
                    // The local flag is set before the refresh is raised, so handlers see the new
                    // state.
                    msg.Read = true;

                    //update icon hash
                    if (response.MessagesIconHashes != null)
                        if (response.MessagesIconHashes.ContainsKey(msg.Guid ?? Guid.Empty))
                            msg.IconHash = response.MessagesIconHashes[msg.Guid ?? Guid.Empty];

                    //refresh message
                    if (msg.Guid != null)
                        await 
                            Refreshs.InvokeMessageMarkedAsRead(msg.Guid.Value);
                }

                // Only the categories the server reports as recounted are refreshed. An empty or
                // null list refreshes none.
                if (response.RecountedCategories != null && response.RecountedCategories.Count > 0)
                {
                    foreach (var cat in response.RecountedCategories)
                        await
                            Refreshs.InvokeRecountMessagesCategory(cat);
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Performs 'Mark as unread' request for all contained messages 
        /// and refreshes the affected messages and categories.
        /// </summary>
        /// <returns>Flag, indicating of the operation was sucessfully completed.</returns>
        /// <remarks>
        /// The list must contain some message, or false will be immediately returned.
        /// All messages will be checked if they are already unread;
        /// if so, the method will stop immediately and return false.
        /// </remarks>
        public async System.Threading.Tasks.Task<bool> MarkAsUnread()
        {
            if (base.Count == 0)
                return false;

            #region Check if there are any items to mark as unread
            
            var items = new List<Guid>();
            var allUnread = true;

            foreach (var item in this)
            {
                if (item.Guid != null)
                    items.Add(item.Guid.Value); 
                
                // Only an explicit true counts as read. Null is treated as already unread, so a
                // list of read-null messages returns false without a request.
                if(item.Read == true)
                    allUnread = false;
            }

            if (allUnread)
                return false;

            #endregion

            var response = await 
                Client.PostOrGetAsync<MessagesActionsResponse>(new MessagesActionsRequest()
                {
                    Kind = MessagesActionsRequestKinds.MarkAsUnread,
                    Guids = items,

                });

            if (response.Ok)
            {
                foreach (var msg in this)
                {
                    // The flag is set before the refresh is raised, so handlers see the unread
                    // state.
                    msg.Read = false;

                    //update icon hash
                    if (response.MessagesIconHashes != null)
                        if (response.MessagesIconHashes.ContainsKey(msg.Guid ?? Guid.Empty))
                            msg.IconHash = response.MessagesIconHashes[msg.Guid ?? Guid.Empty];

                    if (msg.Guid != null)
                        await
                            Refreshs.InvokeMessageMarkedAsUnread(msg.Guid.Value);
                }

                // Counters are refreshed only for the categories the server names.
                if (response.RecountedCategories != null && response.RecountedCategories.Count > 0)
                {
                    foreach (var cat in response.RecountedCategories)
                        await
                            Refreshs.InvokeRecountMessagesCategory(cat);
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Performs 'Mark as in progress' request for all contained messages 
        /// and refreshes the affected messages and categories.
        /// </summary>
        /// <returns>Flag, indicating of the operation was sucessfully completed.</returns>
        /// <remarks>
        /// The list must contain some message, or false will be immediately returned.
        /// All messages will be checked if they are already in progress;
        /// if so, the method will stop immediately and return false.
        /// </remarks>
        public async System.Threading.Tasks.Task<bool> MarkAsInProgress()
        {
            const string NOTES_DIALOG_TITLE = "Message.InputProcessingNotes";

            if (base.Count == 0)
                return false;

            #region Check if there are any items to mark as in progress
            
            var allInProgress = true;

            foreach (var item in this)
            {
                // A null ProcessingState counts as not in progress, so such a message means the
                // request is sent.
                if (item.ProcessingState != null)
                    if (item.ProcessingState.Value == MessageProcessingStates.InProgress)
                        continue;

                allInProgress = false;
            }

            if (allInProgress)
                return false;

            #endregion

            // The notes prompt is shown only when exactly one message is selected. Several
            // messages are marked with no notes.
            if (base.Count == 1)
            {
                // If the dialog is cancelled, the method returns false and sends no request.
                var notes = await InputDialog.Show(Localization.GetString((System.Reflection.Assembly)null, NOTES_DIALOG_TITLE), "");

                if (notes.DialogResult == InputDialog.DialogResult.OK)
                    return await DoMarkAsInProgress(notes.Text);
                else
                    return false; 
            }
            else
                return await DoMarkAsInProgress(null);
        }

        /// <summary>
        /// Performs 'Mark as in progress' request for all contained messages 
        /// and refreshes the affected messages and categories.
        /// </summary>
        /// <param name="notes">
        /// Notes to be linked to the request.
        /// </param>
        private async System.Threading.Tasks.Task<bool> DoMarkAsInProgress(string notes)
        {
            #region Repeat variables getting, as they may have been changed before user input

            // The Guids are collected only after the notes dialog, because the list may have
            // changed while it was open.
            var items = new List<Guid>();

            foreach (var msg in this)
            {
                if (msg.Guid != null)
                    items.Add(msg.Guid.Value);
            }

            #endregion

            // Notes that are null, empty or only whitespace are sent as null rather than as text.
            // For example, "  " becomes null, while " a " is sent unchanged and untrimmed.
            var response = await
                Client.PostOrGetAsync<MessagesActionsResponse>(new MessagesActionsRequest()
                {
                    Kind = MessagesActionsRequestKinds.MarkAsInProgress,
                    Guids = items,
                    Text = ((notes != null) && (ZENREREX.Core.Text.Trim(notes).Length > 0)) ? notes : null

                });

            if (response.Ok)
            {
                foreach (var msg in this)
                {
                    // The state is set locally before the refresh, so the refreshed view shows In
                    // progress.
                    msg.ProcessingState = MessageProcessingStates.InProgress;

                    if (msg.Guid != null)
                    {
                        // The message is refreshed first and then added to the special processing
                        // category. Messages without a Guid are neither refreshed nor added.
                        await
                            Refreshs.InvokeRefreshMessage(msg.Guid.Value);

                        //add message to processing messages category
                        await
                            Refreshs.InvokeAddMessageToCategory(msg, Client.MessagesSpecialCategoryProcessing);
                    }
                }

                if (response.RecountedCategories != null && response.RecountedCategories.Count > 0)
                {
                    foreach (var cat in response.RecountedCategories)
                    {
                        await
                            Refreshs.InvokeRecountMessagesCategory(cat);
                    }
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Performs 'Mark as done' request for all contained messages 
        /// and refreshes the affected messages and categories.
        /// </summary>
        /// <returns>Flag, indicating of the operation was sucessfully completed.</returns>
        /// <remarks>
        /// The list must contain some message, or false will be immediately returned.
        /// All messages will be checked if they are already in done state;
        /// if so, the method will stop immediately and return false.
        /// </remarks>
        public async System.Threading.Tasks.Task<bool> MarkAsDone()
        {
            if (base.Count == 0)
                return false;

            #region Check if there are any items to mark as done
            
            var items = new List<Guid>();
            var allDone = true;

            foreach (var item in this)
            {
                if (item.Guid != null)
                    items.Add(item.Guid.Value);

                // A null ProcessingState counts as not done, so such a message causes the request
                // to be sent.
                if(item.ProcessingState != null)
                    if (item.ProcessingState.Value == MessageProcessingStates.Done)
                        continue;

                allDone = false;
            }

            if (allDone)
                return false;

            #endregion

            var response = await
                Client.PostOrGetAsync<MessagesActionsResponse>(new MessagesActionsRequest()
                {
                    Kind = MessagesActionsRequestKinds.MarkAsDone,
                    Guids = items,

                });

            if (response.Ok)
            {
                foreach (var msg in this)
                {
                    // Done leaves the processing category, mirroring the add made by
                    // DoMarkAsInProgress.
                    msg.ProcessingState = MessageProcessingStates.Done;

                    if (msg.Guid != null)
                    {
                        await
                            Refreshs.InvokeRefreshMessage(msg.Guid.Value);

                        //remove message from processing messages category
                        await
                            Refreshs.InvokeRemoveMessageFromCategory(msg.Guid.Value, Client.MessagesSpecialCategoryProcessing);
                    }
                }

                if (response.RecountedCategories != null && response.RecountedCategories.Count > 0)
                {
                    foreach (var cat in response.RecountedCategories)
                    {
                        await
                            Refreshs.InvokeRecountMessagesCategory(cat);
                    }
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Performs 'Mark as not processing' request for all contained messages 
        /// and refreshes the affected messages and categories.
        /// </summary>
        /// <returns>Flag, indicating of the operation was sucessfully completed.</returns>
        /// <remarks>
        /// The list must contain some message, or false will be immediately returned.
        /// All messages will be checked if they are not in processing state;
        /// if so, the method will stop immediately and return false.
        /// </remarks>
        public async System.Threading.Tasks.Task<bool> MarkAsNotProcessing()
        {
            // The two keys are picked by the number of collected Guids, not by the list size.
            const string SURE_DIALOG_TITLE_MSG_SINGLE = "Message.ConfirmMarkAsNotProcessing";
            const string SURE_DIALOG_TITLE_MSG_MULTIPLE = "Messages.ConfirmMarkAsNotProcessing";

            if (base.Count == 0)
                return false;

            #region Check if there are any items
            
            var items = new List<Guid>();
            var noItems = true;

            foreach (var item in this)
            {
                if (item.Guid != null)
                    items.Add(item.Guid.Value);

                // The request is sent if at least one message has any processing state, whether In
                // progress or Done. If every state is null, false is returned before the dialog.
                if(item.ProcessingState != null)
                    noItems = false;
            }

            if (noItems)
                return false;

            #endregion

            #region Sure?

            // Anything but Yes cancels the action without a request. The singular text is used
            // when exactly one Guid was collected, so two messages with only one Guid still get
            // the singular prompt.
            if ((await MessageDialog.Show(
                (items.Count == 1) ? 
                    Localization.GetString((System.Reflection.Assembly)null, SURE_DIALOG_TITLE_MSG_SINGLE) : 
                    Localization.GetString((System.Reflection.Assembly)null, SURE_DIALOG_TITLE_MSG_MULTIPLE),
                    MessageDialog.DialogButtons.YesNo)) != MessageDialog.DialogResult.Yes)
                return false;

            #endregion

            var response = await
                Client.PostOrGetAsync<MessagesActionsResponse>(new MessagesActionsRequest()
                {
                    Kind = MessagesActionsRequestKinds.MarkAsNotProcessing,
                    Guids = items,

                });

            if (response.Ok)
            {
                foreach (var msg in this)
                {
                    // Null is the not-processing state. Clearing it also removes the message from
                    // the processing category below.
                    msg.ProcessingState = null;

                    if (msg.Guid != null)
                    {
                        await
                            Refreshs.InvokeRefreshMessage(msg.Guid.Value);

                        //remove message from processing messages category
                        await
                            Refreshs.InvokeRemoveMessageFromCategory(msg.Guid.Value, Client.MessagesSpecialCategoryProcessing);
                    }
                }

                if (response.RecountedCategories != null && response.RecountedCategories.Count > 0)
                {
                    foreach (var cat in response.RecountedCategories)
                    {
                        await
                            Refreshs.InvokeRecountMessagesCategory(cat);
                    }
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Performs 'Mark as trusted' request for all contained messages 
        /// and refreshes the affected messages.
        /// </summary>
        /// <returns>Flag, indicating of the operation was sucessfully completed.</returns>
        /// <remarks>
        /// The list must contain some message, or false will be immediately returned.
        /// All messages will be checked if they are already trusted;
        /// if so, the method will stop immediately and return false.
        /// </remarks>
        public async System.Threading.Tasks.Task<bool> MarkAsTrusted()
        {
            if (base.Count == 0)
                return false;

            #region Check if there are any items to mark as trusted
            
            var items = new List<Guid>();
            var allTrusted = true;

            foreach (var item in this)
            {
                if (item.Guid != null)
                    items.Add(item.Guid.Value);

                // Null counts as not trusted, so it triggers the request.
                if(item.Trusted != true)
                    allTrusted = false;
            }

            if (allTrusted)
                return false;

            #endregion

            var response = await
                Client.PostOrGetAsync<MessagesActionsResponse>(new MessagesActionsRequest()
                {
                    Kind = MessagesActionsRequestKinds.MarkAsTrusted,
                    Guids = items,

                });

            // Trust changes refresh only the messages themselves. No category counters are
            // recounted here.
            if (response.Ok)
            {
                foreach (var msg in this)
                {
                    msg.Trusted = true;

                    if (msg.Guid != null)
                    {
                        await
                            Refreshs.InvokeRefreshMessage(msg.Guid.Value);
                    }
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Performs 'Mark as not trusted' request for all contained messages 
        /// and refreshes the affected messages.
        /// </summary>
        /// <returns>Flag, indicating of the operation was sucessfully completed.</returns>
        /// <remarks>
        /// The list must contain some message, or false will be immediately returned.
        /// All messages will be checked if they are already untrusted;
        /// if so, the method will stop immediately and return false.
        /// </remarks>
        public async System.Threading.Tasks.Task<bool> MarkAsNotTrusted()
        {
            if (base.Count == 0)
                return false;

            #region Check if there are any items to mark as not trusted
            
            var items = new List<Guid>();
            var allTrusted = true;

            foreach (var item in this)
            {
                if (item.Guid != null)
                    items.Add(item.Guid.Value);

                // Despite the variable name, the flag stays true only while no message is
                // explicitly trusted. One trusted message causes the request to be sent.
                if(item.Trusted == true)
                    allTrusted = false;
            }

            if (allTrusted)
                return false;

            #endregion

            var response = await
                Client.PostOrGetAsync<MessagesActionsResponse>(new MessagesActionsRequest()
                {
                    Kind = MessagesActionsRequestKinds.MarkAsNotTrusted,
                    Guids = items,

                });

            if (response.Ok)
            {
                foreach (var msg in this)
                {
                    msg.Trusted = false;

                    if (msg.Guid != null)
                    {
                        await
                            Refreshs.InvokeRefreshMessage(msg.Guid.Value);
                    }
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Performs 'Move' request for contained messages to the specified message category 
        /// and refreshes the affected categories.
        /// </summary>
        /// <param name="category">
        /// The target message category.
        /// </param>
        /// <returns>Flag, indicating of the operation was sucessfully completed.</returns>
        /// <remarks>
        /// The list must contain some message, or false will be immediately returned.
        /// </remarks>
        public async System.Threading.Tasks.Task<bool> Move(Guid category)
        {
            // Move has no "already there" check. The request is sent even if every message is
            // already in the target category.
            if (base.Count == 0)
                return false;

            #region Check if there are any items to move

            var items = new List<Guid>();

            foreach (var item in this)
            {
                if (item.Guid != null)
                    items.Add(item.Guid.Value);
            }

            #endregion

            var response = await
                Client.PostOrGetAsync<MessagesActionsResponse>(new MessagesActionsRequest()
                {
                    Kind = MessagesActionsRequestKinds.Move,
                    Guids = items,
                    Parent = category

                });

            if (response.Ok)
            {
                foreach (var msg in this)
                {
                    // The old category is captured before it is overwritten, because the removal
                    // below must target the category the message came from. A null category is
                    // removed from Guid.Empty.
                    var oldCategory = msg.CategoryGuid ?? Guid.Empty;

                    msg.CategoryGuid = category;

                    // Messages are only removed from their old category. Adding them to the target
                    // is left to the recount of the reported categories.
                    if(msg.Guid != null)
                        await
                            Refreshs.InvokeRemoveMessageFromCategory(msg.Guid.Value, oldCategory);
                }

                if (response.RecountedCategories != null && response.RecountedCategories.Count > 0)
                {
                    foreach (var cat in response.RecountedCategories)
                    {
                        await
                            Refreshs.InvokeRecountMessagesCategory(cat);
                    }
                }

                return true;
            }
            else
            {
                // Only Move and Delete show the server's reason on failure. A null reason fails
                // silently.
                if (response.Reason != null)
                    await
                        MessageDialog.Show(response.Reason);
                
                return false;
            }
        }

        /// <summary>
        /// Performs 'Delete' request for contained messages and refreshes the affected categories.
        /// </summary>
        /// <returns>
        /// Flag, indicating of the operation was sucessfully completed.
        /// </returns>
        /// <remarks>
        /// The list must contain some message, or false will be immediately returned.
        /// After server call, the UI will be updated:
        /// 1) already deleted messsages will be removed from all categories.
        /// 2) remaining messages will be moved to 'deleted' category
        /// </remarks>
        public async System.Threading.Tasks.Task<bool> Delete()
        {
            const string SURE_DIALOG_TITLE = "DeleteMessage";
            const string SURE_DIALOG_TITLE_MULTIPLE = "DeleteMessages";
            const string CONFIRM_DIALOG_TEXT = "ConfirmDeleteMessage";
            const string CONFIRM_DIALOG_TEXT_MULTIPLE = "ConfirmDeleteMessages";

            // Returns false for an empty list with no dialog.
            if (base.Count == 0)
                return false;

            //divide items into moving and deleting
            var movingItems = new List<MessageBase>();
            var deletingItems = new List<MessageBase>();

            foreach (var msg in this)
            {
                // Messages without a Guid go into neither list, so they are neither moved nor
                // deleted. They also do not affect the confirmation.
                if (msg.Guid != null)
                {
                    var cat = msg.CategoryGuid ?? Guid.Empty;

                    // A message with no category, or one already in the Deleted category, is
                    // removed for good. Any other message is only moved to Deleted. For example,
                    // one inbox message and one deleted message give one move and one delete
                    // request.
                    if ((cat == Guid.Empty) || (cat == Client.MessagesSpecialCategoryDeleted))
                        deletingItems.Add(msg);
                    else
                        movingItems.Add(msg);
                }
            }

            //are there any messages to delete finally?
            if (deletingItems.Count > 0)
            {
                // Confirmation is asked only when something will be removed for good. Pure moves
                // to Deleted happen without a prompt. The singular wording is chosen when the
                // whole list has one entry.
                var sure = await
                    MessageDialog.Show(
                    (base.Count == 1) ?
                        Localization.GetString((System.Reflection.Assembly)null, SURE_DIALOG_TITLE) :
                        Localization.GetString((System.Reflection.Assembly)null, SURE_DIALOG_TITLE_MULTIPLE),
                    (base.Count == 1) ?
                        Localization.GetString((System.Reflection.Assembly)null, CONFIRM_DIALOG_TEXT) :
                        Localization.GetString((System.Reflection.Assembly)null, CONFIRM_DIALOG_TEXT_MULTIPLE),
                    MessageDialog.DialogButtons.YesNo);

                // A cancel here stops both parts, so no message is moved either.
                if (sure != MessageDialog.DialogResult.Yes)
                    return false;   //user's cancel
            }

            // The two requests are independent. A failed move does not stop the delete, and the
            // result is false if either request fails.
            var result = true;

            //issue a request for moving
            if (movingItems.Count > 0)
            {
                var itemsMovingGuids = new List<Guid>();

                // Only messages with a Guid were put in movingItems, so Guid.Empty is never
                // actually sent here.
                foreach (var msg in movingItems)
                    itemsMovingGuids.Add(msg.Guid ?? Guid.Empty);

                var response = await 
                    Client.PostOrGetAsync<MessagesActionsResponse>(new MessagesActionsRequest()
                    {
                        Kind = MessagesActionsRequestKinds.Move,
                        Guids = itemsMovingGuids,
                        Parent = Client.MessagesSpecialCategoryDeleted
                            //just move them to another category
                    });

                if (response.Ok)
                {
                    foreach (var msg in movingItems)
                    {
                        // The source category is read before CategoryGuid is overwritten, so the
                        // removal targets where the message was shown.
                        var cat = msg.CategoryGuid ?? Guid.Empty;

                        msg.CategoryGuid = Client.MessagesSpecialCategoryDeleted;

                        await
                            Refreshs.InvokeRemoveMessageFromCategory(msg.Guid ?? Guid.Empty, cat);
                    }

                    if (response.RecountedCategories != null && response.RecountedCategories.Count > 0)
                    {
                        foreach (var cat in response.RecountedCategories)
                        {
                            await
                                Refreshs.InvokeRecountMessagesCategory(cat);
                        }
                    }
                }
                else
                {
                    if (response.Reason != null)
                        await
                            MessageDialog.Show(response.Reason);

                    // A failed move is not retried and leaves those messages unchanged locally.
                    // The delete step below still runs.
                    result = false;   //error
                }

                //prevent huge memory blocks
                response = null;
            }
            
            //and now the messages that will be deleted
            if (deletingItems.Count > 0)
            {
                var itemsDeletingGuids = new List<Guid>();

                foreach (var msg in deletingItems)
                    itemsDeletingGuids.Add(msg.Guid ?? Guid.Empty);

                // Deletion runs after the move, so its recount comes last and the final counters
                // reflect both requests.
                var response = await
                    Client.PostOrGetAsync<MessagesActionsResponse>(new MessagesActionsRequest()
                    {
                        Kind = MessagesActionsRequestKinds.Delete,
                        Guids = itemsDeletingGuids,
                    });

                if (response.Ok)
                {
                    foreach (var msg in deletingItems)
                    {
                        // Deleted messages are removed from the views entirely rather than from a
                        // single category.
                        await
                            Refreshs.InvokeRemoveMessage(msg.Guid ?? Guid.Empty);
                    }

                    if (response.RecountedCategories != null && response.RecountedCategories.Count > 0)
                    {
                        foreach (var cat in response.RecountedCategories)
                        {
                            await
                                Refreshs.InvokeRecountMessagesCategory(cat);
                        }
                    }
                }
                else
                {
                    // Unlike a failed move, a failed delete shows no reason to the user.
                    result = false;   //error
                }
            }

            return result;
        }

        /// <summary>
        /// Performs 'Approve' request for all contained messages 
        /// and refreshes the 'Approve' category.
        /// </summary>
        /// <returns>Flag, indicating of the operation was sucessfully completed.</returns>
        /// <remarks>
        /// The list must contain some message, or false will be immediately returned.
        /// Unlike other perform actions, this one removes the messages from the 'Approve' category.
        /// </remarks>
        public async System.Threading.Tasks.Task<bool> Approve()
        {
            // There is no check for messages that cannot be approved. The request is always sent
            // for a non-empty list.
            if (base.Count == 0)
                return false;

            #region Check if there are any items to approve
            
            var items = new List<Guid>();

            foreach (var item in this)
            {
                if (item.Guid != null)
                    items.Add(item.Guid.Value);
            }

            #endregion

            var response = await
                Client.PostOrGetAsync<MessagesActionsResponse>(new MessagesActionsRequest()
                {
                    Kind = MessagesActionsRequestKinds.Approve,
                    Guids = items,

                });

            if (response.Ok)
            {
                foreach (var msg in this)
                {
                    // Approved messages can no longer be approved, and they are removed from the
                    // special Approve category.
                    msg.CanApprove = false;

                    if(msg.Guid != null)
                        await
                            Refreshs.InvokeRemoveMessageFromCategory(msg.Guid.Value, Client.MessagesSpecialCategoryApprove);
                }

                // Only the Approve category is recounted here. Any categories the server reports
                // in RecountedCategories are ignored.
                await
                    Refreshs.InvokeRecountMessagesCategory(Client.MessagesSpecialCategoryApprove);

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Performs 'File to ItemHistoryEntries' request for all contained messages 
        /// and refreshes the affected messages and categories.
        /// </summary>
        /// <returns>Flag, indicating of the operation was sucessfully completed.</returns>
        /// <remarks>
        /// The list must contain some message, or false will be immediately returned.
        /// </remarks>
        public async System.Threading.Tasks.Task<bool> FileToHistoryEntries()
        {
            // There is no check for messages already filed. The request is sent for any non-empty
            // list.
            if (base.Count == 0)
                return false;

            #region Check if there are any items to file
            
            var items = new List<Guid>();

            foreach (var item in this)
            {
                if (item.Guid != null)
                    items.Add(item.Guid.Value);
            }

            #endregion

            var response = await
                Client.PostOrGetAsync<MessagesActionsResponse>(new MessagesActionsRequest()
                {
                    Kind = MessagesActionsRequestKinds.FileToHistoryEntries,
                    Guids = items,

                });

            if (response.Ok)
            {
                foreach (var msg in this)
                {
                    // Filing clears the ability to file again, so the refreshed message no longer
                    // offers the action.
                    msg.CanBeFiledToHistoryEntry = false;

                    if(msg.Guid != null)
                        await
                            Refreshs.InvokeRefreshMessage(msg.Guid.Value);
                }

                if (response.RecountedCategories != null && response.RecountedCategories.Count > 0)
                {
                    foreach (var cat in response.RecountedCategories)
                    {
                        await
                            Refreshs.InvokeRecountMessagesCategory(cat);
                    }
                }

                return true;
            }
            else
                return false;
        }
        #endregion
    }
}
