/*
 * Screen for choosing a project. It shows a SelectProjectList and reports the pick through
 * ProjectSelected. After scheduling the handler with App.RunOnUIThreadDelayed, it closes without
 * awaiting the handler. A pick with no subscriber leaves the screen open, and cancel only closes
 * it.
 */
using System;
using ZENREREX.Core;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Lists;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
	public class SelectProjectContainer : ElementListContainer<SelectProjectList>
	{
		public delegate Task ProjectSelectedEventHandler(ProjectBase project);
		public event ProjectSelectedEventHandler ProjectSelected;
		protected internal async Task RaiseProjectSelected(ProjectBase project)
		{
			if (ProjectSelected != null)
			{
				// The handler is not awaited here; Close runs straight after scheduling.
				App.RunOnUIThreadDelayed(async () => await ProjectSelected(project));
				await Close();
			}
		}

        public SelectProjectContainer()
        {
			Analytics.TrackEvent("SelectProjectContainer");

			Title = Localization.GetString("SelectProject"); 
			DisableSelection = true;
        }

		protected override SelectProjectList CreateElementList()
		{
			return new SelectProjectList();
		}

		protected override void SetActions()
		{
			base.SetActions();
			SetCancelAction(HandleCancelAction);
		}

		private async Task HandleCancelAction()
		{
			await Close();
		}
	}
}
