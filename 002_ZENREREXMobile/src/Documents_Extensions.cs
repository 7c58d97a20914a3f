/*
 * Provides menu options and a move action for a set of documents. The three Move overloads lead to
 * one another: the parameterless one passes a null view, and the element overload resolves the
 * element's view through its list. Both end in the one that shows a category picker as a popup or
 * modal. GetOptions assembles send, appointment, task and move entries from feature flags. The
 * move entry wraps the picker in BeginUpdates/EndUpdates on the given list, so list refreshes are
 * held back during the move.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Views;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Lists;
using Options = ZENREREX.Core.UI.OptionsMenu.Options;

using static ZENREREX.Core.Localization;
using static ZENREREX.Core.UI.Global;

namespace ZENREREX.Mobile
{
    public static class Documents_Extensions
    {
        public static async System.Threading.Tasks.Task Move(this Documents documents)
        {
            // The cast picks the View overload; a null view makes the picker show without an
            // anchor.
            await documents.Move((View)null);
        }

        public static async System.Threading.Tasks.Task Move(this Documents documents, IElement showForElement)
        {
            // Anchors the picker to the view the element's own list displays for it.
            await documents.Move(showForElement.ElementList.GetView(showForElement));
        }

        public static async System.Threading.Tasks.Task Move(this Documents documents, View showForView)
        {
            SelectCategoryContainer c = new SelectCategoryContainer(SelectCategoryContainer.Kinds.Documents, SelectCategoryContainer.Types.Add);
            c.CategorySelected += async (ICategory category) =>
            {
                // A selection is ignored when the category is null, has no or an empty Guid, or
                // CanAdd is not exactly true (null counts as false); only then does the move run.
                if (category != null && category.Guid != null && category.Guid != Guid.Empty && category.CanAdd == true)
                    await documents.Move(category.Guid.Value);
            };
            // With an anchor view the picker opens relative to it; otherwise the parameterless
            // variant is used.
            if (showForView != null)
                await c.ShowInPopupOrModal(showForView);
            else
                await c.ShowInPopupOrModal();
        }

        public static Options GetOptions(this Documents documents, DocumentsList list = null)
        {
            Options options = new Options();
            if (Features.NewEmails && Client.ServerBuild >= 131)
                options.Add(GetString("SendByEmail") + "...", async () =>
                {
                    await documents.SendByEmail();
                });
            if (Features.AddAppointments)
                options.Add(GetString("NewAppointment") + "...", async () =>
                {
                    var linkedObjects = new List<IAppointmentLinkedObject>();
                    // Each document goes into the list of linked objects, so the new appointment
                    // links the whole selection.
                    foreach (var item in documents)
                        linkedObjects.Add(item);
                    await Appointment.New(linkedObjects);
                });
            if (Features.AddTasks)
                options.Add(GetString("NewTask") + "...", async () =>
                {
                    var linkedObjects = new List<ITaskLinkedObject>();
                    foreach (var item in documents)
                        linkedObjects.Add(item);
                    await Complete.Task.New(linkedObjects);
                });
            if (Features.MoveDocuments)
            {
                // Move is offered only when every document has CanMove exactly true; one false or
                // null hides it. An empty set leaves the flag true.
                bool allCanMove = true;
                foreach (var item in documents)
                {
                    if (item.CanMove != true)
                    {
                        allCanMove = false;
                        break;
                    }
                }
                if (allCanMove)
                    options.Add(GetString("Move") + "...", async () =>
                    {
                        if (list != null)
                            list.BeginUpdates();
                        // The finally block calls EndUpdates even when the move or the picker
                        // throws, so BeginUpdates is never left unbalanced.
                        try
                        {
                            // This is the parameterless overload, so the picker opens unanchored.
                            await documents.Move();
                        }
                        finally
                        {
                            if (list != null)
                                list.EndUpdates();
                        }
                    });
            }
            return options;
        }
    }
}
