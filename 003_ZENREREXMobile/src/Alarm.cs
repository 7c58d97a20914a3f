/*
 * Holds one appointment alarm: kind, reference point, offset or fixed time, and reminded flag.
 */
using System;

namespace ZENREREX.Mobile
{
	public partial class Alarm : ObjectBase
	{
		public AlarmTypes? Type { get; set; }
		
		public AlarmRelatedTo? RelatedTo { get; set; }
		
		public TimeSpan? TimeSpan { get; set; }
		
		public DateTime? DateTime { get; set; }
		
		public bool? Reminded { get; set; }
	}
}
