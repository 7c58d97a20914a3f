/*
 * Builds a list of appointments, grouped by date, for one owner: a user or group, a resource, or a
 * contact. The server returns the appointments one page at a time. GetElements fetches the first
 * page and opens a new server paging session, unless doNotLoadData is set. In either case it
 * groups the in-memory appointments by start day under header rows. GetMoreElements appends later
 * pages, and the Add, Refresh and Remove methods edit the list in place; each then redraws through
 * ReloadElementsWithoutLoadingData. The paging session is released before each full load and on
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile.Lists
{
	public class AppointmentsList : ElementList
	{
		/// <summary>
		/// Each constructor sets one owner field and nulls the other two. Requests check contact
		/// first, then resource, then user or group.
		/// </summary>
		protected UserBase userOrGroup;
		protected AppointmentsResource resource;
		protected ContactOrContactPerson contactOrContactPerson;

		/// <summary>
		/// Id of the open server paging session. Guid.Empty means none is open, so RemovePaging
		/// makes no call.
		/// </summary>
		protected Guid pagingGuid = Guid.Empty;
		protected int pagingOffset = 0;
		/// <summary>
		/// Page size. HasMoreElements compares count against pagingOffset plus this value.
		/// </summary>
		protected int pagingLimit = 25;
		protected int count = 0;

		/// <summary>
		/// Appointment rows are keyed by their appointment object and date headers by their
		/// DateTime, so both share one dictionary. Reusing these entries keeps the same element
		/// instances across rebuilds.
		/// </summary>
		protected Dictionary<object, IElement> elementsCache = new Dictionary<object, IElement>();
		/// <summary>
		/// Stays null until a full load, and Contains, Add, Refresh and Remove do nothing while it
		/// is null.
		/// </summary>
		protected List<AppointmentBase> appointments = null;

		protected bool doNotLoadData = false;

		/// <summary>
		/// Defaults to the signed-in client user.
		/// </summary>
		public AppointmentsList()
			: this((UserBase)Client.User)
		{
		}

		public AppointmentsList(UserBase userOrGroup)
		{
			this.userOrGroup = userOrGroup;

			this.resource = null;
			this.contactOrContactPerson = null;
		}

		public AppointmentsList(AppointmentsResource resource)
		{
			this.resource = resource;

			this.userOrGroup = null;
			this.contactOrContactPerson = null;
		}

		public AppointmentsList(ContactOrContactPerson contactOrContactPerson)
		{
			this.contactOrContactPerson = contactOrContactPerson;

			this.userOrGroup = null;
			this.resource = null;
		}

		public UserBase UserOrGroup
		{
			get
			{
				return this.userOrGroup;
			}
		}

		public AppointmentsResource Resource
		{
			get
			{
				return this.resource;
			}
		}

		public ContactOrContactPerson ContactOrContactPerson
		{
			get
			{
				return this.contactOrContactPerson;
			}
		}

		protected internal SyncfusionCalendarContainer calendarContainer;

		/// <summary>
		/// Sets the flag so GetElements regroups the appointments already held instead of asking
		/// the server. The finally clears the flag even if the reload throws.
		/// </summary>
		protected async Task ReloadElementsWithoutLoadingData()
		{
			this.doNotLoadData = true;

			try
			{
				await base.ReloadElements(false, false, true, true);
			}
			finally
			{
				this.doNotLoadData = false;
			}
		}

		protected override async Task<List<IElement>> GetElements()
		{
			// With no owner set, nothing is fetched, but any appointments already held are still
			// grouped below.
			if (this.userOrGroup != null || this.resource != null || this.contactOrContactPerson != null)
			{
				if (!this.doNotLoadData)
				{
					// Releases the previous session before a fresh one starts. Offset and count
					// restart at 0 so paging is counted from the first page.
					this.RemovePaging();

					this.pagingGuid = Guid.NewGuid();
					this.pagingOffset = 0;
					this.count = 0;

					// A zero offset is sent as null, so this call always asks for the first page.
					AppointmentsResponse response = await Client.GetAsync(new AppointmentsRequest()
						{
							Kind = (this.contactOrContactPerson != null ? AppointmentsRequestKinds.Contact : (this.resource != null ? AppointmentsRequestKinds.Resource : AppointmentsRequestKinds.User)),
							Parent = (this.contactOrContactPerson != null ? this.contactOrContactPerson.Guid : (this.resource != null ? this.resource.Guid : this.userOrGroup.Guid)),
							Active = true,
							InActive = false,
							IncludeUnconfirmedAppointments = true,
							PagingGuid = this.pagingGuid == Guid.Empty ? null as Guid? : this.pagingGuid,
							PagingOffset = this.pagingOffset <= 0 ? null as int? : this.pagingOffset,
							PagingLimit = this.pagingLimit <= 0 ? null as int? : this.pagingLimit
						});

					// Both collections are replaced on a full load, so every row and header is
					// created anew.
					this.elementsCache = new Dictionary<object, IElement>();
					this.appointments = new List<AppointmentBase>();

					if (response.Appointments != null)
					{
						foreach (AppointmentForList appointment in response.Appointments)
						{
							this.appointments.Add(appointment);
							this.count++;
						}
					}
				}
			}

			SortedDictionary<DateTime, SortedList<string, IElement>> appointmentsWithDate = new SortedDictionary<DateTime, SortedList<string, IElement>>();

			if (this.appointments != null)
			{
				SortedList<string, IElement> list = null;

				foreach (AppointmentBase appointment in this.appointments)
				{
					// A missing start, or a year of 1900 or earlier, is grouped under today's
					// date.
					DateTime date = (appointment.Start.HasValue ? appointment.Start.Value.Date : DateTime.MinValue);
					if (date.Year <= 1900)
					{
						date = DateTime.Now.Date;
					}

					appointmentsWithDate.TryGetValue(date, out list);

					if (list == null)
					{
						list = new SortedList<string, IElement>();
						appointmentsWithDate.Add(date, list);
					}

					AppointmentElement appointmentElem;
					IElement element;

					if (!this.elementsCache.TryGetValue(appointment, out element))
					{
						appointmentElem = new AppointmentElement(appointment);
						this.elementsCache.Add(appointment, appointmentElem);
					}
					else
					{
						appointmentElem = (AppointmentElement)element;
					}

					// Rows within a day sort by the appointment's text form. Appending its Guid
					// plus a new Guid keeps every key unique, so SortedList.Add never throws on
					// duplicate text.
					list.Add((appointment.ToString(true)) + appointment.Guid + Guid.NewGuid(), appointmentElem);
				}
			}

			List<IElement> elements = new List<IElement>();

			foreach (DateTime date in appointmentsWithDate.Keys)
			{
				// The label for today gets the localized Today prefix. A header found in the cache
				// keeps the text it was created with.
				string dateString = Text.DateToString(date, true);
				if(date.Date == DateTime.Now.Date)
				{
					dateString = LocalizedStrings.Today + " (" + dateString + ")";
				}

				HeaderElement header;
				IElement element;

				if (!this.elementsCache.TryGetValue(date, out element))
				{
					header = new HeaderElement(dateString);
					this.elementsCache.Add(date, header);
				}
				else
				{
					header = (HeaderElement)element;
				}

				elements.Add(header);

				SortedList<string, IElement> list = appointmentsWithDate[date];
				foreach (IElement appointmentElem in list.Values)
				{
					elements.Add(appointmentElem);
				}
			}

			// An empty result shows a single non-clickable information row instead.
			if (elements.Count == 0)
			{
				elements.Add(new ImageLabelElement(Client.ImageFromName("Information"), Localization.GetString("NoEntriesAvailable"), Color.ForegroundGray) { Clickable = false });
			}

			return elements;
		}

		protected override bool HasMoreElements
		{
			get
			{
				// With a limit of 25, a first page of 25 gives count 25 = 0 + 25, so there is more
				// to load. If the second page then returns 10, count is 35, which is not 25 + 25,
				// so loading stops.
				return ((this.count > 0) && (this.pagingLimit > 0) && (this.count == this.pagingOffset + this.pagingLimit));
			}
		}

		protected override async Task<List<IElement>> GetMoreElements()
		{
			// The offset is advanced before the request and stays advanced even if the page comes
			// back empty.
			this.pagingOffset += this.pagingLimit;

			AppointmentsResponse response = await Client.GetAsync(new AppointmentsRequest()
				{
					Kind = (this.contactOrContactPerson != null ? AppointmentsRequestKinds.Contact : (this.resource != null ? AppointmentsRequestKinds.Resource : AppointmentsRequestKinds.User)),
					Parent = (this.contactOrContactPerson != null ? this.contactOrContactPerson.Guid : (this.resource != null ? this.resource.Guid : this.userOrGroup.Guid)),
					Active = true,
					InActive = false,
					IncludeUnconfirmedAppointments = true,
					PagingGuid = this.pagingGuid == Guid.Empty ? null as Guid? : this.pagingGuid,
					PagingOffset = this.pagingOffset <= 0 ? null as int? : this.pagingOffset,
					PagingLimit = this.pagingLimit <= 0 ? null as int? : this.pagingLimit
				});

			if (response.Appointments != null && response.Appointments.Count > 0)
			{
				foreach (AppointmentForList appointment in response.Appointments)
				{
					this.appointments.Add(appointment);
					this.count++;
				}

				// The new rows reach the list through this rebuild, not through the return value.
				await this.ReloadElementsWithoutLoadingData();
			}

			return null;
		}

		/// <summary>
		/// Matches by Guid and treats a null appointment or an empty Guid as not contained.
		/// </summary>
		public bool ContainsAppointment(AppointmentBase appointment)
		{
			if(this.appointments == null)
			{
				return false;
			}

			if(appointment == null || !appointment.Guid.HasValue || appointment.Guid.Value == Guid.Empty)
			{
				return false;
			}

			foreach (AppointmentBase app in this.appointments)
			{
				if(app.Guid == appointment.Guid)
				{
					return true;
				}
			}

			return false;
		}

		public async Task AddAppointment(AppointmentBase appointment)
		{
			if(this.appointments == null)
			{
				return;
			}

			if(appointment == null || !appointment.Guid.HasValue || appointment.Guid.Value == Guid.Empty)
			{
				return;
			}

			this.appointments.Add(appointment);

			await this.ReloadElementsWithoutLoadingData();
		}

		public async Task RefreshAppointment(AppointmentBase appointment)
		{
			if(this.appointments == null)
			{
				return;
			}

			if(appointment == null || !appointment.Guid.HasValue || appointment.Guid.Value == Guid.Empty)
			{
				return;
			}

			foreach (AppointmentBase app in this.appointments)
			{
				if(app.Guid == appointment.Guid)
				{
					// Ends any selection in the calendar container, or in the list's own container
					// if there is none, before the data changes.
					if (this.calendarContainer != null)
					{
						this.calendarContainer.EndSelection();
					}
					else
					{
						this.GetContainer().EndSelection();
					}

					// The method returns right after changing the list, so the foreach never
					// continues over the modified collection.
					this.appointments.Remove(app);

					// Drops the cached row so the rebuild creates a new AppointmentElement from
					// the updated data.
					if (this.elementsCache.ContainsKey(app))
					{
						this.elementsCache.Remove(app);
					}

					this.appointments.Add(appointment);

					await this.ReloadElementsWithoutLoadingData();

					return;
				}
			}
		}

		public async Task RemoveAppointment(AppointmentBase appointment)
		{
			if (appointment == null || !appointment.Guid.HasValue || appointment.Guid.Value == Guid.Empty)
			{
				return;
			}

			await this.RemoveAppointment(appointment.Guid.Value);
		}

		public async Task RemoveAppointment(Guid appointment)
		{
			if(this.appointments == null)
			{
				return;
			}

			if(appointment == Guid.Empty)
			{
				return;
			}

			// The visible row is removed directly through RemoveElementAsync, without a full
			// rebuild. The appointment is then dropped from the data list and the cache below.
			foreach (IElement element in this.Elements)
			{
				if (element is AppointmentElement && ((AppointmentElement)element).Appointment != null)
				{
					if (((AppointmentElement)element).Appointment.Guid == appointment)
					{
						if (this.calendarContainer != null)
						{
							this.calendarContainer.EndSelection();
						}
						else
						{
							this.GetContainer().EndSelection();
						}

						await base.RemoveElementAsync(element);

						break;
					}
				}
			}

			// Both break and return leave the loop right after Remove, so enumeration stops once
			// the list has changed.
			foreach (AppointmentBase app in this.appointments)
			{
				if(app.Guid == appointment)
				{
					this.appointments.Remove(app);

					if (!this.elementsCache.ContainsKey(app))
					{
						break;
					}

					this.elementsCache.Remove(app);
					return;
				}
			}
		}

		private void RemovePaging()
		{
			if (this.pagingGuid != Guid.Empty)
			{
				// A blocking request asks the server to drop the session. Its response is not
				// used.
				AppointmentsResponse response = Client.Get(new AppointmentsRequest()
					{
						Kind = AppointmentsRequestKinds.RemovePaging,
						PagingGuid = this.pagingGuid
					});

				this.pagingGuid = Guid.Empty;
			}
		}

		/// <summary>
		/// The server session is released first, then local data is cleared before the base class
		/// disposes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			this.RemovePaging();

			this.appointments = null;
			this.elementsCache = null;

			base.Dispose(disposing);
		}
	}
}
