// Stand-in for Java.Util: the Gregorian calendar (fields read as Java numbers them, months from 0) and Locale.
using System;

namespace Java.Util
{
	public enum CalendarField
	{
		Year = 1,
		Month = 2,
		DayOfMonth = 5,
		HourOfDay = 11,
		Minute = 12,
		Second = 13,
	}

	/// <summary>A point in time, read by calendar fields.</summary>
	public abstract class Calendar : Java.Lang.Object
	{
		internal DateTime time;

		public int Get(CalendarField field)
		{
			switch (field)
			{
				case CalendarField.Year: return time.Year;
				case CalendarField.Month: return time.Month - 1;
				case CalendarField.DayOfMonth: return time.Day;
				case CalendarField.HourOfDay: return time.Hour;
				case CalendarField.Minute: return time.Minute;
				case CalendarField.Second: return time.Second;
			}
			throw new Java.Lang.IllegalArgumentException("Unknown field " + field);
		}
	}

	public class GregorianCalendar : Calendar
	{
		internal GregorianCalendar(DateTime time) { this.time = time; }
		public GregorianCalendar() : this(DateTime.Now) { }

		/// <summary>Months count from 0; values out of range roll over into the next field, as Java's lenient calendar does.</summary>
		public GregorianCalendar(int year, int month, int dayOfMonth, int hourOfDay, int minute, int second)
		{
			time = new DateTime(year, 1, 1).AddMonths(month).AddDays(dayOfMonth - 1).AddHours(hourOfDay).AddMinutes(minute).AddSeconds(second);
		}

		public override string ToString() { return time.ToString("yyyy-MM-dd HH:mm:ss"); }
	}

	/// <summary>A language (and country) tag such as "de" or "de-DE".</summary>
	public sealed class Locale : Java.Lang.Object
	{
		public Locale(string language) { Language = (language ?? "").ToLowerInvariant(); }

		public string Language { get; private set; }
		public string Country { get; private set; } = "";

		public override string ToString() { return Country.Length == 0 ? Language : Language + "_" + Country; }
	}
}
