/*
 * Displays one zip archive entry as a row with its image and trimmed file name. The row takes part
 * in list filtering by file name and opens the entry on click unless the base handled it.
 */
using System;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile.Elements
{
    public class ZipEntryElement : ImageLabelElement, IFilterableElement
    {
		#region Constructors

		private ZipEntry zipEntry;

		public ZipEntryElement(ZipEntry zipEntry)
		{
			this.zipEntry = zipEntry;
		}

		#endregion Constructors

		#region Properties

		public ZipEntry ZipEntry { get => zipEntry; set => zipEntry = value; }

		#endregion Properties

		#region Methods

		public override void BeforePopulate()
		{
			Image = zipEntry.Image;
			Text = ZENREREX.Core.Text.Trim(zipEntry.FileName);

			base.BeforePopulate();
		}

		#endregion Methods

		#region IFilterableElement

		bool IFilterableElement.Include(string filter)
		{
			// The match is a case-insensitive substring search under the current culture, so "rep"
			// matches "Report.PDF"; entries with a null file name never match.
			if (zipEntry.FileName != null && zipEntry.FileName.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) != -1) { return true; }
			return false;
		}

		#endregion IFilterableElement

		#region IElementWithClick

		public override async Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);

			if (e.Handled) { return; }

			e.Handled = true;
			// Opening the entry is delegated to the entry itself and awaited, so the click
			// completes only after Show returns.
			await zipEntry.Show();
		}

        #endregion IElementWithClick
    }
}
