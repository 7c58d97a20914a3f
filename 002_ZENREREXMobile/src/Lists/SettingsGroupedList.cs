/*
 * Builds the settings screen as a flat list of headers, switches, a scale picker and grey hint
 * labels, and writes the switch and picker values back to Settings when Save is called.
 * GetElements decides which rows exist from the device (tablet flag, screen density, fingerprint
 * hardware) and from the server build number. It stores each editable element in a field so Save
 * can read it back later. Save must therefore run only after GetElements. Save checks the optional
 * fields for null before use, and Dispose clears all of them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Runtime;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Elements;


namespace ZENREREX.Mobile.Lists
{
	/// <summary>
	/// Klasse GroupedList für die Einstellungen
	/// </summary>
	public class SettingsGroupedList : GroupedList
	{
		/// <summary>
		/// Each field is assigned by GetElements. Fingerprint, tablet mode, scale, title bar,
		/// unread category and default template stay null when their row was not added, and Save
		/// checks for that.
		/// </summary>
		private LabelWithSwitchElement useFingerprintElement;
		private LabelWithSwitchElement needsLoginOnReactivationElement;
		private LabelWithSwitchElement hideTitleBarElement;
		private LabelWithSwitchElement hideFabElement;
		private LabelWithSwitchElement useTabletModeElement;
		private PickerEditElement scaleElement;
		private LabelWithSwitchElement pushNotificationsElement;
		private LabelWithSwitchElement openDefaultCategoryElement;
		private LabelWithSwitchElement showUnreadCategoryElement;
		private LabelWithSwitchElement autoExpandCategoriesElement;
		private LabelWithSwitchElement useDefaultTemplateElement;


		/// <summary>
		/// Konstruktor
		/// </summary>
		public SettingsGroupedList()
		{
			// The settings list is static, so neither pull-to-refresh nor a search bar is offered.
			this.PullToRefresh = false;
			this.ShowSearchBar = false;
		}


		/// <summary>
		/// Liefert die GroupedListElements
		/// </summary>
		/// <returns></returns>
		protected override async Task<List<IElement>> GetElements()
		{
			var result = new List<IElement>();

			result.Add(new HeaderElement(Localization.GetString("Settings.Appearance")));

			// The tablet-mode row only appears on devices that report themselves as tablets.
			if (Device.IsTablet)
			{
				this.useTabletModeElement = new LabelWithSwitchElement(Localization.GetString("Settings.UseTabletMode"), false);
				this.useTabletModeElement.SwitchValue = Settings.UseTabletMode;
				// Turning tablet mode off also forces the default-category switch off and redraws
				// that row. The handler uses openDefaultCategoryElement, which this method only
				// assigns further down, before the list is returned.
				this.useTabletModeElement.SwitchValueChanged += delegate (object sender,EventArgs e)
				{
					if (!this.useTabletModeElement.SwitchValue)
					{
						if (this.openDefaultCategoryElement.SwitchValue)
						{
							this.openDefaultCategoryElement.SwitchValue = false;
							this.RefreshElement(this.openDefaultCategoryElement, true);
						}
					}
				} ;
				result.Add(this.useTabletModeElement);
				result.Add(new LabelElement(Localization.GetString("Settings.UseTabletModeHint"), Color.ForegroundGray, true) { FontSize = FontSizes.Small, Clickable = false });
			}

			bool isLargeDevice = false;
			// Reads the horizontal pixel density of the default display. The scale picker is
			// offered only at 200 dpi or more, so a 160 dpi screen gets no picker while a 320 dpi
			// screen does.
			using (var windowManager = global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.WindowService).JavaCast<global::Android.Views.IWindowManager>())
			{
				using (var displayMetrics = new global::Android.Util.DisplayMetrics())
				{
					windowManager.DefaultDisplay.GetMetrics(displayMetrics);
					if (displayMetrics.Xdpi >= 200f) isLargeDevice = true;
				}
			}
			if (isLargeDevice)
			{
				string scale;
				// Maps the stored scale to its localized label so the picker opens on the current
				// choice. Any value other than Small or ExtraSmall shows as Normal.
				switch (Settings.Scale)
				{
					case Settings.Scales.Small:
						scale = Localization.GetString("Scales.Small");
						break;
					case Settings.Scales.ExtraSmall:
						scale = Localization.GetString("Scales.ExtraSmall");
						break;
					default:
						scale = Localization.GetString("Scales.Normal");
						break;
				}
				// The order Normal, Small, ExtraSmall must match the index switch in Save, which
				// turns position 1 into Small and position 2 into ExtraSmall.
				var scales = new List<string>();
				scales.Add(Localization.GetString("Scales.Normal"));
				scales.Add(Localization.GetString("Scales.Small"));
				scales.Add(Localization.GetString("Scales.ExtraSmall"));
				this.scaleElement = new PickerEditElement(Localization.GetString("Settings.Scale"), scale, scales);
				this.scaleElement.AlignWithText = false;
				result.Add(this.scaleElement);

				result.Add(new LabelElement(Localization.GetString("Settings.ScaleHint"), Color.ForegroundGray, true) { FontSize = FontSizes.Small, Clickable = false });
			}

			// The hide-title-bar row is left out in tablet mode. Save then writes false instead of
			// reading this element.
			if (!Global.UseTabletMode)
			{
				this.hideTitleBarElement = new LabelWithSwitchElement(Localization.GetString("Settings.HideTitleBar"), true);
				this.hideTitleBarElement.SwitchValue = Settings.HideTitleBar;
				result.Add(this.hideTitleBarElement);

				result.Add(new LabelElement(Localization.GetString("Settings.HideTitleBarHint"), Color.ForegroundGray, true) { FontSize = FontSizes.Small, Clickable = false });
			}

			this.hideFabElement = new LabelWithSwitchElement(Localization.GetString("Settings.HideFab"), true);
			this.hideFabElement.SwitchValue = Settings.HideFab;
			result.Add(this.hideFabElement);

			result.Add(new LabelElement(Localization.GetString("Settings.HideFabHint"), Color.ForegroundGray, true) { FontSize = FontSizes.Small, Clickable = false });

			if (result[result.Count - 1] is HeaderElement)
			{
				result.RemoveAt(result.Count - 1);
			}


			result.Add(new HeaderElement(Localization.GetString("Settings.Behavior")));

			var fingerprintManager = global::Android.Support.V4.Hardware.Fingerprint.FingerprintManagerCompat.From(this.Context);
			// The fingerprint option needs both detected hardware and at least one enrolled
			// fingerprint. Without either, the element stays null and Save sets UseFingerprint to
			// false.
			if (fingerprintManager.IsHardwareDetected && fingerprintManager.HasEnrolledFingerprints)
			{
				this.useFingerprintElement = new LabelWithSwitchElement(Localization.GetString("Settings.UseFingerprint"), false);
				this.useFingerprintElement.SwitchValue = Settings.UseFingerprint;
				// The switch is shown but disabled when the app lacks the fingerprint permission.
				// Save then leaves the stored setting unchanged.
				this.useFingerprintElement.SwitchEnabled = (global::Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this.Context, global::Android.Manifest.Permission.UseFingerprint) == global::Android.Content.PM.Permission.Granted);
				result.Add(this.useFingerprintElement);

				result.Add(new LabelElement(Localization.GetString("Settings.UseFingerprintHint"), Color.ForegroundGray, true) { FontSize = FontSizes.Small, Clickable = false });
			}

			this.needsLoginOnReactivationElement = new LabelWithSwitchElement(Localization.GetString("Settings.NeedsLoginOnReactivation"), false);
			this.needsLoginOnReactivationElement.SwitchValue = Settings.NeedsLoginOnReactivation;
			result.Add(this.needsLoginOnReactivationElement);

			result.Add(new LabelElement(Localization.GetString("Settings.NeedsLoginOnReactivationHint"), Color.ForegroundGray, true) { FontSize = FontSizes.Small, Clickable = false });

			this.pushNotificationsElement = new LabelWithSwitchElement(Localization.GetString("Settings.PushNotifications"), true);
			this.pushNotificationsElement.SwitchValue = Settings.PushNotifications;
			result.Add(this.pushNotificationsElement);

			result.Add(new LabelElement(Localization.GetString("Settings.PushNotificationsHint"), Color.ForegroundGray, true) { FontSize = FontSizes.Small, Clickable = false });

			this.openDefaultCategoryElement = new LabelWithSwitchElement(Localization.GetString("Settings.OpenDefaultCategory"), false);
			this.openDefaultCategoryElement.SwitchValue = Settings.OpenDefaultCategory;
			result.Add(this.openDefaultCategoryElement);

			result.Add(new LabelElement(Localization.GetString("Settings.OpenDefaultCategoryHint"), Color.ForegroundGray, true) { FontSize = FontSizes.Small, Clickable = false });


			result.Add(new HeaderElement(Localization.GetString("Settings.Messages")));

			// The unread-category option appears only when the server build is 148 or newer.
			if (Client.ServerBuild >= 148)
			{
				this.showUnreadCategoryElement = new LabelWithSwitchElement(Localization.GetString("Settings.MessagesShowUnreadCategory"), false);
				this.showUnreadCategoryElement.SwitchValue = Settings.Messages.ShowUnreadCategory;
				result.Add(this.showUnreadCategoryElement);

				result.Add(new LabelElement(Localization.GetString("Settings.MessagesShowUnreadCategoryHint"), Color.ForegroundGray, true) { FontSize = FontSizes.Small, Clickable = false });
			}
			this.autoExpandCategoriesElement = new LabelWithSwitchElement(Localization.GetString("Settings.MessagesAutoExpandCategories"), false);
			this.autoExpandCategoriesElement.SwitchValue = Settings.Messages.AutoExpandCategories;
			result.Add(this.autoExpandCategoriesElement);

			// On servers older than build 156, auto-expand is shown without its hint and the
			// default-template switch is not created.
			if (Client.ServerBuild >= 156)
			{
				result.Add(new LabelElement(Localization.GetString("Settings.MessagesAutoExpandCategoriesHint"), Color.ForegroundGray, true) { FontSize = FontSizes.Small, Clickable = false });

				this.useDefaultTemplateElement = new LabelWithSwitchElement(Localization.GetString("Settings.MessagesUseDefaultTemplate"), false);
				this.useDefaultTemplateElement.SwitchValue = Settings.Messages.UseDefaultTemplate;
				result.Add(this.useDefaultTemplateElement);

				result.Add(new LabelElement(Localization.GetString("Settings.MessagesUseDefaultTemplateHint"), Color.ForegroundGray, true) { FontSize = FontSizes.Small, Clickable = false });
			}

			return result;
		}


		/// <summary>
		/// Einstellungen speichern
		/// </summary>
		internal void Save()
		{
			#region Fingerabdruck
			// Three cases: a missing element clears the setting, a disabled switch keeps the old
			// value, and an enabled switch stores the user's choice.
			if (this.useFingerprintElement != null)
			{
				if (useFingerprintElement.SwitchEnabled)
					Settings.UseFingerprint = this.useFingerprintElement.SwitchValue;
			}
			else Settings.UseFingerprint = false;
			#endregion
			// These four elements are dereferenced without a null check, so Save relies on
			// GetElements having run and Dispose not yet having cleared the fields.
			if (this.needsLoginOnReactivationElement.SwitchEnabled)
				Settings.NeedsLoginOnReactivation = this.needsLoginOnReactivationElement.SwitchValue;
			// Uses the same tablet-mode condition as GetElements, so the title-bar element is read
			// only when that branch created it.
			if (!Global.UseTabletMode)
				Settings.HideTitleBar = this.hideTitleBarElement.SwitchValue;
			else
				Settings.HideTitleBar = false;
			if (this.hideFabElement != null)
				Settings.HideFab = this.hideFabElement.SwitchValue;
			if (this.useTabletModeElement != null)
				Settings.UseTabletMode = this.useTabletModeElement.SwitchValue;
			if (this.scaleElement != null)
			{
				// Converts the picked label back into a position in the picker's list. A label not
				// found gives -1 and falls to Normal, as does index 0.
				switch (this.scaleElement.Values.IndexOf(this.scaleElement.Value))
				{
					case 1: Settings.Scale = Settings.Scales.Small; break;
					case 2: Settings.Scale = Settings.Scales.ExtraSmall; break;
					default: Settings.Scale = Settings.Scales.Normal; break;
				}
			}
			Settings.PushNotifications = this.pushNotificationsElement.SwitchValue;
			Settings.OpenDefaultCategory = this.openDefaultCategoryElement.SwitchValue;
			if (this.showUnreadCategoryElement != null)
				Settings.Messages.ShowUnreadCategory = this.showUnreadCategoryElement.SwitchValue;
			Settings.Messages.AutoExpandCategories = this.autoExpandCategoriesElement.SwitchValue;
			if (this.useDefaultTemplateElement != null)
				Settings.Messages.UseDefaultTemplate = this.useDefaultTemplateElement.SwitchValue;
		}


		/// <summary>
		/// Dispose!
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Drops the references to all rows so Save can no longer reach them after disposal.
			this.useFingerprintElement = null;
			this.needsLoginOnReactivationElement = null;
			this.hideTitleBarElement = null;
			this.hideFabElement = null;
			this.useTabletModeElement = null;
			this.scaleElement = null;
			this.pushNotificationsElement = null;
			this.openDefaultCategoryElement = null;
			this.showUnreadCategoryElement = null;
			this.autoExpandCategoriesElement = null;
			this.useDefaultTemplateElement = null;

			base.Dispose(disposing);
		}
	}
}
