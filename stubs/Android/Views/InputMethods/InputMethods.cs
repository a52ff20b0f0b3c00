// Stand-in for Android.Views.InputMethods (Mono.Android): the soft keyboard is only a shown/hidden flag.
using Android.OS;

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    public class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }

        /// <summary>Whether the keyboard was last asked to show.</summary>
        public bool IsKeyboardShown { get; private set; }

        public void ShowSoftInputFromInputMethod(IBinder token, ShowFlags flags) => IsKeyboardShown = true;

        /// <summary>
        /// Ignores the view and flags and always returns true; Android's can return false.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags) => IsKeyboardShown = true;

        public void HideSoftInputFromInputMethod(IBinder token, HideSoftInputFlags flags) => IsKeyboardShown = false;

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            var wasShown = IsKeyboardShown;
            IsKeyboardShown = false;
            return wasShown;
        }
    }
}
