/*
 * Backs the screen for editing an order, either an existing one or a new one started from a
 * contact or contact person. The constructor logs an analytics event, picks one of three titles
 * and stores both values. CreateElementList passes those values to EditOrderGroupedList.
 */
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
	public class EditOrderContainer : EditElementListContainer<EditOrderGroupedList>
    {
        private OrderBase order;
        private ContactBase contactOrContactPersonForNewOrder;

        public EditOrderContainer(ContactBase contactOrContactPersonForNewOrder) : this(null, contactOrContactPersonForNewOrder) { }
        public EditOrderContainer(OrderBase order) : this(order, null) { }

        /// <summary>
        /// Both public constructors call this one, each passing null for the argument it does not
        /// take.
        /// </summary>
        private EditOrderContainer(OrderBase order, ContactBase contactOrContactPersonForNewOrder)
        {
            // For a new order the event property is the text "null" rather than a Guid.
            Analytics.TrackEvent($"{nameof(EditOrderContainer)}", new Dictionary<string, string> { { "order", order == null ? "null" : order.Guid.GetValueOrDefault().ToString() } });
            if (order == null)
            {
                this.Title = Localization.GetString("NewOrder");
            }
            else if (order.Inbound.GetValueOrDefault())
            {
                this.Title = Localization.GetString("EditInvoice");
            }
            else
            {
                this.Title = Localization.GetString("EditOrder");
            }

            this.order = order;
            this.contactOrContactPersonForNewOrder = contactOrContactPersonForNewOrder;
        }


        protected override EditOrderGroupedList CreateElementList()
        {
            return new EditOrderGroupedList(order, contactOrContactPersonForNewOrder);
        }
    }
}
