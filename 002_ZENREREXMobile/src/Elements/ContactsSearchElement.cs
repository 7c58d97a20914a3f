/*
 * Shows a saved contacts search as a list row with the search's image and name. Tapping it, if no
 * base handler has taken the click, opens a ContactsContainer for that search. Taps are off when
 * the contacts module feature is disabled.
 */
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Views;

using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;

namespace ZENREREX.Mobile.Elements
{
	public class ContactsSearchElement : ObjectBaseElement
	{
		public ContactsSearchElement(ContactsSearch search): base(search)
		{
			if (!Features.ModuleContacts)
			{
				this.Clickable = false;
			}
		}

		public ContactsSearch Search
		{
			get
			{
				// Returns null if the wrapped object is not a ContactsSearch.
				return this.ObjectBase as ContactsSearch;
			}
			set
			{
				this.ObjectBase = value;
			}
		}

		public override void BeforePopulate()
		{
			ContactsSearch contactsSearch = this.Search;
			this.Image = contactsSearch.Image;
			this.Text = contactsSearch.Name;

			base.BeforePopulate();
		}

		public override async Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);

			if (e.Handled)
			{
				return;
			}
			e.Handled = true;

			ContactsContainer container = new ContactsContainer(this.Search);
			await container.Show(this);
		}
	}
}
