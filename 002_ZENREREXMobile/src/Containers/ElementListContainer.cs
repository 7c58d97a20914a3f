/*
 * Hosts one ElementList of type T in a container view and runs its lifecycle, selection mode and
 * deletion. The list is created lazily, exactly once, from either Opened or OnCreateView,
 * whichever runs first. Its change events redraw the actions. Every instance is kept in a static
 * registry for its closed type T, guarded by a lock. Closed must run before Dispose: it
 * unregisters the container, unhooks the list and disposes it on the UI thread, and Dispose throws
 * if it has not run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.OS;
using Android.Support.V4.App;
using Android.Views;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;

namespace ZENREREX.Mobile.Containers
{
	public class ElementListContainer<T> : Container, IElementListContainer where T : ElementList
	{
		#region Constructors

		public ElementListContainer()
		{
			// Registers this instance until Closed removes it, so GetContainers can find it.
			AddContainer(this);
		}

		#endregion

		#region Public Methods

		public override void Opened()
		{
			base.Opened();

			// The guard in DoCreateElementList makes this a no-op if OnCreateView already built
			// the list.
			DoCreateElementList();

			// The flag is set by OnElementListCreated for animated opens. Elements are then loaded
			// on the UI thread after opening. The flag is cleared first so this happens once.
			if (list.DelaySettingOfElements)
			{
				list.DelaySettingOfElements = false;
				App.RunOnUIThread(async () =>
				{
					if (disposed)
						return;
					await list.LoadElements();
				});
			}
		}

		#endregion

		#region Overridden Methods

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View result = base.OnCreateView(inflater, container, savedInstanceState);

			DoCreateElementList();
			list.SetBackgroundColor(Core.UI.Color.Background);

			list.Scrolled += List_Scrolled;

			// Both sizes are -1, Android's MATCH_PARENT, so the list fills the client view.
			clientView.AddView(list, -1, -1);

			return result;
		}

		void List_Scrolled(int direction)
		{
			// Reacts only when the title bar is visible and the HideFab setting is on. A direction
			// of 1 hides the button, and any other value may show it again.
			if (Settings.HideTitleBar)
				return;

			if (!Settings.HideFab)
				return;

			if (direction == 1)
				HideFab();
			else
				ShowFabIfNeeded();
		}

		#endregion

		#region Protected Methods

		protected override void DisplayActions()
		{
			if (list == null)
				return;

			base.DisplayActions();
		}

		protected override void SetActions()
		{
			base.SetActions();

			if (list == null || list.Elements == null)
				return;

			// Counting stops at two because only "more than one selectable" matters. For example,
			// five elements with one selectable give 1, so no select action is offered.
			int elementCount = 0;
			foreach (IElement element in list.Elements)
			{
				if (element.Selectable)
				{
					elementCount++;
					if (elementCount > 1)
						break;
				}
			}

			// Offers Select outside selection mode and Done inside it, unless a subclass set
			// DisableSelection.
			if (elementCount > 1 && !DisableSelection)
			{
				if (!list.Selecting)
					SetSelectAction(HandleBeginSelectionAction);
				else
					SetDoneAction(HandleEndSelectionAction);
			}
		}

		protected virtual Options GetOptionsForSelectedElements()
		{
			// The Delete menu is built only when the selection has deletable elements and no
			// removable Element. canDelete turns false if any deletable element reports CanDelete
			// false. Otherwise the method returns null.
			bool deleteElements = false;
			bool deleteFiles = false;
			bool canDelete = true;
			IList<IElement> selection = list?.SelectedElements;
			if (selection?.Count > 0)
			{
				foreach (IElement element in selection)
				{
					if (element is Element && ((Element)element).CanRemove) deleteElements = true;
					if (typeof(IDeletableElement).IsAssignableFrom(element.GetType()))
					{
						deleteFiles = true;
						if (!((IDeletableElement)element).CanDelete) canDelete = false;
					}
				}
			}

			if (deleteFiles && !deleteElements)
			{
				Options menu = new Options();
				menu.Add(Localization.GetString("Delete") + "...", HandleDeleteAction, canDelete, true);
				return menu;
			}

			return null;
		}

		/// <summary>
		/// Returns selection options in selection mode, the normal options otherwise, and null
		/// before the list exists.
		/// </summary>
		Options IElementListContainer.GetOptions()
		{
			if (list != null)
			{
				if (list.Selecting)
					return GetOptionsForSelectedElements();
				else
					return GetOptions();
			}
			else
				return null;
		}

		void IElementListContainer.BeginSelection()
		{
			App.RunOnUIThread(() =>
			{
				if (disposed)
					return;
				list.BeginSelection();
				DisplayActions();
			});
		}

		async Task HandleBeginSelectionAction()
		{
			// BeginSelection hands the work back to the UI thread itself, so running it on a
			// worker task is harmless.
			await Task.Run(() => ((IElementListContainer)this).BeginSelection());
		}

		void IElementListContainer.EndSelection()
		{
			App.RunOnUIThread(() =>
			{
				if (disposed)
					return;
				list.EndSelection();
				DisplayActions();
			});
		}

		async Task HandleEndSelectionAction()
		{
			await Task.Run(() => ((IElementListContainer)this).EndSelection());
		}

		/// <summary>
		/// The whole delete is abandoned if any selected deletable element cannot be deleted. One
		/// element is deleted directly, several go through DeleteElements, and selection mode then
		/// ends.
		/// </summary>
		async Task HandleDeleteAction()
		{
			List<IElement> selection = list.SelectedElements;
			if (selection == null || selection.Count == 0)
				return;

			List<IDeletableElement> deletableElements = new List<IDeletableElement>();

			foreach (IElement element in selection)
			{
				if (typeof(IDeletableElement).IsAssignableFrom(element.GetType()))
				{
					deletableElements.Add((IDeletableElement)element);
					if (!((IDeletableElement)element).CanDelete)
						return;
				}
			}

			if (deletableElements.Count == 1)
				await deletableElements[0].Delete();
			else
				await DeleteElements(deletableElements);

			await HandleEndSelectionAction();
		}

		protected virtual async Task DeleteElements(List<IDeletableElement> elements)
		{
			// The finally block keeps EndUpdates paired with BeginUpdates even if a Delete throws.
			// CanDelete is checked again for each element.
			List.BeginUpdates();

			try
			{
				foreach (IDeletableElement elem in elements)
				{
					if (elem.CanDelete)
						await elem.Delete();
				}
			}
			finally
			{
				List.EndUpdates();
			}
		}

		public override void WillBeOpened()
		{
			base.WillBeOpened();
		}

		public override void WillBeClosed()
		{
			Device.HideKeyboard(list);

			base.WillBeClosed();
		}

		public override void Closed()
		{
			// closed is set right away, before the queued disposal of the list runs, so Dispose is
			// allowed as soon as this returns.
			base.Closed();

			RemoveContainer(this);

			if (list != null)
			{
				list.Scrolled -= List_Scrolled;

				App.RunOnUIThread(() =>
				{
					if (disposed)
						return;
					// The list is detached from its parent before it is disposed, and list is set
					// to null so later callbacks see no list.
					if (list.Parent is ViewGroup)
						((ViewGroup)list.Parent).RemoveView(list);
					list.Dispose();
					list = null;
				});
			}

			closed = true;
		}

		protected override void Dispose(bool disposing)
		{
			// Enforces the required order: Closed, then Dispose.
			if (!closed)
				throw new Exception("ElementListContainer.Dispose: container has not been closed.");

			base.Dispose(disposing);
		}

		#endregion

		#region Projected Properies

		FragmentActivity IContainer.Activity { get { return Activity; } }

		public T List { get { return list; } }

		ElementList IElementListContainer.ElementList { get { return list; } }

		#endregion

		#region Private Methods

		/// <summary>
		/// Wires the list events once, right after creation, so any element or selection change
		/// refreshes the actions.
		/// </summary>
		void DoCreateElementList()
		{
			if (elementListCreated)
				return;

			list = CreateElementList();
			list.ElementsChanged += (object sender, EventArgs e) => DisplayActions();
			list.SelectedElementsChanged += (object sender, EventArgs e) => DisplayActions();

			OnElementListCreated();

			elementListCreated = true;
		}

		#endregion

		#region Protected Methods

		protected virtual T CreateElementList()
		{
			// Requires T to have a public parameterless constructor unless a subclass overrides
			// this method.
			return typeof(T).GetConstructor(Type.EmptyTypes).Invoke(null) as T;
		}

		protected virtual void OnElementListCreated()
		{
			// Marks the list to load its elements later, in Opened, whenever the container opens
			// with an animation.
			if (AnimationDirection != AnimationDirections.None)
				list.DelaySettingOfElements = true;
		}

		#endregion

		#region Overridden Methods

		public override bool MenuItemClicked(IMenuItem item)
		{
			if (item.ItemId == 2131230843)
			{
				// The click is reported handled even when the search bar is hidden, so the base
				// handler is skipped.
				if (list.ShowSearchBar)
					list.BeginSearch();
				return true;
			}

			return base.MenuItemClicked(item);
		}

		#endregion

		#region Container list handling

		static void AddContainer(ElementListContainer<T> container)
		{
			if (container == null)
				return;
			lock (containersSyncRoot)
			{
				if (!containers.Contains(container))
					containers.Add(container);
			}
		}

		static void RemoveContainer(ElementListContainer<T> container)
		{
			if (container == null)
				return;
			lock (containersSyncRoot)
			{
				if (containers.Contains(container))
					containers.Remove(container);
			}
		}

		/// <summary>
		/// Returns a copy taken under the lock, so callers can iterate it while containers open or
		/// close.
		/// </summary>
		public static List<ElementListContainer<T>> GetContainers()
		{
			var result = new List<ElementListContainer<T>>();
			lock (containersSyncRoot)
			{
				foreach (var container in containers)
					result.Add(container);
			}

			return result;
		}

		#endregion

		#region Overridden Methods

		public override void ShowOptionsMenuForAction(Options options)
		{
			App.RunOnUIThread(() =>
			{
				// The null check runs inside the callback because Closed can null the list before
				// it runs.
				if (List != null)
					Device.HideKeyboard(List);
			});
			base.ShowOptionsMenuForAction(options);
		}

		#endregion

		#region Fields

		/// <summary>
		/// Null until DoCreateElementList runs, and again after Closed disposes the list.
		/// </summary>
		protected T list;
		private bool elementListCreated;
		/// <summary>
		/// Because the class is generic, each closed type T has its own registry and lock.
		/// </summary>
		private static List<ElementListContainer<T>> containers = new List<ElementListContainer<T>>();
		private static object containersSyncRoot = new object();
		/// <summary>
		/// Subclasses set this to suppress the select action in SetActions.
		/// </summary>
		protected bool DisableSelection;

		private bool closed = false;

		#endregion
	}
}
