/*
 * Works on a set of documents as one batch: it hands them to an email handler, moves them to a
 * category or deletes them after the user confirms. Move and Delete first gather the Guids that
 * are set and post one DocumentsActionsRequest. Only when the response is Ok do they change local
 * state and raise a refresh call for each document. Both return false when the list is empty or
 * the action does not go through.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZENREREX.Mobile
{
    public class Documents : List<DocumentBase>
    {
        public Documents()
        {
        }

        public delegate Task SendDocumentsByEmailEventHandler(Documents documents);

        /// <summary>
        /// Static, so one subscriber list serves every Documents instance; SendByEmail does nothing
        /// when no handler is attached.
        /// </summary>
        public static event SendDocumentsByEmailEventHandler SendDocumentsByEmail;
        public async Task SendByEmail()
        {
            if (SendDocumentsByEmail is { })
                await SendDocumentsByEmail(this);
        }

        /// <summary>
        /// Returns false at once for an empty list. A document without a Guid is left out of the
        /// request but still gets its CategoryGuid changed locally on success.
        /// </summary>
        public async Task<bool> Move(Guid category)
        {
            if (Count == 0)
                return false;

            var guids = new List<Guid>();
            foreach (var document in this.ToArray())
            {
                if (document.Guid != null)
                    guids.Add(document.Guid.Value);
            }

            var response = await Client.PostOrGetAsync<DocumentsActionsResponse>(
                new DocumentsActionsRequest { Kind = DocumentsActionsRequestKinds.Move, Guids = guids, Parent = category });
            if (response.Ok)
            {
                foreach (var document in ToArray())
                {
                    // The old parent is read before it is overwritten so the refresh can remove
                    // the document from its previous category; a document with no category reports
                    // Guid.Empty.
                    Guid oldParent = document.CategoryGuid ?? Guid.Empty;
                    document.CategoryGuid = category;
                    if (document.Guid is { })
                        await Refreshs.InvokeRemoveDocumentFromCategory(document.Guid.Value, oldParent);
                }
                return true;
            }

            // A failed move shows the server's reason only when one came back; the result is false
            // either way.
            if (response.Reason != null)
            {
                await MessageDialog.Show(response.Reason);
            }
            return false;
        }

        public async Task<bool> Delete()
        {
            if (Count == 0)
                return false;

            var guids = new List<Guid>();
            foreach (var document in ToArray())
            {
                if (document.Guid is { })
                    guids.Add(document.Guid.Value);
            }

            var title = Localization.GetString(null, "DeleteDocument");
            var message = Localization.GetString(null, "ConfirmDeleteDocument");
            // Dialog texts follow the count: one document uses "DeleteDocument", three use
            // "DeleteDocuments".
            if (Count > 1)
            {
                title = Localization.GetString(null, "DeleteDocuments");
                message = Localization.GetString(null, "ConfirmDeleteDocuments");
            }

            var result = await MessageDialog.Show(title, message, MessageDialog.DialogButtons.YesNo) ==
                         MessageDialog.DialogResult.Yes;
            if (result)
            {
                var response = (await Client.PostOrGetAsync<DocumentsActionsResponse>(new DocumentsActionsRequest
                {
                    Kind = DocumentsActionsRequestKinds.Delete, Guids = guids
                }));
                if (response.Ok)
                {
                    foreach (var document in ToArray())
                    {
                        if (document.Guid is { })
                            await Refreshs.InvokeRemoveDocument(document.Guid.Value);
                    }

                    return true;
                }
            }
            // Reached when the user declines or the server response is not Ok; no message is shown
            // in either case.
            return false;
        }
    }
}
