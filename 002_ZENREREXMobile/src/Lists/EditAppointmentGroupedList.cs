/*
 * Builds and runs the edit form for one appointment. GetElements loads either an existing
 * appointment by Guid or a server-prepared template for a new one, and keeps it in the appointment
 * field as the baseline. It then emits read-only labels or editors, depending on canModify, on
 * canModifyPersonalData and on whether the 5.5 version check passes. Handlers on the editors keep
 * end, reminder and alarm values in step while the user edits. GetAppointment reads the editors
 * back into a fresh Appointment, and Modified and Save compare that with the baseline, with Save
 * sending only the differences. GetElements must run before Modified, Save or the participant
 * actions, because they all read the baseline and the element fields it fills.
 */
using System;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using System.Collections.Generic;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using ServiceStack.ServiceHost;
using System.Threading.Tasks;

namespace ZENREREX.Mobile.Lists
{
	/// <summary>
	/// Each editable field is held in a field of its own, so that GetAppointment can read it back
	/// later. When canModify is false that field stays null, and GetAppointment falls back to the
	/// baseline value for it. Participants and links are kept in working lists of their own,
	/// separate from the lists of the baseline appointment.
	/// </summary>
	public class EditAppointmentGroupedList : EditGroupedList
	{
		/// <summary>
		/// A null appointment marks a new appointment. Every ForNewAppointment argument is read
		/// only on that path, and assignedToForNewAppointment must then be non-null, because its
		/// Guid is dereferenced in the template request.
		/// </summary>
		public EditAppointmentGroupedList(AppointmentBase appointment, DateTime dateTimeForNewAppointment, UserBase assignedToForNewAppointment, string descriptionForNewAppointment, List<IAppointmentParticipant> participantsForNewAppointment, List<IAppointmentLinkedObject> linkedObjectsForNewAppointment)
		{
			appointmentToLoad = appointment;
			this.dateTimeForNewAppointment = dateTimeForNewAppointment;
			this.assignedToForNewAppointment = assignedToForNewAppointment;
			this.descriptionForNewAppointment = descriptionForNewAppointment;
			this.participantsForNewAppointment = participantsForNewAppointment;
			this.linkedObjectsForNewAppointment = linkedObjectsForNewAppointment;
			// isNew later picks AddAppointment or ModifyAppointment in Save. It also decides
			// whether ActivateFirstElement focuses the subject, and whether a pre-5.5 reminder is
			// marked Added.
			this.isNew = appointment == null;
		}

		/// <summary>
		/// Fetches the appointment, fixes the two permission flags, and returns the element list in
		/// display order. The order is General, then times, then reminders or alarms, then
		/// participants, links, notes and personal notes. Several elements are also stored in
		/// fields, and handlers attached here read those fields, so the fields are only valid after
		/// this method has run.
		/// </summary>
		protected async override Task<List<IElement>> GetElements()
		{
			List<IElement> elements = new List<IElement>();
			if (appointmentToLoad != null)
			{
				// A single request returns the appointment together with the value lists for the
				// assignee and category pickers.
				var response = await Client.GetAsync<AppointmentsResponse>(new AppointmentsRequest() {Kind = AppointmentsRequestKinds.Appointment, Guid = appointmentToLoad.Guid});
				appointment = response.Appointment;
				assignedToValues = response.AssignedToValues;
				categoryValues = response.CategoryValues;
				if (appointment.Reminder != null)
				{
					// The reminder subject is blanked on the object that becomes the baseline for
					// Modified and Save, so it takes no part in either comparison.
					appointment.Reminder.Subject = null;
				}
				// The working lists are rebuilt from the loaded appointment. They are new lists,
				// so adding or removing rows does not touch the baseline lists, although the
				// participant and link objects in them are shared.
				participants.Clear();
				if (appointment.Participants != null && appointment.Participants.Count > 0)
				{
					foreach (AppointmentParticipant participant in appointment.Participants)
					{
						participants.Add(participant);
					}
				}
				links.Clear();
				if (appointment.Links != null && appointment.Links.Count > 0)
				{
					foreach (AppointmentLink link in appointment.Links)
					{
						links.Add(link);
					}
				}
			}
			else
			{
				// Without a Guid, the request carries the assignee as Parent. The server answers
				// with a template appointment, which this method then fills with the values passed
				// to the constructor.
				var responseNew = await Client.GetAsync<AppointmentsResponse>(new AppointmentsRequest() {Kind = AppointmentsRequestKinds.Appointment, Parent = assignedToForNewAppointment.Guid});
				appointment = responseNew.Appointment;
				// A year of 1900 or earlier, such as DateTime.MinValue, means no date was given. A
				// given time of exactly 00:00 makes the new appointment all-day, while 14:30 does
				// not.
				if (dateTimeForNewAppointment.Year > 1900)
				{
					appointment.Start = dateTimeForNewAppointment;
					appointment.End = dateTimeForNewAppointment;
					appointment.AllDay = dateTimeForNewAppointment.Hour == 0 && dateTimeForNewAppointment.Minute == 0;
				}
				else if (!Client.ZENREREXVersionGreaterOrEqual("5.5"))
				{
					// Before 5.5, a new appointment with no given date starts at the next full
					// hour, for example 15:00 when the time now is 14:20. Its end is set to today
					// at midnight. At 23:xx the start rolls over to 00:00 of the next day.
					appointment.Start = DateTime.Now.Date.AddHours(DateTime.Now.Hour + 1);
					appointment.End = DateTime.Now.Date;
				}
				appointment.Subject = descriptionForNewAppointment;
				// Before 5.5, new appointments get a reminder 15 minutes before the start. Start
				// always has a value here, because both of the branches above set it when the 5.5
				// check fails.
				if (!Client.ZENREREXVersionGreaterOrEqual("5.5"))
				{
					appointment.Reminder = new ReminderForList();
					appointment.Reminder.Guid = Guid.NewGuid();
					appointment.Reminder.ModificationType = ModificationTypes.Added;
					appointment.Reminder.DateTime = appointment.Start.Value.AddMinutes(-15);
				}
				assignedToValues = responseNew.AssignedToValues;
				categoryValues = responseNew.CategoryValues;
				participants.Clear();
				if (participantsForNewAppointment != null && participantsForNewAppointment.Count > 0)
				{
					foreach (IAppointmentParticipant participant in participantsForNewAppointment)
					{
						// The preset participants and linked objects are wrapped in concrete
						// AppointmentParticipant and AppointmentLink objects. The same objects are
						// then placed into the template's own lists, so they count as part of the
						// baseline.
						participants.Add(new AppointmentParticipant(participant));
					}
				}
				appointment.Participants = new List<AppointmentParticipant>();
				foreach (AppointmentParticipant participant in participants)
				{
					appointment.Participants.Add(participant);
				}
				links.Clear();
				if (linkedObjectsForNewAppointment != null && linkedObjectsForNewAppointment.Count > 0)
				{
					foreach (IAppointmentLinkedObject link in linkedObjectsForNewAppointment)
					{
						links.Add(new AppointmentLink(link));
					}
				}
				appointment.Links = new List<AppointmentLink>();
				foreach (AppointmentLink link in links)
				{
					appointment.Links.Add(link);
				}
			}
			// A null appointment from the server leaves the form empty and sets both permission
			// flags to false in the final else branch.
			if (appointment != null)
			{
				appointment.LinkSubEntries ();
				// On 5.5, a user who is not the organizer can never edit the shared fields, and a
				// warning row explains why. Otherwise, and on older versions, only CanModify ==
				// true allows editing; null counts as false.
				if (Client.ZENREREXVersionGreaterOrEqual("5.5")) {
					if (appointment.NotOrganizer == true)
					{
						canModify = false;
						elements.Add(new ImageLabelElement(Client.ImageFromName("Warning"), Localization.GetString("EditAppointment.NotOrganizer"))
						{
							MultiLine = true,
							Clickable = false,
							FontSize = FontSizes.Small,
							ImageVerticalAlignment = VerticalAlignments.Top,
							TextHorizontalAlignment = HorizontalAlignments.Left,
							TextVerticalAlignment = VerticalAlignments.Top
						});
					} else {
						canModify = appointment.CanModify == true;
					}
				} else {
					canModify = appointment.CanModify == true;
				}
				if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
				{
					// Personal data covers travel time, alarms and personal notes, and can be
					// edited only on 5.5 by an affected user. The OnlyPersonalData warning is
					// skipped when the NotOrganizer warning was already added, so at most one of
					// the two appears.
					if (appointment.IsAffectedUser == true)
					{
						canModifyPersonalData = true;
						if (!canModify)
						{
							if (appointment.NotOrganizer != true)
							{
								elements.Add(new ImageLabelElement(Client.ImageFromName("Warning"), Localization.GetString("EditAppointment.OnlyPersonalData"))
								{
									MultiLine = true,
									Clickable = false,
									FontSize = FontSizes.Small,
									ImageVerticalAlignment = VerticalAlignments.Top,
									TextHorizontalAlignment = HorizontalAlignments.Left,
									TextVerticalAlignment = VerticalAlignments.Top
								});
							}
						}
					}
					else
					{
						canModifyPersonalData = false;
						elements.Add(new ImageLabelElement(Client.ImageFromName("Warning"), Localization.GetString("EditAppointment.NotAffectedUser"))
						{
							MultiLine = true,
							Clickable = false,
							FontSize = FontSizes.Small,
							ImageVerticalAlignment = VerticalAlignments.Top,
							TextHorizontalAlignment = HorizontalAlignments.Left,
							TextVerticalAlignment = VerticalAlignments.Top
						});
					}
				}
				else
				{
					canModifyPersonalData = false;
				}
				// From here on, most fields come in two forms: a gray, non-clickable label when
				// canModify is false, or an editor stored in a field when it is true.
				elements.Add(new HeaderElement(Localization.GetString("General")));
				if (!canModify)
				{
					elements.Add(new LabelElement(appointment.Subject, Color.ForegroundGray, true) {Clickable = false});
				} else {
					subjectElement = new TextEditElement(Text.Trim(appointment.Subject), false, Localization.GetString("Description"));
					elements.Add(subjectElement);
				}
				if (!canModify)
				{
					elements.Add(new UserOrGroupElement(Client.ImageFromName("UserGroup"), Localization.GetString("AssignedTo2"), appointment.AssignedTo) {TextColor = Color.ForegroundGray, RightTextColor = Color.ForegroundGray, Clickable = false});
				} else {
					assignedToElement = new PickerEditElement(Localization.GetString("AssignedTo2"), appointment.AssignedTo, assignedToValues);
					assignedToElement.Image = Client.ImageFromName("UserGroup");
					assignedToElement.TextColor = Color.ForegroundGray;
					// A new assignee can have different categories, so LoadCategories refetches
					// the category list whenever the assignee changes.
					assignedToElement.ValueChanged += (a, c) =>
					{
						LoadCategories();
					};
					elements.Add(assignedToElement);
				}
				if (!canModify)
				{
					elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Category"), Localization.GetString("Category"), appointment.Category != null ? appointment.Category.ToString() : "")
					{Clickable = false, RightTextShowCompletely = false, TextColor = Color.ForegroundGray, RightTextColor = Color.ForegroundGray});
				} else {
					// AllowNullValue lets the user clear the category. GetAppointment then sends a
					// null Category.
					categoriesElement = new PickerEditElement(Localization.GetString("Category"), appointment.Category, categoryValues) {AllowNullValue = true};
					categoriesElement.Image = Client.ImageFromName("Category");
					categoriesElement.TextColor = Color.ForegroundGray;
					elements.Add(categoriesElement);
				}
				if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
				{
					// The order Busy, Tentative, Free matters. GetAppointment maps picker index 1
					// to Tentative and index 2 to Free, and anything else, including Busy at index
					// 0, to a null Type.
					List<string> ats = new List<string>();
					ats.Add(Localization.GetString("Appointment.Busy"));
					ats.Add(Localization.GetString("Appointment.Tentative"));
					ats.Add(Localization.GetString("Appointment.Free"));
					string type;
					// A null Type is shown as Busy, which matches how GetAppointment saves Busy
					// back as null.
					switch (appointment.Type ?? AppointmentTypes.Busy)
					{
					case AppointmentTypes.Tentative:
						type = Localization.GetString("Appointment.Tentative");
						break;
					case AppointmentTypes.Free:
						type = Localization.GetString("Appointment.Free");
						break;
					default:
						type = Localization.GetString("Appointment.Busy");
						break;
					}
					if (!canModify)
					{
						elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Empty"), Localization.GetString("Appointment.Type"), type)
						{Clickable = false, RightTextShowCompletely = false, TextColor = Color.ForegroundGray, RightTextColor = Color.ForegroundGray});
					} else {
						// The picker holds localized strings, not enum values. The selected type
						// is recovered only through its position in ats.
						typeElement = new PickerEditElement(Localization.GetString("Appointment.Type"), type, ats) {AllowNullValue = false};
						typeElement.Image = Client.ImageFromName("Empty");
						typeElement.HideEmptyImage = false;
						typeElement.TextColor = Color.ForegroundGray;
						elements.Add(typeElement);
					}
					if (!canModify)
					{
						// In read-only mode the locality row appears only when the trimmed text is
						// not empty.
						string locality = Text.Trim(appointment.Locality);
						if (locality.Length > 0) {
							elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Address"), Localization.GetString("Locality"), locality)
							{Clickable = false, RightTextShowCompletely = false, TextColor = Color.ForegroundGray, RightTextColor = Color.ForegroundGray});
						}
					} else {
						localityElement = new ImageLabelWithTextEditElement(Client.ImageFromName("Address"), "", appointment.Locality);
						localityElement.ShowText = false;
						localityElement.PlaceHolderText = Localization.GetString("Locality");
						localityElement.TextColor = Color.ForegroundGray;
						localityElement.AlignWithText = false;
						elements.Add(localityElement);
					}
					if (canModifyPersonalData)
					{
						// The travel time is shown as a time of day on today's date; for example,
						// 1h30 becomes today at 01:30. GetAppointment reads back only TimeOfDay,
						// so the date part is never used.
						travelTimeElement = new DateTimeEditElement(Localization.GetString("TravelTime"), DateTime.Now.Date + (appointment.TravelTime ?? TimeSpan.Zero), DateTimeEditElement.Kinds.Time, false, false);
						travelTimeElement.Image = Client.ImageFromName("Map");
						travelTimeElement.TextColor = Color.ForegroundGray;
						// A change of travel time switches the alarm captions between the "before
						// travel time" wording and the plain wording. Both caption lists have the
						// same 23 positions, so each selection is carried over by index rather
						// than by text.
						travelTimeElement.DateTimeChanged += (a, c) =>
						{
							BeginUpdates();
							try {
								// The indices are captured before Values is replaced, because the
								// old caption string will not be found in the new list. An index
								// of -1 means that picker does not exist.
								int alarmIndex = alarmElement != null ? alarmElement.Values.IndexOf(alarmElement.Value) : - 1;
								int alarm2Index = alarm2Element != null ? alarm2Element.Values.IndexOf(alarm2Element.Value) : - 1;
								if (alarmElement != null) {
									alarmElement.Values = GetAlarmValues();
								}
								if (alarm2Element != null) {
									alarm2Element.Values = GetAlarmValues();
								}
								if (alarmIndex >= 0 && alarmElement != null) {
									alarmElement.Value = alarmElement.Values[alarmIndex];
								}
								if (alarm2Index >= 0 && alarm2Element != null) {
									alarm2Element.Value = alarm2Element.Values[alarm2Index];
								}
							} finally {
								EndUpdates();
							}
						};
						elements.Add(travelTimeElement);
					}
				}
				elements.Add(new HeaderElement(""));
				if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
				{
					// The all-day switch exists only on 5.5. Its handler is attached only when
					// canModify is true, because it uses startElement and endElement, and those
					// exist only in that case. Turning the switch on reduces both pickers to dates
					// only.
					allDayElement = new LabelWithSwitchElement(Localization.GetString("AllDay"), Color.ForegroundGray, appointment.AllDay.GetValueOrDefault(false));
					if (!canModify)
					{
						allDayElement.SwitchEnabled = false;
					}
					allDayElement.Image = Client.ImageFromName("Appointment");
					allDayElement.HideEmptyImage = false;
					allDayElement.TextColor = Color.ForegroundGray;
					if (canModify)
					{
						allDayElement.SwitchValueChanged += (a, c) =>
						{
							BeginUpdates();
							try {
								if (allDayElement.SwitchValue)
								{
									startElement.Kind = DateTimeEditElement.Kinds.Date;
									endElement.Kind = DateTimeEditElement.Kinds.Date;
								}
								else
								{
									startElement.Kind = DateTimeEditElement.Kinds.DateTime;
									endElement.Kind = DateTimeEditElement.Kinds.DateTime;
								}
							} finally {
								EndUpdates();
							}
						};
					}
					elements.Add(allDayElement);
				}
				// The read-only start shows date and time when HasStartTime is true, only the date
				// when it is false, and "unknown" when Start has no value.
				if (!canModify)
				{
					if (appointment.Start.HasValue)
					{
						if (appointment.HasStartTime) {
							elements.Add(new ImageLabelWithRightLabelElement(null, Localization.GetString("Appointment.Start"), Text.DateTimeToString(appointment.Start.Value)) {Clickable = false, TextColor = Color.ForegroundGray, RightTextColor = Color.ForegroundGray});
						} else {
							elements.Add(new ImageLabelWithRightLabelElement(null, Localization.GetString("Appointment.Start"), Text.DateToString(appointment.Start.Value)) {Clickable = false, TextColor = Color.ForegroundGray, RightTextColor = Color.ForegroundGray});
						}
					} else {
						elements.Add(new ImageLabelWithRightLabelElement(null, Localization.GetString("Appointment.Start"), Localization.GetStringLower("Unknown")) {Clickable = false, TextColor = Color.ForegroundGray, RightTextColor = Color.ForegroundGray});
					}
					if (appointment.End.HasValue)
					{
						if (appointment.HasEndTime)
						{
							elements.Add(new ImageLabelWithRightLabelElement(null, Localization.GetString("Appointment.End"), Text.DateTimeToString(appointment.End.Value)) {Clickable = false, TextColor = Color.ForegroundGray, RightTextColor = Color.ForegroundGray});
						} else {
							// An end without a time is shown only when it adds information: the
							// start is missing, the end falls on another day, or the appointment
							// is all-day. A missing End shows no row at all.
							if (!appointment.Start.HasValue || appointment.End.Value.Date != appointment.Start.Value.Date || appointment.AllDay.GetValueOrDefault(false))
							{
								elements.Add(new ImageLabelWithRightLabelElement(null, Localization.GetString("Appointment.End"), Text.DateToString(appointment.End.Value)) {Clickable = false, TextColor = Color.ForegroundGray, RightTextColor = Color.ForegroundGray});
							}
						}
					}
				} else {
					// A missing start is passed to the picker as DateTime.MinValue. The picker
					// begins as a date-only picker, and its Kind is then set from AllDay on 5.5 or
					// from HasStartTime on older versions.
					startElement = new DateTimeEditElement(Localization.GetString("Appointment.Start"), appointment.Start.HasValue ? appointment.Start.Value : DateTime.MinValue, DateTimeEditElement.Kinds.Date, true, true);
					if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
					{
						startElement.HideEmptyImage = false;
					} else {
						startElement.Image = Client.ImageFromName("Appointment");
					}
					startElement.TextColor = Color.ForegroundGray;
					if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
					{
						if (appointment.AllDay.GetValueOrDefault(false))
						{
							startElement.Kind = DateTimeEditElement.Kinds.Date;
						} else {
							startElement.Kind = DateTimeEditElement.Kinds.DateTime;
						}
					} else {
						if (appointment.HasStartTime)
						{
							startElement.Kind = DateTimeEditElement.Kinds.DateTime;
						}
					}
					if (!Client.ZENREREXVersionGreaterOrEqual("5.5"))
					{
						// Before 5.5, a separate Time switch under each date decides whether that
						// date carries a time. GetAppointment and the start-change handler both
						// read these switches to choose between the full value and its Date part.
						startTimeKnownElement = new LabelWithSwitchElement(Localization.GetString("Time"), Color.ForegroundGray, appointment.HasStartTime);
						startTimeKnownElement.HideEmptyImage = false;
						startTimeKnownElement.TextColor = Color.ForegroundGray;
						startTimeKnownElement.SwitchValueChanged += (a, c) =>
						{
							BeginUpdates();
							try {
								if (startTimeKnownElement.SwitchValue)
								{
									startElement.Kind = DateTimeEditElement.Kinds.DateTime;
									// Turning the time on for a start still at 00:00 moves it to
									// the next full hour after the current time, for example 15:00
									// when it is now 14:20. The picker is opened only after
									// EndUpdates, once the new Kind is in place.
									if (startElement.DateTime.Hour == 0 && startElement.DateTime.Minute == 0)
									{
										startElement.DateTime = startElement.DateTime.Date.AddHours(DateTime.Now.Hour + 1);
									}
								}
								else
								{
									startElement.Kind = DateTimeEditElement.Kinds.Date;
								}
							} finally {
								EndUpdates();
							}
							if (startTimeKnownElement.SwitchValue) {
								startElement.ShowPicker();
							}
						};
						elements.Add(startElement);
						elements.Add(startTimeKnownElement);
					} else {
						elements.Add(startElement);
					}
					endElement = new DateTimeEditElement(Localization.GetString("Appointment.End"), appointment.End.HasValue ? appointment.End.Value : DateTime.MinValue, DateTimeEditElement.Kinds.Date, true, true);
					endElement.HideEmptyImage = false;
					endElement.TextColor = Color.ForegroundGray;
					if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
					{
						if (appointment.AllDay.GetValueOrDefault(false))
						{
							endElement.Kind = DateTimeEditElement.Kinds.Date;
						} else {
							endElement.Kind = DateTimeEditElement.Kinds.DateTime;
						}
					} else {
						if (appointment.HasEndTime)
						{
							endElement.Kind = DateTimeEditElement.Kinds.DateTime;
						}
					}
					if (!Client.ZENREREXVersionGreaterOrEqual("5.5"))
					{
						endTimeKnownElement = new LabelWithSwitchElement(Localization.GetString("Time"), Color.ForegroundGray, appointment.HasEndTime);
						endTimeKnownElement.HideEmptyImage = false;
						endTimeKnownElement.TextColor = Color.ForegroundGray;
						endTimeKnownElement.SwitchValueChanged += (a, c) =>
						{
							BeginUpdates();
							try {
								if (endTimeKnownElement.SwitchValue)
								{
									endElement.Kind = DateTimeEditElement.Kinds.DateTime;
									// An end still at 00:00 takes the start's time of day. For
									// example, a start at 10:30 moves the end's date to 10:30.
									if (endElement.DateTime.Hour == 0 && endElement.DateTime.Minute == 0)
									{
										endElement.DateTime = endElement.DateTime.Date + startElement.DateTime.TimeOfDay;
									}
								}
								else
								{
									endElement.Kind = DateTimeEditElement.Kinds.Date;
								}
							} finally {
								EndUpdates();
							}
							if (endTimeKnownElement.SwitchValue) {
								endElement.ShowPicker();
							}
						};
						elements.Add(endElement);
						elements.Add(endTimeKnownElement);
					} else {
						elements.Add(endElement);
					}
				}
				// On 5.5, personal-data users get up to two alarm pickers. Older versions get a
				// single reminder date and time with an on/off switch.
				if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
				{
					if (canModifyPersonalData)
					{
						List<string> alarmValues = GetAlarmValues();
						List<Alarm> startAlarms = new List<Alarm>();
						if (appointment.Alarms != null && appointment.Alarms.Count > 0)
						{
							foreach (Alarm alarm in appointment.Alarms)
							{
								// A null alarm type counts as Timespan. Only Timespan alarms that
								// have an offset are offered for preselection in the pickers.
								switch (alarm.Type ?? AlarmTypes.Timespan) {
								case AlarmTypes.Timespan:
									if (alarm.TimeSpan != null)
									{
										startAlarms.Add(alarm);
									}
									break;
								}
							}
						}
						elements.Add(new HeaderElement(""));
						// Index 0 means no alarm. Offsets in minutes map to picker positions: 0
						// maps to 1, -15 to 4, -90 to 8, -1440 (one day) to 13, and -40320 (four
						// weeks) to 22. An offset with no matching case, such as -20, leaves index
						// 0. This table must stay the exact inverse of the switch in
						// GetAppointment and in the same order as GetAlarmValues.
						int index = 0;
						if (startAlarms.Count > 0) {
							if ((startAlarms[0].Type ?? AlarmTypes.Timespan) == AlarmTypes.Timespan) {
								// Convert.ToInt32 rounds TotalMinutes, so a stored offset of -14.6
								// minutes counts as -15 and selects index 4.
								int timeSpan = Convert.ToInt32(startAlarms[0].TimeSpan.Value.TotalMinutes);
								switch (timeSpan) {
								case 0:
									index = 1;
									break;
								case -5:
									index = 2;
									break;
								case -10:
									index = 3;
									break;
								case -15:
									index = 4;
									break;
								case -30:
									index = 5;
									break;
								case -45:
									index = 6;
									break;
								case -60:
									index = 7;
									break;
								case -90:
									index = 8;
									break;
								case -120:
									index = 9;
									break;
								case -180:
									index = 10;
									break;
								case -240:
									index = 11;
									break;
								case -300:
									index = 12;
									break;
								case -1440:
									index = 13;
									break;
								case -2880:
									index = 14;
									break;
								case -4320:
									index = 15;
									break;
								case -5760:
									index = 16;
									break;
								case -7200:
									index = 17;
									break;
								case -8640:
									index = 18;
									break;
								case -10080:
									index = 19;
									break;
								case -20160:
									index = 20;
									break;
								case -30240:
									index = 21;
									break;
								case -40320:
									index = 22;
									break;
								}
							}
						}
						// Choosing a real alarm, at any index above 0, in the first picker inserts
						// the second picker after it. Choosing no alarm removes the second picker,
						// but only if the second picker also shows no alarm. alarm2Element is
						// assigned further down, before any ValueChanged can fire, so the handler
						// can always read it.
						alarmElement = new PickerEditElement(Localization.GetString("Reminder"), alarmValues[index], alarmValues);
						alarmElement.Image = Client.ImageFromName("Reminder");
						alarmElement.ValueChanged += (a, c) => 
						{
							BeginUpdates();
							try {
								if (alarmElement.Value is string && alarmValues.IndexOf((string)alarmElement.Value) > 0) {
									if (!ContainsElement(alarm2Element)) {
										AddElement(alarm2Element, alarmElement);
									}
								} else if (!(alarm2Element.Value is string) || alarmValues.IndexOf((string)alarm2Element.Value) <= 0) {
									if (ContainsElement(alarm2Element)) {
										RemoveElement(alarm2Element);
									}
								}
							} finally {
								EndUpdates();
							}
						};
						elements.Add(alarmElement);
						int index2 = 0;
						// The second alarm comes from the second Timespan alarm, in the order in
						// which the appointment lists them.
						if (startAlarms.Count > 1) {
							if ((startAlarms[1].Type ?? AlarmTypes.Timespan) == AlarmTypes.Timespan) {
								int timeSpan = Convert.ToInt32(startAlarms[1].TimeSpan.Value.TotalMinutes);
								switch (timeSpan) {
								case 0:
									index2 = 1;
									break;
								case -5:
									index2 = 2;
									break;
								case -10:
									index2 = 3;
									break;
								case -15:
									index2 = 4;
									break;
								case -30:
									index2 = 5;
									break;
								case -45:
									index2 = 6;
									break;
								case -60:
									index2 = 7;
									break;
								case -90:
									index2 = 8;
									break;
								case -120:
									index2 = 9;
									break;
								case -180:
									index2 = 10;
									break;
								case -240:
									index2 = 11;
									break;
								case -300:
									index2 = 12;
									break;
								case -1440:
									index2 = 13;
									break;
								case -2880:
									index2 = 14;
									break;
								case -4320:
									index2 = 15;
									break;
								case -5760:
									index2 = 16;
									break;
								case -7200:
									index2 = 17;
									break;
								case -8640:
									index2 = 18;
									break;
								case -10080:
									index2 = 19;
									break;
								case -20160:
									index2 = 20;
									break;
								case -30240:
									index2 = 21;
									break;
								case -40320:
									index2 = 22;
									break;
								}
							}
						}
						// alarm2Element is always created, but it is shown at first only when
						// either picker starts with a real alarm.
						alarm2Element = new PickerEditElement("", alarmValues[index2], alarmValues);
						if (index > 0 || index2 > 0) {
							elements.Add(alarm2Element);
						}
					}
				} else {
					// A reminder counts as set only when its DateTime year is after 1900. When it
					// is set, the picker row appears with the "Reminder" caption and the switch
					// row loses its caption and image. When it is not set, only the switch row
					// appears, carrying the caption and the image.
					reminderElement = new DateTimeEditElement("", appointment.Reminder != null && appointment.Reminder.DateTime != null ? appointment.Reminder.DateTime.Value : DateTime.MinValue, DateTimeEditElement.Kinds.DateTime, true, true);
					reminderElement.Image = Client.ImageFromName("Reminder");
					reminderElement.HideEmptyImage = false;
					reminderElement.TextColor = Color.ForegroundGray;
					reminderSetElement = new LabelWithSwitchElement("", Color.ForegroundGray, appointment.Reminder != null && appointment.Reminder.DateTime != null && appointment.Reminder.DateTime.Value.Year > 1900);
					reminderSetElement.HideEmptyImage = false;
					reminderSetElement.TextColor = Color.ForegroundGray;
					reminderSetElement.SwitchValueChanged += (a, c) =>
					{
						BeginUpdates();
						try {
							if (reminderSetElement.SwitchValue)
							{
								reminderElement.Text = Localization.GetString("Reminder");
								reminderSetElement.Text = "";
								reminderSetElement.Image = null;
								// A picker with no real date yet gets a default of 15 minutes
								// before the start; for example, a start at 10:00 gives 09:45.
								if (reminderElement.DateTime.Year <= 1900) {
									reminderElement.DateTime = startElement.DateTime.AddMinutes(-15);
								}
								RefreshElement(reminderSetElement, true);
								if (!ContainsElement(reminderElement))
								{
									reminderSetElement.Image = null;
									// The picker is inserted relative to endTimeKnownElement,
									// which gives the same order as the initial layout: the end
									// rows first, then the reminder picker, then the switch.
									AddElement(reminderElement, endTimeKnownElement);
								}
							}
							else
							{
								reminderElement.Text = "";
								reminderSetElement.Text = Localization.GetString("Reminder");
								reminderSetElement.Image = Client.ImageFromName("Appointment");
								RefreshElement(reminderSetElement, true);
								if (ContainsElement(reminderElement))
								{
									RemoveElement(reminderElement);
								}
								reminderSetElement.Image = Client.ImageFromName("Reminder");
							}
						} finally {
							EndUpdates();
						}
						// The picker is opened or closed only after EndUpdates, once the rows have
						// settled.
						if (reminderSetElement.SwitchValue)
						{
							reminderElement.ShowPicker();
						}
						else
						{
							reminderElement.HidePicker();
						}
					};
					if (appointment.Reminder != null && appointment.Reminder.DateTime != null && appointment.Reminder.DateTime.Value.Year > 1900)
					{
						reminderElement.Text = Localization.GetString("Reminder");
						reminderSetElement.Text = "";
						reminderSetElement.Image = null;
						elements.Add(reminderElement);
						elements.Add(reminderSetElement);
					}
					else
					{
						reminderElement.Text = "";
						reminderSetElement.Text = Localization.GetString("Reminder");
						reminderSetElement.Image = Client.ImageFromName("Reminder");
						elements.Add(reminderSetElement);
					}
				}
				// The participants header is always added, because ReloadParticipants inserts rows
				// after it even when the list starts empty. The links header exists only if links
				// were present when the form was built.
				participantsHeaderElement = new HeaderElement(Localization.GetString("Participants"));
				elements.Add(participantsHeaderElement);
				AddParticipants(elements);
				if (links.Count > 0)
				{
					linksHeaderElement = new HeaderElement(Localization.GetString("Links"));
					elements.Add(linksHeaderElement);
					AddLinks(elements);
				}
				if (!canModify)
				{
					// Read-only notes appear only when their trimmed text is not empty.
					string notes = Text.Trim(appointment.Notes);
					if (notes.Length > 0)
					{
						elements.Add(new HeaderElement(Localization.GetString("Notes")));
						elements.Add(new LabelElement(notes, true) {Clickable = false, FontBold = false, MaximumHeight = 0, TextColor = Color.ForegroundGray});
					}
				}
				else
				{
					elements.Add(new HeaderElement(Localization.GetString("Notes")));
					notesElement = new TextEditElement(Text.Trim(appointment.Notes), true, "");
					notesElement.MaximumHeight = 0;
					elements.Add(notesElement);
				}
				if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
				{
					if (canModifyPersonalData)
					{
						elements.Add(new HeaderElement(Localization.GetString("PersonalNotes")));
						personalNotesElement = new TextEditElement(Text.Trim(appointment.PersonalNotes), true, "");
						personalNotesElement.MaximumHeight = 0;
						elements.Add(personalNotesElement);
					}
				}
				// lastStart is the reference that the start-change handler measures its shift
				// against. Before 5.5, with the Time switch off, only the date counts, so a time
				// left inside the picker does not shift anything.
				if (Client.ZENREREXVersionGreaterOrEqual("5.5") || startElement == null)
				{
					if (startElement != null) {
						lastStart = startElement.DateTime;
					} else {
						lastStart = appointment.Start != null ? appointment.Start.Value : DateTime.MinValue;
					}
				}
				else if (startTimeKnownElement.SwitchValue)
				{
					lastStart = startElement.DateTime;
				} else {
					lastStart = startElement.DateTime.Date;
				}
				if (startElement != null) {
					// The handler is attached only when the start editor exists. On 5.5 the end
					// keeps its duration, so moving the start from 10:00 to 11:30 moves an end at
					// 11:00 to 12:30.
					startElement.DateTimeChanged += (a, c) =>
					{
						DateTime start;
						if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
						{
							start = startElement.DateTime;
						}
						else
						{
							if (startTimeKnownElement.SwitchValue)
							{
								start = startElement.DateTime;
							}
							else
							{
								start = startElement.DateTime.Date;
							}
						}
						if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
						{
							endElement.DateTime = endElement.DateTime + (start - lastStart);
						}
						else
						{
							// Before 5.5, the end takes the new start's date and keeps its own
							// time of day. The reminder is adjusted only once the start has a
							// time, or once it has already been adjusted.
							endElement.DateTime = startElement.DateTime.Date + endElement.DateTime.TimeOfDay;
							if (start.Hour != 0 || start.Minute != 0 || reminderDateTimeSet)
							{
								DateTime newDateTime;
								// An existing reminder moves by the same amount as the start: a
								// start moved from 10:00 to 13:00 turns a 09:45 reminder into
								// 12:45. A missing reminder becomes start minus 15 minutes. A
								// result of exactly 00:00 clears the reminder to
								// DateTime.MinValue.
								if (reminderElement.DateTime.Year > 1900)
								{
									newDateTime = reminderElement.DateTime.Date + reminderElement.DateTime.TimeOfDay + (start - lastStart);
								}
								else
								{
									newDateTime = start.AddMinutes(-15);
								}
								reminderElement.DateTime = newDateTime;
								if (newDateTime.Hour != 0 || newDateTime.Minute != 0)
								{
									reminderElement.DateTime = newDateTime;
								}
								else
								{
									reminderElement.DateTime = DateTime.MinValue;
								}
								reminderDateTimeSet = true;
							}
						}
						// Storing the new start here makes the next change shift by its own
						// difference, not by the total difference since the form was built.
						lastStart = start;
					};
				}
			} else {
				canModify = false;
				canModifyPersonalData = false;
			}
			return elements;
		}

		/// <summary>
		/// Clears every element field before the base disposal runs. participantsElements and
		/// linksElements become null as well, so ReloadParticipants and ReloadLinks must not run
		/// after this.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			subjectElement = null;
			assignedToElement = null;
			categoriesElement = null;
			typeElement = null;
			localityElement = null;
			travelTimeElement = null;
			allDayElement = null;
			startElement = null;
			startTimeKnownElement = null;
			endElement = null;
			endTimeKnownElement = null;
			alarmElement = null;
			alarm2Element = null;
			reminderElement = null;
			reminderSetElement = null;
			participantsHeaderElement = null;
			participantsElements = null;
			linksHeaderElement = null;
			linksElements = null;
			notesElement = null;
			personalNotesElement = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Does nothing when categories cannot be edited. The server is asked only for an assignee
		/// that is a UserBase with a non-empty Guid; in every other case the picker gets an empty
		/// list. A selected category that is missing from the new list is cleared, so no category
		/// outside the list is saved.
		/// </summary>
		private async void LoadCategories()
		{
			if (categoriesElement == null) {
				return;
			}
			List<AppointmentsCategory> categories = null;
			if (assignedToElement != null && assignedToElement.Value is UserBase)
			{
				if (((UserBase)assignedToElement.Value).Guid.HasValue)
				{
					if (((UserBase)assignedToElement.Value).Guid.Value != Guid.Empty)
					{
						var categoriesResponse = await Client.GetAsync<AppointmentsResponse>(new AppointmentsRequest() {Kind = AppointmentsRequestKinds.CategoriesForUser, Parent = ((UserBase)assignedToElement.Value).Guid});
						categories = categoriesResponse.CategoryValues;
					}
				}
			}
			if (categories == null)
			{
				categories = new List<AppointmentsCategory>();
			}
			categoriesElement.Values = categories;
			if (!categoriesElement.Values.Contains(categoriesElement.Value))
			{
				categoriesElement.Value = null;
			}
		}

		/// <summary>
		/// Removes the participant rows currently shown, then AddParticipants(null) rebuilds them
		/// from the working list and inserts them after the header.
		/// </summary>
		private void ReloadParticipants()
		{
			foreach (IElement participantsElement in participantsElements)
			{
				RemoveElement(participantsElement, false);
			}
			AddParticipants(null);
		}

		/// <summary>
		/// Works in two modes. A non-null list receives the rows appended while GetElements builds
		/// the form; null inserts the rows into the live form after participantsHeaderElement. In
		/// both modes, participantsElements is refilled so that the next reload knows which rows to
		/// remove.
		/// </summary>
		private void AddParticipants(List<IElement> elements)
		{
			foreach (AppointmentParticipant participant in participants)
			{
				// Each participant is pointed at the baseline appointment before its row is built.
				participant.Appointment = appointment;
			}
			SortedList<string, AppointmentParticipant> sortedList = new SortedList<string, AppointmentParticipant>();
			foreach (AppointmentParticipant participant in participants)
			{
				// The sort order is: unknown type 0, group 1, person 2, resource 3, contact 4. A
				// person whose UserOrGroup is null sorts as a person, with order 2.
				int order;
				if (participant.ParticipantType != null)
				{
					switch (participant.ParticipantType) {
					case AppointmentParticipantTypes.Person:
						if (participant.UserOrGroup != null)
						{
							if (participant.UserOrGroup.IsUserGroup == true)
							{
								order = 1;
							} else {
								order = 2;
							}
						} else {
							order = 2;
						}
						break;
					case AppointmentParticipantTypes.Resource:
						order = 3;
						break;
					case AppointmentParticipantTypes.Contact:
						order = 4;
						break;
					default:
						order = 0;
						break;
					}
				} else {
					order = 0;
				}
				string name;
				if (participant.UserOrGroup != null)
				{
					name = Text.Trim(participant.UserOrGroup.Name);
				} else if (participant.Resource != null) {
					name = Text.Trim(participant.Resource.Name);
				} else if (participant.ContactOrContactPerson != null) {
					name = Text.Trim(participant.ContactOrContactPerson.Name);
				} else {
					name = "";
				}
				// The key is the order digit, then the trimmed name, then a fresh Guid. The Guid
				// keeps keys unique, because SortedList.Add throws on a duplicate key, for example
				// two participants of the same type with the same name. The random suffix only
				// decides the order among such equal entries.
				sortedList.Add(order.ToString() + name + Guid.NewGuid().ToString(), participant);
			}
			participantsElements.Clear();
			List<IElement> newElements = new List<IElement>();
			IElement lastElement = participantsHeaderElement;
			foreach (AppointmentParticipant participant in sortedList.Values)
			{
				Element participantElement = participant.GetParticipantElement();
				if (participantElement != null)
				{
					participantElement.Tag = participant;
					participantElement.CanRemove = true;
					// Removing a row also removes its participant from the working list, so
					// GetAppointment stops sending that participant.
					participantElement.OnRemove += new Element.RemovedEventHandler(async (Element element) =>
					{
						participants.Remove((AppointmentParticipant)element.Tag);
						return true;
					});
					participantsElements.Add(participantElement);
					if (elements != null) {
						elements.Add(participantElement);
					} else {
						newElements.Add(participantElement);
					}
				}
			}
			if (elements == null) {
				AddElements(newElements, lastElement, false);
				// Scrolls to the element right after the header. If no participant produced a row,
				// that is whatever element follows the header.
				MakeElementVisible(Elements[Elements.IndexOf(lastElement) + 1]);
			}
		}

		/// <summary>
		/// The selection list leaves out the current user, and any user, group or resource already
		/// in the working list, compared with ==. Each selection adds one participant and rebuilds
		/// the rows.
		/// </summary>
		internal async Task HandleAddUserGroupOrResourceAction()
		{
			Containers.SelectUserGroupOrResourceContainer container = new Containers.SelectUserGroupOrResourceContainer(Lists.UsersList.UsersListKinds.UsersGroupsAndResources);
			container.IncludeUserOrGroup += new Containers.SelectUserOrGroupContainer.IncludeUserOrGroupEventHandler((UserBase userOrGroup) =>
			{
				bool include = false;
				foreach (AppointmentParticipant participant in participants)
				{
					if (participant.UserOrGroup == userOrGroup)
					{
						include = true;
						break;
					}
				}
				return include == false && userOrGroup != Client.User;
			});
			container.IncludeResource += new Containers.SelectUserGroupOrResourceContainer.IncludeResourceEventHandler((AppointmentsResource resource) =>
			{
				bool include = false;
				foreach (AppointmentParticipant participant in participants)
				{
					if (participant.Resource == resource)
					{
						include = true;
						break;
					}
				}
				return include == false;
			});
			container.UserOrGroupSelected += new Containers.SelectUserOrGroupContainer.UserOrGroupSelectedEventHandler(async (UserBase userOrGroup) =>
			{
				participants.Add(new AppointmentParticipant(userOrGroup));
				ReloadParticipants();
			});
			container.ResourceSelected += new Containers.SelectUserGroupOrResourceContainer.ResourceSelectedEventHandler(async (AppointmentsResource resource) =>
			{
				participants.Add(new AppointmentParticipant(resource));
				ReloadParticipants();
			});
			await container.ShowModal();
		}

		/// <summary>
		/// Contacts and contact persons are added without any filter against entries already in the
		/// list.
		/// </summary>
		internal async Task HandleAddContactOrContactPersonAction()
		{
			Containers.SelectContactOrContactPersonContainer container = new Containers.SelectContactOrContactPersonContainer();
			container.ContactOrContactPersonSelected += new Containers.SelectContactOrContactPersonContainer.ContactOrContactPersonSelectedEventHandler(async (ContactBase contactOrContactPerson) =>
			{
				participants.Add(new AppointmentParticipant(contactOrContactPerson));
				ReloadParticipants();
			});
			await Global.ShowContainerInPopupOrModal(container);
		}

		private void ReloadLinks()
		{
			foreach (IElement element in linksElements)
			{
				RemoveElement(element, false);
			}
			AddLinks(null);
		}

		/// <summary>
		/// Unlike participants, links keep the order of the working list. In live mode each row is
		/// inserted after the previous one, so lastElement ends at the last link row, and the
		/// element after it is scrolled into view.
		/// </summary>
		private void AddLinks(List<IElement> elements)
		{
			linksElements.Clear();
			foreach (AppointmentLink link in links)
			{
				link.Appointment = appointment;
			}
			IElement lastElement = linksHeaderElement;
			foreach (AppointmentLink link in links)
			{
				Element linkElement = link.GetLinkedObjectElement();
				if (linkElement != null)
				{
					linkElement.Tag = link;
					linkElement.CanRemove = true;
					// Removing a link row also removes the link from the working list, so
					// GetAppointment stops sending it.
					linkElement.OnRemove += new Element.RemovedEventHandler(async (Element element) =>
					{
						links.Remove((AppointmentLink)element.Tag);
						return true;
					});
					linksElements.Add(linkElement);
					if (elements != null) {
						elements.Add(linkElement);
					} else {
						AddElement(linkElement, lastElement, false);
						lastElement = linkElement;
					}
				}
			}
			if (elements == null) {
				MakeElementVisible(Elements[Elements.IndexOf(lastElement) + 1]);
			}
		}

		/// <summary>
		/// Focus moves to the subject only for a new appointment whose subject is editable.
		/// </summary>
		protected override void ActivateFirstElement()
		{
			if (isNew && subjectElement != null)
			{
				FocusElement(subjectElement);
			}
		}

		/// <summary>
		/// Builds a fresh Appointment from the editors and keeps the Guid of the baseline. A field
		/// without an editor takes its baseline value, except travel time and personal notes, which
		/// become null. Both Modified and Save call this, so it must not change the baseline
		/// appointment.
		/// </summary>
		private Appointment GetAppointment()
		{
			Appointment newAppointment = new Appointment();
			newAppointment.Guid = appointment.Guid;
			if (subjectElement != null)
			{
				newAppointment.Subject = subjectElement.Text;
			}
			else
			{
				newAppointment.Subject = appointment.Subject;
			}
			if (assignedToElement != null)
			{
				if (assignedToElement.Value is UserBase)
				{
					newAppointment.AssignedTo = (UserBase)assignedToElement.Value;
				}
				else
				{
					newAppointment.AssignedTo = null;
				}
			}
			else
			{
				newAppointment.AssignedTo = appointment.AssignedTo;
			}
			if (categoriesElement != null)
			{
				if (categoriesElement.Value is AppointmentsCategory)
				{
					newAppointment.Category = (AppointmentsCategory)categoriesElement.Value;
				} else {
					newAppointment.Category = null;
				}
			}
			else
			{
				newAppointment.Category = appointment.Category;
			}
			if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
			{
				if (typeElement != null)
				{
					// The inverse of the ats order: index 1 gives Tentative, index 2 gives Free,
					// and Busy at index 0, or a value not found at -1, gives null.
					switch (typeElement.Values.IndexOf(typeElement.Value)) {
					case 1:
						newAppointment.Type = AppointmentTypes.Tentative;
						break;
					case 2:
						newAppointment.Type = AppointmentTypes.Free;
						break;
					default:
						newAppointment.Type = null;
						break;
					}
				}
				else
				{
					newAppointment.Type = appointment.Type;
				}
				if (localityElement != null)
				{
					newAppointment.Locality = localityElement.TextEditText;
				}
				else
				{
					newAppointment.Locality = appointment.Locality;
				}
				if (travelTimeElement != null)
				{
					newAppointment.TravelTime = travelTimeElement.DateTime.TimeOfDay;
				}
				else
				{
					newAppointment.TravelTime = null;
				}
			}
			if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
			{
				if (canModify)
				{
					// With canModify true, allDayElement, startElement and endElement all exist on
					// 5.5. An all-day appointment keeps only the dates of start and end.
					newAppointment.AllDay = allDayElement.SwitchValue;
					if ((newAppointment.AllDay).GetValueOrDefault(false))
					{
						newAppointment.Start = startElement.DateTime.Date;
						newAppointment.End = endElement.DateTime.Date;
					}
					else
					{
						newAppointment.Start = startElement.DateTime;
						newAppointment.End = endElement.DateTime;
					}
				}
				else
				{
					newAppointment.AllDay = appointment.AllDay;
					newAppointment.Start = appointment.Start;
					newAppointment.End = appointment.End;
				}
			}
			else
			{
				// Before 5.5, this path reads the Time switches and the date editors directly.
				// Those exist only when canModify was true while GetElements ran.
				if (startTimeKnownElement.SwitchValue)
				{
					newAppointment.Start = startElement.DateTime;
				}
				else
				{
					newAppointment.Start = startElement.DateTime.Date;
				}
				if (endTimeKnownElement.SwitchValue)
				{
					newAppointment.End = endElement.DateTime;
				}
				else
				{
					newAppointment.End = endElement.DateTime.Date;
				}
			}
			if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
			{
				newAppointment.Reminder = null;
				if (canModifyPersonalData)
				{
					List<Alarm> newAlarms = new List<Alarm>();
					int index;
					if (alarmElement != null) {
						index = alarmElement.Values.IndexOf(alarmElement.Value);
					} else {
						index = - 1;
					}
					if (index > 0)
					{
						Alarm newAlarm = new Alarm();
						newAlarm.Guid = Guid.NewGuid();
						newAlarm.Type = null;
						newAlarm.RelatedTo = null;
						// Picker index to offset, the inverse of the table in GetElements. For
						// example, 8 gives -1h30 (-90 min), 13 gives -1 day (-1440 min), and 20
						// gives -14 days (-20160 min). Each new alarm gets a fresh Guid, which
						// UpdateAlarms replaces when it reuses an existing entry.
						switch (index)
						{
						case 1:
							newAlarm.TimeSpan = new TimeSpan(0, 0, 0);
							break;
						case 2:
							newAlarm.TimeSpan = new TimeSpan(0, -5, 0);
							break;
						case 3:
							newAlarm.TimeSpan = new TimeSpan(0, -10, 0);
							break;
						case 4:
							newAlarm.TimeSpan = new TimeSpan(0, -15, 0);
							break;
						case 5:
							newAlarm.TimeSpan = new TimeSpan(0, -30, 0);
							break;
						case 6:
							newAlarm.TimeSpan = new TimeSpan(0, -45, 0);
							break;
						case 7:
							newAlarm.TimeSpan = new TimeSpan(-1, 0, 0);
							break;
						case 8:
							newAlarm.TimeSpan = new TimeSpan(-1, -30, 0);
							break;
						case 9:
							newAlarm.TimeSpan = new TimeSpan(-2, 0, 0);
							break;
						case 10:
							newAlarm.TimeSpan = new TimeSpan(-3, 0, 0);
							break;
						case 11:
							newAlarm.TimeSpan = new TimeSpan(-4, 0, 0);
							break;
						case 12:
							newAlarm.TimeSpan = new TimeSpan(-5, 0, 0);
							break;
						case 13:
							newAlarm.TimeSpan = new TimeSpan(-1, 0, 0, 0);
							break;
						case 14:
							newAlarm.TimeSpan = new TimeSpan(-2, 0, 0, 0);
							break;
						case 15:
							newAlarm.TimeSpan = new TimeSpan(-3, 0, 0, 0);
							break;
						case 16:
							newAlarm.TimeSpan = new TimeSpan(-4, 0, 0, 0);
							break;
						case 17:
							newAlarm.TimeSpan = new TimeSpan(-5, 0, 0, 0);
							break;
						case 18:
							newAlarm.TimeSpan = new TimeSpan(-6, 0, 0, 0);
							break;
						case 19:
							newAlarm.TimeSpan = new TimeSpan(-7, 0, 0, 0);
							break;
						case 20:
							newAlarm.TimeSpan = new TimeSpan(-14, 0, 0, 0);
							break;
						case 21:
							newAlarm.TimeSpan = new TimeSpan(-21, 0, 0, 0);
							break;
						case 22:
							newAlarm.TimeSpan = new TimeSpan(-28, 0, 0, 0);
							break;
						}
						newAlarms.Add(newAlarm);
					}
					if (alarm2Element != null) {
						index = alarm2Element.Values.IndexOf(alarm2Element.Value);
					} else {
						index = - 1;
					}
					if (index > 0)
					{
						Alarm newAlarm = new Alarm();
						newAlarm.Guid = Guid.NewGuid();
						newAlarm.Type = null;
						newAlarm.RelatedTo = null;
						switch (index)
						{
						case 1:
							newAlarm.TimeSpan = new TimeSpan(0, 0, 0);
							break;
						case 2:
							newAlarm.TimeSpan = new TimeSpan(0, -5, 0);
							break;
						case 3:
							newAlarm.TimeSpan = new TimeSpan(0, -10, 0);
							break;
						case 4:
							newAlarm.TimeSpan = new TimeSpan(0, -15, 0);
							break;
						case 5:
							newAlarm.TimeSpan = new TimeSpan(0, -30, 0);
							break;
						case 6:
							newAlarm.TimeSpan = new TimeSpan(0, -45, 0);
							break;
						case 7:
							newAlarm.TimeSpan = new TimeSpan(-1, 0, 0);
							break;
						case 8:
							newAlarm.TimeSpan = new TimeSpan(-1, -30, 0);
							break;
						case 9:
							newAlarm.TimeSpan = new TimeSpan(-2, 0, 0);
							break;
						case 10:
							newAlarm.TimeSpan = new TimeSpan(-3, 0, 0);
							break;
						case 11:
							newAlarm.TimeSpan = new TimeSpan(-4, 0, 0);
							break;
						case 12:
							newAlarm.TimeSpan = new TimeSpan(-5, 0, 0);
							break;
						case 13:
							newAlarm.TimeSpan = new TimeSpan(-1, 0, 0, 0);
							break;
						case 14:
							newAlarm.TimeSpan = new TimeSpan(-2, 0, 0, 0);
							break;
						case 15:
							newAlarm.TimeSpan = new TimeSpan(-3, 0, 0, 0);
							break;
						case 16:
							newAlarm.TimeSpan = new TimeSpan(-4, 0, 0, 0);
							break;
						case 17:
							newAlarm.TimeSpan = new TimeSpan(-5, 0, 0, 0);
							break;
						case 18:
							newAlarm.TimeSpan = new TimeSpan(-6, 0, 0, 0);
							break;
						case 19:
							newAlarm.TimeSpan = new TimeSpan(-7, 0, 0, 0);
							break;
						case 20:
							newAlarm.TimeSpan = new TimeSpan(-14, 0, 0, 0);
							break;
						case 21:
							newAlarm.TimeSpan = new TimeSpan(-21, 0, 0, 0);
							break;
						case 22:
							newAlarm.TimeSpan = new TimeSpan(-28, 0, 0, 0);
							break;
						}
						newAlarms.Add(newAlarm);
					}
					// When neither picker selects an alarm, a single DisplayMessage alarm without
					// an offset is sent instead of an empty list.
					if (newAlarms.Count == 0) {
						Alarm newAlarm = new Alarm();
						newAlarm.Guid = Guid.NewGuid();
						newAlarm.Type = AlarmTypes.DisplayMessage;
						newAlarms.Add(newAlarm);
					}
					// The existing alarms are copied into new Alarm objects, so that UpdateAlarms
					// can edit, reuse or remove them without changing the baseline alarms that
					// Modified compares against.
					if (appointment.Alarms != null)
					{
						newAppointment.Alarms = new List<Alarm>();
						foreach (Alarm existingAlarm in appointment.Alarms)
						{
							Alarm alarm = new Alarm();
							alarm.Guid = existingAlarm.Guid;
							alarm.Type = existingAlarm.Type;
							alarm.TimeSpan = existingAlarm.TimeSpan;
							alarm.DateTime = existingAlarm.DateTime;
							alarm.RelatedTo = existingAlarm.RelatedTo;
							alarm.Reminded = existingAlarm.Reminded;
							newAppointment.Alarms.Add(alarm);
						}
					}
					else
					{
						newAppointment.Alarms = null;
					}
					UpdateAlarms(newAppointment, newAlarms);
				}
				else
				{
					newAppointment.Alarms = appointment.Alarms;
				}
			}
			else
			{
				// Before 5.5, a reminder that is switched on keeps the Guid of the existing
				// reminder, or gets a new one when that Guid is null or empty. It is marked Added
				// for a new appointment or when no reminder existed, and Modified when its time
				// changed. When its time is unchanged, ModificationType keeps its default.
				if (reminderSetElement.SwitchValue)
				{
					newAppointment.Reminder = new ReminderForList();
					if (!isNew && appointment.Reminder != null)
					{
						if (appointment.Reminder.DateTime != reminderElement.DateTime)
						{
							newAppointment.Reminder.ModificationType = ModificationTypes.Modified;
						}
					}
					else
					{
						newAppointment.Reminder.ModificationType = ModificationTypes.Added;
					}
					if (appointment.Reminder != null)
					{
						newAppointment.Reminder.Guid = appointment.Reminder.Guid;
					}
					else
					{
						newAppointment.Reminder.Guid = null;
					}
					if ((newAppointment.Reminder.Guid ?? Guid.Empty) == Guid.Empty)
					{
						newAppointment.Reminder.Guid = Guid.NewGuid();
					}
					newAppointment.Reminder.DateTime = reminderElement.DateTime;
				}
				else if (isNew)
				{
					newAppointment.Reminder = null;
				}
				else if (appointment.Reminder != null)
				{
					newAppointment.Reminder = new ReminderForList();
					newAppointment.Reminder.Guid = appointment.Reminder.Guid;
					newAppointment.Reminder.ModificationType = ModificationTypes.Deleted;
				}
				else
				{
					newAppointment.Reminder = null;
				}
			}
			if (notesElement != null)
			{
				// Notes are normalized for line breaks and trimmed before saving. Personal notes
				// below are saved exactly as typed.
				newAppointment.Notes = notesElement.Text != null ? Text.NormalizeLineBreaks(notesElement.Text).Trim() : null;
			}
			else
			{
				newAppointment.Notes = appointment.Notes;
			}
			if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
			{
				if (personalNotesElement != null)
				{
					newAppointment.PersonalNotes = personalNotesElement.Text;
				}
				else
				{
					newAppointment.PersonalNotes = null;
				}
			}
			// New lists are built from the working lists, so the participants and links the user
			// added or removed appear in the result.
			newAppointment.Participants = new List<AppointmentParticipant>();
			foreach (AppointmentParticipant participant in participants)
			{
				newAppointment.Participants.Add(participant);
			}
			newAppointment.Links = new List<AppointmentLink>();
			foreach (AppointmentLink link in links)
			{
				newAppointment.Links.Add(link);
			}
			newAppointment.CreatedBy = appointment.CreatedBy;
			newAppointment.Done = appointment.Done;
			newAppointment.RecurrenceRules = appointment.RecurrenceRules;
			return newAppointment;
		}

		/// <summary>
		/// Reconciles the copied alarms in appointment.Alarms with the requested alarms, so that
		/// matching entries keep their Guid. For example, existing alarms of -15 min and -1 day
		/// compared with requested -15 min and -30 min give the following result. The -15 min alarm
		/// is kept unchanged. The -1 day entry is reused with the -30 min offset and keeps its
		/// Guid. Nothing is added or removed.
		/// </summary>
		private void UpdateAlarms(Appointment appointment, List<Alarm> newAlarms)
		{
			List<Alarm> existingAlarms = new List<Alarm>();
			if (appointment.Alarms != null)
			{
				foreach (Alarm alarm in appointment.Alarms)
				{
					existingAlarms.Add(alarm);
				}
			}
			if (appointment.Alarms == null)
			{
				appointment.Alarms = new List<Alarm>();
			}
			List<Alarm> existingToRemain = new List<Alarm>();
			// Iterating over a snapshot lets matched alarms be removed from newAlarms during the
			// loop.
			foreach (Alarm newAlarm in newAlarms.ToArray())
			{
				bool hit = false;
				foreach (Alarm existingAlarm in existingAlarms)
				{
					// Timespan alarms match on exact ticks. Datetime alarms match on date, hour
					// and minute, ignoring seconds. A DisplayMessage alarm matches nothing. When
					// both pickers request an offset that an existing alarm already has, both
					// requests match that same entry, and only one alarm remains.
					if (newAlarm.Type.GetValueOrDefault() == AlarmTypes.Timespan) {
						if (existingAlarm.Type.GetValueOrDefault() != AlarmTypes.Timespan) {
							continue;
						}
						if ((existingAlarm.TimeSpan ?? TimeSpan.Zero).Ticks != (newAlarm.TimeSpan ?? TimeSpan.Zero).Ticks) {
							continue;
						}
						hit = true;
					} else if (newAlarm.Type.GetValueOrDefault() == AlarmTypes.Datetime) {
						if (existingAlarm.Type.GetValueOrDefault() != AlarmTypes.Datetime) {
							continue;
						}
						DateTime existingDateTime = existingAlarm.DateTime ?? DateTime.MinValue;
						DateTime newDateTime = newAlarm.DateTime ?? DateTime.MinValue;
						if (existingDateTime.Date != newDateTime.Date || existingDateTime.Hour != newDateTime.Hour || existingDateTime.Minute != newDateTime.Minute) {
							continue;
						}
						hit = true;
					}
					if (hit)
					{
						existingToRemain.Add(existingAlarm);
						break;
					}
				}
				if (hit)
				{
					newAlarms.Remove(newAlarm);
				}
			}
			List<Alarm> existingToRemove = new List<Alarm>();
			foreach (Alarm existingAlarm in existingAlarms)
			{
				if (!existingToRemain.Contains(existingAlarm))
				{
					existingToRemove.Add(existingAlarm);
				}
			}
			// New alarms that found no match first take over unmatched existing entries in list
			// order, which keeps those entries' Guids. Any new alarms left over are appended, and
			// any existing entries left over are removed.
			foreach (Alarm newAlarm in newAlarms)
			{
				if (existingToRemove.Count > 0)
				{
					existingToRemove[0].Type = newAlarm.Type;
					switch (newAlarm.Type.GetValueOrDefault()) {
					case AlarmTypes.Timespan:
						existingToRemove[0].RelatedTo = newAlarm.RelatedTo;
						existingToRemove[0].TimeSpan = newAlarm.TimeSpan;
						break;
					case AlarmTypes.Datetime:
						existingToRemove[0].DateTime = newAlarm.DateTime;
						break;
					}
					existingToRemove.RemoveAt(0);
				}
				else
				{
					if ((newAlarm.Guid ?? Guid.Empty) == Guid.Empty)
					{
						newAlarm.Guid = Guid.NewGuid();
					}
					appointment.Alarms.Add(newAlarm);
				}
			}
			foreach (Alarm alarm in existingToRemove)
			{
				appointment.Alarms.Remove(alarm);
			}
		}

		public override bool Modified
		{
			get
			{
				// The appointment is rebuilt on every read, and then compared with the baseline.
				return IsDifferent(appointment, GetAppointment());
			}
		}

		public override async Task<bool> Save()
		{
			bool hasChanges;
			// The local variable holds the edited state, while this.appointment is the baseline.
			// GetDifferences returns only the changed fields as an Appointment and reports through
			// hasChanges whether there are any, so an unchanged form returns success without a
			// request.
			Appointment appointment = GetAppointment();
			Appointment changes = (Appointment)GetDifferences(this.appointment, appointment, isNew, out hasChanges);
			if (!hasChanges) {
				return true;
			}
			var response = await Client.PostOrGetAsync<AppointmentsActionsResponse>(new AppointmentsActionsRequest() {Kind = isNew ? AppointmentsActionsRequestKinds.AddAppointment : AppointmentsActionsRequestKinds.ModifyAppointment, Appointment = changes});
			// On success, the appointment returned by the server is passed to
			// Refreshs.InvokeRefreshAppointment together with its visibility flags.
			if (response.Ok == true) {
				if (response.Appointment != null) {
					await Refreshs.InvokeRefreshAppointment(response.Appointment, response.ShowInOverview == true, response.ShowForUsersAndGroups, response.ShowForContactsAndContactPersons, response.ShowForResources);
				}
				return true;
			}
			if (!isNew) {
				// The server can refuse a change to a recurring appointment and set
				// AskIfSplitRecurrence. The same changes are then sent again, and
				// SplitRecurrenceOnSave is true only when the user answers Yes. No resends with
				// false, and Cancel ends the save without sending anything.
				if (response.AskIfSplitRecurrence == true) {
					var result = await MessageDialog.Show(MessageDialog.TitleQuestion, Localization.GetString("AskModifyEntireRecurrence"), MessageDialog.DialogButtons.YesNoCancel);
					if (result == MessageDialog.DialogResult.Cancel) {
						return false;
					}
					var responseYes = await Client.PostOrGetAsync<AppointmentsActionsResponse>(new AppointmentsActionsRequest() {Kind = AppointmentsActionsRequestKinds.ModifyAppointment, Appointment = changes, SplitRecurrenceOnSave = result == MessageDialog.DialogResult.Yes});
					if (responseYes.Ok == true) {
						if (responseYes.Appointment != null) {
							await Refreshs.InvokeRefreshAppointment(responseYes.Appointment, responseYes.ShowInOverview == true, responseYes.ShowForUsersAndGroups, responseYes.ShowForContactsAndContactPersons, responseYes.ShowForResources);
						}
						return true;
					}
					response = responseYes;
				}
			}
			// Failure leaves the server's error in saveErrorMessage and returns false. The Cancel
			// path above returns false without setting it.
			saveErrorMessage = response.Error;
			return false;
		}


		private AppointmentBase appointmentToLoad;
		private DateTime dateTimeForNewAppointment;
		private UserBase assignedToForNewAppointment;
		private string descriptionForNewAppointment;
		private List<IAppointmentParticipant> participantsForNewAppointment;
		private List<IAppointmentLinkedObject> linkedObjectsForNewAppointment;
		/// <summary>
		/// appointment is the baseline, as loaded or as the new-appointment template. Modified and
		/// Save compare GetAppointment against it.
		/// </summary>
		private Appointment appointment;
		private bool isNew;
		private bool canModify;
		private bool canModifyPersonalData;
		private List<UserBase> assignedToValues;
		private List<AppointmentsCategory> categoryValues;
		private TextEditElement subjectElement;
		private PickerEditElement assignedToElement;
		private PickerEditElement categoriesElement;
		private PickerEditElement typeElement;
		private ImageLabelWithTextEditElement localityElement;
		private DateTimeEditElement travelTimeElement;
		private LabelWithSwitchElement allDayElement;
		private DateTimeEditElement startElement;
		private LabelWithSwitchElement startTimeKnownElement;
		private DateTimeEditElement endElement;
		private LabelWithSwitchElement endTimeKnownElement;
		private DateTimeEditElement reminderElement;
		private PickerEditElement alarmElement;
		private PickerEditElement alarm2Element;
		private LabelWithSwitchElement reminderSetElement;
		private HeaderElement participantsHeaderElement;
		/// <summary>
		/// participants and links are the working lists that the add and remove handlers change and
		/// that GetAppointment sends. participantsElements and linksElements hold the rows
		/// currently shown, so that a reload can remove them.
		/// </summary>
		private List<AppointmentParticipant> participants = new List<AppointmentParticipant>();
		private List<AppointmentLink> links = new List<AppointmentLink>();
		private List<IElement> participantsElements = new List<IElement>();
		private List<IElement> linksElements = new List<IElement>();
		private HeaderElement linksHeaderElement;
		private TextEditElement notesElement;
		private TextEditElement personalNotesElement;
		/// <summary>
		/// reminderDateTimeSet becomes true once the start-change handler has adjusted the
		/// reminder. From then on, it adjusts the reminder again even when the start is at 00:00.
		/// </summary>
		private bool reminderDateTimeSet;
		/// <summary>
		/// lastStart is the start value that the next start change is measured from.
		/// </summary>
		private DateTime lastStart = DateTime.MinValue;

		/// <summary>
		/// Always returns 23 captions in a fixed order: "no alarm", then 12 entries from "at start"
		/// to "5 hours before", then 10 entries from "1 day" to "4 weeks before". Index 0 through
		/// 22 must line up with the offset switches in GetElements and GetAppointment.
		/// </summary>
		private List<string> GetAlarmValues()
		{
			List<string> alarmValues = new List<string>();
			alarmValues.Add(Localization.GetString("Alarm_NoAlarm"));
			if (travelTimeElement != null) {
				// A travel time other than 00:00, for example 00:20, switches the 12 shorter
				// entries to wording relative to the travel time. The day and week entries stay
				// the same either way.
				if (travelTimeElement.DateTime.Hour != 0 || travelTimeElement.DateTime.Minute != 0) {
					alarmValues.Add(Localization.GetString("Alarm_AtStartOfTravelTime"));
					alarmValues.Add("5 " + Localization.GetString("Alarm_MinutesBeforeTravelTime"));
					alarmValues.Add("10 " + Localization.GetString("Alarm_MinutesBeforeTravelTime"));
					alarmValues.Add("15 " + Localization.GetString("Alarm_MinutesBeforeTravelTime"));
					alarmValues.Add("30 " + Localization.GetString("Alarm_MinutesBeforeTravelTime"));
					alarmValues.Add("45 " + Localization.GetString("Alarm_MinutesBeforeTravelTime"));
					alarmValues.Add("1 " + Localization.GetString("Alarm_HourBeforeTravelTime"));
					alarmValues.Add(Localization.GetString("Alarm_OneAndAHalfHoursBeforeTravelTime"));
					alarmValues.Add("2 " + Localization.GetString("Alarm_HoursBeforeTravelTime"));
					alarmValues.Add("3 " + Localization.GetString("Alarm_HoursBeforeTravelTime"));
					alarmValues.Add("4 " + Localization.GetString("Alarm_HoursBeforeTravelTime"));
					alarmValues.Add("5 " + Localization.GetString("Alarm_HoursBeforeTravelTime"));
				} else {
					alarmValues.Add(Localization.GetString("Alarm_AtStartTime"));
					alarmValues.Add("5 " + Localization.GetString("Alarm_MinutesBefore"));
					alarmValues.Add("10 " + Localization.GetString("Alarm_MinutesBefore"));
					alarmValues.Add("15 " + Localization.GetString("Alarm_MinutesBefore"));
					alarmValues.Add("30 " + Localization.GetString("Alarm_MinutesBefore"));
					alarmValues.Add("45 " + Localization.GetString("Alarm_MinutesBefore"));
					alarmValues.Add("1 " + Localization.GetString("Alarm_HourBefore"));
					alarmValues.Add(Localization.GetString("Alarm_OneAndAHalfHoursBefore"));
					alarmValues.Add("2 " + Localization.GetString("Alarm_HoursBefore"));
					alarmValues.Add("3 " + Localization.GetString("Alarm_HoursBefore"));
					alarmValues.Add("4 " + Localization.GetString("Alarm_HoursBefore"));
					alarmValues.Add("5 " + Localization.GetString("Alarm_HoursBefore"));
				}
			} else {
				alarmValues.Add(Localization.GetString("Alarm_AtStartTime"));
				alarmValues.Add("5 " + Localization.GetString("Alarm_MinutesBefore"));
				alarmValues.Add("10 " + Localization.GetString("Alarm_MinutesBefore"));
				alarmValues.Add("15 " + Localization.GetString("Alarm_MinutesBefore"));
				alarmValues.Add("30 " + Localization.GetString("Alarm_MinutesBefore"));
				alarmValues.Add("45 " + Localization.GetString("Alarm_MinutesBefore"));
				alarmValues.Add("1 " + Localization.GetString("Alarm_HourBefore"));
				alarmValues.Add(Localization.GetString("Alarm_OneAndAHalfHoursBefore"));
				alarmValues.Add("2 " + Localization.GetString("Alarm_HoursBefore"));
				alarmValues.Add("3 " + Localization.GetString("Alarm_HoursBefore"));
				alarmValues.Add("4 " + Localization.GetString("Alarm_HoursBefore"));
				alarmValues.Add("5 " + Localization.GetString("Alarm_HoursBefore"));
			}
			alarmValues.Add("1 " + Localization.GetString("Alarm_DayBefore"));
			alarmValues.Add("2 " + Localization.GetString("Alarm_DaysBefore"));
			alarmValues.Add("3 " + Localization.GetString("Alarm_DaysBefore"));
			alarmValues.Add("4 " + Localization.GetString("Alarm_DaysBefore"));
			alarmValues.Add("5 " + Localization.GetString("Alarm_DaysBefore"));
			alarmValues.Add("6 " + Localization.GetString("Alarm_DaysBefore"));
			alarmValues.Add("1 " + Localization.GetString("Alarm_WeekBefore"));
			alarmValues.Add("2 " + Localization.GetString("Alarm_WeeksBefore"));
			alarmValues.Add("3 " + Localization.GetString("Alarm_WeeksBefore"));
			alarmValues.Add("4 " + Localization.GetString("Alarm_WeeksBefore"));
			return alarmValues;
		}
	}
}
