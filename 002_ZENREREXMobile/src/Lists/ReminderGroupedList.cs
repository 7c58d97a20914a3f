/*
 * Shows one reminder as a grouped detail view: its general data, date and recurrence, linked
 * object and notes, each group under its own header. GetElements fetches the reminder by the Guid
 * of the ReminderBase given to the constructor. It skips that fetch when RefreshReminder has just
 * supplied a new Reminder and asked for a redraw without loading data. The loaded reminder also
 * supplies the options returned by GetOptions.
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
using ServiceStack.ServiceHost;

namespace ZENREREX.Mobile.Lists
{
    public class ReminderGroupedList : GroupedList
    {
        /// <summary>
        /// Only its Guid is used, for the server request; the full reminder is kept in reminder.
        /// </summary>
        private ReminderBase reminderToLoad;
        /// <summary>
        /// Null until the first load, and it stays null if the server returns no reminder, which
        /// leaves the view empty.
        /// </summary>
        private Reminder reminder;
        private bool doNotLoadData = false;

        public ReminderGroupedList(ReminderBase reminder)
        {
            this.reminderToLoad = reminder;
        }

        public Reminder Reminder
        {
            get
            {
                return reminder;
            }
        }

        /// <summary>
        /// Replaces the shown reminder without a server call; a null argument clears the view.
        /// </summary>
        public async Task RefreshReminder(Reminder reminder)
        {
            this.reminder = reminder;

            await ReloadElementsWithoutLoadingData();
        }

        /// <summary>
        /// The finally block resets doNotLoadData even if the reload throws, so a later reload
        /// fetches again.
        /// </summary>
        private async Task ReloadElementsWithoutLoadingData()
        {
            doNotLoadData = true;
            try
            {
                await ReloadElements(false, false, true, true);
            }
            finally
            {
                doNotLoadData = false;
            }
        }

        protected override async Task<List<ZENREREX.Core.UI.IElement>> GetElements()
        {
            if (!doNotLoadData)
            {
                // Kind Individual requests a single reminder by its Guid.
                RemindersResponse response = await Client.GetAsync<RemindersResponse>(new RemindersRequest() { Kind = RemindersRequestKinds.Individual, Guid = reminderToLoad.Guid });
                reminder = response.Reminder;
            }

            List<ZENREREX.Core.UI.IElement> result = new List<ZENREREX.Core.UI.IElement>();

            if (reminder != null)
            {
                // Called on every build, including rebuilds after RefreshReminder, before any of
                // the reminder's fields are read below.
                reminder.LinkSubEntries();

                result.Add(new HeaderElement(Localization.GetString("General")));

                result.Add(new GroupedListsTitleElement(Client.ImageFromName("Reminder"), reminder.Subject, Localization.GetString("NoDescription")));

                if (reminder.AssignedTo != null)
                    result.Add(new UserOrGroupElement(Client.ImageFromName("UserGroup"), Localization.GetString("AssignedTo2"), reminder.AssignedTo) { TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });

                // The creator row is skipped when it equals AssignedTo under the != operator, so
                // the same user is not listed twice.
                if (reminder.CreatedBy != null && reminder.CreatedBy != reminder.AssignedTo)
                    result.Add(new UserOrGroupElement(Client.ImageFromName("User"), Localization.GetString("CreatedBy"), reminder.CreatedBy) { TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });

                // A header with empty text separates the people rows from the date rows.
                result.Add(new HeaderElement(""));

                string dateTimeStr;
                // Shows full date and time when HasTime is set and the date only otherwise;
                // without a value or without HasDate the row reads "not known" in lower case.
                if (reminder.DateTime.HasValue && reminder.HasDate)
                {
                    if (reminder.HasTime)
                        dateTimeStr = Text.DateTimeToString(reminder.DateTime.Value);
                    else
                        dateTimeStr = Text.DateToString(reminder.DateTime.Value);

                }
                else
                    dateTimeStr = Localization.GetStringLower("NotKnown");
                result.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Reminder"), Localization.GetString("DateTime"), dateTimeStr) { Clickable = false, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });

                string recurringStr = reminder.RecurrenceRulesString;
                // The recurrence row appears only when the rules text is not blank after trimming.
                if (Text.Trim(recurringStr).Length > 0)
                    result.Add(new ImageLabelWithRightLabelElement(Client.ImageFromName("Periodic"), Localization.GetString("Recurring"), recurringStr) { Clickable = false, RightTextMultiLine = true, RightTextShowCompletely = false, TextColor = Color.ForegroundGray, RightTextColor = Color.Foreground });

                if (reminder.LinkedObject != null)
                {
                    Element linkedObjectElementElement = reminder.LinkedObject.GetLinkedObjectElement();
                    if (linkedObjectElementElement != null)
                    {
                        // Deleting and moving are turned off for the linked object's row inside
                        // this view.
                        linkedObjectElementElement.DisableDelete = true;
                        linkedObjectElementElement.DisableMove = true;

                        result.Add(new HeaderElement(Localization.GetString("AssociatedObject")));
                        result.Add(linkedObjectElementElement);
                    }
                }

                // Notes are trimmed, shown only when non-empty, and held to a small maximum
                // height.
                string notes = Text.Trim(reminder.Notes);
                if (notes.Length > 0)
                {
                    result.Add(new HeaderElement(Localization.GetString("Notes")));
                    result.Add(new LabelElement(notes, true) { Clickable = false, MaximumHeight = ZENREREX.Core.UI.Height.Small });
                }
            }

            return result;
        }

        internal Options GetOptions(ReminderContainer container)
        {
            // Returns no options until a reminder has loaded.
            if (reminder == null)
                return null;
            return reminder.GetOptions(this, true, false);
        }
    }
}
