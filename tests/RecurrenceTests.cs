/*
 * Checks that RecurrenceRule and RecurrenceDate read their text forms and write them back, and
 * that Client.GenerateRecurrenceRulesString keeps several rule lines.
 */
using System;
using Xunit;
using ZENREREX.Mobile;

namespace ZENREREX.Tests
{
	public class RecurrenceTests
	{
		[Fact]
		public void RecurrenceRuleReadsAndWritesAnRRule()
		{
			var rule = new RecurrenceRule("FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,-1FR;UNTIL=20251231T230000Z;WKST=SU");

			Assert.Equal(RecurrenceRule.Frequencies.Weekly, rule.Frequency);
			Assert.Equal(2, rule.Interval);
			Assert.Equal(DayOfWeek.Friday, rule.ByDay[1].DayOfWeek);
			Assert.Equal(-1, rule.ByDay[1].Position);
			Assert.Equal(new DateTime(2025, 12, 31, 23, 0, 0, DateTimeKind.Utc), rule.Until.DateTime);
			// The parts are written in a fixed order, FREQ, UNTIL, INTERVAL, BYDAY, WKST, whatever
			// order they were read in.
			Assert.Equal("FREQ=WEEKLY;UNTIL=20251231T230000Z;INTERVAL=2;BYDAY=MO,-1FR;WKST=SU", rule.ToRecurrenceRuleString());
			// COUNT is written before BYMONTHDAY, though in the input it comes after it.
			Assert.Equal("FREQ=MONTHLY;COUNT=3;BYMONTHDAY=1,-1", new RecurrenceRule("BYMONTHDAY=1,-1;COUNT=3;FREQ=MONTHLY").ToRecurrenceRuleString());
			// Every rule line of a recurrence counts, not only the first.
			Assert.Equal(2, Client.GenerateRecurrenceRulesString("RRULE:FREQ=DAILY;COUNT=2\nRRULE:FREQ=MONTHLY;COUNT=3").Split("\r\n").Length);
		}

		[Fact]
		public void RecurrenceDateReadsAndWritesDatesAndPeriods()
		{
			Assert.Equal("20250131", new RecurrenceDate("20250131").ToRecurrenceDateString());
			Assert.Equal("20250131T100000Z", new RecurrenceDate("20250131T100000Z").ToRecurrenceDateString());
			Assert.Equal("20250131T100000Z/PT1H30M", new RecurrenceDate("20250131T100000Z/PT1H30M").ToRecurrenceDateString());
			Assert.Equal("20250131T100000Z/20250131T120000Z", new RecurrenceDate("20250131T100000Z/20250131T120000Z").ToRecurrenceDateString());

			var period = new RecurrenceDate("20250131T100000Z/-P2W");
			// "-P2W" is minus two weeks, so the duration is -14 days.
			Assert.Equal(TimeSpan.FromDays(-14), period.Duration);
			// A date without a time part gives a value with HasTime false.
			Assert.False(new RecurrenceDate("20250131").DateTime.HasTime);
		}
	}
}
