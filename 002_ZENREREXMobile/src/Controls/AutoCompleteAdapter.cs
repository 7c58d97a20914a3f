using System.Collections.Generic;
using Android.Content;
using Android.Widget;
using Java.Lang;

namespace ZENREREX.Mobile.Controls
{
	/// <summary>
	/// Suggestion adapter for an auto-complete text field. The suggestions are not filtered from
	/// a fixed list: for every typed pattern the AutoComplete handler supplies them.
	/// </summary>
	public class AutoCompleteAdapter<T> : ArrayAdapter<T>
	{
		/// <summary>
		/// Runs on the filter's worker thread, so it may block, e.g. on a server request.
		/// </summary>
		public delegate List<T> AutoCompleteEventHandler(string searchPattern);
		public event AutoCompleteEventHandler AutoComplete;

		private AutoCompleteFilter filter;

		public AutoCompleteAdapter(Context context, int resource, int textViewResourceId) : base(context, resource, textViewResourceId)
		{
			filter = new AutoCompleteFilter(this);
		}

		public override Filter Filter
		{
			get { return filter; }
		}

		/// <summary>
		/// Carries the suggestions from the worker thread to the UI thread inside the
		/// FilterResults.
		/// </summary>
		private class Suggestions : Java.Lang.Object
		{
			public List<T> Items;
		}

		private class AutoCompleteFilter : Filter
		{
			private AutoCompleteAdapter<T> adapter;

			public AutoCompleteFilter(AutoCompleteAdapter<T> adapter)
			{
				this.adapter = adapter;
			}

			protected override FilterResults PerformFiltering(ICharSequence constraint)
			{
				List<T> items = null;
				AutoCompleteEventHandler handler = adapter.AutoComplete;
				if (handler != null)
					items = handler(constraint != null ? constraint.ToString() : null);
				if (items == null)
					items = new List<T>();

				FilterResults results = new FilterResults();
				results.Values = new Suggestions { Items = items };
				results.Count = items.Count;
				return results;
			}

			/// <summary>
			/// Runs on the UI thread; the shown suggestions are replaced by the new ones.
			/// </summary>
			protected override void PublishResults(ICharSequence constraint, FilterResults results)
			{
				adapter.Clear();
				if (results != null && results.Values is Suggestions)
				{
					foreach (T item in ((Suggestions)results.Values).Items)
						adapter.Add(item);
				}

				if (adapter.Count > 0)
					adapter.NotifyDataSetChanged();
				else
					adapter.NotifyDataSetInvalidated();
			}
		}
	}
}
