/*
 * Models orders, where the Inbound flag decides whether the delete dialog speaks of invoices,
 * orders or both. OrderBase holds the number, dates and due dates and links itself to reminders,
 * appointments, tasks and projects through explicit interface members reporting the Order kind and
 * its Guid or Guid.Empty. Show, Edit and New only raise static handlers and do nothing without
 * one. Deleting one order wraps it in an Orders list, whose Delete scans the orders, picks the
 * wording, confirms with the user, posts a single delete request and refreshes each removed order
 * on success.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ZENREREX.Mobile.Server;
using Core = ZENREREX.Core;

namespace ZENREREX.Mobile
{
    public class Order : OrderBase
	{
		[Association]
		public ContactForList ContactOrContactPerson { get; set; }
		[Association]
		public UserBase AssignedTo { get; set; }
		public bool? Closed { get; set; }
		public string Notes { get; set; }

		private List<OrderPayment> Payments { get; set; }
		
		public void LinkSubEntries()
		{
		}
		
		public delegate Task NewOrderEventHandler(ContactBase contactOrContactPerson);
		/// <summary>
		/// A public static field, not an event, so a new assignment replaces the old handler and
		/// outside code can invoke it.
		/// </summary>
		public static NewOrderEventHandler NewOrder;
		
		public static async Task New()
		{
			await New(null);
		}
		
		public static async Task New(ContactBase contactOrContactPerson)
		{
			if (NewOrder != null) await NewOrder(contactOrContactPerson);
		}
	}

	public class OrderBase : ObjectWithImageBase, IReminderLinkedObject, IAppointmentLinkedObject, ITaskLinkedObject, IProjectLinkedObject
	{
		public bool? Inbound { get; set; }
		public string OrderNo { get; set; }
		public string Description { get; set; }
		public DateTime? Date { get; set; }
		public DateTime? InvoiceDue { get; set; }
		public DateTime? Reminder1Due { get; set; }
		public DateTime? Reminder2Due { get; set; }
		public DateTime? Reminder3Due { get; set; }
		[IgnoreDifference]
		public bool? CanModify { get; set; }
		[IgnoreDifference]
		public bool? CanDelete { get; set; }

		[IgnoreDataMember]
		ReminderLinkedObjectTypes IReminderLinkedObject.Type { get { return ReminderLinkedObjectTypes.Order; } }
		[IgnoreDataMember]
		Guid IReminderLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

		[IgnoreDataMember]
		AppointmentLinkedObjectTypes IAppointmentLinkedObject.Type { get { return AppointmentLinkedObjectTypes.Order; } }
		[IgnoreDataMember]
		Guid IAppointmentLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

		[IgnoreDataMember]
		TaskLinkedObjectTypes ITaskLinkedObject.Type { get { return TaskLinkedObjectTypes.Order; } }
		[IgnoreDataMember]
		Guid ITaskLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }

		[IgnoreDataMember]
		ProjectLinkedObjectTypes IProjectLinkedObject.Type { get { return ProjectLinkedObjectTypes.Order; } }
		[IgnoreDataMember]
		Guid IProjectLinkedObject.Guid { get { return Guid ?? System.Guid.Empty; } }
		
		#region Show

		public delegate Task ShowOrderEventHandler(OrderBase order, Core.UI.IElement showForElement);
		public static event ShowOrderEventHandler ShowOrder;

		public async Task Show()
		{
			await Show(null);
		}
		
		public async Task Show(Core.UI.IElement showForElement)
		{
			// With more than one subscriber, each handler is called but only the last returned
			// Task is awaited.
			if (ShowOrder != null) await ShowOrder(this, showForElement);
		}
		
		#endregion
		
		#region Edit

		public delegate Task EditOrderEventHandler(OrderBase order);
		public static event EditOrderEventHandler EditOrder;

		public async Task Edit()
		{
			if (EditOrder != null) await EditOrder(this);
		}
		
		#endregion
		
		#region Delete

		/// <summary>
		/// Delegates to the list so single and bulk deletes share the same confirmation and
		/// request.
		/// </summary>
		public async Task<bool> Delete()
		{
			Orders orders = new Orders();
			orders.Add(this);

			return await orders.Delete();
		}

		#endregion
		
		public override string ToString()
		{
			// For OrderNo "R-3" and Description " Parts ", this gives "R-3: Parts"; a blank number
			// yields the description alone.
			string orderNo = Core.Text.Trim(OrderNo);
			string description = Core.Text.Trim(Description);

			if (orderNo.Length > 0)
			{
				if (description.Length > 0) return orderNo + ": " + description;
				else return orderNo;
			}
			else return description;
		}
	}

	public class OrderForList : OrderBase
	{
	}

	public class Orders : List<OrderBase>
	{
        public async Task<bool> Delete()
		{
			// An empty list returns false without prompting.
			if (this.Count == 0) return false;
			
			// Both flags start true and each order clears one: Inbound true clears anyOutbound,
			// while false or null clears anyInbound. For example, one inbound order plus one with
			// null Inbound clears both, which selects the mixed orders-and-invoices wording.
			bool anyInbound = true;
			bool anyOutbound = true;
			List<Guid> guids = new List<Guid>();
			foreach (OrderBase order in this)
			{
				if (order.Inbound == true) anyOutbound = false;
				else anyInbound = false;
				// Orders lacking a Guid are not sent but still shape the wording.
				if (order.Guid != null) guids.Add(order.Guid.Value);
			}
			
			bool doDelete;
			
			string title;
			string message;

			if (this.Count == 1)
			{
				// A single order uses invoice wording only when Inbound is true; false or null
				// uses order wording.
				if (anyInbound)
				{
					title = Core.Localization.GetString((System.Reflection.Assembly)null, "DeleteInvoice");
					message = Core.Localization.GetString((System.Reflection.Assembly)null, "ConfirmDeleteInvoice");
				}
				else
				{
					title = Core.Localization.GetString((System.Reflection.Assembly)null, "DeleteOrder");
					message = Core.Localization.GetString((System.Reflection.Assembly)null, "ConfirmDeleteOrder");
				}
			}
			else
			{
				// With at least one order, at most one flag can still be true; neither being true
				// means the list mixes inbound and other orders.
				if (anyInbound)
				{
					title = Core.Localization.GetString((System.Reflection.Assembly)null, "DeleteInvoices");
					message = Core.Localization.GetString((System.Reflection.Assembly)null, "ConfirmDeleteInvoices");
				}
				else if (anyOutbound)
				{
					title = Core.Localization.GetString((System.Reflection.Assembly)null, "DeleteOrders");
					message = Core.Localization.GetString((System.Reflection.Assembly)null, "ConfirmDeleteOrders");
				}
				else
				{
					title = Core.Localization.GetString((System.Reflection.Assembly)null, "DeleteOrdersAndInvoices");
					message = Core.Localization.GetString((System.Reflection.Assembly)null, "ConfirmDeleteOrdersAndInvoices");
				}
			}
			
			if (await Core.UI.MessageDialog.Show(title, message, Core.UI.MessageDialog.DialogButtons.YesNo) == Core.UI.MessageDialog.DialogResult.Yes) doDelete = true;
			else doDelete = false;
			
			if (doDelete)
			{
				OrdersActionsResponse response = await Client.PostOrGetAsync<OrdersActionsResponse>(new OrdersActionsRequest
					{
						Kind = OrdersActionsRequestKinds.Delete,
						Guids = guids
					});
			
				// Refreshes are raised in turn, each awaited, only after the server confirms; a
				// declined dialog or failed response returns false.
				if (response.Ok)
				{
					foreach (OrderBase order in this)
					{
						if (order.Guid != null) await Refreshs.InvokeRemoveOrder(order.Guid.Value);
					}
					
					return true;
				}
				else return false;
			}
			else return false;
		}
	}
}
