/*
 * Wraps a DateTime with a flag saying whether its time of day counts; the subclass adds a time
 * zone that defaults to TimeZone.CurrentTimeZone. Both classes compare only the date of date-only
 * values and treat a date-only value and a timed value as different. The subclass also requires
 * the same zone. The operators are static and chosen by the operands' declared types, so comparing
 * through DateOrDateTime references skips the zone.
 */
using System;
using ZENREREX.Core;

namespace ZENREREX.Mobile {
	public class DateTimeWithTimeZone : DateOrDateTime {
		private TimeZone timeZone;

		/// <summary>
		/// These chained constructors default hasTime to true and the zone to
		/// TimeZone.CurrentTimeZone.
		/// </summary>
		public DateTimeWithTimeZone (DateTime dateTime) : this(dateTime, true, TimeZone.CurrentTimeZone) {}
		public DateTimeWithTimeZone (DateTime dateTime, bool hasTime) : this(dateTime, hasTime, TimeZone.CurrentTimeZone) {}
		public DateTimeWithTimeZone (DateTime dateTime, TimeZone timeZone) : this(dateTime, true, timeZone) {}


		public DateTimeWithTimeZone (DateTime dateTime, bool hasTime, TimeZone timeZone) : base(dateTime, hasTime) {
			this.timeZone = timeZone;
		}

		public DateTimeWithTimeZone (DateOrDateTime dateOrDateTime) : this(dateOrDateTime.DateTime, dateOrDateTime.HasTime, TimeZone.CurrentTimeZone) {}
		public DateTimeWithTimeZone (DateOrDateTime dateOrDateTime, TimeZone timeZone) : this(dateOrDateTime.DateTime, dateOrDateTime.HasTime, timeZone) {}

		public TimeZone TimeZone { get { return timeZone; } }
		public DateTime LocalDateTime {
			get {
				// UTC values are converted to local time, Local and Unspecified ones are returned
				// unchanged, and date-only values drop to midnight of their date.
				if (hasTime) {
					if (dateTime.Kind == DateTimeKind.Utc) return dateTime.ToLocalTime();
					else return dateTime;
				}
				return dateTime.Date;
			}
		}

		public override bool Equals (object obj) {
			if (obj is DateTimeWithTimeZone) {
				// The zones are compared with == before any date is tested.
				if (((DateTimeWithTimeZone) obj).timeZone != this.timeZone) return false;
				if (((DateTimeWithTimeZone) obj).hasTime == this.hasTime) {
					if (((DateTimeWithTimeZone) obj).hasTime && ((DateTimeWithTimeZone) obj).dateTime == this.dateTime)
						return true;
					if (!((DateTimeWithTimeZone) obj).hasTime && ((DateTimeWithTimeZone) obj).dateTime.Date == this.dateTime.Date)
						return true;
				}
				return false;
			}
			return false;
		}

		public override int GetHashCode () {
			// Equal timed values share dateTime, and equal date-only values share its date, which
			// LocalDateTime returns. Either way the hashes agree with Equals.
			return LocalDateTime.GetHashCode();
		}

		public static bool operator ==(DateTimeWithTimeZone a, DateTimeWithTimeZone b) {
			if ((object) a == (object) b)
				return true;

			if ((object) a == null || (object) b == null)
				return false;

			if (a.timeZone == b.timeZone) {
				if (a.hasTime == b.hasTime) {
					if (a.hasTime && a.dateTime == b.dateTime)
						return true;
					if (!a.hasTime && a.dateTime.Date == b.dateTime.Date)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This is the exact negation of ==: a differing zone or time flag makes the values unequal
		/// before any date is compared.
		/// </summary>
		public static bool operator !=(DateTimeWithTimeZone a, DateTimeWithTimeZone b) {
			if ((object) a == (object) b)
				return false;

			if ((object) a == null || (object) b == null)
				return true;

			if (a.timeZone == b.timeZone) {
				if (a.hasTime == b.hasTime) {
					if (a.hasTime && a.dateTime != b.dateTime)
						return true;
					if (!a.hasTime && a.dateTime.Date != b.dateTime.Date)
						return true;
				} else
					return true;
			} else
				return true;

			return false;
		}
	}

	public class DateOrDateTime {
		protected DateTime dateTime;
		/// <summary>
		/// When false, only the date part of dateTime is used in comparisons, in the hash and in
		/// ToString.
		/// </summary>
		protected bool hasTime;

		public DateOrDateTime (DateTime dateTime) : this(dateTime, true) { }
		public DateOrDateTime (DateTime dateTime, bool hasTime) {
			this.dateTime = dateTime;
			this.hasTime = hasTime;
		}

		public DateTime DateTime { get { return dateTime; } }
		public DateTime Date { get { return dateTime.Date; } }
		public bool HasTime { get { return hasTime; } }

		#region Object
		public override bool Equals (object obj) {
			if (obj is DateOrDateTime) {
				if (((DateOrDateTime) obj).hasTime == this.hasTime) {
					if (((DateOrDateTime) obj).hasTime && ((DateOrDateTime) obj).dateTime == this.dateTime)
						return true;
					if (!((DateOrDateTime) obj).hasTime && ((DateOrDateTime) obj).dateTime.Date == this.dateTime.Date)
						return true;
				}
				return false;
			}
			return false;
		}

		public override int GetHashCode () {
			// Hashes the full DateTime when the time counts, otherwise the date alone, matching Equals.
			return hasTime ? dateTime.GetHashCode() : dateTime.Date.GetHashCode();
		}

		public static bool operator ==(DateOrDateTime a, DateOrDateTime b) {
			if ((object) a == (object) b)
				return true;

			if ((object) a == null || (object) b == null)
				return false;

			if (a.hasTime == b.hasTime) {
				if (a.hasTime && a.dateTime == b.dateTime)
					return true;
				if (!a.hasTime && a.dateTime.Date == b.dateTime.Date)
					return true;
			}
			return false;
		}

		public static bool operator !=(DateOrDateTime a, DateOrDateTime b) {
			if ((object) a == (object) b)
				return false;

			if ((object) a == null || (object) b == null)
				return true;

			if (a.hasTime == b.hasTime) {
				if (a.hasTime && a.dateTime != b.dateTime)
					return true;
				if (!a.hasTime && a.dateTime.Date != b.dateTime.Date)
					return true;
			} else
				return true;

			return false;
		}

		public override String ToString () {
			if (hasTime)
				return Text.DateTimeToString(dateTime, false);
			return Text.DateToString(dateTime, false);
		}
		#endregion
	}
}
