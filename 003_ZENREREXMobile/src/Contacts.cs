/*
 * Runs batch operations on a list of contacts and contact persons. Each operation collects the
 * Guids, sends a single ContactsActionsRequest through Client.PostOrGetAsync, and returns whether
 * the server accepted it. An empty list returns false without calling the server, and entries
 * without a Guid are left out of the request. After a successful Move or Delete, the Refreshs
 * hooks are called so views drop the affected entries. On failure, CopyAsLink and Move show the
 * server's reason if one is given.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile
{
  public class Contacts : List<ContactBase>
	{
		/// <summary>
		/// The local list is not changed; only the server's answer decides the result.
		/// </summary>
		public async Task<bool> CopyAsLink(Guid category)
		{
			if (Count == 0) return false;

			var guids = new List<Guid>();

			foreach (var contact in this)
			{
				if (contact.Guid.HasValue)
					guids.Add(contact.Guid.Value);
			}

			var response = await Client.PostOrGetAsync<ContactsActionsResponse>(new ContactsActionsRequest()
			{
				Kind = ContactsActionsRequestKinds.CopyAsLink,
				Guids = guids,
				Parent = category
			});

			if (response.Ok)
			{
				return true;
			}
			else
			{
				if (response.Reason != null) await MessageDialog.Show(response.Reason);
			}

			return false;
		}

		public async Task<bool> Move(Guid category)
		{
			if (Count == 0) return false;

			var guids = new List<Guid>();

			foreach (var contact in this)
			{
				// Any entry whose Kind is missing or is not Contact throws before the request is
				// sent, so a batch that contains a contact person cannot be moved.
				if (contact.Kind == null || contact.Kind != ContactKinds.Contact)
					throw new Exception(GetType().FullName + ".Move: only contacts can be moved.");

				if (contact.Guid.HasValue)
					guids.Add(contact.Guid.Value);
			}

			var response = await Client.PostOrGetAsync<ContactsActionsResponse>(new ContactsActionsRequest()
			{
				Kind = ContactsActionsRequestKinds.Move,
				Guids = guids,
				Parent = category
			});

			if (response.Ok)
			{
				// After success, each entry gets the new CategoryGuid locally. The previous
				// category, or Guid.Empty when none was set, tells the refresh hook which category
				// view to remove the contact from.
				foreach (var contact in this)
				{
					Guid oldParent;
					if (contact.CategoryGuid != null) oldParent = contact.CategoryGuid.Value;
					else oldParent = Guid.Empty;

					contact.CategoryGuid = category;

					if (contact.Guid.HasValue) await Refreshs.InvokeRemoveContactFromCategory(contact.Guid.Value, oldParent);
				}

				return true;
			}
			else
			{
				if (response.Reason != null) await MessageDialog.Show(response.Reason);
			}

			return false;
		}

    /// <summary>
    /// Classifies the batch, asks the user to confirm, then sends either a Delete or a DeleteLinks
    /// request. It returns false when the user declines or the server refuses, and shows no reason
    /// dialog.
    /// </summary>
    public async Task<bool> Delete()
    {
      if (Count == 0) return false;

      // Each flag starts true and is cleared by an entry that disagrees: contacts by a contact
      // person, contactPersons by any other kind, links by a non-link. Entries without a Guid
      // leave all three unchanged.
      var contacts = true;
      var contactPersons = true;
      var links = true;
      Guid? linksCategory = null;

      // Older servers do not have IsLink, so links cannot be recognized
      var hasIsLink = Client.ServerBuild >= 183;

      var guids = new List<Guid>();
      foreach (var contact in this)
      {
        if (contact.Guid.HasValue)
        {
          guids.Add(contact.Guid.Value);

          if (!contact.Kind.HasValue)
            throw new Exception(GetType().FullName + ".Delete: could not determine contact kind for guid " + contact.Guid.Value.ToString() + ".");

          if (contact.Kind == ContactKinds.ContactPerson)
          {
            contacts = false;
          }
          else
          {
            contactPersons = false;
          }

          // linksCategory takes the first link's category, and a link in a different category
          // resets it to Guid.Empty. Example: categories A, A give A; categories A, B give Empty,
          // so the batch is handled as an ordinary delete.
          if (contact.IsLink.GetValueOrDefault())
          {
            if (!linksCategory.HasValue)
            {
              linksCategory = contact.IsLinkInCategory;
            }
            else if (!(linksCategory == contact.IsLinkInCategory))
            {
              // Links are in different categories, do not link links in different categories together
              linksCategory = Guid.Empty;
            }
          }
          else
          {
            links = false;
          }
        }
      }

      // Link removal applies only when the server build supports IsLink, every entry is a link,
      // and all links share one non-empty category. That case skips the mixed-kind check;
      // otherwise a batch that mixes contacts and contact persons throws.
      if (hasIsLink && links && linksCategory.GetValueOrDefault() != Guid.Empty)
      {
      }
      else if (!contacts && !contactPersons)
      {
        throw new Exception(GetType().FullName + ".Delete: only contacts or contact persons can be deleted in one batch.");
      }

      string deleteTitle, deleteMessage;
      if (Count == 1)
      {
        if (hasIsLink && links && linksCategory.GetValueOrDefault() != Guid.Empty)
        {
          deleteTitle = Localization.GetString(null, "DeleteContactLink");
          deleteMessage = Localization.GetString(null, "ConfirmDeleteContactLink");
        }
        else if (contactPersons)
        {
          deleteTitle = Localization.GetString(null, "DeleteContactPerson");
          deleteMessage = Localization.GetString(null, "ConfirmDeleteContactPerson");
        }
        else
        {
          deleteTitle = Localization.GetString(null, "DeleteContact");
          deleteMessage = Localization.GetString(null, "ConfirmDeleteContact");
        }
      }
      else
      {
        if (hasIsLink && links && linksCategory.GetValueOrDefault() != Guid.Empty)
        {
          deleteTitle = Localization.GetString(null, "DeleteContactLinks");
          deleteMessage = Localization.GetString(null, "ConfirmDeleteContactLinks");
        }
        else if (contactPersons)
        {
          deleteTitle = Localization.GetString(null, "DeleteContactPersons");
          deleteMessage = Localization.GetString(null, "ConfirmDeleteContactPersons");
        }
        else
        {
          deleteTitle = Localization.GetString(null, "DeleteContacts");
          deleteMessage = Localization.GetString(null, "ConfirmDeleteContacts");
        }
      }

      bool doDelete;
      // Deleting contacts needs the stronger confirmation: the user must press Yes and also type
      // OK, compared after trimming and in any letter case. Link removal and contact-person
      // deletion use a plain Yes/No dialog.
      if (contacts && (!hasIsLink || !links || linksCategory.GetValueOrDefault() == Guid.Empty))
      {
        var input = await InputDialog.Show(deleteTitle, "\r\n" + deleteMessage + "\r\n\r\n" + Localization.GetString(null, "Contact.ConfirmDelete"), InputDialog.DialogButtons.YesNo);
        if (input.DialogResult == InputDialog.DialogResult.Yes &&
            "OK" == Text.Trim(input.Text).ToUpper())
        {
          doDelete = true;
        }
        else
        {
          doDelete = false;
        }
      }
      else
      {
        var messageResult = await MessageDialog.Show(deleteTitle, deleteMessage, MessageDialog.DialogButtons.YesNo);
        if (MessageDialog.DialogResult.Yes == messageResult)
        {
          doDelete = true;
        }
        else
        {
          doDelete = false;
        }
      }

      if (doDelete)
      {
        // Link removal sends the shared category as Parent; a plain delete sends no Parent.
        var response = await Client.PostOrGetAsync<ContactsActionsResponse>(new ContactsActionsRequest()
        {
          Kind = (hasIsLink && links && linksCategory.GetValueOrDefault() != Guid.Empty) ? ContactsActionsRequestKinds.DeleteLinks : ContactsActionsRequestKinds.Delete,
          Guids = guids,
          Parent = (hasIsLink && links && linksCategory.GetValueOrDefault() != Guid.Empty) ? linksCategory : (Guid?)null
        });

        if (response.Ok)
        {
          foreach (var contact in this)
          {
            if (contact.Guid.HasValue)
            {
              // Link removal only takes each contact out of that category's view; a delete removes
              // it from every view.
              if (hasIsLink && links && linksCategory.GetValueOrDefault() != Guid.Empty)
                await Refreshs.InvokeRemoveContactFromCategory((Guid)contact.Guid, (Guid)linksCategory);
              else
                await Refreshs.InvokeRemoveContact((Guid)contact.Guid);
            }
          }
          return true;
        }
        else
        {
          return false;
        }
      }
      else
      {
        return false;
      }
      }
    }
}
