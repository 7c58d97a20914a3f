/*
 * Event data for a click, with a Handled flag that handlers can set.
 */
using System;

namespace ZENREREX.Core.UI
{
	public class ClickedEventArgs : EventArgs
	{
		private bool handled;

		public bool Handled
		{
			get
			{
				return handled;
			}
			set
			{
				handled = value;
			}
		}
	}
}
