// Stand-in for the support-v4 pieces besides fragments: DrawerLayout, nested scrolling (Android.Support.V4.View), FingerprintManagerCompat on a device with a fingerprint sensor (one finger enrolled), CancellationSignal and the DrawableCompat namespace.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.Widget
{
	using View = Android.Views.View;

	/// <summary>
	/// Content with drawers: children whose layout gravity is start/left or end/right are
	/// drawers, hidden (invisible) while closed. Opening or closing one is posted to the main
	/// thread, where the listeners get the state change, the slide and the opened/closed call.
	/// </summary>
	public class DrawerLayout : ViewGroup
	{
		const int StateIdle = 0;
		const int StateSettling = 2;

		readonly List<IDrawerListener> listeners = new List<IDrawerListener>();
		int drawerState = StateIdle;

		public DrawerLayout(Context context) : base(context) { }

		public void SetDrawerShadow(int resId, int gravity) { }

		public void AddDrawerListener(IDrawerListener listener) { listeners.Add(listener); }

		public override void AddView(View child, int index, ViewGroup.LayoutParams lp)
		{
			base.AddView(child, index, lp);
			if (DrawerSide(child) != 0 && ((LayoutParams)child.LayoutParameters).onScreen == 0)
				child.Visibility = ViewStates.Invisible;
		}

		public void CloseDrawer(View drawerView)
		{
			if (DrawerSide(drawerView) == 0)
				throw new Java.Lang.IllegalArgumentException("View " + drawerView + " is not a sliding drawer");
			Slide(drawerView, 0);
		}

		public void OpenDrawer(int gravity) { Slide(FindDrawer(gravity, true), 1); }
		public void CloseDrawer(int gravity) { Slide(FindDrawer(gravity, true), 0); }

		public bool IsDrawerOpen(int gravity)
		{
			var drawer = FindDrawer(gravity, false);
			return drawer != null && ((LayoutParams)drawer.LayoutParameters).opened;
		}

		public bool IsDrawerVisible(int gravity)
		{
			var drawer = FindDrawer(gravity, false);
			return drawer != null && ((LayoutParams)drawer.LayoutParameters).onScreen > 0;
		}

		/// <summary>3 for a left (start) drawer, 5 for a right (end) one, 0 for content.</summary>
		static int DrawerSide(View child)
		{
			var lp = child.LayoutParameters as LayoutParams;
			int side = lp == null ? 0 : lp.Gravity & 7;
			return side == 3 || side == 5 ? side : 0;
		}

		View FindDrawer(int gravity, bool required)
		{
			for (int i = 0; i < ChildCount; i++)
			{
				var child = GetChildAt(i);
				if (DrawerSide(child) != 0 && DrawerSide(child) == (gravity & 7))
					return child;
			}
			if (required)
				throw new Java.Lang.IllegalArgumentException("No drawer view found with gravity " + gravity);
			return null;
		}

		void Slide(View drawer, float target)
		{
			var lp = (LayoutParams)drawer.LayoutParameters;
			lp.target = target;
			Post(() =>
			{
				if (lp.onScreen == lp.target)
					return;
				SetState(StateSettling);
				lp.onScreen = lp.target;
				drawer.Visibility = lp.onScreen > 0 ? ViewStates.Visible : ViewStates.Invisible;
				foreach (var listener in listeners.ToArray())
					listener.OnDrawerSlide(drawer, lp.onScreen);
				if (lp.onScreen == 1 && !lp.opened)
				{
					lp.opened = true;
					foreach (var listener in listeners.ToArray())
						listener.OnDrawerOpened(drawer);
				}
				else if (lp.onScreen == 0 && lp.opened)
				{
					lp.opened = false;
					foreach (var listener in listeners.ToArray())
						listener.OnDrawerClosed(drawer);
				}
				SetState(StateIdle);
			});
		}

		void SetState(int state)
		{
			if (state == drawerState)
				return;
			drawerState = state;
			foreach (var listener in listeners.ToArray())
				listener.OnDrawerStateChanged(state);
		}

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent); }
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p); }

		public interface IDrawerListener : IJavaObject
		{
			void OnDrawerClosed(View drawerView);
			void OnDrawerOpened(View drawerView);
			void OnDrawerSlide(View drawerView, float slideOffset);
			void OnDrawerStateChanged(int newState);
		}

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			internal float onScreen, target;
			internal bool opened;

			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
				var drawer = source as LayoutParams;
				if (drawer != null)
					Gravity = drawer.Gravity;
			}

			public int Gravity { get; set; }
		}
	}
}

namespace Android.Support.V4.View
{
	using View = Android.Views.View;

	public interface INestedScrollingChild : IJavaObject
	{
		bool NestedScrollingEnabled { get; set; }
		bool HasNestedScrollingParent { get; }
		bool StartNestedScroll(ScrollAxis axes);
		void StopNestedScroll();
		bool DispatchNestedScroll(int dxConsumed, int dyConsumed, int dxUnconsumed, int dyUnconsumed, int[] offsetInWindow);
		bool DispatchNestedPreScroll(int dx, int dy, int[] consumed, int[] offsetInWindow);
		bool DispatchNestedFling(float velocityX, float velocityY, bool consumed);
		bool DispatchNestedPreFling(float velocityX, float velocityY);
	}

	/// <summary>
	/// Nested scrolling for a view: it would hand its scrolls to a parent that takes them
	/// (a CoordinatorLayout moving its app bar). The layouts here neither measure nor move
	/// anything, so no parent takes part: a nested scroll never starts and nothing is consumed.
	/// </summary>
	public class NestedScrollingChildHelper : Java.Lang.Object
	{
		public NestedScrollingChildHelper(View view) { }

		public bool NestedScrollingEnabled { get; set; }
		public bool HasNestedScrollingParent { get { return false; } }
		public bool StartNestedScroll(int axes) { return false; }
		public void StopNestedScroll() { }
		public bool DispatchNestedScroll(int dxConsumed, int dyConsumed, int dxUnconsumed, int dyUnconsumed, int[] offsetInWindow) { return false; }
		public bool DispatchNestedPreScroll(int dx, int dy, int[] consumed, int[] offsetInWindow) { return false; }
		public bool DispatchNestedFling(float velocityX, float velocityY, bool consumed) { return false; }
		public bool DispatchNestedPreFling(float velocityX, float velocityY) { return false; }
	}

	public static class MotionEventCompat
	{
		public static int GetActionMasked(MotionEvent e) { return (int)(e.Action & MotionEventActions.Mask); }
	}
}

namespace Android.Support.V4.OS
{
	public class CancellationSignal : Java.Lang.Object
	{
		internal Action Canceled;

		public bool IsCanceled { get; private set; }

		public void Cancel()
		{
			if (IsCanceled)
				return;
			IsCanceled = true;
			if (Canceled != null)
				Canceled();
		}
	}
}

namespace Android.Support.V4.Hardware.Fingerprint
{
	/// <summary>
	/// The device's fingerprint sensor, with one finger enrolled. Authenticate listens until a finger is recognised or
	/// the signal cancels it (then the callback gets the error "canceled"); a touch of the sensor (the host's Touch) is
	/// answered on the main thread.
	/// </summary>
	public sealed class FingerprintManagerCompat : Java.Lang.Object
	{
		const int FingerprintErrorCanceled = 5;
		static Action<bool> listening;

		FingerprintManagerCompat() { }

		public static FingerprintManagerCompat From(Context context) { return new FingerprintManagerCompat(); }

		public bool IsHardwareDetected { get { return true; } }
		public bool HasEnrolledFingerprints { get { return true; } }

		public void Authenticate(CryptoObject crypto, int flags, Android.Support.V4.OS.CancellationSignal cancel, AuthenticationCallback callback, Handler handler)
		{
			if (cancel != null && cancel.IsCanceled)
				return;
			var looper = Looper.MainLooper;
			Action<bool> touched = null;
			touched = enrolled =>
			{
				if (!enrolled)
				{
					looper.Enqueue(() => callback.OnAuthenticationFailed(), 0);
					return;
				}
				listening = null;
				looper.Enqueue(() => callback.OnAuthenticationSucceeded(new AuthenticationResult { CryptoObject = crypto }), 0);
			};
			listening = touched;
			if (cancel != null)
				cancel.Canceled = () =>
				{
					if (listening != touched)
						return;
					listening = null;
					looper.Enqueue(() => callback.OnAuthenticationError(FingerprintErrorCanceled, new Java.Lang.String("Fingerprint operation canceled.")), 0);
				};
		}

		/// <summary>HOST HOOK: a finger touches the sensor, the enrolled one or another; false when no app listens.</summary>
		public static bool Touch(bool enrolledFinger)
		{
			Action<bool> touched = listening;
			if (touched == null)
				return false;
			touched(enrolledFinger);
			return true;
		}

		public class CryptoObject : Java.Lang.Object
		{
			public CryptoObject(Javax.Crypto.Cipher cipher) { Cipher = cipher; }
			public Javax.Crypto.Cipher Cipher { get; private set; }
		}

		public sealed class AuthenticationResult : Java.Lang.Object
		{
			internal AuthenticationResult() { }
			public CryptoObject CryptoObject { get; internal set; }
		}

		public abstract class AuthenticationCallback : Java.Lang.Object
		{
			public virtual void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString) { }
			public virtual void OnAuthenticationFailed() { }
			public virtual void OnAuthenticationHelp(int helpMsgId, Java.Lang.ICharSequence helpString) { }
			public virtual void OnAuthenticationSucceeded(AuthenticationResult result) { }
		}
	}
}

namespace Android.Support.V4.Graphics.Drawable
{
	/// <summary>Named by a using only; nothing of it is called.</summary>
	public static class DrawableCompat
	{
	}
}
