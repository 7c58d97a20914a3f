/*
 * Shows a pageable list of orders fetched from the server through Client: all orders, or only
 * those of one contact or contact person. GetElements loads the first page and builds the
 * elements. GetMoreElements appends further pages, and the Add, Refresh and Remove methods edit
 * the loaded orders in place. Both paging and edits rebuild through
 * ReloadElementsWithoutLoadingData, which sets doNotLoadData so GetElements reuses orders and
 * elementsCache instead of asking the server. The server-side paging session named by pagingGuid
 * is released on dispose.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Threading.Tasks;

namespace ZENREREX.Mobile
{
	namespace Lists
	{
		public class OrdersList: ZENREREX.Core.UI.ElementList
		{
			/// <summary>
			/// With null the list has no parent and requests use kind Everything with no Parent;
			/// otherwise requests use kind Orders with this object's Guid as Parent.
			/// </summary>
			ContactOrContactPerson contactOrContactPerson = null;
			public OrdersList()
				: this(null)
			{
			}

			public OrdersList(ContactOrContactPerson contactOrContactPerson)
			{
				this.contactOrContactPerson = contactOrContactPerson;
			}

			public ContactOrContactPerson ContactOrContactPerson
			{
				get { return contactOrContactPerson; }
			}

			bool done = false;
			/// <summary>
			/// Only a changed value triggers a reload; every request then sends Active as the
			/// opposite of this flag.
			/// </summary>
			public bool Done
			{
				get
				{
					return done;
				}
				set
				{
					if (done != value)
					{
						done = value;
						ReloadElements(false, true);
					}
				}
			}

			/// <summary>
			/// Sent with every page request; once RemovePaging sets it to Guid.Empty, requests send
			/// no paging Guid and no second release is sent.
			/// </summary>
			Guid pagingGuid = Guid.NewGuid();
			int pagingLimit = 25;
			int pagingOffset = 0;
			/// <summary>
			/// Counts orders received from the server since the last full load; HasMoreElements
			/// compares it with the end of the last requested page, and AddOrder leaves it
			/// unchanged.
			/// </summary>
			int count = 0;

			bool doNotLoadData = false;

			async Task ReloadElementsWithoutLoadingData()
			{
				// GetElements reads this flag; the finally block clears it even if the reload
				// throws, so later reloads fetch from the server again.
				doNotLoadData = true;

				try
				{
					await ReloadElements(false, false, true, true);
				}
				finally
				{
					doNotLoadData = false;
				}
			}

			/// <summary>
			/// Maps each order object to its element so rebuilds reuse elements; a full load
			/// replaces the whole map, and RefreshOrder and RemoveOrder drop the entries of orders
			/// they take out.
			/// </summary>
			Dictionary<object, ZENREREX.Core.UI.IElement> elementsCache = new Dictionary<object, ZENREREX.Core.UI.IElement>();
			List<OrderBase> orders = null;

			protected async override Task<List<ZENREREX.Core.UI.IElement>> GetElements()
			{
				List<ZENREREX.Core.UI.IElement> result;

				if (!doNotLoadData)
				{
					// A full load restarts paging at offset 0, so the request below sends a null
					// offset.
					pagingOffset = 0;
					count = 0;

					orders = null;

					Server.OrdersRequest request = new Server.OrdersRequest();
					request.Kind = this.contactOrContactPerson == null ? Server.OrdersRequestKinds.Everything : Server.OrdersRequestKinds.Orders;
					request.Parent = this.contactOrContactPerson == null ? (Guid?)null : this.contactOrContactPerson.Guid;
					request.Active = !done;
					request.PagingGuid = pagingGuid == Guid.Empty ? null : new Guid?(pagingGuid);
					request.PagingOffset = pagingOffset <= 0 ? null : new int?(pagingOffset);
					request.PagingLimit = pagingLimit <= 0 ? null : new int?(pagingLimit);

					Server.OrdersResponse response = await Client.GetAsync(request);

					elementsCache = new Dictionary<object, ZENREREX.Core.UI.IElement>();
					orders = new List<OrderBase>();

					if (response.Orders != null)
					{
						foreach (OrderForList order in response.Orders)
						{
							orders.Add(order);
							count++;
						}
					}
				}

				result = new List<ZENREREX.Core.UI.IElement>();

				if (orders != null)
				{
					SortedList<string, ZENREREX.Core.UI.IElement> sortedElements = new SortedList<string, ZENREREX.Core.UI.IElement>();

					foreach (OrderBase order in orders)
					{
						Mobile.Elements.OrderElement element;
						ZENREREX.Core.UI.IElement elementBase;
						// Reusing cached elements keeps existing element objects when the list is
						// rebuilt after a new page or an edit.
						if (!elementsCache.TryGetValue(order, out elementBase))
						{
							element = new ZENREREX.Mobile.Elements.OrderElement(order);
							elementsCache.Add(order, element);
						}
						else
						{
							element = (ZENREREX.Mobile.Elements.OrderElement)elementBase;
						}

						// Elements sort by the order's text, then its Guid; the fresh random Guid
						// keeps keys unique, since SortedList.Add throws on a duplicate key, for
						// example when the same order appears twice.
						sortedElements.Add(order.ToString() + order.Guid.ToString() + Guid.NewGuid().ToString(), element);
					}

					foreach (ZENREREX.Core.UI.IElement element in sortedElements.Values)
					{
						result.Add(element);
					}
				}

				// With no orders, a single non-clickable information row is shown instead.
				if (result.Count == 0)
				{
					result.Add(new ZENREREX.Core.UI.ImageLabelElement(Client.ImageFromName("Information"), Core.Localization.GetString("NoEntriesAvailable"), Core.UI.Color.ForegroundGray) { Clickable = false });
				}

				return result;
			}

			protected override bool HasMoreElements
			{
				get
				{
					// A full last page means more may follow. With limit 25, a first reply of 25
					// gives 25 == 0 + 25 and more are offered; a reply of 10 gives 10 != 25 and
					// paging stops. After a second full page, 50 == 25 + 25.
					return (count > 0 && pagingLimit > 0 && count == (pagingOffset + pagingLimit));
				}
			}

			protected async override Task<List<ZENREREX.Core.UI.IElement>> GetMoreElements()
			{
				// The offset advances before the request, so the second page asks for offset 25.
				pagingOffset += pagingLimit;

				Server.OrdersRequest request = new Server.OrdersRequest();
				request.Kind = this.contactOrContactPerson == null ? Server.OrdersRequestKinds.Everything : Server.OrdersRequestKinds.Orders;
				request.Parent = this.contactOrContactPerson == null ? (Guid?)null : this.contactOrContactPerson.Guid;
				request.Active = !done;
				request.PagingGuid = pagingGuid == Guid.Empty ? null : new Guid?(pagingGuid);
				request.PagingOffset = pagingOffset <= 0 ? null : new int?(pagingOffset);
				request.PagingLimit = pagingLimit <= 0 ? null : new int?(pagingLimit);

				Server.OrdersResponse response = await Client.GetAsync(request);

				if (response.Orders != null)
				{
					foreach (OrderForList order in response.Orders)
					{
						orders.Add(order);
						count++;
					}
					// The new page is shown by this rebuild from memory rather than through the
					// return value, which is null.
					await ReloadElementsWithoutLoadingData();
				}

				return null;
			}

			public bool ContainsOrder(OrderBase order)
			{
				if (orders == null)
				{
					return false;
				}

				if (order == null || !order.Guid.HasValue || order.Guid.Value == Guid.Empty)
				{
					return false;
				}

				foreach (OrderBase current in orders)
				{
					if (current.Guid == order.Guid)
					{
						return true;
					}
				}

				return false;
			}

			void RemovePaging()
			{
				// Uses the blocking Client.Get and then clears pagingGuid, so the release request
				// goes out at most once.
				if (pagingGuid != Guid.Empty)
				{
					Server.OrdersRequest request = new Server.OrdersRequest();
					request.Kind = Server.OrdersRequestKinds.RemovePaging;
					request.PagingGuid = pagingGuid;
					
					Server.OrdersResponse response = Client.Get(request);

                    pagingGuid = Guid.Empty;
				}
			}

			protected override void Dispose(bool disposing)
			{
				// Paging is released before the lists are cleared, while pagingGuid is still set.
				RemovePaging();
				orders = null;
				elementsCache = null;

				base.Dispose(disposing);
			}

			public async Task AddOrder(OrderBase order)
			{
				if (orders == null)
				{
					return;
				}

				if (order == null || !order.Guid.HasValue || order.Guid.Value == Guid.Empty)
				{
					return;
				}

				orders.Add(order);

				await ReloadElementsWithoutLoadingData();
			}

			public async Task RefreshOrder(OrderBase order)
			{
				if (orders == null)
				{
					return;
				}

				if (order == null || !order.Guid.HasValue || order.Guid.Value == Guid.Empty)
				{
					return;
				}

				foreach (OrderBase current in orders)
				{
					if (current.Guid == order.Guid)
					{
						this.GetContainer().EndSelection();

						// Dropping the old order and its cache entry makes the rebuild create a
						// new element for the replacement; the break below is needed because the
						// list changed during enumeration.
						orders.Remove(current);
						if (elementsCache.ContainsKey(current))
						{
							elementsCache.Remove(current);
						}

						orders.Add(order);

						await ReloadElementsWithoutLoadingData();
						break;
					}
				}
			}

			public async Task RemoveOrder(OrderBase order)
			{
				if (order == null || !order.Guid.HasValue || order.Guid.Value == Guid.Empty)
				{
					return;
				}

				await RemoveOrder(order.Guid.Value);
			}

			public async Task RemoveOrder(Guid order)
			{
				if (orders == null)
				{
					return;
				}

				if (order == Guid.Empty)
				{
					return;
				}

				// The shown element is removed directly without a rebuild; the order then leaves
				// orders and elementsCache so later rebuilds do not bring it back, and each loop
				// breaks after its first match.
				foreach (ZENREREX.Core.UI.IElement element in Elements)
				{
					if (element is Mobile.Elements.OrderElement && ((Mobile.Elements.OrderElement)element).Order != null)
					{
						if (((Mobile.Elements.OrderElement)element).Order.Guid == order)
						{
							this.GetContainer().EndSelection();

							await RemoveElementAsync(element);

							break;
						}
					}
				}

				foreach (OrderBase current in orders)
				{
					if (current.Guid == order)
					{
						orders.Remove(current);
						if (elementsCache.ContainsKey(current))
						{
							elementsCache.Remove(current);
						}

						break;
					}
				}
			}
		}
	}
}
