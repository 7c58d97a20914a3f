using System;

using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;

namespace ZENREREX.Core.UI.FastScrollRecyclerView
{
	/// <summary>
	/// Told when the user starts and stops dragging the fast-scroll thumb.
	/// </summary>
	public interface IOnFastScrollStateChangeListener
	{
		void OnFastScrollStart();
		void OnFastScrollStop();
	}

	/// <summary>
	/// RecyclerView with a fast-scroll strip along its right edge: pressing and dragging there
	/// jumps through the list in proportion to the finger's height, and the popup names the
	/// section under it.
	/// </summary>
	public class FastScrollRecyclerView : RecyclerView
	{
		/// <summary>
		/// An adapter that names the section of a row, for the popup.
		/// </summary>
		public interface ISectionedAdapter
		{
			string GetSectionName(int position);
		}

		/// <summary>
		/// An adapter whose rows have different heights, so the jump is measured in pixels.
		/// </summary>
		public interface IMeasurableAdapter
		{
			int GetItemHeight(int position);
		}

		private bool fastScrollEnabled = true;
		private bool autoHideEnabled = true;
		private bool fastScrolling = false;
		private IOnFastScrollStateChangeListener stateChangeListener;
		private Android.Graphics.Color popupBgColor;
		private Android.Graphics.Color popupTextColor;

		/// <summary>
		/// The section name the popup shows while the thumb is dragged; null otherwise.
		/// </summary>
		private string popupText;

		public FastScrollRecyclerView(Context context) : base(context)
		{
		}

		public void SetFastScrollEnabled(bool enabled)
		{
			fastScrollEnabled = enabled;
		}

		/// <summary>
		/// Whether the thumb hides itself while the list is idle.
		/// </summary>
		public void SetAutoHideEnabled(bool enabled)
		{
			autoHideEnabled = enabled;
		}

		public void SetOnFastScrollStateChangeListener(IOnFastScrollStateChangeListener listener)
		{
			stateChangeListener = listener;
		}

		public void SetPopupBgColor(Android.Graphics.Color color)
		{
			popupBgColor = color;
		}

		public void SetPopupTextColor(Android.Graphics.Color color)
		{
			popupTextColor = color;
		}

		/// <summary>
		/// The strip at the right edge where a press starts fast scrolling.
		/// </summary>
		private int StripWidth
		{
			get { return Graphics.DipToPixels(24); }
		}

		public override bool OnInterceptTouchEvent(MotionEvent e)
		{
			if (HandleTouch(e))
				return true;
			return base.OnInterceptTouchEvent(e);
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			if (HandleTouch(e))
				return true;
			return base.OnTouchEvent(e);
		}

		/// <summary>
		/// Returns true while the touch belongs to the fast scroller.
		/// </summary>
		private bool HandleTouch(MotionEvent e)
		{
			switch (e.Action)
			{
				case MotionEventActions.Down:
					if (!fastScrollEnabled || GetAdapter() == null || e.GetX() < Width - StripWidth)
						return false;
					fastScrolling = true;
					if (stateChangeListener != null)
						stateChangeListener.OnFastScrollStart();
					ScrollToFraction(e.GetY() / Math.Max(1, Height));
					return true;
				case MotionEventActions.Move:
					if (!fastScrolling)
						return false;
					ScrollToFraction(e.GetY() / Math.Max(1, Height));
					return true;
				case MotionEventActions.Up:
				case MotionEventActions.Cancel:
					if (!fastScrolling)
						return false;
					fastScrolling = false;
					popupText = null;
					if (stateChangeListener != null)
						stateChangeListener.OnFastScrollStop();
					return true;
			}
			return fastScrolling;
		}

		/// <summary>
		/// Scrolls so that the row at the given fraction (0 top, 1 bottom) of the whole list is at
		/// the top. With a measurable adapter the fraction is of the total height in pixels,
		/// otherwise of the row count.
		/// </summary>
		private void ScrollToFraction(float fraction)
		{
			Adapter adapter = GetAdapter();
			int itemCount = adapter.ItemCount;
			if (itemCount == 0)
				return;
			fraction = Math.Max(0f, Math.Min(1f, fraction));
			int position = Math.Min(itemCount - 1, (int)(fraction * itemCount));
			int offset = 0;
			if (adapter is IMeasurableAdapter)
			{
				IMeasurableAdapter measurableAdapter = (IMeasurableAdapter)adapter;
				long totalHeight = 0;
				for (int i = 0; i < itemCount; i++)
					totalHeight += measurableAdapter.GetItemHeight(i);
				long target = (long)(fraction * Math.Max(0, totalHeight - Height));
				position = 0;
				while (position < itemCount - 1 && target >= measurableAdapter.GetItemHeight(position))
				{
					target -= measurableAdapter.GetItemHeight(position);
					position++;
				}
				offset = (int)target;
			}
			LinearLayoutManager layoutManager = GetLayoutManager() as LinearLayoutManager;
			if (layoutManager != null)
				layoutManager.ScrollToPositionWithOffset(position, -offset);
			else
				ScrollToPosition(position);
			if (adapter is ISectionedAdapter)
				popupText = ((ISectionedAdapter)adapter).GetSectionName(position);
		}
	}
}
