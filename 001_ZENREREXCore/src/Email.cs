using System;
using System.Text.RegularExpressions;

namespace ZENREREX.Core {

	/// <summary>
	/// Helpers for email addresses.
	/// </summary>
	public static class Email {

		private static Regex emailAddressRegex = new Regex(@"^([^@\s<>(),;:""]+@[^@\s<>(),;:""]+\.[^@\s<>(),;:""]+|(intern|Kategorie):\{[0-9A-Fa-f-]{36}\})$");

		/// <summary>
		/// True for a single address of the form local@domain.tld, or a user's, group's (intern:{GUID}) or public category's
		/// (Kategorie:{GUID}) address as Recipient makes them; surrounding spaces ignored.
		/// </summary>
		public static bool IsValidEmailAddress(string emailAddress) {
			return(emailAddressRegex.IsMatch(Text.Trim(emailAddress)));
		}
	}
}
