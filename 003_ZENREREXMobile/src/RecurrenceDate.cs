/*
 * Holds one recurrence or exception date in one of three shapes and converts it to and from text.
 * The shapes are a single date or date-time, a start with an end, or a start with a duration. Each
 * constructor sets the fields of its own shape and nulls the rest. DecodeRecurrenceDate and
 * EncodeRecurrenceDate split and join the text, handing each date, date-time or duration to
 * RecurrenceRule.
 */
using System;
using ZENREREX.Core;

namespace ZENREREX.Mobile {
	/// <summary>
	/// Represents an ICal-RecurrenceDate or ExDate. It supports:
	/// Date (DateTimeWithTimeZone)
	/// Date Time (DateTimeWithTimeZone)
	/// Period Start/End (DateTimeWithTimeZone/DateTimeWithTimeZone)
	/// Period Start/Duration (DateTimeWithTimeZone/Timespan)
	/// </summary>
	public class RecurrenceDate {
		#region DateTime
		private DateTimeWithTimeZone dateTime;
		private DateTimeWithTimeZone start;
		private DateTimeWithTimeZone end;
		/// <summary>
		/// Nullable so that null marks "no duration", which EncodeRecurrenceDate uses to tell a
		/// start/duration period from a start/end one.
		/// </summary>
		private TimeSpan? duration;
		#endregion

		#region Constructors
		public RecurrenceDate (DateTimeWithTimeZone dateTime) {
			this.dateTime = dateTime;
			this.start = null;
			this.end = null;
			this.duration = null;
		}

		public RecurrenceDate (DateTimeWithTimeZone start, DateTimeWithTimeZone end) {
			this.start = start;
			this.end = end;
			this.dateTime = null;
			this.duration = null;
		}

		public RecurrenceDate (DateTimeWithTimeZone start, TimeSpan duration) {
			this.start = start;
			this.duration = duration;
			this.dateTime = null;
			this.end = null;
		}

		/// <summary>
		/// A constructor cannot replace itself with another object, so this parses into a temporary
		/// instance and copies its four fields over.
		/// </summary>
		public RecurrenceDate (String recurrenceDateString) {
			RecurrenceDate rdate = DecodeRecurrenceDate(recurrenceDateString);
			this.dateTime = rdate.dateTime;
			this.start = rdate.start;
			this.end = rdate.end;
			this.duration = rdate.duration;
		}
		#endregion

		#region Properties
		public DateTimeWithTimeZone DateTime {
			get { return dateTime; }
			set { if (dateTime != value) { dateTime = value; } }
		}

		public DateTimeWithTimeZone Start {
			get { return start; }
			set { if (start != value) { start = value; } }
		}

		public DateTimeWithTimeZone End {
			get { return end; }
			set { if (end != value) { end = value; } }
		}

		public TimeSpan? Duration {
			get { return duration; }
			set { if (duration != value) { duration = value; } }
		}
		#endregion

		#region Methods
		public String ToRecurrenceDateString () {
			return EncodeRecurrenceDate(this);
		}

		/// <remarks>The interval is limited to two days in advance/past to not run into translation problems in non-English
		/// languages. If e.g. a date is three days in advance German translation would return only Tuesday which you cannot
		/// distinguish from last Tuesday.
		/// </remarks>
		internal bool IsDateWithDateName {
			get {
				// diff is today minus the value's calendar day, in whole days. The day comes from
				// dateTime, else start, else DateTime.MinValue, which gives a large positive diff
				// and so false. Example: on the 10th, a value on the 12th gives -2 (true) and one
				// on the 13th gives -3 (false).
				int diff = (System.DateTime.Now.Date - (dateTime != null ? dateTime.Date : (start != null ? start.Date : System.DateTime.MinValue)).Date).Days;
				if (diff >= -2 && diff <= 2)
					return true;
				return false;
			}
		}
		#endregion

		#region Object
		public override String ToString () {
			return ToString(true);
		}

		public String ToString (bool includeTime) {
			if (dateTime != null) {
				if (dateTime.HasTime & includeTime)
					return Text.DateTimeToString(dateTime.LocalDateTime, true);
				else
					return Text.DateToString(dateTime.Date, true);
			}
			// Both period shapes are shown by their start alone; neither end nor duration appears.
			if (start != null)
				return Text.DateTimeToString(start.LocalDateTime, true);

			return Localization.GetString("Unknown").ToLower();
		}

		public override bool Equals (object obj) {
			if (obj is RecurrenceDate) {
				RecurrenceDate rdatein = (RecurrenceDate) obj;
				// The date fields use DateTimeWithTimeZone's ==, so time zone and HasTime take
				// part; two null durations count as equal.
				if (rdatein.dateTime == this.dateTime && rdatein.start == this.start && rdatein.end == this.end && rdatein.duration == this.duration)
					return true;
				return false;
			}
			return false;
		}

		public override int GetHashCode () {
			return ToRecurrenceDateString().GetHashCode();
		}

		public static bool operator ==(RecurrenceDate a, RecurrenceDate b) {
			// Matching references, including two nulls, are equal before any field is read; the
			// null check that follows keeps a single null from being dereferenced.
			if ((object) a == (object) b)
				return true;

			if ((object) a == null || (object) b == null)
				return false;

			if (a.dateTime == b.dateTime && a.start == b.start && a.end == b.end && a.duration == b.duration)
				return true;

			return false;
		}

		public static bool operator !=(RecurrenceDate a, RecurrenceDate b) {
			if ((object) a == (object) b)
				return false;

			if ((object) a == null || (object) b == null)
				return true;

			if (a.dateTime == b.dateTime && a.start == b.start && a.end == b.end && a.duration == b.duration)
				return false;

			return true;
		}
		#endregion

		#region Helper Methods
		internal String EncodeRecurrenceDate (RecurrenceDate rdate) {
			// dateTime is checked before duration, so an instance with both set encodes as a
			// single value. Without either, a start/end period is written, with a missing end
			// written as DateTime.MinValue.
			if (rdate.DateTime != null)
				return RecurrenceRule.EncodeDateOrDateTime(rdate.DateTime, false);

			if (rdate.Duration != null)
				return RecurrenceRule.EncodeDateTime(rdate.Start.DateTime, false, true) + "/" + RecurrenceRule.EncodeTimeSpan(((TimeSpan) rdate.Duration));

			return RecurrenceRule.EncodeDateTime(rdate.Start.DateTime, false, true) + "/" +
										 RecurrenceRule.EncodeDateTime(rdate.End != null ? rdate.End.DateTime : System.DateTime.MinValue, false, true);
		}

		internal RecurrenceDate DecodeRecurrenceDate (String s) {
			int pos = s.IndexOf('/');
			bool hasTime;

			// Only the first '/' splits the text; without one, the whole string is a single value
			// whose time flag comes from the decoder.
			if (pos == -1)
				return new RecurrenceDate(new DateTimeWithTimeZone(RecurrenceRule.DecodeDateTime(s, out hasTime), hasTime));

			String startString = s.Substring(0, pos);
			String endString = s.Substring(pos+1);

			bool hasStartTime;
			bool hasEndTime;
			DateTimeWithTimeZone start = new DateTimeWithTimeZone(RecurrenceRule.DecodeDateTime(startString, out hasStartTime), hasStartTime);

			int durationPos = endString.IndexOf('P');
			// A duration is recognised by a 'P' at position 0 or 1, which leaves room for one
			// leading character such as a sign. Anything else after the slash is decoded as the
			// end.
			if (durationPos >= 0 && durationPos <= 1) {
				TimeSpan duration = RecurrenceRule.DecodeTimeSpan(endString);
				return new RecurrenceDate(start, duration);
			}

			DateTimeWithTimeZone end = new DateTimeWithTimeZone(RecurrenceRule.DecodeDateTime(endString, out hasEndTime), hasEndTime);

			return new RecurrenceDate(start, end);
		}
		#endregion
	}
}
