using System;
using System.Globalization;
using System.Threading.Tasks;

using Android.App;
using Android.Content;

namespace ZENREREX.Core.UI
{
	/// <summary>
	/// Row with an image, a label and a date and/or time on the right. A click (or ShowPicker)
	/// opens the platform date picker, then the time picker, as Kind asks; the picked value becomes
	/// DateTime and raises DateTimeChanged. A year of 1900 or earlier (DateTime.MinValue) counts
	/// as no date.
	/// </summary>
	public class DateTimeEditElement : ImageLabelWithRightLabelElement
	{
		public enum Kinds
		{
			Date,
			Time,
			DateTime,
			DateAndTime = DateTime
		}

		private DateTime dateTime;
		private Kinds kind;
		private bool allowEmpty;
		private bool showEmptyDateAsUnknown;
		private Dialog pickerDialog;

		public DateTimeEditElement(string text, DateTime dateTime) : this(text, dateTime, Kinds.Date, true, false)
		{
		}

		/// <param name="allowEmpty">The pickers offer a Clear button that sets no date.</param>
		/// <param name="showEmptyDateAsUnknown">No date shows as "Unknown" instead of nothing.</param>
		public DateTimeEditElement(string text, DateTime dateTime, Kinds kind, bool allowEmpty, bool showEmptyDateAsUnknown)
			: base(null, text, Color.Foreground, "", Color.Foreground)
		{
			this.dateTime = dateTime;
			this.kind = kind;
			this.allowEmpty = allowEmpty;
			this.showEmptyDateAsUnknown = showEmptyDateAsUnknown;
			UpdateRightText();
		}

		public event EventHandler DateTimeChanged;

		public DateTime DateTime
		{
			get { return dateTime; }
			set
			{
				if (dateTime != value)
				{
					dateTime = value;
					UpdateRightText();
					if (DateTimeChanged != null)
						DateTimeChanged(this, EventArgs.Empty);
				}
			}
		}

		public Kinds Kind
		{
			get { return kind; }
			set
			{
				kind = value;
				UpdateRightText();
			}
		}

		public bool ShowEmptyDateAsUnknown
		{
			get { return showEmptyDateAsUnknown; }
			set
			{
				showEmptyDateAsUnknown = value;
				UpdateRightText();
			}
		}

		private bool IsEmpty
		{
			get { return dateTime.Year <= 1900; }
		}

		/// <summary>
		/// Shows the value on the right in the current culture's format.
		/// </summary>
		private void UpdateRightText()
		{
			if (IsEmpty)
				RightText = showEmptyDateAsUnknown ? Localization.GetString("Unknown") : "";
			else if (kind == Kinds.Time)
				RightText = ZENREREX.Core.Text.TimeToString(dateTime);
			else if (kind == Kinds.DateTime)
				RightText = ZENREREX.Core.Text.DateTimeToString(dateTime);
			else
				RightText = ZENREREX.Core.Text.DateToString(dateTime);
			if (elementList != null && !populating)
				elementList.RefreshElement(this);
		}

		public override async Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);
			if (e.Handled)
				return;
			e.Handled = true;
			ShowPicker();
		}

		/// <summary>
		/// Opens the picker for Kind, starting at the current value, or at now when there is none.
		/// </summary>
		public void ShowPicker()
		{
			App.RunOnUIThread(() =>
			{
				HidePicker();
				DateTime start = IsEmpty ? DateTime.Now : dateTime;
				if (kind == Kinds.Time)
					ShowTimePicker(IsEmpty ? DateTime.Today : dateTime.Date, start);
				else
					ShowDatePicker(start);
			});
		}

		/// <summary>
		/// Closes an open picker without changing the value.
		/// </summary>
		public void HidePicker()
		{
			App.RunOnUIThread(() =>
			{
				if (pickerDialog != null)
				{
					pickerDialog.Dismiss();
					pickerDialog = null;
				}
			});
		}

		/// <summary>
		/// The picked date keeps the current time of day; for DateTime the time picker follows.
		/// </summary>
		private void ShowDatePicker(DateTime start)
		{
			DatePickerDialog dialog = new DatePickerDialog(Context, (sender, e) =>
			{
				pickerDialog = null;
				DateTime date = e.Date.Date;
				DateTime = date + (IsEmpty ? TimeSpan.Zero : dateTime.TimeOfDay);
				if (kind == Kinds.DateTime)
					ShowTimePicker(date, start);
			}, start.Year, start.Month - 1, start.Day);
			ShowDialog(dialog);
		}

		private void ShowTimePicker(DateTime date, DateTime start)
		{
			bool is24Hour = !CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("t");
			TimePickerDialog dialog = new TimePickerDialog(Context, (sender, e) =>
			{
				pickerDialog = null;
				DateTime = date.Date + new TimeSpan(e.HourOfDay, e.Minute, 0);
			}, start.Hour, start.Minute, is24Hour);
			ShowDialog(dialog);
		}

		private void ShowDialog(AlertDialog dialog)
		{
			if (allowEmpty)
			{
				dialog.SetButton((int)DialogButtonType.Neutral, Localization.GetString("Clear"), (sender, e) =>
				{
					pickerDialog = null;
					DateTime = DateTime.MinValue;
				});
			}
			pickerDialog = dialog;
			dialog.Show();
		}
	}
}
