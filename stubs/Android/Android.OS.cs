// Stand-in for Android.OS: the main looper (one thread with a message queue), Handler, Bundle and Build.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	/// <summary>
	/// A thread running a queue of callbacks in order of due time. The main looper's thread is
	/// started on first use and carries a SynchronizationContext that posts to the queue, so an
	/// await begun on it resumes on it.
	/// </summary>
	public sealed class Looper : Java.Lang.Object
	{
		class Message
		{
			public long Due;
			public Action Callback;
		}

		static readonly object startLock = new object();
		static Looper mainLooper;
		[ThreadStatic] static Looper current;

		readonly List<Message> queue = new List<Message>();
		readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		long skipped;
		bool running;
		Thread thread;

		public static Looper MainLooper
		{
			get
			{
				lock (startLock)
				{
					if (mainLooper == null)
					{
						mainLooper = new Looper();
						mainLooper.thread = new Thread(mainLooper.Loop) { IsBackground = true, Name = "main" };
						mainLooper.thread.Start();
					}
					return mainLooper;
				}
			}
		}

		public static Looper MyLooper() { return current; }

		internal bool IsCurrentThread { get { return Thread.CurrentThread == thread; } }

		/// <summary>Milliseconds since the looper started, plus any time skipped by the host.</summary>
		internal long Now { get { return clock.ElapsedMilliseconds + Interlocked.Read(ref skipped); } }

		internal void Enqueue(Action callback, long delayMillis)
		{
			lock (queue)
			{
				var message = new Message { Due = Now + Math.Max(0, delayMillis), Callback = callback };
				int i = queue.Count;
				while (i > 0 && queue[i - 1].Due > message.Due)
					i--;
				queue.Insert(i, message);
				Monitor.PulseAll(queue);
			}
		}

		/// <summary>Milliseconds until the next message is due (0 if one is due or running), or -1 when the queue is empty.</summary>
		internal long NextDueIn()
		{
			lock (queue)
			{
				if (running)
					return 0;
				if (queue.Count == 0)
					return -1;
				return Math.Max(0, queue[0].Due - Now);
			}
		}

		/// <summary>Moves the clock on, so delayed messages fall due at once.</summary>
		internal void Skip(long millis)
		{
			lock (queue)
			{
				Interlocked.Add(ref skipped, millis);
				Monitor.PulseAll(queue);
			}
		}

		void Loop()
		{
			current = this;
			SynchronizationContext.SetSynchronizationContext(new MainSynchronizationContext(this));
			while (true)
			{
				Message message;
				lock (queue)
				{
					while (queue.Count == 0 || queue[0].Due > Now)
					{
						running = false;
						long wait = queue.Count == 0 ? Timeout.Infinite : Math.Max(1, queue[0].Due - Now);
						Monitor.Wait(queue, (int)Math.Min(wait, int.MaxValue));
					}
					message = queue[0];
					queue.RemoveAt(0);
					running = true;
				}
				try
				{
					message.Callback();
				}
				catch (Exception e)
				{
					Android.App.AndroidHost.ReportError(e);
				}
			}
		}

		sealed class MainSynchronizationContext : SynchronizationContext
		{
			readonly Looper looper;
			public MainSynchronizationContext(Looper looper) { this.looper = looper; }
			public override void Post(SendOrPostCallback d, object state) { looper.Enqueue(() => d(state), 0); }
			public override void Send(SendOrPostCallback d, object state) { Android.App.AndroidHost.RunOnMainThread(() => d(state)); }
			public override SynchronizationContext CreateCopy() { return this; }
		}
	}

	public interface IBinder : Android.Runtime.IJavaObject
	{
	}

	public class Handler : Java.Lang.Object
	{
		readonly Looper looper;

		public Handler(Looper looper) { this.looper = looper; }

		public bool Post(Action action)
		{
			looper.Enqueue(action, 0);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			looper.Enqueue(action, delayMillis);
			return true;
		}
	}

	/// <summary>A map of named values handed to an activity with its intent.</summary>
	public sealed class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public Bundle() { }

		T Get<T>(string key, T defaultValue)
		{
			object value;
			return values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
		}

		public bool ContainsKey(string key) { return values.ContainsKey(key); }
		public void PutString(string key, string value) { values[key] = value; }
		public string GetString(string key) { return Get<string>(key, null); }
		public void PutStringArray(string key, string[] value) { values[key] = value; }
		public string[] GetStringArray(string key) { return Get<string[]>(key, null); }
		public void PutShort(string key, short value) { values[key] = value; }
		public short GetShort(string key) { return Get<short>(key, 0); }
		public void PutInt(string key, int value) { values[key] = value; }
		public int GetInt(string key) { return Get<int>(key, 0); }

		internal void PutAll(Bundle other)
		{
			foreach (var pair in other.values)
				values[pair.Key] = pair.Value;
		}

		internal object this[string key]
		{
			get { object value; return values.TryGetValue(key, out value) ? value : null; }
			set { values[key] = value; }
		}
	}

	public enum BuildVersionCodes
	{
		NMr1 = 25,
		O = 26,
		P = 28,
	}

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>The stand-in behaves as Android 9.</summary>
			public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.P; } }
		}
	}

	public interface IParcelable : Android.Runtime.IJavaObject
	{
	}

	/// <summary>Set by whoever may cancel the operation; the stand-in's own callers never do.</summary>
	public sealed class CancellationSignal : Java.Lang.Object
	{
		public bool IsCanceled { get; private set; }
	}

	[Flags]
	public enum ParcelFileMode
	{
		ReadOnly = 0x10000000,
		WriteOnly = 0x20000000,
		Create = 0x8000000,
		Truncate = 0x4000000,
	}

	/// <summary>An open file: the stream stays readable after the path is deleted, as a descriptor does.</summary>
	public sealed class ParcelFileDescriptor : Java.Lang.Object
	{
		ParcelFileDescriptor(System.IO.FileStream stream) { FileDescriptor = new Java.IO.FileDescriptor(stream); }

		public Java.IO.FileDescriptor FileDescriptor { get; private set; }

		public static ParcelFileDescriptor Open(Java.IO.File file, ParcelFileMode mode)
		{
			var share = System.IO.FileShare.ReadWrite | System.IO.FileShare.Delete;
			System.IO.FileStream stream;
			if ((mode & ParcelFileMode.WriteOnly) == 0)
				stream = new System.IO.FileStream(file.AbsolutePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, share);
			else
				stream = new System.IO.FileStream(file.AbsolutePath, (mode & ParcelFileMode.Truncate) != 0 ? System.IO.FileMode.Create : (mode & ParcelFileMode.Create) != 0 ? System.IO.FileMode.OpenOrCreate : System.IO.FileMode.Open, System.IO.FileAccess.Write, share);
			return new ParcelFileDescriptor(stream);
		}

		public void Close() { FileDescriptor.Stream.Dispose(); }
	}
}
