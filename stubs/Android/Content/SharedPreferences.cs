// Stand-in for Android.Content.ISharedPreferences (Mono.Android): values kept in one JSON file per name in the host's data folder.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
        ICollection<string> GetStringSet(string key, ICollection<string> defValues);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        void Apply();
        bool Commit();
    }

    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();

        private readonly object gate = new object();
        private readonly string path;
        private readonly Dictionary<string, JsonNode> values = new Dictionary<string, JsonNode>();

        private SharedPreferences(string path)
        {
            this.path = path;
            if (File.Exists(path) && JsonNode.Parse(File.ReadAllText(path)) is JsonObject stored)
            {
                foreach (var pair in stored) values[pair.Key] = pair.Value?.DeepClone();
            }
        }

        internal static SharedPreferences Get(string name)
        {
            var path = Path.Combine(HostPaths.DataFolder, "shared_prefs", name + ".json");
            lock (open)
            {
                if (!open.TryGetValue(path, out var prefs))
                {
                    open[path] = prefs = new SharedPreferences(path);
                }
                return prefs;
            }
        }

        public IDictionary<string, object> All
        {
            // Android gives typed values such as Boolean, Integer and String, but here each value
            // is its JSON text, so a stored string comes back with its quotes.
            get { lock (gate) return values.ToDictionary(p => p.Key, p => (object)p.Value?.ToJsonString()); }
        }

        public bool Contains(string key) { lock (gate) return values.ContainsKey(key); }

        private T Read<T>(string key, T defValue)
        {
            lock (gate)
            {
                if (!values.TryGetValue(key, out var node) || node == null) return defValue;
                // Android throws ClassCastException when a key holds another type. Here the node
                // is converted when System.Text.Json can do it, so an int read by GetFloat gives
                // that float, and only a value it cannot convert throws.
                try { return node.GetValue<T>(); }
                catch (Exception) { return node.Deserialize<T>(); }
            }
        }

        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public float GetFloat(string key, float defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public long GetLong(string key, long defValue) => Read(key, defValue);
        public string GetString(string key, string defValue) => Read(key, defValue);

        public ICollection<string> GetStringSet(string key, ICollection<string> defValues)
        {
            lock (gate)
            {
                // A key that holds anything but an array gives defValues here, where Android
                // throws ClassCastException, and each read builds a new list.
                return values.TryGetValue(key, out var node) && node is JsonArray array
                    ? array.Select(n => n?.GetValue<string>()).ToList()
                    : defValues;
            }
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private void Write(List<(string Key, JsonNode Value, bool Remove)> changes, bool clear)
        {
            lock (gate)
            {
                if (clear) values.Clear();
                foreach (var (key, value, remove) in changes)
                {
                    if (remove) values.Remove(key);
                    else values[key] = value;
                }
                var json = new JsonObject();
                foreach (var pair in values) json[pair.Key] = pair.Value?.DeepClone();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, json.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences owner;
            private readonly List<(string, JsonNode, bool)> changes = new List<(string, JsonNode, bool)>();
            private bool clear;

            public Editor(SharedPreferences owner) { this.owner = owner; }

            private ISharedPreferencesEditor Put(string key, JsonNode value)
            {
                changes.Add((key, value, value == null));
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, JsonValue.Create(value));
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, JsonValue.Create(value));
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, JsonValue.Create(value));
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, JsonValue.Create(value));
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value == null ? null : JsonValue.Create(value));
            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values)
                => Put(key, values == null ? null : new JsonArray(values.Select(v => (JsonNode)JsonValue.Create(v)).ToArray()));
            public ISharedPreferencesEditor Remove(string key) { changes.Add((key, null, true)); return this; }
            public ISharedPreferencesEditor Clear() { clear = true; return this; }

            /// <summary>
            /// Android applies the change in memory at once and writes the file in the background,
            /// but here the file is written before Apply returns.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                owner.Write(changes, clear);
                changes.Clear();
                clear = false;
                // This always returns true, because a failed write throws out of Write instead of
                // giving false as Android does.
                return true;
            }
        }
    }

    /// <summary>Where the stand-in finds the app's files on the host: the Assets and Resources folders, and the data folder it writes.</summary>
    internal static class HostPaths
    {
        internal static string AssetsFolder => Find("PELNETIX_ASSETS", "Assets");

        internal static string ResourcesFolder => Find("PELNETIX_RESOURCES", "Resources");

        internal static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("PELNETIX_DATA");
                if (string.IsNullOrEmpty(folder)) folder = Path.Combine(AppContext.BaseDirectory, "data");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        internal static Java.IO.File Folder(string parent, string name)
        {
            var path = Path.Combine(parent, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>The environment variable's folder, else the folder beside the program, else 001_Pelnetix/NAME found walking up from the current folder.</summary>
        private static string Find(string variable, string name)
        {
            var folder = Environment.GetEnvironmentVariable(variable);
            if (!string.IsNullOrEmpty(folder)) return folder;
            var beside = Path.Combine(AppContext.BaseDirectory, name);
            if (Directory.Exists(beside)) return beside;
            for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, "001_Pelnetix", name);
                if (Directory.Exists(candidate)) return candidate;
            }
            return beside;
        }
    }
}
