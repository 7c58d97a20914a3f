using System.Runtime.Serialization;

namespace ZENREREX.Mobile
{
    ///<summary>Repesents a contact attribute.</summary>
    ///<remarks>Is included in <see cref="ZENREREX.Mobile.Contact"/> and <see cref="ZENREREX.Mobile.ContactPerson"/>.</remarks>
    public class ContactAttribute : ObjectBase
    {
        /// <summary>
        /// Not serialized; the owner must set this back reference after loading.
        /// </summary>
        [IgnoreDataMember]
        public ContactOrContactPerson ContactOrContactPerson { get; set; }

        [Association]
        public ContactsAttribute Attribute { get; set; }

        public override string ToString()
        {
            // An attribute without a linked ContactsAttribute shows as an empty string.
            if (Attribute != null) return Attribute.ToString();
            return "";
        }
    }
}
