using System;
using System.Threading.Tasks;

using Android.Content;

namespace ZENREREX.Core.UI
{
	/// <summary>
	/// State that every element of a list has: the list it belongs to, its level and expansion,
	/// whether it can be clicked and selected, its spacings, and its click and options events.
	/// The views are Element's part.
	/// </summary>
	public abstract class BaseElement : Java.Lang.Object
	{
		/// <summary>
		/// The list the element is shown in, or null before it is added.
		/// </summary>
		protected internal ElementList elementList;

		private bool clickable = true;
		private bool selectable = true;
		private bool expanded = false;
		private int level = 0;

		public ElementList ElementList
		{
			get { return elementList; }
			set { elementList = value; }
		}

		/// <summary>
		/// The list's context, or the current activity while the element is in no list.
		/// </summary>
		public Context Context
		{
			get
			{
				if (elementList != null)
					return elementList.Context;
				return App.CurrentActivity;
			}
		}

		public bool Clickable
		{
			get { return clickable; }
			set { clickable = value; }
		}

		/// <summary>
		/// True when a click on the row runs OnClicked.
		/// </summary>
		public virtual bool CanClick
		{
			get { return Clickable; }
		}

		/// <summary>
		/// Whether the element gets a checkbox while its list is selecting: only one that can be
		/// clicked, so a list's search bar and headers are not selected.
		/// </summary>
		public virtual bool Selectable
		{
			get { return selectable && Clickable; }
			set { selectable = value; }
		}

		public int Level
		{
			get { return level; }
			set { level = value; }
		}

		/// <summary>
		/// Whether the elements of the next level below this one are shown. Changing it while the
		/// element is in a list shows or hides them at once.
		/// </summary>
		public bool Expanded
		{
			get { return expanded; }
			set
			{
				if (expanded != value)
				{
					expanded = value;
					if (elementList != null)
						elementList.SetElementExpanded((IElement)this, value);
				}
			}
		}

		/// <summary>
		/// The element itself by default; elements built anew for the same entry on every load
		/// return the entry's key instead.
		/// </summary>
		public virtual object UniqueId
		{
			get { return this; }
		}

		/// <summary>
		/// Space above and below the content.
		/// </summary>
		public virtual Height VerticalSpacing
		{
			get { return Graphics.DipToPixels(8); }
		}

		/// <summary>
		/// Space between parts of the content placed side by side.
		/// </summary>
		public virtual Width HorizontalSpacing
		{
			get { return Graphics.DipToPixels(16); }
		}

		/// <summary>
		/// Space between the content and the left and right edges of the row.
		/// </summary>
		public virtual Width OuterHorizontalSpacing
		{
			get { return Graphics.DipToPixels(16); }
		}

		/// <summary>
		/// Extra left space for the level: 16 dp per level.
		/// </summary>
		public virtual Width Indentation
		{
			get { return Level * Graphics.DipToPixels(16); }
		}

		public event ClickedEventHandler Clicked;

		/// <summary>
		/// Runs the Clicked handlers one after the other; a handler sees the Handled set by the
		/// ones before. Override to act on the click, calling the base first and doing nothing when
		/// a handler has set Handled.
		/// </summary>
		public virtual async Task OnClicked(ClickedEventArgs e)
		{
			ClickedEventHandler clicked = Clicked;
			if (clicked == null)
				return;
			foreach (ClickedEventHandler handler in clicked.GetInvocationList())
			{
				Task task = handler(this, e);
				if (task != null)
					await task;
			}
		}

		/// <summary>
		/// The list's click on the row.
		/// </summary>
		public async Task PerformOnClicked()
		{
			await OnClicked(new ClickedEventArgs());
		}

		public delegate OptionsMenu.Options GetOptionsEventHandler();

		/// <summary>
		/// Asked for the options menu of the element on a long press.
		/// </summary>
		public event GetOptionsEventHandler GetOptions;

		/// <summary>
		/// The options from the GetOptions handler, or null when there is none.
		/// </summary>
		public OptionsMenu.Options DoGetOptions()
		{
			GetOptionsEventHandler getOptions = GetOptions;
			if (getOptions == null)
				return null;
			return getOptions();
		}
	}
}
