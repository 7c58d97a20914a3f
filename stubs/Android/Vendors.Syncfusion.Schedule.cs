// Stand-in for the Syncfusion schedule (Com.Syncfusion.Schedule, Com.Syncfusion.Schedule.Enums): keeps its view, visible dates, styles and appointments, loads the appointments of the visible dates and raises the cell events when the host taps; draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Com.Syncfusion.Schedule.Enums;
using Java.Util;

namespace Com.Syncfusion.Schedule.Enums
{
	public enum ScheduleView
	{
		DayView,
		WeekView,
		WorkWeekView,
		MonthView,
	}

	public enum TransitionMode
	{
		Slide,
	}

	public enum AppointmentDisplayMode
	{
		Indicator,
	}
}

namespace Com.Syncfusion.Schedule
{
	public class ScheduleAppointment : Java.Lang.Object
	{
		Calendar actualStartTime, actualEndTime;

		public ScheduleAppointment() { }

		/// <summary>The part of a longer appointment shown on one day; Id is the whole appointment.</summary>
		internal ScheduleAppointment(ScheduleAppointment whole, DateTime start, DateTime end)
		{
			Id = whole;
			StartTime = whole.StartTime;
			EndTime = whole.EndTime;
			IsAllDay = whole.IsAllDay;
			Subject = whole.Subject;
			Notes = whole.Notes;
			Location = whole.Location;
			Color = whole.Color;
			actualStartTime = SfSchedule.ToCalendar(start);
			actualEndTime = SfSchedule.ToCalendar(end);
		}

		public Java.Lang.Object Id { get; internal set; }
		public Calendar StartTime { get; set; }
		public Calendar EndTime { get; set; }
		public bool IsAllDay { get; set; }
		public string Subject { get; set; }
		public string Notes { get; set; }
		public string Location { get; set; }
		public int Color { get; set; }

		/// <summary>Start and end of the part shown: the appointment's own times unless it is a part of a longer one.</summary>
		public Calendar ActualStartTime { get { return actualStartTime ?? StartTime; } }
		public Calendar ActualEndTime { get { return actualEndTime ?? EndTime; } }
	}

	public class ScheduleAppointmentCollection : Java.Lang.Object, IEnumerable<ScheduleAppointment>
	{
		readonly List<ScheduleAppointment> items = new List<ScheduleAppointment>();

		public void Add(ScheduleAppointment appointment) { items.Add(appointment); }

		public IEnumerator<ScheduleAppointment> GetEnumerator() { return items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class HeaderStyle : Java.Lang.Object
	{
		public int BackgroundColor { get; set; }
		public int TextColor { get; set; }
	}

	public class ViewHeaderStyle : Java.Lang.Object
	{
		public int BackgroundColor { get; set; }
		public int DateTextColor { get; set; }
		public int DayTextColor { get; set; }
		public int CurrentDateTextColor { get; set; }
		public int CurrentDayTextColor { get; set; }
	}

	public class DayLabelSettings : Java.Lang.Object
	{
		public string DateFormat { get; set; }
		public string DayFormat { get; set; }
		public string TimeFormat { get; set; }
		public int TimeLabelColor { get; set; }
	}

	public class WeekLabelSettings : Java.Lang.Object
	{
		public string DateFormat { get; set; }
		public string DayFormat { get; set; }
		public string TimeFormat { get; set; }
		public int TimeLabelColor { get; set; }
	}

	public class WorkWeekLabelSettings : Java.Lang.Object
	{
		public string DateFormat { get; set; }
		public string DayFormat { get; set; }
		public string TimeFormat { get; set; }
		public int TimeLabelColor { get; set; }
	}

	public class DayViewSettings : Java.Lang.Object
	{
		public double WorkStartHour { get; set; }
		public double WorkEndHour { get; set; }
		public int AllDayAppointmentBackgroundColor { get; set; }
		public int NonWorkingHoursTimeSlotColor { get; set; }
		public int NonWorkingHoursTimeSlotBorderColor { get; set; }
		public int TimeSlotColor { get; set; }
		public int TimeSlotBorderColor { get; set; }
		public DayLabelSettings DayLabelSettings { get; } = new DayLabelSettings();
	}

	public class WeekViewSettings : DayViewSettings
	{
		public WeekLabelSettings WeekLabelSettings { get; } = new WeekLabelSettings();
	}

	public class WorkWeekViewSettings : DayViewSettings
	{
		public WorkWeekLabelSettings WorkWeekLabelSettings { get; } = new WorkWeekLabelSettings();
	}

	public class AgendaViewStyle : Java.Lang.Object
	{
		public int BackgroundColor { get; set; }
		public double HeaderHeight { get; set; }
		public int DateTextColor { get; set; }
		public string DateTextFormat { get; set; }
		public int DateTextSize { get; set; }
		public Typeface DateTextStyle { get; set; }
		public int SubjectTextColor { get; set; }
		public int SubjectTextSize { get; set; }
		public Typeface SubjectTextStyle { get; set; }
		public int TimeTextColor { get; set; }
		public string TimeTextFormat { get; set; }
		public int TimeTextSize { get; set; }
		public Typeface TimeTextStyle { get; set; }
	}

	public class WeekNumberStyle : Java.Lang.Object
	{
		public int BackgroundColor { get; set; }
		public int TextColor { get; set; }
	}

	public class MonthViewSettings : Java.Lang.Object
	{
		public AppointmentDisplayMode AppointmentDisplayMode { get; set; }
		public bool ShowWeekNumber { get; set; }
		public bool ShowAgendaView { get; set; }
		public AgendaViewStyle AgendaViewStyle { get; } = new AgendaViewStyle();
		public WeekNumberStyle WeekNumberStyle { get; } = new WeekNumberStyle();
	}

	public class MonthCellStyle : Java.Lang.Object
	{
		public int BackgroundColor { get; set; }
		public int TextColor { get; set; }
		public int PreviousMonthBackgroundColor { get; set; }
		public int PreviousMonthTextColor { get; set; }
		public int NextMonthBackgroundColor { get; set; }
		public int NextMonthTextColor { get; set; }
		public int TodayBackgroundColor { get; set; }
		public int TodayTextColor { get; set; }
	}

	public class CellStyle : Java.Lang.Object
	{
		public int BackgroundColor { get; set; }
		public int TextColor { get; set; }
	}

	public class MonthInlineViewStyle : Java.Lang.Object
	{
		public int BackgroundColor { get; set; }
		public int TextColor { get; set; }
		public int TimeTextColor { get; set; }
		public string TimeTextFormat { get; set; }
	}

	public class ScheduleViewChangedEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Carries nothing here, where Syncfusion's arguments hold the new visible dates.
	/// </summary>
	public class VisibleDatesChangedEventArgs : EventArgs
	{
	}

	public class AppointmentLoadedEventArgs : EventArgs
	{
		internal AppointmentLoadedEventArgs(ScheduleAppointment appointment) { Appointment = appointment; }
		public ScheduleAppointment Appointment { get; private set; }
		public View View { get; set; }
	}

	/// <summary>
	/// Holds only the appointment; Syncfusion's arguments also give the tapped cell's date and
	/// time, which here is set on SfSchedule.SelectedDate before the event is raised.
	/// </summary>
	public class CellTappedEventArgs : EventArgs
	{
		internal CellTappedEventArgs(ScheduleAppointment appointment) { ScheduleAppointment = appointment; }
		public ScheduleAppointment ScheduleAppointment { get; private set; }
	}

	public class MonthCellLoadedEventArgs : EventArgs
	{
		internal MonthCellLoadedEventArgs(Calendar calendar, bool isPreviousMonthDate, bool isNextMonthDate) { Calendar = calendar; IsPreviousMonthDate = isPreviousMonthDate; IsNextMonthDate = isNextMonthDate; }
		public Calendar Calendar { get; private set; }
		public bool IsPreviousMonthDate { get; private set; }
		public bool IsNextMonthDate { get; private set; }
		public CellStyle CellStyle { get; set; }
	}

	public class MonthInlineLoadedEventArgs : EventArgs
	{
		public MonthInlineViewStyle MonthInlineViewStyle { get; } = new MonthInlineViewStyle();
	}

	public class MonthInlineAppointmentLoadedEventArgs : EventArgs
	{
		internal MonthInlineAppointmentLoadedEventArgs(ScheduleAppointment appointment) { Appointment = appointment; }
		public ScheduleAppointment Appointment { get; private set; }
	}

	public class MonthInlineAppointmentTappedEventArgs : EventArgs
	{
		internal MonthInlineAppointmentTappedEventArgs(ScheduleAppointment appointment) { ScheduleAppointment = appointment; }
		public ScheduleAppointment ScheduleAppointment { get; private set; }
	}

	/// <summary>
	/// The schedule shows the day, week, work week (Monday to Friday) or month (six weeks) around
	/// its current date, today at first. After each change of view, dates or items it loads on the
	/// main thread: in the day and week views every appointment of a visible day goes through
	/// AppointmentLoaded (one that runs over midnight as one part a day, whose Id is the whole
	/// appointment), in the month view every cell goes through MonthCellLoaded.
	/// </summary>
	public class SfSchedule : FrameLayout
	{
		readonly object sync = new object();
		ScheduleView scheduleView;
		int firstDayOfWeek = 1;
		DateTime current = DateTime.Today;
		List<DateTime> visibleDates;
		IEnumerable itemsSource;
		bool loadPosted;
		readonly List<ScheduleAppointment> shownAppointments = new List<ScheduleAppointment>();
		readonly List<ScheduleAppointment> inlineAppointments = new List<ScheduleAppointment>();

		public SfSchedule(Context context) : base(context)
		{
			visibleDates = DatesAround(current);
			TimeIntervalHeight = 50 * Context.Resources.DisplayMetrics.Density;
		}

		public ScheduleView ScheduleView
		{
			get { lock (sync) return scheduleView; }
			set
			{
				lock (sync)
				{
					if (scheduleView == value)
						return;
					scheduleView = value;
					visibleDates = DatesAround(current);
				}
				// The month's inline view closes with the month.
				inlineAppointments.Clear();
				if (ScheduleViewChanged != null)
					ScheduleViewChanged(this, new ScheduleViewChangedEventArgs());
				PostLoad();
			}
		}

		/// <summary>Java numbering: 1 is Sunday, 2 Monday.</summary>
		public int FirstDayOfWeek
		{
			get { lock (sync) return firstDayOfWeek; }
			set
			{
				lock (sync)
				{
					firstDayOfWeek = value;
					visibleDates = DatesAround(current);
				}
				PostLoad();
			}
		}

		public IList<Calendar> VisibleDates
		{
			get
			{
				var dates = new List<Calendar>();
				lock (sync)
					foreach (var date in visibleDates)
						dates.Add(ToCalendar(date));
				return dates;
			}
		}

		/// <summary>The date and time of the last cell tapped; null before.</summary>
		public Calendar SelectedDate { get; private set; }

		public IEnumerable ItemsSource
		{
			get { return itemsSource; }
			set
			{
				itemsSource = value;
				PostLoad();
			}
		}

		public Locale Locale { get; set; }
		public TransitionMode TransitionMode { get; set; }
		public string ScheduleDateHeaderFormat { get; set; }
		public bool ShowCurrentTimeIndicator { get; set; }
		public int CurrentTimeIndicatorColor { get; set; }
		/// <summary>Minutes per time slot, and a slot's height in pixels.</summary>
		public int TimeInterval { get; set; } = 60;
		public double TimeIntervalHeight { get; set; }

		public HeaderStyle HeaderStyle { get; set; }
		public ViewHeaderStyle ViewHeaderStyle { get; set; }
		public MonthCellStyle MonthCellStyle { get; set; }
		public DayViewSettings DayViewSettings { get; } = new DayViewSettings();
		public WeekViewSettings WeekViewSettings { get; } = new WeekViewSettings();
		public WorkWeekViewSettings WorkWeekViewSettings { get; } = new WorkWeekViewSettings();
		public MonthViewSettings MonthViewSettings { get; } = new MonthViewSettings();

		public event EventHandler<ScheduleViewChangedEventArgs> ScheduleViewChanged;
		public event EventHandler<VisibleDatesChangedEventArgs> VisibleDatesChanged;
		public event EventHandler<AppointmentLoadedEventArgs> AppointmentLoaded;
		public event EventHandler<MonthCellLoadedEventArgs> MonthCellLoaded;
		public event EventHandler<CellTappedEventArgs> CellTapped;
		public event EventHandler<CellTappedEventArgs> CellDoubleTapped;
		public event EventHandler<CellTappedEventArgs> CellLongPressed;
		public event EventHandler<MonthInlineLoadedEventArgs> MonthInlineLoaded;
		public event EventHandler<MonthInlineAppointmentLoadedEventArgs> MonthInlineAppointmentLoaded;
		public event EventHandler<MonthInlineAppointmentTappedEventArgs> MonthInlineAppointmentTapped;

		// HOST HOOK (not Syncfusion API): what is shown, and the user's gestures. Call on the main thread.

		/// <summary>The appointments (or their parts) laid out by the last load, in order.</summary>
		public IList<ScheduleAppointment> ShownAppointments { get { return shownAppointments.ToArray(); } }

		/// <summary>The appointments in the inline view of the month cell tapped last.</summary>
		public IList<ScheduleAppointment> InlineAppointments { get { return inlineAppointments.ToArray(); } }

		/// <summary>A swipe: periods forward (negative: back) by a day, a week or a month, as the view shows.</summary>
		public void Swipe(int periods)
		{
			lock (sync)
			{
				DateTime first = visibleDates[0];
				if (scheduleView == ScheduleView.DayView)
					current = first.AddDays(periods);
				else if (scheduleView == ScheduleView.MonthView)
					current = new DateTime(visibleDates[14].Year, visibleDates[14].Month, 1).AddMonths(periods);
				else
					current = first.AddDays(7 * periods);
				visibleDates = DatesAround(current);
			}
			inlineAppointments.Clear();
			if (VisibleDatesChanged != null)
				VisibleDatesChanged(this, new VisibleDatesChangedEventArgs());
			PostLoad();
		}


		/// <summary>
		/// A tap on the cell at the time (null appointment: an empty cell). The cell is selected; in
		/// the month view the inline view opens with the day's appointments.
		/// </summary>
		public void TapCell(DateTime time, ScheduleAppointment appointment)
		{
			Select(time);
			if (ScheduleView == ScheduleView.MonthView)
			{
				inlineAppointments.Clear();
				if (MonthInlineLoaded != null)
					MonthInlineLoaded(this, new MonthInlineLoadedEventArgs());
				foreach (var item in Items())
				{
					if (Start(item).Date > time.Date || End(item).Date < time.Date)
						continue;
					inlineAppointments.Add(item);
					if (MonthInlineAppointmentLoaded != null)
						MonthInlineAppointmentLoaded(this, new MonthInlineAppointmentLoadedEventArgs(item));
				}
			}
			if (CellTapped != null)
				CellTapped(this, new CellTappedEventArgs(appointment));
		}

		public void DoubleTapCell(DateTime time, ScheduleAppointment appointment)
		{
			Select(time);
			if (CellDoubleTapped != null)
				CellDoubleTapped(this, new CellTappedEventArgs(appointment));
		}

		public void LongPressCell(DateTime time, ScheduleAppointment appointment)
		{
			Select(time);
			if (CellLongPressed != null)
				CellLongPressed(this, new CellTappedEventArgs(appointment));
		}

		/// <summary>A tap on an appointment in the month's inline view.</summary>
		public void TapInlineAppointment(ScheduleAppointment appointment)
		{
			if (MonthInlineAppointmentTapped != null)
				MonthInlineAppointmentTapped(this, new MonthInlineAppointmentTappedEventArgs(appointment));
		}

		// the schedule's own work

		void Select(DateTime time)
		{
			SelectedDate = ToCalendar(time);
			lock (sync)
				current = time.Date;
		}

		/// <summary>The dates the view shows around the date (call under the lock).</summary>
		List<DateTime> DatesAround(DateTime date)
		{
			var dates = new List<DateTime>();
			if (scheduleView == ScheduleView.DayView)
			{
				dates.Add(date.Date);
				return dates;
			}
			DateTime start = scheduleView == ScheduleView.MonthView ? new DateTime(date.Year, date.Month, 1) : date.Date;
			start = start.AddDays(-(((int)start.DayOfWeek + 1 - firstDayOfWeek + 7) % 7));
			for (int i = 0; i < (scheduleView == ScheduleView.MonthView ? 42 : 7); i++)
			{
				DateTime day = start.AddDays(i);
				if (scheduleView != ScheduleView.WorkWeekView || (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday))
					dates.Add(day);
			}
			return dates;
		}

		void PostLoad()
		{
			lock (sync)
			{
				if (loadPosted)
					return;
				loadPosted = true;
			}
			Post(Load);
		}

		void Load()
		{
			List<DateTime> dates;
			ScheduleView view;
			lock (sync)
			{
				loadPosted = false;
				dates = new List<DateTime>(visibleDates);
				view = scheduleView;
			}
			if (Handle == IntPtr.Zero)
				return;
			shownAppointments.Clear();
			DateTime from = dates[0], until = dates[dates.Count - 1];
			if (view == ScheduleView.MonthView)
			{
				int month = dates[14].Month;
				foreach (var date in dates)
					if (MonthCellLoaded != null)
						MonthCellLoaded(this, new MonthCellLoadedEventArgs(ToCalendar(date), date < dates[14] && date.Month != month, date > dates[14] && date.Month != month));
				foreach (var item in Items())
					if (Start(item).Date <= until && End(item).Date >= from)
						shownAppointments.Add(item);
				// An open inline view shows the tapped day's entries as they are now.
				if (inlineAppointments.Count > 0)
				{
					DateTime day = ToDateTime(SelectedDate).Date;
					inlineAppointments.Clear();
					inlineAppointments.AddRange(shownAppointments.FindAll(item => Start(item).Date <= day && End(item).Date >= day));
				}
				return;
			}
			foreach (var item in Items())
			{
				DateTime start = Start(item), end = End(item);
				foreach (var date in dates)
				{
					if (start.Date > date || end.Date < date || (end == date && end > start))
						continue;
					bool whole = start.Date == date && (end.Date == date || end == date.AddDays(1));
					var shown = whole ? item : new ScheduleAppointment(item, start > date ? start : date, end < date.AddDays(1) ? end : date.AddDays(1));
					shownAppointments.Add(shown);
					if (AppointmentLoaded != null)
						AppointmentLoaded(this, new AppointmentLoadedEventArgs(shown));
				}
			}
		}

		List<ScheduleAppointment> Items()
		{
			var items = new List<ScheduleAppointment>();
			if (itemsSource != null)
				foreach (var item in itemsSource)
					if (item is ScheduleAppointment && ((ScheduleAppointment)item).StartTime != null && ((ScheduleAppointment)item).EndTime != null)
						items.Add((ScheduleAppointment)item);
			return items;
		}

		static DateTime Start(ScheduleAppointment item) { return ToDateTime(item.StartTime); }
		static DateTime End(ScheduleAppointment item) { return ToDateTime(item.EndTime); }

		static DateTime ToDateTime(Calendar calendar)
		{
			return new DateTime(calendar.Get(CalendarField.Year), calendar.Get(CalendarField.Month) + 1, calendar.Get(CalendarField.DayOfMonth), calendar.Get(CalendarField.HourOfDay), calendar.Get(CalendarField.Minute), calendar.Get(CalendarField.Second));
		}

		internal static Calendar ToCalendar(DateTime time)
		{
			return new GregorianCalendar(time.Year, time.Month - 1, time.Day, time.Hour, time.Minute, time.Second);
		}
	}
}
