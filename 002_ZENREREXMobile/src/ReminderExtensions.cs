/*
 * Builds the options menu for a single reminder, and turns a reminder's linked object into a list
 * element for display. GetOptions checks feature switches, the caller's include flags and the
 * reminder's nullable permission flags, where null counts as false. Each entry it adds is a
 * localized label with an async handler that runs the matching reminder or project operation.
 * GetLinkedObjectElement needs a linked-object type and a non-empty guid. If the typed property on
 * the linked object is still null, it fetches the object from the server by that guid and caches
 * it there, then wraps it in the element class for that type.
 */
using ZENREREX.Core;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;
using ZENREREX.Mobile.Server;
using Android.Text;
using System;
using System.Text;
using System.Threading.Tasks;

namespace ZENREREX.Mobile
{
  public static class ReminderBase_Extensions
  {
    /// <summary>
    /// Entries appear in the order they are added: Edit, Advance, Hide birthday, Associate project,
    /// Delete. The result may be empty when no condition holds.
    /// </summary>
    public static Options GetOptions(this ReminderBase reminder, ReminderGroupedList list, bool includeDelete, bool includeEdit)
    {
      var anzOptions = new Options();
      // Edit, Advance and Hide birthday all sit under this switch, so turning it off removes all
      // three whatever the reminder's own flags say.
      if ( Features.ModifyReminders )
      {
        // Edit needs the reminder's CanModify to be true, where null counts as false, and it also
        // needs the caller to ask for it through includeEdit.
        if ( (reminder.CanModify ?? false) && includeEdit )
          anzOptions.Add(Localization.GetString("Edit") + "...", async () =>
          {
            await reminder.Edit();
          });
        // Unlike Edit, Advance has no include parameter, so it is controlled only by the feature
        // switch and CanAdvance.
        if (reminder.CanAdvance ?? false)
          anzOptions.Add(Localization.GetString("Reminder.Advance"), async () =>
          {
            await reminder.Advance();
          });
        // Both conditions must hold. A birthday reminder on a server reporting build 141 gets no
        // entry, while build 142 or higher does.
        if ((reminder.IsBirthday ?? false) && Client.ServerBuild >= 142)
          anzOptions.Add(Localization.GetString("Reminder.HideBirthday"), async () =>
          {
            await reminder.HideBirthday();
          });
      }
      // This entry depends only on the feature switch and not on any permission of the reminder
      // itself.
      if (Features.AddToProjects)
        anzOptions.Add(Localization.GetString("AssociateProject") + "...", async () =>
        {
          await Project.Add(reminder);
        });

      // Delete needs three things together: the feature switch, the caller's includeDelete, and
      // CanDelete being true. A null CanDelete counts as false.
      if (Features.DeleteReminders)
      {
        if (includeDelete)
        {
          if (reminder.CanDelete ?? false)
            anzOptions.Add(Localization.GetString("Delete") + "...", async () =>
            {
              await reminder.Delete();
            }, true);
        }
      }

      return anzOptions;
    }
  }

  public static class ReminderLinkedObject_Extensions
  {
    /// <summary>
    /// Returns null when the type or guid is missing, when the guid is Guid.Empty, when the server
    /// returns no object, or when the type matches none of the cases below.
    /// </summary>
    public static Core.UI.Element GetLinkedObjectElement(this ReminderLinkedObject linkedObject)
    {
      Core.UI.Element element = null;

      // These three nested checks together ensure that no server request is sent without a usable
      // guid.
      if (linkedObject.LinkedObjectType.HasValue)
      {
        if (linkedObject.LinkedObjectGuid.HasValue)
        {
          if (linkedObject.LinkedObjectGuid.Value != Guid.Empty)
          {
            // Each case follows the same pattern. It uses the cached object if present, otherwise
            // it asks the server, then builds the element only if an object is now available.
            switch (linkedObject.LinkedObjectType.Value)
            {
              case ReminderLinkedObjectTypes.Appointment:
                {
                  // Client.Get is called synchronously here and its result is used directly, so
                  // any lookup happens while this method is running.
                  if (linkedObject.Appointment == null)
                  {
                    var response = Client.Get<AppointmentsResponse>(new AppointmentsRequest()
                    {
                      Kind = AppointmentsRequestKinds.GetLinkedObject,
                      Guid = linkedObject.LinkedObjectGuid,
                    });
                    // Only a non-null result is stored. If a lookup finds nothing, the property
                    // stays null and the next call asks the server again.
                    if (response.AppointmentForList != null)
                      linkedObject.Appointment = response.AppointmentForList;
                  }
                  // ChangeBackgroundColor is set to false for appointment, history entry,
                  // document, message, opportunity, offer, order and task elements. Campaign,
                  // campaign member, campaign history entry, contact, project and ticket elements
                  // keep their default.
                  if (linkedObject.Appointment != null)
                    element = new AppointmentElement(linkedObject.Appointment)
                    {
                      ChangeBackgroundColor = false
                    };
                  break;
                }
              case ReminderLinkedObjectTypes.Campaign:
                {
                  if (linkedObject.Campaign == null)
                  {
                    // Campaigns, campaign members and campaign history entries all use
                    // CampaignsRequest. Only the Kind differs, and each case reads a different
                    // response field: CampaignForList, Member or HistoryEntry.
                    var response = Client.Get<CampaignsResponse>(new CampaignsRequest()
                    {
                      Kind = CampaignsRequestKinds.GetLinkedObject,
                      Guid = linkedObject.LinkedObjectGuid,
                    });
                    if (response.CampaignForList != null)
                      linkedObject.Campaign = response.CampaignForList;
                  }
                  if (linkedObject.Campaign != null)
                    element = new CampaignElement(linkedObject.Campaign);
                  break;
                }
              case ReminderLinkedObjectTypes.CampaignMember:
                {
                  if (linkedObject.CampaignMember == null)
                  {
                    // This request uses the GetLinkedMember kind, and the response is read from
                    // Member rather than CampaignForList.
                    var response = Client.Get<CampaignsResponse>(new CampaignsRequest()
                    {
                      Kind = CampaignsRequestKinds.GetLinkedMember,
                      Guid = linkedObject.LinkedObjectGuid,
                    });
                    if (response.Member != null)
                      linkedObject.CampaignMember = response.Member;
                  }
                  if (linkedObject.CampaignMember != null)
                    element = new CampaignMemberElement(linkedObject.CampaignMember);
                  break;
                }
              case ReminderLinkedObjectTypes.CampaignHistoryEntry:
                {
                  if (linkedObject.CampaignHistoryEntry == null)
                  {
                    // This request uses the GetLinkedHistoryEntry kind, and the response is read
                    // from its HistoryEntry field.
                    var response = Client.Get<CampaignsResponse>(new CampaignsRequest()
                    {
                      Kind = CampaignsRequestKinds.GetLinkedHistoryEntry,
                      Guid = linkedObject.LinkedObjectGuid,
                    });
                    if (response.HistoryEntry != null)
                      linkedObject.CampaignHistoryEntry = response.HistoryEntry;
                  }
                  if (linkedObject.CampaignHistoryEntry != null)
                    element = new CampaignHistoryEntryElement(linkedObject.CampaignHistoryEntry);
                  break;
                }
              case ReminderLinkedObjectTypes.ContactOrContactPerson:
              {
                  if (linkedObject.ContactOrContactPerson == null)
                  {
                    // Contacts and contact persons share one case, and the ContactForList result
                    // is stored into the ContactOrContactPerson property.
                    var response = Client.Get<ContactsResponse>(new ContactsRequest()
                    {
                      Kind = ContactsRequestKinds.GetLinkedObject,
                      Guid = linkedObject.LinkedObjectGuid,
                    });
                    if (response.ContactForList != null)
                      linkedObject.ContactOrContactPerson= response.ContactForList;
                  }
                  if (linkedObject.ContactOrContactPerson != null)
                    element = new ContactOrContactPersonElement(linkedObject.ContactOrContactPerson);
                  break;
                }
              case ReminderLinkedObjectTypes.HistoryEntry:
                {
                  if (linkedObject.HistoryEntry == null)
                  {
                    // History entries are fetched through ContactsRequest. Here and for messages,
                    // IncludePreview is set to true; no other case sets it.
                    var response = Client.Get<ContactsResponse>(new ContactsRequest()
                    {
                      Kind = ContactsRequestKinds.GetLinkedHistoryEntry,
                      Guid = linkedObject.LinkedObjectGuid,
                      IncludePreview = true,
                    });
                    if (response.HistoryEntryForList != null)
                      linkedObject.HistoryEntry = response.HistoryEntryForList;
                  }
                  if (linkedObject.HistoryEntry != null)
                    element = new HistoryEntryElement(linkedObject.HistoryEntry)
                    {
                      ChangeBackgroundColor = false
                    };
                  break;
                }
              case ReminderLinkedObjectTypes.Document:
                {
                  if (linkedObject.Document == null)
                  {
                    var response = Client.Get<DocumentsResponse>(new DocumentsRequest()
                    {
                      Kind = DocumentsRequestKinds.GetLinkedObject,
                      Guid = linkedObject.LinkedObjectGuid,
                    });
                    if (response.DocumentForList != null)
                      linkedObject.Document = response.DocumentForList;
                  }
                  if (linkedObject.Document != null)
                    element = new DocumentElement(linkedObject.Document)
                    {
                      ChangeBackgroundColor = false
                    };
                  break;
                }
              case ReminderLinkedObjectTypes.Message:
                {
                  if (linkedObject.Message == null)
                  {
                    // Like history entries, messages request a preview with IncludePreview.
                    var response = Client.Get<MessagesResponse>(new MessagesRequest()
                    {
                      Kind = MessagesRequestKinds.GetLinkedObject,
                      Guid = linkedObject.LinkedObjectGuid,
                      IncludePreview = true,
                    });
                    if (response.MessageForList != null)
                      linkedObject.Message = response.MessageForList;
                  }
                  if (linkedObject.Message != null)
                    element = new MessageElement(linkedObject.Message)
                    {
                      ChangeBackgroundColor = false
                    };
                  break;
                }
              case ReminderLinkedObjectTypes.Opportunity:
                {
                  if (linkedObject.Opportunity == null)
                  {
                    var response = Client.Get<OpportunitiesResponse>(new OpportunitiesRequest()
                    {
                      Kind = OpportunitiesRequestKinds.GetLinkedObject,
                      Guid = linkedObject.LinkedObjectGuid,
                    });
                    if (response.OpportunityForList != null)
                      linkedObject.Opportunity = response.OpportunityForList;
                  }
                  if (linkedObject.Opportunity != null)
                    element = new OpportunityElement(linkedObject.Opportunity)
                    {
                      ChangeBackgroundColor = false
                    };
                  break;
                }
              case ReminderLinkedObjectTypes.Offer:
                {
                  if (linkedObject.Offer == null)
                  {
                    var response = Client.Get<OffersResponse>(new OffersRequest()
                    {
                      Kind = OffersRequestKinds.GetLinkedObject,
                      Guid = linkedObject.LinkedObjectGuid,
                    });
                    if (response.OfferForList != null)
                      linkedObject.Offer = response.OfferForList;
                  }
                  if (linkedObject.Offer != null)
                    element = new OfferElement(linkedObject.Offer)
                    {
                      ChangeBackgroundColor = false
                    };
                  break;
                }
              case ReminderLinkedObjectTypes.Order:
                {
                  if (linkedObject.Order == null)
                  {
                    var response = Client.Get<OrdersResponse>(new OrdersRequest()
                    {
                      Kind = OrdersRequestKinds.GetLinkedObject,
                      Guid = linkedObject.LinkedObjectGuid,
                    });
                    if (response.OrderForList != null)
                      linkedObject.Order = response.OrderForList;
                  }
                  if (linkedObject.Order != null)
                    element = new OrderElement(linkedObject.Order)
                    {
                      ChangeBackgroundColor = false
                    };
                  break;
                }
              case ReminderLinkedObjectTypes.Project:
                {
                  if (linkedObject.Project == null)
                  {
                    // The project is cached like the other types, but ProjectElement is built
                    // without setting ChangeBackgroundColor.
                    var response = Client.Get<ProjectsResponse>(new ProjectsRequest()
                    {
                      Kind = ProjectsRequestKinds.GetLinkedObject,
                      Guid = linkedObject.LinkedObjectGuid,
                    });
                    if (response.ProjectForList != null)
                      linkedObject.Project = response.ProjectForList;
                  }
                  if (linkedObject.Project != null)
                    element = new ProjectElement(linkedObject.Project);
                  break;
                }
              case ReminderLinkedObjectTypes.Task:
              {
                  if (linkedObject.Task == null)
                  {
                    var response = Client.Get<TasksResponse>(new TasksRequest()
                    {
                      Kind = TasksRequestKinds.GetLinkedObject,
                      Guid = linkedObject.LinkedObjectGuid,
                    });
                    if (response.TaskForList != null)
                      linkedObject.Task = response.TaskForList;
                  }
                  if (linkedObject.Task != null)
                    element = new TaskElement(linkedObject.Task)
                    {
                      ChangeBackgroundColor = false
                    };
                  break;
                }
              case ReminderLinkedObjectTypes.Ticket:
              {
                  if (linkedObject.Ticket == null)
                  {
                      // Tickets follow the same fetch-and-cache pattern, and TicketElement keeps
                      // its default background setting.
                      var response = Client.Get<TicketsResponse>(new TicketsRequest()
                    {
                      Kind = TicketsRequestKinds.GetLinkedObject,
                      Guid = linkedObject.LinkedObjectGuid,
                    });
                      if (response.TicketForList != null)
                          linkedObject.Ticket = response.TicketForList;
                  }
                  if (linkedObject.Ticket != null)
                      element = new TicketElement(linkedObject.Ticket);
                  break;
                }
            }
          }
        }
      }

      // The switch has no default branch, so a type without a case returns the null this method
      // started with.
      return element;
    }
  }
}
