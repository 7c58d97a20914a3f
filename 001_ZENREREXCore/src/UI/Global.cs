using Android.Content.Res;

namespace ZENREREX.Core.UI
{
	/// <summary>
	/// Settings of the user interface that all elements share.
	/// </summary>
	public static class Global
	{
		/// <summary>
		/// True while the system shows the night (dark) theme. Read on every access, so a switch of
		/// the theme is seen at once.
		/// </summary>
		public static bool IsDarkMode
		{
			get
			{
				var context = Android.App.Application.Context;
				if (context == null || context.Resources == null)
					return false;
				return (context.Resources.Configuration.UiMode & UiMode.NightMask) == UiMode.NightYes;
			}
		}
	}
}
