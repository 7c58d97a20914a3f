/*
 * Shows a tabbed list of offers, either for one contact or contact person or, when none is given,
 * for the current user, and keeps that list in step with offer changes raised elsewhere. The
 * static constructor hooks the shared Refreshs.RefreshOffer and Refreshs.RemoveOffer events. Their
 * static handlers pass each event on to every container that GetContainers yields. Each instance
 * then decides from the visibility Guid lists it receives whether to add, refresh or remove the
 * offer in its OffersList. The selected tab sets the list's Done flag, and selection options and
 * deletion work on the OfferElement items of that list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;
using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
    public class OffersContainer : TabbedElementListContainer<OffersList>
    {
        /// <summary>
        /// Scope of the container. Null means the list is built for the current user rather than
        /// for a contact, and the field also chooses which visibility list DoRefreshOffer checks.
        /// </summary>
        ContactOrContactPerson contactOrContactPerson;

        /// <summary>
        /// A static constructor runs once per type before the type is first used, so the handlers
        /// are attached a single time however many containers are opened, and only after the type
        /// has first been touched.
        /// </summary>
        static OffersContainer()
        {
            Refreshs.RefreshOffer += RefreshOffer;
            Refreshs.RemoveOffer += RemoveOffer;
        }

        public OffersContainer() :
            this(null)
        {
        }

        public OffersContainer(ContactOrContactPerson contactOrContactPerson)
        {
            // Logs the opening with the scoping contact's Guid. A contact whose Guid is unset is
            // still logged through GetValueOrDefault, and only a missing contact is sent as the
            // text "null".
            Analytics.TrackEvent(nameof(OffersContainer), new Dictionary<string, string>
            {
                {nameof(contactOrContactPerson), contactOrContactPerson != null ? contactOrContactPerson.Guid.GetValueOrDefault().ToString() : "null"},
            });

            this.contactOrContactPerson = contactOrContactPerson;
            Title = Localization.GetString("Offers");
        }

        public ContactOrContactPerson ContactOrContactPerson { get { return contactOrContactPerson; } }

        /// <summary>
        /// Tab 0 is the active offers and tab 1 the closed ones; this order must match the index
        /// switch in OnSelectedTabIndexChanged.
        /// </summary>
        public override string[] Tabs
        {
            get { return new[] { Localization.GetString("Offers.Active"), Localization.GetString("Offers.Closed"), }; }
        }

        protected override void OnSelectedTabIndexChanged()
        {
            base.OnSelectedTabIndexChanged();

            // Maps the tab to the list filter: index 0 sets Done to false and index 1 sets it to
            // true. Any other index leaves Done as it was.
            switch (SelectedTabIndex)
            {
                case 0:
                    List.Done = false;
                    break;
                case 1:
                    List.Done = true;
                    break;
            }
        }

        protected override OffersList CreateElementList()
        {
            // The list gets the same scope as the container, which may be null.
            return new OffersList(contactOrContactPerson);
        }

        protected override void SetActions()
        {
            base.SetActions();

            // The add action is registered only when the AddOffers feature is on.
            if (Features.AddOffers)
            {
                SetAddAction(HandleAddAction, true);
            }
        }

        private async Task HandleAddAction()
        {
            // A new offer is tied to the container's contact when there is one, and is otherwise
            // created without one.
            if (contactOrContactPerson != null)
            {
                await Offer.New(contactOrContactPerson);
            }
            else
            {
                await Offer.New();
            }
        }

        /// <summary>
        /// Merges the base options with the options the selected offers provide as a group. With
        /// nothing selected, the base result is returned as is and may be null. Otherwise an empty
        /// Options is created if needed. Selected items that are not OfferElement are skipped, so
        /// two offers plus one other element build an Offers set of two.
        /// </summary>
        protected override Options GetOptionsForSelectedElements()
        {
            Options options = base.GetOptionsForSelectedElements();

            List<IElement> selectedElements = List.SelectedElements;
            if (selectedElements.Count > 0)
            {
                if (options == null)
                {
                    options = new Options();
                }

                Offers offers = new Offers();
                foreach (IElement selectedElement in selectedElements)
                {
                    if (selectedElement is OfferElement)
                    {
                        offers.Add(((OfferElement)selectedElement).Offer);
                    }
                }

                Options selectedOptions = offers.GetOptions();
                if (selectedOptions != null)
                {
                    foreach (Option option in selectedOptions)
                    {
                        options.Add(option);
                    }
                }
            }

            return options;
        }

        protected override async Task DeleteElements(List<IDeletableElement> elements)
        {
            Offers offers = new Offers();
            foreach (IDeletableElement element in elements)
            {
                // An element is collected only if it may be deleted, is an offer element and its
                // offer is not already in the set. Selecting the same offer twice therefore
                // deletes it once.
                if (element.CanDelete && element is OfferElement && !offers.Contains(((OfferElement)element).Offer))
                {
                    offers.Add(((OfferElement)element).Offer);
                }
            }

            // BeginUpdates and EndUpdates bracket the delete, and finally makes EndUpdates run
            // even if Delete throws, so the list is never left open in an update.
            List.BeginUpdates();
            try
            {
                await offers.Delete();
            }
            finally
            {
                List.EndUpdates();
            }
        }

        /// <summary>
        /// Static event handler. It drops events for a null offer or one without a usable Guid,
        /// then awaits each container in turn, so containers are updated one after another rather
        /// than at the same time.
        /// </summary>
        static async Task RefreshOffer(Offer offer, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
        {
            if ((offer == null) || !offer.Guid.HasValue || (offer.Guid.Value == Guid.Empty))
            {
                return;
            }

            foreach (OffersContainer container in GetContainers())
            {
                await container.DoRefreshOffer(offer, showForUsersAndGroups, showForContactsAndContactPersons);
            }
        }

        async Task DoRefreshOffer(Offer offer, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
        {
            // The checks are repeated because this instance method is its own entry point. A
            // container whose list or its elements do not exist yet ignores the event.
            if ((offer == null) || !offer.Guid.HasValue || (offer.Guid.Value == Guid.Empty))
            {
                return;
            }

            if ((List == null) || (List.Elements == null))
            {
                return;
            }

            bool showOffer;
            // A contact-scoped container shows the offer when that contact's Guid is in
            // showForContactsAndContactPersons. Otherwise, including a contact with no Guid, the
            // current user's Guid is looked up in showForUsersAndGroups, which needs Client.User
            // to have a Guid. A null list counts as not visible. Example: a container scoped to
            // contact C gets true from [C] and false from an empty list.
            if ((contactOrContactPerson != null) && (contactOrContactPerson.Guid != null))
            {
                showOffer = (showForContactsAndContactPersons != null) && showForContactsAndContactPersons.Contains(contactOrContactPerson.Guid.Value);
            }
            else
            {
                showOffer = (showForUsersAndGroups != null) && showForUsersAndGroups.Contains(Client.User.Guid.Value);
            }

            // If the offer is visible and absent it is added, and if visible and present it is
            // refreshed. If it is not visible it is removed only when listed, so an offer that is
            // neither visible nor listed is left alone.
            if (showOffer)
            {
                if (!List.ContainsOffer(offer))
                {
                    await List.AddOffer(offer);
                }
                else
                {
                    await List.RefreshOffer(offer);
                }
            }
            else if (List.ContainsOffer(offer))
            {
                await List.RemoveOffer(offer);
            }
        }

        /// <summary>
        /// Removal events carry only the Guid. An empty Guid is ignored, and the containers are
        /// handled one at a time.
        /// </summary>
        static async Task RemoveOffer(Guid offer)
        {
            if (offer == Guid.Empty)
            {
                return;
            }

            foreach (OffersContainer container in GetContainers())
            {
                await container.DoRemoveOffer(offer);
            }
        }

        async Task DoRemoveOffer(Guid offer)
        {
            if (offer == Guid.Empty)
            {
                return;
            }

            if ((List == null) || (List.Elements == null))
            {
                return;
            }

            // This path has no ContainsOffer check, so the list's RemoveOffer is called with any
            // non-empty Guid, whether or not that Guid is listed.
            await List.RemoveOffer(offer);
        }
    }
}
