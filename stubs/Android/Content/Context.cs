// Stand-in for Android.Content.Context and ContextWrapper (Mono.Android): assets from the app's Assets folder, preferences in files, system services.
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";

        protected Context() { }

        protected Context(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual AssetManager Assets => AssetManager.Shared;

        public virtual Resources Resources => Resources.Shared;

        public virtual string PackageName => "com.pelnetix.app";

        public virtual Java.IO.File CacheDir => HostPaths.Folder(HostPaths.DataFolder, "cache");

        public virtual Java.IO.File ExternalCacheDir => HostPaths.Folder(HostPaths.DataFolder, "external-cache");

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public virtual Java.Lang.Object GetSystemService(string name) => SystemServices.Get(this, name);

        public virtual void StartActivity(Intent intent) => App.Activity.RecordStartedIntent(this, intent);

        public Drawable GetDrawable(int id) => Resources.GetDrawable(id, null);

        public string GetString(int resId) => Resources.GetString(resId);
    }

    /// <summary>
    /// Unlike Android's ContextWrapper, which forwards every call to its base context, this one
    /// only stores BaseContext, so Assets, Resources, system services and StartActivity still use
    /// the Context defaults above.
    /// </summary>
    public class ContextWrapper : Context
    {
        public ContextWrapper(Context @base) { BaseContext = @base; }

        protected ContextWrapper(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context BaseContext { get; private set; }

        /// <summary>
        /// A second call replaces the base here, while Android throws IllegalStateException once a
        /// base is already set.
        /// </summary>
        protected void AttachBaseContext(Context @base) => BaseContext = @base;
    }

    public enum FileCreationMode { Private = 0, WorldReadable = 1, WorldWriteable = 2, Append = 32768, MultiProcess = 4 }

    internal static class ContextExtensions
    {
        /// <summary>The activity a context belongs to (through wrappers), else null.</summary>
        internal static App.Activity FindActivity(this Context context)
        {
            while (context != null)
            {
                if (context is App.Activity activity) return activity;
                context = (context as ContextWrapper)?.BaseContext;
            }
            return null;
        }
    }

    internal static class SystemServices
    {
        private static readonly App.NotificationManager notificationManager = new App.NotificationManager();
        private static readonly Views.InputMethods.InputMethodManager inputMethodManager = new Views.InputMethods.InputMethodManager();

        internal static Java.Lang.Object Get(Context context, string name) => name switch
        {
            Context.InputMethodService => inputMethodManager,
            Context.LayoutInflaterService => Views.LayoutInflater.From(context),
            Context.NotificationService => notificationManager,
            _ => null,
        };
    }
}
