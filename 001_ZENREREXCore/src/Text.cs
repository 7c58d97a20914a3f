using System;

using System.Globalization;

namespace ZENREREX.Core {

	/// <summary>
	/// Przydatne funkcje do obsługi łańcuchów znaków
	/// </summary>
	public static class Text {
		
		
		/// <summary>
		/// Usuwa białe znaki na początku i końcu łańcucha znaków.
		/// </summary>
		public static string Trim(string s) {
			// Null becomes "", so callers never receive null.
			return(s != null ? s.Trim() : "");
		}

		/// <summary>
		/// Normalizuje zakończenia linii w podanym łańcuchu znaków na \r\n
		/// </summary>
		public static string NormalizeLineBreaks(string s) {
			// zamień wszystko na \n, żeby uniknąć ewentualnych \r\r
			return(Trim(s).Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n"));
		}

		/// <summary>
		/// Zwraca datę w postaci łańcucha znaków w formacie bieżącej kultury .NET, bez dnia tygodnia.
		/// </summary>
		public static string DateToString(DateTime date) {
			return(DateToString(date, false));
		}

		/// <summary>
		/// Zwraca datę w postaci łańcucha znaków w formacie bieżącej kultury .NET.
		/// </summary>
		public static string DateToString(DateTime date, bool includeDayOfWeek) {
			if (includeDayOfWeek) {
				// German cultures put a period after the weekday abbreviation. All other cultures
				// use a comma, as in "Mon, " followed by the short date.
				if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("de")) {
					return(date.ToString("ddd") + ". " + date.ToString("d"));
				} else {
					return(date.ToString("ddd") + ", " + date.ToString("d"));
				}
			} else {
				return(date.ToString("d"));
			}
		}

		/// <summary>
		/// Zwraca godzinę w postaci łańcucha znaków w formacie bieżącej kultury .NET.
		/// </summary>
		public static string TimeToString(DateTime time) {
			return(time.ToString("t")); // w .NET CF 3.5 nie ma funkcji ToShortTimeString()
		}

		/// <summary>
		/// Zwraca podany czas jako łańcuch znaków.
		/// </summary>	
		public static string TimeToString(TimeSpan time) {
			// Only the Hours component (0–23) is used and days are dropped, so 26 hours 5 minutes
			// gives "2:05". Minutes are padded to two digits.
			return(time.Hours.ToString() + ":" + time.Minutes.ToString().PadLeft(2, '0'));
		}

		/// <summary>
		/// Zwraca datę w postaci łańcucha znaków w formacie bieżącej kultury .NET, bez dnia tygodnia.
		/// </summary>
		public static string DateTimeToString(DateTime dateTime) {
			return(DateTimeToString(dateTime, false));
		}

		/// <summary>
		/// Zwraca datę w postaci łańcucha znaków w formacie bieżącej kultury .NET.
		/// </summary>
		public static string DateTimeToString(DateTime dateTime, bool includeDayOfWeek) {
			// Date and time are joined with a single space, and the time uses the culture's short
			// time pattern.
			return(DateToString(dateTime, includeDayOfWeek) + " " + TimeToString(dateTime));
		}
	}
}
