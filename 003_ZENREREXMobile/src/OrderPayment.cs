/*
 * A payment record with an optional timestamp, an amount, a description and modify or delete
 * flags; its text form joins the formatted timestamp and the amount.
 */
using System;

namespace ZENREREX.Mobile
{
	public class OrderPayment : ObjectWithImageBase
	{
		public DateTime? DateTime { get; set; }
		public double Amount { get; set; }
		public string Description { get; set; }
		[IgnoreDifference]
		public bool? CanModify { get; set; }
		[IgnoreDifference]
		public bool? CanDelete { get; set; }

		public override string ToString()
		{
			// Omits the date part when DateTime is not set.
			return Core.Text.Trim((DateTime.HasValue ? Core.Text.DateTimeToString(DateTime.Value) + ": " : "") + Amount.ToString());
		}
	}
}
