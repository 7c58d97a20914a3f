// Stand-in for the Java core types of Xamarin.Android (Java.Lang, Java.Lang.Reflect, Java.Interop) the project calls.
using System;
using Android.Runtime;

namespace Java.Lang
{
	/// <summary>Base of every bound type; here it only carries a handle and the dispose pattern.</summary>
	public class Object : IJavaObject, IDisposable
	{
		static long nextHandle;

		public Object() { Handle = new IntPtr(System.Threading.Interlocked.Increment(ref nextHandle)); }
		public Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }

		public IntPtr Handle { get; private set; }

		public void Dispose()
		{
			Dispose(true);
			Handle = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) { }

		public static explicit operator int(Object value) { return ((Integer)value).IntValue(); }
	}

	public class Number : Object
	{
		/// <summary>
		/// Gives 0 unless overridden, where Java's Number.IntValue is abstract.
		/// </summary>
		public virtual int IntValue() { return 0; }
	}

	public sealed class Integer : Number
	{
		readonly int value;
		public Integer(int value) { this.value = value; }
		public override int IntValue() { return value; }
		public override string ToString() { return value.ToString(); }
	}

	public interface ICharSequence : IJavaObject
	{
	}

	public sealed class String : Object, ICharSequence
	{
		readonly string value;
		public String(string value) { this.value = value ?? ""; }
		public override string ToString() { return value; }
	}

	public class Throwable : System.Exception
	{
		public Throwable() { }
		public Throwable(string message) : base(message) { }

		/// <summary>Writes the exception to standard error, as the Java runtime does.</summary>
		public void PrintStackTrace() { Console.Error.WriteLine(this); }
	}

	public class Exception : Throwable
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
	}

	public class RuntimeException : Exception
	{
		public RuntimeException() { }
		public RuntimeException(string message) : base(message) { }
	}

	public class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException(string message) : base(message) { }
	}

	public class IllegalStateException : RuntimeException
	{
		public IllegalStateException(string message) : base(message) { }
	}

	public class IndexOutOfBoundsException : RuntimeException
	{
		public IndexOutOfBoundsException(string message) : base(message) { }
	}

	public class SecurityException : RuntimeException
	{
		public SecurityException() { }
	}

	public class NoSuchFieldException : Exception
	{
		public NoSuchFieldException(string message) : base(message) { }
	}

	/// <summary>A class looked up by its Java name, i.e. a type carrying [Register] with that name.</summary>
	public sealed class Class : Object
	{
		readonly Type type;
		Class(Type type) { this.type = type; }

		public static Class ForName(string className)
		{
			// Searches only the loaded .NET assemblies for a type registered under the JNI name,
			// not the Java VM, so a Java class without such a type throws ClassNotFoundException.
			string jniName = className.Replace('.', '/');
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = assembly.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
				foreach (var type in types)
				{
					var register = type == null ? null : (RegisterAttribute)Attribute.GetCustomAttribute(type, typeof(RegisterAttribute), false);
					if (register != null && register.Name == jniName)
						return new Class(type);
				}
			}
			throw new ClassNotFoundException(className);
		}

		public Reflect.Field GetField(string name)
		{
			var field = type.GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance);
			if (field == null)
				throw new NoSuchFieldException(name);
			return new Reflect.Field(field);
		}
	}

	public class ClassNotFoundException : Exception
	{
		public ClassNotFoundException(string message) : base(message) { }
	}
}

namespace Java.Lang.Reflect
{
	public sealed class Field : Java.Lang.Object
	{
		readonly System.Reflection.FieldInfo field;
		internal Field(System.Reflection.FieldInfo field) { this.field = field; }
		public Java.Lang.Object Get(Java.Lang.Object obj)
		{
			object value = field.GetValue(field.IsStatic ? null : obj);
			// Only int values are boxed; any other value that is not a Java object, such as a bool
			// or string field, gives null where Java returns the boxed value.
			return value is int ? new Java.Lang.Integer((int)value) : value as Java.Lang.Object;
		}
	}
}

namespace Java.Interop
{
	/// <summary>Marks a method as callable from Java; nothing calls it here.</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute() { }
		public ExportAttribute(string name) { Name = name; }
		public string Name { get; set; }
	}
}
