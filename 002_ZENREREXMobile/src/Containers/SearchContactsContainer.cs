using Microsoft.AppCenter.Analytics;
using ZENREREX.Core;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
	/// <summary>
	/// Searches contacts, categories, saved searches and campaigns on the server. The list's own
	/// search bar takes the pattern; tapping a result opens it.
	/// </summary>
	public class SearchContactsContainer : ElementListContainer<SearchContactsList>
	{
		public SearchContactsContainer()
		{
			Analytics.TrackEvent(nameof(SearchContactsContainer));

			Title = Localization.GetString("SearchContacts");
			DisableSelection = true;
		}

		protected override SearchContactsList CreateElementList()
		{
			return new SearchContactsList();
		}

		public override void Opened()
		{
			base.Opened();

			// Nothing is listed before a search, so the search bar gets the focus at once.
			List.BeginSearch();
		}

		protected override void SetActions()
		{
			base.SetActions();
			SetCancelAction(HandleCancelAction);
		}

		private async System.Threading.Tasks.Task HandleCancelAction()
		{
			await Close();
		}
	}
}
