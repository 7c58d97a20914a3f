/*
 * Common base for users and user groups, holding a name and a group flag. It presents itself as a
 * user-or-group participant to appointments and projects. Display requests go to any handler of
 * the static ShowUserOrGroup event.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace ZENREREX.Mobile
{
	public class UserBase: ObjectWithImageBase, IAppointmentParticipant, IProjectParticipant
	{
		[IgnoreDifference] public bool? IsUserGroup { get; set; }
		public string Name { get; set; }

		[IgnoreDataMember] AppointmentParticipantTypes IAppointmentParticipant.Type {
			get { return AppointmentParticipantTypes.UserOrGroup; }
		}

		/// <summary>
		/// A null Guid is reported to appointments and projects as Guid.Empty.
		/// </summary>
		[IgnoreDataMember] Guid IAppointmentParticipant.Guid {
			get { return Guid ?? System.Guid.Empty; }
		}

		[IgnoreDataMember] ProjectParticipantTypes IProjectParticipant.Type {
			get { return ProjectParticipantTypes.UserOrGroup; }
		}

		[IgnoreDataMember] Guid IProjectParticipant.Guid {
			get { return Guid ?? System.Guid.Empty; }
		}

		public delegate Task ShowUserOrGroupEventHandler (UserBase userOrGroup, IElement showForElement);
		public static event ShowUserOrGroupEventHandler ShowUserOrGroup;

		public async Task Show ()
		{
			await Show (null);
		}

		public async Task Show (IElement showForElement)
		{
			// With no subscriber nothing happens; Show() passes a null element.
			if (ShowUserOrGroup != null)
				await ShowUserOrGroup (this, showForElement);
		}

		public override string ToString ()
		{
			return ZENREREX.Core.Text.Trim (Name);
		}
	}
}
