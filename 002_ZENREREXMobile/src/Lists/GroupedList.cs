/*
 * A grouped element list whose index display follows the global setting.
 */
using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile.Lists
{
	public class GroupedList : GroupedElementList
	{
		public GroupedList()
		{
			ShowIndex = Global.GroupedListsShowIndex;
		}
	}
}
