#pragma warning disable 1591

namespace Welnodex.V16.Mobile.Droid
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Layout
		{
			// aapt resource value: 0x7f020000
			public const int FormsToolbar = 2130837504;

			// aapt resource value: 0x7f020001
			public const int Tabbar = 2130837505;
		}
	}
}
