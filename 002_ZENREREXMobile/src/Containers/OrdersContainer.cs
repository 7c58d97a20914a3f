/*
 * Lists orders in active and closed tabs, for one contact or contact person when given and
 * otherwise for the current user. The static constructor wires the shared order refresh and remove
 * events to static handlers. These hand each event to every container from GetContainers in turn.
 * Each container uses the visibility Guid lists of a refresh to decide whether the order belongs
 * in its OrdersList, then adds, refreshes or removes it there. Tab selection drives the list's
 * Done filter, and the options and deletion of selected rows act only on OrderElement items.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;
using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
    public class OrdersContainer : TabbedElementListContainer<OrdersList>
    {
        /// <summary>
        /// Null for a user-wide list. When set, the field decides which visibility list applies on
        /// refresh.
        /// </summary>
        ContactOrContactPerson contactOrContactPerson;

        /// <summary>
        /// The static constructor runs once before the type's first use, so the two handlers are
        /// registered exactly once per run.
        /// </summary>
        static OrdersContainer()
        {
            Refreshs.RefreshOrder += RefreshOrder;
            Refreshs.RemoveOrder += RemoveOrder;
        }

        public OrdersContainer() :
            this(null)
        {
        }

        public OrdersContainer(ContactOrContactPerson contactOrContactPerson)
        {
            // Tracks the opening with the scope's Guid, or the text "null" when there is no scope.
            Analytics.TrackEvent(nameof(OrdersContainer), new Dictionary<string, string>
            {
                {nameof(contactOrContactPerson), contactOrContactPerson != null ? contactOrContactPerson.Guid.GetValueOrDefault().ToString() : "null"},
            });

            this.contactOrContactPerson = contactOrContactPerson;
            Title = Localization.GetString("Orders");
        }

        public ContactOrContactPerson ContactOrContactPerson { get { return contactOrContactPerson; } }

        /// <summary>
        /// Index 0 is active orders and index 1 is closed ones; the switch below depends on this
        /// order.
        /// </summary>
        public override string[] Tabs
        {
            get { return new[] { Localization.GetString("Orders.Active"), Localization.GetString("Orders.Closed"), }; }
        }

        protected override void OnSelectedTabIndexChanged()
        {
            base.OnSelectedTabIndexChanged();

            // Sets Done from the tab: false for 0 and true for 1. Other indexes keep the current
            // value.
            switch (SelectedTabIndex)
            {
                case 0:
                    List.Done = false;
                    break;
                case 1:
                    List.Done = true;
                    break;
            }
        }

        protected override OrdersList CreateElementList()
        {
            // Builds the list with the container's scope, null included.
            return new OrdersList(contactOrContactPerson);
        }

        protected override void SetActions()
        {
            base.SetActions();

            // Adding orders depends on the AddOrders feature flag.
            if (Features.AddOrders)
            {
                SetAddAction(HandleAddAction, true);
            }
        }

        private async Task HandleAddAction()
        {
            // Creates the order for the scoping contact when one is set.
            if (contactOrContactPerson != null)
            {
                await Order.New(contactOrContactPerson);
            }
            else
            {
                await Order.New();
            }
        }

        /// <summary>
        /// Adds the group options of the selected orders after the base options. With no selection
        /// the base value is returned unchanged, which may be null. Rows that are not OrderElement
        /// contribute nothing; for example, one order row and one other row give an Orders set of
        /// one.
        /// </summary>
        protected override Options GetOptionsForSelectedElements()
        {
            Options options = base.GetOptionsForSelectedElements();

            List<IElement> selectedElements = List.SelectedElements;
            if (selectedElements.Count > 0)
            {
                if (options == null)
                {
                    options = new Options();
                }

                Orders orders = new Orders();
                foreach (IElement selectedElement in selectedElements)
                {
                    if (selectedElement is OrderElement)
                    {
                        orders.Add(((OrderElement)selectedElement).Order);
                    }
                }

                Options selectedOptions = orders.GetOptions();
                if (selectedOptions != null)
                {
                    foreach (Option option in selectedOptions)
                    {
                        options.Add(option);
                    }
                }
            }

            return options;
        }

        protected override async Task DeleteElements(List<IDeletableElement> elements)
        {
            Orders orders = new Orders();
            foreach (IDeletableElement element in elements)
            {
                // Collects each deletable order once: rows of other kinds, rows that cannot be
                // deleted and repeated orders are skipped.
                if (element.CanDelete && element is OrderElement && !orders.Contains(((OrderElement)element).Order))
                {
                    orders.Add(((OrderElement)element).Order);
                }
            }

            // finally guarantees the matching EndUpdates, even if the delete throws.
            List.BeginUpdates();
            try
            {
                await orders.Delete();
            }
            finally
            {
                List.EndUpdates();
            }
        }

        /// <summary>
        /// Invalid orders, meaning null, without a Guid or with an empty Guid, stop here. Valid
        /// ones are sent to the containers one at a time.
        /// </summary>
        static async Task RefreshOrder(Order order, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
        {
            if ((order == null) || !order.Guid.HasValue || (order.Guid.Value == Guid.Empty))
            {
                return;
            }

            foreach (OrdersContainer container in GetContainers())
            {
                await container.DoRefreshOrder(order, showForUsersAndGroups, showForContactsAndContactPersons);
            }
        }

        async Task DoRefreshOrder(Order order, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
        {
            if ((order == null) || !order.Guid.HasValue || (order.Guid.Value == Guid.Empty))
            {
                return;
            }

            // Without a list or its elements, the event is ignored for this container.
            if ((List == null) || (List.Elements == null))
            {
                return;
            }

            bool showOrder;
            // A scope with a Guid is looked up in showForContactsAndContactPersons. Otherwise the
            // current user's Guid, which must be set, is looked up in showForUsersAndGroups. A
            // null list counts as hidden. Example: scope C with showForContactsAndContactPersons =
            // [D] gives false, so a listed order would be removed.
            if ((contactOrContactPerson != null) && (contactOrContactPerson.Guid != null))
            {
                showOrder = (showForContactsAndContactPersons != null) && showForContactsAndContactPersons.Contains(contactOrContactPerson.Guid.Value);
            }
            else
            {
                showOrder = (showForUsersAndGroups != null) && showForUsersAndGroups.Contains(Client.User.Guid.Value);
            }

            // When shown, the order is added if new or refreshed if already listed. When hidden,
            // it is removed only if present.
            if (showOrder)
            {
                if (!List.ContainsOrder(order))
                {
                    await List.AddOrder(order);
                }
                else
                {
                    await List.RefreshOrder(order);
                }
            }
            else if (List.ContainsOrder(order))
            {
                await List.RemoveOrder(order);
            }
        }

        /// <summary>
        /// A removal event carries only the Guid, and an empty Guid is ignored.
        /// </summary>
        static async Task RemoveOrder(Guid order)
        {
            if (order == Guid.Empty)
            {
                return;
            }

            foreach (OrdersContainer container in GetContainers())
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

            if ((List == null) || (List.Elements == null))
            {
                return;
            }

            // Reaches the list's RemoveOrder for any non-empty Guid, without first checking that
            // the order is listed.
            await List.RemoveOrder(order);
        }
    }
}
