/*
 * Displays a reminder as a list row whose background flags overdue and due-today reminders. The
 * row shows the reminder's image and timed text, and the same text is used for filtering. A click
 * opens the reminder unless the base already handled it. Options and deletion come from the
 * reminder; deletion also needs the feature flag.
 */
using System;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Containers;

namespace ZENREREX.Mobile.Elements
{
    public class ReminderElement : ObjectBaseElement, IElementWithOptions, IDeletableElement
    {
        #region Constructors

        private bool changeBackgroundColor = true;

		public ReminderElement(ReminderBase reminder) : base(reminder)
		{
			if (!Features.ShowReminders) { Clickable = false; }
		}

		#endregion Constructors

		#region Properties

		public ReminderBase Reminder
		{
			get => ObjectBase as ReminderBase;
			set => ObjectBase = value;
		}

		public bool ChangeBackgroundColor { get => changeBackgroundColor; set => changeBackgroundColor = value; }

		#endregion Properties

		#region Methods

		public override void BeforePopulate()
		{
			ReminderBase reminderBase = Reminder;
			if (changeBackgroundColor)
			{
				// Null or past times land here. A reminder at exactly 00:00 today counts as due
				// today (blue), not overdue. With now at 14:00, a reminder at today 00:00 is blue
				// and one at yesterday 09:00 is red; null or years up to 1900 keep the default
				// colour.
				if (reminderBase.DateTime == null || reminderBase.DateTime < DateTime.Now)
				{
					if (reminderBase.DateTime != null && reminderBase.DateTime.Value.Hour == 0 && reminderBase.DateTime.Value.Minute == 0 && reminderBase.DateTime.Value.Date == DateTime.Now.Date)
					{
						BackgroundColor = Global.ColorBlue;
					}
					else if (reminderBase.DateTime != null && reminderBase.DateTime.Value.Year > 1900)
					{
						BackgroundColor = Global.ColorRed;
					}
					else
					{
						BackgroundColor = ColorBackground;
					}
				}
				else
				{
					// Value is safe here because the outer branch already took every null
					// DateTime. A future time later today (e.g. 16:00 at 14:00) is blue; any later
					// day keeps the default colour.
					if (reminderBase.DateTime.Value.Date == DateTime.Now.Date)
					{
						BackgroundColor = Global.ColorBlue;
					}
					else
					{
						BackgroundColor = ColorBackground;
					}
				}
			}
			else
			{
				BackgroundColor = ColorBackground;
			}

            Image = reminderBase.Image;
			Text = reminderBase.TextForElementWithTime;
			RightText = "";

			base.BeforePopulate();
		}

        /// <summary>
        /// Filtering matches against the same text the row displays.
        /// </summary>
        protected override string TextForFiltering => Reminder.TextForElementWithTime;

        #endregion Methods

		#region IElementWithClick

        public override async Task OnClicked(ClickedEventArgs e)
        {
            await base.OnClicked(e);

            if (e.Handled) { return; }

            e.Handled = true;
            await Reminder.Show(this);
        }

        #endregion IElementWithClick

		#region IElementWithOptions

		Options IElementWithOptions.Options => Reminder.GetOptions(null, false, true);

		#endregion IElementWithOptions

		#region IDeletableItem

        /// <summary>
        /// Both the feature flag and the reminder must allow deletion; a null CanDelete counts as
        /// false.
        /// </summary>
        public bool CanDelete => Features.DeleteReminders && (Reminder.CanDelete ?? false);

		public async Task<bool> Delete()
		{
			bool delete = await Reminder.Delete();
			return delete;
		}

		#endregion IDeletableItem
	}
}
