/*
 * Email account with an optional send flag, shown as its trimmed address.
 */
using ZENREREX.Core;

namespace ZENREREX.Mobile
{
    public class EmailAccount : ObjectBase
    {
        public string EmailAddress { get; set; }

        public bool? CanSend { get; set; }

        public override string ToString()
        {
            return Text.Trim(EmailAddress);
        }
    }
}
