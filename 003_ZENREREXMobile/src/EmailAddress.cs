/*
 * Email address of a contact or contact person, shown as its trimmed Email text. It counts as
 * empty when that trimmed text has zero length.
 */
using ZENREREX.Core;
using System.Runtime.Serialization;

namespace ZENREREX.Mobile
{
    public class EmailAddress : ObjectBase
    {
        /// <summary>
        /// Not serialized, like Image and IsEmpty.
        /// </summary>
        [IgnoreDataMember]
        public ContactOrContactPerson ContactOrContactPerson { get; set; }

        public bool? IsDefault { get; set; }

        public string Email { get; set; }

        [IgnoreDataMember]
        public Core.UI.Image Image
        {
            get { return Client.ImageFromName("Email"); }
        }

        [IgnoreDataMember]
        public override bool IsEmpty
        {
            // An address whose Email trims to zero length is empty whatever the base class says;
            // any other value defers to base.IsEmpty.
            get
            {
                if (Text.Trim(Email).Length == 0)
                    return true;
                else
                    return base.IsEmpty;
            }
        }

        public override string ToString()
        {
            return Text.Trim(Email);
        }
    }
}
