// Stand-in for Microsoft.AppCenter.Crashes: reported errors are only recorded.
using System;
using System.Collections.Generic;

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
