/*
 * Shows one postal address as a list row and, on tap, offers map and route actions for it. The row
 * reuses the image/label/right-label/star layout. Its nested view moves the main label into a
 * vertical column and adds two more lines beneath it, so the street, the zip and city, and the
 * country stack on top of each other. BeforePopulate fills the base properties from the address
 * and writes the extra lines directly into the current view. OnClicked builds an options menu from
 * whichever navigation apps are available. Each menu entry forwards to a handler that delegates to
 * the address itself.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile;

namespace ZENREREX.Mobile.Elements
{
	public class AddressElement : ImageLabelWithRightLabelAndStarElement
	{
		private Address address;
		/// <summary>
		/// Image and right text are pinned to the top because the row holds three stacked lines,
		/// and centring would move them away from the street line.
		/// </summary>
		public AddressElement(Address address)
		{
			this.address = address;
			this.ImageVerticalAlignment = VerticalAlignments.Top;
			this.RightTextVerticalAlignment = VerticalAlignments.Top;
		}

		/// <summary>
		/// Rows are identified by the address Guid when one exists, so the same address keeps its
		/// identity across repopulations; otherwise the base identity is used.
		/// </summary>
		public override object UniqueId
		{
			get
			{
				if (this.address != null)
				{
					if (this.address.Guid.HasValue)
					{
						return this.address.Guid.Value;
					}
				}
				return base.UniqueId;
			}
		}

		public Address Address
		{
			get
			{
				return address;
			}
			set
			{
				address = value;
			}
		}

		/// <summary>
		/// Rearranges the base view: layout3 ends up holding layout4 (a vertical column of street,
		/// zip/city and country) followed by the right text, and layout3 itself is placed left of
		/// the star.
		/// </summary>
		protected class AddressElementView : ImageLabelWithRightLabelAndStarElementView
		{
			protected global::Android.Widget.LinearLayout layout4;
			protected TextView text2View;
			protected TextView text3View;

			public AddressElementView(global::Android.Content.Context context, AddressElement element)
				: base(context, element)
			{
				// Both views must be detached before they are re-added in a new order and parent,
				// because a view can belong to only one parent at a time.
				this.layout3.RemoveView(this.textView);
				this.layout3.RemoveView(this.rightTextView);

				var textViewLayoutParams = (global::Android.Widget.LinearLayout.LayoutParams)this.textView.LayoutParameters;
				textViewLayoutParams.Height = global::Android.Views.ViewGroup.LayoutParams.WrapContent;
				textViewLayoutParams.SetMargins(0, (int)element.VerticalSpacing, 0, 0);
				// A weight of 0 with wrap-content height keeps the street line sized by its
				// content, so the column's two lines below it get their own space.
				textViewLayoutParams.Weight = 0f;
				this.textView.LayoutParameters = textViewLayoutParams;
				this.textView.VerticalAlignment = VerticalAlignments.Top;

				var rightTextViewLayoutParams = (global::Android.Widget.LinearLayout.LayoutParams)this.rightTextView.LayoutParameters;
				rightTextViewLayoutParams.Weight = 1f;
				// The top margin adds a quarter of the star's height so the right text lines up
				// with the star. For example, a spacing of 8 and a star height of 48 give a top
				// margin of 8 + 12 = 20 pixels.
				rightTextViewLayoutParams.SetMargins((int)element.HorizontalSpacing, (int)element.VerticalSpacing + this.starImageView.LayoutParameters.Height / 4, 0, (int)element.VerticalSpacing);
				this.rightTextView.LayoutParameters = rightTextViewLayoutParams;

				this.layout4 = new global::Android.Widget.LinearLayout(context);
				this.layout4.Orientation = global::Android.Widget.Orientation.Vertical;
				var layout4LayoutParams = new global::Android.Widget.RelativeLayout.LayoutParams(global::Android.Views.ViewGroup.LayoutParams.WrapContent, global::Android.Views.ViewGroup.LayoutParams.MatchParent);
				layout4LayoutParams.SetMargins(0, 0, 0, 0);
				// The column sits left of the right text, so long street text is pushed aside
				// rather than overlapping the address type.
				layout4LayoutParams.AddRule(global::Android.Widget.LayoutRules.LeftOf, this.rightTextView.Id);
				this.layout4.LayoutParameters = layout4LayoutParams;
				this.layout4.SetPadding(0, 0, 0, 0);

				this.layout3.AddView(this.layout4);
				this.layout3.AddView(this.rightTextView);
				var layout3LayoutParams = (global::Android.Widget.RelativeLayout.LayoutParams)this.layout3.LayoutParameters;
				layout3LayoutParams.AddRule(global::Android.Widget.LayoutRules.LeftOf, this.starImageView.Id);
				this.layout3.LayoutParameters = layout3LayoutParams;

				// textView is added first, so the street is the top line of the column, above
				// text2View and text3View.
				this.layout4.AddView(this.textView);

				this.text2View = new TextView(context);
				var text2ViewLayoutParams = new global::Android.Widget.LinearLayout.LayoutParams(global::Android.Views.ViewGroup.LayoutParams.MatchParent, global::Android.Views.ViewGroup.LayoutParams.WrapContent);
				text2ViewLayoutParams.SetMargins(0, 0, 0, 0);
				this.text2View.LayoutParameters = text2ViewLayoutParams;
				this.text2View.Ellipsize = global::Android.Text.TextUtils.TruncateAt.End;
				this.text2View.AutoLinkMask = global::Android.Text.Util.MatchOptions.None;
				this.text2View.FontBold = false;
				// Both extra lines copy the main label's colour, are not bold, end with an
				// ellipsis when too long, and do not turn their content into links.
				this.text2View.TextColor = this.textView.TextColor;
				this.layout4.AddView(this.text2View);

				this.text3View = new TextView(context);
				var text3ViewLayoutParams = new global::Android.Widget.LinearLayout.LayoutParams(global::Android.Views.ViewGroup.LayoutParams.MatchParent, global::Android.Views.ViewGroup.LayoutParams.WrapContent);
				text3ViewLayoutParams.SetMargins(0, 0, 0, 0);
				this.text3View.LayoutParameters = text3ViewLayoutParams;
				this.text3View.Ellipsize = global::Android.Text.TextUtils.TruncateAt.End;
				this.text3View.AutoLinkMask = global::Android.Text.Util.MatchOptions.None;
				this.text3View.FontBold = false;
				this.text3View.TextColor = this.textView.TextColor;
				this.layout4.AddView(this.text3View);
			}

			public global::Android.Widget.LinearLayout Layout4
			{
				get { return layout4; }
			}

			public TextView Text2View
			{
				get { return text2View; }
			}

			public TextView Text3View
			{
				get { return text3View; }
			}

		}

		/// <summary>
		/// A fixed height of 90 dip leaves room for the three stacked lines.
		/// </summary>
		public override Height Height
		{
			get
			{
				return Graphics.DipToPixels(90f);
			}
		}

		public override Type ViewType
		{
			get
			{
				return typeof(AddressElementView);
			}
		}

		public override Element.ElementView GetView()
		{
			return new AddressElementView(this.Context, this);
		}

		/// <summary>
		/// This casts currentView to AddressElementView, so it must run only after GetView has
		/// produced the view for this element. The extra lines are set before base.BeforePopulate
		/// runs.
		/// </summary>
		public override void BeforePopulate()
		{
			this.Image = this.address.Image;
			this.Text = ZENREREX.Core.Text.Trim(this.address.Street);

			if (this.address.Type != null)
			{
				this.RightText = ZENREREX.Core.Text.Trim(this.address.Type.Name);
			}
			else
			{
				this.RightText = "";
			}

			this.ShowStar = this.address.IsDefault.GetValueOrDefault();

			var view = (AddressElementView)this.currentView;
			var text2View = view.Text2View;
			var text3View = view.Text3View;

			// Each part is trimmed, and then the joined string is trimmed too, so a missing part
			// leaves no stray space. For example, an empty zip and the city "Springfield" give "
			// Springfield", which becomes "Springfield".
			text2View.Text = ZENREREX.Core.Text.Trim(ZENREREX.Core.Text.Trim(this.address.Zip) + " " + ZENREREX.Core.Text.Trim(address.City));
			if (this.address.Country != null)
			{
				text3View.Text = ZENREREX.Core.Text.Trim(this.address.Country.Name);
			}
			else
			{
				text3View.Text = "";
			}

			base.BeforePopulate();
		}

		/// <summary>
		/// The base handler runs first. Only if it did not handle the click does this element claim
		/// the click and show its menu.
		/// </summary>
		public override async System.Threading.Tasks.Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);

			if (e.Handled)
			{
				return;
			}

			e.Handled = true;

			var options = new OptionsMenu.Options();
			// The plain "show map" entry is added unconditionally. The other entries depend on app
			// availability, in this order: Google map, HERE map, Google route, Navigon route,
			// TomTom route.
			options.Add(Localization.GetString("Address.ShowMap") + "...", this.HandleShowMapAction);
			if (Navigation.GoogleMapsAvailable)
			{
				options.Add(Localization.GetString("Address.ShowMapInGoogleMaps") + "...", this.HandleShowMapInGoogleMapsAction);
			}
			if (Navigation.HereMapsAvailable)
			{
				options.Add(Localization.GetString("Address.ShowMapInHereMaps") + "...", this.HandleShowMapInHereMapsAction);
			}
			if (Navigation.GoogleMapsAvailable)
			{
				options.Add(Localization.GetString("Address.ShowRouteInGoogleMaps") + "...", this.HandleNavigateWithGoogleMapsAction);
			}
			if (Navigation.NavigonAvailable)
			{
				options.Add(Localization.GetString("Address.ShowRouteInNavigon") + "...", this.HandleNavigateWithNavigonAction);
			}
			if (Navigation.TomTomAvailable)
			{
				options.Add(Localization.GetString("Address.ShowRouteInTomTom") + "...", this.HandleNavigateWithTomTomAction);
			}
			if (options.Count > 0)
			{
				OptionsMenu.Show(options, this);
			}
		}

		private async Task HandleShowMapAction()
		{
			await this.Address.ShowMap();
		}

		private async Task HandleShowMapInGoogleMapsAction()
		{
			await this.Address.ShowMapInGoogleMaps();
		}

		private async Task HandleShowMapInHereMapsAction()
		{
			await this.Address.ShowMapInHereMaps();
		}

		private async Task HandleNavigateWithNavigonAction()
		{
			await this.Address.NavigateWithNavigon();
		}

		private async Task HandleNavigateWithTomTomAction()
		{
			await this.Address.NavigateWithTomTom();
		}

		/// <summary>
		/// Google Maps routing runs only when location permission is granted, either already or
		/// after the request. If permission is denied, the handler returns without doing anything.
		/// </summary>
		private async Task HandleNavigateWithGoogleMapsAction()
		{
			var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location);

			if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
			{
				var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Location);

				status = results[Plugin.Permissions.Abstractions.Permission.Location];
			}

			if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
			{
				await this.Address.NavigateWithGoogleMaps();
			}
		}
	}

}
