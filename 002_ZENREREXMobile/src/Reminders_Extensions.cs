/*
 * Builds the options menu for a selection of reminders. A bulk action is offered only when every
 * reminder in the selection qualifies for it, and each action is wrapped in the list's begin and
 * end updates.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile
{
  public static class Reminders_Extensions
  {
    public static Options GetOptions(this Reminders reminders, ElementList list)
    {
      var anzOptions = new Options();

      if ( Features.ModifyReminders )
      {
        // Both flags start true, and any reminder whose value is not exactly true, whether false
        // or null, clears them. An empty collection leaves both true.
        bool canAdvance = true;
        bool canHideBirthdays = true;
        foreach ( var r in reminders )
        {
          if ( r.CanAdvance != true )
            canAdvance = false;
          if ( r.IsBirthday != true )
            canHideBirthdays = false;
        }
        if (canAdvance)
          anzOptions.Add(Localization.GetString("Reminders.Advance"), async () =>
          {
            if (list != null)
              list.BeginUpdates();
            // The finally block ensures EndUpdates runs even if the operation throws, so
            // BeginUpdates is always balanced when a list was given.
            try
            {
              await reminders.Advance();
            }
            finally
            {
              if (list != null)
                list.EndUpdates();
            }
          });
        if (canHideBirthdays && Client.ServerBuild >= 142)
          anzOptions.Add(reminders.Count == 1 ? Localization.GetString("Reminder.HideBirthday") : Localization.GetString("Reminders.HideBirthdays"), async () =>
          {
            if (list != null)
              list.BeginUpdates();
            try
            {
              await reminders.HideBirthdays();
            }
            finally
            {
              if (list != null)
                list.EndUpdates();
            }
          });
      }

      return anzOptions;
    }

  }
}
