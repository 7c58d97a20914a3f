// Stand-in for the platform's own resources (Android.Resource) and permission names (Android.Manifest): the numbers and names the project uses, as Android has them.
namespace Android
{
	public sealed class Resource
	{
		public sealed class Attribute
		{
			public const int ActionBarSize = 16843499;
			public const int EditTextStyle = 16842862;
			public const int SelectableItemBackground = 16843534;
			public const int SubtitleTextAppearance = 16843823;
			public const int TitleTextAppearance = 16843822;
			public const int ToolbarStyle = 16843946;
			public const int WebViewStyle = 16842885;
		}

		public sealed class Id
		{
			public const int Content = 16908290;
			public const int Home = 16908332;
		}

		public sealed class Integer
		{
			public const int ConfigMediumAnimTime = 17694721;
		}
	}

	public sealed class Manifest
	{
		public sealed class Permission
		{
			public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
		}
	}
}
