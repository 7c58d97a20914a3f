/*
 * Shows a read-only detail view of a single history entry as a grouped list of rows. GetElements
 * normally fetches the full entry from the server by the Guid of the entry given to the
 * constructor. RefreshHistoryEntry instead swaps in an entry supplied by the caller and rebuilds
 * the rows without that request, using the doNotLoadData flag for the length of one reload. The
 * rows are built in a fixed order: general title and details, then the linked contact, message or
 * document, and notes. GetOptions depends on the same loaded entry and returns null until one
 * exists.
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
	public class HistoryEntryGroupedList : GroupedList
	{
		/// <summary>
		/// Only its Guid is used, to request the full entry; it is set once in the constructor.
		/// </summary>
		HistoryEntryBase historyEntryToLoad;
		/// <summary>
		/// Entry the rows are built from; it is null until a load or refresh supplies one, and
		/// stays null if the server response carries none.
		/// </summary>
		HistoryEntry historyEntry;


		/// <summary>
		/// While true, GetElements skips the server request and reuses historyEntry as it is; it is
		/// set only inside ReloadElementsWithoutLoadingData.
		/// </summary>
		bool doNotLoadData;


		public HistoryEntryGroupedList ( HistoryEntryBase historyEntry )
		{
			this.historyEntryToLoad = historyEntry;
		}


		public HistoryEntry HistoryEntry
		{
			get
			{
				return historyEntry;
			}
		}


		public async Task RefreshHistoryEntry ( HistoryEntry historyEntry )
		{
			this.historyEntry = historyEntry;

			await ReloadElementsWithoutLoadingData ();
		}


		/// <summary>
		/// The finally block clears the flag even when the reload throws, so later reloads still
		/// fetch from the server.
		/// </summary>
		async Task ReloadElementsWithoutLoadingData ()
		{
			doNotLoadData = true;

			try
			{
				await base.ReloadElements ( false, false, true, true );
			}
			finally
			{
				doNotLoadData = false;
			}
		}


		protected override async Task<List<IElement>> GetElements ()
		{
			if ( !doNotLoadData )
			{
				ContactsResponse response = await Client.GetAsync <ContactsResponse> ( new ContactsRequest ( ) { Kind = ContactsRequestKinds.HistoryEntry, Guid = historyEntryToLoad.Guid } );

				historyEntry = response.HistoryEntry;
			}

			List <IElement> list = new List<IElement> ( );

			// With no entry, an empty list is returned.
			if ( historyEntry != null )
			{
				// Sub-entries are linked before any row reads the entry.
				historyEntry.LinkSubEntries ( );

				list.Add ( new HeaderElement ( Localization.GetString ( "General" ) ) );
				
				// The icon name stays "HistoryEntry" when Kind is null or not one of the listed
				// cases.
				string itemName = "HistoryEntry";

				if ( historyEntry.Kind.HasValue )
				{
					switch ( historyEntry.Kind.Value )
					{
						case HistoryEntryKinds.Appointment: itemName = "Appointment"; break;
						case HistoryEntryKinds.Call: itemName = "Call"; break;
						case HistoryEntryKinds.Contact: itemName = "ContactPersons"; break;
						case HistoryEntryKinds.ContactNew: itemName = "ContactPersonsNew"; break;
						case HistoryEntryKinds.ContactPerson: itemName = "ContactPersons"; break;
						case HistoryEntryKinds.ContactPersonNew: itemName = "ContactNew"; break;
						case HistoryEntryKinds.Email: itemName = "Email"; break;
						case HistoryEntryKinds.Fax: itemName = "Fax"; break;
						case HistoryEntryKinds.Letter: itemName = "Letter"; break;
						case HistoryEntryKinds.Notes: itemName = "Notes"; break;
						case HistoryEntryKinds.Sms: itemName = "Sms"; break;
					}
				}

				// The localized "NoDescription" text is passed next to the subject; the date text
				// is empty when DateTime is null.
				list.Add ( new GroupedListsTitleElement ( Client.ImageFromName ( itemName ),
														  historyEntry.Subject, Localization.GetString ( "NoDescription" ),
														  historyEntry.DateTime.HasValue ? Global.DateTimeToString ( historyEntry.DateTime.Value, true ) : "" ) );

				// A mood row is added only for the four listed moods; any other value leaves
				// moodText null and adds nothing.
				if ( historyEntry.Mood.HasValue )
				{
					String moodText = null;
					string imageName = null;

					switch (historyEntry.Mood.Value)
					{
						case Moods.VeryBad:
							moodText = Localization.GetStringLower ( "Moods.VeryBad" );
							imageName = "MoodVeryBad";
							break;
						case Moods.Bad:
							moodText = Localization.GetStringLower ( "Moods.Bad" );
							imageName = "MoodBad";
							break;
						case Moods.Good:
							moodText = Localization.GetStringLower ( "Moods.Good" );
							imageName = "MoodGood";
							break;
						case Moods.VeryGood:
							moodText = Localization.GetStringLower ( "Moods.VeryGood" );
							imageName = "MoodVeryGood";
							break;
					}

					if ( moodText != null )
					{
						list.Add ( new ImageLabelWithRightLabelElement ( Client.ImageFromName ( imageName ), Localization.GetString ( "Mood" ), moodText )
																  { Clickable = false, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground } );
					}
				}

				// Read-only switch; a null MileStone is shown as off.
				list.Add ( new ImageLabelWithSwitchElement   ( Client.ImageFromName ( "Empty" ), Localization.GetString ( "HistoryEntry.MileStone" ), Color.ForegroundGray, historyEntry.MileStone ?? false )
														  { SwitchEnabled = false } );

				if ( historyEntry.User != null )
				{
					list.Add ( new Mobile.Elements.UserOrGroupElement ( Client.ImageFromName ( "User" ), Localization.GetString ( "User" ), historyEntry.User ) { TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground } );
				}

				list.Add ( new HeaderElement ( "" ) );

				// When both are set, only the contact person is shown.
				if ( ( historyEntry.Contact != null ) || ( historyEntry.ContactPerson != null ) )
				{
					list.Add ( new HeaderElement ( Localization.GetString ( "ContactOrContactPerson" ) ) );

					if ( historyEntry.ContactPerson != null )
					{
						list.Add ( new Elements.ContactOrContactPersonElement ( historyEntry.ContactPerson ) );
					}
					else
					{
						list.Add ( new Elements.ContactOrContactPersonElement ( historyEntry.Contact ) );
					}
				}

				// Message and document can both appear under the one header.
				if ( ( historyEntry.Message != null ) || ( historyEntry.Document != null ) )
				{
					list.Add ( new HeaderElement ( Localization.GetString ( "AssociatedObject" ) ) );

					if ( historyEntry.Message != null )
					{
						list.Add ( new Elements.MessageElement ( historyEntry.Message ) { ChangeBackgroundColor = false } );
					}

					if ( historyEntry.Document != null )
					{
						list.Add ( new Elements.DocumentElement ( historyEntry.Document ) { ChangeBackgroundColor = false } );
					}
				}

				string notes = Text.Trim ( historyEntry.Notes );

				// The notes row is added only when the trimmed text is not empty, and it is
				// limited to single-line height.
				if ( notes.Length > 0 )
				{
					list.Add ( new HeaderElement ( Localization.GetString ( "Notes" ) ) );
					list.Add ( new LabelElement ( notes, true ) { Clickable = false, FontBold = false, MaximumHeight = ZENREREX.Core.UI.Height.SingleLine } );
				}
			}

			return list;
		}


		/// <summary>
		/// Returns null until an entry is loaded; the container argument is not read here.
		/// </summary>
		internal OptionsMenu.Options GetOptions ( Containers.HistoryEntryContainer container )
		{
			if ( historyEntry == null )
			{
				return null;
			}


			return historyEntry.GetOptions ( this, false, true, false );
		}
	}
}
