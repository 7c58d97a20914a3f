namespace ZENREREX.Core
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		public partial class Color
		{
			// aapt resource value: 0x7f050100
			public const int color_zenrerex_blue = 2131034368;

			private Color ()
			{
			}
		}

		public partial class Id
		{
			// aapt resource value: 0x7f080100
			public const int imageView = 2131230976;

			// aapt resource value: 0x7f080101
			public const int textView = 2131230977;

			private Id ()
			{
			}
		}

		public partial class Layout
		{
			// aapt resource value: 0x7f0b0100
			public const int SpinnerItem = 2131427584;

			private Layout ()
			{
			}
		}

		public partial class Style
		{
			// aapt resource value: 0x7f0f0100
			public const int ScrollbarRecyclerView = 2131689728;

			private Style ()
			{
			}
		}

		public partial class Styleable
		{
			private Styleable ()
			{
			}
		}
	}
}
