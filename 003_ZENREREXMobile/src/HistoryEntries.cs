/*
 * Acts on a batch of history entries: unlinking them from a project or deleting them. Both methods
 * gather the Guids that are set and ask a yes/no question, using singular texts for one entry and
 * plural texts for more. After a Yes they send one request. Removal posts a RemoveLinks project
 * action with the project as parent and raises no refresh. Deletion posts a DeleteHistoryEntries
 * contacts action and, on success, raises a removal refresh for each entry.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZENREREX.Mobile
{
    public class HistoryEntries : List<HistoryEntryBase>
    {
        /// <summary>
        /// Returns false for an empty list, a No answer or a response that is not Ok; project.Guid
        /// is read only after the user agrees.
        /// </summary>
        public async Task<bool> RemoveFromProject(ProjectBase project)
        {
            if (Count == 0)
                return false;

            var guids = new List<Guid>();
            foreach (var historyEntry in ToArray())
            {
                if (historyEntry.Guid is { })
                    guids.Add(historyEntry.Guid.Value);
            }

            var title = Localization.GetString(null, "RemoveHistoryEntry");
            var message = Localization.GetString(null, "ConfirmRemoveHistoryEntry");
            if (Count > 1)
            {
                title = Localization.GetString(null, "RemoveHistoryEntries");
                message = Localization.GetString(null, "ConfirmRemoveHistoryEntries");
            }

            var result = await MessageDialog.Show(title, message, MessageDialog.DialogButtons.YesNo) ==
                         MessageDialog.DialogResult.Yes;
            if (result)
            {
                // No local refresh follows a successful unlink; the caller has only the true
                // result to act on.
                var response = await Client.PostOrGetAsync<ProjectsActionsResponse>(new ProjectsActionsRequest { Kind = ProjectsActionsRequestKinds.RemoveLinks, Parent = project.Guid, Guids = guids });
                if (response.Ok)
                {
                    return true;
                }
            }
            return false;
        }

        public async Task<bool> Delete()
        {
            if (Count == 0)
                return false;

            var guids = new List<Guid>();
            foreach (var historyEntry in ToArray())
            {
                if (historyEntry.Guid is { })
                    guids.Add(historyEntry.Guid.Value);
            }

            var title = Localization.GetString(null, "DeleteHistoryEntry");
            var message = Localization.GetString(null, "ConfirmDeleteHistoryEntry");
            // Two or more entries switch to the plural texts, e.g. Count 2 gives
            // "DeleteHistoryEntries".
            if (Count > 1)
            {
                title = Localization.GetString(null, "DeleteHistoryEntries");
                message = Localization.GetString(null, "ConfirmDeleteHistoryEntries");
            }

            var result = await MessageDialog.Show(title, message, MessageDialog.DialogButtons.YesNo) ==
                         MessageDialog.DialogResult.Yes;
            if (result)
            {
                // Deletion goes through the contacts action request, not a project request.
                var response = (await Client.PostOrGetAsync<ContactsActionsResponse>(new ContactsActionsRequest
                {
                    Kind = ContactsActionsRequestKinds.DeleteHistoryEntries, Guids = guids
                }));
                if (response.Ok)
                {
                    // Entries without a Guid were never sent, and they get no refresh either.
                    foreach (var historyEntry in ToArray())
                    {
                        if (historyEntry.Guid is { })
                            await Refreshs.InvokeRemoveHistoryEntry(historyEntry.Guid.Value);
                    }

                    return true;
                }
            }
            return false;
        }
    }
}
