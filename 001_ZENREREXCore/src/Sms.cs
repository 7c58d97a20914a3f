using System;

namespace ZENREREX.Core {

	/// <summary>
	/// Przydatne funkcje do obsługi SMS.
	/// </summary>
	public static class Sms {

		/// <summary>
		/// Sprawdza, czy można wysyłać SMS z tego urządzenia.
		/// </summary>
		public static bool CanSendSms(string phoneNumber) {
			// A null number becomes an empty number. The number is normalised the same way as in
			// SendSms.
			Android.Content.Intent smsIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("smsto:" + Telephony.CleanPhoneNumber(phoneNumber)));
			if (Android.App.Application.Context.PackageManager.QueryIntentActivities(smsIntent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly).Count > 0) {
				return(true);
			}
			
			return(false);
		}

		/// <summary>
		/// Rozpoczyna proces wysyłania SMS.
		/// </summary>
		public static void SendSms(string phoneNumber) {
			// If no messaging app can take the intent, the method returns silently.
			if (!CanSendSms(phoneNumber)) return;
			
			Android.Content.Intent smsIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("sms:" + Telephony.CleanPhoneNumber(phoneNumber)));
			smsIntent.SetFlags(Android.Content.ActivityFlags.NewTask);
			Android.App.Application.Context.StartActivity(smsIntent);
		}
	}
}
