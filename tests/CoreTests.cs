/*
 * Exercises the app's core UI pieces inside the test process: the filterable, tree-shaped element
 * list, the options menu, the message dialog and the strings table. Each test first launches a
 * bare activity through AndroidHost and stores it in App.CurrentActivity, so lists and dialogs
 * have a window to attach to. UI state is read and changed only inside
 * AndroidHost.RunOnMainThread. AndroidHost.WaitIdle follows each change so that queued main-thread
 * work, such as a list refresh or a dialog being built, has run before the next assertion reads
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Widget;
using Xunit;
using ZENREREX.Core;
using ZENREREX.Core.UI;

// The Android stand-in, the client and the device share static state: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZENREREX.Tests
{
	/// <summary>
	/// Adds nothing to Activity; it is only the target that AndroidHost.Launch starts.
	/// </summary>
	public class TestActivity : Activity
	{
	}

		public class CoreTests
	{
		/// <summary>
		/// Waits for the launch to settle so TopActivity is the new activity, then sets
		/// App.CurrentActivity, which the dialog tests need because they pass no activity to
		/// OptionsMenu.Show or MessageDialog.Show.
		/// </summary>
		static Activity StartActivity()
		{
			AndroidHost.Launch(typeof(TestActivity));
			AndroidHost.WaitIdle();
			var activity = AndroidHost.TopActivity;
			App.CurrentActivity = activity;
			return activity;
		}

		/// <summary>
		/// Creates the list on the main thread and attaches it as the content view before Elements
		/// is assigned, then waits for idle so the rows exist before the caller checks visibility.
		/// </summary>
		static ElementList ShowList(Activity activity, params IElement[] elements)
		{
			var list = AndroidHost.RunOnMainThread(() =>
			{
				var l = new ElementList(activity);
				activity.SetContentView(l);
				l.Elements = elements.ToList();
				return l;
			});
			AndroidHost.WaitIdle();
			return list;
		}

		[Fact]
		public void ElementListFiltersRowsBySearchText()
		{
			var activity = StartActivity();
			var anna = new LabelElement("Anna Berg");
			var bert = new LabelElement("Bert Olsen");
			var header = new HeaderElement("Contacts");
			var list = ShowList(activity, anna, bert, header);

			// The text is padded and in lower case, yet the first label still matches, so matching
			// ignores the surrounding spaces and the letter case.
			AndroidHost.RunOnMainThread(() => list.Filter("  berg "));
			AndroidHost.WaitIdle();
			Assert.True(AndroidHost.RunOnMainThread(() => list.IsElementVisible(anna)));
			Assert.False(AndroidHost.RunOnMainThread(() => list.IsElementVisible(bert)));
			// Rows that cannot be filtered are hidden under a filter.
			Assert.False(AndroidHost.RunOnMainThread(() => list.IsElementVisible(header)));

			// An empty text clears the filter and brings the hidden label back.
			AndroidHost.RunOnMainThread(() => list.Filter(""));
			AndroidHost.WaitIdle();
			Assert.True(AndroidHost.RunOnMainThread(() => list.IsElementVisible(bert)));
		}

		[Fact]
		public void ElementListShowsDeeperLevelsOnlyUnderAnExpandedParent()
		{
			var activity = StartActivity();
			var parent = new LabelElement("Parent");
			// Level sets depth: this row counts as a child of the level-0 row before it, and the
			// next row as its child.
			var child = new LabelElement("Child") { Level = 1 };
			var grandChild = new LabelElement("Grandchild") { Level = 2 };
			var list = ShowList(activity, parent, child, grandChild);

			// Nothing is expanded at the start, so any row below level 0 is hidden.
			Assert.False(AndroidHost.RunOnMainThread(() => list.IsElementVisible(child)));
			AndroidHost.RunOnMainThread(() => parent.Expanded = true);
			AndroidHost.WaitIdle();
			Assert.True(AndroidHost.RunOnMainThread(() => list.IsElementVisible(child)));
			// Expanding the top row reveals only one level; the level-2 row stays hidden until its
			// own parent is expanded.
			Assert.False(AndroidHost.RunOnMainThread(() => list.IsElementVisible(grandChild)));
		}

		[Fact]
		public void ElementListKeepsEveryAddQueuedFromWorkerThreads()
		{
			var activity = StartActivity();
			var list = ShowList(activity, new LabelElement("Anna Berg"));
			var bert = new LabelElement("Bert Olsen");
			var carl = new LabelElement("Carl Hansen");
			// Both adds are queued while the UI thread is busy.
			AndroidHost.RunOnMainThread(() => Task.WhenAll(Task.Run(() => list.AddElement(bert)), Task.Run(() => list.AddElement(carl))).Wait());
			// Once WaitIdle has run the queued work, both rows must be visible, so two concurrent
			// AddElement calls do not lose either row.
			AndroidHost.WaitIdle();
			Assert.True(AndroidHost.RunOnMainThread(() => list.IsElementVisible(bert)));
			Assert.True(AndroidHost.RunOnMainThread(() => list.IsElementVisible(carl)));
		}

		[Fact]
		public void OptionsMenuRunsThePickedOptionAndLeavesOutDisabledOnes()
		{
			StartActivity();
			var picked = new List<string>();
			var options = new OptionsMenu.Options();
			options.Add("Call", () => { picked.Add("Call"); return Task.CompletedTask; });
			// The two false arguments keep this option out of the dialog's items.
			options.Add(new OptionsMenu.Option("Hidden", () => { picked.Add("Hidden"); return Task.CompletedTask; }, false, false));
			options.Add("Delete", () => { picked.Add("Delete"); return Task.CompletedTask; });

			OptionsMenu.Show(options);
			AndroidHost.WaitIdle();
			var dialog = (AlertDialog)AndroidHost.OpenWindows.Last();
			// Items keep the order in which options were added, minus the excluded one, so index 1
			// picked below is the third option added.
			Assert.Equal(new[] { "Call", "Delete" }, dialog.Items);
			AndroidHost.RunOnMainThread(() => dialog.PickItem(1));
			AndroidHost.WaitIdle();
			// Only the picked option's action ran, and picking also closed the dialog.
			Assert.Equal(new[] { "Delete" }, picked);
			Assert.DoesNotContain(dialog, AndroidHost.OpenWindows);
		}

		[Fact]
		public async Task MessageDialogReturnsTheButtonPressed()
		{
			StartActivity();
			// Show returns a task at once; it completes only when a button is pressed, so it is
			// awaited after the click.
			var result = MessageDialog.Show("Delete", "Delete the contact?", MessageDialog.DialogButtons.YesNo);
			AndroidHost.WaitIdle();
			var dialog = (AlertDialog)AndroidHost.OpenWindows.Last();
			Assert.Equal("Delete the contact?", dialog.Message);
			// With YesNo buttons, the negative button yields DialogResult.No.
			AndroidHost.RunOnMainThread(() => dialog.ClickButton(DialogButtonType.Negative));
			Assert.Equal(MessageDialog.DialogResult.No, await result);
		}

		[Fact]
		public void LocalizationReadsTheStringsTableAndFallsBackToTheKey()
		{
			// A known key returns its text from the table, while an unknown key comes back
			// unchanged.
			Assert.Equal("Show map", Localization.GetString("Address.ShowMap"));
			Assert.Equal("No.Such.Key", Localization.GetString("No.Such.Key"));
		}
	}
}
