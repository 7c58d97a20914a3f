/*
 * Shows an appointment as a list row whose background colour reflects its timing and state. The
 * row also supplies context options that vary with the hosting list, and supports deletion when
 * the feature and the appointment both allow it.
 */
using System;
using System.Threading.Tasks;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile.Elements
{
	public class AppointmentElement : ObjectBaseElement, IElementWithOptions, IDeletableElement
	{
		private Boolean changeBackgroundColor = true;

		public AppointmentElement(AppointmentBase appointment)
			: base(appointment)
		{
			// When the appointment feature is switched off, the row still shows but does not
			// respond to taps.
			if (!Features.ShowAppointments)
			{
				this.Clickable = false;
			}
		}

		public AppointmentBase Appointment
		{
			get
			{
				return (this.ObjectBase as AppointmentBase);
			}
			set
			{
				this.ObjectBase = value;
			}
		}

		public Boolean ChangeBackgroundColor
		{
			get
			{
				return this.changeBackgroundColor;
			}
			set
			{
				this.changeBackgroundColor = value;
			}
		}

		public override void BeforePopulate()
		{
			AppointmentBase appointment = this.Appointment;

			// An appointment without a start is treated as DateTime.MinValue, so it falls into the
			// past branch and is coloured red.
			DateTime start = (appointment.Start ?? DateTime.MinValue);

			if (this.changeBackgroundColor)
			{
				// Past appointments without a start time (date only) turn blue if they fall on
				// today and red otherwise. Past appointments with a time are red. For example,
				// with the time now 10:00, an all-day entry for today is blue and a 09:00 entry is
				// red.
				if (start < DateTime.Now)
				{
					if (!appointment.HasStartTime)
					{
						if (start.Date == DateTime.Now.Date)
						{
							this.BackgroundColor = Global.ColorBlue;
						}
						else
						{
							this.BackgroundColor = Global.ColorRed;
						}
					}
					else
					{
						this.BackgroundColor = Global.ColorRed;
					}
				}
				else if (start.Date == DateTime.Now.Date)
				{
					this.BackgroundColor = Global.ColorBlue;
				}
				else
				{
					this.BackgroundColor = Element.ColorBackground;
				}
				// A cancelled state overrides whatever timing colour was chosen above.
				if (appointment.State.HasValue)
				{
					if (appointment.State.Value == AppointmentParticipantStates.Cancelled)
					{
						this.BackgroundColor = Global.ColorMagenta;
					}
				}
			}
			else
			{
				this.BackgroundColor = Element.ColorBackground;
			}

			this.Image = appointment.Image;
			this.Text = appointment.TextForElement;
			this.RightText = "";

			base.BeforePopulate();
		}

		protected override string TextForFiltering
		{
			get
			{
				return this.Appointment.TextForElement;
			}
		}

		public override async System.Threading.Tasks.Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);

			if (e.Handled)
			{
				return;
			}

			e.Handled = true;

			await this.Appointment.Show(this);
		}

		/// <summary>
		/// Only the last argument differs. It is false when the row sits in an appointments list
		/// belonging to another single user, not a group and not the current user, and also false
		/// for any list that is neither the overview nor an appointments list.
		/// </summary>
		OptionsMenu.Options IElementWithOptions.Options
		{
			get
			{
				if (this.ElementList is Lists.OverviewList)
				{
					return this.Appointment.GetOptions(null, false, true, true);
				}
				else if (this.ElementList is Lists.AppointmentsList)
				{
					var userOrGroup = ((Lists.AppointmentsList)(this.ElementList)).UserOrGroup;
					if (userOrGroup != null && !(userOrGroup is UserGroup) && userOrGroup.Guid != Client.User.Guid)
					{
						return this.Appointment.GetOptions(null, false, true, false);
					}
					return this.Appointment.GetOptions(null, false, true, true);
				}
				else
				{
					return this.Appointment.GetOptions(null, false, true, false);
				}
			}
		}

		public Boolean CanDelete
		{
			get
			{
				if (!Features.DeleteAppointments)
				{
					return false;
				}
				// Deletion is allowed only when the feature is on and the appointment explicitly
				// allows it. An unknown value counts as false.
				return this.Appointment.CanDelete.GetValueOrDefault();
			}
		}

		public async Task<Boolean> Delete()
		{
			var success = await this.Appointment.Delete();

			return success;
		}
	}
}
