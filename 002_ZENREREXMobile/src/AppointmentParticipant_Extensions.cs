/*
 * Builds the list row for one appointment participant, with a user-or-group, contact or resource
 * layout chosen by the participant's type. If the participant's linked object is not loaded yet,
 * it is fetched from the server with Client.Get and stored back on the participant, so later calls
 * can reuse it. The participant's acceptance state becomes a localized lowercase label on the
 * right of user and contact rows. Click and options handlers read the stored object when they
 * fire, so they act on whatever the participant holds at that moment.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile
{
    public static class AppointmentParticipant_Extensions
    {
        /// <summary>
        /// Returns null in four cases: the type is missing, the participant Guid is null or empty,
        /// the type matches no case, or the lookup yields no object. Callers must handle a null
        /// element.
        /// </summary>
        public static Element GetParticipantElement(this AppointmentParticipant participant)
        {
            Element element = null;

            if (participant.ParticipantType != null)
            {
                if (participant.ParticipantGuid != null && participant.ParticipantGuid != Guid.Empty)
                {
                    string stateDescription;

                    // The state label is computed before the type switch, but only the user and
                    // contact rows display it.
                    switch (participant.State)
                    {
                        case AppointmentParticipantStates.Accepted:
                            stateDescription = Localization.GetStringLower("Appointment.StateAccepted");
                            break;
                        case AppointmentParticipantStates.AcceptedConditionally:
                            stateDescription = Localization.GetStringLower("Appointment.StateAcceptedConditionally");
                            break;
                        case AppointmentParticipantStates.Declined:
                            stateDescription = Localization.GetStringLower("Appointment.StateDeclined");
                            break;
                        case AppointmentParticipantStates.Organizer:
                            stateDescription = Localization.GetStringLower("Appointment.StateOrganizer");
                            break;
                        case AppointmentParticipantStates.Unconfirmed:
                            stateDescription = Localization.GetStringLower("Appointment.StateUnconfirmed");
                            break;
                        // Any state value not listed here leaves the right-hand label empty.
                        default:
                            stateDescription = "";
                            break;
                    } // switch

                    switch (participant.ParticipantType)
                    {
                        case AppointmentParticipantTypes.User:

                            if (participant.UserOrGroup == null)
                            {
                                // Client.Get returns the response directly rather than a task, so
                                // the caller waits on the server here. It runs only while
                                // UserOrGroup is still null, so a later call for the same
                                // participant makes no request.
                                UsersResponse response = Client.Get(new UsersRequest()
                                {
                                    Kind = UsersRequestKinds.User,
                                    Guid = participant.ParticipantGuid
                                });

                                // A group in the response wins over a user. When neither is
                                // present, UserOrGroup stays null, no element is built, and the
                                // next call asks the server again.
                                if (response.UserGroup != null)
                                {
                                    participant.UserOrGroup = response.UserGroup;
                                }
                                else
                                {
                                    participant.UserOrGroup = response.User;
                                }
                            }

                            if (participant.UserOrGroup != null)
                            {
                                element = new ImageLabelWithRightLabelElement(participant.UserOrGroup.Image, participant.UserOrGroup.ToString(), stateDescription);

                                element.Clickable = true;

                                // The handler reads participant.UserOrGroup at tap time, not a
                                // value captured when the row was built.
                                element.Clicked += async (a, c) =>
                                {
                                    await participant.UserOrGroup.Show();
                                };

                                element.GetOptions += delegate
                                {
                                    return participant.UserOrGroup.GetOptions();
                                };
                            }

                            break;
                            
                        case AppointmentParticipantTypes.Contact:
                            
                            if (participant.ContactOrContactPerson == null)
                            {
                                ContactsResponse response = Client.Get(new ContactsRequest()
                                {
                                    Kind = ContactsRequestKinds.ContactOrContactPerson,
                                    Guid = participant.ParticipantGuid,
                                });
                                  
                                // This is assigned without a null check. A lookup that finds
                                // nothing leaves the field null, and the request repeats on the
                                // next call.
                                participant.ContactOrContactPerson = response.ContactForList;
                            }

                            if (participant.ContactOrContactPerson != null)
                            {
                                element = new ImageLabelWithRightLabelElement(participant.ContactOrContactPerson.Image, participant.ContactOrContactPerson.ToString(), stateDescription);

                                element.Clickable = true;

                                element.Clicked += async (a, c) => 
                                {
                                    await participant.ContactOrContactPerson.Show();
                                };

                                element.GetOptions += delegate
                                {
                                    // Arguments in ContactBase.GetOptions order: this element as
                                    // anchor, no grouped list, copy allowed, move and delete
                                    // excluded, edit allowed.
                                    return participant.ContactOrContactPerson.GetOptions(element, null, true, false, false, true);
                                };
                            }

                            break;

                        case AppointmentParticipantTypes.Resource:

                            if (participant.Resource == null)
                            {
                                AppointmentsResponse response = Client.Get(new AppointmentsRequest()
                                {
                                    Kind = AppointmentsRequestKinds.Resource,
                                    Guid = participant.ParticipantGuid
                                    
                                });
                                
                                // Unlike the other branches, an empty response leaves Resource
                                // untouched instead of overwriting it.
                                if (response.Resource != null)
                                {
                                    participant.Resource = response.Resource;
                                }
                            }

                            if (participant.Resource != null)
                            {
                                // Resource rows use their own element type, and no click or
                                // options handlers are attached here.
                                element = new AppointmentsResourceElement(participant.Resource);
                            }

                            break;
                    } // switch
                } // if
            } // if

            return element;
        }
    }
}
