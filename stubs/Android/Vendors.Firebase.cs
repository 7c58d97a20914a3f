// Stand-in for Firebase Cloud Messaging (Firebase.Iid, Firebase.Messaging): the instance id hands out a token of its own making, kept in the app's files, and nothing is ever sent; a push arrives only when the host builds a RemoteMessage and gives it to the app's service.
using System;
using System.Collections.Generic;
using System.IO;

namespace Firebase.Iid
{
	/// <summary>This install's instance id: its token kept in the app's files (made at the first start on them), as Firebase keeps it in the app's data.</summary>
	public class FirebaseInstanceId : Java.Lang.Object
	{
		static readonly FirebaseInstanceId instance = new FirebaseInstanceId();
		readonly object sync = new object();
		string token;

		FirebaseInstanceId() { }

		public static FirebaseInstanceId Instance { get { return instance; } }

		static string TokenFile { get { return Path.Combine(Android.App.AndroidHost.FilesDirectory, "firebase-instance-id"); } }

		/// <summary>This install's token; a new one, made on first use, after DeleteInstanceId.</summary>
		public string Token
		{
			get
			{
				lock (sync)
				{
					if (token == null && File.Exists(TokenFile))
						token = File.ReadAllText(TokenFile);
					if (string.IsNullOrEmpty(token))
					{
						token = Guid.NewGuid().ToString("N") + ":" + Guid.NewGuid().ToString("N");
						File.WriteAllText(TokenFile, token);
					}
					return token;
				}
			}
		}

		public void DeleteInstanceId()
		{
			lock (sync)
			{
				token = null;
				File.WriteAllText(TokenFile, "");
			}
		}

		/// <summary>HOST HOOK (not Firebase API): at the app's start, makes the install's token when it has none yet (its first start); true when it did.</summary>
		public bool MakeTokenAtFirstStart()
		{
			lock (sync)
			{
				if (File.Exists(TokenFile))
					return false;
			}
			return Token != null;
		}
	}

	/// <summary>Told when the token is new; the host calls OnTokenRefresh on the app's service.</summary>
	public class FirebaseInstanceIdService : Android.App.Service
	{
		public virtual void OnTokenRefresh() { }
	}
}

namespace Firebase.Messaging
{
	/// <summary>Gets the pushes; the host calls OnMessageReceived on the app's service.</summary>
	public class FirebaseMessagingService : Android.App.Service
	{
		public virtual void OnMessageReceived(RemoteMessage message) { }
	}

	public class RemoteMessage : Java.Lang.Object
	{
		readonly Notification notification;

		/// <summary>HOST HOOK (not Firebase API): a push from the sender with its data and, when notificationBody is not null, a notification part.</summary>
		public RemoteMessage(string from, IDictionary<string, string> data, string notificationBody)
		{
			From = from;
			Data = new Dictionary<string, string>(data ?? new Dictionary<string, string>());
			if (notificationBody != null)
				notification = new Notification(notificationBody);
		}

		public string From { get; private set; }
		public IDictionary<string, string> Data { get; private set; }

		public Notification GetNotification() { return notification; }

		public class Notification : Java.Lang.Object
		{
			internal Notification(string body) { Body = body; }

			public string Body { get; private set; }
		}
	}
}
