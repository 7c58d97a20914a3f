/*
 * Adds the data that only a contact person has: the owning Contact, default and active flags,
 * department, position, its own Address, a separate ContactAddress, and its responsibilities.
 */
using System.Collections.Generic;

namespace ZENREREX.Mobile
{
	public class ContactPerson : ContactOrContactPerson
	{
		[IgnoreDifference]
		public Contact Contact { get; set; }

		public bool? IsDefault { get; set; }

		public bool? Active { get; set; }

		public string Department { get; set; }

		[Association]
		public ContactPersonPosition Position { get; set; }

		// General tab
		public Address Address { get; set; }

		// Other tab
		[Association]
		public Address ContactAddress { get; set; }

		public List<ContactPersonResponsibility> Responsibilities { get; set; }
	}
}
