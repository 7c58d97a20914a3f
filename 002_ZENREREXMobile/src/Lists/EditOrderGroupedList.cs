/*
 * Builds an editable form for one order, with order number, description, assignee and notes, and
 * posts the user's changes to the server. GetElements loads the order by the given order's Guid
 * or, for a new order, under a parent Guid. It keeps the returned order as the baseline and stores
 * each edit element in a field. GetOrder rebuilds an Order from those fields. Modified and Save
 * diff it against the baseline, so GetElements must have run and produced a non-null order first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using ZENREREX.Mobile;
using System.Threading.Tasks;

namespace ZENREREX.Mobile.Lists
{
	public class EditOrderGroupedList : EditGroupedList
	{
		private OrderBase				orderToLoad;
		private ContactBase				contactOrContactPersonForNewOrder;
		private Order 					order; 
		/// <summary>
		/// Set from a null order argument. It decides between CreateOrder and ModifyOrder and
		/// whether the description field gets initial focus.
		/// </summary>
		private bool					isNew;

		private TextEditElement			orderNoElement;
		private TextEditElement			descriptionElement;
		private PickerEditElement		assignedToElement;
		private TextEditElement			notesElement;

		public EditOrderGroupedList (OrderBase order, ContactBase contactOrContactPersonForNewOrder)
		{
			this.orderToLoad					= order;
			this.contactOrContactPersonForNewOrder	= contactOrContactPersonForNewOrder;
			this.isNew						= order == null;
		}

		protected override async Task<List<IElement>> GetElements ()
		{
			List<UserBase>	availableAssignedToValues;

			if (orderToLoad != null)
			{
				OrdersResponse	response = await Client.GetAsync<OrdersResponse> (new OrdersRequest ()
				{
					Kind = OrdersRequestKinds.GetOrderDetails,
					Guid = orderToLoad.Guid
				});

				order  = response.Order;

				availableAssignedToValues = response.AssignedToValues;
			}
			else
			{
				OrdersResponse	response = await Client.GetAsync<OrdersResponse> (new OrdersRequest ()
				{
					Kind 	= OrdersRequestKinds.GetOrderDetails,
					Parent	= contactOrContactPersonForNewOrder != null ? contactOrContactPersonForNewOrder.Guid : Client.User.Guid
				});

				order  = response.Order;

				availableAssignedToValues = response.AssignedToValues;
			}

			List<IElement>	result = new List<IElement> ();

			if (order != null)
			{
				order.LinkSubEntries ();

				result.Add (new HeaderElement (Localization.GetString ("General")));

				// The order number is edited like the description, as a single-line field with a
				// localized caption.
				orderNoElement = new TextEditElement (Text.Trim (order.OrderNo), false, Localization.GetString ("Order.OrderNo"));
				result.Add (orderNoElement);
				descriptionElement = new TextEditElement (Text.Trim (order.Description), false, Localization.GetString ("Description"));
				result.Add (descriptionElement);

				assignedToElement = new PickerEditElement (Localization.GetString ("AssignedTo"), order.AssignedTo, availableAssignedToValues)
				{
					Image 		= Client.ImageFromName ("UserGroup"),
					TextColor	= Color.ForegroundGray
				};
				result.Add (assignedToElement);

				// The contact header and element are added only when the order has a contact or
				// contact person. They are not read back on save.
				if (order.ContactOrContactPerson != null)
				{
					result.Add (new HeaderElement (Localization.GetString ("ContactOrContactPerson")));
					result.Add (new ContactOrContactPersonElement (order.ContactOrContactPerson));
				}

				result.Add (new HeaderElement (Localization.GetString ("Notes")));
				notesElement = new TextEditElement (Text.Trim (order.Notes), true)
				{
					MaximumHeight = 0
				};
				result.Add (notesElement);
			}

			return result;
		}

		protected override void Dispose (bool disposing)
		{
			// After these are cleared, GetOrder would dereference null, so Modified and Save must
			// not run after disposal.
			orderNoElement	 				= null;
			descriptionElement				= null;
			assignedToElement				= null;
			notesElement					= null;

			base.Dispose (disposing);
		}

		protected override void ActivateFirstElement ()
		{
			if (isNew)
				FocusElement (descriptionElement);
		}

		/// <summary>
		/// Produces a comparison copy carrying the baseline Guid plus the current OrderNo,
		/// Description, AssignedTo and Notes. No other properties are set.
		/// </summary>
		private Order GetOrder ()
		{
			Order		result = new Order ();

			result.Guid			= order.Guid;
			result.OrderNo		= orderNoElement.Text;
			result.Description 	= descriptionElement.Text;
			// A picker value that is not a UserBase, including null, clears the assignee.
			if (assignedToElement.Value is UserBase)
				result.AssignedTo = (UserBase) assignedToElement.Value;
			else
				result.AssignedTo = null;
			// Only notes are normalized and trimmed. A null notes text is kept as null, while the
			// order number and description are taken untrimmed.
			result.Notes 		= notesElement.Text != null ? Text.NormalizeLineBreaks (notesElement.Text).Trim () : null;
				
			return result;
		}

		public override bool Modified
		{
			get
			{
				return IsDifferent (order, GetOrder ());
			}
		}

		public override async Task<bool> Save ()
		{
			bool					anyValueModified;
			// When GetDifferences finds no changed value, the method succeeds immediately and
			// sends no request.
			Order 			   		differences = (Order) GetDifferences (order, GetOrder (), isNew, out anyValueModified);

			if (!anyValueModified)
				return true;

			OrdersActionsResponse	response = await Client.PostOrGetAsync<OrdersActionsResponse> (new OrdersActionsRequest ()
			{
				Kind 	= isNew ? OrdersActionsRequestKinds.CreateOrder : OrdersActionsRequestKinds.ModifyOrder,
				Order 	= differences
			});

			if (response.Ok)
			{
				// The refresh runs only if the response includes the saved order.
				if (response.Order != null)
					await Refreshs.InvokeRefreshOrder (response.Order, response.ShowForUsersAndGroups, response.ShowForContactsAndContactPersons);

				return true;
			}
			else
			{
				// The server's error is kept in saveErrorMessage, and false tells the caller the
				// save failed.
				saveErrorMessage = response.Error;

				return false;
			}
		}
	}
}
