using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.Content;
using Android.Locations;

namespace ZENREREX.Core {

	/// <summary>
	/// Finds places: an address on the map, and where the device is.
	/// </summary>
	public static class Location {

		/// <summary>
		/// A point on the earth in degrees.
		/// </summary>
		public class Coordinate {
			public Coordinate(double latitude, double longitude) {
				Latitude = latitude;
				Longitude = longitude;
			}

			public double Latitude { get; private set; }
			public double Longitude { get; private set; }
		}

		/// <summary>
		/// Looks up the address with the platform geocoder. Returns null when it finds nothing or
		/// is not available.
		/// </summary>
		public static async Task<Coordinate> Geocode(string address) {
			if (Text.Trim(address).Length == 0 || !Geocoder.IsPresent) return(null);
			try {
				Geocoder geocoder = new Geocoder(Android.App.Application.Context);
				IList<Address> addresses = await geocoder.GetFromLocationNameAsync(address, 1);
				if (addresses != null && addresses.Count > 0) {
					return(new Coordinate(addresses[0].Latitude, addresses[0].Longitude));
				}
			} catch (Java.IO.IOException) {
			}
			return(null);
		}

		/// <summary>
		/// Gives the newest position any enabled location provider knows, waiting up to the given
		/// number of seconds for one to appear. Returns null when there is none by then.
		/// </summary>
		public static async Task<Coordinate> Locate(int timeoutSeconds) {
			LocationManager locationManager = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);
			DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
			while (true) {
				Android.Locations.Location best = null;
				try {
					foreach (string provider in locationManager.GetProviders(true)) {
						Android.Locations.Location location = locationManager.GetLastKnownLocation(provider);
						if (location != null && (best == null || location.Time > best.Time)) best = location;
					}
				} catch (Java.Lang.SecurityException) {
					// no permission to read the position
					return(null);
				}
				if (best != null) return(new Coordinate(best.Latitude, best.Longitude));
				if (DateTime.Now >= end) return(null);
				await Task.Delay(500);
			}
		}
	}
}
