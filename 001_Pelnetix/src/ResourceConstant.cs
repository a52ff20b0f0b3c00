namespace _Microsoft.Android.Resource.Designer
{
    /// <summary>
    /// The app's resource ids, as the Android build generates them from Resources/.
    /// </summary>
    public partial class ResourceConstant
    {
        public partial class Drawable
        {
            public const int prefs_rounded_3_bg = 0x7f020000;
            public const int prefs_rounded_solid_bg = 0x7f020001;
        }

        public partial class Id
        {
            public const int progressBar = 0x7f030000;
        }

        public partial class Layout
        {
            public const int background_ring = 0x7f040000;
        }

        public partial class Mipmap
        {
            public const int ic_launcher_round = 0x7f050000;
        }
    }
}
