/*
 * Builds and saves the edit form for one history entry: either an existing entry fetched by its
 * Guid, or a new entry the server prepares under a given contact or contact person. GetElements
 * fetches the entry together with the user and contact-person choices, then builds the form and
 * keeps each editor in a field. GetHistoryEntry reads those fields back into a fresh HistoryEntry,
 * which Modified compares with the loaded entry and Save diffs and posts, so GetElements must have
 * run first. Kinds and moods appear in pickers as localized strings, and their position in the
 * static lists is what maps them to and from the enum values. When the instance is a
 * SimulateCallGroupedList, the subject editor and kind picker are replaced by an incoming/outgoing
 * switch and a fixed Call kind.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using ZENREREX.Mobile.Elements;

namespace ZENREREX.Mobile.Lists
{
	public class EditHistoryEntryGroupedList: EditGroupedList
	{
		/// <summary>
		/// Entry to fetch for editing; null means a new entry is being created.
		/// </summary>
		private HistoryEntryBase historyEntryToLoad;
		/// <summary>
		/// Its Guid is sent as Parent when asking the server for a new entry; GetElements reads it
		/// without a null check when historyEntryToLoad is null.
		/// </summary>
		private ContactBase contactOrContactPersonForNewHistoryEntry;

		/// <summary>
		/// Optional preset subject, applied only to a new entry after the server returns it.
		/// </summary>
		public string DescriptionForNewHistoryEntry;
		/// <summary>
		/// Optional preset kind, applied like DescriptionForNewHistoryEntry and only for a new
		/// entry.
		/// </summary>
		public HistoryEntryKinds? KindForNewHistoryEntry;



		public EditHistoryEntryGroupedList(HistoryEntryBase historyEntry, ContactBase contactOrContactPersonForNewHistoryEntry)
		{
			this.historyEntryToLoad = historyEntry;
			this.contactOrContactPersonForNewHistoryEntry = contactOrContactPersonForNewHistoryEntry;

			// isNew picks Add or Set in Save, drives initial focus in ActivateFirstElement and is
			// passed to GetDifferences.
			isNew = historyEntry == null;
		}



		/// <summary>
		/// The order of both lists is the mapping used by the switches in GetElements and
		/// GetHistoryEntry: kinds runs from General at index 0 to ContactPersonDeleted at 11, and
		/// moods from VeryGood at 0 to VeryBad at 4. Reordering or inserting an entry here shifts
		/// every mapping.
		/// </summary>
		static EditHistoryEntryGroupedList()
		{
			kinds = new List<string>();
			kinds.Add(Localization.GetString("HistoryEntry.Types.General"));
			kinds.Add(Localization.GetString("HistoryEntry.Types.Call"));
			kinds.Add(Localization.GetString("HistoryEntry.Types.Email"));
			kinds.Add(Localization.GetString("HistoryEntry.Types.Letter"));
			kinds.Add(Localization.GetString("HistoryEntry.Types.Fax"));
			kinds.Add(Localization.GetString("HistoryEntry.Types.Created"));
			kinds.Add(Localization.GetString("HistoryEntry.Types.Appointment"));
			kinds.Add(Localization.GetString("HistoryEntry.Types.Sms"));
			kinds.Add(Localization.GetString("HistoryEntry.Types.Note"));
			kinds.Add(Localization.GetString("HistoryEntry.Types.ContactPersonCreated"));
			kinds.Add(Localization.GetString("HistoryEntry.Types.ContactPersonActiveChanged"));
			kinds.Add(Localization.GetString("HistoryEntry.Types.ContactPersonDeleted"));

			moods = new List<string>();
			moods.Add(Localization.GetStringLower("Moods.VeryGood"));
			moods.Add(Localization.GetStringLower("Moods.Good"));
			moods.Add(Localization.GetStringLower("Moods.Neutral"));
			moods.Add(Localization.GetStringLower("Moods.Bad"));
			moods.Add(Localization.GetStringLower("Moods.VeryBad"));
		}



		/// <summary>
		/// Shared by all instances and filled once by the static constructor, so the texts are
		/// localized in whatever language is active when the type is first used.
		/// </summary>
		private static List<string> kinds;
		private static List<string> moods;
		/// <summary>
		/// Entry as returned by the server. It is the baseline for Modified and Save and the source
		/// of the Guid and Contact copied into the rebuilt entry.
		/// </summary>
		private HistoryEntry historyEntry;
		private bool isNew;

		private TextEditElement subjectElement;
		private DateTimeEditElement dateTimeElement;
		private PickerEditElement kindElement;
		private PickerEditElement userElement;
		private PickerEditElement moodElement;
		private ImageLabelWithSwitchElement mileStoneElement;
		private PickerEditElement contactPersonElement;
		private TextEditElement notesElement;
		private ImageLabelWithSwitchElement callIncomingElement;



		protected override async Task<List<IElement>> GetElements()
		{
			List<UserBase> assignedToValues;
			List<ContactPerson> contactPersons;

			if (historyEntryToLoad != null)
			{
				// The response for an existing entry also carries the selectable users and the
				// contact persons for the picker.
				ContactsResponse response = await Client.GetAsync<ContactsResponse>(new ContactsRequest()
				{
					Kind = ContactsRequestKinds.HistoryEntry,
					Guid = historyEntryToLoad.Guid
				});

				historyEntry = response.HistoryEntry;
				assignedToValues = response.UserValues;
				contactPersons = response.ContactPersons;
			}
			else
			{
				// For a new entry the server returns a template entry under the given parent, plus
				// the same choice lists.
				ContactsResponse response = await Client.GetAsync<ContactsResponse>(new ContactsRequest()
				{
					Kind = ContactsRequestKinds.HistoryEntry,
					Parent = contactOrContactPersonForNewHistoryEntry.Guid
				});

				historyEntry = response.HistoryEntry;

				// The presets go into the loaded entry itself, so they become both the form's
				// initial values and part of the baseline that later edits are compared with.
				if (historyEntry != null && DescriptionForNewHistoryEntry != null)
					historyEntry.Subject = DescriptionForNewHistoryEntry;

				if (historyEntry != null && KindForNewHistoryEntry != null)
					historyEntry.Kind = KindForNewHistoryEntry;

				assignedToValues = response.UserValues;
				contactPersons = response.ContactPersons;
			}

			List<IElement> elements = new List<IElement>();

			// If the server returned no entry, an empty list is returned and the editor fields
			// stay unset.
			if (historyEntry != null)
			{
				historyEntry.LinkSubEntries();

				elements.Add(new HeaderElement(Localization.GetString("General")));

				// Simulated calls show a switch that defaults to incoming in place of the subject
				// editor.
				if (this is SimulateCallGroupedList)
				{
					callIncomingElement = new ImageLabelWithSwitchElement(Client.ImageFromName("Call"),
											Localization.GetString("Incoming"), Color.ForegroundGray, true);

					elements.Add(callIncomingElement);
				}
				else
				{
					subjectElement = new TextEditElement(Text.Trim(historyEntry.Subject), false, Localization.GetString("Description"));
					elements.Add(subjectElement);
				}

				// A missing date is shown as DateTime.MinValue.
				dateTimeElement = new DateTimeEditElement(Localization.GetString("Date"), historyEntry.DateTime != null ? historyEntry.DateTime.Value : DateTime.MinValue,
															DateTimeEditElement.Kinds.DateAndTime, true, true);
				
				dateTimeElement.Image = Client.ImageFromName("Reminder");
				dateTimeElement.TextColor = Color.ForegroundGray;

				elements.Add(dateTimeElement);

				if (!(this is SimulateCallGroupedList))
				{
					// General is the fallback when Kind is null or matches none of the cases
					// below, e.g. a null Kind shows kinds[0].
					string kindValue = kinds[0];

					if (historyEntry.Kind != null)
					{
						switch (historyEntry.Kind)
						{
							case HistoryEntryKinds.Call: kindValue = kinds[1]; break;
							case HistoryEntryKinds.Email: kindValue = kinds[2]; break;
							case HistoryEntryKinds.Letter: kindValue = kinds[3]; break;
							case HistoryEntryKinds.Fax: kindValue = kinds[4]; break;
							case HistoryEntryKinds.Created: kindValue = kinds[5]; break;
							case HistoryEntryKinds.Appointment: kindValue = kinds[6]; break;
							case HistoryEntryKinds.Sms: kindValue = kinds[7]; break;
							case HistoryEntryKinds.Note: kindValue = kinds[8]; break;
							case HistoryEntryKinds.ContactPersonCreated: kindValue = kinds[9]; break;
							case HistoryEntryKinds.ContactPersonActiveChanged: kindValue = kinds[10]; break;
							case HistoryEntryKinds.ContactPersonDeleted: kindValue = kinds[11]; break;
						}
					}

					kindElement = new PickerEditElement(Localization.GetString("HistoryEntry.Type"), kindValue, kinds);
					kindElement.Image = Client.ImageFromName("HistoryEntry");
					kindElement.TextColor = Color.ForegroundGray;

					elements.Add(kindElement);
				}

				// Neutral (moods[2]) is shown when Mood is null.
				string moodValue = moods[2];

				if (historyEntry.Mood != null)
				{
					switch (historyEntry.Mood)
					{
						case Moods.VeryGood: moodValue = moods[0]; break;
						case Moods.Good: moodValue = moods[1]; break;
						case Moods.Neutral: moodValue = moods[2]; break;
						case Moods.Bad: moodValue = moods[3]; break;
						case Moods.VeryBad: moodValue = moods[4]; break;
					}
				}

				moodElement = new PickerEditElement(Localization.GetString("Mood"), moodValue, moods);
				moodElement.Image = Client.ImageFromName("MoodGood");
				moodElement.TextColor = Color.ForegroundGray;

				elements.Add(moodElement);

				// A null MileStone is shown as switched off.
				mileStoneElement = new ImageLabelWithSwitchElement(Client.ImageFromName("Empty"), Localization.GetString("HistoryEntry.MileStone"), Color.ForegroundGray, historyEntry.MileStone != null ? historyEntry.MileStone.Value : false);
				elements.Add(mileStoneElement);

				userElement = new PickerEditElement(Localization.GetString("User"), historyEntry.User, assignedToValues);
				userElement.Image = Client.ImageFromName("User");
				userElement.TextColor = Color.ForegroundGray;

				elements.Add(userElement);

				// The contact-person picker appears only when the server sent at least one contact
				// person. AllowNullValue lets the user leave it empty.
				if (contactPersons != null && contactPersons.Count > 0)
				{
					elements.Add(new HeaderElement(Localization.GetString("ContactOrContactPerson")));
					elements.Add(new ContactOrContactPersonElement(historyEntry.Contact));

					contactPersonElement = new PickerEditElement("", historyEntry.ContactPerson, contactPersons);
					contactPersonElement.Image = Client.ImageFromName("ContactPersons");
					contactPersonElement.ShowText = false;
					contactPersonElement.TextEditHorizontalAlignment = HorizontalAlignments.Left;
					contactPersonElement.TextColor = Color.ForegroundGray;
					contactPersonElement.PlaceHolderText = Localization.GetString("ContactPerson");
					contactPersonElement.AllowNullValue = true;

					elements.Add(contactPersonElement);
				}
				else
				{
					elements.Add(new HeaderElement(Localization.GetString("Contact")));
					elements.Add(new ContactOrContactPersonElement(historyEntry.Contact));

					// Cleared so that GetHistoryEntry sees no picker and writes a null
					// ContactPerson, even if an earlier build had created one.
					contactPersonElement = null;
				}

				elements.Add(new HeaderElement(Localization.GetString("Notes")));

				notesElement = new TextEditElement(Text.Trim(historyEntry.Notes), true, "");
				notesElement.MaximumHeight = ZENREREX.Core.UI.Height.ForNormal;
				elements.Add(notesElement);
			}

			return elements;
		}


		/// <summary>
		/// Drops the references to the form elements before the base class disposes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			subjectElement = null;
			dateTimeElement = null;
			kindElement = null;
			userElement = null;
			moodElement = null;
			mileStoneElement = null;
			contactPersonElement = null;
			notesElement = null;
			callIncomingElement = null;

			base.Dispose(disposing);
		}


		/// <summary>
		/// Only new entries get initial focus. Simulated calls have no subject editor, so the notes
		/// get focus instead.
		/// </summary>
		protected override void ActivateFirstElement()
		{
			if (isNew)
			{
				if (this is SimulateCallGroupedList)
					FocusElement(notesElement);
				else
					FocusElement(subjectElement);
			}
		}


		/// <summary>
		/// Rebuilds an entry from the current editor values. It needs GetElements to have produced
		/// a non-null entry, because it reads this.historyEntry.Guid and the editor fields
		/// directly. Example: a kind picker showing kinds[4] gives index 4 and so Kind Fax.
		/// </summary>
		private HistoryEntry GetHistoryEntry()
		{
			HistoryEntry historyEntry = new HistoryEntry();
			historyEntry.Guid = this.historyEntry.Guid;

			if (this is SimulateCallGroupedList)
			{
				// The subject is derived from the switch rather than typed: on gives the
				// incoming-call text, off the outgoing one.
				if (callIncomingElement.SwitchValue)
					historyEntry.Subject = Localization.GetString("IncomingCall");
				else
					historyEntry.Subject = Localization.GetString("OutgoingCall");
			}
			else
			{
				historyEntry.Subject = subjectElement.Text;
			}

			historyEntry.DateTime = dateTimeElement.DateTime;

			if (this is SimulateCallGroupedList)
			{
				historyEntry.Kind = HistoryEntryKinds.Call;
			}
			else
			{
				// A picker value that is not a string, or is not found in kinds, yields a null
				// Kind.
				if (kindElement.Value is string && kinds.IndexOf((string)kindElement.Value) != -1)
				{
					int index = kinds.IndexOf((string)kindElement.Value);

					switch (index)
					{
						case 0: historyEntry.Kind = HistoryEntryKinds.General; break;
						case 1: historyEntry.Kind = HistoryEntryKinds.Call; break;
						case 2: historyEntry.Kind = HistoryEntryKinds.Email; break;
						case 3: historyEntry.Kind = HistoryEntryKinds.Letter; break;
						case 4: historyEntry.Kind = HistoryEntryKinds.Fax; break;
						case 5: historyEntry.Kind = HistoryEntryKinds.Created; break;
						case 6: historyEntry.Kind = HistoryEntryKinds.Appointment; break;
						case 7: historyEntry.Kind = HistoryEntryKinds.Sms; break;
						case 8: historyEntry.Kind = HistoryEntryKinds.Note; break;
						case 9: historyEntry.Kind = HistoryEntryKinds.ContactPersonCreated; break;
						case 10: historyEntry.Kind = HistoryEntryKinds.ContactPersonActiveChanged; break;
						case 11: historyEntry.Kind = HistoryEntryKinds.ContactPersonDeleted; break;
						default: historyEntry.Kind = null; break;
					}
				}
				else
				{
					historyEntry.Kind = null;
				}
			}

			// Anything other than a UserBase in the picker, including no selection, gives a null
			// User.
			if (userElement.Value is UserBase)
				historyEntry.User = (UserBase)userElement.Value;
			else
				historyEntry.User = null;

			// Mood follows the same index mapping as kinds; a value not found in moods gives null.
			if (moodElement.Value is string && moods.IndexOf((string)moodElement.Value) != -1)
			{
				switch (moods.IndexOf((string)moodElement.Value))
				{
					case 0: historyEntry.Mood = Moods.VeryGood; break;
					case 1: historyEntry.Mood = Moods.Good; break;
					case 2: historyEntry.Mood = Moods.Neutral; break;
					case 3: historyEntry.Mood = Moods.Bad; break;
					case 4: historyEntry.Mood = Moods.VeryBad; break;
					default: historyEntry.Mood = null; break;
				}
			}
			else
			{
				historyEntry.Mood = null;
			}

			// The switch always yields true or false, so the rebuilt MileStone is never null.
			historyEntry.MileStone = mileStoneElement.SwitchValue;

			if (contactPersonElement != null)
			{
				if (contactPersonElement.Value is ContactPerson)
					historyEntry.ContactPerson = (ContactPerson)contactPersonElement.Value;
				else
					historyEntry.ContactPerson = null;
			}
			else
			{
				historyEntry.ContactPerson = null;
			}

			// Line breaks in the notes are normalized and the text is trimmed; null text stays
			// null.
			historyEntry.Notes = notesElement.Text != null ? Text.NormalizeLineBreaks(notesElement.Text).Trim() : null;
			// The form does not edit the contact, so it is carried over from the loaded entry.
			historyEntry.Contact = this.historyEntry.Contact;

			return historyEntry;
		}


		/// <summary>
		/// Rebuilds the entry from the form on every read and compares it with the loaded entry.
		/// </summary>
		public override bool Modified
		{
			get
			{
				return IsDifferent(historyEntry, GetHistoryEntry());
			}
		}


		/// <summary>
		/// Returns true without a request when GetDifferences reports no changes. On success,
		/// listeners are refreshed with the entry the server returned. On failure, the server's
		/// error is kept in saveErrorMessage and false is returned.
		/// </summary>
		public override async Task<bool> Save()
		{
			bool anyModifications;
			HistoryEntry changedHistoryEntry = (HistoryEntry)GetDifferences(historyEntry, GetHistoryEntry(), isNew, out anyModifications);

			if (!anyModifications)
				return true;

			var request = new ContactsActionsRequest();
			request.Kind = isNew ? ContactsActionsRequestKinds.AddHistoryEntry : ContactsActionsRequestKinds.SetHistoryEntry;
			// A new entry is added under the Guid of the loaded entry's Contact; an update sends
			// no parent.
			request.Parent = isNew ? (Guid?)historyEntry.Contact.Guid : null;
			request.HistoryEntry = changedHistoryEntry;

			ContactsActionsResponse response = await Client.PostOrGetAsync<ContactsActionsResponse>(request);

			if (response.Ok)
			{
				if (response.HistoryEntry != null)
				{
					await Refreshs.InvokeRefreshHistoryEntry(response.HistoryEntry, response.ShowForContactsAndContactPersons, response.ShowForProjects);
				}

				return true;
			}
			else
			{
				saveErrorMessage = response.Error;

				return false;
			}
		}
	}
}
