/*
 * Displays a ticket as a list row with the ticket's image and its ToString text. A click opens the
 * ticket unless the base handled it. Options and deletion are taken from the ticket, and deletion
 * needs the DeleteTickets flag.
 */
using System;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Containers;

namespace ZENREREX.Mobile.Elements
{
	public class TicketElement : ObjectBaseElement, IElementWithOptions, IDeletableElement
	{
		#region Constructors

		public TicketElement(TicketBase ticket) : base(ticket)
		{
			if (!Features.ShowTickets) { Clickable = false; }
		}

		#endregion Constructors

		#region Properties

		public TicketBase Ticket
		{
			get => ObjectBase as TicketBase;
			set => ObjectBase = value;
		}

		#endregion Properties

		#region Methods

		public override void BeforePopulate()
		{
			TicketBase ticketBase = Ticket;
			Image = ticketBase.Image;
			// The row text is the ticket's ToString result, not a dedicated display property.
			Text = ticketBase.ToString();

			base.BeforePopulate();
		}

		#endregion Methods

		#region IElementWithClick

		public override async Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);

			if (e.Handled) { return; }

			e.Handled = true;
			await Ticket.Show(this);
		}

		#endregion IElementWithClick

		#region IElementWithOptions

		Options IElementWithOptions.Options => Ticket.GetOptions(null, false, true);

		#endregion IElementWithOptions

		#region IDeletableItem

        /// <summary>
        /// A null CanDelete counts as false, so deletion needs an explicit true plus the feature
        /// flag.
        /// </summary>
        public bool CanDelete => Features.DeleteTickets && (Ticket.CanDelete ?? false);

		public async Task<bool> Delete()
		{
			bool delete = await Ticket.Delete();
			return delete;
		}

		#endregion IDeletableItem
	}
}
