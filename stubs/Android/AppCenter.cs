// Stand-in for Microsoft App Center (Microsoft.AppCenter, .Analytics, .Crashes): starting, events and reported errors are only recorded, nothing is sent.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
	public static class AppCenter
	{
		static readonly List<Type> startedServices = new List<Type>();

		public static bool Configured { get; private set; }

		public static void Start(string appSecret, params Type[] services)
		{
			lock (startedServices)
			{
				Configured = true;
				foreach (var service in services)
					if (!startedServices.Contains(service))
						startedServices.Add(service);
			}
		}

		// host side (not App Center API)
		public static IList<Type> StartedServices
		{
			get { lock (startedServices) return startedServices.ToArray(); }
		}
	}
}

namespace Microsoft.AppCenter.Analytics
{
	public static class Analytics
	{
		static readonly List<KeyValuePair<string, IDictionary<string, string>>> trackedEvents = new List<KeyValuePair<string, IDictionary<string, string>>>();

		public static void TrackEvent(string name, IDictionary<string, string> properties = null)
		{
			lock (trackedEvents)
				trackedEvents.Add(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
		}

		// host side (not App Center API): the events with their properties, in order
		public static IList<KeyValuePair<string, IDictionary<string, string>>> TrackedEvents
		{
			get { lock (trackedEvents) return trackedEvents.ToArray(); }
		}
	}
}

namespace Microsoft.AppCenter.Crashes
{
	public static class Crashes
	{
		static readonly List<Exception> trackedErrors = new List<Exception>();

		public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
		{
			lock (trackedErrors)
				trackedErrors.Add(exception);
		}

		// host side (not App Center API)
		public static IList<Exception> TrackedErrors
		{
			get { lock (trackedErrors) return trackedErrors.ToArray(); }
		}
	}
}
