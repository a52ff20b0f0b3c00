// Stand-in for Android.Resource (Mono.Android): the platform resource ids the code names, with Android's values.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int StateFocused = 16842908;
            public const int StatePressed = 16842919;
            public const int StateSelected = 16842913;
        }

        public sealed class Animation
        {
            public const int LinearInterpolator = 17432587;
        }
    }
}
