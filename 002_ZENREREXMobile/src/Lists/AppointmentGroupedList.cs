/*
 * Builds the read-only detail view of one appointment as a flat list of display elements for the
 * grouped list. GetElements normally fetches the appointment from the server by the Guid given to
 * the constructor. RefreshAppointment instead installs an appointment it is handed and rebuilds
 * without a request, which it signals through the doNotLoadData flag. The rows come out in a fixed
 * order: general fields, start and end, recurrence, reminders, participants, links and notes. Some
 * rows are shown only when the server version check for 5.5 passes. GetOptions works only once an
 * appointment has been set by either path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile.Lists
{
	public class AppointmentGroupedList : GroupedList
	{
		/// <summary>
		/// Supplies only the Guid used for server fetches; it is never replaced, so every normal
		/// reload fetches the appointment given to the constructor again.
		/// </summary>
		private AppointmentBase appointmentToLoad;
		/// <summary>
		/// The appointment that is actually displayed. It is null until the first load or
		/// RefreshAppointment, and stays null if the server response carries no appointment.
		/// </summary>
		private Appointment appointment;

		/// <summary>
		/// True only while ReloadElementsWithoutLoadingData is awaiting a reload; GetElements reads
		/// it to decide whether to skip the server request.
		/// </summary>
		private bool doNotLoadData = false;

		public AppointmentGroupedList(AppointmentBase appointment)
		{
			this.appointmentToLoad = appointment;
		}

		public Appointment Appointment
		{
			// Null before any load completes, so callers must check before use.
			get { return this.appointment; }
		}

		/// <summary>
		/// Shows the given appointment without a network round trip. A later ordinary reload
		/// fetches by the constructor's Guid and overwrites it.
		/// </summary>
		public async Task RefreshAppointment(Appointment appointment)
		{
			this.appointment = appointment;
			await this.ReloadElementsWithoutLoadingData();
		}

		private async Task ReloadElementsWithoutLoadingData()
		{
			// The flag is raised around the awaited reload so that a GetElements run during it
			// keeps the appointment just set; the finally block clears it even if the reload
			// throws, so later reloads fetch again.
			doNotLoadData = true;
			try
			{
				await this.ReloadElements(false, false, true, true);
			}
			finally
			{
				doNotLoadData = false;
			}
		}

		protected override async Task<List<IElement>> GetElements()
		{
			// Load data
			if (!doNotLoadData)
			{
				// Awaits the server request. A null response.Appointment makes the method return
				// an empty list.
				var response = await Client.GetAsync(new AppointmentsRequest { Kind = AppointmentsRequestKinds.GetAppointment, Guid = this.appointmentToLoad.Guid });

				this.appointment = response.Appointment;
			}

			List<IElement> elements = new List<IElement>();

			// Create elements:

			if (this.appointment != null)
			{
				// Called before any participant, link or alarm is read below.
				this.appointment.LinkSubEntries();

				string tempText;

				// GENERAL

				elements.Add(new HeaderElement(Localization.GetString("General")));

				// Done is compared with true, so a null or false value both select the plain
				// "Appointment" image.
				elements.Add(new GroupedListsTitleElement(Client.ImageFromName(this.appointment.Done == true ?  "AppointmentDone" : "Appointment"), this.appointment.Subject, Localization.GetString("NoDescription")));

				if (this.appointment.AssignedTo != null)
				{
					elements.Add(new UserOrGroupElement(Client.ImageFromName("UserGroup"), Localization.GetString("AssignedTo2"), this.appointment.AssignedTo)
					{
						TextColor = Color.ForegroundGray,
						RightTextColor = Color.Foreground
					});
				}

				// The creator row is dropped when it compares equal to the assignee, so one person
				// is not listed twice.
				if (this.appointment.CreatedBy != null && this.appointment.CreatedBy != this.appointment.AssignedTo)
				{
					elements.Add(new UserOrGroupElement(Client.ImageFromName("User"), Localization.GetString("CreatedBy"), this.appointment.CreatedBy)
					{
						TextColor = Color.ForegroundGray,
						RightTextColor = Color.Foreground
					});
				}

				// A missing category shows the lower-case "Unknown" text rather than leaving the
				// row out.
				tempText = (this.appointment.Category != null ? this.appointment.Category.ToString() : Localization.GetStringLower("Unknown"));
				elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Category"), Localization.GetString("Category"), tempText)
				{
					Clickable = false,
					RightTextShowCompletely = false,
					TextColor = Color.ForegroundGray,
					RightTextColor = Color.Foreground
				});

				if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
				{
					// A null Type is mapped to 0 and then matched like any other value. Any value
					// other than Tentative or Free is shown as Busy.
					switch (this.appointment.Type ?? 0)
					{
						case AppointmentTypes.Tentative:	tempText = Localization.GetString("Appointment.Tentative");   break;
						case AppointmentTypes.Free:			tempText = Localization.GetString("Appointment.Free");		   break;
						default:							tempText = Localization.GetString("Appointment.Busy");		   break;
					}
					elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Empty"), Localization.GetString("Appointment.Type"), tempText)
					{
						Clickable = false,
						RightTextShowCompletely = false,
						TextColor = Color.ForegroundGray,
						RightTextColor = Color.Foreground
					});

					tempText = Text.Trim(this.appointment.Locality);
					// The locality row is added only when the trimmed text is non-empty.
					if (tempText.Length > 0)
					{
						elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Address"), Localization.GetString("Locality"), tempText)
						{
							Clickable = false,
							RightTextShowCompletely = false,
							TextColor = Color.ForegroundGray,
							RightTextColor = Color.Foreground
						});
					}

					if (this.appointment.TravelTime.HasValue)
					{
						// A zero travel time is hidden even though a value is present.
						if (this.appointment.TravelTime.Value != System.TimeSpan.Zero)
						{
							// Uses only the Hours and Minutes components, each padded to two
							// digits. For example, a 90-minute span gives "01:30".
							elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Map"), Localization.GetString("TravelTime"), this.appointment.TravelTime.Value.Hours.ToString().PadLeft(2, '0') + ":" + this.appointment.TravelTime.Value.Minutes.ToString().PadLeft(2, '0'))
							{
								Clickable = false,
								RightTextShowCompletely = false,
								TextColor = Color.ForegroundGray,
								RightTextColor = Color.Foreground
							});
						}
					}
				}

				// The switch row appears only for done appointments, and it is disabled, so it
				// cannot be toggled here.
				if (this.appointment.Done == true)
				{
					elements.Add(new ImageLabelWithSwitchElement(null, Localization.GetString("Appointment.Done"), true)
					{
						Clickable = false,
						TextColor = Color.ForegroundGray,
						SwitchEnabled = false
					});
				}

				// An untitled header acts as a visual separator before the date rows.
				elements.Add(new HeaderElement(""));

				if (this.appointment.Start.HasValue)
				{
					// AllDay is compared with true, so a null value is treated as a timed
					// appointment and shows date and time.
					if (this.appointment.AllDay != true)
					{
						elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Appointment"), Localization.GetString("Appointment.Start"), Text.DateTimeToString(this.appointment.Start.Value))
						{
							Clickable = false,
							TextColor = Color.ForegroundGray,
							RightTextColor = Color.Foreground
						});
					}
					else
					{
						elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Appointment"), Localization.GetString("Appointment.Start"), Text.DateToString(this.appointment.Start.Value))
						{
							Clickable = false,
							TextColor = Color.ForegroundGray,
							RightTextColor = Color.Foreground
						});
					}
				}
				else
				{
					elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Appointment"), Localization.GetString("Appointment.Start"), Localization.GetStringLower("Unknown"))
					{
						Clickable = false,
						TextColor = Color.ForegroundGray,
						RightTextColor = Color.Foreground
					});
				}

				// When End is null, no end row is added at all; the start section, by contrast,
				// shows "Unknown".
				if (this.appointment.End.HasValue)
				{
					if (this.appointment.AllDay != true)
					{
						elements.Add(new ImageLabelWithRightLabelElement(null, Localization.GetString("Appointment.End"), Text.DateTimeToString(this.appointment.End.Value))
						{
							Clickable = false,
							TextColor = Color.ForegroundGray,
							RightTextColor = Color.Foreground
						});
					}
					else if (!this.appointment.Start.HasValue || this.appointment.End.Value.Date != this.appointment.Start.Value.Date || this.appointment.AllDay == true)
					{
						elements.Add(new ImageLabelWithRightLabelElement(null, Localization.GetString("Appointment.End"), Text.DateToString(this.appointment.End.Value))
						{
							Clickable = false,
							TextColor = Color.ForegroundGray,
							RightTextColor = Color.Foreground
						});
					}
				}

				tempText = this.appointment.RecurrenceRulesString;
				// The emptiness test uses the trimmed text, but the untrimmed string is what is
				// displayed.
				if (Text.Trim(tempText).Length > 0)
				{
					elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Periodic"), Localization.GetString("Recurring"), tempText)
					{
						Clickable = false,
						RightTextMultiLine = true,
						RightTextShowCompletely = false,
						TextColor = Color.ForegroundGray,
						RightTextColor = Color.Foreground
					});
				}

				// 5.0 compatibility
				if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
				{
					// 5.5 and greater: More than one reminder, in Alarms
					if (this.appointment.Alarms != null && this.appointment.Alarms.Count > 0)
					{
						// The first alarm that yields text gets a separator header and the
						// "Reminder" label. Later ones get a blank label and the "Empty" image, so
						// they read as a continuation. Alarms that yield no text do not use up the
						// first slot.
						bool firstReminderElement = true;

						foreach (var alarm in this.appointment.Alarms)
						{
							string strAlarm = null;

							switch (alarm.Type ?? 0)
							{
								case AlarmTypes.Duration:
								{
									if (!alarm.TimeSpan.HasValue) { break; }

									// TotalMinutes is negative for alarms before the start, and
									// Convert.ToInt32 rounds it to the nearest whole minute. For
									// example, a span of -1:30 gives -90, which selects the
									// one-and-a-half-hours text.
									int minutes = System.Convert.ToInt32(alarm.TimeSpan.Value.TotalMinutes);
									// True when travel time has non-zero hours or minutes. It
									// picks the "TravelTime" wording for the minute and hour texts
									// only; the day and week texts never vary with it.
									bool beforeTravelTime = this.appointment.TravelTime.HasValue && (this.appointment.TravelTime.Value.Hours != 0 || this.appointment.TravelTime.Value.Minutes != 0);
									// The nested range tests narrow down to a few exact preset
									// values. Any other offset, such as -20, matches none of them,
									// leaves strAlarm null and is not displayed. -300 itself falls
									// into the else branch.
									if (minutes > -300)
									{
										if (minutes <= -60)
										{
											if (minutes <= -180)
											{
												// Each break inside these ifs leaves the switch, not
												// the foreach, so the matched text goes on to the
												// display step below.
												if (minutes == -240) { strAlarm = "4 " + Localization.GetString(beforeTravelTime ? "Alarm_HoursBeforeTravelTime" : "Alarm_HoursBefore"); break; }
												if (minutes == -180) { strAlarm = "3 " + Localization.GetString(beforeTravelTime ? "Alarm_HoursBeforeTravelTime" : "Alarm_HoursBefore"); break; }
											}
											else
											{
												if (minutes == -120) { strAlarm = "2 " + Localization.GetString(beforeTravelTime ? "Alarm_HoursBeforeTravelTime" : "Alarm_HoursBefore"); break; }
												if (minutes ==  -90) { strAlarm = Localization.GetString(beforeTravelTime ? "Alarm_OneAndAHalfHoursBeforeTravelTime" : "Alarm_OneAndAHalfHoursBefore"); break; }
												if (minutes ==  -60) { strAlarm = "1 " + Localization.GetString(beforeTravelTime ? "Alarm_HourBeforeTravelTime" : "Alarm_HourBefore"); break; }
											}
										}
										else
										{
											if (minutes <= -15)
											{
												if (minutes == -45) { strAlarm = "45 " + Localization.GetString(beforeTravelTime ? "Alarm_MinutesBeforeTravelTime" : "Alarm_MinutesBefore"); break; }
												if (minutes == -30) { strAlarm = "30 " + Localization.GetString(beforeTravelTime ? "Alarm_MinutesBeforeTravelTime" : "Alarm_MinutesBefore"); break; }
												if (minutes == -15) { strAlarm = "15 " + Localization.GetString(beforeTravelTime ? "Alarm_MinutesBeforeTravelTime" : "Alarm_MinutesBefore"); break; }
											}
											else
											{
												if (minutes == -10) { strAlarm = "10 " + Localization.GetString(beforeTravelTime ? "Alarm_MinutesBeforeTravelTime" : "Alarm_MinutesBefore"); break; }
												if (minutes ==  -5) { strAlarm =  "5 " + Localization.GetString(beforeTravelTime ? "Alarm_MinutesBeforeTravelTime" : "Alarm_MinutesBefore"); break; }
												if (minutes ==   0) { strAlarm =         Localization.GetString(beforeTravelTime ? "Alarm_AtStartOfTravelTime" : "Alarm_AtStartTime"); break; }
											}
										}
									}
									else
									{
										// This branch covers offsets of -300 minutes and below.
										// For example, -10080 is one week, -1440 is one day and
										// -300 is five hours.
										if (minutes <= -8640)
										{
											if (minutes <= -30240)
											{
												if (minutes == -40320) { strAlarm = "4 " + Localization.GetString("Alarm_WeeksBefore"); break; }
												if (minutes == -30240) { strAlarm = "3 " + Localization.GetString("Alarm_WeeksBefore"); break; }
											}
											else
											{
												if (minutes == -20160) { strAlarm = "2 " + Localization.GetString("Alarm_WeeksBefore"); break; }
												if (minutes == -10080) { strAlarm = "1 " + Localization.GetString("Alarm_WeekBefore"); break; }
												if (minutes ==  -8640) { strAlarm = "6 " + Localization.GetString("Alarm_DaysBefore"); break; }
											}
										}
										else
										{
											if (minutes <= -4320)
											{
												if (minutes ==  -7200) { strAlarm = "5 " + Localization.GetString("Alarm_DaysBefore"); break; }
												if (minutes ==  -5760) { strAlarm = "4 " + Localization.GetString("Alarm_DaysBefore"); break; }
												if (minutes ==  -4320) { strAlarm = "3 " + Localization.GetString("Alarm_DaysBefore"); break; }
											}
											else
											{
												if (minutes ==  -2880) { strAlarm = "2 " + Localization.GetString("Alarm_DaysBefore"); break; }
												if (minutes ==  -1440) { strAlarm = "1 " + Localization.GetString("Alarm_DayBefore"); break; }
												if (minutes ==   -300) { strAlarm = "5 " + Localization.GetString(beforeTravelTime ? "Alarm_HoursBeforeTravelTime" : "Alarm_HoursBefore"); break; }
											}
										}
									}
									break;
								}
								case AlarmTypes.DateTime:
								{
									if (!alarm.DateTime.HasValue) { break; }
									// A date in year 1900 or earlier is treated as no reminder and
									// produces no row.
									if (alarm.DateTime.Value.Year <= 1900) { break ; }

									strAlarm = Text.DateTimeToString(alarm.DateTime.Value);
									break;
								}
							}

							if (strAlarm != null)
							{
								if (firstReminderElement)
								{
									elements.Add(new HeaderElement(""));
									elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Reminder"), Localization.GetString("Reminder"), strAlarm)
									{
										Clickable = false,
										TextColor = Color.ForegroundGray,
										RightTextColor = Color.Foreground
									});
									firstReminderElement = false;
								}
								else
								{
									elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Empty"), "", strAlarm)
									{
										Clickable = false,
										TextColor = Color.ForegroundGray,
										RightTextColor = Color.Foreground
									});
								}
							}
						}
					}
				}
				else
				{
					// 5.0 and lower: Only one reminder
					if (this.appointment.Reminder != null)
					{
						// The single-reminder path shows only an absolute date and time; a
						// reminder without one adds no row.
						if (this.appointment.Reminder.DateTime.HasValue)
						{
							elements.Add(new HeaderElement(""));
							elements.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Reminder"), Localization.GetString("Reminder"), Text.DateTimeToString(this.appointment.Reminder.DateTime.Value))
							{
								Clickable = false,
								TextColor = Color.ForegroundGray,
								RightTextColor = Color.Foreground
							});
						}
					}
				}

				// Participants

				if (this.appointment.Participants != null && this.appointment.Participants.Count > 0)
				{
					// Sort participants
					elements.Add(new HeaderElement(Localization.GetString("Participants")));

					// Keys are the participant-type digit, then the trimmed name, then a fresh
					// Guid. The Guid keeps keys unique, so two participants with the same name do
					// not make Add throw. The leading digit groups participants by type before
					// ordering them by name.
					SortedList<string, AppointmentParticipant> sortedParticipants = new SortedList<string, AppointmentParticipant>();
					foreach (var participant in this.appointment.Participants)
					{
						// Sort by type + name
						int type;
						switch (participant.ParticipantType)
						{
							// A user group sorts as 1 and a single user as 2, so groups come
							// before users. Unmatched participant types get 0 and sort first of
							// all.
							case AppointmentParticipantTypes.InternalUserOrGroup: { type = ((participant.UserOrGroup != null && participant.UserOrGroup.IsUserGroup == true) ? 1 : 2); break; }
							case AppointmentParticipantTypes.InternalEntry:       { type = 3; break; }
							case AppointmentParticipantTypes.ExternalEntry:       { type = 4; break; }
							default:                                              { type = 0; break; }
						}

						string key;
						if (participant.UserOrGroup != null)
						{
							key = Text.Trim(participant.UserOrGroup.Name);
						}
						else if (participant.Resource != null)
						{
							key = Text.Trim(participant.Resource.Name);
						}
						else if (participant.ContactOrContactPerson != null)
						{
							key = Text.Trim(participant.ContactOrContactPerson.Name);
						}
						else
						{
							key = "";
						}
						// For example, a group named "Sales" gets a key like "1Sales" followed by
						// a Guid, and a user named "Anna" gets "2Anna" followed by a Guid, so the
						// group is listed first.
						sortedParticipants.Add(type.ToString() + key + Guid.NewGuid().ToString(), participant);
					}

					// Add elements
					foreach (var sortedParticipant in sortedParticipants.Values)
					{
						// Participants whose element comes back null are skipped. The remaining
						// rows are locked against delete and move, because the view is read-only.
						Element element = sortedParticipant.GetParticipantElement();

						if (element != null)
						{
							element.DisableDelete = true;
							element.DisableMove = true;
							elements.Add(element);
						}
					}
				}

				// Links

				if (this.appointment.Links != null && this.appointment.Links.Count > 0)
				{
					elements.Add(new HeaderElement(Localization.GetString("Links")));

					foreach(var link in appointment.Links)
					{
						// Links without a displayable element are silently left out. Kept links
						// are locked the same way as participants.
						Element linkedObject = link.GetLinkedObjectElement();

						if (linkedObject != null)
						{
							linkedObject.DisableDelete = true;
							linkedObject.DisableMove = true;
							elements.Add(linkedObject);
						}
					}
				}

				// Notes

				tempText = Text.Trim(this.appointment.Notes);
				// The notes section, including its header, appears only when the trimmed text is
				// non-empty.
				if (tempText.Length > 0)
				{
					elements.Add(new HeaderElement(Localization.GetString("Notes")));
					elements.Add(new LabelElement(tempText, true)
					{
						Clickable = false,
						FontBold = false,
						MaximumHeight = 0
					});
				}


				// 5.5 or greater
				if (Client.ZENREREXVersionGreaterOrEqual("5.5"))
				{
					// Personal notes follow the same rule as notes, but only when the 5.5 version
					// check passes.
					tempText = Text.Trim(this.appointment.PersonalNotes);
					if (tempText.Length > 0)
					{
						elements.Add(new HeaderElement(Localization.GetString("PersonalNotes")));
						elements.Add(new LabelElement(tempText, true)
						{
							Clickable = false,
							FontBold = false,
							MaximumHeight = 0
						});
					}
				}
			}

			return elements;
		}

		internal Options GetOptions(AppointmentContainer container)
		{
			// Returns null until an appointment has been set, so callers must handle a missing
			// options menu.
			if (this.appointment == null) { return null; }
			return this.appointment.GetOptions(this, true, false, true);
		}
	}
}
