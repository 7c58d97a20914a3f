using ZENREREX.Core;


namespace ZENREREX.Mobile.Lists
{
    /// <summary>
    /// Klasse GroupedList. Zeigt einen simulierten Anruf zu einem TelephoneNumber-Element einer Kontaktperson oder eines Kontakts
    /// </summary>
    public class SimulateCallGroupedList : EditHistoryEntryGroupedList
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public SimulateCallGroupedList(ContactBase contactOrContactPerson, bool incoming) : base(null, contactOrContactPerson)
        {
            // Both call directions create a phone history entry; only the preset description
            // differs.
            if (incoming)
                this.DescriptionForNewHistoryEntry = Localization.GetString("IncomingCall");
            else
                this.DescriptionForNewHistoryEntry = Localization.GetString("OutgoingCall");
            this.KindForNewHistoryEntry = HistoryEntryKinds.Phone;
        }
    }
}
