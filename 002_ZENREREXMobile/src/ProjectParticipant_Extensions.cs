/*
 * Builds the list row for a project participant, which is either a user (or user group) or a
 * contact. As with project links, the related object is fetched from the server only when the
 * participant does not yet hold it, and it is stored on the participant for later calls. The row
 * shows the object's image and name, with the role text on the right. Clicking it opens the
 * object, and asking for options returns that object's own menu. Any failed check or lookup
 * returns null.
 */
using System;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile
{
    public static class ProjectParticipant_Extensions
    {
        public static Element GetParticipantElement(this ProjectParticipant participant)
        {
            Element result = null;
            // If the type is missing or the GUID is null or Guid.Empty, no request is made and the
            // method returns null.
            if (participant.ParticipantType != null && participant.ParticipantGuid != null && participant.ParticipantGuid != Guid.Empty)
            {
                string suffix;
                // A role whose Guid is Guid.Empty counts as no role, so the right-hand label
                // becomes an empty string.
                if (participant.Role != null && participant.Role.Guid != System.Guid.Empty)
                {
                    suffix = participant.Role.ToString();
                }
                else
                {
                    suffix = "";
                }

                switch (participant.ParticipantType)
                {
                    case ProjectParticipantTypes.User:
                        {
                            if (participant.UserOrGroup == null)
                            {
                                // One UserGroup request serves both kinds. If the response has no
                                // group, its User is stored instead. If that is null too, the
                                // property stays null and the next call asks again.
                                var response = Client.Get(new UsersRequest { Kind = UsersRequestKinds.UserGroup, Guid = participant.ParticipantGuid });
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
                                result = new Core.UI.ImageLabelWithRightLabelElement(participant.UserOrGroup.Image, participant.UserOrGroup.ToString(), suffix);
                                result.Clickable = true;
                                // The handlers read participant.UserOrGroup when they fire, not
                                // when they are attached, so a later replacement on the
                                // participant changes what they act on.
                                result.Clicked += async delegate
                                {
                                    await participant.UserOrGroup.Show();
                                };
                                result.GetOptions += delegate
                                {
                                    return participant.UserOrGroup.GetOptions();
                                };
                            }
                            break;
                        }
                    case ProjectParticipantTypes.Contact:
                        {
                            if (participant.ContactOrContactPerson == null)
                            {
                                // Contacts are fetched with the ContactForList kind; a response
                                // without ContactForList leaves the property null, so the lookup
                                // is retried on the next call.
                                var response = Client.Get(new ContactsRequest { Kind = ContactsRequestKinds.ContactForList, Guid = participant.ParticipantGuid });
                                if (response.ContactForList != null)
                                {
                                    participant.ContactOrContactPerson = response.ContactForList;
                                }
                            }
                            if (participant.ContactOrContactPerson != null)
                            {
                                result = new Core.UI.ImageLabelWithRightLabelElement(participant.ContactOrContactPerson.Image, participant.ContactOrContactPerson.ToString(), suffix);
                                result.Clickable = true;
                                result.Clicked += async delegate
                                {
                                    // Show is reached through a cast to ContactBase, so the stored
                                    // object must be a ContactBase when the row is clicked, or the
                                    // cast throws.
                                    await ((ContactBase)participant.ContactOrContactPerson).Show();
                                };
                                result.GetOptions += delegate
                                {
                                    // The row element itself is passed as the first argument,
                                    // followed by null and fixed flags.
                                    return participant.ContactOrContactPerson.GetOptions(result, null, true, false, false, true);
                                };
                            }
                            break;
                        }
                }
            }
            // Participant types without a case and failed lookups both return null.
            return result;
        }
    }
}
