/*
 * Holds one postal address of a contact or contact person, with an emptiness test and a one-line
 * display form. ToString joins the country code, zip and city, then adds the street after a comma;
 * empty parts are dropped with their separators.
 */
using System;

using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile
{
	public partial class Address : ObjectBase
	{
		[System.Runtime.Serialization.IgnoreDataMember()]
		public ContactOrContactPerson ContactOrContactPerson { get; set; }

		public bool? IsDefault { get; set; }
		
		[ZENREREX.Mobile.Association()]
		public AddressType Type { get; set; }
		
		public string Street { get; set; }
		
		public string Zip { get; set; }
		
		public string City { get; set; }
		
		[ZENREREX.Mobile.Association()]
		public Country Country { get; set; }

		[System.Runtime.Serialization.IgnoreDataMember()]
		public Image Image { get { return Client.ImageFromName("Address"); }}

		[System.Runtime.Serialization.IgnoreDataMember()]
		public override bool IsEmpty
		{
			get
			{
				// Only street, zip and city are tested here; when any of them has text, the base
				// class's IsEmpty rule decides.
				if (Text.Trim(Street).Length == 0 && Text.Trim(Zip).Length == 0 && Text.Trim(City).Length == 0)
					return true;

				return base.IsEmpty;
			}
		}

		public override string ToString()
		{
			// Example: ISOCode "DE", Zip "10115", City "Berlin", Street "Main St 1" gives
			// "DE-10115 Berlin, Main St 1". The outer trim removes the joining space when zip or
			// city is blank.
			string s1 = Text.Trim(Text.Trim(Zip) + " " + Text.Trim(City));
			if (Country != null)
			{
				string s = Text.Trim(Country.ISOCode);
				if (s.Length > 0)
					s1 = s + "-" + s1;
			}
			string s2 = Text.Trim(Street);
			if (s2.Length > 0)
				if (s1.Length > 0)
					return s1 + ", " + s2;
				else
					return s2;
			else if (s1.Length > 0)
				return s1;
			else
				return "";
		}
	}
}
