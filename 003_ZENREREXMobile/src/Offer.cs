/*
 * Models offers. OfferBase carries the shared fields and presents itself to reminders,
 * appointments, tasks and projects through explicit interface members that report the Offer kind
 * and its Guid, or Guid.Empty when unset. Show, Edit and New do no work themselves but raise
 * static handlers, so nothing happens unless UI code has registered one. Deleting a single offer
 * wraps it in an Offers list, whose Delete asks the user to confirm, sends one server delete
 * request for all Guids and, on success, raises a removal refresh for each offer.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ZENREREX.Mobile.Server;
using Core = ZENREREX.Core;

namespace ZENREREX.Mobile
{
    public class Offer : OfferBase
	{
		[Association]
		public ContactForList ContactOrContactPerson { get; set; }
		[Association]
		public UserBase AssignedTo { get; set; }
		public bool? Closed { get; set; }
		public string Notes { get; set; }
		
		public void LinkSubEntries()
		{
		}
		
		public delegate Task NewOfferEventHandler(ContactBase contactOrContactPerson);
		/// <summary>
		/// A plain static delegate field rather than an event, so assigning it replaces any earlier
		/// handler and other code may invoke it directly.
		/// </summary>
		public static NewOfferEventHandler NewOffer;
		
		/// <summary>
		/// Starts a new offer with no contact or contact person given.
		/// </summary>
		public static async Task New()
		{
			await New(null);
		}
		
		public static async Task New(ContactBase contactOrContactPerson)
		{
			if (NewOffer != null) await NewOffer(contactOrContactPerson);
		}
	}

	public class OfferBase : ObjectWithImageBase, IReminderLinkedObject, IAppointmentLinkedObject, ITaskLinkedObject, IProjectLinkedObject
	{
		public string OfferNo { get; set; }
		public string Description { get; set; }
		public DateTime? Date { get; set; }
		public DateTime? ValidThrough { get; set; }
		[IgnoreDifference]
		public bool? CanModify { get; set; }
		[IgnoreDifference]
		public bool? CanDelete { get; set; }

		[IgnoreDataMember]
		ReminderLinkedObjectTypes IReminderLinkedObject.Type { get { return ReminderLinkedObjectTypes.Offer; } }
		[IgnoreDataMember]
		Guid IReminderLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

		[IgnoreDataMember]
		AppointmentLinkedObjectTypes IAppointmentLinkedObject.Type { get { return AppointmentLinkedObjectTypes.Offer; } }
		[IgnoreDataMember]
		Guid IAppointmentLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

		[IgnoreDataMember]
		TaskLinkedObjectTypes ITaskLinkedObject.Type { get { return TaskLinkedObjectTypes.Offer; } }
		[IgnoreDataMember]
		Guid ITaskLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

		[IgnoreDataMember]
		ProjectLinkedObjectTypes IProjectLinkedObject.Type { get { return ProjectLinkedObjectTypes.Offer; } }
		[IgnoreDataMember]
		Guid IProjectLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }
		
		#region Show

		public delegate Task ShowOfferEventHandler(OfferBase offer, Core.UI.IElement showForElement);
		public static event ShowOfferEventHandler ShowOffer;

		public async Task Show()
		{
			await Show(null);
		}
		
		public async Task Show(Core.UI.IElement showForElement)
		{
			// With several subscribers every handler runs, but only the Task returned by the last
			// one is awaited.
			if (ShowOffer != null) await ShowOffer(this, showForElement);
		}
		
		#endregion
		
		#region Edit

		public delegate Task EditOfferEventHandler(OfferBase offer);
		public static event EditOfferEventHandler EditOffer;

		public async Task Edit()
		{
			if (EditOffer != null) await EditOffer(this);
		}
		
		#endregion
		
		#region Delete

		/// <summary>
		/// Reuses the list path, so single and bulk deletes share one confirmation and request
		/// flow.
		/// </summary>
		public async Task<bool> Delete()
		{
			Offers offers = new Offers();
			offers.Add(this);

			return await offers.Delete();
		}

		#endregion
		
		public override string ToString()
		{
			// For OfferNo " A-7 " and Description "Roof", trimming gives "A-7: Roof"; a blank
			// number yields only the description.
			string offerNo = Core.Text.Trim(OfferNo);
			string description = Core.Text.Trim(Description);

			if (offerNo.Length > 0)
			{
				if (description.Length > 0) return offerNo + ": " + description;
				else return offerNo;
			}
			else return description;
		}
	}

	public class OfferForList : OfferBase
	{
	}
	
	public class Offers : List<OfferBase>
	{
        public async Task<bool> Delete()
		{
			// An empty list returns false without showing any dialog.
			if (this.Count == 0) return false;
			
			List<Guid> guids = new List<Guid>();
			foreach (OfferBase offer in this)
			{
				// Offers without a Guid are left out of the request, yet they still count for the
				// singular or plural wording below.
				if (offer.Guid != null) guids.Add(offer.Guid.Value);
			}
			
			bool doDelete;
			
			string title;
			string message;

			if (this.Count == 1)
			{
				title = Core.Localization.GetString((System.Reflection.Assembly)null, "DeleteOffer");
				message = Core.Localization.GetString((System.Reflection.Assembly)null, "ConfirmDeleteOffer");
			}
			else
			{
				title = Core.Localization.GetString((System.Reflection.Assembly)null, "DeleteOffers");
				message = Core.Localization.GetString((System.Reflection.Assembly)null, "ConfirmDeleteOffers");
			}
			
			if (await Core.UI.MessageDialog.Show(title, message, Core.UI.MessageDialog.DialogButtons.YesNo) == Core.UI.MessageDialog.DialogResult.Yes) doDelete = true;
			else doDelete = false;
			
			if (doDelete)
			{
				OffersActionsResponse response = await Client.PostOrGetAsync<OffersActionsResponse>(new OffersActionsRequest
					{
						Kind = OffersActionsRequestKinds.Delete,
						Guids = guids
					});
			
				// The refresh runs only after the server reports success; a declined dialog or a
				// failed response returns false and raises nothing.
				if (response.Ok)
				{
					foreach (OfferBase offer in this)
					{
						if (offer.Guid != null) await Refreshs.InvokeRemoveOffer(offer.Guid.Value);
					}
					
					return true;
				}
				else return false;
			}
			else return false;
		}
	}
}
