// Stand-in for Java.IO: File (a path), file descriptors and output streams over .NET streams, and the IO exceptions.
namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string pathname) { AbsolutePath = System.IO.Path.GetFullPath(pathname); }
		public File(string parent, string child) : this(System.IO.Path.Combine(parent ?? "", child)) { }

		public string AbsolutePath { get; private set; }

		public bool Exists() { return System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath); }
	}

	/// <summary>An open file, held as the .NET stream behind it.</summary>
	public sealed class FileDescriptor : Java.Lang.Object
	{
		internal FileDescriptor(System.IO.Stream stream) { Stream = stream; }
		internal System.IO.Stream Stream { get; private set; }
	}

	public abstract class OutputStream : Java.Lang.Object
	{
		public abstract void Write(int oneByte);
		public virtual void Write(byte[] buffer, int offset, int count)
		{
			for (int i = 0; i < count; i++)
				Write(buffer[offset + i]);
		}
		public virtual void Flush() { }
		public virtual void Close() { }
	}

	/// <summary>Writes to an open descriptor; IO errors come out as IOException.</summary>
	public class FileOutputStream : OutputStream
	{
		readonly System.IO.Stream stream;

		public FileOutputStream(FileDescriptor fdObj) { stream = fdObj.Stream; }

		public override void Write(int oneByte) { Write(new[] { (byte)oneByte }, 0, 1); }

		public override void Write(byte[] buffer, int offset, int count)
		{
			try { stream.Write(buffer, offset, count); }
			catch (System.Exception e) when (e is System.IO.IOException || e is System.NotSupportedException || e is System.ObjectDisposedException) { throw new IOException(e.Message); }
		}

		public override void Flush() { stream.Flush(); }
		public override void Close() { stream.Dispose(); }
	}

	public class IOException : Java.Lang.Exception
	{
		public IOException() { }
		public IOException(string message) : base(message) { }
	}

	public class FileNotFoundException : IOException
	{
		public FileNotFoundException() { }
		public FileNotFoundException(string message) : base(message) { }
	}
}
