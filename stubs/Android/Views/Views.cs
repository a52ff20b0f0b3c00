// Stand-in for the smaller Android.Views types (Mono.Android): gravity and window flags, motion events, the view-tree observer, outline providers, the window and its decor view.
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        Left = 3,
        Right = 5,
        Top = 48,
        Bottom = 80,
        CenterHorizontal = 1,
        CenterVertical = 16,
        Center = 17,
        FillHorizontal = 7,
        FillVertical = 112,
        Fill = 119,
        Start = 8388611,
        End = 8388613,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128,
        Fullscreen = 1024,
        ForceNotFullscreen = 2048,
        LayoutNoLimits = 512,
        TranslucentStatus = 67108864,
        TranslucentNavigation = 134217728,
        DrawsSystemBarBackgrounds = -2147483648,
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4 }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float x, y;

        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// downTime, eventTime and metaState are dropped here, while Android's MotionEvent keeps
        /// them as DownTime, EventTime and MetaState.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
            => new MotionEvent(action, x, y);

        public MotionEventActions Action { get; }
        public float RawX => x;
        public float GetX() => x;
        public float GetY() => y;
    }

    /// <summary>Global-layout listeners; the stand-in's layout pass (scheduled by RequestLayout or tree changes) calls them once per pass.</summary>
    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> listeners = new List<IOnGlobalLayoutListener>();
        private readonly View view;

        internal ViewTreeObserver(View view) { this.view = view; }

        /// <summary>
        /// Adding a handler here, or a listener through AddOnGlobalLayoutListener, requests a
        /// layout, whereas on Android adding one does not itself cause a layout pass.
        /// </summary>
        public event EventHandler GlobalLayout
        {
            add { globalLayout += value; view.RequestLayout(); }
            remove { globalLayout -= value; }
        }

        private EventHandler globalLayout;

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            listeners.Add(listener);
            view.RequestLayout();
        }

        internal void DispatchOnGlobalLayout()
        {
            foreach (var listener in listeners.ToArray()) listener.OnGlobalLayout();
            globalLayout?.Invoke(view, EventArgs.Empty);
        }

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }
    }

    public class ViewOutlineProvider : Java.Lang.Object
    {
        public static ViewOutlineProvider Background { get; } = new ViewOutlineProvider();
        public static ViewOutlineProvider Bounds { get; } = new ViewOutlineProvider();

        /// <summary>
        /// Does nothing here, for Background and Bounds alike, whereas on Android Background takes
        /// the outline from the view's background and Bounds uses the view's rectangle.
        /// </summary>
        public virtual void GetOutline(View view, Outline outline) { }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() : base(null) { }

        /// <summary>
        /// themeResId is ignored here, while Android's ContextThemeWrapper applies that theme.
        /// </summary>
        public ContextThemeWrapper(Context @base, int themeResId) : base(@base) { }
    }

    /// <summary>An activity's window; its DecorView (a FrameLayout) holds the content view and every shown dialog, and is what a host prints.</summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            Context = context;
            DecorView = new DecorViewLayout(context) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) };
            DecorView.DispatchAttachedToWindow();
        }

        public Context Context { get; }

        public View DecorView { get; }

        internal FrameLayout Decor => (FrameLayout)DecorView;

        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public Color StatusBarColor { get; private set; }

        public void SetStatusBarColor(Color color) => StatusBarColor = color;

        public View CurrentFocus => (Context as App.Activity)?.CurrentFocus;

        private sealed class DecorViewLayout : FrameLayout
        {
            public DecorViewLayout(Context context) : base(context) { }
        }
    }

    /// <summary>Inflates the few layouts the app has, from the XML in the app's Resources/layout folder (see LayoutXml).</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        protected LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
            => LayoutXml.Inflate(Context, resource, root, attachToRoot);
    }
}
