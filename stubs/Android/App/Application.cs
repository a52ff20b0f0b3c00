// Stand-in for Android.App.Application, Activity, Dialog and Service (Mono.Android): the host runs their lifecycle; an activity's window DecorView holds its content and every shown dialog.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        private static Context current;

        public Application() : base(null) { current = this; }

        protected Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { current = this; }

        /// <summary>The running application (set when one is made).</summary>
        public static Context Context => current;

        public virtual void OnCreate() { current = this; }
    }

    public class Activity : ContextThemeWrapper
    {
        private static readonly List<Intent> startedIntents = new List<Intent>();
        private Window window;
        private View currentFocus;

        public Activity() { }

        protected Activity(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : this() { }

        /// <summary>Every intent started through any context, oldest first (host- and test-facing). Nothing is launched by the stand-in.</summary>
        public static IReadOnlyList<Intent> StartedIntents { get { lock (startedIntents) return startedIntents.ToList(); } }

        public static void ClearStartedIntents() { lock (startedIntents) startedIntents.Clear(); }

        internal static void RecordStartedIntent(Context from, Intent intent) { lock (startedIntents) startedIntents.Add(intent); }

        public Application Application => App.Application.Context as Application;

        public Intent Intent { get; set; } = new Intent();

        public Window Window => window ??= new Window(this);

        public View CurrentFocus { get => currentFocus; internal set => currentFocus = value; }

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public virtual void SetContentView(View view)
        {
            var decor = Window.Decor;
            var existing = Enumerable.Range(0, decor.ChildCount).Select(decor.GetChildAt).FirstOrDefault(v => v.Tag is ContentTag);
            if (existing != null) decor.RemoveView(existing);
            if (view.Parent is ViewGroup parent) parent.RemoveView(view);
            var content = new FrameLayout(this) { Tag = ContentTag.Instance };
            content.AddView(view, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            decor.AddView(content, 0, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else Looper.MainLooper.Post(action);
        }

        public void RunOnUiThread(Java.Lang.IRunnable action) => RunOnUiThread(action.Run);

        public virtual void Finish()
        {
            IsFinishing = true;
            Finished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Raised when the activity calls Finish (host-facing: the host then pauses and destroys it and shows the one beneath).</summary>
        public static event EventHandler Finished;

        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// Real Android throws SuperNotCalledException when an override of these lifecycle methods
        /// does not call the base; these empty bodies check nothing.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRestart() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        protected virtual void OnNewIntent(Intent intent) { }

        // Host-facing lifecycle: what the system would call.
        public void PerformCreate(Bundle savedInstanceState = null) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformNewIntent(Intent intent) { Intent = intent; OnNewIntent(intent); }
        public void PerformDestroy()
        {
            IsDestroyed = true;
            OnDestroy();
            Window.DecorView.DispatchDetachedFromWindow();
        }

        private sealed class ContentTag : Java.Lang.Object
        {
            public static readonly ContentTag Instance = new ContentTag();
        }
    }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    /// <summary>A dialog: Show() adds its content as an overlay child of the owner activity's DecorView, Dismiss() removes it.</summary>
    public class Dialog : Java.Lang.Object
    {
        private View content;
        private FrameLayout overlay;

        public Dialog(Context context) { Context = context; }

        /// <summary>
        /// The theme id is ignored here, while the real Dialog applies that theme.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context) { }

        public Context Context { get; }

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public void SetCancelable(bool flag) => Cancelable = flag;

        public virtual void SetContentView(View view) => content = view;

        public event EventHandler DismissEvent;

        public virtual void Show()
        {
            if (IsShowing) return;
            // Real Android fails on a non-activity context with WindowManager.BadTokenException;
            // this stub throws InvalidOperationException.
            var activity = Context.FindActivity() ?? throw new InvalidOperationException("A dialog needs an activity context.");
            overlay = new FrameLayout(Context);
            if (content != null)
            {
                if (content.Parent is ViewGroup parent) parent.RemoveView(content);
                overlay.AddView(content, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, GravityFlags.Center));
            }
            activity.Window.Decor.AddView(overlay, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            IsShowing = true;
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            if (overlay?.Parent is ViewGroup parent) parent.RemoveView(overlay);
            overlay?.RemoveAllViews();
            overlay = null;
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The real Hide only hides the dialog, keeping it for a later Show and raising no
        /// DismissEvent; here it fully dismisses.
        /// </summary>
        public void Hide() => Dismiss();
    }

    public class Service : ContextWrapper
    {
        public Service() : base(null) { }

        protected Service(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual void OnCreate() { }

        public virtual void OnDestroy() { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Name { get; set; }
    }
}
