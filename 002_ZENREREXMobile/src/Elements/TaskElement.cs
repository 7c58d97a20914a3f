/*
 * Displays a task as a list row whose background marks overdue (red) and due-today (blue) tasks.
 * The row shows the task's image and text. A click opens the task unless the base handled it.
 * Options, moving and deleting are taken from the task; moving and deleting also need their
 * feature flags.
 */
using System;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Elements
{
    public class TaskElement : ObjectBaseElement, IElementWithOptions, IMovableElement, IDeletableElement
    {
        #region Constructors

        private bool changeBackgroundColor = true;
        internal bool includeCategory = true;

		public TaskElement(TaskBase task) : base(task)
		{
			if (!Features.ShowTasks) { Clickable = false; }
		}

		#endregion Constructors

		#region Properties

		public TaskBase Task
		{
			get => ObjectBase as TaskBase;
			set => ObjectBase = value;
		}

		public bool ChangeBackgroundColor { get => changeBackgroundColor; set => changeBackgroundColor = value; }

		#endregion Properties

		#region Methods

		public override void BeforePopulate()
		{
			TaskBase taskBase = Task;
			if (changeBackgroundColor)
			{
				if (taskBase.DueDate != null)
				{
					// Only dates are compared, so the time of day is ignored: a task due yesterday
					// at 23:59 is red, and any time today is blue.
					if (taskBase.DueDate.Value.Date < DateTime.Now.Date)
					{
						BackgroundColor = Global.ColorRed;
					}
					else if (taskBase.DueDate.Value.Date == DateTime.Now.Date)
					{
						BackgroundColor = Global.ColorBlue;
					}
					else
					{
						BackgroundColor = ColorBackground;
					}
				}
				else
				{
					BackgroundColor = ColorBackground;
				}
			}
			else
			{
				BackgroundColor = ColorBackground;
			}

			Image = taskBase.Image;
			Text = taskBase.Text;
			RightText = "";

			base.BeforePopulate();
		}

		#endregion Methods

		#region IElementWithClick

		public override async Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);

			if (e.Handled) { return; }

			e.Handled = true;
			// Here Task is the TaskBase property, not System.Threading.Tasks.Task.
			await Task.Show(this);
		}

		#endregion IElementWithClick

		#region IElementWithOptions

		Options IElementWithOptions.Options => Task.GetOptions(this, null, false, false, true);

		#endregion IElementWithOptions

		#region IMovableItem

		/// <summary>
		/// A null CanMove from the task counts as not movable.
		/// </summary>
		public bool CanMove => Features.MoveTasks && (Task.CanMove ?? false);

		public async Task Move()
		{
			await Task.Move();
		}

		#endregion IMovableItem

		#region IDeletableItem

		/// <summary>
		/// Requires both the feature flag and the task's own permission; null counts as false.
		/// </summary>
		public bool CanDelete => Features.DeleteTasks && (Task.CanDelete ?? false);

		public async Task<bool> Delete()
		{
			bool delete = await Task.Delete();
			return delete;
		}

		#endregion IDeletableItem
	}
}
