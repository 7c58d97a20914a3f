// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res: contexts, intents, the package manager and resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string InputMethodService = "input_method";
		public const string LocationService = "location";
		public const string TelephonyService = "phone";
		public const string WindowService = "window";

		protected Context() { }
		protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public virtual Context ApplicationContext { get { return AndroidHost.Application; } }
		public virtual Resources Resources { get { return Resources.System; } }
		public virtual Resources.Theme Theme { get { return Resources.System.AppTheme; } }
		public virtual PackageManager PackageManager { get { return PackageManager.Instance; } }
		public virtual ContentResolver ContentResolver { get { return ContentResolver.Instance; } }
		public virtual string PackageName { get { return AndroidHost.PackageName; } }
		public virtual Java.IO.File FilesDir { get { return new Java.IO.File(AndroidHost.FilesDirectory); } }

		/// <summary>The system services the project asks for; null for any other name, as on a device without it.</summary>
		public virtual Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case InputMethodService: return Android.Views.InputMethods.InputMethodManager.Instance;
				case LocationService: return Android.Locations.LocationManager.Instance;
				case TelephonyService: return Android.Telephony.TelephonyManager.Instance;
				case WindowService: return Android.Views.WindowManager.Instance;
			}
			return null;
		}

		public virtual void StartActivity(Intent intent) { AndroidHost.StartActivity(intent); }
		public void StartActivity(Type type) { StartActivity(new Intent(this, type)); }
	}

	public class ContextWrapper : Context
	{
		Context baseContext;

		public ContextWrapper(Context context) { baseContext = context; }
		protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		internal void AttachBaseContext(Context context) { baseContext = context; }
	}

	[Flags]
	public enum ActivityFlags
	{
		NewTask = 0x10000000,
	}

	public class ActivityNotFoundException : Java.Lang.RuntimeException
	{
		public ActivityNotFoundException() { }
		public ActivityNotFoundException(string message) : base(message) { }
	}

	public sealed class ComponentName : Java.Lang.Object
	{
		public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
		public ComponentName(Context pkg, Type cls) { PackageName = AndroidHost.PackageName; ClassName = cls.FullName; Type = cls; }
		public string PackageName { get; private set; }
		public string ClassName { get; private set; }
		internal Type Type { get; private set; }
		public string FlattenToShortString() { return PackageName + "/" + ClassName; }
	}

	/// <summary>What to do, on what, for whom: an activity of this app (by type) or another app (by action, data or component).</summary>
	public class Intent : Java.Lang.Object
	{
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionView = "android.intent.action.VIEW";

		Bundle extras;

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }

		public string Action { get; private set; }
		public Android.Net.Uri Data { get; private set; }
		ActivityFlags flags;
		public ComponentName Component { get; private set; }
		public Bundle Extras
		{
			get
			{
				if (extras == null)
					return null;
				var copy = new Bundle();
				copy.PutAll(extras);
				return copy;
			}
		}

		public Intent SetFlags(ActivityFlags flags) { this.flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { this.flags |= flags; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetComponent(ComponentName component) { Component = component; return this; }
		public Intent SetClassName(string packageName, string className) { Component = new ComponentName(packageName, className); return this; }

		public Intent PutExtra(string name, float value) { return Put(name, value); }
		public Intent PutExtra(string name, string value) { return Put(name, value); }

		public Intent PutExtras(Bundle bundle)
		{
			if (extras == null)
				extras = new Bundle();
			extras.PutAll(bundle);
			return this;
		}

		Intent Put(string name, object value)
		{
			if (extras == null)
				extras = new Bundle();
			extras[name] = value;
			return this;
		}

		/// <summary>The activity type when the intent names one of this app's activities.</summary>
		internal Type ActivityType { get { return Component == null ? null : Component.Type; } }

		public override string ToString()
		{
			var text = new System.Text.StringBuilder("Intent {");
			if (Action != null) text.Append(" act=").Append(Action);
			if (Data != null) text.Append(" dat=").Append(Data);
			if (Component != null) text.Append(" cmp=").Append(Component.FlattenToShortString());
			if (extras != null) text.Append(" (has extras)");
			return text.Append(" }").ToString();
		}
	}

	public sealed class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; private set; }
	}

	public enum DialogButtonType
	{
		Positive = -1,
		Negative = -2,
		Neutral = -3,
	}

	public sealed class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum PackageInfoFlags
	{
		Activities = 1,
		MatchDefaultOnly = 0x10000,
	}

	public sealed class ResolveInfo : Java.Lang.Object
	{
	}

	public sealed class PackageInfo : Java.Lang.Object
	{
		/// <summary>The version of the app's assembly (the one holding its Application class, else the entry assembly).</summary>
		public string VersionName
		{
			get
			{
				var type = AndroidHost.Application.GetType();
				var assembly = type == typeof(Application) ? Assembly.GetEntryAssembly() ?? type.Assembly : type.Assembly;
				return assembly.GetName().Version.ToString();
			}
		}
	}

	/// <summary>
	/// Knows no other app by package; any intent with one of the platform's common actions
	/// resolves to "another app", whose start the host records.
	/// </summary>
	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		static readonly HashSet<string> handledActions = new HashSet<string>
		{
			Intent.ActionView, Intent.ActionDial, "android.intent.action.SENDTO", "android.intent.action.SEND",
			"android.intent.action.SEND_MULTIPLE", "android.intent.action.CALL", "android.intent.action.EDIT",
			"android.intent.action.INSERT", "android.media.action.IMAGE_CAPTURE", "android.intent.action.GET_CONTENT",
		};

		public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
		{
			var result = new List<ResolveInfo>();
			if (intent.ActivityType != null || (intent.Component == null && handledActions.Contains(intent.Action)))
				result.Add(new ResolveInfo());
			return result;
		}

		public Intent GetLaunchIntentForPackage(string packageName) { return null; }

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			if (packageName != AndroidHost.PackageName)
				throw new NameNotFoundException(packageName);
			return new PackageInfo();
		}

		public class NameNotFoundException : Java.Lang.Exception
		{
			public NameNotFoundException(string message) : base(message) { }
		}
	}
}

namespace Android.Content.Res
{
	public enum Orientation
	{
		Undefined = 0,
		Portrait = 1,
		Landscape = 2,
	}

	[Flags]
	public enum ScreenLayout
	{
		SizeNormal = 2,
		SizeLarge = 3,
		SizeMask = 15,
	}

	[Flags]
	public enum UiMode
	{
		NightNo = 16,
		NightYes = 32,
		NightMask = 48,
	}

	/// <summary>
	/// The app's resource files: an id is named by a field of a nested Resource class (Layout,
	/// Color, ...) of some assembly, whose file is embedded in that assembly (e.g. "layout/x.xml").
	/// </summary>
	static class ResourceFiles
	{
		internal static System.Xml.Linq.XElement Load(int id, string kind, Func<string, string> fileName, out Type resourceClass, out string name)
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.IsDynamic)
					continue;
				foreach (var kindClass in Types(assembly).Where(t => t.Name == kind && t.DeclaringType != null && t.DeclaringType.Name == "Resource"))
				{
					var field = kindClass.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id);
					if (field == null)
						continue;
					using (var stream = assembly.GetManifestResourceStream(fileName(field.Name)))
					{
						if (stream == null)
							continue;
						resourceClass = kindClass.DeclaringType;
						name = field.Name;
						return System.Xml.Linq.XDocument.Load(stream).Root;
					}
				}
			}
			throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
		}

		internal static IEnumerable<Type> Types(Assembly assembly)
		{
			try { return assembly.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
		}

		/// <summary>A colour of values/colors.xml: #RGB, #ARGB, #RRGGBB or #AARRGGBB.</summary>
		internal static int Color(int id)
		{
			Type resourceClass;
			string name;
			var root = Load(id, "Color", n => "values/colors.xml", out resourceClass, out name);
			var element = root.Elements("color").FirstOrDefault(e => (string)e.Attribute("name") == name);
			if (element == null)
				throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			string hex = element.Value.Trim().TrimStart('#');
			if (hex.Length <= 4)
				hex = string.Concat(hex.Select(c => new string(c, 2)));
			if (hex.Length == 6)
				hex = "FF" + hex;
			return unchecked((int)Convert.ToUInt32(hex, 16));
		}
	}

	/// <summary>The device: a phone held upright, light theme.</summary>
	public sealed class Configuration : Java.Lang.Object
	{
		public Orientation Orientation { get; set; } = Orientation.Portrait;
		public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal;
		public UiMode UiMode { get; set; } = UiMode.NightNo;
	}

	public sealed class Resources : Java.Lang.Object
	{
		public class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException(string message) : base(message) { }
		}

		internal static readonly Resources System = new Resources();

		internal readonly Theme AppTheme;

		Resources()
		{
			AppTheme = new Theme(this);
			DisplayMetrics = new Android.Util.DisplayMetrics();
			Configuration = new Configuration();
		}

		public Android.Util.DisplayMetrics DisplayMetrics { get; private set; }
		public Configuration Configuration { get; private set; }

		/// <summary>Platform resources are not looked up by name here: 0, as for an unknown name.</summary>
		public int GetIdentifier(string name, string defType, string defPackage) { return 0; }

		public sealed class Theme : Java.Lang.Object
		{
			const int ItemBackgroundDrawable = 17301602;

			readonly Resources resources;
			internal Theme(Resources resources) { this.resources = resources; }

			/// <summary>The theme attributes the project reads: the action bar size (56 dp) and the item background.</summary>
			public bool ResolveAttribute(int resid, Android.Util.TypedValue outValue, bool resolveRefs)
			{
				if (resid == Android.Resource.Attribute.ActionBarSize)
				{
					outValue.Data = Android.Util.TypedValue.DipData(56);
					return true;
				}
				if (resid == Android.Resource.Attribute.SelectableItemBackground)
				{
					outValue.ResourceId = ItemBackgroundDrawable;
					return true;
				}
				return false;
			}

			public Android.Graphics.Drawables.Drawable GetDrawable(int id) { return new Android.Graphics.Drawables.Drawable(); }
		}
	}
}
