using ZENREREX.Core;
using ZENREREX.Mobile.Server;
using System;
using System.Runtime.Serialization;

namespace ZENREREX.Mobile
{
    /// <summary>
    /// Represents a recipient of an e-mail message.
    /// </summary>
    public class Recipient : ObjectWithoutGuidBase
    {
        #region PROPERTIES

        /// <summary>
        /// The kind of the recipient.
        /// </summary>
        public RecipientKinds? Kind { get; set; }

        /// <summary>
        /// The unique identifier of the recipient if this is a contact, a contact person, a user or a category.
        /// </summary>
        public Guid? Guid { get; set; }

        /// <summary>
        /// The name if this is not a pure E-Mail address.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The name2 if this is not a pure E-Mail address.
        /// </summary>
        public string Name2 { get; set; }

        /// <summary>
        /// The name of the contact if this is not a pure E-Mail address and it is a contact.
        /// </summary>
        public string ContactName { get; set; }

        /// <summary>
        /// Flag indicating whether this is a person if this is not a pure E-Mail address.
        /// </summary>
        public bool? IsPerson { get; set; }

        /// <summary>
        /// The E-Mail address.
        /// </summary>
        public string EmailAddress { get; set; }

        #endregion

        /// <summary>
        /// Creates a new recipient.
        /// </summary>
        public Recipient()
        {
        }

        /// <summary>
        /// Creates a new recipient.
        /// </summary>
        /// <param name="contact">The contact on which the recipient should be based.</param>
        public Recipient(ContactBase contact)
        {
            // This call is synchronous and goes to the server from inside the constructor, so it
            // blocks the calling thread until the answer arrives.
            var contactsResponse = Client.Get<ContactsResponse>(new ContactsRequest
            {
                Kind = ContactsRequestKinds.GetContactOrContactPerson,
                Guid = contact.Guid
            });
            // If the server returns neither a contact nor a contact person, the recipient stays
            // empty with no kind and no address.
            if (contactsResponse.Contact != null)
                Fill(contactsResponse.Contact);
            else if (contactsResponse.ContactPerson != null)
                Fill(contactsResponse.ContactPerson);
        }

        /// <summary>
        /// Creates a new recipient.
        /// </summary>
        /// <param name="contactOrContactPerson">The contact or the contact person on which the recipient should be based.</param>
        public Recipient(ContactOrContactPerson contactOrContactPerson)
        {
            // The kind is always set to contact here, for a contact person as well.
            Fill(contactOrContactPerson);
        }

        /// <summary>
        /// Creates a new recipient.
        /// </summary>
        /// <param name="emailAddress">The E-Mail address on which the recipient should be based.</param>
        public Recipient(EmailAddress emailAddress)
        {
            // The address given here replaces the default address that the fill step sets.
            Fill(emailAddress.ContactOrContactPerson);
            EmailAddress = emailAddress.Email;
        }

        /// <summary>
        /// Creates a new recipient.
        /// </summary>
        /// <param name="emailAddress">The E-Mail address on which the recipient should be based.</param>
        public Recipient(string emailAddress)
        {
            // Only the address is set; the name fields stay null, so FullName is empty and the
            // address is what gets displayed.
            Kind = RecipientKinds.EmailAddress;
            EmailAddress = emailAddress;
        }

        /// <summary>
        /// Creates a new recipient.
        /// </summary>
        /// <param name="userOrGroup">The user or user group on which the recipient should be based.</param>
        public Recipient(UserBase userOrGroup)
        {
            Fill(userOrGroup);
        }

        /// <summary>
        /// Creates a new recipient.
        /// </summary>
        /// <param name="category">The category on which the recipient should be based.</param>
        public Recipient(MessagesCategory category)
        {
            Fill(category);
        }

        /// <summary>
        /// Fills the object.
        /// </summary>
        private void Fill(ContactOrContactPerson contactOrContactPerson)
        {
            Kind = RecipientKinds.Contact;
            Guid = contactOrContactPerson.Guid;
            Name = contactOrContactPerson.Name;
            Name2 = contactOrContactPerson.Name2;
            ContactName = contactOrContactPerson.ContactName;
            // Only a male or female gender counts as a person; any other gender value, such as one
            // used for organisations, gives false and changes the name order in FullName.
            IsPerson = contactOrContactPerson.Gender == ContactGenders.Male || contactOrContactPerson.Gender == ContactGenders.Female;
            // Without a default address the address is reset to null, so such a recipient counts
            // as empty.
            if (contactOrContactPerson.DefaultEmailAddress != null)
                EmailAddress = contactOrContactPerson.DefaultEmailAddress.Email;
            else
                EmailAddress = null;
        }

        /// <summary>
        /// Fills the object.
        /// </summary>
        private void Fill(UserBase userOrGroup)
        {
            Kind = RecipientKinds.User;
            Guid = userOrGroup.Guid;
            Name = userOrGroup.Name;
            Name2 = null;
            ContactName = null;
            IsPerson = null;
            // Users and groups get a pseudo address built from their guid in upper case inside
            // braces; it is what equality and IsEmpty see for them.
            EmailAddress = "intern:{" + userOrGroup.Guid.ToString().ToUpper() + "}";
        }

        /// <summary>
        /// Fills the object.
        /// </summary>
        private void Fill(MessagesCategory category)
        {
            Kind = RecipientKinds.Category;
            Guid = category.Guid;
            Name = category.Name;
            Name2 = null;
            ContactName = null;
            IsPerson = null;
            // Categories get a pseudo address of the same shape with another prefix, so a user and
            // a category with the same guid still compare as different.
            EmailAddress = "Kategorie:{" + category.Guid.ToString().ToUpper() + "}";
        }

        /// <summary>
        /// Gets the full name of this recipient.
        /// </summary>
        [IgnoreDataMember]
        public string FullName
        {
            get
            {
                // Is this not a contact?
                string name = Text.Trim(Name);
                // Users, categories and plain addresses show only the trimmed name.
                if (Kind != RecipientKinds.Contact)
                    return name;

                // Get the second name
                string name2 = Text.Trim(Name2);

                // Get the name
                string fullName;
                // Example for a person: Name "Smith", Name2 "Anna" gives "Anna Smith"; otherwise
                // it gives "Smith, Anna".
                if (IsPerson == true)
                    fullName = Text.Trim(name2 + " " + name);
                else
                {
                    // Unlike the person branch, a lone Name2 is used without the comma.
                    if (name.Length > 0)
                    {
                        if (name2.Length > 0)
                            fullName = name + ", " + name2;
                        else
                            fullName = name;
                    }
                    else
                        fullName = name2;
                }

                // Get the name of the contact
                string contactName = Text.Trim(ContactName);

                // Is a contact name available?
                if (contactName.Length > 0)
                    return fullName + " (" + contactName + ")";
                else
                    return fullName;
            }
        }

        /// <summary>
        /// Gets the full name of this recipient with the name as the first.
        /// </summary>
        [IgnoreDataMember]
        public string FullNameNameFirst
        {
            // Same as FullName, except that the name always comes first, for persons too.
            get
            {
                // Is this not a contact?
                string name = Text.Trim(Name);
                if (Kind != RecipientKinds.Contact)
                    return name;

                // Get the second name
                string name2 = Text.Trim(Name2);

                // Get the name
                string fullName;
                // Example: Name "Smith", Name2 "Anna", ContactName "Acme" gives "Smith, Anna
                // (Acme)".
                if (name.Length > 0)
                {
                    if (name2.Length > 0)
                        fullName = name + ", " + name2;
                    else
                        fullName = name;
                }
                else
                    fullName = name2;

                // Get the name of the contact
                string contactName = Text.Trim(ContactName);

                // Is a contact name available?
                if (contactName.Length > 0)
                    return fullName + " (" + contactName + ")";
                else
                    return fullName;
            }
        }

        /// <summary>
        /// Gets the full name if this is not a pure E-Mail address, else the E-Mail address.
        /// </summary>
        [IgnoreDataMember]
        public string NameOrEmailAddress
        {
            // A recipient with no usable name falls back to its trimmed address, or an empty
            // string if there is none.
            get
            {
                // Get the full name
                string nameOrEmailAddress = this.FullName;

                // Should the E-Mail address be shown?
                if (nameOrEmailAddress.Length == 0)
                    nameOrEmailAddress = Text.Trim(EmailAddress);

                // Report success
                return nameOrEmailAddress;
            }
        }

        /// <summary>
        /// Shows the complete name if this is not a pure E-Mail address, else the E-Mail address.
        /// </summary>
        public override string ToString()
        {
            // Get the full name
            string fullName = FullName;

            // Is the full name available?
            if (fullName.Length > 0)
            {
                // Is the E-Mail address available too?
                if (EmailAddress != null && EmailAddress.Trim().Length > 0)
                    return fullName + " (" + EmailAddress.Trim() + ")";
                else
                    return fullName;
            }
            else
            {
                // Is the E-Mail address available?
                if (EmailAddress != null && EmailAddress.Trim().Length > 0)
                    return EmailAddress.Trim();
                else
                    return "";
            }
        }

        /// <summary>
        /// Indicates whether the recipient is empty.
        /// </summary>
        [IgnoreDataMember]
        public override bool IsEmpty
        {
            // Only the address decides this; a recipient with a name but no address counts as
            // empty.
            get { return Text.Trim(EmailAddress).Length == 0; }
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object. </param>
        /// <returns>True if the specified object is equal to the current object; false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // If the passed object is the same as this instance, return true.
            if (obj == this)
                return true;

            // If the passed object is null, return false.
            if (obj == null)
                return false;

            // Check the types
            if (!(obj is Recipient))
                return false;
            // Equality compares only the trimmed, lower-cased address, so two recipients with
            // different names but the same address are equal, and two without an address are equal
            // too.
            Recipient other = (Recipient)obj;

            // Check the E-Mail addresses
            if (Text.Trim(other.EmailAddress).ToLower() != Text.Trim(EmailAddress).ToLower())
                return false;

            // The two objects are equal
            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // The hash uses the trimmed, lower-cased address, the same value that equality
            // compares.
            return Text.Trim(EmailAddress).ToLower().GetHashCode();
        }

        /// <summary>
        /// Determines whether a specified object is equal to another specified object.
        /// </summary>
        /// <param name="a">The first object to compare.</param>
        /// <param name="b">The second object to compare.</param>
        /// <returns>Returns true if first object is equal to the second object, otherwise false.</returns>
        public static bool operator ==(Recipient a, Recipient b)
        {
            // First, check reference equality.
            if ((object)a == (object)b)
                return true;

            // Are one of the references null?
            if ((object)a == null || (object)b == null)
                return false;

            // Check the E-Mail addresses
            if (Text.Trim(a.EmailAddress).ToLower() != Text.Trim(b.EmailAddress).ToLower())
                return false;

            // The two objects are equal
            return true;
        }

        /// <summary>
        /// Determines whether a specified object is not equal to another specified object.
        /// </summary>
        /// <param name="a">The first object to compare.</param>
        /// <param name="b">The second object to compare.</param>
        /// <returns>Returns true if first object is not equal to the second object, otherwise false.</returns>
        public static bool operator !=(Recipient a, Recipient b)
        {
            // First, check reference equality.
            if ((object)a == (object)b)
                return false;

            // Are one of the references null?
            if ((object)a == null || (object)b == null)
                return true;

            // Check the E-Mail addresses
            if (Text.Trim(a.EmailAddress).ToLower() != Text.Trim(b.EmailAddress).ToLower())
                return true;

            // The two objects are equal
            return false;
        }
    }
}
