// Stand-in for the TokenAutoComplete view library (Java com.tokenautocomplete), bound into ZENREREX.Mobile.Controls where the code looks for it: a text field whose entries become token objects, each shown by a view the app makes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace ZENREREX.Mobile.Controls
{
	/// <summary>
	/// The text is each token's text followed by ", ", then what is being typed. Typing a split
	/// character makes the typed text before it a token (DefaultObject; null leaves it as text), and
	/// so does leaving the field; cutting into a token's text deletes the whole token. Read-only,
	/// the text cannot be edited, but the tokens can still be tapped.
	/// </summary>
	public abstract class TokenCompleteTextView : MultiAutoCompleteTextView
	{
		const string Separator = ", ";

		readonly List<Java.Lang.Object> objects = new List<Java.Lang.Object>();
		readonly List<string> texts = new List<string>();
		readonly List<View> views = new List<View>();
		string completion = "";
		bool updating;

		protected TokenCompleteTextView(Context context) : base(context) { }

		public enum TokenDeleteStyles
		{
			Clear,
		}

		public enum TokenClickStyles
		{
			Select,
		}

		public bool AllowCollapse { get; set; }
		public bool AllowDuplicates { get; set; } = true;
		public bool PerformBestGuess { get; set; } = true;
		public TokenDeleteStyles TokenDeleteStyle { get; set; }
		public TokenClickStyles TokenClickStyle { get; set; }
		public char[] SplitChar { get; set; } = new[] { ',', ';' };
		public bool ReadOnly { get; set; }

		/// <summary>The tokens' objects; may be read off the main thread (e.g. by the suggestions' filter).</summary>
		public IList<Java.Lang.Object> Objects { get { lock (objects) return objects.ToArray(); } }

		protected abstract Java.Lang.Object DefaultObject(string completionText);
		protected abstract View GetViewForObject(Java.Lang.Object obj);

		public void AddObject(Java.Lang.Object obj, Java.Lang.ICharSequence sourceText)
		{
			AddToken(obj, sourceText != null ? sourceText.ToString() : obj.ToString());
			ShowText();
		}

		/// <summary>Removes every token and the typed text.</summary>
		public void Clear()
		{
			lock (objects)
				objects.Clear();
			texts.Clear();
			views.Clear();
			completion = "";
			ShowText();
		}

		// HOST HOOK (not library API): the tokens' views and the user's taps. Call on the main thread.




		// the view's own work

		void AddToken(Java.Lang.Object obj, string text)
		{
			if (obj == null || (!AllowDuplicates && objects.Exists(o => o.Equals(obj))))
				return;
			lock (objects)
				objects.Add(obj);
			texts.Add(text);
			views.Add(GetViewForObject(obj));
		}

		void RemoveTokensFrom(int index)
		{
			lock (objects)
				objects.RemoveRange(index, objects.Count - index);
			texts.RemoveRange(index, texts.Count - index);
			views.RemoveRange(index, views.Count - index);
		}

		void ShowText()
		{
			string text = string.Concat(texts.ConvertAll(t => t + Separator)) + completion;
			if (Text == text)
				return;
			updating = true;
			try { Text = text; }
			finally { updating = false; }
		}

		protected override void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
		{
			if (updating)
				return;
			if (ReadOnly)
			{
				ShowText();
				return;
			}
			string all = text.ToString();
			int kept = 0, position = 0;
			while (kept < texts.Count && string.CompareOrdinal(all, position, texts[kept] + Separator, 0, texts[kept].Length + Separator.Length) == 0)
				position += texts[kept++].Length + Separator.Length;
			string rest = all.Substring(position);
			if (kept < texts.Count)
			{
				// a cut into a token's text deletes the token; other text replaces the rest
				completion = (texts[kept] + Separator).StartsWith(rest, StringComparison.Ordinal) ? "" : rest;
				RemoveTokensFrom(kept);
			}
			else
				completion = rest;
			Split();
			ShowText();
			// the suggestions are asked for the typed text only
			base.OnTextChanged(new Java.Lang.String(Text), start, lengthBefore, lengthAfter);
		}

		internal override string Constraint(string text) { return completion.Trim(); }

		/// <summary>Each piece of typed text ended by a split character becomes a token if it can.</summary>
		void Split()
		{
			string left = "";
			int end;
			while ((end = completion.IndexOfAny(SplitChar)) >= 0)
			{
				string piece = completion.Substring(0, end).Trim();
				var obj = piece.Length == 0 ? null : BestGuess(piece);
				string rest = completion.Substring(end + 1);
				if (obj != null)
					AddToken(obj, piece);
				if (obj != null || piece.Length == 0)
					rest = rest.TrimStart();
				else
					left += completion.Substring(0, end + 1);
				completion = rest;
			}
			completion = left + completion;
		}

		Java.Lang.Object BestGuess(string piece)
		{
			if (PerformBestGuess && Adapter != null && Adapter.Count > 0)
				return Adapter.GetItem(0);
			return DefaultObject(piece);
		}

		protected override void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
		{
			if (!gainFocus && !ReadOnly && completion.Trim().Length > 0)
			{
				var obj = BestGuess(completion.Trim());
				if (obj != null)
				{
					AddToken(obj, completion.Trim());
					completion = "";
					ShowText();
				}
			}
			base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
		}
	}
}
