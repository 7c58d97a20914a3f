/*
 * Joins a contact person to one responsibility; the back-reference is not serialized, and the text
 * form is the responsibility's, or empty when none is set.
 */
namespace ZENREREX.Mobile
{
	public class ContactPersonResponsibility : ObjectBase
	{
    [System.Runtime.Serialization.IgnoreDataMember]
    public ContactOrContactPerson ContactOrContactPerson { get; set; }

		[Association]
		public ContactPersonsResponsibility Responsibility { get; set; }

		public override string ToString()
		{
			if (Responsibility != null) return Responsibility.ToString();

			return "";
		}
	}
}
