/*
 * Email template with a name and an optional default flag, shown as its trimmed name.
 */
using ZENREREX.Core;

namespace ZENREREX.Mobile
{
    public class EmailTemplate : ObjectBase
    {
        public string Name { get; set; }

        public bool? IsDefault { get; set; }

        public override string ToString()
        {
            return Text.Trim(Name);
        }
    }
}
