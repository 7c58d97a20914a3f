/*
 * Builds and saves an edit form for one email address of a contact or contact person. Unlike the
 * address form, it loads nothing from the server: GetElements uses the passed email address as the
 * baseline, or creates a new one with its own Guid and owner. It then builds an email field and a
 * default switch. GetEmailAddress reads those fields into a fresh object that Modified compares
 * with the baseline. Save either passes that snapshot to the optional parent
 * EditContactGroupedList or, with no parent, diffs it and posts it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Server;
using static ZENREREX.Core.Device;
using static ZENREREX.Core.UI.Color;
using static ZENREREX.Mobile.Client;
using static ZENREREX.Core.Localization;

namespace ZENREREX.Mobile.Lists
{
	public class EditContactEmailAddressGroupedList : EditGroupedList
	{
		private EditContactGroupedList editContactGroupedList;

		private EmailAddress emailAddressToLoad;
		private ContactOrContactPerson contactOrContactPersonForNewEmailAddress;
		private EmailAddress emailAddress;

		private bool isNew;

		private TextEditElement emailElement;
		private LabelWithSwitchElement isDefaultElement;

		public EditContactEmailAddressGroupedList(EditContactGroupedList editContactGroupedList, EmailAddress emailAddress, ContactOrContactPerson contactOrContactPersonForNewEmailAddress)
		{
			this.editContactGroupedList    = editContactGroupedList;
			this.emailAddressToLoad        = emailAddress;
			this.contactOrContactPersonForNewEmailAddress = contactOrContactPersonForNewEmailAddress;
			// A null email address marks a new entry, which affects focus and which request kind
			// Save uses.
			isNew                          = emailAddress == null;
		}

		protected override async Task<List<IElement>> GetElements()
		{
			if (emailAddressToLoad != null)
			{
				emailAddress = emailAddressToLoad;
			}
			else
			{
				// A new entry gets a client-made Guid and the owner passed to the constructor, so
				// snapshots keep the same identity and Save can send the owner as Parent.
				emailAddress       = new EmailAddress();
				emailAddress.Guid              = Guid.NewGuid();
				emailAddress.ContactOrContactPerson = contactOrContactPersonForNewEmailAddress;
			}

			List<IElement> elements = new List<IElement>();

			if (emailAddress != null)
			{
				elements.Add(new HeaderElement(GetString("General")));

				emailElement = new TextEditElement(Core.Text.Trim(emailAddress.Email), false, GetString("EmailAddress.Email"));
				elements.Add(emailElement);

				// A null IsDefault shows as off, the same as false.
				isDefaultElement = new LabelWithSwitchElement(GetString("Default"), ForegroundGray, emailAddress.IsDefault == true);
				elements.Add(isDefaultElement);
			}

			return elements;
		}
		protected override void Dispose(bool disposing)
		{
			emailElement     = null;
			isDefaultElement = null;

			base.Dispose(disposing);
		}

		protected override void ActivateFirstElement()
		{
			if (isNew)
			{
				FocusElement(emailElement);
			}
		}

		/// <summary>
		/// Only Guid, Email and IsDefault are copied; the owner is not, which is why Save reads the
		/// Parent Guid from the baseline.
		/// </summary>
		private EmailAddress GetEmailAddress()
		{
			EmailAddress newEmailAddress = new EmailAddress();

			newEmailAddress.Guid  = emailAddress.Guid;
			newEmailAddress.Email = emailElement.Text;

			newEmailAddress.IsDefault = isDefaultElement.SwitchValue;

			return newEmailAddress;
		}

		public override bool Modified
		{
			get
			{
				return IsDifferent(emailAddress, GetEmailAddress());
			}
		}
		public override async Task<bool> Save()
		{
			if (editContactGroupedList != null)
			{
				// With a parent form, the change goes to it with the isNew flag, no request is
				// sent, and true is always returned.
				editContactGroupedList.EmailAddressChanged(GetEmailAddress(), isNew);
				return true;
			}
			else
			{
				bool     hasDifferences = false;
				EmailAddress changes        = (EmailAddress)GetDifferences(emailAddress, GetEmailAddress(), isNew, out hasDifferences);

				// If nothing differs, Save succeeds without contacting the server.
				if (!hasDifferences) return true;

				var response = await PostOrGetAsync(new ContactsActionsRequest()
				                                    {
					                                    Kind         = isNew ? ContactsActionsRequestKinds.NewEmailAddress : ContactsActionsRequestKinds.UpdateEmailAddress,
					                                    Parent       = isNew ? emailAddress.ContactOrContactPerson.Guid : null,
					                                    EmailAddress = changes
				                                    });

				if (response.Ok)
				{
					return true;
				}
				else
				{
					// Keeps the server's error text for the caller and reports failure.
					saveErrorMessage = response.Error;
					return false;
				}
			}
		}
	}
}
