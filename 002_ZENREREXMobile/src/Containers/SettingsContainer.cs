/*
 * Settings screen showing a SettingsGroupedList. It has cancel and done actions and no selection.
 * Cancel closes without saving. Done calls List.Save and then closes, so saving always happens
 * before the screen goes away.
 */
using System;
using System.Collections.Generic;
using ZENREREX.Core;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Lists;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;

namespace ZENREREX.Mobile.Containers
{
	public class SettingsContainer : ElementListContainer<SettingsGroupedList>
	{
        public SettingsContainer()
        {
			Analytics.TrackEvent("SettingsContainer");

			DisableSelection = true;
            
			Title = Localization.GetString("Settings");
        }

		protected override SettingsGroupedList CreateElementList()
		{
			return new SettingsGroupedList();
		}

		protected override void SetActions()
		{
			// This method sets both actions itself and does not call base.SetActions, unlike the
			// other containers.
			SetCancelAction(HandleCancelAction, true);
			SetDoneAction(HandleDoneAction, true);
		}

		private async Task HandleCancelAction()
		{
            await Close();
		}

		private async Task HandleDoneAction()
		{
			// Save is a plain synchronous call that finishes before Close starts.
			List.Save();
			await Close();
		}
	}
}
