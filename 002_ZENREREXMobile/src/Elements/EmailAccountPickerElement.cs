/*
 * A picker for choosing which email account a message is sent from, labelled with the localized
 * "From:". Accounts are kept in the picker's Values and the chosen one in Value, and the two
 * properties put a typed view on top of these untyped stores.
 */
using System.Collections.Generic;

using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile.Elements
{
	public class EmailAccountPickerElement : PickerEditElement
	{
		public EmailAccountPickerElement(List<EmailAccount> emailAccounts, EmailAccount selectedAccount): base(Localization.GetString("From") + ":", null, null)
		{
			this.TextColor = Color.ForegroundGray;
			this.TextEditHorizontalAlignment = HorizontalAlignments.Left;
			this.AlignWithText = true;

			this.EmailAccounts = emailAccounts;
			this.SelectedAccount = selectedAccount;
		}

		public List<EmailAccount> EmailAccounts
		{
			get
			{
				// Builds a new list on each read, keeping only EmailAccount entries. Changing the
				// returned list does not change the picker, so callers must assign through the
				// setter.
				List<EmailAccount> result = new List<EmailAccount>();

				if (this.Values != null)
				{
					foreach (var value in this.Values)
					{
						if (value is EmailAccount)
						{
							result.Add((EmailAccount)value);
						}
					}
				}

				return result;
			}
			set
			{
				this.Values = value;
			}
		}

		public EmailAccount SelectedAccount
		{
			get
			{
				// Returns null when nothing is selected or the selected value is not an
				// EmailAccount.
				if (this.Value is EmailAccount)
				{
					return (EmailAccount)this.Value;
				}
				return null;
			}
			set
			{
				this.Value = value;
			}
		}
	}
}
