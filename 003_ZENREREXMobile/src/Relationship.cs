using ZENREREX.Core;
using System;

namespace ZENREREX.Mobile
{
    /// <summary>
    /// Represents a relationship.
    /// </summary>
    public class Relationship : ObjectBase
    {
        /// <summary>
        /// References the source.
        /// </summary>
        [Association]
        public ContactForList Source { get; set; }

        /// <summary>
        /// References the destination.
        /// </summary>
        [Association]
        public ContactForList Destination { get; set; }

        /// <summary>
        /// References the relationship type.
        /// </summary>
        [Association]
        public RelationshipType Type { get; set; }

        /// <summary>
        /// References the reverse relationship type.
        /// </summary>
        [Association]
        public RelationshipType ReverseType { get; set; }

        /// <summary>
        /// Shows the base representation of the relationship.
        /// </summary>
        public override string ToString()
        {
            // Kept explicit so the parameterless overload stays next to the contact-specific one.
            return base.ToString();
        }

        /// <summary>
        /// Shows the source if the destination is the given contact or contact person, else the destination if it is not null, else nothing.
        /// </summary>
        /// <param name="forContactOrContactPerson">The contact or contact person, for which the string should be returned.</param>
        public string ToString(ContactBase forContactOrContactPerson)
        {
            // The caller must pass a non-null contact. Its guid is compared with the destination
            // so that the other side of the relationship is shown.
            if (Destination != null && Destination.Guid == forContactOrContactPerson.Guid)
            {
                // A missing source shows as an empty string and does not fall back to the
                // destination.
                if (Source != null)
                    return Source.ToString();
                else
                    return "";
            }
            else
            {
                // This branch is also taken when the given contact is neither source nor
                // destination, so the destination is shown.
                if (Destination != null)
                    return Destination.ToString();
                else
                    return "";
            }
        }
    }

    /// <summary>
    /// Represents a relationship type.
    /// </summary>
    public class RelationshipType : ObjectBase
    {
        /// <summary>
        /// The name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Shows the name.
        /// </summary>
        public override string ToString()
        {
            // Trimmed, so a null or blank name shows as an empty string.
            return Text.Trim(Name);
        }
    }
}
