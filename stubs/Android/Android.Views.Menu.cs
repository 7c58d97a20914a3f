// Stand-in for the menus of Android.Views (IMenu, IMenuItem, MenuInflater): items kept in order with their ids, titles, icons, enabled state and action placement.
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android.Views
{
	public interface IMenu : IJavaObject
	{
		IMenuItem Add(int groupId, int itemId, int order, string title);
		IMenuItem Add(int groupId, int itemId, int order, int titleRes);
		IMenuItem FindItem(int id);
		IMenuItem GetItem(int index);
		int Size();
		void Clear();
	}

	public interface IMenuItem : IJavaObject
	{
		int ItemId { get; }
		Java.Lang.ICharSequence TitleFormatted { get; }
		Drawable Icon { get; }
		bool IsEnabled { get; }
		IMenuItem SetEnabled(bool enabled);
		IMenuItem SetIcon(Drawable icon);
		IMenuItem SetIcon(int iconRes);
		void SetShowAsAction(ShowAsAction actionEnum);
	}

	/// <summary>Menus of the stand-in are built in code; inflating menu XML is not supported.</summary>
	public class MenuInflater : Java.Lang.Object
	{
		public MenuInflater(Android.Content.Context context) { }
	}

	sealed class MenuImpl : Java.Lang.Object, IMenu
	{
		readonly List<MenuItemImpl> items = new List<MenuItemImpl>();

		/// <summary>
		/// The group id is ignored in this stub, unlike Android, where each item keeps its group
		/// id.
		/// </summary>
		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItemImpl(itemId, order, title);
			int i = items.Count;
			while (i > 0 && items[i - 1].Order > order)
				i--;
			items.Insert(i, item);
			return item;
		}

		/// <summary>A title given as a string resource is looked up in the app's values/strings.xml.</summary>
		public IMenuItem Add(int groupId, int itemId, int order, int titleRes)
		{
			return Add(groupId, itemId, order, Android.Content.Res.ResourceFiles.String(titleRes));
		}

		public IMenuItem FindItem(int id) { return items.Find(i => i.ItemId == id); }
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
		public Drawable Icon { get; private set; }
		public bool IsEnabled { get; private set; } = true;
		public ShowAsAction ShowAsAction { get; private set; }

		public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
		public IMenuItem SetIcon(Drawable icon) { Icon = icon; return this; }
		/// <summary>
		/// Any nonzero resource id gives a blank placeholder drawable in this stub, whereas Android
		/// loads that drawable resource; an id of 0 gives no icon in both.
		/// </summary>
		public IMenuItem SetIcon(int iconRes) { Icon = iconRes == 0 ? null : new Drawable(); return this; }
		public void SetShowAsAction(ShowAsAction actionEnum) { ShowAsAction = actionEnum; }
	}
}
