/*
 * Provides Move helpers and builds the options menu for a single task. Each Move overload puts the
 * task into a new one-item Tasks collection and calls that collection's Move, passing on the
 * element or view when one is given. GetOptions adds Edit and status-change entries under the
 * ModifyTasks switch and the task's CanModify flag. It then adds new-reminder, new-appointment and
 * project entries, and finally Move and Delete, which each depend on a feature switch, an include
 * flag and a permission.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;
using Android.Views;
using System.Threading.Tasks;

namespace ZENREREX.Mobile
{
  public static class TaskBase_Extensions
  {
    public static async Task Move(this TaskBase task)
    {
      await new Tasks() { task }.Move();
    }
    public static async Task Move(this TaskBase task, ZENREREX.Core.UI.IElement showForElement)
    {
      await new Tasks() { task }.Move(showForElement);
    }
    public static async Task Move(this TaskBase task, View showForView)
    {
      await new Tasks() { task }.Move(showForView);
    }

    public static Options GetOptions(this TaskBase task, TaskElement element, TaskGroupedList list, bool includeMove, bool includeDelete, bool includeEdit)
    {
      var anzOptions = new Options();

      if (Features.ModifyTasks)
      {
        // Edit and the status entries both require CanModify to be true, where null counts as
        // false.
        if (task.CanModify ?? false)
        {
          if (includeEdit)
            anzOptions.Add(Localization.GetString("Edit") + "...", async () =>
            {
              await task.Edit();
            });
          // Status entries are offered only when the server reports build 137 or higher.
          if (Client.ServerBuild >= 137)
          {
            // A null State is read as the enum's default value. Each case offers the two states
            // other than the current one; for example, InProgress offers Not begun and Done. A
            // state with no case adds no status entries.
            switch(task.State.GetValueOrDefault())
            {
              case TaskStates.Unknown:
                anzOptions.Add(Localization.GetString("Task.MarkAsInProgress"), async () =>
                {
                  await task.MarkAsInProgress();
                });
                anzOptions.Add(Localization.GetString("Task.MarkAsDone"), async () =>
                {
                  await task.MarkAsDone();
                });
                break;
              case TaskStates.InProgress:
                anzOptions.Add(Localization.GetString("Task.MarkAsNotBegun"), async () =>
                {
                  await task.MarkAsNotBegun();
                });
                anzOptions.Add(Localization.GetString("Task.MarkAsDone"), async () =>
                {
                  await task.MarkAsDone();
                });
                break;
              case TaskStates.Done:
                anzOptions.Add(Localization.GetString("Task.MarkAsNotBegun"), async () =>
                {
                  await task.MarkAsNotBegun();
                });
                anzOptions.Add(Localization.GetString("Task.MarkAsInProgress"), async () =>
                {
                  await task.MarkAsInProgress();
                });
                break;
            }
          }
        }
      }
      // These three entries depend only on their feature switches, not on any permission of the
      // task.
      if ( Features.AddReminders )
        anzOptions.Add(Localization.GetString("NewReminder") + "...", async () =>
        {
          await Reminder.New(task);
        });
      if ( Features.AddAppointments )
        anzOptions.Add(Localization.GetString("NewAppointment") + "...", async () =>
        {
          await Appointment.New(task);
        });
      if (Features.AddToProjects)
        anzOptions.Add(Localization.GetString("AssociateProject") + "...", async () =>
        {
          await Project.Add(task);
        });

      if (Features.MoveTasks)
      {
        if (includeMove)
        {
          if (task.CanMove ?? false)
            anzOptions.Add(Localization.GetString("Move") + "...", async () =>
            {
              // The menu calls the parameterless overload, so no element or view is passed on to
              // the collection's Move.
              await task.Move();
            });
        }
      }
      if (Features.DeleteTasks)
      {
        if (includeDelete)
        {
          // Delete needs the feature switch, includeDelete and CanDelete all to hold, where a null
          // CanDelete counts as false.
          if (task.CanDelete ?? false)
            anzOptions.Add(Localization.GetString("Delete") + "...", async () =>
            {
              await task.Delete();
            }, true);
        }
      }

      return anzOptions;
    }
  }
}
