/*
 * List of UserBase that holds users and groups alike and adds no members.
 */
using ZENREREX.Core;
using System.Collections.Generic;

namespace ZENREREX.Mobile
{
	public class Users: List <UserBase>
	{
		public Users () : base ()
		{}
	}
}
