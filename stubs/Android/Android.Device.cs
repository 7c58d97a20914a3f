// Stand-in for the device services the project asks about: Android.Telephony (a phone radio), Android.Locations (the position the host sets, a geocoder with a table of places), Android.Provider (the device id, the openable columns) and the namespaces the code imports without using (Android.Accounts, Android.Media, Android.Preferences).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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

	/// <summary>
	/// The device's geocoding service: it looks the address up in its table of places (places.txt) and answers, on a
	/// worker thread, the places named in it, the most precise first; none when it knows no place there.
	/// </summary>
	public sealed class Geocoder : Java.Lang.Object
	{
		static List<KeyValuePair<string, Address>> places;

		public Geocoder(Android.Content.Context context) { }

		public static bool IsPresent { get { return true; } }

		public Task<IList<Address>> GetFromLocationNameAsync(string locationName, int maxResults)
		{
			return Task.Run(() =>
			{
				string address = " " + Words(locationName) + " ";
				return (IList<Address>)Places().Where(p => address.Contains(" " + p.Key + " ")).OrderByDescending(p => p.Key.Length)
					.Take(maxResults).Select(p => new Address { Latitude = p.Value.Latitude, Longitude = p.Value.Longitude }).ToList();
			});
		}

		static List<KeyValuePair<string, Address>> Places()
		{
			if (places != null)
				return places;
			var table = new List<KeyValuePair<string, Address>>();
			using (var reader = new StreamReader(typeof(Geocoder).Assembly.GetManifestResourceStream("places.txt")))
			{
				for (string line; (line = reader.ReadLine()) != null; )
				{
					string[] parts = line.Split(';');
					if (line.StartsWith("#") || parts.Length != 3)
						continue;
					var place = new Address { Latitude = double.Parse(parts[1], CultureInfo.InvariantCulture), Longitude = double.Parse(parts[2], CultureInfo.InvariantCulture) };
					table.Add(new KeyValuePair<string, Address>(Words(parts[0]), place));
				}
			}
			return places = table;
		}

		// The words of a name in lower case, umlauts spelled out, without punctuation.
		static string Words(string name)
		{
			name = name.ToLowerInvariant().Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue").Replace("ß", "ss");
			return string.Join(" ", Regex.Split(name, "[^a-z0-9]+").Where(w => w.Length > 0));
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
