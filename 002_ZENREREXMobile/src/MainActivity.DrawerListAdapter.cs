/*
 * Binds drawer rows to list views with two row layouts: disabled section headers that show only a
 * title, and clickable entries with a picture, a title and an optional counter. Sizes in dp are
 * converted and applied once, when a row view is first inflated. Text, picture, selection and
 * counter are bound again on every call, because the list hands back recycled views.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using ZENREREX.Core.UI;
using TextView = Android.Widget.TextView;
using ImageView = Android.Widget.ImageView;

namespace ZENREREX.Mobile
{
	public partial class MainActivity : Android.Support.V7.App.AppCompatActivity
	{
		public class DrawerListAdapter : BaseAdapter
		{
			Context context;
			List<DrawerListItem> items;
			/// <summary>
			/// Row the activity marks as chosen, or -1 for none. GetView compares it with each
			/// bound position to set the Selected state, and the drawer click handler keeps it in
			/// step.
			/// </summary>
			internal int selectedPosition = -1;

			public DrawerListAdapter(Context context, List<DrawerListItem> items)
			{
				this.context = context;
				this.items = items;
			}

			public override int Count
			{
				get
				{
					return items.Count;
				}
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return items[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override int ViewTypeCount
			{
				get
				{
					return 2;
				}
			}

			/// <summary>
			/// Headers report type 0 and entries type 1. With two view types the list only recycles
			/// a view into a row of the same type, so a convertView always matches the layout that
			/// was inflated for it below.
			/// </summary>
			public override int GetItemViewType(int position)
			{
				if (items[position] is DrawerListHeaderItem)
				{
					return 0;
				}
				else
				{
					return 1;
				}
			}

			/// <summary>
			/// Headers are not clickable. AreAllItemsEnabled returns false, which makes the list
			/// ask this method for each row.
			/// </summary>
			public override bool IsEnabled(int position)
			{
				if (items[position] is DrawerListHeaderItem)
				{
					return false;
				}
				else
				{
					return true;
				}
			}

			public override bool AreAllItemsEnabled()
			{
				return false;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				if (convertView == null)
				{
					LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
					if (items[position] is DrawerListHeaderItem)
					{
						// Inflated without a parent, so the row gets its layout params here: full
						// width, 32 dp high for headers and 48 dp for entries.
						convertView = inflater.Inflate(Resource.Layout.drawer_List_Header, null);
						convertView.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, Graphics.DipToPixels(32));

						((RelativeLayout.LayoutParams)convertView.FindViewById<TextView>(Resource.Id.txt_Header).LayoutParameters).SetMargins(Graphics.DipToPixels(16), Graphics.DipToPixels(8), Graphics.DipToPixels(16), Graphics.DipToPixels(2));
						convertView.FindViewById<TextView>(Resource.Id.txt_Header).SetTextSize(ComplexUnitType.Sp, FontSizes.Small / Graphics.ScaleFactor);
					}
					else
					{
						convertView = inflater.Inflate(Resource.Layout.drawer_List_Item, null);
						convertView.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, Graphics.DipToPixels(48));

						((RelativeLayout.LayoutParams)convertView.FindViewById<ImageView>(Resource.Id.img_Image).LayoutParameters).Width = Graphics.DipToPixels(25);
						((RelativeLayout.LayoutParams)convertView.FindViewById<ImageView>(Resource.Id.img_Image).LayoutParameters).SetMargins(Graphics.DipToPixels(16), 0, Graphics.DipToPixels(16), 0);

						convertView.FindViewById<TextView>(Resource.Id.txt_Title).SetPadding(0, 0, Graphics.DipToPixels(40), 0);

						((RelativeLayout.LayoutParams)convertView.FindViewById<TextView>(Resource.Id.txt_Count).LayoutParameters).SetMargins(0, 0, Graphics.DipToPixels(8), 0);
					}
				}

				if (items[position] is DrawerListHeaderItem)
				{
					TextView txtTitlev = (TextView)convertView.FindViewById(Resource.Id.txt_Header);
					// Text size is divided by the global scale factor, so the Small and ExtraSmall
					// scale settings shrink it; with a factor of 1.25, a 15 sp size becomes 12 sp.
					txtTitlev.SetTextSize(ComplexUnitType.Sp, FontSizes.Small / Graphics.ScaleFactor);

					txtTitlev.SetText(items[position].Title, TextView.BufferType.Normal);
				}
				else
				{
					ImageView imgImage = (ImageView)convertView.FindViewById(Resource.Id.img_Image);

					TextView txtTitle = (TextView)convertView.FindViewById(Resource.Id.txt_Title);
					TextView txtCount = (TextView)convertView.FindViewById(Resource.Id.txt_Count);

					// A bitmap wins over the resource id. Entries built with only an icon resource
					// have a null Image and fall back to Icon.
					if (items[position].Image != null)
					{
						imgImage.SetImageBitmap(items[position].Image);
					}
					else
					{
						imgImage.SetImageResource(items[position].Icon);
					}
					txtTitle.SetTextSize(ComplexUnitType.Sp, FontSizes.Normal / Graphics.ScaleFactor);

					txtTitle.SetText(items[position].Title, TextView.BufferType.Normal);

					// Set in both directions because a recycled view may still carry the selected
					// state of the row it showed before.
					if (selectedPosition == position)
					{
						convertView.Selected = true;
					}
					else
					{
						convertView.Selected = false;
					}

					if (items[position].IsCounterVisible)
					{
						txtCount.SetText(items[position].Count, TextView.BufferType.Normal);
						txtCount.Visibility = ViewStates.Visible;
					}
					else
					{
						// The counter is hidden here and shown again when a recycled view is bound
						// to a row that needs it.
						txtCount.Visibility = ViewStates.Gone;
					}
				}

				return convertView;
			}
		}
	}
}
