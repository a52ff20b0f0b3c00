// Stand-in for Android.OS (Mono.Android): Bundle keeps values by key; Build reports a recent Android; external storage is mounted.
namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }

        public Bundle(Bundle other) { PutAll(other); }

        public ICollection<string> KeySet() => values.Keys.ToList();
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public bool IsEmpty => values.Count == 0;
        public int Size() => values.Count;
        public void Remove(string key) => values.Remove(key);
        public void Clear() => values.Clear();
        public void PutAll(Bundle other) { if (other != null) foreach (var pair in other.values) values[pair.Key] = pair.Value; }

        internal void Put(string key, object value) => values[key] = value;
        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;

        public void PutString(string key, string value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public void PutLong(string key, long value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutFloat(string key, float value) => values[key] = value;
        public void PutDouble(string key, double value) => values[key] = value;

        public string GetString(string key) => Get(key) as string;
        public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;
        public int GetInt(string key, int defaultValue = 0) => Get(key) is int v ? v : defaultValue;
        public long GetLong(string key, long defaultValue = 0) => Get(key) is long v ? v : defaultValue;
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key) is bool v ? v : defaultValue;
        public float GetFloat(string key, float defaultValue = 0) => Get(key) is float v ? v : defaultValue;
        public double GetDouble(string key, double defaultValue = 0) => Get(key) is double v ? v : defaultValue;
    }

    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static string Manufacturer => "Pelnetix";
        public static string Model => "Stand-in";
        public static string Brand => "Pelnetix";
        public static string Device => "standin";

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
