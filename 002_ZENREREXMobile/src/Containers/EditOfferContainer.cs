/*
 * Builds the edit screen for an offer, either a new one for a given contact or contact person, or
 * an existing one. The public constructors pass into a private one that logs analytics, sets a
 * localized title and stores the references that CreateElementList uses.
 */
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;
using System.Collections.Generic;

namespace ZENREREX.Mobile.Containers {
  public class EditOfferContainer : EditElementListContainer<EditOfferGroupedList> {

    OfferBase offer;
    ContactBase contactOrContactPersonForNewOffer;

    /// <summary>
    /// Used for a new Offer
    /// </summary>
    public EditOfferContainer(ContactBase contactOrContactPersonForNewOffer) :
      this(null, contactOrContactPersonForNewOffer) {
    }

    /// <summary>
    /// Used to edit an existing Offer
    /// </summary>
    public EditOfferContainer(OfferBase offer) :
      this(offer, null) {
    }

    /// <summary>
    /// Through the public constructors, exactly one argument is non-null; a null offer marks a new
    /// offer and selects the NewOffer title.
    /// </summary>
    EditOfferContainer(OfferBase offer, ContactBase contactOrContactPersonForNewOffer) {
      Microsoft.AppCenter.Analytics.Analytics.TrackEvent("EditOfferContainer", new Dictionary<string, string> {
        { "offer", offer != null ? offer.Guid.GetValueOrDefault().ToString() : "null" }
      });
      if (offer == null)
        Title = Localization.GetString("NewOffer");
      else
        Title = Localization.GetString("EditOffer");
      this.offer = offer;
      this.contactOrContactPersonForNewOffer = contactOrContactPersonForNewOffer;
    }

    protected override EditOfferGroupedList CreateElementList() {
      return new EditOfferGroupedList(offer, contactOrContactPersonForNewOffer);
    }

  }
}
