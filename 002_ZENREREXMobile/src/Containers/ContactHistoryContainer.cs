/*
 * Shows the history entries of either a contact or contact person, or a project. Each public
 * constructor passes null for the other, so an instance holds at most one of them. The static
 * constructor subscribes once to the history notifications, and each handler walks every open
 * container from GetContainers so each one can add, refresh or remove the entry in its own list.
 * Adding is offered only for a contact, and the milestone filter only for a contact on server
 * build 167 or later. Removing selected entries is offered only for a project, through a server
 * request after a yes/no confirmation.
 */
using Microsoft.AppCenter.Analytics;
using System.Threading.Tasks;
using System.Collections.Generic;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Lists;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using Int64 = System.Int64;
using String = System.String;
using Decimal = System.Decimal;
using Byte = System.Byte;
using Double = System.Double;
using Guid = System.Guid;

namespace ZENREREX.Mobile.Containers
{
	public class ContactHistoryContainer : ElementListContainer<ContactHistoryList>
	{
		/// <summary>
		/// A static constructor runs once per type, so the handlers are registered a single time
		/// and reach the instances through GetContainers rather than through this.
		/// </summary>
		static ContactHistoryContainer()
		{
			Refreshs.RefreshHistoryEntry += RefreshHistoryEntry;
			Refreshs.RemoveHistoryEntry += RemoveHistoryEntry;
		}


		private ContactOrContactPerson contactOrContactPerson;
		private ProjectBase project;


		public ContactHistoryContainer(ContactOrContactPerson contactOrContactPerson) :
			this(contactOrContactPerson, null)
		{
			// The private constructor runs first, so this event is sent after the fields and title
			// are set; a contact without a Guid is logged as Guid.Empty.
			Analytics.TrackEvent("ContactHistoryContainer", new Dictionary<string, string> { { "contactOrContactPerson", (contactOrContactPerson != null ? (contactOrContactPerson.Guid ?? System.Guid.Empty).ToString() : "null") } });
		}

		public ContactHistoryContainer(ProjectBase project) :
			this(null, project)
		{
			Analytics.TrackEvent("ContactHistoryContainer", new Dictionary<string, string> { { "project", (project != null ? (project.Guid ?? System.Guid.Empty).ToString() : "null") } });
		}

		private ContactHistoryContainer(ContactOrContactPerson contactOrContactPerson, ProjectBase project)
		{
			this.contactOrContactPerson = contactOrContactPerson;
			this.project = project;

			Title = Localization.GetString("History");
		}


		public ContactOrContactPerson ContactOrContactPerson
		{
			get { return contactOrContactPerson; }
		}

		public ProjectBase Project
		{
			get { return project; }
		}


		protected override ContactHistoryList CreateElementList()
		{
			return new ContactHistoryList(contactOrContactPerson, project);
		}

		protected override void SetActions()
		{
			base.SetActions();

			// Project screens never get an add action, since a new entry is created for the
			// contact.
			if (Features.AddHistoryEntries && contactOrContactPerson != null)
			{
				SetAddAction(HandleAddAction);
			}
		}

		private async Task HandleAddAction()
		{
			if (contactOrContactPerson != null)
			{
				await HistoryEntry.New(contactOrContactPerson);
			}
		}

		protected override async Task DeleteElements(List<IDeletableElement> elements)
		{
			await base.DeleteElements(elements);
		}

		protected override OptionsMenu.Options GetOptions()
		{
			OptionsMenu.Options options = new OptionsMenu.Options();

			// Both labels call the same toggle handler; the shown label names the state the list
			// will switch to, opposite to the current ShowOnlyMilestones.
			if (Client.ServerBuild >= 167 && contactOrContactPerson != null)
			{
				if (List.ShowOnlyMilestones)
				{
					options.Add(Localization.GetString("History_ShowNotOnlyMilestones"), Handle_ShowOnlyMilestonesAction);
				}
				else
				{
					options.Add(Localization.GetString("History_ShowOnlyMilestones"), Handle_ShowOnlyMilestonesAction);
				}
			}

			return options;
		}

		private async Task Handle_ShowOnlyMilestonesAction()
		{
			List.ShowOnlyMilestones = !List.ShowOnlyMilestones;
		}

		protected override OptionsMenu.Options GetOptionsForSelectedElements()
		{
			OptionsMenu.Options options = base.GetOptionsForSelectedElements();

			List<IElement> selectedElements = List.SelectedElements;
			if (selectedElements.Count > 0)
			{
				if (options == null)
				{
					options = new OptionsMenu.Options();
				}

				if (project != null)
				{
					// The Remove option appears when at least one selected element is a removable
					// history entry with a Guid. It is enabled only if every selected element
					// qualifies; for example, two saved entries plus one other element show Remove
					// disabled.
					bool containsHistoryEntries = false;
					bool canRemove = true;
					foreach (IElement selectedElement in selectedElements)
					{
						if (selectedElement is Element && ((Element)selectedElement).CanRemove)
						{
							if (selectedElement is HistoryEntryElement && ((HistoryEntryElement)selectedElement).HistoryEntry != null)
							{
								if (((HistoryEntryElement)selectedElement).HistoryEntry.Guid != null)
								{
									containsHistoryEntries = true;
								}
								else
								{
									canRemove = false;
								}
							}
							else
							{
								canRemove = false;
							}
						}
						else
						{
							canRemove = false;
						}
					}

					if (containsHistoryEntries)
					{
						options.Add(Localization.GetString("Remove") + "...", HandleRemoveAction, canRemove, true);
					}
				}
			}

			return options;
		}

		private async Task HandleRemoveAction()
		{
			List<Guid> guids = new List<System.Guid>();
			List<IElement> selectedElements = List.SelectedElements;
			foreach (IElement selectedElement in selectedElements)
			{
				// Repeats the menu check; if any selected element fails it, the method returns
				// before any dialog and without ending the selection.
				if (selectedElement is Element && ((Element)selectedElement).CanRemove && selectedElement is HistoryEntryElement && ((HistoryEntryElement)selectedElement).HistoryEntry != null)
				{
					if (((HistoryEntryElement)selectedElement).HistoryEntry.Guid != null)
					{
						guids.Add(((HistoryEntryElement)selectedElement).HistoryEntry.Guid.Value);
					}
					else
					{
						return;
					}
				}
				else
				{
					return;
				}
			}

			string text;
			string message;
			// One entry gets the singular title and question, two or more get the plural ones.
			if (guids.Count == 1)
			{
				text = Localization.GetString(null, "RemoveHistoryEntry");
				message = Localization.GetString(null, "ConfirmRemoveHistoryEntry");
			}
			else
			{
				text = Localization.GetString(null, "RemoveHistoryEntries");
				message = Localization.GetString(null, "ConfirmRemoveHistoryEntries");
			}

			bool remove;
			MessageDialog.DialogResult result = await MessageDialog.Show(text, message, MessageDialog.DialogButtons.YesNo);
			switch (result)
			{
				case MessageDialog.DialogResult.Yes:
					remove = true;
					break;

				default:
					remove = false;
					break;
			}

			if (remove)
			{
				// project is set here because the Remove option is only added when project is not
				// null.
				ProjectsActionsResponse response = await Client.PostOrGetAsync(new ProjectsActionsRequest
				{
					Kind = ProjectsActionsRequestKinds.RemoveHistoryEntries,
					Parent = project.Guid,
					Guids = guids,
				});

				// The elements leave the list only after the server confirms; on a failed or
				// missing response they stay.
				if (response != null && response.Ok)
				{
					List.RemoveElements(selectedElements);
				}
			}

			// Selection mode ends after the dialog whether the user chose Yes, No, or the removal
			// failed.
			await Task.Run(() =>
			{
				((IElementListContainer)this).EndSelection();
			});
		}


		/// <summary>
		/// Raised after "RefreshHistoryEntry" notification.
		/// </summary>
		/// <param name="historyEntry">The modified HistoryEntry.</param>
		private static async Task RefreshHistoryEntry(HistoryEntry historyEntry, List<Guid> showForContactsAndContactPersons, List<Guid> showForProjects)
		{
			// Entries without a real Guid are ignored, since the server lookup below needs one.
			if (historyEntry == null || (historyEntry.Guid == null || historyEntry.Guid.Value == Guid.Empty))
			{
				return;
			}

			// The entry is fetched again in its list form by Guid, and it is this
			// HistoryEntryForList, not the passed HistoryEntry, that containers receive.
			ContactsResponse response = await Client.GetAsync(new ContactsRequest
			{
				Kind = ContactsRequestKinds.HistoryEntryForList,
				Guid = historyEntry.Guid
			});
			if (response.HistoryEntryForList != null)
			{
				foreach (ContactHistoryContainer container in GetContainers())
				{
					await container.DoRefreshHistoryEntry(response.HistoryEntryForList, showForContactsAndContactPersons, showForProjects);
				}
			}
		}

		private async Task DoRefreshHistoryEntry(HistoryEntryForList historyEntry, List<Guid> showForContactsAndContactPersons, List<Guid> showForProjects)
		{
			if (historyEntry == null || (historyEntry.Guid == null || historyEntry.Guid.Value == Guid.Empty))
			{
				return;
			}

			// A container whose list has not been built yet has nothing to update.
			if (List == null || List.Elements == null)
			{
				return;
			}

			bool show;
			// A contact takes precedence over a project. For a container opened on contact C, the
			// entry is shown only if showForContactsAndContactPersons contains C's Guid, and
			// showForProjects is not consulted.
			if (contactOrContactPerson != null && contactOrContactPerson.Guid != null)
			{
				show = (showForContactsAndContactPersons != null && showForContactsAndContactPersons.Contains(contactOrContactPerson.Guid.Value));
			}
			else if (project != null && project.Guid != null)
			{
				show = (showForProjects != null && showForProjects.Contains(project.Guid.Value));
			}
			else
			{
				show = false;
			}

			// Shown entries are added if missing, otherwise refreshed. Entries no longer meant for
			// this screen are removed if present, so a reassigned entry disappears from screens it
			// left.
			if (show)
			{
				if (!List.ContainsHistoryEntry(historyEntry))
				{
					await List.AddHistoryEntry(historyEntry);
				}
				else
				{
					await List.RefreshHistoryEntry(historyEntry);
				}
			}
			else
			{
				if (List.ContainsHistoryEntry(historyEntry))
				{
					await List.RemoveHistoryEntry(historyEntry);
				}
			}
		}


		/// <summary>
		/// Called after "RemoveHistoryEntry" notification.
		/// </summary>
		/// <param name="historyEntry">The Guid of the deleted HistoryEntry.</param>
		private static async Task RemoveHistoryEntry(Guid historyEntry)
		{
			// A deletion is broadcast to every open history container regardless of whether it
			// holds the entry.
			if (historyEntry == Guid.Empty)
			{
				return;
			}

			foreach (ContactHistoryContainer container in GetContainers())
			{
				await container.DoRemoveHistoryEntry(historyEntry);
			}
		}

		private async Task DoRemoveHistoryEntry(Guid historyEntry)
		{
			if (historyEntry == Guid.Empty)
			{
				return;
			}

			if (List == null || List.Elements == null)
			{
				return;
			}

			await List.RemoveHistoryEntry(historyEntry);
		}
	}
}
