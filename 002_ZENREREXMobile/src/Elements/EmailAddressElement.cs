/*
 * Shows one email address as a row and starts a new message to it when tapped. It works in one of
 * two modes: a stored EmailAddress record, which brings its own image and default star, or a plain
 * address string with a generic email icon and no star. Exactly one of the two fields is set, and
 * each method branches on whether emailAddress is null.
 */
using System;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile;

namespace ZENREREX.Mobile.Elements
{
	public class EmailAddressElement : ImageLabelWithRightLabelAndStarElement
	{
		private EmailAddress emailAddress;
		private string email;

		public EmailAddressElement(EmailAddress emailAddress): base()
		{
			this.emailAddress = emailAddress;
			this.email = null;
		}

		public EmailAddressElement(string email): base()
		{
			this.email = email;
			this.emailAddress = null;

			// A plain string has no default flag, so the star is hidden.
			this.HideStarImage = true;
		}

		public override object UniqueId
		{
			get
			{
				if (this.emailAddress != null)
				{
					if (this.emailAddress.Guid.HasValue)
					{
						return this.emailAddress.Guid.Value;
					}
				}
				return base.UniqueId;
			}
		}

		public EmailAddress EmailAddress
		{
			get
			{
				return this.emailAddress;
			}
		}

		public override void BeforePopulate()
		{
			if (this.emailAddress != null)
			{
				this.Image = this.emailAddress.Image;
				this.Text = Core.Text.Trim(this.emailAddress.ToString());
				this.RightText = "";
				// A null IsDefault counts as false.
				this.ShowStar = this.emailAddress.IsDefault.GetValueOrDefault();
			}
			else
			{
				this.Image = Client.ImageFromName("Email");
				this.Text = Core.Text.Trim(this.email);
				this.RightText = "";
			}

			base.BeforePopulate();
		}

		public override async Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);

			if (e.Handled)
			{
				return;
			}
			e.Handled = true;

			// The Recipient is built from whichever field this element was created with.
			if (this.emailAddress != null)
			{
				await Message.New(new Recipient(this.emailAddress));
			}
			else
			{
				await Message.New(new Recipient(this.email));
			}
		}
	}
}
