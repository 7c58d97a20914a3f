/*
 * Group whose Members are UserBase values, so it can hold both users and groups.
 */
using ZENREREX.Core;
using System.Collections.Generic;

namespace ZENREREX.Mobile
{
	public class UserGroup: UserBase
	{
		[IgnoreDifference] public List <UserBase> Members { get; set; }

		public void LinkSubEntries ()
		{}
	}
}
