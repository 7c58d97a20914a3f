/*
 * Adds a Show extension that hands a zip entry to Global.ShowISavable for display.
 */
using System;
using System.IO.Compression;

using Android.Views;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;


namespace ZENREREX.Mobile
{
	public static class ZipEntry_Extensions
	{
		public static async System.Threading.Tasks.Task Show (this ZipEntry zipEntry)
		{
			await Global.ShowISavable (zipEntry);
		}
	}
}
