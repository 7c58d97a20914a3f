/*
 * Builds messaging options for a single user or group and for a set of users. For the single case,
 * both entries are left out when the target is the current Client.User. For a set, the email
 * recipients are built when the menu is created, so the email goes to the users selected at that
 * moment.
 */
using System;
using System.Collections.Generic;

using Android.Widget;
using Android.Views;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Server;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;


namespace ZENREREX.Mobile
{
	public static class UserBase_Extensions
	{
		public static Options GetOptions (this UserBase userOrGroup)
		{
			Options options = new Options ();
			
			if (Features.NewShortMessages && userOrGroup != Client.User) {
				options.Add (Localization.GetString ("NewShortMessage") + "...", async () => {
					await Global.NewShortMessage (userOrGroup);
				});
			}
			if (Features.NewEmails && userOrGroup != Client.User) {
				options.Add (Localization.GetString ("NewEmail") + "...", async () => {
					await Message.New (new Recipient (userOrGroup));
				});
			}

			return options;
		}
	}

	public static class Users_Extensions
	{
		public static Options GetOptions (this Users users, Lists.UsersList list)
		{
			Options options = new Options ();

			// A short message is offered only when at least one user is selected.
			if (Features.NewShortMessages && users != null && users.Count > 0) {
				options.Add (Localization.GetString ("NewShortMessage") + "...", async () => {
					await Global.NewShortMessage (users);
				});
			}
		    if (Features.NewEmails) {
				// Recipients are built now, not when the option is chosen, so the email targets
				// this snapshot of users.
				List<Recipient> recipients = new List<Recipient> ();
				foreach (UserBase user in users) {
					recipients.Add (new Recipient (user));
				}
				options.Add (Localization.GetString ("NewEmail") + "...", async () => {
					await Message.New (recipients);
				});
			}

			return options;
		}
	}
}
