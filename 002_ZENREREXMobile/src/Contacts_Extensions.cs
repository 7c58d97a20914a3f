/*
 * Copies or moves a set of contacts into a category the user picks, and builds the bulk options
 * menu for a contact selection. Each of copy and move has three overloads that all end in the
 * view-based one. The parameterless form passes a null view, and the element form resolves the
 * element's view through its element list. The view-based form opens a category picker, anchored
 * to the view when one is given, and performs the server action in the picker's CategorySelected
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile
{
    public static class Contacts_Extensions
    {
        public static async System.Threading.Tasks.Task CopyAsLink(this Contacts contacts)
        {
            // The cast to View selects the view overload, since a bare null would be ambiguous
            // between the element and view overloads.
            await CopyAsLink(contacts, (Android.Views.View)null);
        }

        public static async System.Threading.Tasks.Task CopyAsLink(this Contacts contacts, Core.UI.IElement showForElement)
        {
            // Accessing ElementList throws NullReferenceException when showForElement is null. The
            // element's list must also be set for GetView to be reached.
            await CopyAsLink(contacts, showForElement.ElementList.GetView(showForElement));
        }

        public static async System.Threading.Tasks.Task CopyAsLink(this Contacts contacts, Android.Views.View showForView)
        {
            // The picker lists contact categories in add mode; Move below opens the same picker.
            var container = new SelectCategoryContainer(SelectCategoryContainer.Kinds.Contacts, SelectCategoryContainer.Types.Add);


            // The handler is attached before the picker is shown, because the selection can arrive
            // while the picker is open.
            container.CategorySelected += async (ICategory category) =>
            {
                // Nothing happens in any of these cases: the picker reports no category, a
                // category with a null Guid, or the empty Guid, or the user may not add to the
                // chosen category.
                if (category != null && category.Guid != null && category.Guid != Guid.Empty)
                {
                    if (category.CanAdd == true)
                    {
                        await contacts.CopyAsLink((Guid)category.Guid);
                    }
                }
            };


            // A null view falls through to the unanchored form of the picker.
            if (showForView != null)
            {
                await container.ShowInPopupOrModal(showForView);
            }
            else
            {
                await container.ShowInPopupOrModal();
            }
        }

        public static async System.Threading.Tasks.Task Move(this Contacts contacts)
        {
            await Move(contacts, (Android.Views.View)null);
        }

        public static async System.Threading.Tasks.Task Move(this Contacts contacts, Core.UI.IElement showForElement)
        {
            await Move(contacts, showForElement.ElementList.GetView(showForElement));
        }

        public static async System.Threading.Tasks.Task Move(this Contacts contacts, Android.Views.View showForView)
        {
            // Move applies the same picker and the same checks as copy; only the final call
            // differs.
            var container = new SelectCategoryContainer(SelectCategoryContainer.Kinds.Contacts, SelectCategoryContainer.Types.Add);

            container.CategorySelected += async (ICategory category) =>
            {
                if (category != null && category.Guid != null && category.Guid != Guid.Empty)
                {
                    if (category.CanAdd == true)
                    {
                        await contacts.Move((Guid)category.Guid);
                    }
                }
            };

            if (showForView != null)
            {
                await container.ShowInPopupOrModal(showForView);
            }
            else
            {
                await container.ShowInPopupOrModal();
            }
        }
       
        /// <summary>
        /// list may be null. When given, the copy and move entries put it in update mode around
        /// their work.
        /// </summary>
        public static Options GetOptions(this Contacts contacts, Core.UI.ElementList list)
        {
            Options options = new Options();

            if (Features.AddAppointments == true)
            {
                options.Add(Core.Localization.GetString("NewAppointment") + "...", async () =>
                {
                    List<IAppointmentParticipant> iAppointmentParticipants = new List<IAppointmentParticipant>();

                    foreach (ContactBase contact in contacts)
                    {
                        // ContactBase implements IAppointmentParticipant, so no cast is needed,
                        // unlike the campaign lists.
                        iAppointmentParticipants.Add(contact);
                    }

                    await Appointment.New(iAppointmentParticipants);
                });
            }

            if (Features.AddTasks == true)
            {
                options.Add(Core.Localization.GetString("NewTask") + "...", async () =>
                {
                    List<ITaskLinkedObject> iTaskLinkedObjects = new List<ITaskLinkedObject>();

                    foreach (ContactBase contact in contacts)
                    {
                        iTaskLinkedObjects.Add(contact);
                    }

                    await Complete.Task.New(iTaskLinkedObjects);
                });
            }

            if (Features.NewEmails == true)
            {
                options.Add(Core.Localization.GetString("NewEmail") + "...", async () =>
                {
                    List<Recipient> recipientList = new List<Recipient>();

                    foreach (ContactBase contact in contacts)
                    {
                        recipientList.Add(new Recipient(contact));
                    }

                    // Only the recipient list is filled, and the other four arguments are passed
                    // as null.
                    await Message.NewEmail(recipientList, null, null, null, null);
                });
            }

            if (Features.CopyContactsAsLinks == true)
            {
                options.Add(Core.Localization.GetString("Copy") + "...", async () =>
                {
                    if (list != null)
                    {
                        list.BeginUpdates();
                    }

                    try
                    {
                        await contacts.CopyAsLink();

                        // The selection ends only after the copy returns normally. If the copy
                        // throws, the selection stays, and only update mode is left in finally.
                        if (list != null)
                        {
                            list.EndSelection();
                        }
                    }
                    finally
                    {
                        if (list != null)
                        {
                            list.EndUpdates();
                        }
                    }

                });
            }

            if (Features.MoveContacts == true)
            {
                // Move is offered only if every contact may be moved, so one that may not hides it
                // for the whole set. An empty selection keeps the entry.
                bool includeMove = true;

                foreach (ContactBase contact in contacts)
                {
                    if (contact.CanMove != true)
                    {
                        includeMove = false;
                        break;
                    }
                }

                if (includeMove == true)
                {
                    options.Add(Core.Localization.GetString("Move") + "...", async () =>
                    {
                        if (list != null)
                        {
                            list.BeginUpdates();
                        }

                        try
                        {
                            await contacts.Move();
                        }
                        finally
                        {
                            if (list != null)
                            {
                                list.EndUpdates();
                            }
                        }
                    });
                }
            }
            
            return options;
        }
    }
}
