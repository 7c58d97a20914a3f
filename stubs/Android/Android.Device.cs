// Stand-in for the device services the project asks about: Android.Telephony (a phone radio), Android.Locations (no position, no geocoder), Android.Provider (the device id, the openable columns) and the namespaces the code imports without using (Android.Accounts, Android.Media, Android.Preferences).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Android.Telephony
{
	public enum PhoneType
	{
		None = 0,
		Gsm = 1,
	}

	public sealed class TelephonyManager : Java.Lang.Object
	{
		internal static readonly TelephonyManager Instance = new TelephonyManager();

		/// <summary>The stand-in is a phone: dialling is offered, and the dial intent goes to "another app".</summary>
		public PhoneType PhoneType { get { return PhoneType.Gsm; } }
	}
}

namespace Android.Locations
{
	public sealed class Address : Java.Lang.Object
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public sealed class Location : Java.Lang.Object
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public long Time { get; set; }
	}

	/// <summary>No geocoding service on this device.</summary>
	public sealed class Geocoder : Java.Lang.Object
	{
		public Geocoder(Android.Content.Context context) { }

		public static bool IsPresent { get { return false; } }

		public Task<IList<Address>> GetFromLocationNameAsync(string locationName, int maxResults)
		{
			throw new Java.IO.IOException("Service not Available");
		}
	}

	/// <summary>No location provider is enabled.</summary>
	public sealed class LocationManager : Java.Lang.Object
	{
		internal static readonly LocationManager Instance = new LocationManager();

		public IList<string> GetProviders(bool enabledOnly) { return Android.App.AndroidHost.Position != null ? new List<string> { "gps" } : new List<string>(); }
		public Location GetLastKnownLocation(string provider) { return Android.App.AndroidHost.Position; }
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";

			/// <summary>Only the device id is known: a fixed 64-bit hex value.</summary>
			public static string GetString(Android.Content.ContentResolver resolver, string name)
			{
				return name == AndroidId ? "5a3f0c9e2b7d4e11" : null;
			}
		}
	}
}

namespace Android.Provider
{
	/// <summary>The columns a provider of openable files answers.</summary>
	public static class OpenableColumns
	{
		public const string DisplayName = "_display_name";
		public const string Size = "_size";
	}
}

namespace Android.Accounts
{
	/// <summary>Only here so the namespace exists: UI/LabelElement.cs imports it without using it.</summary>
	public sealed class Account : Java.Lang.Object
	{
	}
}

namespace Android.Media
{
	/// <summary>Only here so the namespace exists: Lists/EditEmailGroupedList.cs and Tickets.cs import it without using it.</summary>
	public sealed class MediaScannerConnection : Java.Lang.Object
	{
	}
}

namespace Android.Preferences
{
	/// <summary>Only here so the namespace exists: Containers/LoginContainer.cs imports it without using it.</summary>
	public sealed class PreferenceManager : Java.Lang.Object
	{
	}
}
