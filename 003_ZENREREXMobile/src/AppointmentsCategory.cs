/*
 * An appointment category with an image and a name; its display text is the trimmed name.
 */
namespace ZENREREX.Mobile
{
    ///<summary>Represents a category of appointments.</summary>
    public class AppointmentsCategory : ObjectWithImageBase
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Core.Text.Trim(Name);
        }
    }
}
