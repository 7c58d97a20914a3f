/*
 * Builds and saves the edit form for one offer, following the same pattern as the history-entry
 * form. GetElements loads either an existing offer by Guid or a server-prepared new offer under a
 * contact or contact person, falling back to the current user when none is given. It then keeps
 * the number, description, assigned-to and notes editors in fields. GetOffer reads only those
 * editors back into a new Offer, which Modified compares with the loaded offer and Save diffs and
 * posts. The contact is shown but not edited, and GetElements must have loaded a non-null offer
 * before Modified or Save is used.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using ZENREREX.Mobile.Elements;

namespace ZENREREX.Mobile.Lists
{
	public class EditOfferGroupedList: EditGroupedList
	{
		/// <summary>
		/// Offer to fetch for editing; null means a new offer is being created.
		/// </summary>
		private OfferBase offerToLoad;
		private ContactBase contactOrContactPersonForNewOffer;

		public EditOfferGroupedList(OfferBase offer, ContactBase contactOrContactPersonForNewOffer)
		{
			offerToLoad = offer;
			this.contactOrContactPersonForNewOffer = contactOrContactPersonForNewOffer;
			isNew = offer == null;
		}

		private Offer offer;
		private bool isNew;

		private TextEditElement offerNoElement;
		private TextEditElement descriptionElement;
		private PickerEditElement assignedToElement;
		private TextEditElement notesElement;
		
		protected override async Task<List<IElement>> GetElements()
		{
			List<UserBase> assignedToValues;

			if (offerToLoad != null)
			{
				OffersResponse response = await Client.GetAsync<OffersResponse>(new OffersRequest()
				{
					Kind = OffersRequestKinds.Offer,
					Guid = offerToLoad.Guid
				});

				offer = response.Offer;
				assignedToValues = response.AssignedToValues;
			}
			else
			{
				// Without a contact or contact person, the current user's Guid is sent as the
				// parent for the new offer.
				OffersResponse response = await Client.GetAsync<OffersResponse>(new OffersRequest()
				{
					Kind = OffersRequestKinds.Offer,
					Parent = contactOrContactPersonForNewOffer != null ? contactOrContactPersonForNewOffer.Guid : Client.User.Guid
				});

				offer = response.Offer;
				assignedToValues = response.AssignedToValues;
			}

			List<IElement> elements = new List<IElement>();

			// If the server returned no offer, an empty list is returned and the editor fields
			// stay unset.
			if (offer != null)
			{
				offer.LinkSubEntries();

				elements.Add(new HeaderElement(Localization.GetString("General")));

				offerNoElement = new TextEditElement(Text.Trim(offer.OfferNo), false, Localization.GetString("Offer.OfferNo"));
				elements.Add(offerNoElement);

				descriptionElement = new TextEditElement(Text.Trim(offer.Description), false, Localization.GetString("Description"));
				elements.Add(descriptionElement);

				assignedToElement = new PickerEditElement(Localization.GetString("AssignedTo"), offer.AssignedTo, assignedToValues);
				assignedToElement.Image = Client.ImageFromName("UserGroup");
				assignedToElement.TextColor = Color.ForegroundGray;
				elements.Add(assignedToElement);

				// The contact section appears only when the offer has a contact or contact person,
				// and it is display-only.
				if (offer.ContactOrContactPerson != null)
				{
					elements.Add(new HeaderElement(Localization.GetString("ContactOrContactPerson")));
					elements.Add(new ContactOrContactPersonElement(offer.ContactOrContactPerson));
				}

				elements.Add(new HeaderElement(Localization.GetString("Notes")));
				
				notesElement = new TextEditElement(Text.Trim(offer.Notes), true, "");
				notesElement.MaximumHeight = ZENREREX.Core.UI.Height.ForNormal;
				elements.Add(notesElement);
			}

			return elements;
		}


		/// <summary>
		/// Drops the references to the form elements before the base class disposes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			offerNoElement = null;
			descriptionElement = null;
			assignedToElement = null;
			notesElement = null;

			base.Dispose(disposing);
		}


		/// <summary>
		/// Only new offers get initial focus, on the description.
		/// </summary>
		protected override void ActivateFirstElement()
		{
			if (isNew)
			{
				FocusElement(descriptionElement);
			}
		}


		/// <summary>
		/// Copies only the Guid, number, description, assignee and notes, so nothing else on the
		/// offer can register as a change. Notes get line breaks normalized and are trimmed; the
		/// number and description are taken as typed.
		/// </summary>
		private Offer GetOffer()
		{
			Offer offer = new Offer();
			offer.Guid = this.offer.Guid;
			offer.OfferNo = offerNoElement.Text;
			offer.Description = descriptionElement.Text;

			if (assignedToElement.Value is UserBase)
				offer.AssignedTo = (UserBase)assignedToElement.Value;
			else
				offer.AssignedTo = null;

			offer.Notes = notesElement.Text != null ? Text.NormalizeLineBreaks(notesElement.Text).Trim() : null;
			return offer;
		}


		/// <summary>
		/// Rebuilds the offer from the form on every read and compares it with the loaded offer.
		/// </summary>
		public override bool Modified
		{
			get
			{
				return IsDifferent(offer, GetOffer());
			}
		}


		/// <summary>
		/// Returns true without a request when nothing changed. Unlike the history entry, no parent
		/// is sent, only Add or Set with the changed offer. On success, listeners are refreshed
		/// with the returned offer; on failure, the error is kept in saveErrorMessage and false is
		/// returned.
		/// </summary>
		public override async Task<bool> Save()
		{
			bool anyModifications;
			Offer changedOffer = (Offer)GetDifferences((ObjectWithoutGuidBase)offer, GetOffer(), isNew, out anyModifications);

			if (!anyModifications)
				return true;

			OffersActionsResponse response = await Client.PostOrGetAsync<OffersActionsResponse>(new OffersActionsRequest()
			{
				Kind = isNew ? OffersActionsRequestKinds.AddOffer : OffersActionsRequestKinds.SetOffer,
				Offer = changedOffer
			});

			if (response.Ok)
			{
				if (response.Offer != null)
				{
					await Refreshs.InvokeRefreshOffer(response.Offer, response.ShowForUsersAndGroups, response.ShowForContactsAndContactPersons);
				}

				return true;
			}
			else
			{
				saveErrorMessage = response.Error;

				return false;
			}
		}
	}
}
