// Stand-in for the menus of Android.Views (IMenu, IMenuItem): items kept in order with their ids and titles.
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Views
{
	public interface IMenu : IJavaObject
	{
		IMenuItem Add(int groupId, int itemId, int order, string title);
		IMenuItem GetItem(int index);
		int Size();
		void Clear();
	}

	public interface IMenuItem : IJavaObject
	{
		int ItemId { get; }
		Java.Lang.ICharSequence TitleFormatted { get; }
	}

	sealed class MenuImpl : Java.Lang.Object, IMenu
	{
		readonly List<MenuItemImpl> items = new List<MenuItemImpl>();

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItemImpl(itemId, order, title);
			int i = items.Count;
			while (i > 0 && items[i - 1].Order > order)
				i--;
			items.Insert(i, item);
			return item;
		}

		public IMenuItem GetItem(int index) { return items[index]; }
		public int Size() { return items.Count; }
		public void Clear() { items.Clear(); }
	}

	sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
	{
		public MenuItemImpl(int itemId, int order, string title) { ItemId = itemId; Order = order; TitleFormatted = new Java.Lang.String(title); }
		public int ItemId { get; private set; }
		public int Order { get; private set; }
		public Java.Lang.ICharSequence TitleFormatted { get; private set; }
	}
}
