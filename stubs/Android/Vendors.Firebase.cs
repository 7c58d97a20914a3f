// Stand-in for Firebase Cloud Messaging (Firebase.Iid, Firebase.Messaging): the instance id hands out a token of its own making and nothing is ever sent; a push arrives only when the host builds a RemoteMessage and gives it to the app's service.
using System;
using System.Collections.Generic;

namespace Firebase.Iid
{
	public class FirebaseInstanceId : Java.Lang.Object
	{
		static readonly FirebaseInstanceId instance = new FirebaseInstanceId();
		readonly object sync = new object();
		string token;

		FirebaseInstanceId() { }

		public static FirebaseInstanceId Instance { get { return instance; } }

		/// <summary>This app install's token, made on first use; a new one after DeleteInstanceId.</summary>
		public string Token
		{
			get
			{
				lock (sync)
				{
					if (token == null)
						token = Guid.NewGuid().ToString("N") + ":" + Guid.NewGuid().ToString("N");
					return token;
				}
			}
		}

		public void DeleteInstanceId()
		{
			lock (sync)
				token = null;
		}
	}

	/// <summary>Told when the token changes; the host calls OnTokenRefresh on the app's service.</summary>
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
