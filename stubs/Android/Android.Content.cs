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
		public const string LayoutInflaterService = "layout_inflater";
		public const string LocationService = "location";
		public const string NotificationService = "notification";
		public const string PrintService = "print";
		public const string ShortcutService = "shortcut";
		public const string TelephonyService = "phone";
		public const string WindowService = "window";

		protected Context() { }
		protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public virtual Context ApplicationContext { get { return AndroidHost.Application; } }
		/// <summary>
		/// Every context shares the one Resources.System here; on Android a context's resources
		/// include the app's own, while Resources.System holds only the platform's.
		/// </summary>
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
				case LayoutInflaterService: return Android.Views.LayoutInflater.From(this);
				case LocationService: return Android.Locations.LocationManager.Instance;
				case NotificationService: return NotificationManager.Instance;
				case PrintService: return Android.Print.PrintManager.Instance;
				case ShortcutService: return ShortcutManager.Instance;
				case TelephonyService: return Android.Telephony.TelephonyManager.Instance;
				case WindowService: return Android.Views.WindowManager.Instance;
			}
			return null;
		}

		/// <summary>
		/// Starts through the host with no check of the flags; Android throws
		/// AndroidRuntimeException when a context that is not an activity starts one without
		/// ActivityFlags.NewTask.
		/// </summary>
		public virtual void StartActivity(Intent intent) { AndroidHost.StartActivity(intent); }

		/// <summary>The colour from the app's values/colors.xml.</summary>
		public int GetColor(int id) { return ResourceFiles.Color(id); }

		public Android.Content.Res.TypedArray ObtainStyledAttributes(int[] attrs) { return Theme.ObtainStyledAttributes(attrs); }
		public Android.Content.Res.TypedArray ObtainStyledAttributes(int resid, int[] attrs) { return Theme.ObtainStyledAttributes(resid, attrs); }

		/// <summary>Every permission is granted on the stand-in.</summary>
		public virtual Permission CheckSelfPermission(string permission) { return Permission.Granted; }
	}

	public class ContextWrapper : Context
	{
		/// <summary>
		/// Stored but read by no member, so every call on a wrapper runs Context's own defaults
		/// here; Android's ContextWrapper forwards each call to this base context.
		/// </summary>
		Context baseContext;

		public ContextWrapper(Context context) { baseContext = context; }
		protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		/// <summary>
		/// Replaces any earlier base silently; Android's attachBaseContext throws
		/// IllegalStateException when a base is already set.
		/// </summary>
		internal void AttachBaseContext(Context context) { baseContext = context; }
	}

	public interface IComponentCallbacks : Android.Runtime.IJavaObject
	{
		void OnConfigurationChanged(Configuration newConfig);
		void OnLowMemory();
	}

	public interface IComponentCallbacks2 : IComponentCallbacks
	{
		void OnTrimMemory(TrimMemory level);
	}

	public enum TrimMemory
	{
	}

	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 0x1,
		ReorderToFront = 0x20000,
		ClearTop = 0x4000000,
		NewTask = 0x10000000,
		SingleTop = 0x20000000,
	}

	public class ActivityNotFoundException : Java.Lang.RuntimeException
	{
		public ActivityNotFoundException() { }
		public ActivityNotFoundException(string message) : base(message) { }
	}

	public sealed class ComponentName : Java.Lang.Object
	{
		public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
		/// <summary>
		/// The context argument is ignored and ClassName is the .NET full type name, where Android
		/// holds the Java class name of the generated activity.
		/// </summary>
		public ComponentName(Context pkg, Type cls) { PackageName = AndroidHost.PackageName; ClassName = cls.FullName; Type = cls; }
		public string PackageName { get; private set; }
		public string ClassName { get; private set; }
		internal Type Type { get; private set; }
		public string FlattenToShortString() { return PackageName + "/" + ClassName; }
	}

	/// <summary>What to do, on what, for whom: an activity of this app (by type) or another app (by action, data or component).</summary>
	public class Intent : Java.Lang.Object
	{
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionView = "android.intent.action.VIEW";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		Bundle extras;
		readonly List<string> categories = new List<string>();

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }

		public string Action { get; private set; }
		public Android.Net.Uri Data { get; private set; }
		public string DataString { get { return Data == null ? null : Data.ToString(); } }
		public string Type { get; private set; }
		public ActivityFlags Flags { get; private set; }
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

		/// <summary>An intent that lets the user pick the app for the target one.</summary>
		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.Put(ExtraIntent, target);
			if (title != null)
				chooser.Put(ExtraTitle, title);
			return chooser;
		}

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent AddCategory(string category) { if (!categories.Contains(category)) categories.Add(category); return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
		public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
		public Intent SetType(string type) { Type = type; Data = null; return this; }
		public Intent SetComponent(ComponentName component) { Component = component; return this; }
		public Intent SetClassName(string packageName, string className) { Component = new ComponentName(packageName, className); return this; }

		public Intent PutExtra(string name, int value) { return Put(name, value); }
		public Intent PutExtra(string name, float value) { return Put(name, value); }
		public Intent PutExtra(string name, string value) { return Put(name, value); }
		public Intent PutExtra(string name, Android.OS.IParcelable value) { return Put(name, value); }

		public Intent PutExtras(Bundle bundle)
		{
			if (extras == null)
				extras = new Bundle();
			extras.PutAll(bundle);
			return this;
		}

		public bool HasExtra(string name) { return extras != null && extras.ContainsKey(name); }
		public string GetStringExtra(string name) { return Extra(name) as string; }
		public int GetIntExtra(string name, int defaultValue) { object value = Extra(name); return value is int ? (int)value : defaultValue; }
		public Java.Lang.Object GetParcelableExtra(string name) { return Extra(name) as Java.Lang.Object; }

		object Extra(string name) { return extras == null ? null : extras[name]; }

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
			if (categories.Count > 0) text.Append(" cat=[").Append(string.Join(",", categories)).Append("]");
			if (Data != null) text.Append(" dat=").Append(Data);
			if (Type != null) text.Append(" typ=").Append(Type);
			if (Flags != 0) text.Append(" flg=0x").Append(((int)Flags).ToString("x"));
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

	/// <summary>
	/// Reads content by URI: file URIs from the file system, content URIs from the app's own
	/// provider registered (by ContentProviderAttribute) for the URI's authority.
	/// </summary>
	public sealed class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();

		readonly Dictionary<string, ContentProvider> providers = new Dictionary<string, ContentProvider>();

		public System.IO.Stream OpenInputStream(Android.Net.Uri uri)
		{
			// Only file and content schemes are read here; android.resource URIs, which Android
			// also opens, end in FileNotFoundException.
			if (uri.Scheme == "file")
			{
				try { return System.IO.File.OpenRead(uri.Path); }
				catch (System.IO.IOException e) { throw new Java.IO.FileNotFoundException(e.Message); }
			}
			if (uri.Scheme == "content")
			{
				var provider = Provider(uri.Authority);
				var descriptor = provider == null ? null : provider.OpenFile(uri, "r");
				if (descriptor != null)
					return descriptor.FileDescriptor.Stream;
			}
			throw new Java.IO.FileNotFoundException("No content provider: " + uri);
		}

		/// <summary>The provider for the authority, created (and its OnCreate run) on first use; null when none is declared.</summary>
		ContentProvider Provider(string authority)
		{
			lock (providers)
			{
				ContentProvider provider;
				if (providers.TryGetValue(authority ?? "", out provider))
					return provider;
				foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (assembly.IsDynamic)
						continue;
					foreach (var type in Android.Content.Res.ResourceFiles.Types(assembly))
					{
						var declared = typeof(ContentProvider).IsAssignableFrom(type) ? (ContentProviderAttribute)Attribute.GetCustomAttribute(type, typeof(ContentProviderAttribute)) : null;
						if (declared == null || Array.IndexOf(declared.Authorities, authority) < 0)
							continue;
						// Android creates each declared provider when the process starts, before
						// Application.OnCreate; here it is made, and its OnCreate run, on the
						// first URI that names its authority.
						provider = (ContentProvider)Activator.CreateInstance(type, true);
						provider.Context = AndroidHost.Application;
						provider.OnCreate();
						providers[authority] = provider;
						return provider;
					}
				}
				return null;
			}
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ContentProviderAttribute : Attribute
	{
		public ContentProviderAttribute(string[] authorities) { Authorities = authorities; }
		public string[] Authorities { get; private set; }
		public bool Enabled { get; set; }
		public bool Exported { get; set; }
		public bool GrantUriPermissions { get; set; }
	}

	/// <summary>Hands the app's data to other apps by URI; the content resolver calls it.</summary>
	public abstract class ContentProvider : Java.Lang.Object
	{
		protected ContentProvider() { }

		public Context Context { get; internal set; }

		public abstract bool OnCreate();
		public abstract Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);
		public abstract string GetType(Android.Net.Uri uri);
		public abstract Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values);
		public abstract int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs);
		public abstract int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs);

		public virtual ParcelFileDescriptor OpenFile(Android.Net.Uri uri, string mode)
		{
			throw new Java.IO.FileNotFoundException("No files supported by provider at " + uri);
		}
	}

	/// <summary>Named values for a provider's insert or update.</summary>
	public sealed class ContentValues : Java.Lang.Object
	{
	}

	/// <summary>Matches content URIs by authority and path (with * for any text of a segment and # for a number).</summary>
	public class UriMatcher : Java.Lang.Object
	{
		public const int NoMatch = -1;

		readonly int code;
		/// <summary>
		/// Patterns are only recorded: this stub has no Match, so neither this list nor the root
		/// code is ever read, unlike Android's UriMatcher.Match.
		/// </summary>
		readonly List<KeyValuePair<string[], int>> patterns = new List<KeyValuePair<string[], int>>();

		public UriMatcher(int code) { this.code = code; }

		public void AddURI(string authority, string path, int code)
		{
			var segments = new List<string> { authority };
			if (path != null)
				segments.AddRange(path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
			patterns.Add(new KeyValuePair<string[], int>(segments.ToArray(), code));
		}

	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400,
	}

	public enum LaunchMode
	{
		SingleTop = 1,
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		SensorLandscape = 6,
	}

	public enum Permission
	{
		Granted = 0,
	}

	/// <summary>A launcher shortcut: its id, labels, icon and the intent it starts.</summary>
	public sealed class ShortcutInfo : Java.Lang.Object
	{
		ShortcutInfo() { }

		public string Id { get; private set; }
		public string ShortLabel { get; private set; }
		public string LongLabel { get; private set; }
		public Intent Intent { get; private set; }
		public Android.Graphics.Drawables.Icon Icon { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly ShortcutInfo info = new ShortcutInfo();

			public Builder(Context context, string id) { info.Id = id; }

			public Builder SetShortLabel(string shortLabel) { info.ShortLabel = shortLabel; return this; }
			public Builder SetLongLabel(string longLabel) { info.LongLabel = longLabel; return this; }
			public Builder SetIcon(Android.Graphics.Drawables.Icon icon) { info.Icon = icon; return this; }
			public Builder SetIntent(Intent intent) { info.Intent = intent; return this; }

			public ShortcutInfo Build()
			{
				if (info.ShortLabel == null || info.Intent == null)
					throw new Java.Lang.IllegalArgumentException("Shortcut must have a short label and an intent");
				return info;
			}
		}
	}

	/// <summary>Keeps the app's dynamic launcher shortcuts.</summary>
	public sealed class ShortcutManager : Java.Lang.Object
	{
		internal static readonly ShortcutManager Instance = new ShortcutManager();

		IList<ShortcutInfo> dynamicShortcuts = new List<ShortcutInfo>();

		public IList<ShortcutInfo> DynamicShortcuts { get { lock (this) return new List<ShortcutInfo>(dynamicShortcuts); } }

		public bool SetDynamicShortcuts(IList<ShortcutInfo> shortcutInfoList)
		{
			lock (this)
				dynamicShortcuts = new List<ShortcutInfo>(shortcutInfoList);
			// Always true, with no limit on the count; Android returns false when rate-limited and
			// throws IllegalArgumentException past the per-activity maximum.
			return true;
		}
	}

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
				// Android takes versionName from the manifest; here it is the assembly version,
				// e.g. 1.0.0.0.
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
			Intent.ActionChooser,
		};

		public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
		{
			var result = new List<ResolveInfo>();
			if (intent.ActivityType != null || (intent.Component == null && handledActions.Contains(intent.Action)))
				result.Add(new ResolveInfo());
			return result;
		}

		/// <summary>
		/// Always null, even for this app's own package, which Android answers with the intent of
		/// its launcher activity.
		/// </summary>
		public Intent GetLaunchIntentForPackage(string packageName) { return null; }

		public PackageInfo GetPackageInfo(string packageName, int flags) { return GetPackageInfo(packageName, (PackageInfoFlags)flags); }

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

		/// <summary>A string of values/strings.xml.</summary>
		internal static string String(int id)
		{
			Type resourceClass;
			string name;
			var root = Load(id, "String", n => "values/strings.xml", out resourceClass, out name);
			var element = root.Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == name);
			if (element == null)
				throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
			return element.Value;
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

		public static readonly Resources System = new Resources();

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

		/// <summary>The platform's animation durations (config_shortAnimTime, ...) in milliseconds.</summary>
		public int GetInteger(int id)
		{
			switch (id)
			{
				// Only the medium duration is known; the short and long ones and the app's own
				// integer resources, which Android resolves, throw NotFoundException here.
				case Android.Resource.Integer.ConfigMediumAnimTime: return 400;
			}
			throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
		}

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
				// Every other attribute gives false here, even ones the platform theme defines.
				return false;
			}

			/// <summary>
			/// Any id gives a new empty Drawable; Android throws Resources.NotFoundException for an
			/// id it cannot find.
			/// </summary>
			public Android.Graphics.Drawables.Drawable GetDrawable(int id) { return new Android.Graphics.Drawables.Drawable(); }

			/// <summary>The theme's values of the attributes; the stand-in's theme has no styles, so a style id finds nothing.</summary>
			public TypedArray ObtainStyledAttributes(int[] attrs) { return ObtainStyledAttributes(0, attrs); }

			public TypedArray ObtainStyledAttributes(int resid, int[] attrs)
			{
				var values = new Android.Util.TypedValue[attrs.Length];
				for (int i = 0; i < attrs.Length; i++)
				{
					var value = new Android.Util.TypedValue();
					if (resid == 0 && ResolveAttribute(attrs[i], value, true))
						values[i] = value;
				}
				return new TypedArray(resources, values);
			}
		}
	}

	/// <summary>Attribute values looked up in a theme; an index without a value gives the default.</summary>
	public sealed class TypedArray : Java.Lang.Object
	{
		readonly Resources resources;
		readonly Android.Util.TypedValue[] values;

		internal TypedArray(Resources resources, Android.Util.TypedValue[] values) { this.resources = resources; this.values = values; }


		public int GetDimensionPixelSize(int index, int defValue)
		{
			var value = values[index];
			return value == null || value.ResourceId != 0 ? defValue : Android.Util.TypedValue.ComplexToDimensionPixelSize(value.Data, resources.DisplayMetrics);
		}

		public int GetResourceId(int index, int defValue)
		{
			var value = values[index];
			return value == null || value.ResourceId == 0 ? defValue : value.ResourceId;
		}

		/// <summary>
		/// Does nothing, so the array still reads afterwards; a recycled TypedArray on Android
		/// throws RuntimeException on further calls.
		/// </summary>
		public void Recycle() { }
	}
}
