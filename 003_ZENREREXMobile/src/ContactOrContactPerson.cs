/*
 * Holds the record fields that contacts and contact persons share, and derives display values from
 * them: a default address, phone number and email, a gender, and a formatted name. The derived
 * properties are marked IgnoreDataMember, so they are left out of serialization and recomputed
 * from the stored data on each read. Behaviour that differs between the two kinds is picked with
 * runtime checks against Contact and ContactPerson. All ToString overloads end in the
 * three-argument form, which reads Gender to choose the title text.
 */
using System;
using System.Collections.Generic;
using ZENREREX.Core;

namespace ZENREREX.Mobile
{
  public class ContactOrContactPerson : ContactBase
	{
		// General tab
		[Association]
		public Salutation Salutation { get; set; }

		[Association]
		public Title Title { get; set; }

		public string Name2 { get; set; }

		public string MatchCode { get; set; }

    [IgnoreDifference]
    public string ContactName { get; set; }

		public string LetterSalutation { get; set; }

		public List<PhoneNumber> PhoneNumbers { get; set; }

		public List<EmailAddress> EmailAddresses { get; set; }

		public string Website { get; set; }

		// Notes tab
		public string Notes { get; set; }

		// Other tab
		public DateTime? Birthday { get; set; }

		public bool? ShowBirthdayInOverview { get; set; }

		public DateTime? Anniversary { get; set; }

		[IgnoreDifference]
		public DateTime? FirstContact { get; set; }

		[IgnoreDifference]
		public Guid? FirstContactGuid { get; set; }

		[IgnoreDifference]
		public DateTime? LastContact { get; set; }

		[IgnoreDifference]
		public Guid? LastContactGuid { get; set; }

		[IgnoreDifference]
		public bool? HasRelationships { get; set; }

		// Attributes tab
		public List<ContactAttribute> Attributes { get; set; }

    
    [System.Runtime.Serialization.IgnoreDataMember]
    public Address DefaultAddress
    {
      // For a Contact this is the first non-null address whose IsDefault is true, with a null
      // IsDefault counting as false. For a ContactPerson it is ContactAddress when set, otherwise
      // Address. It returns null when nothing matches, when the list is null, or for any other
      // subtype.
      get
      {
        if (this is Contact)
        {
          Contact contact = this as Contact;
          if (contact.Addresses != null)
          {
            foreach (var tempAddress in contact.Addresses)
            {
              if (tempAddress != null)
              {
                if (tempAddress.IsDefault.GetValueOrDefault())
                  return tempAddress;
              }
            }
          }
        }
        else if (this is ContactPerson)
        {
          var contactPerson = this as ContactPerson;
          if (contactPerson.ContactAddress != null)
            return contactPerson.ContactAddress;
          else if (contactPerson.Address != null)
            return contactPerson.Address;
        }

        return null;
      }
    }

    [System.Runtime.Serialization.IgnoreDataMember]
    public PhoneNumber DefaultPhoneNumber
    {
      // Returns the first non-null number flagged IsDefault, or null. If several numbers are
      // flagged, list order decides which one wins.
      get
      {
        if (PhoneNumbers != null)
        {
          foreach (var phoneNumber in PhoneNumbers)
          {
            if (phoneNumber != null)
            {
              if (phoneNumber.IsDefault.GetValueOrDefault())
                return phoneNumber;
            }
          }
        }

        return null;
      }
    }

    [System.Runtime.Serialization.IgnoreDataMember]
    public EmailAddress DefaultEmailAddress
    {
      // Same rule as DefaultPhoneNumber, applied to the email list.
      get
      {
        if (EmailAddresses != null)
        {
          foreach (var emailAddress in EmailAddresses)
          {
            if (emailAddress != null)
            {
              if (emailAddress.IsDefault.GetValueOrDefault())
                return emailAddress;
            }
          }
        }

        return null;
      }
    }

    /// <summary>
    /// Points each owned sub-entry's ContactOrContactPerson back at this object. A Contact links
    /// all of its addresses; a ContactPerson links only Address, not ContactAddress. Phone numbers
    /// and email addresses are linked for both kinds.
    /// </summary>
    public virtual void LinkSubEntries()
    {
      if (this is Contact)
      {
        Contact contact = this as Contact;
        if (contact.Addresses != null)
        {
          foreach (Address subEntry in contact.Addresses)
            subEntry.ContactOrContactPerson = this;
        }
      }
      else if (this is ContactPerson)
      {
        var contactPerson = this as ContactPerson;
        if (contactPerson.Address != null)
          contactPerson.Address.ContactOrContactPerson = this;
      }

      if (PhoneNumbers != null)
      {
        foreach (PhoneNumber subEntry in PhoneNumbers)
          subEntry.ContactOrContactPerson = this;
      }

      if (EmailAddresses != null)
      {
        foreach (EmailAddress subEntry in EmailAddresses)
          subEntry.ContactOrContactPerson = this;
      }
		}

    [System.Runtime.Serialization.IgnoreDataMember]
    public ContactGenders Gender
		{
			// A gender set on the salutation wins. Without one, a ContactPerson falls back to Male
			// and any other kind to Unknown.
			get
      {
        if (this.Salutation != null)
        {
          if(this.Salutation.Gender.HasValue)
            return this.Salutation.Gender.Value;
        }

        if (this is ContactPerson) return ContactGenders.Male;

				return ContactGenders.Unknown;
			}
		}

    /// <summary>
    /// Name comes first only for an entry that is not a ContactPerson and whose gender resolves to
    /// Unknown.
    /// </summary>
    public override string ToString()
    {
      return ToString(ContactGenders.Unknown == Gender && !(this is ContactPerson));
    }

    /// <summary>
    /// Uses the full title name rather than the prefix.
    /// </summary>
    public string ToString(bool nameFirst)
    {
      return ToString(nameFirst, false);
    }

    public string ToString(bool nameFirst, bool useJustTitlePrefix)
    {
      var name = Text.Trim(Name);
      var name2 = Text.Trim(Name2);
      string title = null;

      // title stays null when there is no Title or the gender is Unknown. A female gender takes
      // the female text and falls back to the male text when that is empty; every other gender
      // takes the male text. useJustTitlePrefix switches from the Name fields to the Prefix
      // fields.
      if (Title != null && ContactGenders.Unknown != Gender)
      {
        if (ContactGenders.Female == Gender)
        {
          if (useJustTitlePrefix) title = Text.Trim(Title.PrefixFemale);
          else title = Text.Trim(Title.NameFemale);

          if (title.Length == 0)
          {
            if (useJustTitlePrefix) title = Text.Trim(Title.PrefixMale);
            else title = Text.Trim(Title.NameMale);
          }
        }
        else
        {
          if (useJustTitlePrefix) title = Text.Trim(Title.PrefixMale);
          else title = Text.Trim(Title.NameMale);
        }
      }

      string result;

      // Example with Name "X", Name2 "Y" and title "T": nameFirst gives "X, T Y", otherwise "T Y
      // X"; without a title the results are "X, Y" or "Y X". With no Name, the result is "T Y" or
      // just Y whatever nameFirst says.
      if (name.Length > 0)
      {
        if (name2.Length > 0)
        {
          if (nameFirst)
          {
            if (title != null && title.Length > 0) result = name + ", " + title + " " + name2;
            else result = name + ", " + name2;
          }
          else
          {
            if (title != null && title.Length > 0) result = title + " " + name2 + " " + name;
            else result = name2 + " " + name;
          }
        }
        else
        {
          if (title != null && title.Length > 0)
          {
            if (nameFirst) result = name + ", " + title;
            else result = title + " " + name;
          }
          else
          {
            result = name;
          }
        }
      }
      else
      {
        if (title != null && title.Length > 0) result = title + " " + name2;
        else result = name2;
      }

      return result;
    }
  }
}
