/*
 * Shows an appointments resource as a row with its image and name. The row is never clickable, and
 * it adds no click action beyond the base handler.
 */
using System;
using System.Threading.Tasks;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile.Elements
{
	public class AppointmentsResourceElement : ObjectBaseElement
	{
		public AppointmentsResourceElement(AppointmentsResource resource)
			: base(resource)
		{
			// Resource rows are display-only, whatever features are enabled.
			this.Clickable = false;
		}

		public AppointmentsResource Resource
		{
			get
			{
				return (this.ObjectBase as AppointmentsResource);
			}
			set
			{
				this.ObjectBase = value;
			}
		}

		public override void BeforePopulate()
		{
			var appointmentsResource = this.Resource;

			this.Image = appointmentsResource.Image;
			this.Text = appointmentsResource.Name;

			base.BeforePopulate();
		}

		/// <summary>
		/// Only the base handler does any work here, and this element performs no action of its
		/// own.
		/// </summary>
		public override async System.Threading.Tasks.Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);

			if (e.Handled)
			{
				return;
			}
		}
	}
}
