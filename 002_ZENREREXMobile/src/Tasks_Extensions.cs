/*
 * Builds the bulk actions offered for a selection of tasks and carries out the move action. The
 * Move overloads all lead to the View version. It opens a category picker, anchored to a view when
 * one is given. When the user picks a category, it moves the tasks there. GetOptions adds menu
 * entries according to feature flags and per-task permissions. It wraps each action that changes
 * tasks in BeginUpdates/EndUpdates on the list when a list is given.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Android.Widget;
using Android.Views;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Server;
using ZENREREX.Mobile.Containers;


namespace ZENREREX.Mobile
{
	public static class Tasks_Extensions
	{
		public static async System.Threading.Tasks.Task Move (this Tasks tasks)
		{
			// The cast selects the View overload; a null view shows the picker without an anchor.
			await Move (tasks, (View) null);
		}

		public static async System.Threading.Tasks.Task Move (this Tasks tasks, IElement showForElement)
		{
			// Anchors the picker to the view that the element's own list currently uses for it.
			await Move (tasks, showForElement.ElementList.GetView (showForElement));
		}

		public static async System.Threading.Tasks.Task Move (this Tasks tasks, View showForView)
		{
			SelectCategoryContainer container = new SelectCategoryContainer (SelectCategoryContainer.Kinds.Tasks, SelectCategoryContainer.Types.Add);
			// The handler is attached before the picker is shown, so a selection made while it is
			// open reaches it.
			container.CategorySelected += async (category) => {
				// Categories without a usable Guid, or whose CanAdd is not true (null counts as
				// false), are ignored and nothing is moved.
				if (category != null && category.Guid != null && category.Guid != Guid.Empty) {
					if (category.CanAdd == true) {
						await tasks.Move ((Guid)category.Guid);
					}
				}
			};
			if (showForView != null) {
				await container.ShowInPopupOrModal (showForView);
			} else {
				await container.ShowInPopupOrModal ();
			}
		}

		public static Options GetOptions (this Tasks tasks, ElementList list)
		{
			Options options = new Options ();

			if (Features.ModifyTasks) {
				// One task without CanModify sets this to false and stops the loop, which hides
				// all three state options.
				bool all = true;
				bool allAllowNotBegun = true;
				bool allAllowInProgress = true;
				bool allAllowDone = true;
				foreach (TaskBase task in tasks) {
					if (task.CanModify != true) {
						all = false;
						break;
					}
					// Each flag stays true only while no task is in another known state; a task
					// with no state counts as the enum's default value. Example: {Done, Done}
					// clears allAllowNotBegun and allAllowInProgress, so only "not begun" and "in
					// progress" are offered; {NotBegun, Done} clears all three, so all three are
					// offered. An empty selection keeps every flag true and offers none.
					switch (task.State.GetValueOrDefault ()) {
					case TaskStates.NotBegun:
						allAllowInProgress = false;
						allAllowDone = false;
						break;
					case TaskStates.InProgress:
						allAllowNotBegun = false;
						allAllowDone = false;
						break;
					case TaskStates.Done:
						allAllowNotBegun = false;
						allAllowInProgress = false;
						break;
					}
				}

				if (all) {
					if (!allAllowNotBegun) {
						options.Add (Localization.GetString ("Task.MarkAsNotBegun"), async () => {
							if (list != null) {
								list.BeginUpdates ();
							}
							// EndUpdates sits in finally so the list leaves update mode even when
							// the state change throws.
							try {
								await tasks.MarkAsNotBegun ();
							} finally {
								if (list != null) {
									list.EndUpdates ();
								}
							}
						});
					}

					if (!allAllowInProgress) {
						options.Add (Localization.GetString ("Task.MarkAsInProgress"), async () => {
							if (list != null) {
								list.BeginUpdates ();
							}
							try {
								await tasks.MarkAsInProgress ();
							} finally {
								if (list != null) {
									list.EndUpdates ();
								}
							}
						});
					}

					if (!allAllowDone) {
						options.Add (Localization.GetString ("Task.MarkAsDone"), async () => {
							if (list != null) {
								list.BeginUpdates ();
							}
							try {
								await tasks.MarkAsDone ();
							} finally {
								if (list != null) {
									list.EndUpdates ();
								}
							}
						});
					}
				}
			}

			if (Features.AddAppointments) {
				options.Add (Localization.GetString ("NewAppointment") + "...", async () => {
					// Each task goes in as a linked object, so the new appointment refers to every
					// selected task.
					List<IAppointmentLinkedObject> objects = new List<IAppointmentLinkedObject> ();
					foreach (TaskBase task in tasks) {
						objects.Add (task);
					}
					await Appointment.New (objects);
				});
			}

			if (Features.MoveTasks) {
				// Like the modify check, but for CanMove; an empty selection leaves this true, so
				// "Move" is still offered.
				bool all = true;
				foreach (TaskBase task in tasks) {
					if (task.CanMove != true) {
						all = false;
						break;
					}
				}

				if (all) {
					options.Add (Localization.GetString ("Move") + "...", async () => {
						if (list != null) {
							list.BeginUpdates ();
						}
						try {
							// Called without a view, so the category picker opens without an
							// anchor.
							await tasks.Move ();
						} finally {
							if (list != null) {
								list.EndUpdates ();
							}
						}
					});
				}
			}

			return options;
		}
	}
}
