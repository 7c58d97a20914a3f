// Stand-in for Android.Support.V4.App: FragmentActivity with its FragmentManager, fragments and their transactions and lifecycle, and the notification compat classes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
	using View = Android.Views.View;

	/// <summary>
	/// An activity hosting fragments: its FragmentManager follows the activity's lifecycle and
	/// takes its fragments along, and the options menu is built from the visible fragments.
	/// </summary>
	public class FragmentActivity : Android.App.Activity
	{
		readonly FragmentManager fragments;

		public FragmentActivity() { fragments = new FragmentManager(this); }

		public FragmentManager SupportFragmentManager { get { return fragments; } }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			fragments.DispatchState(Fragment.Created);
		}

		protected override void OnStart()
		{
			base.OnStart();
			fragments.stateSaved = fragments.stopped = false;
			if (fragments.State < Fragment.ActivityCreated)
				fragments.DispatchState(Fragment.ActivityCreated);
			fragments.ExecPendingActions();
			fragments.DispatchState(Fragment.Started);
		}

		protected override void OnResume()
		{
			base.OnResume();
			fragments.stateSaved = false;
			fragments.ExecPendingActions();
		}

		/// <summary>The fragments are resumed once the activity's resume is done.</summary>
		protected override void OnPostResume()
		{
			base.OnPostResume();
			OnResumeFragments();
			fragments.ExecPendingActions();
		}

		protected virtual void OnResumeFragments() { fragments.DispatchState(Fragment.Resumed); }

		protected override void OnPause()
		{
			base.OnPause();
			fragments.DispatchState(Fragment.Started);
		}

		protected override void OnStop()
		{
			base.OnStop();
			fragments.stopped = true;
			fragments.DispatchState(Fragment.ActivityCreated);
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			fragments.stateSaved = false;
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			fragments.stateSaved = true;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			fragments.DispatchState(Fragment.Initializing);
		}

		public override void OnConfigurationChanged(Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);
			foreach (var fragment in fragments.Added)
				fragment.OnConfigurationChanged(newConfig);
		}

		/// <summary>The options menu: the activity's items, then those of the added, shown fragments that have a menu.</summary>
		internal override bool DispatchCreateOptionsMenu(IMenu menu)
		{
			bool show = base.DispatchCreateOptionsMenu(menu);
			if (fragments.State < Fragment.Created)
				return show;
			foreach (var fragment in fragments.Added)
			{
				if (!fragment.hidden && fragment.hasOptionsMenu)
				{
					show = true;
					fragment.OnCreateOptionsMenu(menu, MenuInflater);
				}
			}
			return show;
		}

		/// <summary>A picked options item goes to the activity, then to those fragments in turn, until one takes it.</summary>
		internal override bool DispatchOptionsItemSelected(IMenuItem item)
		{
			if (base.DispatchOptionsItemSelected(item))
				return true;
			foreach (var fragment in fragments.Added)
				if (!fragment.hidden && fragment.hasOptionsMenu && fragment.OnOptionsItemSelected(item))
					return true;
			return false;
		}
	}

	/// <summary>
	/// A part of an activity's screen. Its manager moves it through the lifecycle: attach and
	/// create, then (once the activity is created) its view is made and put in the container
	/// view, then start and resume; and back down when it is removed or the activity goes.
	/// </summary>
	public class Fragment : Java.Lang.Object
	{
		internal const int Initializing = 0;
		internal const int Created = 1;
		internal const int ActivityCreated = 2;
		internal const int Started = 3;
		internal const int Resumed = 4;

		internal int state = Initializing;
		internal FragmentManager manager;
		FragmentActivity host;
		internal int containerId;
		internal ViewGroup container;
		internal bool added, removing, hidden, hiddenChanged, newlyAdded, hasOptionsMenu;
		internal int nextAnim;
		long animatingAway;

		public Fragment() { }

		public FragmentActivity Activity { get { return host; } }
		public Context Context { get { return Activity; } }
		public View View { get; private set; }
		public LayoutInflater LayoutInflater { get { return LayoutInflater.From(Activity); } }

		public bool HasOptionsMenu
		{
			get { return hasOptionsMenu; }
			set
			{
				if (hasOptionsMenu == value)
					return;
				hasOptionsMenu = value;
				if (added && !hidden && Activity != null)
					Activity.InvalidateOptionsMenu();
			}
		}

		public virtual void OnAttach(Context context) { }
		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
		public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
		public virtual void OnActivityCreated(Bundle savedInstanceState) { }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }
		public virtual void OnDetach() { }
		public virtual void OnHiddenChanged(bool hidden) { }
		public virtual void OnConfigurationChanged(Configuration newConfig) { }
		public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
		public virtual bool OnOptionsItemSelected(IMenuItem item) { return false; }
		public virtual Android.Views.Animations.Animation OnCreateAnimation(int transit, bool enter, int nextAnim) { return null; }

		/// <summary>Moves the fragment up or down to the state, one step at a time.</summary>
		internal void MoveToState(int newState)
		{
			while (state < newState)
			{
				switch (state)
				{
					case Initializing:
						state = Created;
						host = manager.host;
						OnAttach(host);
						OnCreate(null);
						break;
					case Created:
						state = ActivityCreated;
						if (containerId != 0)
						{
							container = host.FindViewById(containerId) as ViewGroup;
							if (container == null)
								throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + containerId.ToString("x") + " for fragment " + this);
						}
						View = OnCreateView(LayoutInflater, container, null);
						if (View != null)
						{
							if (container != null)
								container.AddView(View);
							if (hidden)
								View.Visibility = ViewStates.Gone;
							OnViewCreated(View, null);
							newlyAdded = View.Visibility == ViewStates.Visible && container != null;
						}
						OnActivityCreated(null);
						break;
					case ActivityCreated:
						state = Started;
						OnStart();
						break;
					case Started:
						state = Resumed;
						OnResume();
						break;
				}
			}
			while (state > newState)
			{
				switch (state)
				{
					case Resumed:
						state = Started;
						OnPause();
						break;
					case Started:
						state = ActivityCreated;
						OnStop();
						break;
					case ActivityCreated:
						state = Created;
						OnDestroyView();
						if (View != null && container != null)
						{
							if (manager.State > Initializing && View.Visibility == ViewStates.Visible)
							{
								StartAnimation(false);
								// As on a device, a fragment removed with the transaction's exit animation stays attached (its Activity set) until the animation is over.
								if (removing && nextAnim != 0)
									animatingAway = Android.Views.Animations.AnimationUtils.LoadTransitionDuration(host, nextAnim);
							}
							container.RemoveView(View);
						}
						container = null;
						View = null;
						break;
					case Created:
						if (animatingAway > 0)
						{
							new Handler(Looper.MainLooper).PostDelayed(() => manager.MoveToExpectedState(this), animatingAway);
							animatingAway = 0;
							return;
						}
						state = Initializing;
						OnDestroy();
						OnDetach();
						host = null;
						break;
				}
			}
		}

		/// <summary>The fragment's own animation for its view coming or going, if it makes one.</summary>
		internal void StartAnimation(bool enter)
		{
			var animation = OnCreateAnimation(0, enter, nextAnim);
			if (animation != null && View != null)
				View.StartAnimation(animation);
		}

		public override string ToString() { return GetType().Name + "{" + GetHashCode().ToString("x") + "}"; }
	}

	/// <summary>
	/// Keeps an activity's fragments and runs their transactions. A commit is run on the main
	/// thread after a post (or earlier, when the activity starts), in the order committed.
	/// </summary>
	public class FragmentManager : Java.Lang.Object
	{
		internal readonly FragmentActivity host;
		readonly List<Fragment> added = new List<Fragment>();
		readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
		bool execPosted, executing, needMenuInvalidate;
		internal bool stateSaved, stopped;

		internal FragmentManager(FragmentActivity host) { this.host = host; }

		internal int State { get; private set; }
		internal IList<Fragment> Added { get { return added.ToArray(); } }


		public FragmentTransaction BeginTransaction() { return new FragmentTransaction(this); }

		public bool ExecutePendingTransactions() { return ExecPendingActions(); }

		/// <summary>As on a device, a commit is refused once the activity has stopped or saved its state, or is gone.</summary>
		internal void Enqueue(FragmentTransaction transaction)
		{
			if (stateSaved || stopped)
				throw new Java.Lang.IllegalStateException("Can not perform this action after onSaveInstanceState");
			if (host.IsDestroyed)
				throw new Java.Lang.IllegalStateException("Activity has been destroyed");
			pending.Add(transaction);
			if (execPosted)
				return;
			execPosted = true;
			new Handler(Looper.MainLooper).Post(() => ExecPendingActions());
		}

		internal bool ExecPendingActions()
		{
			execPosted = false;
			if (executing)
				throw new Java.Lang.IllegalStateException("FragmentManager is already executing transactions");
			bool didSomething = false;
			executing = true;
			try
			{
				while (pending.Count > 0)
				{
					var transaction = pending[0];
					pending.RemoveAt(0);
					Execute(transaction);
					didSomething = true;
				}
			}
			finally
			{
				executing = false;
			}
			return didSomething;
		}

		void Execute(FragmentTransaction transaction)
		{
			foreach (var op in transaction.ops)
			{
				var f = op.Fragment;
				switch (op.Command)
				{
					case FragmentTransaction.OpAdd:
						f.nextAnim = op.EnterAnim;
						if (added.Contains(f))
							throw new Java.Lang.IllegalStateException("Fragment already added: " + f);
						f.manager = this;
						added.Add(f);
						f.added = true;
						f.removing = false;
						if (f.View == null)
							f.hiddenChanged = false;
						if (f.hasOptionsMenu)
							needMenuInvalidate = true;
						break;
					case FragmentTransaction.OpRemove:
						f.nextAnim = op.ExitAnim;
						if (added.Remove(f))
						{
							if (f.hasOptionsMenu)
								needMenuInvalidate = true;
							f.added = false;
							f.removing = true;
						}
						MoveToExpectedState(f);
						break;
					case FragmentTransaction.OpHide:
						f.nextAnim = op.ExitAnim;
						if (!f.hidden)
						{
							f.hidden = true;
							f.hiddenChanged = !f.hiddenChanged;
						}
						MoveToExpectedState(f);
						break;
					case FragmentTransaction.OpShow:
						f.nextAnim = op.EnterAnim;
						if (f.hidden)
						{
							f.hidden = false;
							f.hiddenChanged = !f.hiddenChanged;
						}
						MoveToExpectedState(f);
						break;
				}
			}
			MoveAll();
		}

		/// <summary>The activity's state changed: every fragment follows it.</summary>
		internal void DispatchState(int state)
		{
			State = state;
			MoveAll();
		}

		void MoveAll()
		{
			foreach (var f in added.ToArray())
				MoveToExpectedState(f);
			if (needMenuInvalidate && State == Fragment.Resumed)
			{
				needMenuInvalidate = false;
				host.InvalidateOptionsMenu();
			}
		}

		internal void MoveToExpectedState(Fragment f)
		{
			// fragments not added here (a show or hide of another's) stay where they are
			f.MoveToState(f.added ? State : f.removing ? Fragment.Initializing : f.state);
			if (f.View != null && f.newlyAdded && f.container != null)
			{
				f.newlyAdded = false;
				f.StartAnimation(true);
			}
			if (f.hiddenChanged)
			{
				if (f.View != null)
				{
					f.StartAnimation(!f.hidden);
					f.View.Visibility = f.hidden ? ViewStates.Gone : ViewStates.Visible;
				}
				if (f.added && f.hasOptionsMenu)
					needMenuInvalidate = true;
				f.hiddenChanged = false;
				f.OnHiddenChanged(f.hidden);
			}
			if (f.removing && f.state == Fragment.Initializing)
			{
				f.removing = false;
				f.hidden = false;
				f.containerId = 0;
				f.manager = null;
			}
		}
	}

	/// <summary>A list of operations on fragments, run together when committed.</summary>
	public class FragmentTransaction : Java.Lang.Object
	{
		internal const int OpAdd = 1;
		internal const int OpRemove = 3;
		internal const int OpHide = 4;
		internal const int OpShow = 5;

		internal struct Op
		{
			public int Command;
			public Fragment Fragment;
			public int EnterAnim;
			public int ExitAnim;
		}

		readonly FragmentManager manager;
		internal readonly List<Op> ops = new List<Op>();
		int enterAnim, exitAnim;
		bool committed;

		internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

		/// <summary>Puts the fragment in the view with the id (its view is made once the activity is created).</summary>
		public FragmentTransaction Add(int containerViewId, Fragment fragment)
		{
			if (fragment.containerId != 0 && fragment.containerId != containerViewId)
				throw new Java.Lang.IllegalStateException("Can't change container ID of fragment " + fragment + ": was " + fragment.containerId + " now " + containerViewId);
			fragment.containerId = containerViewId;
			return AddOp(OpAdd, fragment);
		}

		public FragmentTransaction Remove(Fragment fragment) { return AddOp(OpRemove, fragment); }
		public FragmentTransaction Hide(Fragment fragment) { return AddOp(OpHide, fragment); }
		public FragmentTransaction Show(Fragment fragment) { return AddOp(OpShow, fragment); }

		/// <summary>The animations for the operations added after this call: enter for added and shown fragments, exit for removed and hidden ones.</summary>
		public FragmentTransaction SetCustomAnimations(int enter, int exit)
		{
			enterAnim = enter;
			exitAnim = exit;
			return this;
		}

		/// <summary>Schedules the transaction on the main thread; returns -1 (it is not on the back stack).</summary>
		public int Commit()
		{
			if (committed)
				throw new Java.Lang.IllegalStateException("commit already called");
			committed = true;
			manager.Enqueue(this);
			return -1;
		}

		FragmentTransaction AddOp(int command, Fragment fragment)
		{
			ops.Add(new Op { Command = command, Fragment = fragment, EnterAnim = enterAnim, ExitAnim = exitAnim });
			return this;
		}
	}

	public static class NotificationCompat
	{
		/// <summary>Collects the notification's parts; Build makes the platform notification.</summary>
		public class Builder : Java.Lang.Object
		{
			readonly Android.App.Notification notification = new Android.App.Notification();

			public Builder(Context context) { }

			public Builder SetSmallIcon(int icon) { return this; }
			public Builder SetContentTitle(string title) { notification.ContentTitle = title; return this; }
			public Builder SetContentText(string text) { notification.ContentText = text; return this; }
			public Builder SetTicker(string tickerText) { notification.TickerText = tickerText; return this; }
			public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
			public Builder SetChannelId(string channelId) { notification.ChannelId = channelId; return this; }
			public Builder SetContentInfo(string info) { return this; }
			public Builder SetSubText(string text) { notification.SubText = text; return this; }
			public Builder SetContentIntent(Android.App.PendingIntent intent) { notification.ContentIntent = intent; return this; }

			public Android.App.Notification Build()
			{
				return new Android.App.Notification
				{
					ChannelId = notification.ChannelId,
					ContentTitle = notification.ContentTitle,
					ContentText = notification.ContentText,
					TickerText = notification.TickerText,
					SubText = notification.SubText,
					AutoCancel = notification.AutoCancel,
					ContentIntent = notification.ContentIntent,
				};
			}
		}
	}

	/// <summary>Posts through the platform's notification manager.</summary>
	public sealed class NotificationManagerCompat : Java.Lang.Object
	{
		readonly Context context;

		NotificationManagerCompat(Context context) { this.context = context; }

		public static NotificationManagerCompat From(Context context) { return new NotificationManagerCompat(context); }

		public void Notify(int id, Android.App.Notification notification) { Android.App.NotificationManager.FromContext(context).Notify(id, notification); }
	}
}
