/*
 * Displays one order, titled as an invoice when it is inbound, as a grouped list with selection
 * disabled. The static constructor subscribes to the shared order refresh and remove events. Each
 * event reaches every container from GetContainers and acts only on the one whose stored order has
 * the same Guid. A refresh stores the new order and then closes the view if the order is closed or
 * refreshes the list if it is not; a removal closes the view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Lists;
using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
    public class OrderContainer : ElementListContainer<OrderGroupedList>
    {
        OrderBase order;

        static OrderContainer()
        {
            Refreshs.RefreshOrder += RefreshOrder;
            Refreshs.RemoveOrder += RemoveOrder;
        }

        /// <summary>
        /// A container created without an order never matches a refresh or remove event, because
        /// both paths require a stored order.
        /// </summary>
        public OrderContainer() :
            this(null)
        {
        }

        public OrderContainer(OrderBase order)
        {
            Analytics.TrackEvent(nameof(OrderContainer), new Dictionary<string, string>
            {
                {nameof(order), order != null ? order.Guid.GetValueOrDefault().ToString() : "null"},
            });

            this.order = order;
            // Inbound true gives "Invoice". A null order or an unset Inbound gives "Order".
            Title = (order != null) && order.Inbound.GetValueOrDefault() ? Localization.GetString("Invoice") : Localization.GetString("Order");
            DisableSelection = true;
        }

        public OrderBase Order { get { return order; } }

        protected override OrderGroupedList CreateElementList()
        {
            return new OrderGroupedList(order);
        }

        protected override void SetActions()
        {
            base.SetActions();

            // Edit is offered only when the list holds an order and ModifyOrders is on. The
            // action's flag follows CanModify, treating unset as false.
            if ((List != null) && (List.Order != null) && Features.ModifyOrders)
            {
                SetEditAction(HandleEditAction, List.Order.CanModify.GetValueOrDefault());
            }
        }

        private async Task HandleEditAction()
        {
            // Edits whichever order is currently stored, which may already be a refreshed
            // instance.
            await order.Edit();
        }

        protected override Options GetOptions()
        {
            return List.GetOptions(this);
        }

        /// <summary>
        /// The visibility lists go unused, because this view follows its order by Guid. Events for
        /// a null order or one without a usable Guid are dropped.
        /// </summary>
        static async Task RefreshOrder(Order order, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
        {
            if ((order == null) || !order.Guid.HasValue || (order.Guid.Value == Guid.Empty))
            {
                return;
            }

            foreach (OrderContainer container in GetContainers())
            {
                await container.DoRefreshOrder(order);
            }
        }

        async Task DoRefreshOrder(Order order)
        {
            if ((order == null) || !order.Guid.HasValue || (order.Guid.Value == Guid.Empty))
            {
                return;
            }

            if ((List == null) || (List.Elements == null))
            {
                return;
            }

            // Matching is by Guid. Storing the incoming order first keeps later edits and matches
            // on the newest data.
            if ((this.order != null) && (this.order.Guid == order.Guid))
            {
                this.order = order;

                // An unset Closed is treated as open.
                if (order.Closed.GetValueOrDefault(false))
                {
                    await Close();
                }
                else
                {
                    await List.RefreshOrder(order);
                }
            }
        }

        static async Task RemoveOrder(Guid order)
        {
            if (order == Guid.Empty)
            {
                return;
            }

            foreach (OrderContainer container in GetContainers())
            {
                await container.DoRemoveOrder(order);
            }
        }

        async Task DoRemoveOrder(Guid order)
        {
            if (order == Guid.Empty)
            {
                return;
            }

            // Closes the view without checking its list, as soon as the Guid matches.
            if ((this.order != null) && (this.order.Guid == order))
            {
                await Close();
            }
        }
    }
}
