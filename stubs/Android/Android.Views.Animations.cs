// Stand-in for Android.Views.Animations: animations loaded from the app's anim/*.xml (and a fragment transaction's animators from animator/*.xml) keep their duration; started on a view, they report start at once and end when the duration has passed on the main thread's clock. Nothing moves.
using System;
using System.Globalization;
using System.Xml.Linq;
using Android.Content;
using Android.OS;

namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object
	{
		IAnimationListener listener;
		int run;
		bool ended;

		public long Duration { get; set; }

		public void SetAnimationListener(IAnimationListener listener) { this.listener = listener; }

		/// <summary>Runs on the main thread: start now, end after the duration (unless started again meanwhile).</summary>
		internal void Run()
		{
			int current = ++run;
			ended = false;
			if (listener != null)
				listener.OnAnimationStart(this);
			new Handler(Looper.MainLooper).PostDelayed(() =>
			{
				if (current != run || ended)
					return;
				ended = true;
				if (listener != null)
					listener.OnAnimationEnd(this);
			}, Duration);
		}

		public interface IAnimationListener : Android.Runtime.IJavaObject
		{
			void OnAnimationStart(Animation animation);
			void OnAnimationEnd(Animation animation);
			void OnAnimationRepeat(Animation animation);
		}
	}

	public static class AnimationUtils
	{
		/// <summary>Reads anim/&lt;name&gt;.xml of the app; its android:duration (a number or @android:integer/config_mediumAnimTime) is kept.</summary>
		public static Animation LoadAnimation(Context context, int id)
		{
			Type resourceClass;
			string name;
			XElement root = Android.Content.Res.ResourceFiles.Load(id, "Animation", n => "anim/" + n + ".xml", out resourceClass, out name);
			return new Animation { Duration = Duration(context, root) };
		}

		/// <summary>
		/// The duration of a fragment transaction's animation: as the support library's fragment manager does, an anim
		/// resource is loaded as a view animation, any other as an animator (animator/&lt;name&gt;.xml).
		/// </summary>
		internal static long LoadTransitionDuration(Context context, int id)
		{
			Type resourceClass;
			string name;
			XElement root;
			try
			{
				root = Android.Content.Res.ResourceFiles.Load(id, "Animation", n => "anim/" + n + ".xml", out resourceClass, out name);
			}
			catch (Android.Content.Res.Resources.NotFoundException)
			{
				root = Android.Content.Res.ResourceFiles.Load(id, "Animator", n => "animator/" + n + ".xml", out resourceClass, out name);
			}
			return Duration(context, root);
		}

		// Its android:duration, a number or @android:integer/config_mediumAnimTime; none is 0.
		static long Duration(Context context, XElement root)
		{
			var duration = root.Attribute(XName.Get("duration", "http://schemas.android.com/apk/res/android"));
			if (duration == null)
				return 0;
			if (duration.Value == "@android:integer/config_mediumAnimTime")
				return context.Resources.GetInteger(Android.Resource.Integer.ConfigMediumAnimTime);
			return long.Parse(duration.Value, CultureInfo.InvariantCulture);
		}
	}
}
