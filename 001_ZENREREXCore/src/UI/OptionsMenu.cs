using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Views;
using Android.Widget;

namespace ZENREREX.Core.UI
{
	/// <summary>
	/// A menu of options, each a title with an action. Shown as a popup menu at a view, or as a
	/// list dialog when there is no view; picking an option runs its action. Disabled options are
	/// not offered.
	/// </summary>
	public static class OptionsMenu
	{
		public class Option
		{
			private Func<Task> action;

			public Option(string title, Func<Task> action) : this(title, action, true, false)
			{
			}

			/// <param name="enabled">False keeps the option out of the menu.</param>
			/// <param name="isDeleteOption">True for an option that deletes or removes; menus put it last.</param>
			public Option(string title, Func<Task> action, bool enabled, bool isDeleteOption)
			{
				Title = title;
				this.action = action;
				Enabled = enabled;
				IsDeleteOption = isDeleteOption;
			}

			public string Title { get; private set; }
			public bool Enabled { get; private set; }
			public bool IsDeleteOption { get; private set; }

			/// <summary>
			/// Runs the option's action; a missing action gives a completed task.
			/// </summary>
			public Task InvokeAction()
			{
				if (action == null)
					return Task.CompletedTask;
				return action() ?? Task.CompletedTask;
			}
		}

		public class Options : List<Option>
		{
			public void Add(string title, Func<Task> action)
			{
				Add(new Option(title, action));
			}

			public void Add(string title, Func<Task> action, bool enabled, bool isDeleteOption = false)
			{
				Add(new Option(title, action, enabled, isDeleteOption));
			}
		}

		/// <summary>
		/// Shows the options as a list dialog over the current activity.
		/// </summary>
		public static void Show(Options options)
		{
			List<Option> enabledOptions = GetEnabledOptions(options);
			if (enabledOptions.Count == 0)
				return;
			App.RunOnUIThread(() =>
			{
				string[] titles = new string[enabledOptions.Count];
				for (int i = 0; i < titles.Length; i++)
					titles[i] = enabledOptions[i].Title;
				new AlertDialog.Builder(App.CurrentActivity)
					.SetItems(titles, (sender, e) => { enabledOptions[e.Which].InvokeAction(); })
					.Show();
			});
		}

		/// <summary>
		/// Shows the options as a popup menu at the view; without a view, as a list dialog.
		/// </summary>
		public static void Show(Options options, View anchor)
		{
			if (anchor == null)
			{
				Show(options);
				return;
			}
			List<Option> enabledOptions = GetEnabledOptions(options);
			if (enabledOptions.Count == 0)
				return;
			App.RunOnUIThread(() =>
			{
				PopupMenu popupMenu = new PopupMenu(anchor.Context, anchor);
				for (int i = 0; i < enabledOptions.Count; i++)
					popupMenu.Menu.Add(0, i, i, enabledOptions[i].Title);
				popupMenu.MenuItemClick += (sender, e) => { enabledOptions[e.Item.ItemId].InvokeAction(); };
				popupMenu.Show();
			});
		}

		/// <summary>
		/// Shows the options at the element's row; when the row is not shown, as a list dialog.
		/// </summary>
		public static void Show(Options options, IElement element)
		{
			View anchor = null;
			if (element != null && element.ElementList != null)
				anchor = element.ElementList.GetView(element);
			Show(options, anchor);
		}

		private static List<Option> GetEnabledOptions(Options options)
		{
			List<Option> enabledOptions = new List<Option>();
			if (options != null)
			{
				foreach (Option option in options)
				{
					if (option.Enabled)
						enabledOptions.Add(option);
				}
			}
			return enabledOptions;
		}
	}
}
