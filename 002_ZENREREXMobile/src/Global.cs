/*
 * Provides the mobile app's shared static services: theme colors that follow dark mode, relative
 * date and time text, file-type mapping and file download, navigation between pushed, detail and
 * modal containers, and the handlers that turn model events into screens. The static constructor
 * subscribes every private Handle_ method to a static event on a model type, so touching any
 * member of Global first wires the whole New/Show/Edit flow. Most handlers check a Features flag,
 * build a container and show it; those needing a category or project first show a picker and
 * continue in its selection callback. HandleUrlRequest and NewShortMessage route deep links and
 * short messages through the same model calls and the server client.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Security.Cryptography;
using Android.Views;

using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile
{
	/// <summary>
	/// All state here is static and shared by the whole process; there are no instances, and every
	/// public member can be called from anywhere without setup beyond the static constructor that
	/// C# runs on first access.
	/// </summary>
	public static class Global
	{
        /// <summary>
        /// Mutable process-wide flag that starts false; whatever code assigns it changes the
        /// behaviour for every reader at once.
        /// </summary>
        public static bool GroupedListsShowIndex = false;

		/// <summary>
		/// These three are fixed, fully opaque colors stored as public fields, so unlike the
		/// properties below they do not change with dark mode, and assigning one replaces it for
		/// every reader.
		/// </summary>
		public static Core.UI.Color ColorZENREREXBlue = Core.UI.Color.FromArgb(0xFF, 0x0C, 0x23, 0x40);
		public static Core.UI.Color ColorZENREREXBlueDark = Core.UI.Color.FromArgb(0xFF, 0x07, 0x15, 0x26);
        public static Core.UI.Color ColorZENREREXBlueLight = Core.UI.Color.FromArgb(0xFF, 0x40, 0x7E, 0xC9);

		/// <summary>
		/// The tinted colors are properties, so each read checks Core.UI.Global.IsDarkMode again
		/// and a theme switch takes effect on the next read; caching the returned value would
		/// freeze it. Dark mode yields low-intensity tints and light mode pale pastels, for example
		/// ColorRed is (64,40,40) in dark mode and (255,221,221) in light mode.
		/// </summary>
		public static Core.UI.Color ColorRed { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.FromArgb(0xFF, 64, 40, 40) : Core.UI.Color.FromArgb(0xFF, 0xFF, 0xDD, 0xDD); } }
		/// <summary>
		/// Each Dark variant is a stronger tint of the color above it in both modes: ColorDarkRed
		/// raises the dark-mode channels from 64/40 to 89/56 and lowers the light-mode pastel
		/// channels from 0xDD to 0xCC.
		/// </summary>
		public static Core.UI.Color ColorDarkRed { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.FromArgb(0xFF, 89, 56, 56) : Core.UI.Color.FromArgb(0xFF, 0xFF, 0xCC, 0xCC); } }
        public static Core.UI.Color ColorGreen { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.FromArgb(0xFF, 40, 64, 40) : Core.UI.Color.FromArgb(0xFF, 0xDD, 0xFF, 0xDD); } }
        public static Core.UI.Color ColorDarkGreen { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.FromArgb(0xFF, 56, 89, 56) : Core.UI.Color.FromArgb(0xFF, 0xCC, 0xFF, 0xCC); } }
        public static Core.UI.Color ColorBlue { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.FromArgb(0xFF, 30, 40, 64) : Core.UI.Color.FromArgb(0xFF, 0xDD, 0xDD, 0xFF); } }
        public static Core.UI.Color ColorDarkBlue { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.FromArgb(0xFF, 41, 56, 89) : Core.UI.Color.FromArgb(0xFF, 0xCC, 0xCC, 0xFF); } }
        public static Core.UI.Color ColorMagenta { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.FromArgb(0xFF, 64, 40, 64) : Core.UI.Color.FromArgb(0xFF, 0xFF, 0xDD, 0xFF); } }
        public static Core.UI.Color ColorDarkMagenta { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.FromArgb(0xFF, 89, 56, 89) : Core.UI.Color.FromArgb(0xFF, 0xFF, 0xCC, 0xFF); } }

        /// <summary>
        /// The gray pair follows the same scheme as the tints: 0x28 and 0x38 on dark backgrounds,
        /// 0xDD and 0xCC on light ones.
        /// </summary>
        public static Core.UI.Color ColorGray { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.FromArgb(0xFF, 0x28, 0x28, 0x28) : Core.UI.Color.FromArgb(0xFF, 0xDD, 0xDD, 0xDD); } }
        public static Core.UI.Color ColorDarkGray { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.FromArgb(0xFF, 0x38, 0x38, 0x38) : Core.UI.Color.FromArgb(0xFF, 0xCC, 0xCC, 0xCC); } }

        /// <summary>
        /// The FromTo colors are text colors, so the rule is reversed from the backgrounds: dark
        /// mode uses the brighter channel value (192) and light mode the darker one (92) to keep
        /// contrast against the background.
        /// </summary>
        public static Core.UI.Color ColorFromToUserGroup { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.FromArgb(0xFF, 0, 192, 0) : Core.UI.Color.FromArgb(0xFF, 0, 92, 0); } }
		/// <summary>
		/// In dark mode the selected highlight is Yellow passed through GetDarkerColor, and the
		/// same is done with Cyan for categories, so the highlight does not glare on a dark
		/// background.
		/// </summary>
		public static Core.UI.Color ColorFromToUserGroupSelected { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.Yellow.GetDarkerColor() : Core.UI.Color.Yellow; } }
        public static Core.UI.Color ColorFromToContact { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.White : Core.UI.Color.Black; } }
		public static Core.UI.Color ColorFromToContactSelected { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.White : Core.UI.Color.White; } }
        public static Core.UI.Color ColorFromToCategory { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.FromArgb(0xFF, 0, 0, 192) : Core.UI.Color.FromArgb(0xFF, 0, 0, 92); } }
        public static Core.UI.Color ColorFromToCategorySelected { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.Cyan.GetDarkerColor() : Core.UI.Color.Cyan; } }
        public static Core.UI.Color ColorFromToEmailAddress { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.FromArgb(0xFF, 192, 192, 192) : Core.UI.Color.FromArgb(0xFF, 92, 92, 92); } }
        public static Core.UI.Color ColorFromToEmailAddressSelected { get { return Core.UI.Global.IsDarkMode ? Core.UI.Color.DarkGray : Core.UI.Color.LightGray; } }

        /// <summary>
        /// Read once from Settings.UseTabletMode when the static fields are initialized, before the
        /// static constructor body runs; nothing in this class assigns the field again, so a later
        /// change to the setting does not reach UseTabletMode in the running process.
        /// </summary>
        private static bool useTabletMode = Settings.UseTabletMode;
        public static bool UseTabletMode { get { return useTabletMode; } }

        /// <summary>
        /// Runs exactly once per process, before the first use of any member of Global, so the
        /// model events below have no handler until something touches Global. Because it runs only
        /// once, each handler is attached a single time and a raised event opens one screen, not
        /// several.
        /// </summary>
        static Global()
        {
            // Each group wires the New, Show and Edit events of one kind of object; New events sit
            // on the concrete model type, Show and Edit on its Base type.
            ZENREREX.Mobile.Reminder.NewReminder += Handle_NewReminder;
            ZENREREX.Mobile.ReminderBase.ShowReminder += Handle_ShowReminder;
            ZENREREX.Mobile.ReminderBase.EditReminder += Handle_EditReminder;

            ZENREREX.Mobile.Appointment.NewAppointment += Handle_NewAppointment;
            ZENREREX.Mobile.AppointmentBase.ShowAppointment += Handle_ShowAppointment;
            ZENREREX.Mobile.AppointmentBase.EditAppointment += Handle_EditAppointment;

            ZENREREX.Mobile.Contact.NewContact += Handle_NewContact;
            ZENREREX.Mobile.ContactBase.ShowContact += Handle_ShowContact;
            ZENREREX.Mobile.ContactBase.EditContact += Handle_EditContact;

            // HistoryMember only has a Show event; its handler forwards to the Show of whichever
            // linked object it carries.
            ZENREREX.Mobile.HistoryMember.ShowHistoryMember += Handle_ShowHistoryMember;
            ZENREREX.Mobile.HistoryEntry.NewHistoryEntry += Handle_NewHistoryEntry;
            ZENREREX.Mobile.HistoryEntryBase.ShowHistoryEntry += Handle_ShowHistoryEntry;
            ZENREREX.Mobile.HistoryEntryBase.EditHistoryEntry += Handle_EditHistoryEntry;

            ZENREREX.Mobile.Message.NewEmail += Handle_NewEmail;
            ZENREREX.Mobile.MessageBase.ShowMessage += Handle_ShowMessage;
            ZENREREX.Mobile.MessageBase.EditMessage += Handle_EditMessage;

            // Attachments and documents are shown through ShowISavable rather than a detail
            // container; a separate event opens the document's properties screen.
            ZENREREX.Mobile.MessageAttachment.ShowAttachment += Handle_ShowAttachment;
            ZENREREX.Mobile.MessageAttachment.SendAttachmentByEmail += Handle_SendAttachmentByEmail;

            ZENREREX.Mobile.DocumentBase.ShowDocument += Handle_ShowDocument;
			ZENREREX.Mobile.DocumentBase.ShowDocumentProperties += Handle_ShowDocumentProperties;
            ZENREREX.Mobile.DocumentBase.EditDocument += Handle_EditDocument;
            ZENREREX.Mobile.Documents.SendDocumentsByEmail += Handle_SendDocumentsByEmail;

            // The task event is reached through the Complete namespace with a full path, which
            // keeps it apart from System.Threading.Tasks.Task brought in by the using directives.
            ZENREREX.Mobile.Complete.Task.NewTask += Handle_NewTask;
			ZENREREX.Mobile.TaskBase.ShowTask += Handle_ShowTask;
            ZENREREX.Mobile.TaskBase.EditTask += Handle_EditTask;

            ZENREREX.Mobile.Opportunity.NewOpportunity += Handle_NewOpportunity;
            ZENREREX.Mobile.OpportunityBase.ShowOpportunity += Handle_ShowOpportunity;
            ZENREREX.Mobile.OpportunityBase.EditOpportunity += Handle_EditOpportunity;
            ZENREREX.Mobile.Offer.NewOffer += Handle_NewOffer;
            ZENREREX.Mobile.OfferBase.ShowOffer += Handle_ShowOffer;
            ZENREREX.Mobile.OfferBase.EditOffer += Handle_EditOffer;
            ZENREREX.Mobile.Order.NewOrder += Handle_NewOrder;
            ZENREREX.Mobile.OrderBase.ShowOrder += Handle_ShowOrder;
            ZENREREX.Mobile.OrderBase.EditOrder += Handle_EditOrder;
            ZENREREX.Mobile.Project.NewProject += Handle_NewProject;
            ZENREREX.Mobile.ProjectBase.ShowProject += Handle_ShowProject;
            ZENREREX.Mobile.ProjectBase.EditProject += Handle_EditProject;
            // AddToProject is a separate action from NewProject: it links an existing object to a
            // project chosen from a picker.
            ZENREREX.Mobile.Project.AddToProject += Handle_AddToProject;

			ZENREREX.Mobile.Ticket.NewTicket += Handle_NewTicket;
            ZENREREX.Mobile.TicketBase.ShowTicket += Handle_ShowTicket;
            ZENREREX.Mobile.TicketBase.EditTicket += Handle_EditTicket;

            ZENREREX.Mobile.Campaign.NewCampaign += Handle_NewCampaign;
            ZENREREX.Mobile.CampaignBase.ShowCampaign += Handle_ShowCampaign;
            ZENREREX.Mobile.CampaignBase.EditCampaign += Handle_EditCampaign;

            // Users and groups share one event; the handler decides between the user and group
            // screens from IsUserGroup.
            ZENREREX.Mobile.UserBase.ShowUserOrGroup += Handle_ShowUserOrGroup;
        }

		/// <summary>
		/// Shorthand for the full overload with no weekday and no date after special-day labels.
		/// </summary>
		public static string DateToString(System.DateTime dateTime)
		{
			return Global.DateToString(dateTime, false, false);
		}

		public static string DateToString(System.DateTime dateTime, bool includeDayOfWeek)
		{
			return Global.DateToString(dateTime, includeDayOfWeek, false);
		}

		/// <summary>
		/// Turns a date into a label relative to today: Today, Yesterday, the day before yesterday,
		/// Tomorrow and the day after tomorrow get localized words, and any other day gets the
		/// formatted date from Text.DateToString. With includeDateForSpecialDays the formatted date
		/// follows the word in parentheses, e.g. "Yesterday (date)".
		/// </summary>
		public static string DateToString(System.DateTime dateTime, bool includeDayOfWeek, bool includeDateForSpecialDays)
		{
			// A year of 1900 or earlier is treated as "no date" and yields the lower-cased
			// localized "not known" text instead of a date.
			if ((dateTime.Year <= 1900))
			{
				return LocalizedStrings.NotKnown.ToLower();
			}
			// Both sides are cut to their date part, so the difference counts calendar days and
			// ignores the time: 23:59 yesterday and 00:01 today differ by 1. Positive values are
			// past days and negative values future ones; the comparison uses the local
			// DateTime.Now and does not look at the argument's Kind.
			switch ((System.DateTime.Now.Date - dateTime.Date).Days)
			{
				case 0:
				{
					if (includeDateForSpecialDays)
					{
						return (LocalizedStrings.Today + (" (" + (Text.DateToString(dateTime.Date, includeDayOfWeek) + ")")));
					}
					else
					{
						return LocalizedStrings.Today;
					}
				}
				case 1:
				{
					if (includeDateForSpecialDays)
					{
						return (LocalizedStrings.Yesterday + (" (" + (Text.DateToString(dateTime.Date, includeDayOfWeek) + ")")));
					}
					else
					{
						return LocalizedStrings.Yesterday;
					}
				}
				case 2:
				{
					// If the localization has no word for the day before yesterday (null or
					// empty), the plain date is returned even when includeDateForSpecialDays is
					// false, so the label never comes out blank.
					string s = LocalizedStrings.DayBeforeYesterday;
					if (((s == null) || (s.Length == 0)))
					{
						return Text.DateToString(dateTime.Date, includeDayOfWeek);
					}
					else
					{
						if (includeDateForSpecialDays)
						{
							return (s + (" (" + (Text.DateToString(dateTime.Date, includeDayOfWeek) + ")")));
						}
						else
						{
							return s;
						}
					}
				}
				case -1:
				{
					if (includeDateForSpecialDays)
					{
						return (LocalizedStrings.Tomorrow + (" (" + (Text.DateToString(dateTime.Date, includeDayOfWeek) + ")")));
					}
					else
					{
						return LocalizedStrings.Tomorrow;
					}
				}
				case -2:
				{
					// Same fallback as the day before yesterday: without a localized word for the
					// day after tomorrow, the formatted date stands in for it.
					string s = LocalizedStrings.DayAfterTomorrow;
					if (((s == null) || (s.Length == 0)))
					{
						return Text.DateToString(dateTime.Date, includeDayOfWeek);
					}
					else
					{
						if (includeDateForSpecialDays)
						{
							return (s + (" (" + (Text.DateToString(dateTime.Date, includeDayOfWeek) + ")")));
						}
						else
						{
							return s;
						}
					}
				}
				// Reached for any difference outside -2..2, that is three or more days back or
				// ahead, and then only the formatted date is returned.
				default:
				{
					return (Text.DateToString(dateTime.Date, includeDayOfWeek));
				}
			}
		}

		/// <summary>
		/// Shorthand for the full overload with alwaysIncludeTime false.
		/// </summary>
		public static string DateTimeToString(System.DateTime dateTime)
		{
			return Global.DateTimeToString(dateTime, false);
		}

		/// <summary>
		/// Like DateToString but aimed at timestamps: a time today is shown as the time alone with
		/// no Today label, and alwaysIncludeTime decides whether the other cases add the time after
		/// a space. For example, 14:30 yesterday gives "Yesterday" or, with alwaysIncludeTime,
		/// "Yesterday 14:30" in the format of Text.TimeToString.
		/// </summary>
		public static string DateTimeToString(System.DateTime dateTime, bool alwaysIncludeTime)
		{
			if ((dateTime.Year <= 1900))
			{
				return LocalizedStrings.NotKnown.ToLower();
			}
			switch ((System.DateTime.Now.Date - dateTime.Date).Days)
			{
				// Today returns only the time whatever alwaysIncludeTime says, since the date is
				// implied.
				case 0:
				{
					return (Text.TimeToString(dateTime));
				}
				case 1:
				{
					if (alwaysIncludeTime)
					{
						return (LocalizedStrings.Yesterday + (" " + (Text.TimeToString(dateTime))));
					}
					else
					{
						return LocalizedStrings.Yesterday;
					}
				}
				case 2:
				{
					string s = LocalizedStrings.DayBeforeYesterday;
					// Unlike DateToString, the fallback date replaces the missing word and then
					// still gets the time appended when alwaysIncludeTime is true.
					if (((s == null) || (s.Length == 0)))
					{
						s = Text.DateToString(dateTime.Date, false);
					}
					if (alwaysIncludeTime)
					{
						return (s + (" " + (Text.TimeToString(dateTime))));
					}
					else
					{
						return s;
					}
				}
				case -1:
				{
					if (alwaysIncludeTime)
					{
						return (LocalizedStrings.Tomorrow + (" " + (Text.TimeToString(dateTime))));
					}
					else
					{
						return LocalizedStrings.Tomorrow;
					}
				}
				case -2:
				{
					string s = LocalizedStrings.DayAfterTomorrow;
					if (((s == null) || (s.Length == 0)))
					{
						s = Text.DateToString(dateTime.Date, false);
					}
					if (alwaysIncludeTime)
					{
						return (s + (" " + (Text.TimeToString(dateTime))));
					}
					else
					{
						return s;
					}
				}
				// Days three or more away show the date without weekday, followed by the time only
				// when requested.
				default:
				{
					if (alwaysIncludeTime)
					{
						return (Text.DateToString(dateTime.Date, false) + (" " + (Text.TimeToString(dateTime))));
					}
					else
					{
						return (Text.DateToString(dateTime.Date, false));
					}
				}
			}
		}

		/// <summary>
		/// Gives the index letter for a grouped list: the first character of the trimmed text,
		/// upper-cased, when it is A to Z, and "#" otherwise. "bob" gives "B", "42nd" gives "#",
		/// and an accented first letter such as É falls outside A to Z and also gives "#".
		/// </summary>
		public static string StringToIndex(string s)
		{
			string a = Text.Trim(s);
			if ((a.Length > 0))
			{
				a = a.Substring(0, 1).ToUpper();
			}
			else
			{
				// Empty text becomes a space, which is below 'A', so the range check that follows
				// turns it into "#"; this also gives a[0] a character to read.
				a = " ";
			}
			if ((a[0] < 'A') || (a[0] > 'Z'))
			{
				a = "#";
			}
			return (a);
		}

        /// <summary>
        /// Hashes the UTF-8 bytes of the password with SHA-1 and writes each of the 20 hash bytes
        /// as two uppercase hex digits, giving a 40-character string. Changing the encoding, the
        /// hash algorithm or the letter case changes the output for every password.
        /// </summary>
        public static string HashPassword(string password)
        {
            SHA1Managed sha1 = new SHA1Managed();
            byte[] hashBytes = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password));

            string hash = "";
            for (int i = 0; i < hashBytes.Length; i++)
                hash += hashBytes[i].ToString("X2").ToUpper();

            return hash;
        }

        /// <summary>
        /// Maps a file type to the type it will be displayed as: ShowISavable opens anything that
        /// maps to "pdf" in the in-app PDF viewer. The input is trimmed and lower-cased first, so "
        /// DOCX " gives "pdf", "LOG" gives "txt", and an unlisted type such as "PNG" comes back as
        /// "png".
        /// </summary>
        public static string SubstituteFileType(string fileType)
        {
            string a = ZENREREX.Core.Text.Trim(fileType).ToLower();
            if ((a == "doc") || (a == "docx") || (a == "rtf") || (a == "eml"))
            {
                return "pdf";
            }
            else if ((a == "xps") && (ZENREREX.Mobile.Client.ServerBuild >= 142))
            {
                return "pdf";
            }
            else if ((a == "log") || (a == "lic"))
            {
                return "txt";
            }
            else
            {
                return a;
            }
        }

        /// <summary>
        /// Opens a container as an ordinary screen: in tablet mode it goes into the detail pane,
        /// otherwise it is pushed onto the navigation stack. Both flags are cleared first, so the
        /// container is marked as a plain screen whatever it was shown as before.
        /// </summary>
        public static async Task ShowContainer(ZENREREX.Mobile.Containers.Container container)
        {
            container.isDetail = false;
            container.isModal = false;
            if (UseTabletMode)
            {
                await MainActivity.Instance.PushDetailContainer(container);
            }
            else
            {
                await MainActivity.Instance.PushContainer(container);
            }
        }

        /// <summary>
        /// Marks the container as modal and not detail, then hands it to MainActivity to present
        /// over the current screen.
        /// </summary>
        public static async Task ShowContainerModal(ZENREREX.Mobile.Containers.Container container)
        {
            container.isDetail = false;
            container.isModal = true;

            await MainActivity.Instance.ShowModalContainer(container);
        }

        /// <summary>
        /// Both ShowContainerInPopupOrModal overloads go straight to ShowContainerModal, so on this
        /// platform the popup-or-modal path is the modal path.
        /// </summary>
        public static async Task ShowContainerInPopupOrModal(ZENREREX.Mobile.Containers.Container container)
        {
            await ShowContainerModal(container);
        }

        public static async Task ShowContainerInPopupOrModal(ZENREREX.Mobile.Containers.Container container, View showForView)
        {
            await ShowContainerModal(container);
        }

        public static async Task ShowContainerInPopup(ZENREREX.Mobile.Containers.Container container)
        {
        }

        /// <summary>
        /// In tablet mode with an element, MainActivity decides where the container goes relative
        /// to that element. Otherwise it falls back to ShowContainer, which checks tablet mode
        /// again, so a null element in tablet mode still lands in the detail pane and in phone mode
        /// the container is pushed.
        /// </summary>
        public static async Task ShowContainerForElement(ZENREREX.Mobile.Containers.Container container, Core.UI.IElement element)
        {
            if ((element != null) && UseTabletMode)
            {
                await MainActivity.Instance.ShowContainerForElement(container, element);
            }
            else
            {
                await ShowContainer(container);
            }
        }

        /// <summary>
        /// Unlike ShowContainer, this marks the container as the detail view itself before
        /// MainActivity installs it.
        /// </summary>
        public static async Task SetDetailContainer(ZENREREX.Mobile.Containers.Container container)
        {
            container.isDetail = true;
            container.isModal = false;
            await MainActivity.Instance.SetDetailContainer(container);
        }

        /// <summary>
        /// Closing is left entirely to MainActivity, whatever kind of container is passed.
        /// </summary>
        public static async Task CloseContainer(ZENREREX.Mobile.Containers.Container container)
        {
            await MainActivity.Instance.CloseContainer(container);
        }

        /// <summary>
        /// Hands the object to FileContentProvider.Open with a true second argument and the
        /// caller's originalFormat choice.
        /// </summary>
        public static async Task OpenISavable(ISavable obj, bool originalFormat, ZENREREX.Mobile.Containers.Container container)
        {                
            await ZENREREX.Mobile.FileContentProvider.Open(obj, true, originalFormat);
        }

        /// <summary>
        /// Downloads the object's file synchronously into the temp directory under a fresh GUID
        /// name and returns that path. TempDirectory is joined to the name with nothing in between,
        /// so it has to end with a path separator. The path is returned whether or not DownloadFile
        /// reported success, so a returned path does not by itself mean a file exists there.
        /// </summary>
        public static string DownloadISavable(ISavable obj, bool originalFormat)
        {
            string fileName;

            string tempDirectory = Core.IO.TempDirectory;
            string objekctFileType = ZENREREX.Core.Text.Trim(obj.FileType).ToLower();
            // A blank FileType leaves the name without an extension; otherwise the trimmed,
            // lower-cased type is used, so " PDF " gives "<guid>.pdf".
            if (objekctFileType.Length > 0)
            {
                fileName = tempDirectory + Guid.NewGuid().ToString() + "." + objekctFileType;
            }
            else
            {
                fileName = tempDirectory + Guid.NewGuid().ToString();
            }

            string mimeType;

            // originalFormat selects UrlInOriginalFormat instead of Url; the MIME type reported
            // for the download comes back through the out parameter.
            if (ZENREREX.Core.Network.DownloadFile(originalFormat ? obj.UrlInOriginalFormat : obj.Url, fileName, out mimeType))
            {
                // Only converted downloads are checked against the MIME type. If the server sent
                // another format, for example a ".doc" request whose MIME type maps to "pdf", the
                // file is moved to a new GUID name with the mapped extension so later openers see
                // the right type.
                if ((!originalFormat) && (mimeType != null))
                {
                    string s = ZENREREX.Core.Network.GetFileTypeFromMimeType(mimeType);
                    if ((s != null) && (s != objekctFileType))
                    {
                        string tempFile = tempDirectory + Guid.NewGuid().ToString() + "." + s;
                        System.IO.File.Move(fileName, tempFile);
                        fileName = tempFile;
                        objekctFileType = s;
                    }
                }
            }

            return fileName;
        }

        /// <summary>
        /// Decides how a file-like object is viewed. ZIP archives from a document or an attachment
        /// open in ZipContainer; everything else goes through SubstituteFileType, where "pdf" opens
        /// the in-app PDF viewer and any other type is handed to FileContentProvider.Open.
        /// </summary>
        public static async Task ShowISavable(ISavable obj)
        {
            // The ZIP check trims and lower-cases FileType, so " ZIP" also matches; a ZIP that is
            // neither a DocumentBase nor a MessageAttachment skips this branch and continues to
            // the type mapping below.
            if (ZENREREX.Core.Text.Trim(obj.FileType).ToLower() == "zip")
            {
                if (obj is DocumentBase)
                {
                    ZENREREX.Mobile.Containers.ZipContainer documentContainer = new Containers.ZipContainer((DocumentBase)obj);
                    await documentContainer.Show();
                    return;
                }
                else if (obj is MessageAttachment)
                {
                    ZENREREX.Mobile.Containers.ZipContainer documentContainer = new Containers.ZipContainer((MessageAttachment)obj);
                    await documentContainer.Show();
                    return;
                }
            }

            // Because doc, docx, rtf and eml, and xps on newer servers, map to "pdf" here, those
            // types also take the PDF viewer branch.
            string s = ZENREREX.Mobile.Global.SubstituteFileType(obj.FileType);
            if (s == "pdf")
            {
                ZENREREX.Mobile.Containers.PdfViewerContainer documentContainer = new Containers.PdfViewerContainer(obj);
                await documentContainer.Show();
            }
            else
            {
                await ZENREREX.Mobile.FileContentProvider.Open(obj);
            }
        }

        #region Events

        /// <summary>
        /// Every handler in this region returns without a message when its Features flag is off, so
        /// a disabled action simply does nothing.
        /// </summary>
        private static async Task Handle_NewReminder(DateTime dateTime, string description, ZENREREX.Mobile.IReminderLinkedObject linkedObject)
        {
            if (!ZENREREX.Mobile.Features.AddReminders)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditReminderContainer container = new ZENREREX.Mobile.Containers.EditReminderContainer(dateTime, description, linkedObject);
            await container.ShowModal();
        }

        /// <summary>
        /// A birthday reminder opens the contact whose birthday it is, so it is gated by the
        /// contacts feature rather than the reminders feature; IsBirthday being null counts as not
        /// a birthday.
        /// </summary>
        private static async Task Handle_ShowReminder(ZENREREX.Mobile.ReminderBase reminder, ZENREREX.Core.UI.IElement showForElement)
        {
            if (reminder.IsBirthday.GetValueOrDefault())
            {
                if (!ZENREREX.Mobile.Features.ShowContactsOrContactPersons)
                {
                    return;
                }

                 // The contact is a new ContactBase carrying only BirthdayContactGuid, and that
                 // stub is what ContactContainer receives.
                 ZENREREX.Mobile.ContactBase contact = new ContactBase();
                 contact.Guid = reminder.BirthdayContactGuid;
                 ZENREREX.Mobile.Containers.ContactContainer container = new ZENREREX.Mobile.Containers.ContactContainer(contact);
                 await container.Show(showForElement);                
            }
            else
            {
                if (!ZENREREX.Mobile.Features.ShowReminders)
                {
                    return;
                }

                ZENREREX.Mobile.Containers.ReminderContainer container = new ZENREREX.Mobile.Containers.ReminderContainer(reminder);
                await container.Show(showForElement);
            }
        }

        /// <summary>
        /// Editing is gated by ModifyReminders, separate from the AddReminders flag used for new
        /// reminders.
        /// </summary>
        private static async Task Handle_EditReminder(ReminderBase reminder)
        {
            if (!ZENREREX.Mobile.Features.ModifyReminders)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditReminderContainer container = new ZENREREX.Mobile.Containers.EditReminderContainer(reminder);
            await container.ShowModal();
        }


        /// <summary>
        /// All the caller's values (time, assignee, description, participants, linked objects) go
        /// straight into the edit container, which opens modally to create the appointment.
        /// </summary>
        private static async Task Handle_NewAppointment(DateTime dateTime, UserBase assignedTo, string description, List<IAppointmentParticipant> participants, List<IAppointmentLinkedObject> linkedObjects)
        {
            if (!ZENREREX.Mobile.Features.AddAppointments)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditAppointmentContainer container = new ZENREREX.Mobile.Containers.EditAppointmentContainer(dateTime, assignedTo, description, participants, linkedObjects);
            await container.ShowModal();
        }

        /// <summary>
        /// The feature check comes first, so with ShowAppointments off even a private appointment
        /// produces no message.
        /// </summary>
        private static async Task Handle_ShowAppointment(ZENREREX.Mobile.AppointmentBase appointment, ZENREREX.Core.UI.IElement showForElement)
        {
            if (!ZENREREX.Mobile.Features.ShowAppointments)
            {
                return;
            }

            // A private appointment is not opened; a localized notice is shown instead. IsPrivate
            // being null counts as not private.
            if (appointment.IsPrivate.GetValueOrDefault())
            {
                await ZENREREX.Core.UI.MessageDialog.Show(Core.Localization.GetString("Appointments_CannotOpenPrivateAppointment"));
                return;
            }

            ZENREREX.Mobile.Containers.AppointmentContainer container = new ZENREREX.Mobile.Containers.AppointmentContainer(appointment);
            await container.Show(showForElement);
        }

        /// <summary>
        /// Editing applies the same private-appointment rule as showing, with its own localized
        /// message.
        /// </summary>
        private static async Task Handle_EditAppointment(AppointmentBase appointment)
        {
            if (!ZENREREX.Mobile.Features.ModifyAppointments)
            {
                return;
            }

            if (appointment.IsPrivate.GetValueOrDefault())
            {
                await ZENREREX.Core.UI.MessageDialog.Show(Core.Localization.GetString("Appointments_CannotEditPrivateAppointment"));
                return;
            }

            ZENREREX.Mobile.Containers.EditAppointmentContainer container = new ZENREREX.Mobile.Containers.EditAppointmentContainer(appointment);
            await container.ShowModal();
        }

        /// <summary>
        /// A new contact needs a category with a real GUID. When the caller gives none, or an empty
        /// GUID, a category picker is shown first and the edit screen opens from its selection
        /// callback; otherwise the edit screen opens at once for the given category.
        /// </summary>
        private static async Task Handle_NewContact(ContactsCategory category)
        {
            if (!ZENREREX.Mobile.Features.AddContactsOrContactPersons)
            {
                return;
            }

            if ((category == null) || (!category.Guid.HasValue) || (category.Guid.Value == System.Guid.Empty))
            {
                ZENREREX.Mobile.Containers.SelectCategoryContainer container = new ZENREREX.Mobile.Containers.SelectCategoryContainer(ZENREREX.Mobile.Containers.SelectCategoryContainer.Kinds.Contacts, ZENREREX.Mobile.Containers.SelectCategoryContainer.Types.Add);
                container.CategorySelected += async delegate (ICategory c)
                {
                    // The callback ignores anything that is not a contacts category with a
                    // non-empty GUID and CanAdd true (null counts as false), so picking such an
                    // entry just closes the flow without an edit screen.
                    if (c is ZENREREX.Mobile.ContactsCategory)
                    {
                        if (c.Guid.HasValue && (c.Guid != System.Guid.Empty))
                        {
                            if (c.CanAdd.GetValueOrDefault())
                            {
                                // The edit modal is queued through RunOnUIThreadDelayed instead of
                                // being shown directly inside the selection callback.
                                ZENREREX.Core.App.RunOnUIThreadDelayed(async delegate
                                {
                                    ZENREREX.Mobile.Containers.EditContactContainer editContainer = new ZENREREX.Mobile.Containers.EditContactContainer((ZENREREX.Mobile.ContactsCategory)c);
                                    await editContainer.ShowModal();
                                });
                            }
                        }
                    }
                };
                await container.ShowInPopupOrModal();
            }
            else
            {
                ZENREREX.Mobile.Containers.EditContactContainer container = new ZENREREX.Mobile.Containers.EditContactContainer(category);
                await container.ShowModal();
            }
        }

        /// <summary>
        /// Builds the contact screen with three display options read from the element that
        /// triggered it; any option the element does not carry defaults to true.
        /// </summary>
        private static async Task Handle_ShowContact(ZENREREX.Mobile.ContactBase contact, ZENREREX.Core.UI.IElement showForElement)
        {
            if (!ZENREREX.Mobile.Features.ShowContactsOrContactPersons)
            {
                return;
            }

            // Only ContactOrContactPersonElement supplies all three options. A
            // ContactPersonElement supplies just includeContactForContactPerson, so it gives
            // includeCategory true, its own value for the second option, and
            // includeParentContactForSubContact true.
            bool includeCategory = (showForElement is ZENREREX.Mobile.Elements.ContactOrContactPersonElement) ? ((ZENREREX.Mobile.Elements.ContactOrContactPersonElement)showForElement).includeCategory : true;
            bool includeContactForContactPerson = (showForElement is ZENREREX.Mobile.Elements.ContactOrContactPersonElement) ? ((ZENREREX.Mobile.Elements.ContactOrContactPersonElement)showForElement).includeContactForContactPerson :
                                                  ((showForElement is ZENREREX.Mobile.Elements.ContactPersonElement) ? ((ZENREREX.Mobile.Elements.ContactPersonElement)showForElement).includeContactForContactPerson : true);
            bool includeParentContactForSubContact = (showForElement is ZENREREX.Mobile.Elements.ContactOrContactPersonElement) ? ((ZENREREX.Mobile.Elements.ContactOrContactPersonElement)showForElement).includeParentContactForSubContact : true;

            ZENREREX.Mobile.Containers.ContactContainer container = new ZENREREX.Mobile.Containers.ContactContainer(contact, includeCategory, includeContactForContactPerson, includeParentContactForSubContact);
            await container.Show(showForElement);
        }

        private static async Task Handle_EditContact(ZENREREX.Mobile.ContactBase contact)
        {
            if (!ZENREREX.Mobile.Features.ModifyContactsOrContactPersons)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditContactContainer container = new ZENREREX.Mobile.Containers.EditContactContainer(contact);
            await container.ShowModal();
        }

        /// <summary>
        /// The contact or contact person passed in becomes the starting point of the new history
        /// entry.
        /// </summary>
        private static async Task Handle_NewHistoryEntry(ContactBase contactOrContactPerson)
        {
            if (!ZENREREX.Mobile.Features.AddHistoryEntries)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditHistoryEntryContainer container = new ZENREREX.Mobile.Containers.EditHistoryEntryContainer(contactOrContactPerson);
            await container.ShowModal();
        }

        /// <summary>
        /// A history member points at one linked object; the first non-null link is checked in this
        /// fixed order (appointment, document, message, opportunity, offer, order, project,
        /// reminder, task, ticket, history entry) and only that one is shown through its own Show
        /// method. If that kind's feature is off nothing opens, even when later links are also set,
        /// and with no link set nothing happens.
        /// </summary>
        private static async Task Handle_ShowHistoryMember(ZENREREX.Mobile.HistoryMember historyMember, ZENREREX.Core.UI.IElement showForElement)
        {
            if (historyMember.Appointment != null)
            {
                if (!ZENREREX.Mobile.Features.ShowAppointments)
                {
                    return;
                }
                await historyMember.Appointment.Show(showForElement);
            }
            else if (historyMember.Document != null)
            {
                if (!ZENREREX.Mobile.Features.ShowDocuments)
                {
                    return;
                }
                await historyMember.Document.Show(showForElement);
            }
            else if (historyMember.Message != null)
            {
                if (!ZENREREX.Mobile.Features.ShowMessages)
                {
                    return;
                }
                await historyMember.Message.Show(showForElement);
            }
            else if (historyMember.Opportunity != null)
            {
                if (!ZENREREX.Mobile.Features.ShowOpportunities)
                {
                    return;
                }
                await historyMember.Opportunity.Show(showForElement);
            }
            else if (historyMember.Offer != null)
            {
                if (!ZENREREX.Mobile.Features.ShowOffers)
                {
                    return;
                }
                await historyMember.Offer.Show(showForElement);
            }
            else if (historyMember.Order != null)
            {
                if (!ZENREREX.Mobile.Features.ShowOrders)
                {
                    return;
                }
                await historyMember.Order.Show(showForElement);
            }
            else if (historyMember.Project != null)
            {
                if (!ZENREREX.Mobile.Features.ShowProjects)
                {
                    return;
                }
                await historyMember.Project.Show(showForElement);
            }
            else if (historyMember.Reminder != null)
            {
                if (!ZENREREX.Mobile.Features.ShowReminders)
                {
                    return;
                }
                await historyMember.Reminder.Show(showForElement);
            }
            else if (historyMember.Task != null)
            {
                if (!ZENREREX.Mobile.Features.ShowTasks)
                {
                    return;
                }
                await historyMember.Task.Show(showForElement);
            }
            else if (historyMember.Ticket != null)
            {
                if (!ZENREREX.Mobile.Features.ShowTickets)
                {
                    return;
                }
                await historyMember.Ticket.Show(showForElement);
            }
            else if (historyMember.HistoryEntry != null)
            {
                if (!ZENREREX.Mobile.Features.ShowHistoryEntries)
                {
                    return;
                }
                await historyMember.HistoryEntry.Show(showForElement);
            }
        }

        /// <summary>
        /// The entry is shown in a HistoryEntryContainer placed by the element passed in.
        /// </summary>
        private static async Task Handle_ShowHistoryEntry(HistoryEntryBase historyEntry, ZENREREX.Core.UI.IElement showForElement)
        {
            if (!ZENREREX.Mobile.Features.ShowHistoryEntries)
            {
                return;
            }

            ZENREREX.Mobile.Containers.HistoryEntryContainer container = new ZENREREX.Mobile.Containers.HistoryEntryContainer(historyEntry);
            await container.Show(showForElement);
        }

        private static async Task Handle_EditHistoryEntry(HistoryEntryBase historyEntry)
        {
            if (!ZENREREX.Mobile.Features.ModifyHistoryEntries)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditHistoryEntryContainer container = new ZENREREX.Mobile.Containers.EditHistoryEntryContainer(historyEntry);
            await container.ShowModal();
        }

        /// <summary>
        /// Opening a new e-mail requires the NewEmails feature; recipients, CC list, subject, body
        /// and attachments all go straight into the composer.
        /// </summary>
        private static async Task Handle_NewEmail(List<ZENREREX.Mobile.Recipient> recipients, List<ZENREREX.Mobile.Recipient> ccRecipients, string description, string text, List<ZENREREX.Mobile.MessageAttachment> attachments)
        {
            if (!ZENREREX.Mobile.Features.NewEmails)
            {
                return;
            }

            ZENREREX.Mobile.Containers.NewEmailContainer container = new ZENREREX.Mobile.Containers.NewEmailContainer(recipients, ccRecipients, description, text, attachments);
            await container.ShowModal();
        }

        /// <summary>
        /// The element may hide the category; any element that is not a MessageElement shows it.
        /// </summary>
        private static async Task Handle_ShowMessage(ZENREREX.Mobile.MessageBase message, ZENREREX.Core.UI.IElement showForElement)
        {
            if (!ZENREREX.Mobile.Features.ShowMessages)
            {
                return;
            }

            bool includeCategory = (showForElement is ZENREREX.Mobile.Elements.MessageElement) ? ((ZENREREX.Mobile.Elements.MessageElement)showForElement).includeCategory : true;

            ZENREREX.Mobile.Containers.MessageContainer container = new ZENREREX.Mobile.Containers.MessageContainer(message, includeCategory);
            await container.Show(showForElement);
        }

        /// <summary>
        /// Editing a message is gated by NewEmails, not by a Modify flag, and opens the e-mail
        /// editor in its Edit mode.
        /// </summary>
        private static async Task Handle_EditMessage(ZENREREX.Mobile.MessageBase message)
        {
            if (!ZENREREX.Mobile.Features.NewEmails)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditEmailContainer container = new ZENREREX.Mobile.Containers.EditEmailContainer(message, ZENREREX.Mobile.Containers.EditEmailContainer.Kinds.Edit);
            await container.ShowModal();
        }


        /// <summary>
        /// Attachments have no feature check of their own and open through the same viewer logic as
        /// documents.
        /// </summary>
        private static async Task Handle_ShowAttachment(MessageAttachment attachment, ZENREREX.Core.UI.IElement showForElement)
        {
            await ShowISavable(attachment);
        }
        /// <summary>
        /// Forwards an attachment by reference instead of by content. A new attachment copies the
        /// icon hash and file name, keeps the original as SourceObject, and gets a temp file
        /// holding only "A:" followed by the attachment GUID. Without a non-empty GUID the list
        /// stays empty and Message.New still runs with no attachments; this handler has no
        /// NewEmails check.
        /// </summary>
        private static async Task Handle_SendAttachmentByEmail(MessageAttachment attachment)
        {
            List<ZENREREX.Mobile.MessageAttachment> l = new List<ZENREREX.Mobile.MessageAttachment>();
            if ((attachment.Guid.HasValue) && (attachment.Guid.Value != System.Guid.Empty))
            {
                // create attachment with referential guid
                ZENREREX.Mobile.MessageAttachment a = new ZENREREX.Mobile.MessageAttachment();
                a.IconHash = attachment.IconHash;
                a.FileName = attachment.FileName;
                a.SourceObject = attachment;

                a.TempFileName = ZENREREX.Core.IO.TempDirectory + System.Guid.NewGuid().ToString();
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(a.TempFileName))
                {
                    // The marker is "A:" plus the GUID in its default 36-character hyphenated
                    // form, and it is the only content of the temp file.
                    sw.Write("A:" + attachment.Guid.Value.ToString());
                    sw.Flush();
                    sw.Close();
                }

                l.Add(a);
            }
             await ZENREREX.Mobile.Message.New(l);
        }

        /// <summary>
        /// Showing a document opens its file through ShowISavable; the properties screen is a
        /// separate event.
        /// </summary>
        private static async Task Handle_ShowDocument(ZENREREX.Mobile.DocumentBase document, ZENREREX.Core.UI.IElement showForElement)
        {
            await ShowISavable(document);
        }

        /// <summary>
        /// The document properties screen shows the category unless the triggering DocumentElement
        /// turns it off.
        /// </summary>
        private static async Task Handle_ShowDocumentProperties(ZENREREX.Mobile.DocumentBase document, ZENREREX.Core.UI.IElement showForElement)
        {
            if (!ZENREREX.Mobile.Features.ShowDocuments)
            {
                return;
            }

            bool includeCategory = (showForElement is ZENREREX.Mobile.Elements.DocumentElement) ? ((ZENREREX.Mobile.Elements.DocumentElement)showForElement).includeCategory : true;

            ZENREREX.Mobile.Containers.DocumentContainer container = new ZENREREX.Mobile.Containers.DocumentContainer(document, includeCategory);
            await container.Show(showForElement);
        }

        private static async Task Handle_EditDocument(ZENREREX.Mobile.DocumentBase document)
        {
            if (!ZENREREX.Mobile.Features.ModifyDocuments)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditDocumentContainer container = new ZENREREX.Mobile.Containers.EditDocumentContainer(document);
            await container.ShowModal();
        }

        /// <summary>
        /// Builds one reference attachment per document, each temp file holding "D:" plus the
        /// document GUID. Documents without a non-empty GUID are skipped silently, and if none
        /// qualify Message.New is still called with an empty list.
        /// </summary>
        private static async Task Handle_SendDocumentsByEmail(ZENREREX.Mobile.Documents documents)
        {
            if (!ZENREREX.Mobile.Features.NewEmails)
            {
                return;
            }

            List<ZENREREX.Mobile.MessageAttachment> l = new List<ZENREREX.Mobile.MessageAttachment>();
            foreach (ZENREREX.Mobile.DocumentBase d in documents)
            {
                if ((d.Guid.HasValue) && (d.Guid.Value != System.Guid.Empty))
                {
                    // create reference attachment
                    ZENREREX.Mobile.MessageAttachment a = new ZENREREX.Mobile.MessageAttachment();
                    a.IconHash = d.IconHash;
                    // FileName is read through the ISavable interface cast, and that interface's
                    // value is what the attachment carries.
                    a.FileName = ((ZENREREX.Mobile.ISavable)d).FileName;
                    a.SourceObject = d;

                    a.TempFileName = ZENREREX.Core.IO.TempDirectory + System.Guid.NewGuid().ToString();
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(a.TempFileName))
                    {
                        sw.Write("D:" + d.Guid.Value.ToString());
                        sw.Flush();
                        sw.Close();
                    }

                    l.Add(a);
                }
            }
             await ZENREREX.Mobile.Message.New(l);
        }

        /// <summary>
        /// Mirrors Handle_NewContact for tasks: without a usable category a picker opens first. The
        /// text and linked objects are captured by the callback so they reach the edit screen after
        /// the category is picked.
        /// </summary>
        private static async Task Handle_NewTask(TasksCategory category, string text, List<ZENREREX.Mobile.ITaskLinkedObject> linkedObjects)
        {
            if (!ZENREREX.Mobile.Features.AddTasks)
            {
                return;
            }

            if ((category == null) || (!category.Guid.HasValue) || (category.Guid.Value == System.Guid.Empty))
            {
                ZENREREX.Mobile.Containers.SelectCategoryContainer container = new ZENREREX.Mobile.Containers.SelectCategoryContainer(ZENREREX.Mobile.Containers.SelectCategoryContainer.Kinds.Tasks, ZENREREX.Mobile.Containers.SelectCategoryContainer.Types.Add);
                container.CategorySelected += async delegate (ICategory c)
                {
                    // Only a tasks category with a non-empty GUID and CanAdd true opens the
                    // editor; any other selection ends the flow silently.
                    if (c is ZENREREX.Mobile.TasksCategory)
                    {
                        if (c.Guid.HasValue && (c.Guid != System.Guid.Empty))
                        {
                            if (c.CanAdd.GetValueOrDefault())
                            {
                                ZENREREX.Core.App.RunOnUIThreadDelayed(async delegate
                                {
                                    ZENREREX.Mobile.Containers.EditTaskContainer editContainer = new ZENREREX.Mobile.Containers.EditTaskContainer((ZENREREX.Mobile.TasksCategory)c, text, linkedObjects);
                                    await editContainer.ShowModal();
                                });
                            }
                        }
                    }
                };
                await container.ShowInPopupOrModal();
            }
            else
            {
                ZENREREX.Mobile.Containers.EditTaskContainer container = new ZENREREX.Mobile.Containers.EditTaskContainer(category, text, linkedObjects);
                await container.ShowModal();
            }
        }

        /// <summary>
        /// The task screen shows the category unless the triggering TaskElement turns it off.
        /// </summary>
        private static async Task Handle_ShowTask(TaskBase task, ZENREREX.Core.UI.IElement showForElement)
        {
            if (!ZENREREX.Mobile.Features.ShowTasks)
            {
                return;
            }

            bool includeCategory = (showForElement is ZENREREX.Mobile.Elements.TaskElement) ? ((ZENREREX.Mobile.Elements.TaskElement)showForElement).includeCategory : true;

            ZENREREX.Mobile.Containers.TaskContainer container = new ZENREREX.Mobile.Containers.TaskContainer(task, includeCategory);
            await container.Show(showForElement);
        }

        private static async Task Handle_EditTask(TaskBase task)
        {
            if (!ZENREREX.Mobile.Features.ModifyTasks)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditTaskContainer container = new ZENREREX.Mobile.Containers.EditTaskContainer(task);
            await container.ShowModal();
        }

        /// <summary>
        /// Opportunities, offers, orders, projects and tickets follow one pattern: New takes the
        /// contact or contact person as the starting point, Show opens a detail container for the
        /// element, and Edit opens the matching edit container modally, each behind its own Add,
        /// Show or Modify flag.
        /// </summary>
        private static async Task Handle_NewOpportunity(ContactBase contactOrContactPerson)
        {
            if (!ZENREREX.Mobile.Features.AddOpportunities)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditOpportunityContainer container = new ZENREREX.Mobile.Containers.EditOpportunityContainer(contactOrContactPerson);
            await container.ShowModal();
        }

        private static async Task Handle_ShowOpportunity(OpportunityBase opportunity, ZENREREX.Core.UI.IElement showForElement)
        {
            if (!ZENREREX.Mobile.Features.ShowOpportunities)
            {
                return;
            }

            ZENREREX.Mobile.Containers.OpportunityContainer container = new ZENREREX.Mobile.Containers.OpportunityContainer(opportunity);
            await container.Show(showForElement);
        }

        private static async Task Handle_EditOpportunity(OpportunityBase opportunity)
        {
            if (!ZENREREX.Mobile.Features.ModifyOpportunities)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditOpportunityContainer container = new ZENREREX.Mobile.Containers.EditOpportunityContainer(opportunity);
            await container.ShowModal();
        }

        private static async Task Handle_NewOffer(ContactBase contactOrContactPerson)
        {
            if (!ZENREREX.Mobile.Features.AddOffers)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditOfferContainer container = new ZENREREX.Mobile.Containers.EditOfferContainer(contactOrContactPerson);
            await container.ShowModal();
        }

        private static async Task Handle_ShowOffer(OfferBase offer, ZENREREX.Core.UI.IElement showForElement)
        {
            if (!ZENREREX.Mobile.Features.ShowOffers)
            {
                return;
            }

            ZENREREX.Mobile.Containers.OfferContainer container = new ZENREREX.Mobile.Containers.OfferContainer(offer);
            await container.Show(showForElement);
        }

        private static async Task Handle_EditOffer(OfferBase offer)
        {
            if (!ZENREREX.Mobile.Features.ModifyOffers)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditOfferContainer container = new ZENREREX.Mobile.Containers.EditOfferContainer(offer);
            await container.ShowModal();
        }

        private static async Task Handle_NewOrder(ContactBase contactOrContactPerson)
        {
            if (!ZENREREX.Mobile.Features.AddOrders)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditOrderContainer container = new ZENREREX.Mobile.Containers.EditOrderContainer(contactOrContactPerson);
            await container.ShowModal();
        }

        private static async Task Handle_ShowOrder(OrderBase order, ZENREREX.Core.UI.IElement showForElement)
        {
            if (!ZENREREX.Mobile.Features.ShowOrders)
            {
                return;
            }

            ZENREREX.Mobile.Containers.OrderContainer container = new ZENREREX.Mobile.Containers.OrderContainer(order);
            await container.Show(showForElement);
        }

        private static async Task Handle_EditOrder(OrderBase order)
        {
            if (!ZENREREX.Mobile.Features.ModifyOrders)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditOrderContainer container = new ZENREREX.Mobile.Containers.EditOrderContainer(order);
            await container.ShowModal();
        }

        private static async Task Handle_NewProject(ContactBase contactOrContactPerson)
        {
            if (!ZENREREX.Mobile.Features.AddProjects)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditProjectContainer container = new ZENREREX.Mobile.Containers.EditProjectContainer(contactOrContactPerson);
            await container.ShowModal();
        }

        private static async Task Handle_ShowProject(ProjectBase project, ZENREREX.Core.UI.IElement showForElement)
        {
            if (!ZENREREX.Mobile.Features.ShowProjects)
            {
                return;
            }

            ZENREREX.Mobile.Containers.ProjectContainer container = new ZENREREX.Mobile.Containers.ProjectContainer(project);
            await container.Show(showForElement);
        }

        private static async Task Handle_EditProject(ProjectBase project)
        {
            if (!ZENREREX.Mobile.Features.ModifyProjects)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditProjectContainer container = new ZENREREX.Mobile.Containers.EditProjectContainer(project);
            await container.ShowModal();
        }

        /// <summary>
        /// Links an existing object to a project. A project picker opens, and on selection a
        /// ProjectLink with a fresh GUID and the object's GUID and type is posted as an AddLink
        /// action with the chosen project as Parent.
        /// </summary>
        private static async Task Handle_AddToProject(ZENREREX.Mobile.IProjectLinkedObject objectToAdd)
        {
            if (!ZENREREX.Mobile.Features.AddToProjects)
            {
                return;
            }

            ZENREREX.Mobile.Containers.SelectProjectContainer container = new Containers.SelectProjectContainer();
            container.ProjectSelected += async delegate (ZENREREX.Mobile.ProjectBase project)
            {
                ZENREREX.Mobile.ProjectLink link = new ProjectLink();
                link.Guid = System.Guid.NewGuid();
                link.LinkedObjectGuid = objectToAdd.Guid;
                link.LinkedObjectType = objectToAdd.Type;

                // The request is sent from inside the selection callback, after the picker has
                // reported the project; no dialog or refresh follows it here.
                ZENREREX.Mobile.Server.ProjectsActionsResponse response = await ZENREREX.Mobile.Client.PostOrGetAsync<ZENREREX.Mobile.Server.ProjectsActionsResponse>(new ZENREREX.Mobile.Server.ProjectsActionsRequest
                {
                    Kind = ZENREREX.Mobile.Server.ProjectsActionsRequestKinds.AddLink,
                    Parent = project.Guid,
                    Link = link
                });
            };
            await container.ShowInPopupOrModal();
        }

        private static async Task Handle_NewTicket(ContactBase contactOrContactPerson)
        {
            if (!ZENREREX.Mobile.Features.AddTickets)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditTicketContainer container = new ZENREREX.Mobile.Containers.EditTicketContainer(contactOrContactPerson);
            await container.ShowModal();
        }

        private static async Task Handle_ShowTicket(TicketBase ticket, ZENREREX.Core.UI.IElement showForElement)
        {
            if (!ZENREREX.Mobile.Features.ShowTickets)
            {
                return;
            }

            ZENREREX.Mobile.Containers.TicketContainer container = new ZENREREX.Mobile.Containers.TicketContainer(ticket);
            await container.Show(showForElement);
        }

        private static async Task Handle_EditTicket(TicketBase ticket)
        {
            if (!ZENREREX.Mobile.Features.ModifyTickets)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditTicketContainer container = new ZENREREX.Mobile.Containers.EditTicketContainer(ticket);
            await container.ShowModal();
        }

        /// <summary>
        /// A new campaign starts from an empty edit container with no context passed in.
        /// </summary>
        private static async Task Handle_NewCampaign()
        {
            if (!ZENREREX.Mobile.Features.AddCampaigns)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditCampaignContainer container = new ZENREREX.Mobile.Containers.EditCampaignContainer();
            await container.ShowModal();
        }

        /// <summary>
        /// A campaign is shown as a contacts list built from that campaign, not in a dedicated
        /// campaign screen.
        /// </summary>
        private static async Task Handle_ShowCampaign(CampaignBase campaign, ZENREREX.Core.UI.IElement showForElement)
        {
            if (!ZENREREX.Mobile.Features.ShowCampaigns)
            {
                return;
            }

            ZENREREX.Mobile.Containers.ContactsContainer container = new ZENREREX.Mobile.Containers.ContactsContainer(campaign);
            await container.Show(showForElement);
        }

        private static async Task Handle_EditCampaign(CampaignBase campaign)
        {
            if (!ZENREREX.Mobile.Features.ModifyCampaigns)
            {
                return;
            }

            ZENREREX.Mobile.Containers.EditCampaignContainer container = new ZENREREX.Mobile.Containers.EditCampaignContainer(campaign);
            await container.ShowModal();
        }

        /// <summary>
        /// IsUserGroup being null counts as a single user, so the user screen opens.
        /// </summary>
        private static async Task Handle_ShowUserOrGroup(ZENREREX.Mobile.UserBase userOrGroup, ZENREREX.Core.UI.IElement showForElement)
        {
            if (!ZENREREX.Mobile.Features.ShowUsersOrGroups)
            {
                return;
            }

            if (userOrGroup.IsUserGroup.GetValueOrDefault())
            {
                ZENREREX.Mobile.Containers.UserGroupContainer container = new ZENREREX.Mobile.Containers.UserGroupContainer(userOrGroup);
                await container.Show(showForElement);
            }
            else
            {
                ZENREREX.Mobile.Containers.UserContainer container = new ZENREREX.Mobile.Containers.UserContainer(userOrGroup);
                await container.Show(showForElement);
            }
        }

        #endregion


        /// <summary>
        /// The single-user overloads wrap the user in a one-item Users collection and use the list
        /// overload.
        /// </summary>
        public static async Task NewShortMessage(UserBase userOrGroup)
        {
            Users users = new Users();
            users.Add(userOrGroup);
            await NewShortMessage(users, null);
        }

        public static async Task NewShortMessage(UserBase userOrGroup, MessageBase replyToMessage)
        {
            Users users = new Users();
            users.Add(userOrGroup);
            await NewShortMessage(users, replyToMessage);
        }

        public static async Task NewShortMessage(Users usersAndGroups)
        {
            await NewShortMessage(usersAndGroups, null);
        }

        /// <summary>
        /// Asks for the text of a short message to the given users and groups and sends it to the
        /// server. A reply target that is not itself a short message is dropped, so the message
        /// goes out as a new one instead of a reply. A null or empty recipient list returns before
        /// any dialog.
        /// </summary>
        public static async Task NewShortMessage(Users usersAndGroups, MessageBase replyToMessage)
        {
            if ((usersAndGroups == null) || (usersAndGroups.Count == 0))
            {
                return;
            }

            if ((replyToMessage != null) && (replyToMessage.Kind != ZENREREX.Mobile.MessageKinds.ShortMessage))
            {
                replyToMessage = null;
            }

            // The names are joined with ", ", so three recipients read "A, B, C" in the "To:"
            // prompt of the dialog.
            System.Text.StringBuilder userNames = new System.Text.StringBuilder();
            for (int i = 0; i < usersAndGroups.Count; i++)
            {
                userNames.Append(usersAndGroups[i].ToString());
                if (i < usersAndGroups.Count - 1)
                {
                    userNames.Append(", ");
                }
            }

            string title;
            if (replyToMessage != null)
            {
                title = Core.Localization.GetString("ReplyToShortMessage");
            }
            else
            {
                title = Core.Localization.GetString("NewShortMessage");
            }

            // The dialog has only an OK button; any other result sends nothing.
            Core.UI.InputDialog.Result result = await Core.UI.InputDialog.Show(title, Core.Localization.GetString("To") + ": " + userNames.ToString(), "", Core.UI.TextEdit.Kinds.MultiLine, Core.UI.InputDialog.DialogButtons.OK);
            if (result.DialogResult == Core.UI.InputDialog.DialogResult.OK)
            {
                List<System.Guid> l = new List<System.Guid>();
                // Every recipient must have a Guid, because Guid.Value is read for each one to
                // build the request.
                foreach (ZENREREX.Mobile.UserBase s in usersAndGroups)
                {
                    l.Add(s.Guid.Value);
                }

                ZENREREX.Mobile.Server.MessagesActionsResponse response = await ZENREREX.Mobile.Client.PostOrGetAsync<ZENREREX.Mobile.Server.MessagesActionsResponse>(new ZENREREX.Mobile.Server.MessagesActionsRequest
                {
                    Kind = ZENREREX.Mobile.Server.MessagesActionsRequestKinds.NewShortMessage,
                    Guids = l,
                    Parent = replyToMessage != null ? replyToMessage.Guid : null,
                    Text = result.Text
                });
                // After a successful reply, only the original message is refreshed, and only when
                // it has a GUID.
                if (response.Ok)
                {
                    if (replyToMessage != null)
                    {
                        if (replyToMessage.Guid.HasValue)
                        {
                            await ZENREREX.Mobile.Refreshs.InvokeRefreshMessage(replyToMessage.Guid.Value);
                        }
                    }
                }
            }
        }


		public static async Task HandleUrlRequest(string url)
		{
			// Stripping the 11-character prefix leaves, for example, "C:" plus a hyphenated GUID,
			// which has to be exactly 38 characters for a letter case to match.
			if (url.StartsWith("zenrerex://") && (url.Length > 11))
			{
				url = url.Substring(11);

				if ((url[0] == 'C') && (url[1] == ':') && (url.Length == 38))
				{
					// A malformed GUID or any failure while showing is swallowed by the empty
					// catch, and the link is dropped without a message.
					try
					{
						System.Guid guid = new System.Guid(url.Substring(2));
						ContactBase contact = new ContactBase();
						contact.Guid = guid;
						await contact.Show();

						// After the contact opens, an options menu offers Edit and New history
						// entry when their features allow it, and Simulate call in every case.
						Core.UI.OptionsMenu.Options options = new Core.UI.OptionsMenu.Options();
						if (Features.ModifyContactsOrContactPersons)
						{
							options.Add(Core.Localization.GetString("Edit") + "...", async delegate ()
							{
								await contact.Edit();
							});
						}
						if (Features.AddHistoryEntries)
						{
							options.Add(Core.Localization.GetString("NewHistoryEntry") + "...", async delegate ()
							{
								ZENREREX.Mobile.Containers.EditHistoryEntryContainer container = new ZENREREX.Mobile.Containers.EditHistoryEntryContainer(contact);
								await container.ShowModal();
							});
						}
						options.Add(Core.Localization.GetString("SimulateCall") + "...", async delegate ()
						{
							ZENREREX.Mobile.Containers.SimulateCallContainer container = new ZENREREX.Mobile.Containers.SimulateCallContainer(contact);
							await container.ShowModal();
						});

						Core.UI.OptionsMenu.Show(options);
					}
					catch
					{
					}
					return;
				}

				if ((url[0] == 'U') && (url[1] == ':') && (url.Length == 38))
				{
					try
					{
						System.Guid guid = new System.Guid(url.Substring(2));
						UserBase userOrGroup = new UserBase();
						userOrGroup.Guid = guid;
						await userOrGroup.Show();

						// After opening the user, the user-for-list record is fetched so the
						// short-message and e-mail options can address that user; without it no
						// menu appears.
						ZENREREX.Mobile.Server.UsersResponse response = await ZENREREX.Mobile.Client.GetAsync<ZENREREX.Mobile.Server.UsersResponse>(new ZENREREX.Mobile.Server.UsersRequest
						{
							Guid = guid,
							Kind = ZENREREX.Mobile.Server.UsersRequestKinds.UserForList
						});
						if ((response != null) && (response.UserForList != null))
						{
							Core.UI.OptionsMenu.Options options = new Core.UI.OptionsMenu.Options();
							if (Features.NewShortMessages)
							{
								options.Add(Core.Localization.GetString("NewShortMessage") + "...", async delegate ()
								{
									await NewShortMessage(response.UserForList);
								});
							}
							if (Features.NewEmails)
							{
								options.Add(Core.Localization.GetString("NewEmail") + "...", async delegate ()
								{
									ZENREREX.Mobile.Containers.NewEmailContainer container = new ZENREREX.Mobile.Containers.NewEmailContainer(new List<ZENREREX.Mobile.Recipient> { new ZENREREX.Mobile.Recipient(response.UserForList) });
									await container.ShowModal();
								});
							}

							Core.UI.OptionsMenu.Show(options);
						}
					}
					catch
					{
					}
					return;
				}

				if ((url[0] == 'A') && (url[1] == ':') && (url.Length == 38))
				{
					try
					{
						System.Guid guid = new System.Guid(url.Substring(2));
						AppointmentBase appointment = new AppointmentBase();
						appointment.Guid = guid;
						await appointment.Show();
					}
					catch
					{
					}
					return;
				}

				if ((url[0] == 'R') && (url[1] == ':') && (url.Length == 38))
				{
					try
					{
						System.Guid guid = new System.Guid(url.Substring(2));
						ReminderBase reminder = new ReminderBase();
						reminder.Guid = guid;
						await reminder.Show();
					}
					catch
					{
					}
					return;
				}

				if ((url[0] == 'T') && (url[1] == ':') && (url.Length == 38))
				{
					try
					{
						System.Guid guid = new System.Guid(url.Substring(2));
						TaskBase task = new TaskBase();
						task.Guid = guid;
						await task.Show();
					}
					catch
					{
					}
					return;
				}
			}

            // A file URL offers Add document; on choosing it, a documents-category picker opens
            // and, for a documents category with a non-empty GUID and CanAdd true, the file is
            // uploaded into that category.
            if (url.StartsWith("file://"))
            {
                Core.UI.OptionsMenu.Options options = new Core.UI.OptionsMenu.Options();
                options.Add(Core.Localization.GetString("AddDocument") + "...", async delegate ()
                {
					ZENREREX.Mobile.Containers.SelectCategoryContainer container = new ZENREREX.Mobile.Containers.SelectCategoryContainer(ZENREREX.Mobile.Containers.SelectCategoryContainer.Kinds.Documents, ZENREREX.Mobile.Containers.SelectCategoryContainer.Types.Add);
					container.CategorySelected += async delegate (ICategory c)
					{
                    if (c is ZENREREX.Mobile.DocumentsCategory)
                    {
                        if (c.Guid.HasValue && (c.Guid != System.Guid.Empty) && (c.CanAdd.GetValueOrDefault()))
                            {
                                ZENREREX.Core.App.RunOnUIThreadDelayed(async delegate
                                {
                                    // The upload is queued through RunOnUIThreadDelayed from the
                                    // selection callback and gets the original file URL captured
                                    // from HandleUrlRequest.
                                    await ZENREREX.Mobile.Containers.DocumentsContainer.UploadFile(url, c.Guid.Value);
                                });
                            }
                        }
                    };
					await container.ShowInPopupOrModal();
                });
                Core.UI.OptionsMenu.Show(options);
            }
		}
	}
}
