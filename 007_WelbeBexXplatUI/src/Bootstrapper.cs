namespace WelbeBex.Xplat
{
    /// <summary>
    /// The platform services of the running app.
    /// </summary>
    public static partial class Bootstrapper
    {
        /// <summary>
        /// Where [Dependency] properties are resolved from (see XViewController.BindDependencies);
        /// the app sets it once it has built its services.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; set; }
    }

    public interface IHostInfo
    {
        int ScreenWidthPixels { get; }
        int ScreenHeightPixels { get; }
        float ScreenDensity { get; }
        float ScreenWidthPoints { get; }
        float ScreenHeightPoints { get; }
        string DeviceIdentifier { get; }
    }

    /// <summary>
    /// Key/value settings that outlive the app.
    /// </summary>
    public interface ISettingsStore
    {
        string GetString(string key, string defaultValue = null);
        void SetString(string key, string value);
        bool? GetBool(string key, bool defaultValue);
        void SetBool(string key, bool value);
        string[] GetStringArray(string key, string[] defaultValue = null);
        /// <summary>
        /// With commitNow the value is written before this returns.
        /// </summary>
        void SetStringArray(string key, string[] value, bool commitNow = false);
        void Remove(string key);
    }

    public interface IAppInfo
    {
        string DisplayName { get; }
        string DisplayVersion();
    }
}
