/*
 * Builds a read-only, grouped view of a contact's or contact person's properties as UI list
 * elements. The constructor stores the object, and the GroupedList base obtains the rows through
 * the overridden GetElements. Contacts get classification and company rows. Contact persons get
 * one row per responsibility. Both get one row per attribute, and every row is created with
 * Clickable set to false.
 */
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using Color = ZENREREX.Core.UI.Color;

namespace ZENREREX.Mobile.Lists
{
    /// <summary>
    /// This class represents the list of contact properties.
    /// </summary>
    public class ContactPropertiesList : GroupedList
    {
        /// <summary>
        /// Set only by the constructor. GetElements reads it each time it builds the rows, so it
        /// decides which sections appear.
        /// </summary>
        private ContactOrContactPerson contactOrContactPerson;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactPropertiesList"/> class.
        /// </summary>
        /// <param name="contactOrContactPerson">The contact or contact person for which the list is generated.</param>
        public ContactPropertiesList(ContactOrContactPerson contactOrContactPerson)
        {
            this.contactOrContactPerson = contactOrContactPerson;
            // Turns off pull-to-refresh, so the rows are built from the object passed in and are
            // not reloaded by that gesture.
            PullToRefresh = false;
        }

        /// <summary>
        /// Read-only access to the object the list was built for. No setter exists, so the shown
        /// sections cannot change after construction.
        /// </summary>
        public ContactOrContactPerson ContactOrContactPerson { get { return contactOrContactPerson; } }

        /// <summary>
        /// Gets all elements of the list.
        /// </summary>
        /// <returns>All elements of the list.</returns>
        protected override async Task<System.Collections.Generic.List<IElement>> GetElements()
        {
            // Rows are added in display order, with each HeaderElement starting a new group for
            // the rows that follow it.
            System.Collections.Generic.List<IElement> elements = new System.Collections.Generic.List<IElement>();

            // The Contact and ContactPerson checks are independent ifs. An object matching neither
            // still gets the Attributes section.
            if (contactOrContactPerson is Contact)
            {
                Contact contact = (Contact)contactOrContactPerson;

                elements.Add(new HeaderElement(Localization.GetString("Classification")));
                // Every property row pairs a localized gray caption with its value. A null value
                // is shown as an empty string, so the row still appears with a blank value instead
                // of being dropped.
                elements.Add(new LabelWithRightLabelElement(Localization.GetString("Classification.Type"), Color.ForegroundGray, contact.Type != null ? contact.Type.ToString() : "", Color.Foreground)
                {
                    Clickable = false
                });
                // Abc, LegalForm, VatId and TradeRegister are used as strings directly, without
                // ToString.
                elements.Add(new LabelWithRightLabelElement(Localization.GetString("Classification.Abc"), Color.ForegroundGray, contact.Abc != null ? contact.Abc : "", Color.Foreground)
                {
                    Clickable = false
                });
                elements.Add(new LabelWithRightLabelElement(Localization.GetString("Classification.Industry"), Color.ForegroundGray, contact.Industry != null ? contact.Industry.ToString() : "", Color.Foreground)
                {
                    Clickable = false
                });
                elements.Add(new LabelWithRightLabelElement(Localization.GetString("Classification.State"), Color.ForegroundGray, contact.State != null ? contact.State.ToString() : "", Color.Foreground)
                {
                    Clickable = false
                });
                elements.Add(new LabelWithRightLabelElement(Localization.GetString("Classification.Origin"), Color.ForegroundGray, contact.Origin != null ? contact.Origin.ToString() : "", Color.Foreground)
                {
                    Clickable = false
                });


                elements.Add(new HeaderElement(Localization.GetString("CompanyInformation")));
                elements.Add(new LabelWithRightLabelElement(Localization.GetString("CompanyInformation.LegalForm"), Color.ForegroundGray, contact.LegalForm != null ? contact.LegalForm : "", Color.Foreground)
                {
                    Clickable = false
                });
                elements.Add(new LabelWithRightLabelElement(Localization.GetString("CompanyInformation.VatId"), Color.ForegroundGray, contact.VatId != null ? contact.VatId : "", Color.Foreground)
                {
                    Clickable = false
                });
                elements.Add(new LabelWithRightLabelElement(Localization.GetString("CompanyInformation.TradeRegister"), Color.ForegroundGray, contact.TradeRegister != null ? contact.TradeRegister : "", Color.Foreground)
                {
                    Clickable = false
                });
                // FoundedIn, Employees and TurnOver are nullable values, so .Value is read only
                // after the null check.
                elements.Add(new LabelWithRightLabelElement(Localization.GetString("CompanyInformation.FoundedIn"), Color.ForegroundGray, contact.FoundedIn != null ? contact.FoundedIn.Value.ToString() : "", Color.Foreground)
                {
                    Clickable = false
                });
                elements.Add(new LabelWithRightLabelElement(Localization.GetString("CompanyInformation.Employees"), Color.ForegroundGray, contact.Employees != null ? contact.Employees.Value.ToString() : "", Color.Foreground)
                {
                    Clickable = false
                });
                // The standard "N" format shows group separators and, by default, two decimals in
                // the current culture. For example, 1234567.5 becomes "1,234,567.50" under en-US.
                elements.Add(new LabelWithRightLabelElement(Localization.GetString("CompanyInformation.AnnualTurnover"), Color.ForegroundGray, contact.TurnOver != null ? contact.TurnOver.Value.ToString("N") : "", Color.Foreground)
                {
                    Clickable = false
                });
            }

            if (contactOrContactPerson is ContactPerson)
            {
                ContactPerson contactPerson = (ContactPerson)contactOrContactPerson;

                // This header is added even when the person has no responsibilities, so the
                // section then shows only its title.
                elements.Add(new HeaderElement(Localization.GetString("Responsibilities")));

                // A null list and an empty list are handled the same way: no rows follow the
                // header.
                if (contactPerson.Responsibilities != null && contactPerson.Responsibilities.Count > 0)
                {
                    foreach (ContactPersonResponsibility contactPersonResponsibility in contactPerson.Responsibilities)
                    {
                        // Each responsibility is shown through its own ToString, one non-clickable
                        // label per item, in the collection's order.
                        elements.Add(new LabelElement(contactPersonResponsibility.ToString())
                        {
                            Clickable = false
                        });
                    }
                }
            }

            // The Attributes header is added for every object, whatever its type and even when it
            // has no attributes.
            elements.Add(new HeaderElement(Localization.GetString("Attributes")));

            if (contactOrContactPerson.Attributes != null && contactOrContactPerson.Attributes.Count > 0)
            {
                foreach (ContactAttribute contactAttribute in contactOrContactPerson.Attributes)
                {
                    elements.Add(new LabelElement(contactAttribute.ToString())
                    {
                        Clickable = false
                    });
                }
            }

            // Nothing in this method is awaited, so the returned task already holds the finished
            // list.
            return elements;
        }
    }
}
