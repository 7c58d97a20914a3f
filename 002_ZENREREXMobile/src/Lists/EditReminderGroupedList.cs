/*
 * Builds and saves a form for editing an existing reminder or creating a new one. GetElements
 * loads reminder details from the server, seeds a new reminder with the passed date, subject and
 * linked object, and then builds the form elements. The date and time switches add or remove their
 * editor elements while the form is live. GetReminder reads the element values back into a fresh
 * Reminder; Modified compares that with the loaded reminder, and Save sends it as a create or edit
 * request. The linked object can be replaced through a contact picker or removed from its element,
 * and the associate label follows suit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Server;
using OptionsMenu = ZENREREX.Core.UI.OptionsMenu;

namespace ZENREREX.Mobile.Lists
{
	public class EditReminderGroupedList : EditGroupedList
	{
		/// <summary>
		/// Only stores the arguments; loading happens later in GetElements. A null reminder marks
		/// the form as new.
		/// </summary>
		public EditReminderGroupedList(ReminderBase reminder, DateTime dateTimeForNewReminder, string descriptionForNewReminder, IReminderLinkedObject linkedObjectForNewReminder)
		{
			reminderToLoad = reminder;
			this.dateTimeForNewReminder = dateTimeForNewReminder;
			this.descriptionForNewReminder = descriptionForNewReminder;
			this.linkedObjectForNewReminder = linkedObjectForNewReminder;
			isNew = reminder == null;
		}

		protected override async Task<List<IElement>> GetElements()
		{
			assignedToValues = null;
			if (reminderToLoad != null)
			{
				// An existing reminder is reloaded by Guid, so the form edits the server's full
				// details rather than the passed ReminderBase, and the reply also supplies the
				// allowed assignees.
				var remindersReply = await Client.GetAsync(new RemindersRequest { Kind = RemindersRequestKinds.LoadDetails, Guid = reminderToLoad.Guid });
				reminder = remindersReply.Reminder;
				assignedToValues = remindersReply.AssignedToValues;
				linkedObject = remindersReply.Reminder.LinkedObject;
			}
			else
			{
				if (linkedObjectForNewReminder != null)
				{
					linkedObject = new ReminderLinkedObject(linkedObjectForNewReminder);
				}
				else
				{
					linkedObject = null;
				}

				// For a new reminder the server is asked for a starting reminder with the current
				// user as Parent, which also returns the assignee choices.
				var remindersReply = await Client.GetAsync(new RemindersRequest { Kind = RemindersRequestKinds.LoadDetails, Parent = Client.User.Guid });
				reminder = remindersReply.Reminder;
				// A year of 1900 or earlier, such as default(DateTime), counts as no date given.
				// The fallback is the next full hour: at 14:37 it becomes 15:00 today, and after
				// 23:00 it becomes midnight of the next day.
				if (dateTimeForNewReminder.Year > 1900)
				{
					reminder.DateTime = dateTimeForNewReminder;
				}
				else
				{
					reminder.DateTime = DateTime.Now.Date.AddHours(DateTime.Now.Hour + 1);
				}

				reminder.Subject = descriptionForNewReminder;
				reminder.LinkedObject = linkedObject;
				assignedToValues = remindersReply.AssignedToValues;
			}

			var elements = new List<IElement>();
			if (reminder != null)
			{
				reminder.LinkSubEntries();
				elements.Add(new HeaderElement(Localization.GetString("General")));
				subjectElement = new TextEditElement(Text.Trim(reminder.Subject), false, Localization.GetString("Description"));
				elements.Add(subjectElement);
				assignedToElement = new PickerEditElement(Localization.GetString("AssignedTo2"), reminder.AssignedTo, assignedToValues)
				{
					Image = Client.ImageFromName("UserGroup"), TextColor = Color.ForegroundGray
				};
				elements.Add(assignedToElement);
				var dateTimeHeaderElement = new HeaderElement("");
				elements.Add(dateTimeHeaderElement);
				// A null reminder date becomes DateTime.MinValue here, which the date switch
				// handler later replaces with today because its year is at most 1900.
				dateElement = new DateTimeEditElement("", reminder.DateTime ?? DateTime.MinValue, DateTimeEditElement.Kinds.Date, true, true)
				{
					Image = Client.ImageFromName("Appointment"), TextColor = Color.ForegroundGray, HideEmptyImage = false
				};
				timeElement = new DateTimeEditElement("", reminder.DateTime ?? DateTime.MinValue, DateTimeEditElement.Kinds.Time, true, true)
				{
					Image = Client.ImageFromName("Reminder"), HideEmptyImage = false, TextColor = Color.ForegroundGray
				};
				dateKnownElement = new LabelWithSwitchElement("", reminder.HasDate) { Image = Client.ImageFromName("Appointment"), HideEmptyImage = false, TextColor = Color.ForegroundGray };
				// When switched on, the date editor carries the "Date" label and the switch row
				// loses its text and image; when off, the editor is removed and the switch row
				// carries them. The picker is shown or hidden only after EndUpdates, once the
				// editor is or is no longer in the list.
				dateKnownElement.SwitchValueChanged += (a, c) =>
				{
					BeginUpdates();
					try
					{
						if (dateKnownElement.SwitchValue)
						{
							dateElement.Text = Localization.GetString("Date");
							dateKnownElement.Text = "";
							dateKnownElement.Image = null;
							if (dateElement.DateTime.Year <= 1900)
							{
								dateElement.DateTime = DateTime.Now.Date;
							}

							RefreshElement(dateKnownElement);
							if (!ContainsElement(dateElement))
							{
								dateKnownElement.Image = null;
								// The editor is inserted right after the header, so it sits above
								// its switch row, the same order as the initial layout.
								AddElement(dateElement, dateTimeHeaderElement);
							}
						}
						else
						{
							dateElement.Text = "";
							dateKnownElement.Text = Localization.GetString("Date");
							dateKnownElement.Image = Client.ImageFromName("Appointment");
							RefreshElement(dateKnownElement);
							if (ContainsElement(dateElement))
							{
								RemoveElement(dateElement);
							}

							dateKnownElement.Image = Client.ImageFromName("Appointment");
						}
					}
					finally
					{
						EndUpdates();
					}

					if (dateKnownElement.SwitchValue)
					{
						dateElement.ShowPicker();
					}
					else
					{
						dateElement.HidePicker();
					}
				};
				timeKnownElement = new LabelWithSwitchElement("", reminder.HasTime) { Image = Client.ImageFromName("Reminder"), HideEmptyImage = false, TextColor = Color.ForegroundGray };
				timeKnownElement.SwitchValueChanged += (a, c) =>
				{
					BeginUpdates();
					try
					{
						if (timeKnownElement.SwitchValue)
						{
							timeElement.Text = Localization.GetString("Time");
							timeKnownElement.Text = "";
							timeKnownElement.Image = null;
							// Midnight (00:00) is treated as an unset time and replaced with the
							// next full hour.
							if (timeElement.DateTime.Hour == 0 && timeElement.DateTime.Minute == 0)
							{
								timeElement.DateTime = DateTime.Now.Date.AddHours(DateTime.Now.Hour + 1);
							}

							RefreshElement(timeKnownElement);
							if (!ContainsElement(timeElement))
							{
								// Inserting after the date switch row places the time editor just
								// above its own switch, whether or not the date editor is shown.
								AddElement(timeElement, dateKnownElement);
							}
						}
						else
						{
							timeElement.Text = "";
							timeKnownElement.Text = Localization.GetString("Time");
							timeKnownElement.Image = Client.ImageFromName("Reminder");
							RefreshElement(timeKnownElement);
							if (ContainsElement(timeElement))
							{
								RemoveElement(timeElement);
							}
						}
					}
					finally
					{
						EndUpdates();
					}

					if (timeKnownElement.SwitchValue)
					{
						timeElement.ShowPicker();
					}
					else
					{
						timeElement.HidePicker();
					}
				};
				// Initial layout mirrors the switch handlers: when a value is set, the editor row
				// comes before its switch row; otherwise only the switch row is added, carrying
				// the label.
				if (reminder.HasDate)
				{
					dateElement.Text = Localization.GetString("Date");
					dateKnownElement.Text = "";
					dateKnownElement.Image = null;
					elements.Add(dateElement);
					elements.Add(dateKnownElement);
				}
				else
				{
					dateElement.Text = "";
					dateKnownElement.Text = Localization.GetString("Date");
					dateKnownElement.Image = Client.ImageFromName("Appointment");
					elements.Add(dateKnownElement);
				}

				if (reminder.HasTime)
				{
					timeElement.Text = Localization.GetString("Time");
					timeKnownElement.Text = "";
					timeKnownElement.Image = null;
					elements.Add(timeElement);
					elements.Add(timeKnownElement);
				}
				else
				{
					timeElement.Text = "";
					timeKnownElement.Text = Localization.GetString("Time");
					timeKnownElement.Image = Client.ImageFromName("Reminder");
					elements.Add(timeKnownElement);
				}

				linkedObjectHeaderElement = new HeaderElement(Localization.GetString("AssociatedObject"));
				elements.Add(linkedObjectHeaderElement);
				AddLinkedObjectElement(elements);
				// The label reads "associate other" only when an element was produced for the
				// current linked object.
				changeLinkedObjectElement = new ImageLabelElement(Client.ImageFromName("Search"), "");
				if (linkedObjectElement != null)
				{
					changeLinkedObjectElement.Text = Localization.GetString("AssociateOtherObject");
				}
				else
				{
					changeLinkedObjectElement.Text = Localization.GetString("AssociateObject");
				}

				changeLinkedObjectElement.Clicked += async (a, c) =>
				{
					var options = new OptionsMenu.Options();
					options.Add(Localization.GetString("ContactOrContactPerson") + "...", HandleAssociateContactOrContactPersonAction);
					OptionsMenu.Show(options, changeLinkedObjectElement);
				};
				elements.Add(changeLinkedObjectElement);
				elements.Add(new HeaderElement(Localization.GetString("Notes")));
				notesElement = new TextEditElement(Text.Trim(reminder.Notes), true, "");
				notesElement.MaximumHeight = 0;
				elements.Add(notesElement);
			}

			return elements;
		}

		/// <summary>
		/// Drops the references to the form elements before base disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// ReSharper disable RedundantCheckBeforeAssignment
			if (subjectElement != null)
				subjectElement = null;
			if (assignedToElement != null)
				assignedToElement = null;
			if (dateElement != null)
				dateElement = null;
			if (dateKnownElement != null)
				dateKnownElement = null;
			if (timeElement != null)
				timeElement = null;
			if (timeKnownElement != null)
				timeKnownElement = null;
			if (linkedObjectHeaderElement != null)
				linkedObjectHeaderElement = null;
			if (linkedObjectElement != null)
				linkedObjectElement = null;
			if (changeLinkedObjectElement != null)
				changeLinkedObjectElement = null;
			if (notesElement != null)
				notesElement = null;
			// ReSharper restore RedundantCheckBeforeAssignment
			base.Dispose(disposing);
		}

		/// <summary>
		/// Opens the contact picker; a selection replaces the linked object and rebuilds its
		/// element in the live list.
		/// </summary>
		async Task HandleAssociateContactOrContactPersonAction()
		{
			var container = new SelectContactOrContactPersonContainer();
			container.ContactOrContactPersonSelected += async (contactOrContactPerson) =>
			{
				linkedObject = new ReminderLinkedObject(contactOrContactPerson);
				ReloadLinkedObject();
			};
			await Global.ShowContainerInPopupOrModal(container);
		}

		/// <summary>
		/// Removes the current linked-object element, rebuilds it with a null list so
		/// AddLinkedObjectElement inserts it straight into the live list, then updates and
		/// refreshes the associate label.
		/// </summary>
		private void ReloadLinkedObject()
		{
			if (linkedObjectElement != null)
			{
				RemoveElement(linkedObjectElement, false);
			}

			linkedObjectElement = null;
			AddLinkedObjectElement(null);
			if (linkedObjectElement != null)
			{
				changeLinkedObjectElement.Text = Localization.GetString("AssociateOtherObject");
			}
			else
			{
				changeLinkedObjectElement.Text = Localization.GetString("AssociateObject");
			}

			RefreshElement(changeLinkedObjectElement, false);
		}

		/// <summary>
		/// With a list, as during GetElements, the element is appended; with null it is inserted
		/// into the live list after the linked-object header. The linked object is first pointed at
		/// the loaded reminder before its element is built.
		/// </summary>
		private void AddLinkedObjectElement(List<IElement> elements)
		{
			if (linkedObject != null)
			{
				linkedObject.Reminder = reminder;
			}

			linkedObjectElement = null;
			if (linkedObject != null)
			{
				linkedObjectElement = linkedObject.GetLinkedObjectElement();
				if (linkedObjectElement != null)
				{
					((Element)linkedObjectElement).CanRemove = true;
					((Element)linkedObjectElement).OnRemove += async (element) =>
					{
						// Removing the element clears the association, so GetReminder and Save
						// then send no linked object. Returning true lets the removal go ahead.
						linkedObject = null;
						changeLinkedObjectElement.Text = Localization.GetString("AssociateObject");
						return true;
					};
					if (elements != null)
					{
						elements.Add(linkedObjectElement);
					}
					else
					{
						AddElement(linkedObjectElement, linkedObjectHeaderElement, false);
						// Scrolls to the row after the new element, which in this layout is the
						// associate button.
						MakeElementVisible(Elements[Elements.IndexOf(linkedObjectElement) + 1]);
					}
				}
			}
		}

		/// <summary>
		/// Only a new reminder gets focus in the subject field on open.
		/// </summary>
		protected override void ActivateFirstElement()
		{
			if (isNew)
			{
				FocusElement(subjectElement);
			}
		}

		/// <summary>
		/// Builds a reminder from the current element values. Fields this form does not edit are
		/// copied from the loaded reminder, so they never show up as differences. Example: date
		/// switch on with date D and time 09:30 gives D at 09:30; with the time switch off it gives
		/// D at 00:00; with the date switch off it gives DateTime.MinValue whatever the time switch
		/// says.
		/// </summary>
		private Reminder GetReminder()
		{
			var newReminder = new Reminder();
			newReminder.Guid = reminder.Guid;
			newReminder.Subject = subjectElement.Text;
			if (assignedToElement.Value is UserBase)
			{
				newReminder.AssignedTo = (UserBase)assignedToElement.Value;
			}
			else
			{
				newReminder.AssignedTo = null;
			}

			if (dateKnownElement.SwitchValue)
			{
				if (timeKnownElement.SwitchValue)
				{
					newReminder.DateTime = dateElement.DateTime.Date + timeElement.DateTime.TimeOfDay;
				}
				else
				{
					newReminder.DateTime = dateElement.DateTime.Date;
				}
			}
			else
			{
				newReminder.DateTime = DateTime.MinValue;
			}

			// Notes get their line breaks normalized and are trimmed; a null text stays null.
			newReminder.Notes = notesElement.Text != null ? Text.NormalizeLineBreaks(notesElement.Text).Trim() : null;
			newReminder.LinkedObject = linkedObject;
			newReminder.BirthdayContactGuid = reminder.BirthdayContactGuid;
			newReminder.CreatedBy = reminder.CreatedBy;
			newReminder.IsBirthday = reminder.IsBirthday;
			newReminder.RecurrenceRules = reminder.RecurrenceRules;
			newReminder.Alarms = reminder.Alarms;
			return newReminder;
		}

		public override bool Modified
		{
			get
			{
				// Reads the elements through GetReminder, so this is only valid after GetElements
				// has built them.
				return EditGroupedList.IsDifferent(reminder, GetReminder());
			}
		}

		public override async Task<bool> Save()
		{
			var changed = false;
			// GetDifferences reduces the form state to a Reminder holding the differences from the
			// loaded one and sets changed; with no changes Save succeeds without calling the
			// server.
			var modifiedReminder = (Reminder)GetDifferences(reminder, GetReminder(), isNew, out changed);
			if (!changed)
			{
				return true;
			}

			var result = await Client.PostOrGetAsync(new RemindersActionsRequest { Kind = isNew ? RemindersActionsRequestKinds.Create : RemindersActionsRequestKinds.Edit, Reminder = modifiedReminder });
			if (result.Ok)
			{
				if (result.Reminder != null)
				{
					// The refresh runs only when the server returns the saved reminder;
					// ShowInOverview defaults to false when absent.
					await Refreshs.InvokeRefreshReminder(result.Reminder, result.ShowInOverview ?? false, result.ShowForUsersAndGroups, result.ShowForContactsAndContactPersons);
				}

				return true;
			}
			else
			{
				// The server error is kept and false is returned, so the caller knows the save did
				// not happen.
				saveErrorMessage = result.Error;
				return false;
			}
		}

		/// <summary>
		/// Only its Guid is used, to load the full reminder.
		/// </summary>
		private ReminderBase reminderToLoad;

		/// <summary>
		/// A year of 1900 or earlier means none was given.
		/// </summary>
		private DateTime dateTimeForNewReminder;

		private string descriptionForNewReminder;

		private IReminderLinkedObject linkedObjectForNewReminder;

		/// <summary>
		/// The reminder as loaded from the server, used as the baseline for Modified and Save.
		/// </summary>
		private Reminder reminder;

		private bool isNew;

		private List<UserBase> assignedToValues;

		/// <summary>
		/// The current association; null when none is set or after the user removes it.
		/// </summary>
		private ReminderLinkedObject linkedObject;

		private TextEditElement subjectElement;

		private PickerEditElement assignedToElement;

		private DateTimeEditElement dateElement;

		private LabelWithSwitchElement dateKnownElement;

		private DateTimeEditElement timeElement;

		private LabelWithSwitchElement timeKnownElement;

		private HeaderElement linkedObjectHeaderElement;

		private IElement linkedObjectElement;

		private ImageLabelElement changeLinkedObjectElement;

		private TextEditElement notesElement;
	}
}
