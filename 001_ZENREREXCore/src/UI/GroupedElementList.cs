/*
 * Defines an ElementList variant whose search bar starts hidden; the parameterless constructor
 * uses App.CurrentActivity as its context.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZENREREX.Core.UI;

namespace ZENREREX.Core.UI
{
    public class GroupedElementList : ElementList
	{
		public GroupedElementList()
			: this(App.CurrentActivity)
		{
		}

		public GroupedElementList(Activity context)
			: base(context)
		{
			ShowSearchBar = false;
		}
	}
}
