/*
 * Parses, stores and writes iCalendar recurrence rules, and renders them as localized text. The
 * string constructor splits the value into NAME=VALUE parts, upper-cases them and fills the
 * properties, throwing FormatException on unknown names or malformed parts. ToRecurrenceRuleString
 * writes the properties back in a fixed order, leaving out defaults (INTERVAL 1, WKST Monday,
 * empty lists). The public static helpers encode and decode DATE, DATE-TIME and DURATION values,
 * and the name arrays are indexed by enum values, so their order must match Frequencies and
 * DayOfWeek.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using ZENREREX.Core;

namespace ZENREREX.Mobile {
	/// <summary>
	/// Represents an ICal-RecurrenceRule (RRULE or EXRULE value), e.g. FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,WE;UNTIL=20251231.
	/// It also holds the ICal codecs for DATE, DATE-TIME and DURATION values that RecurrenceDate uses.
	/// </summary>
	public class RecurrenceRule {
		/// <summary>
		/// The member order is the index into frequencyNames and unitKeys; reordering would break
		/// parsing, encoding and the text.
		/// </summary>
		public enum Frequencies : short {
			Secondly,
			Minutely,
			Hourly,
			Daily,
			Weekly,
			Monthly,
			Yearly
		}

		private static readonly String[] frequencyNames = { "SECONDLY", "MINUTELY", "HOURLY", "DAILY", "WEEKLY", "MONTHLY", "YEARLY" };
		private static readonly String[] unitKeys = { "Second", "Minute", "Hour", "Day", "Week", "Month", "Year" };
		/// <summary>
		/// Indexed by DayOfWeek, where Sunday is 0, so SU must come first.
		/// </summary>
		private static readonly String[] dayNames = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

		/// <summary>
		/// A weekday of BYDAY, with its optional position: 1MO is the first Monday, -1FR the last Friday.
		/// </summary>
		public class WeekDay {
			public WeekDay (DayOfWeek dayOfWeek) : this(dayOfWeek, null) {}
			public WeekDay (DayOfWeek dayOfWeek, int? position) {
				DayOfWeek = dayOfWeek;
				Position = position;
			}

			public DayOfWeek DayOfWeek { get; private set; }
			public int? Position { get; private set; }

			public override String ToString () {
				// Example: Friday with Position -1 gives "-1FR"; without a position it gives just
				// "FR".
				return (Position != null ? Position.Value.ToString(CultureInfo.InvariantCulture) : "") + dayNames[(int) DayOfWeek];
			}
		}

		#region Constructors
		public RecurrenceRule (Frequencies frequency) {
			Frequency = frequency;
		}

		/// <summary>
		/// Decodes the value of an RRULE or EXRULE line; parts are separated by ';' and name and value by '='.
		/// </summary>
		public RecurrenceRule (String recurrenceRuleString) {
			// Empty parts, such as from a trailing ';', are dropped; a null string throws.
			foreach (String part in recurrenceRuleString.Trim().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) {
				int pos = part.IndexOf('=');
				// A pos of 0 means an empty name and -1 means no '='; both are rejected.
				if (pos <= 0)
					throw new FormatException("Invalid recurrence rule part: " + part);
				String name = part.Substring(0, pos).Trim().ToUpperInvariant();
				// Values are upper-cased too, so "weekly" and "WEEKLY" parse alike.
				String value = part.Substring(pos + 1).Trim().ToUpperInvariant();
				bool hasTime;
				switch (name) {
					case "FREQ":
						int frequency = Array.IndexOf(frequencyNames, value);
						if (frequency < 0)
							throw new FormatException("Invalid recurrence frequency: " + value);
						Frequency = (Frequencies) frequency;
						break;
					// Bad numbers make Int32.Parse throw; a rule without FREQ keeps the default
					// Secondly, the first enum value.
					case "INTERVAL": Interval = Int32.Parse(value, CultureInfo.InvariantCulture); break;
					case "COUNT": Count = Int32.Parse(value, CultureInfo.InvariantCulture); break;
					// A value longer than eight characters has a time, so UNTIL=20251231 is a date
					// and UNTIL=20251231T120000Z a date-time.
					case "UNTIL": Until = new DateTimeWithTimeZone(DecodeDateTime(value, out hasTime), hasTime); break;
					case "WKST": WeekStart = DecodeDayOfWeek(value); break;
					case "BYDAY":
						// The last two characters name the weekday and any prefix is the position:
						// "-1FR" gives Friday at -1, "2MO" Monday at 2, "MO" Monday without
						// position. An item shorter than two characters makes Substring throw.
						foreach (String day in value.Split(','))
							ByDay.Add(new WeekDay(DecodeDayOfWeek(day.Substring(day.Length - 2)), day.Length > 2 ? (int?) Int32.Parse(day.Substring(0, day.Length - 2), CultureInfo.InvariantCulture) : null));
						break;
					case "BYSECOND": BySecond = DecodeNumbers(value); break;
					case "BYMINUTE": ByMinute = DecodeNumbers(value); break;
					case "BYHOUR": ByHour = DecodeNumbers(value); break;
					case "BYMONTHDAY": ByMonthDay = DecodeNumbers(value); break;
					case "BYYEARDAY": ByYearDay = DecodeNumbers(value); break;
					case "BYWEEKNO": ByWeekNo = DecodeNumbers(value); break;
					case "BYMONTH": ByMonth = DecodeNumbers(value); break;
					case "BYSETPOS": BySetPos = DecodeNumbers(value); break;
					// Unknown parts are rejected rather than skipped, so the whole rule fails to
					// parse.
					default: throw new FormatException("Unknown recurrence rule part: " + name);
				}
			}
		}
		#endregion

		#region Properties
		public Frequencies Frequency { get; set; }
		/// <summary>
		/// INTERVAL defaults to 1 and is only written when different.
		/// </summary>
		public int Interval { get; set; } = 1;
		/// <summary>
		/// Until and Count exclude each other; with neither the rule repeats for ever.
		/// </summary>
		public DateTimeWithTimeZone Until { get; set; }
		public int? Count { get; set; }
		/// <summary>
		/// WKST defaults to Monday, the default that RFC 5545 assumes, and is only written when
		/// different.
		/// </summary>
		public DayOfWeek WeekStart { get; set; } = DayOfWeek.Monday;
		/// <summary>
		/// The lists start empty and only this class can replace them, so callers fill them in
		/// place; an empty list means the part is absent.
		/// </summary>
		public List<WeekDay> ByDay { get; private set; } = new List<WeekDay>();
		public List<int> BySecond { get; private set; } = new List<int>();
		public List<int> ByMinute { get; private set; } = new List<int>();
		public List<int> ByHour { get; private set; } = new List<int>();
		public List<int> ByMonthDay { get; private set; } = new List<int>();
		public List<int> ByYearDay { get; private set; } = new List<int>();
		public List<int> ByWeekNo { get; private set; } = new List<int>();
		public List<int> ByMonth { get; private set; } = new List<int>();
		public List<int> BySetPos { get; private set; } = new List<int>();
		#endregion

		#region Methods
		/// <summary>
		/// Encodes the rule as the value of an RRULE line, the parts in the order of RFC 5545.
		/// </summary>
		public String ToRecurrenceRuleString () {
			// FREQ always comes first; every other part is optional.
			StringBuilder sb = new StringBuilder("FREQ=" + frequencyNames[(int) Frequency]);
			if (Until != null)
				sb.Append(";UNTIL=" + EncodeDateOrDateTime(Until, false));
			if (Count != null)
				sb.Append(";COUNT=" + Count.Value.ToString(CultureInfo.InvariantCulture));
			if (Interval != 1)
				sb.Append(";INTERVAL=" + Interval.ToString(CultureInfo.InvariantCulture));
			AppendNumbers(sb, "BYSECOND", BySecond);
			AppendNumbers(sb, "BYMINUTE", ByMinute);
			AppendNumbers(sb, "BYHOUR", ByHour);
			if (ByDay.Count > 0)
				sb.Append(";BYDAY=" + String.Join(",", ByDay));
			AppendNumbers(sb, "BYMONTHDAY", ByMonthDay);
			AppendNumbers(sb, "BYYEARDAY", ByYearDay);
			AppendNumbers(sb, "BYWEEKNO", ByWeekNo);
			AppendNumbers(sb, "BYMONTH", ByMonth);
			AppendNumbers(sb, "BYSETPOS", BySetPos);
			if (WeekStart != DayOfWeek.Monday)
				sb.Append(";WKST=" + dayNames[(int) WeekStart]);
			return sb.ToString();
		}
		#endregion

		#region Object
		/// <summary>
		/// The rule as the user reads it, e.g. "every 2 weeks on Monday, Wednesday, until Wednesday, 31.12.2025".
		/// </summary>
		public override String ToString () {
			// The unit key gets an "s" for plural: Weekly with Interval 2 looks up
			// Recurrence.Weeks, with Interval 1 Recurrence.Week.
			String unit = "Recurrence." + unitKeys[(int) Frequency] + (Interval != 1 ? "s" : "");
			StringBuilder sb = new StringBuilder(Localization.GetString("Recurrence.Every"));
			if (Interval != 1)
				sb.Append(" " + Interval.ToString());
			sb.Append(" " + Localization.GetString(unit));

			List<String> on = new List<String>();
			foreach (WeekDay day in ByDay) {
				String name = CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(day.DayOfWeek);
				// Position -1 reads as "last". Other positions print as "2. Monday", and other
				// negative ones print the same way, e.g. "-2. Monday".
				if (day.Position == -1)
					name = Localization.GetString("Recurrence.Last") + " " + name;
				else if (day.Position != null)
					name = day.Position.Value.ToString() + ". " + name;
				on.Add(name);
			}
			foreach (int monthDay in ByMonthDay)
				on.Add(monthDay > 0 ? monthDay.ToString() + "." : Localization.GetString("Recurrence.LastDay"));
			if (on.Count > 0)
				sb.Append(" " + Localization.GetString("Recurrence.On") + " " + String.Join(", ", on));

			if (ByMonth.Count > 0) {
				List<String> months = new List<String>();
				foreach (int month in ByMonth)
					months.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month));
				sb.Append(" " + Localization.GetString("Recurrence.In") + " " + String.Join(", ", months));
			}

			// Until wins over Count if both are set, since they exclude each other.
			if (Until != null)
				sb.Append(", " + Localization.GetString("Recurrence.Until") + " " + (Until.HasTime ? Text.DateTimeToString(Until.LocalDateTime, true) : Text.DateToString(Until.Date, true)));
			else if (Count != null)
				sb.Append(", " + Count.Value.ToString() + " " + Localization.GetString("Recurrence.Times"));
			return sb.ToString();
		}
		#endregion

		#region Helper Methods
		/// <summary>
		/// Encodes a DATE (yyyyMMdd) or DATE-TIME; a local DATE-TIME is written as it is (yyyyMMddTHHmmss), any other in UTC
		/// with a trailing Z.
		/// </summary>
		public static String EncodeDateTime (DateTime dateTime, bool local, bool hasTime) {
			// Example: 31 December 2025 without a time gives 20251231.
			if (!hasTime)
				return dateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
			if (local)
				return dateTime.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
			// ToUniversalTime treats a value of Unspecified kind as local, so a UTC value must
			// carry DateTimeKind.Utc to stay unchanged.
			return dateTime.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
		}

		public static String EncodeDateOrDateTime (DateTimeWithTimeZone dateTime, bool local) {
			return EncodeDateTime(dateTime.DateTime, local, dateTime.HasTime);
		}

		/// <summary>
		/// Decodes a DATE or DATE-TIME value; a DATE-TIME with a trailing Z is returned as UTC, one without as local time.
		/// </summary>
		public static DateTime DecodeDateTime (String s, out bool hasTime) {
			s = s.Trim();
			// Only the length separates a DATE (eight characters) from a DATE-TIME.
			hasTime = s.Length > 8;
			if (!hasTime)
				return DateTime.ParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture);
			if (s.EndsWith("Z"))
				return DateTime.ParseExact(s, "yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			// A value without Z is marked Local, so EncodeDateTime with local true writes it back
			// unchanged.
			return DateTime.SpecifyKind(DateTime.ParseExact(s, "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture), DateTimeKind.Local);
		}

		/// <summary>
		/// Encodes a DURATION, e.g. P2W, P1DT2H30M or -PT15M.
		/// </summary>
		public static String EncodeTimeSpan (TimeSpan timeSpan) {
			StringBuilder sb = new StringBuilder(timeSpan < TimeSpan.Zero ? "-P" : "P");
			// The sign is written once as a prefix; everything after works on the absolute value.
			TimeSpan value = timeSpan.Duration();
			// Whole weeks use the W form: 14 days gives P2W, while 14 days and one hour gives
			// P14DT1H. Parts below a second are not encoded.
			if (value.Days > 0 && value.Days % 7 == 0 && value.Ticks % TimeSpan.TicksPerDay == 0)
				return sb.Append(value.Days / 7).Append('W').ToString();
			if (value.Days > 0)
				sb.Append(value.Days).Append('D');
			// A zero span reaches here with Days 0 and comes out as PT0S.
			if (value.Hours > 0 || value.Minutes > 0 || value.Seconds > 0 || value.Days == 0) {
				sb.Append('T');
				if (value.Hours > 0)
					sb.Append(value.Hours).Append('H');
				// A zero minute is written when hours and seconds are both present, so 1 hour and
				// 5 seconds gives PT1H0M5S.
				if (value.Minutes > 0 || (value.Hours > 0 && value.Seconds > 0))
					sb.Append(value.Minutes).Append('M');
				// With no hours or minutes, seconds are written even if zero, which keeps the time
				// part from being empty.
				if (value.Seconds > 0 || (value.Hours == 0 && value.Minutes == 0))
					sb.Append(value.Seconds).Append('S');
			}
			return sb.ToString();
		}

		public static TimeSpan DecodeTimeSpan (String s) {
			s = s.Trim();
			// The sign is read before it is stripped; a leading '+' is accepted and ignored.
			bool negative = s.StartsWith("-");
			if (s.StartsWith("-") || s.StartsWith("+"))
				s = s.Substring(1);
			if (!s.StartsWith("P"))
				throw new FormatException("Invalid duration: " + s);
			TimeSpan result = TimeSpan.Zero;
			bool time = false;
			int number = 0;
			// Digits accumulate into number until a designator letter uses it: "P1DT2H30M" adds 1
			// day, 2 hours and 30 minutes.
			for (int i = 1; i < s.Length; i++) {
				char c = s[i];
				if (Char.IsDigit(c)) {
					number = number * 10 + (c - '0');
					continue;
				}
				switch (c) {
					case 'T': time = true; break;
					case 'W': result += TimeSpan.FromDays(7 * number); break;
					case 'D': result += TimeSpan.FromDays(number); break;
					case 'H': result += TimeSpan.FromHours(number); break;
					case 'M':
						// M counts as minutes only after T; an M before T is rejected.
						if (!time)
							throw new FormatException("Invalid duration: " + s);
						result += TimeSpan.FromMinutes(number);
						break;
					case 'S': result += TimeSpan.FromSeconds(number); break;
					default: throw new FormatException("Invalid duration: " + s);
				}
				// Reset after every letter, T included, so digits never carry over to the next
				// part.
				number = 0;
			}
			return negative ? result.Negate() : result;
		}

		private static DayOfWeek DecodeDayOfWeek (String s) {
			// Expects the upper-case two-letter code; the constructor has already upper-cased it.
			int day = Array.IndexOf(dayNames, s.Trim());
			if (day < 0)
				throw new FormatException("Invalid weekday: " + s);
			return (DayOfWeek) day;
		}

		private static List<int> DecodeNumbers (String s) {
			List<int> numbers = new List<int>();
			// Values are comma-separated; an empty item makes Int32.Parse throw.
			foreach (String number in s.Split(','))
				numbers.Add(Int32.Parse(number, CultureInfo.InvariantCulture));
			return numbers;
		}

		private static void AppendNumbers (StringBuilder sb, String name, List<int> numbers) {
			// Empty lists write nothing, so absent parts stay out of the output.
			if (numbers.Count > 0)
				sb.Append(";" + name + "=" + String.Join(",", numbers.ConvertAll(number => number.ToString(CultureInfo.InvariantCulture))));
		}
		#endregion
	}
}
