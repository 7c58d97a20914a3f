using System;

using ZENREREX.Core.UI;

namespace ZENREREX.Core {
	/// <summary>
	/// Przydatne funkcje do obsługi nawigacji.
	/// </summary>
	public static class Navigation {
		/// <summary>
		/// Sprawdza, czy dostępna jest aplikacja Google Maps.
		/// </summary>
		public static bool GoogleMapsAvailable { get { return true; } }

		/// <summary>
		/// Sprawdza, czy dostępna jest aplikacja Navigon.
		/// </summary>
		public static bool NavigonAvailable {
			// Two probes in turn: the public Navigon action first, then the package's launch
			// intent. Any exception in either probe is swallowed, and the property then reports
			// false.
			get {
				try {
					using (Android.Content.PM.PackageManager mockLocationManager = Android.App.Application.Context.PackageManager) {
						// sprawdź, czy Navigon obsługuje intent.android.intent.action.navigon.START_PUBLIC
						Android.Content.Intent navigonIntent = new Android.Content.Intent("android.intent.action.navigon.START_PUBLIC");
						// MatchDefaultOnly counts only activities that accept the default
						// category, which is what StartActivity resolves for an implicit intent.
						if (mockLocationManager.QueryIntentActivities(navigonIntent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly).Count > 0) return(true);
						
						// sprawdź, czy Navigon jest zainstalowany
						navigonIntent = mockLocationManager.GetLaunchIntentForPackage("com.navigon.navigator");
						if (mockLocationManager.QueryIntentActivities(navigonIntent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly).Count > 0) return(true);
					}
				} catch { }
				return(false);
			}
		}

		/// <summary>
		/// Sprawdza, czy dostępna jest aplikacja TomTom.
		/// </summary>
		public static bool TomTomAvailable { get { return(false); } }

		/// <summary>
		/// Sprawdza, czy dostępna jest aplikacja Here Maps.
		/// </summary>
		public static bool HereMapsAvailable { get { return(false); } }

		/// <summary>
		/// Prowadzi nawigację do podanego adresu za pomocą aplikacji Navigon.
		/// </summary>
		public static async System.Threading.Tasks.Task NavigateWithNavigon(string address) {
			await NavigateWithNavigon(address, null);
		}

		/// <summary>
		/// Prowadzi nawigację do podanego adresu za pomocą aplikacji Navigon.
		/// </summary>
		public static async System.Threading.Tasks.Task NavigateWithNavigon(string address, string label) {
			// If the address cannot be geocoded, the user gets a message and no navigation is
			// started.
			Location.Coordinate coordinate = await Location.Geocode(address);
			if (coordinate != null) {
				await NavigateWithNavigon(coordinate, label);
			} else {
				await UI.MessageDialog.Show(Localization.GetString("Navigation.CouldNotGeocodeAddress"));
			}
		}

		/// <summary>
		/// Prowadzi nawigację do podanej lokalizacji za pomocą aplikacji Navigon.
		/// </summary>
		public static async System.Threading.Tasks.Task NavigateWithNavigon(Location.Coordinate coordinate) {
			await NavigateWithNavigon(coordinate, null);
		}

		/// <summary>
		/// Prowadzi nawigację do podanej lokalizacji za pomocą aplikacji Navigon.
		/// </summary>
		public static async System.Threading.Tasks.Task NavigateWithNavigon(Location.Coordinate coordinate, string label) {
			// The lookup and launch run on the thread pool, so callers only await completion.
			await System.Threading.Tasks.Task.Run(() => {
				Android.Content.Intent navigonIntent = new Android.Content.Intent("android.intent.action.navigon.START_PUBLIC");
				// Coordinates go out as float extras. The narrowing keeps about seven significant
				// digits, for example 52.2296756 becomes roughly 52.22968.
				navigonIntent.PutExtra("latitude", Convert.ToSingle(coordinate.Latitude));
				navigonIntent.PutExtra("longitude", Convert.ToSingle(coordinate.Longitude));
				// NewTask is required because the activity is started from the application
				// context, not from an activity.
				navigonIntent.SetFlags(Android.Content.ActivityFlags.NewTask);
				// If nothing handles the Navigon action, the call does nothing and the user gets
				// no message.
				try {
					Android.App.Application.Context.StartActivity(navigonIntent);
				} catch (Android.Content.ActivityNotFoundException) { }
			});
		}

		/// <summary>
		/// Prowadzi nawigację do podanego adresu za pomocą aplikacji TomTom.
		/// </summary>
		public static async System.Threading.Tasks.Task NavigateWithTomTom(string address) {
			await NavigateWithTomTom(address, null);
		}

		/// <summary>
		/// Prowadzi nawigację do podanego adresu za pomocą aplikacji TomTom.
		/// </summary>
		public static async System.Threading.Tasks.Task NavigateWithTomTom(string address, string label) {
			Location.Coordinate coordinate = await Location.Geocode(address);
			if (coordinate != null) {
				await NavigateWithTomTom(coordinate, label);
			} else {
				await UI.MessageDialog.Show(Localization.GetString("Navigation.CouldNotGeocodeAddress"));
			}
		}

		/// <summary>
		/// Prowadzi nawigację do podanej lokalizacji za pomocą aplikacji TomTom.
		/// </summary>
		public static async System.Threading.Tasks.Task NavigateWithTomTom(Location.Coordinate coordinate) {
			await NavigateWithTomTom(coordinate, null);
		}

		/// <summary>
		/// Prowadzi nawigację do podanej lokalizacji za pomocą aplikacji TomTom.
		/// </summary>
		public static async System.Threading.Tasks.Task NavigateWithTomTom(Location.Coordinate coordinate, string label) {
			await System.Threading.Tasks.Task.Run(() => {
				return;
			});
		}

		/// <summary>
		/// Pokazuje podaną lokalizację w aplikacji Google Maps.
		/// </summary>
		public static async System.Threading.Tasks.Task ShowMapInGoogleMaps(string address) {
			await System.Threading.Tasks.Task.Run(() => {
				// The address is URL-encoded so that spaces, commas and ampersands cannot break
				// the query string.
				string mapUrl = "http://maps.google.com/?q=" + Network.UrlEncode(address);
				
				Android.Content.Intent mapIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(mapUrl));
				mapIntent.SetFlags(Android.Content.ActivityFlags.NewTask);
				// Pinning the class name sends the intent only to the Google Maps activity. If
				// that activity is absent, the same URL opens in a browser. The URL is already
				// complete, so it is passed with completeUrl false.
				mapIntent.SetClassName("com.google.android.apps.maps", "com.google.android.maps.MapsActivity");
				try {
					Android.App.Application.Context.StartActivity(mapIntent);
				} catch (Android.Content.ActivityNotFoundException eActivityNotFound) {
					// zewnętrzna przeglądarka
					Network.OpenUrl(mapUrl, false);
				}
			});
		}

		/// <summary>
		/// Pokazuje podany adres w aplikacji Here Maps.
		/// </summary>
		public static async System.Threading.Tasks.Task ShowMapInHereMaps(string address) {
			Location.Coordinate coordinate = await Location.Geocode(address);
			if (coordinate != null) {
				await ShowMapInHereMaps(coordinate);
			} else {
				await UI.MessageDialog.Show(Localization.GetString("Navigation.CouldNotGeocodeAddress"));
			}
		}

		/// <summary>
		/// Pokazuje podaną lokalizacje w aplikacji Here Maps.
		/// </summary>
		public static async System.Threading.Tasks.Task ShowMapInHereMaps(Location.Coordinate coordinate) {
			await System.Threading.Tasks.Task.Run(() => {
				return;
			});
		}

		/// <summary>
		/// Prowadzi nawigację do podanego adresu za pomocą aplikacji Google Maps.
		/// </summary>
		public static async System.Threading.Tasks.Task NavigateWithGoogleMaps(string address) {
			// spróbuj zlokalizować użytkownika
			Location.Coordinate fromCoordinate = await Location.Locate(10);
			// A route needs an explicit start point. If the current position is unknown, only a
			// message is shown.
			if (fromCoordinate != null) {
				await NavigateWithGoogleMaps(fromCoordinate, address);
			} else {
				await UI.MessageDialog.Show(Localization.GetString("Navigation.CouldNotDetermineCurrentLocation"));
			}
		}

		/// <summary>
		/// Prowadzi nawigację do podanej lokalizacji za pomocą aplikacji Google Maps.
		/// </summary>
		public static async System.Threading.Tasks.Task NavigateWithGoogleMaps(Location.Coordinate coordinate) {
			// spróbuj zlokalizować użytkownika
			Location.Coordinate fromCoordinate = await Location.Locate(10);
			if (fromCoordinate != null) {
				await NavigateWithGoogleMaps(fromCoordinate, coordinate);
			} else {
				await UI.MessageDialog.Show(Localization.GetString("Navigation.CouldNotDetermineCurrentLocation"));
			}
		}

		/// <summary>
		/// Prowadzi nawigację do podanej lokalizacji za pomocą aplikacji Google Maps.
		/// </summary>
		public static async System.Threading.Tasks.Task NavigateWithGoogleMaps(Location.Coordinate fromCoordinate, Location.Coordinate toCoordinate) {
			await System.Threading.Tasks.Task.Run(() => {
				// Both ends are formatted with five decimals and a '.' separator whatever the
				// culture, for example 52.2296756 gives "52.22968".
				string mapUrl = "http://maps.google.com/?saddr=" + LatLonToString(fromCoordinate.Latitude) + "," + LatLonToString(fromCoordinate.Longitude) + "&daddr=" + LatLonToString(toCoordinate.Latitude) + "," + LatLonToString(toCoordinate.Longitude);

				Android.Content.Intent mapIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(mapUrl));
				mapIntent.SetFlags(Android.Content.ActivityFlags.NewTask);
				mapIntent.SetClassName("com.google.android.apps.maps", "com.google.android.maps.MapsActivity");
				try {
					Android.App.Application.Context.StartActivity(mapIntent);
				} catch (Android.Content.ActivityNotFoundException eActivityNotFound) {
					// zewnętrzna przeglądarka
					Network.OpenUrl(mapUrl, false);
				}
			});
		}

		/// <summary>
		/// Prowadzi nawigację do podanego adresu za pomocą aplikacji Google Maps.
		/// </summary>
		public static async System.Threading.Tasks.Task NavigateWithGoogleMaps(Location.Coordinate fromCoordinate, string address) {
			await System.Threading.Tasks.Task.Run(() => {
				// Only the destination is an address here, so it is encoded; the start stays
				// numeric.
				string mapUrl = "http://maps.google.com/?saddr=" + LatLonToString(fromCoordinate.Latitude) + "," + LatLonToString(fromCoordinate.Longitude) + "&daddr=" + Network.UrlEncode(address);

				Android.Content.Intent mapIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(mapUrl));
				mapIntent.SetFlags(Android.Content.ActivityFlags.NewTask);
				mapIntent.SetClassName("com.google.android.apps.maps", "com.google.android.maps.MapsActivity");
				try {
					Android.App.Application.Context.StartActivity(mapIntent);
				} catch (Android.Content.ActivityNotFoundException eActivityNotFound) {
					// zewnętrzna przeglądarka
					Network.OpenUrl(mapUrl, false);
				}
			});
		}

		/// <summary>
		/// Zamienia podaną szerokość/długość geograficzną w łańcuch znaków do wykorzystania w Google Maps.
		/// </summary>
		private static string LatLonToString(double latLon) {
			// The number is formatted in the current culture, then that culture's decimal
			// separator is replaced with '.'. For example, under pl-PL "52,22968" becomes
			// "52.22968". The format has no grouping, so only the decimal separator needs
			// replacing.
			return string.Format("{0:0.00000}", latLon).Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
		}

		/// <summary>
		/// Zamienia podaną szerokość/długość geograficzną w łańcuch znaków do wykorzystania w Google Maps.
		/// </summary>
		private static string LatLonToString7(double latLon) {
			// Same rule with seven decimals, for example 52.2296756 stays "52.2296756".
			return string.Format("{0:0.0000000}", latLon).Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
		}
	}
}
