/*
 * Full user record extending UserBase with an administrator flag, a state icon hash and state
 * text, phone numbers, an email address, a website and the Guid of the inbound message category.
 * LinkSubEntries has an empty body.
 */
using ZENREREX.Core;
using System;

namespace ZENREREX.Mobile
{
	public class User: UserBase
	{
		[IgnoreDifference] public bool? IsAdministrator { get; set; }
		[IgnoreDifference] public string StateIconHash { get; set; }
		[IgnoreDifference] public string StateString { get; set; }

		public string PhoneHome { get; set; }
		public string PhoneWork { get; set; }
		public string PhoneMobile { get; set; }
		public string PhoneInternal { get; set; }
		public string EmailAddress { get; set; }
		public string Website { get; set; }

		[IgnoreDifference] public Guid SpecialMessageCategoryInbound { get; set; }

		public void LinkSubEntries ()
		{}
	}
}
