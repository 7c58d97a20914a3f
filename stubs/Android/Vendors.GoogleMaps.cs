// Stand-in for Google Play services maps (Android.Gms.Maps, Android.Gms.Maps.Model, Android.Gms.Common): a map view that keeps its options, camera and markers and draws no map.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Android.Widget;

namespace Android.Gms.Common
{
	/// <summary>Thrown where Play services are missing; here they are always present.</summary>
	public class GooglePlayServicesNotAvailableException : Java.Lang.Exception
	{
	}
}

namespace Android.Gms.Maps
{
	public interface IOnMapReadyCallback : IJavaObject
	{
		void OnMapReady(GoogleMap googleMap);
	}

	public static class MapsInitializer
	{
		public static void Initialize(Context context) { }
	}

	public sealed class GoogleMapOptions : Java.Lang.Object
	{
		// host side: the options set
		public int MapType { get; private set; } = GoogleMap.MapTypeNormal;
		public bool ZoomControlsEnabled { get; private set; }
		public bool ZoomGesturesEnabled { get; private set; }
		public bool RotateGesturesEnabled { get; private set; }
		public bool TiltGesturesEnabled { get; private set; }

		public GoogleMapOptions InvokeMapType(int mapType) { MapType = mapType; return this; }
		public GoogleMapOptions InvokeZoomControlsEnabled(bool enabled) { ZoomControlsEnabled = enabled; return this; }
		public GoogleMapOptions InvokeZoomGesturesEnabled(bool enabled) { ZoomGesturesEnabled = enabled; return this; }
		public GoogleMapOptions InvokeRotateGesturesEnabled(bool enabled) { RotateGesturesEnabled = enabled; return this; }
		public GoogleMapOptions InvokeTiltGesturesEnabled(bool enabled) { TiltGesturesEnabled = enabled; return this; }
	}

	/// <summary>The map: keeps where the camera looks and the markers placed on it.</summary>
	public sealed class GoogleMap : Java.Lang.Object
	{
		public const int MapTypeNormal = 1;

		internal GoogleMap(GoogleMapOptions options) { Options = options ?? new GoogleMapOptions(); }

		/// <summary>
		/// Setting it never checks the location permission, while the real map throws
		/// SecurityException when that permission is missing.
		/// </summary>
		public bool MyLocationEnabled { get; set; }

		public Marker AddMarker(MarkerOptions options)
		{
			var marker = new Marker(options.Position, options.Title, options.IsDraggable);
			markers.Add(marker);
			return marker;
		}

		public void MoveCamera(CameraUpdate update)
		{
			CameraTarget = update.Target;
			// The zoom is kept as given, where the real map clamps it to its minimum and maximum
			// levels.
			CameraZoom = update.Zoom;
		}

		// host side (not Maps API)
		readonly List<Marker> markers = new List<Marker>();
		public IList<Marker> Markers { get { return markers.AsReadOnly(); } }
		public GoogleMapOptions Options { get; private set; }
		public LatLng CameraTarget { get; private set; }
		public float CameraZoom { get; private set; }
	}

	public sealed class CameraUpdate : Java.Lang.Object
	{
		internal CameraUpdate(LatLng target, float zoom) { Target = target; Zoom = zoom; }
		internal LatLng Target { get; private set; }
		internal float Zoom { get; private set; }
	}

	public static class CameraUpdateFactory
	{
		public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) { return new CameraUpdate(latLng, zoom); }
	}

	/// <summary>Hands its map to the callback on the main thread once it has been created.</summary>
	public class MapView : FrameLayout
	{
		readonly GoogleMap map;
		bool created;

		public MapView(Context context, GoogleMapOptions options) : base(context) { map = new GoogleMap(options); }

		public void OnCreate(Bundle savedInstanceState) { created = true; }
		public void OnResume() { Resumed = true; }

		public void GetMapAsync(IOnMapReadyCallback callback)
		{
			Post(() =>
			{
				// A view not yet created when the posted action runs drops the callback for good,
				// while the real view calls it once the map is ready.
				if (created && Handle != IntPtr.Zero)
					callback.OnMapReady(map);
			});
		}

		// host side (not Maps API)
		public bool Resumed { get; private set; }
		public GoogleMap Map { get { return map; } }
	}
}

namespace Android.Gms.Maps.Model
{
	public sealed class LatLng : Java.Lang.Object
	{
		public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }

		public double Latitude { get; private set; }
		public double Longitude { get; private set; }
	}

	public sealed class MarkerOptions : Java.Lang.Object
	{
		internal LatLng Position { get; private set; }
		internal string Title { get; private set; }
		internal bool IsDraggable { get; private set; }

		public MarkerOptions SetPosition(LatLng latLng) { Position = latLng; return this; }
		public MarkerOptions SetTitle(string title) { Title = title; return this; }
		public MarkerOptions Draggable(bool draggable) { IsDraggable = draggable; return this; }
	}

	public sealed class Marker : Java.Lang.Object
	{
		internal Marker(LatLng position, string title, bool draggable) { Position = position; Title = title; Draggable = draggable; }

		// host side: what the marker shows
		public LatLng Position { get; private set; }
		public string Title { get; private set; }
		public bool Draggable { get; private set; }
	}
}
