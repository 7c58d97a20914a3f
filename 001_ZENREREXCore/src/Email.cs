using System;
using System.Text.RegularExpressions;

namespace ZENREREX.Core {

	/// <summary>
	/// Helpers for email addresses.
	/// </summary>
	public static class Email {

		private static Regex emailAddressRegex = new Regex(@"^[^@\s<>(),;:""]+@[^@\s<>(),;:""]+\.[^@\s<>(),;:""]+$");

		/// <summary>
		/// True for a single address of the form local@domain.tld, surrounding spaces ignored.
		/// </summary>
		public static bool IsValidEmailAddress(string emailAddress) {
			return(emailAddressRegex.IsMatch(Text.Trim(emailAddress)));
		}
	}
}
