using System;

namespace ZENREREX.Mobile
{
	/// <summary>
	/// A single payment on an order, with its own icon and permission flags.
	/// </summary>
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
			// Reads DateTime.Value, so a null DateTime throws here.
			return Core.Text.Trim(Core.Text.DateTimeToString(DateTime.Value) + ": " + Amount.ToString());
		}
	}
}
