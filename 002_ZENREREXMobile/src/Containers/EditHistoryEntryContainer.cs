/*
 * Builds the edit screen for a history entry, either a new one for a given contact or contact
 * person, or an existing one. Both public constructors go through the private one, which logs an
 * analytics event, picks a localized title by whether an entry was passed, and stores both
 * references for CreateElementList to hand to the grouped list.
 */
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;
using System;
using System.Collections.Generic;

namespace ZENREREX.Mobile.Containers {
  public class EditHistoryEntryContainer : EditElementListContainer<EditHistoryEntryGroupedList> {

    HistoryEntryBase historyEntry;
    ContactBase contactOrContactPersonForNewHistoryEntry;

    /// <summary>
    /// This and KindForNewHistoryEntry are read only inside CreateElementList, so they must be set
    /// before the list is created to take effect.
    /// </summary>
    public string DescriptionForNewHistoryEntry; // optional
    public HistoryEntryKinds? KindForNewHistoryEntry; // optional

    /// <summary>
    /// Used for a new HistoryEntry
    /// </summary>
    public EditHistoryEntryContainer(ContactBase contactOrContactPersonForNewHistoryEntry) :
      this(null, contactOrContactPersonForNewHistoryEntry) {
    }

    /// <summary>
    /// Used to edit an existing HistoryEntry
    /// </summary>
    public EditHistoryEntryContainer(HistoryEntryBase historyEntry) :
      this(historyEntry, null) {
    }

    EditHistoryEntryContainer(HistoryEntryBase historyEntry, ContactBase contactOrContactPersonForNewHistoryEntry) {
      // Logs the entry's Guid, or the text "null" for a new entry; an entry whose Guid has no
      // value is logged as the default Guid.
      Microsoft.AppCenter.Analytics.Analytics.TrackEvent("EditHistoryEntryContainer", new Dictionary<string, string> {
        { "historyEntry", historyEntry != null ? historyEntry.Guid.GetValueOrDefault().ToString() : "null" }
      });
      if (historyEntry == null)
        Title = Localization.GetString("NewHistoryEntry");
      else
        Title = Localization.GetString("EditHistoryEntry");
      this.historyEntry = historyEntry;
      this.contactOrContactPersonForNewHistoryEntry = contactOrContactPersonForNewHistoryEntry;
    }

    protected override EditHistoryEntryGroupedList CreateElementList() {
      return new EditHistoryEntryGroupedList(historyEntry, contactOrContactPersonForNewHistoryEntry) {
        DescriptionForNewHistoryEntry = DescriptionForNewHistoryEntry,
        KindForNewHistoryEntry = KindForNewHistoryEntry
      };
    }

  }
}
