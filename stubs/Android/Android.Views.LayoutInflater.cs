// Stand-in for Android.Views.LayoutInflater: builds views from the app's layout XML, embedded as "layout/<name>.xml" in the assembly whose Resource.Layout names the id.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		static readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
		static int viewTypesAssemblyCount;

		internal LayoutInflater(Context context) { Context = context; }

		public Context Context { get; private set; }

		public static LayoutInflater From(Context context) { return new LayoutInflater(context); }

		public View Inflate(int resource, ViewGroup root) { return Inflate(resource, root, root != null); }

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			Type resourceClass;
			XElement element = Load(resource, out resourceClass);
			if (element.Name.LocalName == "merge")
			{
				// Android throws InflateException with this message; this stub throws
				// InvalidOperationException instead.
				if (root == null || !attachToRoot)
					throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				AddChildren(element, root, resourceClass);
				return root;
			}
			View view = Create(element, resourceClass);
			if (root != null)
			{
				var lp = LayoutParamsFor(element, root);
				if (attachToRoot)
					root.AddView(view, lp);
				else
					view.LayoutParameters = lp;
			}
			return attachToRoot && root != null ? root : view;
		}

		static XElement Load(int resource, out Type resourceClass)
		{
			string name;
			return Android.Content.Res.ResourceFiles.Load(resource, "Layout", n => "layout/" + n + ".xml", out resourceClass, out name);
		}

		View Create(XElement element, Type resourceClass)
		{
			Type type = ViewType(element.Name.LocalName);
			// An unknown tag gives InvalidOperationException here rather than Android's
			// InflateException.
			if (type == null)
				throw new InvalidOperationException("Binary XML: Error inflating class " + element.Name.LocalName);
			// The attribute set passed to the constructor is empty, unlike Android, which hands
			// the view the element's XML attributes; only the id, text, hint, orientation and
			// visibility read below reach the view.
			var attrs = new AttributeSet();
			var ctor = type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) });
			var view = (View)(ctor != null ? ctor.Invoke(new object[] { Context, attrs }) : Activator.CreateInstance(type, Context));
			string id = Attr(element, "id");
			if (id != null && id.Contains("id/"))
			{
				var idField = resourceClass.GetNestedType("Id") == null ? null : resourceClass.GetNestedType("Id").GetField(id.Substring(id.IndexOf('/') + 1));
				if (idField != null)
					view.Id = (int)idField.GetValue(null);
			}
			// A text or hint that names a resource (starting with @) is left unset here, whereas
			// Android resolves the resource and sets its value.
			string text = Attr(element, "text");
			if (text != null && !text.StartsWith("@") && view is Android.Widget.TextView)
				((Android.Widget.TextView)view).Text = text;
			string hint = Attr(element, "hint");
			if (hint != null && !hint.StartsWith("@") && view is Android.Widget.TextView)
				((Android.Widget.TextView)view).Hint = hint;
			if (Attr(element, "orientation") == "vertical" && view is Android.Widget.LinearLayout)
				((Android.Widget.LinearLayout)view).Orientation = Android.Widget.Orientation.Vertical;
			string visibility = Attr(element, "visibility");
			if (visibility == "gone")
				view.Visibility = ViewStates.Gone;
			else if (visibility == "invisible")
				view.Visibility = ViewStates.Invisible;
			if (view is ViewGroup)
				AddChildren(element, (ViewGroup)view, resourceClass);
			return view;
		}

		void AddChildren(XElement element, ViewGroup parent, Type resourceClass)
		{
			foreach (var child in element.Elements())
				parent.AddView(Create(child, resourceClass), LayoutParamsFor(child, parent));
		}

		static ViewGroup.LayoutParams LayoutParamsFor(XElement element, ViewGroup parent)
		{
			return parent.NewLayoutParams(Size(Attr(element, "layout_width")), Size(Attr(element, "layout_height")));
		}

		static string Attr(XElement element, string name)
		{
			var attribute = element.Attribute(android + name);
			return attribute == null ? null : attribute.Value;
		}

		/// <summary>match_parent / fill_parent, wrap_content, or a dimension in dp, sp or px.</summary>
		static int Size(string value)
		{
			if (value == null || value == "wrap_content")
				return ViewGroup.LayoutParams.WrapContent;
			if (value == "match_parent" || value == "fill_parent")
				return ViewGroup.LayoutParams.MatchParent;
			var unit = value.EndsWith("sp") ? Android.Util.ComplexUnitType.Sp : value.EndsWith("px") ? Android.Util.ComplexUnitType.Px : Android.Util.ComplexUnitType.Dip;
			float number = float.Parse(value.TrimEnd('d', 'i', 'p', 's', 'x'), CultureInfo.InvariantCulture);
			return (int)Math.Round(Android.Util.TypedValue.ApplyDimension(unit, number, Android.Content.Res.Resources.System.DisplayMetrics));
		}

		/// <summary>A short name is a platform view (android.widget, android.view, android.webkit); a dotted one a class of any loaded assembly, its package matched without case.</summary>
		static Type ViewType(string name)
		{
			if (!name.Contains("."))
			{
				var own = typeof(View).Assembly;
				return own.GetType("Android.Widget." + name) ?? own.GetType("Android.Views." + name) ?? own.GetType("Android.Webkit." + name);
			}
			lock (viewTypes)
			{
				var assemblies = AppDomain.CurrentDomain.GetAssemblies();
				if (viewTypesAssemblyCount != assemblies.Length)
				{
					viewTypesAssemblyCount = assemblies.Length;
					foreach (var assembly in assemblies.Where(a => !a.IsDynamic))
						foreach (var type in Android.Content.Res.ResourceFiles.Types(assembly).Where(t => typeof(View).IsAssignableFrom(t) && t.FullName != null))
							viewTypes[type.FullName.Replace('+', '$')] = type;
				}
				Type found;
				return viewTypes.TryGetValue(name, out found) ? found : null;
			}
		}

		sealed class AttributeSet : Java.Lang.Object, Android.Util.IAttributeSet
		{
		}
	}
}
