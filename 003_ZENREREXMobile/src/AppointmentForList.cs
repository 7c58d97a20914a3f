/*
 * List-row appointment whose two flags, when set, decide HasAlarms and IsRecurring in
 * AppointmentBase.
 */
using ZENREREX.Core;

namespace ZENREREX.Mobile
{
	public partial class AppointmentForList : AppointmentBase
	{
		public bool? IsRecurring { get; set; }
		public bool? HasAlarms { get; set; }
	}
}
