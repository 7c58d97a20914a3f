/*
 * Collection of tickets whose Delete first asks the user to confirm. It then sends one delete
 * request with the Guids of all tickets. On success it raises a remove notification for each
 * ticket.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZENREREX.Mobile
{
	public class Tickets: List<TicketBase>
	{
		public Tickets () : base ()
		{}

		public async Task<bool> Delete ()
		{
			// An empty list returns false without showing any dialog.
			if (Count == 0)
				return false;

			List<Guid> guids = new List<Guid> ();

			foreach (TicketBase ticket in this) {
				if (ticket.Guid != null)
					guids.Add (ticket.Guid.Value);
			}

			string caption;
			string message;

			// The wording depends on Count, which includes tickets without a Guid. For example,
			// three tickets with one null Guid get the plural text, but only two Guids are sent.
			if (Count == 1) {
				caption = Localization.GetString (null, "DeleteTicket");
				message = Localization.GetString (null, "ConfirmDeleteTicket");
			} else {
				caption = Localization.GetString (null, "DeleteTickets");
				message = Localization.GetString (null, "ConfirmDeleteTickets");
			}

			bool deleteIt;

			if (await MessageDialog.Show (caption, message, MessageDialog.DialogButtons.YesNo) == MessageDialog.DialogResult.Yes)
				deleteIt = true;
			else
				deleteIt = false;

			if (deleteIt) {
				TicketsActionsResponse response = await Client.PostOrGetAsync (new TicketsActionsRequest {
					Kind = TicketsActionsRequestKinds.Delete,
					Guids = guids
				});

				// Remove notifications go out only after the server reports Ok; any other answer,
				// or a No in the dialog, returns false.
				if (response.Ok) {
					foreach (TicketBase ticket in this) {
						if (ticket.Guid != null)
							await Refreshs.InvokeRemoveTicket (ticket.Guid.Value);
					}

					return true;
				} else
					return false;
			} else
				return false;
		}
	}
}
