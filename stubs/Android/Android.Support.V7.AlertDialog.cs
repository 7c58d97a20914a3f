// Stand-in for the support library's AlertDialog (Android.Support.V7.App): the platform dialog of the stand-in under the support namespace.
using System;
using Android.Content;

namespace Android.Support.V7.App
{
	public class AlertDialog : Android.App.AlertDialog
	{
		protected AlertDialog(Context context) : base(context) { }

		public new class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;

			public Builder(Context context) { dialog = new AlertDialog(context); }

			public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
			/// <summary>
			/// The icon is ignored in this stub, unlike Android's builder, which sets it on the
			/// dialog.
			/// </summary>
			public Builder SetIcon(int iconId) { return this; }
			public Builder SetMessage(string message) { dialog.SetMessage(message); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton((int)DialogButtonType.Negative, text, handler); return this; }
			public AlertDialog Create() { return dialog; }
		}
	}
}
