#pragma warning disable 1591
// The resource ids of this renderer library (its drawable in Resources/drawable).
namespace ValneTia.XamarinFormsUI.Droid2019
{
	public partial class Resource
	{
		public partial class Drawable
		{
			// aapt resource value: 0x7f080100
			public const int textbox = 2131230976;
		}
	}
}
#pragma warning restore 1591
