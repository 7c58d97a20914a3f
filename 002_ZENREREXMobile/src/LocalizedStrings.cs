/*
 * Looks up a fixed set of localized UI labels once and exposes them through read-only static
 * properties. Each value is fetched from Localization when the static fields are initialized and
 * never changes afterwards, so a translation lookup made later with a different language would not
 * be reflected here.
 */
using ZENREREX.Core;

namespace ZENREREX.Mobile
{
    public static class LocalizedStrings
    {
        /// <summary>
        /// Static initializers run once per type, so each key is looked up a single time, however
        /// often a property is read.
        /// </summary>
        private static string search = Localization.GetString("Search");
        private static string edit = Localization.GetString("Edit");
        private static string remove = Localization.GetString("Remove");
        private static string delete = Localization.GetString("Delete");
        private static string select = Localization.GetString("Select");
        private static string cancel = Localization.GetString("Cancel");
        private static string done = Localization.GetString("Done");
        /// <summary>
        /// The underscore is needed because "new" is a C# keyword and cannot be used as a field
        /// name.
        /// </summary>
        private static string _new = Localization.GetString("New");
        private static string add = Localization.GetString("Add");
        private static string close = Localization.GetString("Close");
        private static string newEmail = Localization.GetString("NewEmail");
        private static string notKnown = Localization.GetString("NotKnown");
        private static string unknown = Localization.GetString("Unknown");
        private static string withoutDate = Localization.GetString("WithoutDate");
        /// <summary>
        /// Same key as withoutDate, but fetched through the lower-case lookup so it can sit inside
        /// a sentence.
        /// </summary>
        private static string withoutDateLower = Localization.GetStringLower("WithoutDate");
        private static string today = Localization.GetString("Today");
        private static string yesterday = Localization.GetString("Yesterday");
        private static string dayBeforeYesterday = Localization.GetString("DayBeforeYesterday");
        private static string tomorrow = Localization.GetString("Tomorrow");
        private static string dayAfterTomorrow = Localization.GetString("DayAfterTomorrow");

        public static string Search { get { return search; } }
        public static string Edit { get { return edit; } }
        public static string Remove { get { return remove; } }
        public static string Delete { get { return delete; } }
        public static string Select { get { return select; } }
        public static string Cancel { get { return cancel; } }
        public static string Done { get { return done; } }
        public static string New { get { return _new; } }
        public static string Add { get { return add; } }
        public static string Close { get { return close; } }
        public static string NewEmail { get { return newEmail; } }
        public static string NotKnown { get { return notKnown; } }
        public static string Unknown { get { return unknown; } }
        public static string WithoutDate { get { return withoutDate; } }
        public static string WithoutDateLower { get { return withoutDateLower; } }
        public static string Today { get { return today; } }
        public static string Yesterday { get { return yesterday; } }
        public static string DayBeforeYesterday { get { return dayBeforeYesterday; } }
        public static string Tomorrow { get { return tomorrow; } }
        public static string DayAfterTomorrow { get { return dayAfterTomorrow; } }
    }
}
