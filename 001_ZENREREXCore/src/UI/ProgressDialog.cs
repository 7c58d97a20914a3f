using System;

using Android.Content;

namespace ZENREREX.Core.UI
{
	/// <summary>
	/// A dialog that shows the progress of a long operation, either as a spinner (Indeterminate)
	/// or as Value of MaxValue. It may be changed from any thread; the platform dialog is changed
	/// on the UI thread. Disposing it closes it.
	/// </summary>
	public class ProgressDialog : IDisposable
	{
		private Android.App.ProgressDialog dialog;

		public ProgressDialog(Context context)
		{
			dialog = new Android.App.ProgressDialog(context);
			dialog.SetCancelable(false);
		}

		private string title;

		public string Title
		{
			get { return title; }
			set
			{
				title = value;
				Post(() => dialog.SetTitle(value));
			}
		}

		private string message;

		public string Message
		{
			get { return message; }
			set
			{
				message = value;
				Post(() => dialog.SetMessage(value));
			}
		}

		private bool indeterminate = true;

		/// <summary>
		/// True shows a spinner, false a bar from 0 to MaxValue.
		/// </summary>
		public bool Indeterminate
		{
			get { return indeterminate; }
			set
			{
				indeterminate = value;
				Post(() =>
				{
					dialog.Indeterminate = value;
					dialog.SetProgressStyle(value ? Android.App.ProgressDialogStyle.Spinner : Android.App.ProgressDialogStyle.Horizontal);
				});
			}
		}

		private int maxValue = 100;

		public int MaxValue
		{
			get { return maxValue; }
			set
			{
				maxValue = value;
				Post(() => dialog.Max = value);
			}
		}

		private int value = 0;

		public int Value
		{
			get { return this.value; }
			set
			{
				this.value = value;
				Post(() => dialog.Progress = value);
			}
		}

		public void Show()
		{
			Post(() => dialog.Show());
		}

		public void Hide()
		{
			Post(() => dialog.Dismiss());
		}

		public void Dispose()
		{
			Post(() =>
			{
				dialog.Dismiss();
				dialog.Dispose();
				dialog = null;
			});
		}

		/// <summary>
		/// Runs the change on the UI thread, unless the dialog has been disposed by then.
		/// </summary>
		private void Post(Action action)
		{
			App.RunOnUIThread(() =>
			{
				if (dialog != null)
					action();
			});
		}
	}
}
