/*
 * Builds the screen for one project's linked items. The constructor logs an analytics event,
 * stores the project and kind, and picks a localized title from the kind. Later, the base
 * container calls CreateElementList, which passes both stored values to the list that loads the
 * rows.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
	/// <summary>
	/// The messages, documents or tasks linked to one project; the kind picks which, and also the
	/// title.
	/// </summary>
	public class ProjectLinksContainer : ElementListContainer<ProjectLinksList>
	{
		private Project project;
		private ProjectLinksList.ShowLinksKinds kind;

		public ProjectLinksContainer(Project project, ProjectLinksList.ShowLinksKinds kind)
		{
			// A null project is logged as "null" and a project without a Guid as Guid.Empty, so
			// the event never carries a null value.
			Analytics.TrackEvent(nameof(ProjectLinksContainer), new Dictionary<string, string>
			{
				{ "project", project != null ? (project.Guid ?? Guid.Empty).ToString() : "null" },
				{ "kind", kind.ToString() }
			});

			this.project = project;
			this.kind = kind;

			switch (kind)
			{
				case ProjectLinksList.ShowLinksKinds.Messages:
					Title = Localization.GetString("Messages");
					break;
				case ProjectLinksList.ShowLinksKinds.Documents:
					Title = Localization.GetString("Documents");
					break;
				case ProjectLinksList.ShowLinksKinds.Tasks:
					Title = Localization.GetString("Tasks");
					break;
				// Any kind other than the three above falls back to the generic project title.
				default:
					Title = Localization.GetString("Project");
					break;
			}
		}

		protected override ProjectLinksList CreateElementList()
		{
			return new ProjectLinksList(project, kind);
		}
	}
}
