/*
 * Gives a single contact the same copy-as-link and move actions as a selection, and builds its
 * options menu. Each single-item action wraps the contact in a new one-element Contacts
 * collection. It then forwards to the collection method with the same anchor argument, so the
 * category picker and server call live in one place. The menu combines application feature
 * switches, the contact's permissions and kind, and caller flags that let each screen drop edit,
 * copy, move or delete.
 */
using System;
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
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile
{
    public static class ContactBase_Extensions
    {
        /// <summary>
        /// Forwards with no anchor, so the picker is not tied to any view.
        /// </summary>
        public static async System.Threading.Tasks.Task CopyAsLink(this ContactBase contact)
        {
            await new Contacts { contact }.CopyAsLink();
        }

        /// <summary>
        /// showForElement must belong to an element list, because the collection overload looks up
        /// its view there.
        /// </summary>
        public static async System.Threading.Tasks.Task CopyAsLink(this ContactBase contact, Core.UI.IElement showForElement)
        {
            await new Contacts { contact }.CopyAsLink(showForElement);
        }

        public static async System.Threading.Tasks.Task CopyAsLink(this ContactBase contact, Android.Views.View showForView)
        {
            await new Contacts { contact }.CopyAsLink(showForView);
        }

        /// <summary>
        /// The move overloads follow the same wrapping pattern as the copy ones above.
        /// </summary>
        public static async System.Threading.Tasks.Task Move(this ContactBase contact)
        {
            await new Contacts { contact }.Move();
        }

        public static async System.Threading.Tasks.Task Move(this ContactBase contact, Core.UI.IElement showForElement)
        {
            await new Contacts { contact }.Move(showForElement);
        }

        public static async System.Threading.Tasks.Task Move(this ContactBase contact, Android.Views.View showForView)
        {
            await new Contacts { contact }.Move(showForView);
        }

        /// <summary>
        /// Entries are appended in a fixed order. Each appears only when its feature switch, any
        /// matching include flag and any matching permission on the contact are all true.
        /// </summary>
        public static Options GetOptions(this ContactBase contact, Core.UI.IElement element, ContactGroupedList list, bool includeCopyAsLink, bool includeMove, bool includeDelete, bool includeEdit)
        {
            Options options = new Options();

            if (Features.ModifyContactsOrContactPersons == true)
            {
                if (contact.CanModify == true)
                {
                    if (includeEdit == true)
                    {
                        options.Add(Core.Localization.GetString("Edit") + "...", async () =>
                        {
                            await contact.Edit();
                        });
                    }
                }
            }

            // One feature switch controls two entries: a new history entry, and a simulated call
            // container that is shown modally.
            if (Features.AddHistoryEntries == true)
            {
                options.Add(Core.Localization.GetString("NewHistoryEntry") + "...", async () =>
                {
                    await HistoryEntry.New(contact);
                });

                options.Add(Core.Localization.GetString("SimulateCall") + "...", async () =>
                {
                    var container = new SimulateCallContainer(contact);

                    await container.ShowModal();
                });
            }

            if (Features.NewEmails == true)
            {
                options.Add(Core.Localization.GetString("NewEmail") + "...", async () =>
                {
                    // The contact is wrapped as the single recipient of the new message.
                    await Message.New(new Recipient(contact));
                });
            }

            if (Features.AddReminders == true)
            {
                options.Add(Core.Localization.GetString("NewReminder") + "...", async () =>
                {
                    await Reminder.New(contact);
                });
            }

            if (Features.AddAppointments == true)
            {
                options.Add(Core.Localization.GetString("NewAppointment") + "...", async () =>
                {
                    await Appointment.New(contact);
                });
            }

            if (Features.AddTasks == true)
            {
                options.Add(Core.Localization.GetString("NewTask") + "...", async () =>
                {
                    await Complete.Task.New(contact);
                });
            }

            if (Features.CopyContactsAsLinks == true)
            {
                if (includeCopyAsLink == true)
                {
                    options.Add(Core.Localization.GetString("Copy") + "...", async () =>
                    {
                        // This calls the anchorless overload, so the category picker is not
                        // positioned at the element passed in.
                        await contact.CopyAsLink();
                    });
                }
            }

            if (Features.MoveContacts == true)
            {
                if (includeMove == true)
                {
                    // Only kind Contact can be moved. A null kind or any other kind gets no move
                    // entry, even when CanMove is true.
                    if (contact.Kind != null)
                    {
                        if (contact.Kind == ContactKinds.Contact)
                        {
                            if (contact.CanMove == true)
                            {
                                options.Add(Core.Localization.GetString("Move") + "...", async () =>
                                {
                                    await contact.Move();
                                });
                            }
                        }
                    }
                }
            }

            // Delete checks permission and kind before the feature switch, because which switch
            // applies depends on the kind.
            if (includeDelete == true)
            {
                if (contact.CanDelete == true)
                {
                    if (contact.Kind != null)
                    {
                        // Kinds Contact and ContactAndContactPerson use the DeleteContacts switch,
                        // and every other non-null kind uses DeleteContactPersons. A null kind
                        // gets no delete entry.
                        if (contact.Kind == ContactKinds.Contact || contact.Kind == ContactKinds.ContactAndContactPerson)
                        {
                            if (Features.DeleteContacts == true)
                            {
                                options.Add(Core.Localization.GetString("Delete") + "...", async () =>
                                {
                                    await contact.Delete();
                                }, true, true);
                            }
                        }
                        else
                        {
                            if (Features.DeleteContactPersons == true)
                            {
                                options.Add(Core.Localization.GetString("Delete") + "...", async () =>
                                {
                                    await contact.Delete();
                                }, true, true);
                            }
                        }
                    }
                }
            }

            return options;
        }
    }
}
