/*
 * A Switch that can be built from App.CurrentActivity and exposes its checked state as Value.
 */
using Android.Content;

namespace ZENREREX.Core.UI
{
	public class SwitchView : Android.Widget.Switch
	{
		public SwitchView () : this (App.CurrentActivity) { }
		public SwitchView (Context context) : base (context)
		{
		}

		public bool Value {
			get { return Checked; }
			set { Checked = value; }
		}
	}
}
