using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace ZENREREX.Core.UI
{
    public static class Graphics
    {
        /// <summary>
        /// Every converted value is divided by this, so 2f halves all results and 0 would make them
        /// overflow the int cast.
        /// </summary>
        public static float ScaleFactor = 1f; // We have this in case someone is already converting somewhere, 
        // we can lower these properties to compensate.

        static Graphics()
        {
            ScaleFactor = 1f;
        }

        /// <summary>
        /// Converts a device-independent pixel value to a pixel value.
        /// </summary>
        /// <returns>The pixels from a DIP.</returns>
        /// <param name="dip">Dip.</param>
        public static int DipToPixels(float dip)
        {
            // We need to round here before casting, otherwise 240.9dp comes back as 240px wide - it needs to be 241px.
            return (int)System.Math.Round(TypedValue.ApplyDimension(ComplexUnitType.Dip, dip, Application.Context.Resources.DisplayMetrics) / ScaleFactor, 0);
        }

        /// <summary>
        /// Converts a scalable-independent pixel value to a pixel value.
        /// </summary>
        /// <returns>The pixels from an SP.</returns>
        /// <param name="sp">Sp.</param> 
        public static int SpToPixels(float sp)
        {
            // We need to round here before casting, otherwise 240.9sp comes back as 240px wide - it needs to be 241px.
            return (int)System.Math.Round(TypedValue.ApplyDimension(ComplexUnitType.Sp, sp, Application.Context.Resources.DisplayMetrics) / ScaleFactor, 0);
        }
    }
}
