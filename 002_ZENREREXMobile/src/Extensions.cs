/*
 * Extension methods that turn addresses, appointments and appointment links into things the mobile
 * UI can act on. The address methods flatten an address into one comma-separated string and pass
 * it to the map and navigation calls, or open an in-app map container. The appointment method
 * builds an options menu whose entries depend on feature flags, the caller's switches,
 * permissions, the server version and the user's participant state. The link method fetches the
 * linked object from the server by kind and guid when it is not yet loaded, stores it on the link,
 * and wraps it in a list element.
 */
using System;
using System.Linq;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile
{
    public static class Address_Extensions
    {
        /// <summary>
        /// Builds the string from three trimmed parts, street, "zip city" and country name, then
        /// joins only the non-empty ones with ", ".
        /// </summary>
        public static string GetAddressString(this Address address)
        {
            string street = Text.Trim(address.Street);
            // Zip and city are trimmed again after joining, so a missing zip leaves no leading
            // space: Zip "" and City "Berlin" gives " Berlin", then "Berlin".
            string city = Text.Trim(Text.Trim(address.Zip) + " " + Text.Trim(address.City));
            // A missing country counts as an empty part rather than failing.
            string country = address.Country != null ? Text.Trim(address.Country.Name) : "";

            // German umlauts and ß become ASCII digraphs in each part, so "Müllerstraße" becomes
            // "Muellerstrasse" before it reaches a map or navigation call.
            street = street.Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue").Replace("Ä", "Ae").Replace("Ö", "Oe").Replace("Ü", "Ue").Replace("ß", "ss");
            city = city.Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue").Replace("Ä", "Ae").Replace("Ö", "Oe").Replace("Ü", "Ue").Replace("ß", "ss");
            country = country.Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue").Replace("Ä", "Ae").Replace("Ö", "Oe").Replace("Ü", "Ue").Replace("ß", "ss");

            // Every combination of empty parts is covered. Street "Main 1", empty city and country
            // "Austria" gives "Main 1, Austria", and three empty parts give "".
            return street.Length > 0 ? (city.Length > 0 ? (country.Length > 0 ? street + ", " + city + ", " + country : street + ", " + city) : (country.Length > 0 ? street + ", " + country : street)) : (city.Length > 0 ? (country.Length > 0 ? city + ", " + country : city) : (country.Length > 0 ? country : ""));
        }

        /// <summary>
        /// Unlike the other methods, this passes the address object itself to an in-app map
        /// container instead of the flattened string.
        /// </summary>
        public static async System.Threading.Tasks.Task ShowMap(this Address address)
        {
            MapContainer container = new MapContainer(address);
            await container.Show();
        }

        public static async System.Threading.Tasks.Task ShowMapInGoogleMaps(this Address address)
        {
            await Navigation.ShowMapInGoogleMaps(GetAddressString(address));
        }

        public static async System.Threading.Tasks.Task ShowMapInHereMaps(this Address address)
        {
            await Navigation.ShowMapInHereMaps(GetAddressString(address));
        }

        public static async System.Threading.Tasks.Task NavigateWithNavigon(this Address address)
        {
            // When the address belongs to a contact or contact person, that object's text is
            // passed as an extra argument. Otherwise only the address string is sent.
            if (address.ContactOrContactPerson != null)
                await Navigation.NavigateWithNavigon(GetAddressString(address), address.ContactOrContactPerson.ToString());
            else
                await Navigation.NavigateWithNavigon(GetAddressString(address));
        }

        public static async System.Threading.Tasks.Task NavigateWithTomTom(this Address address)
        {
            // Same split as the Navigon call: contact text is added only when a contact is
            // present.
            if (address.ContactOrContactPerson != null)
                await Navigation.NavigateWithTomTom(GetAddressString(address), address.ContactOrContactPerson.ToString());
            else
                await Navigation.NavigateWithTomTom(GetAddressString(address));
        }

        /// <summary>
        /// The Google Maps navigation call gets only the address string, never the contact.
        /// </summary>
        public static async System.Threading.Tasks.Task NavigateWithGoogleMaps(this Address address)
        {
            await Navigation.NavigateWithGoogleMaps(GetAddressString(address));
        }
    }

    public static class AppointmentBase_Extensions
    {
        /// <summary>
        /// Entries are added in a fixed order, and that order is the menu order: edit, done toggle,
        /// participation states, new reminder, task, project, then delete. Each action is a lambda
        /// that captures the appointment.
        /// </summary>
        public static OptionsMenu.Options GetOptions(this AppointmentBase appointment, AppointmentGroupedList list, bool includeDelete, bool includeEdit, bool includeChangeState)
        {
            OptionsMenu.Options options = new OptionsMenu.Options();

            // Edit, the done toggle and the state changes all need the ModifyAppointments feature.
            // Reminder, task, project and delete entries are checked separately below.
            if (Features.ModifyAppointments == true)
            {
                if (appointment.CanModify == true || appointment.IsAffectedUser == true)
                {
                    if (includeEdit == true)
                        options.Add(Localization.GetString("Edit") + "...", async () => { await appointment.Edit(); });
                    // On servers older than 5.5, anyone who may modify the appointment gets the
                    // done toggle. From 5.5 on, only an affected user gets it.
                    if (Client.ZENREREXVersionGreaterOrEqual("5.5") == false || appointment.IsAffectedUser == true)
                    {
                        // A null Done counts as not done, so MarkAsDone is offered.
                        if (appointment.Done != true)
                            options.Add(Localization.GetString("MarkAsDone"), async () => { await appointment.MarkAsDone(); });
                        else
                            options.Add(Localization.GetString("MarkAsNotDone"), async () => { await appointment.MarkAsNotDone(); });
                    }
                }

                // State changes need the caller's switch, server build 156 or later, and the
                // current user being an affected participant.
                if (includeChangeState == true && Client.ServerBuild >= 156)
                {
                    if (appointment.IsAffectedUser == true)
                    {
                        // Owners and users with no known state get no state entries. Everyone else
                        // sees each of the three states except the one they already hold, so an
                        // Accepted user sees only AcceptConditionally and Decline.
                        if (appointment.StateOfUser.HasValue == true && appointment.StateOfUser.Value != AppointmentParticipantStates.Owner)
                        {
                            if (appointment.StateOfUser.Value != AppointmentParticipantStates.Accepted)
                                options.Add(Localization.GetString("Appointment.Accept"), async () => { await appointment.ChangeState(AppointmentParticipantStates.Accepted); });
                            if (appointment.StateOfUser.Value != AppointmentParticipantStates.AcceptedConditionally)
                                options.Add(Localization.GetString("Appointment.AcceptConditionally"), async () => { await appointment.ChangeState(AppointmentParticipantStates.AcceptedConditionally); });
                            if (appointment.StateOfUser.Value != AppointmentParticipantStates.Declined)
                                options.Add(Localization.GetString("Appointment.Decline"), async () => { await appointment.ChangeState(AppointmentParticipantStates.Declined); });
                        }
                    }
                }
            }

            // These three entries depend only on their own feature flags, not on modify rights or
            // the caller's switches.
            if (Features.AddReminders == true)
                options.Add(Localization.GetString("NewReminder") + "...", async () => { await Reminder.New(appointment); });
            if (Features.AddTasks == true)
                options.Add(Localization.GetString("NewTask") + "...", async () => { await Complete.Task.New(appointment); });
            if (Features.AddToProjects == true)
                options.Add(Localization.GetString("AssociateProject") + "...", async () => { await Project.Add(appointment); });

            // Delete needs the feature flag, the caller's includeDelete and the appointment's
            // CanDelete. It is the only entry added with two extra true arguments.
            if (Features.DeleteAppointments == true)
            {
                if (includeDelete == true)
                {
                    if (appointment.CanDelete == true)
                        options.Add(Localization.GetString("Delete") + "...", async () => { await appointment.Delete(); }, true, true);
                }
            }

            return options;
        }
    }

    public static class AppointmentLink_Extensions
    {
        /// <summary>
        /// Returns null when the type or guid is missing, the guid is empty, the type is not
        /// handled, or the server returns no object. Each case follows the same pattern: fetch when
        /// not loaded, store, wrap.
        /// </summary>
        public static Element GetLinkedObjectElement(this AppointmentLink link)
        {
            Element element = null;

            if (link.LinkedObjectType.HasValue == true && link.LinkedObjectGuid.HasValue == true && link.LinkedObjectGuid.Value != Guid.Empty)
            {
                switch (link.LinkedObjectType.Value)
                {
                    case AppointmentLinkedObjectTypes.Campaign:
                        // The object is fetched only when the link does not hold one yet. A
                        // successful result is stored on the link, so later calls reuse it. A null
                        // result leaves the property null, so the next call asks the server again.
                        if (link.Campaign == null)
                        {
                            CampaignsResponse response = Client.Get<CampaignsResponse>(new CampaignsRequest() { Kind = CampaignsRequestKinds.Single, Guid = link.LinkedObjectGuid });
                            if (response.CampaignForList != null)
                                link.Campaign = response.CampaignForList;
                        }
                        if (link.Campaign != null)
                            element = new CampaignElement(link.Campaign);
                        break;
                    case AppointmentLinkedObjectTypes.HistoryEntry:
                        if (link.HistoryEntry == null)
                        {
                            // History entries are fetched through a contacts request of kind
                            // SingleHistoryEntry, with previews included.
                            ContactsResponse response = Client.Get<ContactsResponse>(new ContactsRequest() { Kind = ContactsRequestKinds.SingleHistoryEntry, Guid = link.LinkedObjectGuid, IncludePreview = true });
                            if (response.HistoryEntryForList != null)
                                link.HistoryEntry = response.HistoryEntryForList;
                        }
                        if (link.HistoryEntry != null)
                            element = new HistoryEntryElement(link.HistoryEntry) { ChangeBackgroundColor = false };
                        break;
                    case AppointmentLinkedObjectTypes.Document:
                        if (link.Document == null)
                        {
                            DocumentsResponse response = Client.Get<DocumentsResponse>(new DocumentsRequest() { Kind = DocumentsRequestKinds.Single, Guid = link.LinkedObjectGuid });
                            if (response.DocumentForList != null)
                                link.Document = response.DocumentForList;
                        }
                        if (link.Document != null)
                            element = new DocumentElement(link.Document) { ChangeBackgroundColor = false };
                        break;
                    case AppointmentLinkedObjectTypes.Message:
                        if (link.Message == null)
                        {
                            MessagesResponse response = Client.Get<MessagesResponse>(new MessagesRequest() { Kind = MessagesRequestKinds.Single, Guid = link.LinkedObjectGuid, IncludePreview = true });
                            if (response.MessageForList != null)
                                link.Message = response.MessageForList;
                        }
                        if (link.Message != null)
                            element = new MessageElement(link.Message) { ChangeBackgroundColor = false };
                        break;
                    case AppointmentLinkedObjectTypes.Opportunity:
                        if (link.Opportunity == null)
                        {
                            OpportunitiesResponse response = Client.Get<OpportunitiesResponse>(new OpportunitiesRequest() { Kind = OpportunitiesRequestKinds.Single, Guid = link.LinkedObjectGuid });
                            if (response.OpportunityForList != null)
                                link.Opportunity = response.OpportunityForList;
                        }
                        if (link.Opportunity != null)
                            element = new OpportunityElement(link.Opportunity) { ChangeBackgroundColor = false };
                        break;
                    case AppointmentLinkedObjectTypes.Offer:
                        if (link.Offer == null)
                        {
                            OffersResponse response = Client.Get<OffersResponse>(new OffersRequest() { Kind = OffersRequestKinds.Single, Guid = link.LinkedObjectGuid });
                            if (response.OfferForList != null)
                                link.Offer = response.OfferForList;
                        }
                        if (link.Offer != null)
                            element = new OfferElement(link.Offer) { ChangeBackgroundColor = false };
                        break;
                    case AppointmentLinkedObjectTypes.Order:
                        if (link.Order == null)
                        {
                            OrdersResponse response = Client.Get<OrdersResponse>(new OrdersRequest() { Kind = OrdersRequestKinds.Single, Guid = link.LinkedObjectGuid });
                            if (response.OrderForList != null)
                                link.Order = response.OrderForList;
                        }
                        if (link.Order != null)
                            element = new OrderElement(link.Order) { ChangeBackgroundColor = false };
                        break;
                    case AppointmentLinkedObjectTypes.Project:
                        if (link.Project == null)
                        {
                            ProjectsResponse response = Client.Get<ProjectsResponse>(new ProjectsRequest() { Kind = ProjectsRequestKinds.Single, Guid = link.LinkedObjectGuid });
                            if (response.ProjectForList != null)
                                link.Project = response.ProjectForList;
                        }
                        if (link.Project != null)
                            element = new ProjectElement(link.Project);
                        break;
                    case AppointmentLinkedObjectTypes.Task:
                        if (link.Task == null)
                        {
                            TasksResponse response = Client.Get<TasksResponse>(new TasksRequest() { Kind = TasksRequestKinds.Single, Guid = link.LinkedObjectGuid });
                            if (response.TaskForList != null)
                                link.Task = response.TaskForList;
                        }
                        if (link.Task != null)
                            element = new TaskElement(link.Task) { ChangeBackgroundColor = false };
                        break;
                    case AppointmentLinkedObjectTypes.Ticket:
                        if (link.Ticket == null)
                        {
                            TicketsResponse response = Client.Get<TicketsResponse>(new TicketsRequest() { Kind = TicketsRequestKinds.Single, Guid = link.LinkedObjectGuid });
                            if (response.TicketForList != null)
                                link.Ticket = response.TicketForList;
                        }
                        if (link.Ticket != null)
                            element = new TicketElement(link.Ticket);
                        break;
                }
            }

            return element;
        }
    }
}
