/*
 * Android implementations of the Bootstrapper services: screen metrics from the application's
 * display, settings in shared preferences, and the app name and version from its assembly. Each
 * service is created once as a static property. DroidHostInfo reads and writes its device
 * identifier through SettingsStore, so that store must be usable before the identifier is first
 * asked for.
 */
using System.Reflection;
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.Util;

namespace WelbeBex.Xplat
{
    public static partial class Bootstrapper
    {
        public static IHostInfo HostInfo { get; } = new DroidHostInfo();

        public static ISettingsStore SettingsStore { get; } = new SharedPreferencesSettingsStore();

        public static IAppInfo AppInfo { get; } = new DroidAppInfo();

        /// <summary>
        /// The display of the running application's context.
        /// </summary>
        class DroidHostInfo : IHostInfo
        {
            /// <summary>
            /// Falls back to DisplayMetrics.Default when no application context is available yet.
            /// </summary>
            static DisplayMetrics Metrics => Application.Context?.Resources.DisplayMetrics ?? DisplayMetrics.Default;

            public int ScreenWidthPixels => Metrics.WidthPixels;
            public int ScreenHeightPixels => Metrics.HeightPixels;
            public float ScreenDensity => Metrics.Density;
            /// <summary>
            /// Points are pixels divided by density: 1080 pixels at density 2.625 give about 411.4
            /// points.
            /// </summary>
            public float ScreenWidthPoints => Metrics.WidthPixels / Metrics.Density;
            public float ScreenHeightPoints => Metrics.HeightPixels / Metrics.Density;

            /// <summary>
            /// Made once per installation and kept in the settings.
            /// </summary>
            public string DeviceIdentifier
            {
                get
                {
                    var identifier = SettingsStore.GetString(nameof(DeviceIdentifier));
                    // The first read stores a new GUID, so later reads and later runs return that
                    // same value until the setting is removed.
                    if (identifier == null)
                    {
                        identifier = Guid.NewGuid().ToString();
                        SettingsStore.SetString(nameof(DeviceIdentifier), identifier);
                    }
                    return identifier;
                }
            }
        }

        /// <summary>
        /// The application's default shared preferences; string arrays are kept as JSON.
        /// </summary>
        class SharedPreferencesSettingsStore : ISettingsStore
        {
            /// <summary>
            /// Looked up again on every access rather than cached; it needs Application.Context to
            /// be set by then.
            /// </summary>
            static ISharedPreferences Preferences => Application.Context.GetSharedPreferences(Application.Context.PackageName + "_preferences", FileCreationMode.Private);

            public string GetString(string key, string defaultValue = null) => Preferences.GetString(key, defaultValue);

            public void SetString(string key, string value) => Preferences.Edit().PutString(key, value).Apply();

            public bool? GetBool(string key, bool defaultValue) => Preferences.GetBoolean(key, defaultValue);

            public void SetBool(string key, bool value) => Preferences.Edit().PutBoolean(key, value).Apply();

            public string[] GetStringArray(string key, string[] defaultValue = null)
            {
                var json = Preferences.GetString(key, null);
                // Arrays are stored as one JSON string; a missing key gives defaultValue, and a
                // stored JSON null deserializes to null.
                return json == null ? defaultValue : JsonSerializer.Deserialize<string[]>(json);
            }

            public void SetStringArray(string key, string[] value, bool commitNow = false)
            {
                var editor = Preferences.Edit().PutString(key, JsonSerializer.Serialize(value));
                // Commit writes synchronously before returning, while Apply queues the write in
                // the background; commitNow chooses between them.
                if (commitNow)
                {
                    editor.Commit();
                }
                else
                {
                    editor.Apply();
                }
            }

            public void Remove(string key) => Preferences.Edit().Remove(key).Apply();
        }

        /// <summary>
        /// Name and version of the assembly holding the running application.
        /// </summary>
        class DroidAppInfo : IAppInfo
        {
            static Assembly AppAssembly => Application.Context?.GetType().Assembly ?? Assembly.GetEntryAssembly();

            public string DisplayName => AppAssembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? AppAssembly.GetName().Name;

            public string DisplayVersion() => AppAssembly.GetName().Version?.ToString(3);
        }
    }
}
