/*
 * Shows the application log file and adds an option that deletes that file and closes the view,
 * showing a failure dialog instead if that goes wrong.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;


namespace ZENREREX.Mobile.Containers
{
	public class LogContainer : FileContainer
	{
		public LogContainer() : base(IO.ApplicationDirectory + "ZENREREX.Mobile.log")
		{
			Title = Localization.GetString("ShowLog");
		}


		protected override Options GetOptions()
		{
			var options = base.GetOptions();

			options.Add(Localization.GetString("DeleteLog"), HandleDeleteLogAction);

			return options;
		}

		private async Task HandleDeleteLogAction()
		{
			try
			{
				File.Delete($"{IO.ApplicationDirectory}ZENREREX.Mobile.log");

				await Close();
			}
			catch
			{
				await MessageDialog.Show("DeleteLogFailed");
			}
		}
	}
}
