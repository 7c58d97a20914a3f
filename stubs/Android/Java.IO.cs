// Stand-in for Java.IO: File (a path) and IOException.
namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string pathname) { AbsolutePath = System.IO.Path.GetFullPath(pathname); }
		public string AbsolutePath { get; private set; }
	}

	public class IOException : Java.Lang.Exception
	{
		public IOException() { }
		public IOException(string message) : base(message) { }
	}
}
