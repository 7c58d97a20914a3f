/*
 * The full contact record, which adds categories, a parent, an assignee, addresses, bank data, a
 * classification and company details to the shared contact data. LinkSubEntries first runs the
 * base linking. It then points the default contact person back at this contact before calling that
 * person's own LinkSubEntries, so the person's Contact reference is set before its entries are
 * linked. Creating a contact is handed to the static NewContact delegate, optionally with a target
 * category.
 */
namespace ZENREREX.Mobile
{
    ///<summary>Represents a contact in CRM.</summary>
    public class Contact : ContactOrContactPerson
    {
        public delegate Task NewContactEventHandler(ZENREREX.Mobile.ContactsCategory category);
        public static NewContactEventHandler NewContact;

        [IgnoreDifference]
        public ContactsCategory Category { get; set; }

        [IgnoreDifference]
        public List<ContactsCategory> Categories { get; set; }

        [IgnoreDifference]
        public Contact Parent { get; set; }

        [Association]
        public UserBase AssignedTo { get; set; }

        public string Name3 { get; set; }
        public string LetterSalutation2 { get; set; }
        public string Warning { get; set; }

        public List<Address> Addresses { get; set; }

        [IgnoreDifference]
        public bool? HasOtherContactPersons { get; set; }

        [IgnoreDifference]
        public bool? HasInactiveContactPersons { get; set; }

        [IgnoreDifference]
        public ContactPerson DefaultContactPerson { get; set; }

        [IgnoreDifference]
        public bool? HasSubContacts { get; set; }

        public string CustomerNo { get; set; }
        public string VendorNo { get; set; }

        public string BankId { get; set; }
        public string BankName { get; set; }
        public string BankAccount { get; set; }
        public string BankIBAN { get; set; }
        public string BankBIC { get; set; }

        [Association]
        public ContactType Type { get; set; }

        public string Abc { get; set; }

        [Association]
        public ContactIndustry Industry { get; set; }

        [Association]
        public ContactState State { get; set; }

        [Association]
        public ContactOrigin Origin { get; set; }

        public string LegalForm { get; set; }
        public string VatId { get; set; }

        public string TradeRegister { get; set; }

        public bool? TradeRegisterVerified { get; set; }
        /// <summary>
        /// FoundedIn and Employees are short, so neither can hold a value above 32767.
        /// </summary>
        public short? FoundedIn { get; set; }
        public short? Employees { get; set; }
        public double? TurnOver { get; set; }

        [IgnoreDifference]
        public bool? HasERPData { get; set; }


        public override void LinkSubEntries()
        {
            base.LinkSubEntries();
            if (DefaultContactPerson != null)
            {
                DefaultContactPerson.Contact = this;
                DefaultContactPerson.LinkSubEntries();
            }
        }

        public static async Task New()
        {
            // The parameterless form passes a null category to the handler.
            await New(null);
        }

        public static async Task New(ContactsCategory category)
        {
            // When no handler is set, nothing happens and the task completes at once.
            if (NewContact != null) await NewContact(category);
        }
    }
}
