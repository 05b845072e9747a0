// Ids of the Android resources that the head's code uses (Resources/), as aapt numbers them.
namespace uCongress.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int notification = 0x7f020000;
        }

        public partial class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }
    }
}
