/*
 * A Guid-identified opportunity phase whose text form is its trimmed name.
 */
using System;
using Core = ZENREREX.Core;

namespace ZENREREX.Mobile
{
	public class OpportunityPhase : ObjectBase
	{
		public string Name { get; set; }
		
		public override string ToString()
		{
			return Core.Text.Trim(Name);
		}
	}
}
