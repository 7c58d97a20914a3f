/*
 * Shows one history entry as a grouped list with selection disabled, optionally offering an edit
 * action, and keeps open views in step with app-wide refresh and remove events. Static handlers
 * ignore null entries and empty Guids, then pass the event to each container from GetContainers.
 * Each instance acts only when its own entry's Guid matches: it swaps in the new entry and
 * refreshes its list, or closes itself on removal.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using Microsoft.AppCenter.Analytics;


namespace ZENREREX.Mobile.Containers
{
	public class HistoryEntryContainer : ElementListContainer<Lists.HistoryEntryGroupedList>
	{
		private HistoryEntryBase historyEntry;


		/// <summary>
		/// Runs once per type, so the event handlers are subscribed a single time however many
		/// containers are created.
		/// </summary>
		static HistoryEntryContainer()
		{
			Refreshs.RefreshHistoryEntry += RefreshHistoryEntry;
			Refreshs.RemoveHistoryEntry += RemoveHistoryEntry;
		}


		public HistoryEntryContainer(HistoryEntryBase historyEntry)
		{
			// Records the entry's Guid, or an empty Guid when it has none, and the text "null"
			// when no entry was given.
			Analytics.TrackEvent(nameof(HistoryEntryContainer), new Dictionary<string, string>
			{
				["historyEntry"] = (ObjectBase)historyEntry != (ObjectBase)null ? historyEntry.Guid.GetValueOrDefault(Guid.Empty).ToString() : "null"
			});

			this.historyEntry = historyEntry;

			Title = Localization.GetString("HistoryEntry");

			DisableSelection = true;
		}


		public HistoryEntryBase HistoryEntry => historyEntry;

		protected override Lists.HistoryEntryGroupedList CreateElementList()
		{
			return new Lists.HistoryEntryGroupedList(historyEntry);
		}

		protected override void SetActions()
		{
			base.SetActions();

			// The edit action appears only when the list and its entry exist and the feature is
			// on; it is enabled only when CanModify is true, with null counting as false.
			if (List is not null && (ObjectBase)List.HistoryEntry != (ObjectBase)null && Features.ModifyHistoryEntries)
			{
				SetEditAction(HandleEditAction, ((HistoryEntryBase)List.HistoryEntry).CanModify.GetValueOrDefault());
			}
		}

		private async Task HandleEditAction()
		{
			await historyEntry.Edit();
		}

		protected override Options GetOptions()
		{
			return List.GetOptions(this);
		}


		/// <summary>
		/// The two Guid lists match the event's signature but are not used here.
		/// </summary>
		private static async Task RefreshHistoryEntry(HistoryEntry historyEntry, List<Guid> showForContactsAndContactPersons, List<Guid> showForProjects)
		{
			if ((ObjectBase)historyEntry == (ObjectBase)null || !historyEntry.Guid.HasValue || historyEntry.Guid.Value == Guid.Empty)
				return;

			foreach (HistoryEntryContainer container in GetContainers())
			{
				await container.DoRefreshHistoryEntry(historyEntry);
			}
		}

		private async Task DoRefreshHistoryEntry(HistoryEntry historyEntry)
		{
			if ((ObjectBase)historyEntry == (ObjectBase)null || !historyEntry.Guid.HasValue || historyEntry.Guid.Value == Guid.Empty)
				return;

			if (List is null || List.Elements is null)
				return;

			if ((ObjectBase)this.historyEntry != (ObjectBase)null)
			{
				if (this.historyEntry.Guid == historyEntry.Guid)
				{
					// Replacing the field means later edits through HandleEditAction act on the
					// refreshed entry.
					this.historyEntry = historyEntry;
					await List.RefreshHistoryEntry(historyEntry);
				}
			}
		}

		private static async Task RemoveHistoryEntry(Guid historyEntry)
		{
			if (historyEntry == Guid.Empty)
				return;

			foreach (HistoryEntryContainer container in GetContainers())
			{
				await container.DoRemoveHistoryEntry(historyEntry);
			}
		}

		private async Task DoRemoveHistoryEntry(Guid historyEntry)
		{
			if (historyEntry == Guid.Empty)
				return;

			if ((ObjectBase)this.historyEntry != (ObjectBase)null)
			{
				if (this.historyEntry.Guid == historyEntry)
				{
					await Close();
				}
			}
		}
	}
}
