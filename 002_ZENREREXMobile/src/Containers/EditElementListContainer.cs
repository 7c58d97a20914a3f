using System;
using System.Threading.Tasks;
using Android.Content;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using Java.Lang;

namespace ZENREREX.Mobile.Containers
{
	public class EditElementListContainer<T> : ElementListContainer<T> where T : Lists.EditGroupedList
	{
		/// <summary>
		/// Set only once closing is allowed, after confirmation or a successful save.
		/// </summary>
		bool closing;

		public EditElementListContainer()
		{
			DisableSelection = true;
		}

		protected override void SetActions()
		{
			base.SetActions();
	
			SetCancelAction(new Func<Task>(HandleCancelAction), true);
			SetDoneAction(new Func<Task>(HandleDoneAction), true);
		}

		/// <summary>
		/// Until closing is set, any close request goes through the discard prompt and is refused
		/// here; the cancel handler closes the screen itself if the user agrees.
		/// </summary>
		public override bool CanClose
		{
			get
			{
				if (!closing)
				{
					// HandleCancelAction()-Methode aufrufen
					// und damit dafür sorgen, dass Fenster nicht geschlossen wird,
					// wenn Warnung wegen verlorengehender Änderungen eingeblendet
					// wird und Benutzer sich dann für Abbrechen entscheidet
					HandleCancelAction();
					return false;
				}
				else
					return true;
			}
		}

		protected virtual async Task HandleCancelAction()
		{
			// wegen ggf. noch fokussiertem Element des Formulars das Formular
			// vor der Abfrage des Modified-Flags aktualisieren
			List.UnfocusElement();

			// Tastatur schliessen
			Device.HideKeyboard(List);

			if (List.Modified)
			{
				var result = await MessageDialog.Show(Localization.GetString("Cancel"), Localization.GetString("DiscardChanges"), MessageDialog.DialogButtons.YesNo);
				// Any answer other than Yes keeps the screen open with its changes.
				if (result != MessageDialog.DialogResult.Yes)
					return;
			}

			closing = true;

			await Close();
		}

		private async Task HandleDoneAction()
		{
			// wegen ggf. noch fokussiertem Element des Formulars erst Aufruf der
			// EndEdit()-Methode ausloesen und Tastatur schliessen
			List.UnfocusElement();
			Device.HideKeyboard(List);

			// Both buttons are disabled while saving, so a second tap cannot start another save or
			// cancel.
			SetCancelAction(new Func<Task>(HandleCancelAction), false);
			SetDoneAction(new Func<Task>(HandleDoneAction), false);

			await DoSave();
		}

		private async Task DoSave()
		{
			using (var progress = new ProgressDialog(Activity))
			{
				progress.Title = $"{Localization.GetString("Save")}...";
				progress.Message = $"{Localization.GetString("Save.SavingChanges")}...";
				progress.Indeterminate = true;
				progress.Show();

				List.saveErrorMessage = null;

				// On failure the progress is hidden, the error shown and both buttons enabled
				// again so the user can fix the input and retry.
				if (!await List.Save())
				{
					// The hide is posted to the UI thread because this code may resume on another
					// thread after the await.
					App.RunOnUIThread(() => progress.Hide());

					// Fehlerdialog einblenden
					await MessageDialog.Show(Localization.GetString("ErrorWhileSaving") + ": " + (List.saveErrorMessage ?? Localization.GetString("Unknown")));

					SetCancelAction(new Func<Task>(HandleCancelAction), true);
					SetDoneAction(new Func<Task>(HandleDoneAction), true);

					return;
				}
			}

			// Closing happens only after a successful save, once the progress dialog has been
			// disposed.
			closing = true;
			await Close();
		}
	}
}
