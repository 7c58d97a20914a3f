// Stand-in for Java.Net.URLConnection: the content type guessed from a file name's extension.
namespace Java.Net
{
	public abstract class URLConnection : Java.Lang.Object
	{
		/// <summary>The MIME type of the name's extension, from the platform's table (as Android.Webkit.MimeTypeMap has it); null when unknown.</summary>
		public static string GuessContentTypeFromName(string fname)
		{
			if (fname == null)
				return null;
			int dot = fname.LastIndexOf('.');
			int stop = fname.LastIndexOfAny(new[] { '/', '#', '?' });
			if (dot < 0 || dot < stop)
				return null;
			return Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(fname.Substring(dot + 1).ToLowerInvariant());
		}
	}
}
