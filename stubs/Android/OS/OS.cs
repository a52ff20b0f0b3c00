// Stand-in for Android.OS (Mono.Android): Bundle keeps values by key; Build reports a recent Android; external storage is mounted.
namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }

        internal void Put(string key, object value) => values[key] = value;
        /// <summary>
        /// Get gives null for a value stored with PutString, because a C# string is not a
        /// Java.Lang.Object; Android's get returns the stored string.
        /// </summary>
        public Java.Lang.Object Get(string key) => values.TryGetValue(key, out var v) ? v as Java.Lang.Object : null;

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
    }

    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
            public static string Release => "14";
        }
    }

    public static class Environment
    {
        public const string MediaMounted = "mounted";

        public static string ExternalStorageState => MediaMounted;
    }

    public interface IBinder { }

    public interface IParcelable { }

    public sealed class Parcel : Java.Lang.Object { }
}
