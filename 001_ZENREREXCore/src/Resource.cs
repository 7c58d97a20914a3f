namespace ZENREREX.Core
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		public partial class Styleable
		{
			private Styleable ()
			{
			}
		}
	}
}
