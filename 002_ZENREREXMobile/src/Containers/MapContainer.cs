/*
 * Shows one address on a Google map. The view builds a MapView whose map arrives later through
 * OnMapReady, which also asks for location permission, while opening the screen starts geocoding
 * the address. The geocode continuation waits on a pool thread until the screen is open and the
 * map is set, then adds a marker and centres the camera on the UI thread. Failures are reported
 * and geocoding is retried, up to three attempts in total.
 */
#region using

using System;
using System.Text;

using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Support.V4.App;
using Android.Runtime;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Support.V4.Content;
using ZENREREX.Core;
using Android.Support.V4.Graphics.Drawable;
using ZENREREX.Core.UI;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Microsoft.AppCenter.Crashes;

#endregion

namespace ZENREREX.Mobile.Containers
{
    public class MapContainer : Container, IOnMapReadyCallback
    {
        /// <summary>
        /// Geocoded by its address string; its ContactOrContactPerson becomes the marker title.
        /// </summary>
        private Address address;
        private MapView mapView;
        /// <summary>
        /// Stays null until OnMapReady runs; LocateAddress polls it before placing the marker.
        /// </summary>
        private GoogleMap map;

        public MapContainer(Address address)
        {
            this.address = address;
            Title = Localization.GetString("Map");
        }

        public Address Address { get { return address; } }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The map layout is added to clientView, not to child, and child is what the fragment
            // returns as its view.
            var child = (ViewGroup)base.OnCreateView(inflater, container, savedInstanceState);

            var linearLayout = new LinearLayout(Activity);
            linearLayout.Orientation = Android.Widget.Orientation.Vertical;
            var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            linearLayout.LayoutParameters = layoutParams;

            // If Play Services is missing, the error is tracked and mapView stays null, so
            // LocateAddress returns instead of waiting for a map that never comes.
            try
            {
                MapsInitializer.Initialize(Activity);

                var googleMapOptions = new GoogleMapOptions();
                googleMapOptions.InvokeMapType(GoogleMap.MapTypeNormal);
                googleMapOptions.InvokeZoomControlsEnabled(true);
                googleMapOptions.InvokeZoomGesturesEnabled(true);
                googleMapOptions.InvokeRotateGesturesEnabled(true);
                googleMapOptions.InvokeTiltGesturesEnabled(true);

                mapView = new MapView(Activity, googleMapOptions);
                // MapView needs its lifecycle calls forwarded, starting with OnCreate and the
                // saved state, before it can deliver a map.
                mapView.OnCreate(savedInstanceState);
                mapView.GetMapAsync(this);
                linearLayout.AddView(mapView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            }
            catch (Android.Gms.Common.GooglePlayServicesNotAvailableException ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            clientView.AddView(linearLayout);

            return child;
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            HasOptionsMenu = false;
        }

        /// <summary>
        /// If the status is not yet Granted, the user is asked once; the blue location dot is
        /// turned on only when the permission ends up granted.
        /// </summary>
        public async void OnMapReady(GoogleMap googleMap)
        {
            map = googleMap;

            var locationPermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if (locationPermissionStatus != PermissionStatus.Granted)
            {
                var request = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                locationPermissionStatus = request[Permission.Location];
            }

            if (locationPermissionStatus == PermissionStatus.Granted)
                map.MyLocationEnabled = true;
        }

        public override void WillBeOpened()
        {
            base.WillBeOpened();
            LocateAddress();
        }

        private void LocateAddress()
        {
            LocateAddress(0);
        }

        private void LocateAddress(int retry)
        {
            // retry counts earlier failures: calls with 0, 1 and 2 geocode, and 3 stops, so there
            // are three attempts at most.
            if (retry >= 3)
                return;

            Location.Geocode(address.GetAddressString()).ContinueWith(t =>
            {
                // A cancelled geocode ends quietly, with no error tracked and no retry.
                if (t.IsCanceled == true)
                    return;

                try
                {
                    // Reading Result on a faulted task throws, which sends a failed geocode into
                    // the catch and the retry.
                    var latLng = new LatLng(t.Result.Latitude, t.Result.Longitude);

                    // Runs on the continuation's thread-pool thread, so it can wait for OnMapReady
                    // to set the map without blocking the UI; when the opened screen has no map
                    // view, there is no map to wait for.
                    while (!opened)
                        System.Threading.Thread.Sleep(100);
                    if (mapView == null)
                        return;

                    while (map == null)
                        System.Threading.Thread.Sleep(100);

                    App.RunOnUIThread(() =>
                    {
                        var markerOptions = new MarkerOptions();
                        markerOptions.SetPosition(latLng);
                        markerOptions.Draggable(false);
                        markerOptions.SetTitle(address.ContactOrContactPerson.ToString());

                        map.AddMarker(markerOptions);
                        // Zoom level 15 shows the marker at about street scale.
                        map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(latLng, 15));

                        // This is the only resume call this class forwards to the MapView.
                        mapView.OnResume();
                    });
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);

                    // Starts a new geocode from the beginning with the failure count raised by
                    // one.
                    LocateAddress(retry + 1);
                }
            });
        }
    }
}
