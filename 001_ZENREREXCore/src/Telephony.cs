/*
 * Cleans phone numbers and hands them to the platform dialer or to Skype through Android intents.
 * CleanPhoneNumber reduces input to digits, '*' and '#', mapping letters to keypad digits and '+'
 * to "00". Sms also uses it to build its URIs. Dial and DialWithSkype put the cleaned number into
 * "tel:" or "skype:" URIs. Each first calls its Can* check and returns silently if that fails.
 * Neither check looks at the number: they ask only whether the device has a phone type or whether
 * the Skype package is installed, and any exception gives false.
 */
using System;
using System.Text;

namespace ZENREREX.Core {

	/// <summary>
	/// Przydatne funkcje do obsługi telefonów.
	/// </summary>
	public static class Telephony {

		/// <summary>
		/// Zwraca podany numer telefonu w ujednoliconej formie do używania w wybierarkach.
		/// </summary>
		internal static string CleanPhoneNumber(string phoneNumber) {
			// A null number becomes an empty string, so callers build a URI with nothing after the
			// scheme instead of throwing.
			if (phoneNumber == null) return("");
			
			// skoro to numer telefonu, nie muszą być zachowane wielkie/małe litery
			phoneNumber = Text.Trim(phoneNumber).ToUpper();
			
			// konwertuj literowy numer telefonu do numerycznego
			StringBuilder cleanedPhoneNumber = new StringBuilder("", 0, 0, phoneNumber.Length + 1);
			// Letters follow the phone keypad and every other character is dropped, e.g. "+1
			// 800-FLOWERS" gives "0018003569377".
			for (int i = 0; i < phoneNumber.Length; i++) {
				if (char.IsDigit(phoneNumber, i)) {
					cleanedPhoneNumber.Append(phoneNumber[i]);
				} else if (char.IsLetter(phoneNumber, i)) {
					// Non-Latin letters pass IsLetter but match no branch here, so they are
					// dropped.
					if (phoneNumber[i] == 'A' || phoneNumber[i] == 'B' || phoneNumber[i] == 'C') {
						cleanedPhoneNumber.Append('2');
					} else if (phoneNumber[i] == 'D' || phoneNumber[i] == 'E' || phoneNumber[i] == 'F') {
						cleanedPhoneNumber.Append('3');
					} else if (phoneNumber[i] == 'G' || phoneNumber[i] == 'H' || phoneNumber[i] == 'I') {
						cleanedPhoneNumber.Append('4');
					} else if (phoneNumber[i] == 'J' || phoneNumber[i] == 'K' || phoneNumber[i] == 'L') {
						cleanedPhoneNumber.Append('5');
					} else if (phoneNumber[i] == 'M' || phoneNumber[i] == 'N' || phoneNumber[i] == 'O') {
						cleanedPhoneNumber.Append('6');
					} else if (phoneNumber[i] == 'P' || phoneNumber[i] == 'Q' || phoneNumber[i] == 'R' || phoneNumber[i] == 'S') {
						cleanedPhoneNumber.Append('7');
					} else if (phoneNumber[i] == 'T' || phoneNumber[i] == 'U' || phoneNumber[i] == 'V') {
						cleanedPhoneNumber.Append('8');
					} else if (phoneNumber[i] == 'W' || phoneNumber[i] == 'X' || phoneNumber[i] == 'Y' || phoneNumber[i] == 'Z') {
						cleanedPhoneNumber.Append('9');
					}
				} else if (phoneNumber[i] == '+') {
					cleanedPhoneNumber.Append("00");
				} else if (phoneNumber[i] == '*' || phoneNumber[i] == '#') {
					cleanedPhoneNumber.Append(phoneNumber[i]);
				}
			}
			return(cleanedPhoneNumber.ToString());
		}

		/// <summary>
		/// Sprawdza, czy można dzwonić z tego urządzenia.
		/// </summary>
		public static bool CanDial(string phoneNumber) {
			try {
				using (Android.Telephony.TelephonyManager telephonyManager = (Android.Telephony.TelephonyManager) Android.App.Application.Context.GetSystemService(Android.Content.Context.TelephonyService)) {
					// A missing telephony service or a phone type of None reports false whatever
					// number is given.
					if ((telephonyManager != null) && (telephonyManager.PhoneType != Android.Telephony.PhoneType.None)) return(true);
				}
				return(false);
			} catch {
				return(false);
			}
		}

		/// <summary>
		/// Rozpoczyna proces dzwonienia pod wskazany numer.
		/// </summary>
		public static void Dial(string phoneNumber) {
			// When dialing is unavailable nothing happens and the user sees no message.
			if (!CanDial(phoneNumber)) return;
			
			// ActionDial opens the dialer with the number filled in; it does not place the call
			// itself.
			Android.Content.Intent telephonyIntent = new Android.Content.Intent(Android.Content.Intent.ActionDial, Android.Net.Uri.Parse("tel:" + CleanPhoneNumber(phoneNumber)));
			// NewTask is required because the activity is started from the application context
			// rather than from an activity.
			telephonyIntent.AddFlags(Android.Content.ActivityFlags.NewTask);
			Android.App.Application.Context.StartActivity(telephonyIntent);
		}
		
		/// <summary>
		/// Sprawdza, czy można dzwonić ze Skype.
		/// </summary>
		public static bool CanDialWithSkype(string phoneNumber) {
			try {
				Android.Content.PM.PackageManager mockLocationManager = Android.App.Application.Context.PackageManager;
				 try {
				 	// NameNotFoundException means the package is not installed; any other failure
				 	// falls to the outer catch and also gives false.
				 	mockLocationManager.GetPackageInfo("com.skype.raider", Android.Content.PM.PackageInfoFlags.Activities);
				 } catch (Android.Content.PM.PackageManager.NameNotFoundException) {
					return(false);
				 }
				return(true);
			} catch {
				return(false);
			}
		}

		/// <summary>
		/// Rozpoczyna proces dzwonienia pod wskazany numer za pomocą Skype.
		/// </summary>
		public static void DialWithSkype(string phoneNumber) {
			if (!CanDialWithSkype(phoneNumber)) return;
			
			Android.Content.Intent telephonyIntent = new Android.Content.Intent(Android.Content.Intent.ActionView);
			telephonyIntent.SetData(Android.Net.Uri.Parse("skype:" + CleanPhoneNumber(phoneNumber) + "?call"));
			// The explicit component sends the intent straight to that package's Main activity,
			// with no app chooser.
			telephonyIntent.SetComponent(new Android.Content.ComponentName("com.skype.raider", "com.skype.raider.Main"));
			telephonyIntent.SetFlags(Android.Content.ActivityFlags.NewTask);
			Android.App.Application.Context.StartActivity(telephonyIntent);
		}
	}
}
