using System;

using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

using ZENREREX.Core.UI;

namespace ZENREREX.Core {

	/// <summary>
	/// Facts about the device and its soft keyboard.
	/// </summary>
	public static class Device {

		/// <summary>
		/// The screen as it is held now.
		/// </summary>
		public static class Screen {
			public static Width WidthInCurrentOrientation {
				get { return(Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels); }
			}

			public static Height HeightInCurrentOrientation {
				get { return(Android.App.Application.Context.Resources.DisplayMetrics.HeightPixels); }
			}
		}

		/// <summary>
		/// True for large and extra large screens.
		/// </summary>
		public static bool IsTablet {
			get { return((Android.App.Application.Context.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask) >= ScreenLayout.SizeLarge); }
		}

		public static bool IsLandscape {
			get { return(Android.App.Application.Context.Resources.Configuration.Orientation == Orientation.Landscape); }
		}

		/// <summary>
		/// The Android id of the device.
		/// </summary>
		public static string Id {
			get { return(Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId)); }
		}

		/// <summary>
		/// Height of the action bar from the current theme's actionBarSize; 56 dp when the theme
		/// gives none.
		/// </summary>
		public static Height ActionBarHeight {
			get {
				Context context = (Context)App.CurrentActivity ?? Android.App.Application.Context;
				TypedValue typedValue = new TypedValue();
				if (context.Theme != null && context.Theme.ResolveAttribute(Android.Resource.Attribute.ActionBarSize, typedValue, true)) {
					int height = TypedValue.ComplexToDimensionPixelSize(typedValue.Data, context.Resources.DisplayMetrics);
					if (height > 0) return(height);
				}
				return(Graphics.DipToPixels(56));
			}
		}

		/// <summary>
		/// Height of the title bar (the toolbar), which is the action bar height.
		/// </summary>
		public static Height TitleBarHeight {
			get { return(ActionBarHeight); }
		}

		public static void ShowKeyboard(View view) {
			if (view == null) return;
			InputMethodManager inputMethodManager = (InputMethodManager)Android.App.Application.Context.GetSystemService(Context.InputMethodService);
			inputMethodManager.ShowSoftInput(view, ShowFlags.Implicit);
		}

		public static void HideKeyboard(View view) {
			if (view == null) return;
			InputMethodManager inputMethodManager = (InputMethodManager)Android.App.Application.Context.GetSystemService(Context.InputMethodService);
			inputMethodManager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
		}
	}
}
