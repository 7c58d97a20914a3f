// Stand-in for the platform's own resources (Android.Resource): the attribute and id numbers the project names, as Android numbers them.
namespace Android
{
	public sealed class Resource
	{
		public sealed class Attribute
		{
			public const int ActionBarSize = 16843499;
			public const int EditTextStyle = 16842862;
			public const int SelectableItemBackground = 16843534;
			public const int WebViewStyle = 16842885;
		}

		public sealed class Id
		{
			public const int Content = 16908290;
		}
	}
}
