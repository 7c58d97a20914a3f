// Stand-in for Android.Net.Uri: a URI string parsed leniently into scheme, authority and path, as android.net.Uri does.
namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		readonly string uriString;

		Uri(string uriString)
		{
			this.uriString = uriString;
			int colon = uriString.IndexOf(':');
			int stop = uriString.IndexOfAny(new[] { '/', '?', '#' });
			if (colon > 0 && (stop < 0 || colon < stop))
				Scheme = uriString.Substring(0, colon);
			string rest = Scheme == null ? uriString : uriString.Substring(colon + 1);
			if (Scheme != null && !rest.StartsWith("/"))
				return;
			int end = rest.IndexOfAny(new[] { '?', '#' });
			if (end >= 0)
				rest = rest.Substring(0, end);
			if (rest.StartsWith("//"))
			{
				int slash = rest.IndexOf('/', 2);
				Authority = slash < 0 ? rest.Substring(2) : rest.Substring(2, slash - 2);
				rest = slash < 0 ? "" : rest.Substring(slash);
			}
			Path = System.Uri.UnescapeDataString(rest);
		}

		public static Uri Parse(string uriString) { return new Uri(uriString); }

		public string Scheme { get; private set; }
		public string Authority { get; private set; }
		public string Host { get { return Authority == null ? null : Authority.Substring(Authority.IndexOf('@') + 1).Split(':')[0]; } }
		/// <summary>The decoded path; null for an opaque URI such as tel:123.</summary>
		public string Path { get; private set; }

		public string LastPathSegment
		{
			get
			{
				if (string.IsNullOrEmpty(Path))
					return null;
				// The decoded path is split here, so an encoded slash (%2F) also divides segments;
				// android.net.Uri splits the encoded path first, then decodes each segment.
				var segments = Path.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
				return segments.Length == 0 ? null : segments[segments.Length - 1];
			}
		}

		public override string ToString() { return uriString; }
	}
}
