// Stand-in for Android.Views.View (Mono.Android): keeps what is set on it and gives it back; clicks and touches call the listeners; no drawing.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views.Animations;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        private static int nextGeneratedId = 1;

        private ViewPropertyAnimator animator;
        private ViewTreeObserver viewTreeObserver;
        private IOnTouchListener touchListener;
        private ViewStates visibility = ViewStates.Visible;
        private bool enabled = true;
        private int measuredWidth = -1, measuredHeight = -1;
        private int scrollX, scrollY;

        public View(Context context) { Context = context; }

        protected View(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }

        public const int NoId = -1;

        public virtual int Id { get; set; } = NoId;

        /// <summary>
        /// The first id returned here is 2, because the counter starts at 1 and the incremented
        /// value is returned; Android's generateViewId returns 1 first.
        /// </summary>
        public static int GenerateViewId() => Interlocked.Increment(ref nextGeneratedId);

        public Java.Lang.Object Tag { get; set; }

        public virtual ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility == value) return;
                visibility = value;
                RequestLayout();
            }
        }

        public virtual bool Enabled { get => enabled; set => enabled = value; }
        public virtual bool Clickable { get; set; }
        public virtual bool Focusable { get; set; }
        public virtual bool Selected { get; set; }
        public bool Pressed { get; set; }
        public string ContentDescription { get; set; }

        public float Alpha { get; set; } = 1f;
        public float Elevation { get; set; }
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
        private float z;
        public void SetZ(float value) => z = value;
        public float GetZ() => z;
        public float GetY() => Top + TranslationY;
        public void SetY(float value) => TranslationY = value - Top;

        public bool ClipToOutline { get; set; }
        public ViewOutlineProvider OutlineProvider { get; set; }
        public void SetOutlineAmbientShadowColor(int color) => OutlineAmbientShadowColor = color;
        public void SetOutlineSpotShadowColor(int color) => OutlineSpotShadowColor = color;
        public int OutlineAmbientShadowColor { get; private set; }
        public int OutlineSpotShadowColor { get; private set; }

        public virtual TextAlignment TextAlignment { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        // Background
        public Drawable Background { get; set; }
        public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public virtual void SetBackgroundResource(int resid) => Background = Context?.GetDrawable(resid);

        // Padding
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom;
        }
        public virtual void SetPaddingRelative(int start, int top, int end, int bottom) => SetPadding(start, top, end, bottom);

        // Tree
        public IViewParent Parent { get; internal set; }

        public View RootView
        {
            get
            {
                var v = this;
                while (v.Parent is View p) v = p;
                return v;
            }
        }

        public T FindViewById<T>(int id) where T : View => FindViewTraversal(id) as T;

        public View FindViewById(int id) => FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public T FindViewWithTag<T>(Java.Lang.Object tag) where T : View => FindViewWithTagTraversal(tag) as T;

        internal virtual View FindViewWithTagTraversal(Java.Lang.Object tag) => Equals(Tag, tag) ? this : null;

        public void BringToFront()
        {
            if (Parent is ViewGroup group) group.BringChildToFront(this);
        }

        // Window attachment
        public bool IsAttachedToWindow { get; private set; }

        internal virtual void DispatchAttachedToWindow()
        {
            if (IsAttachedToWindow) return;
            IsAttachedToWindow = true;
            OnAttachedToWindow();
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            if (!IsAttachedToWindow) return;
            IsAttachedToWindow = false;
            OnDetachedFromWindow();
        }

        protected virtual void OnAttachedToWindow() { }

        protected virtual void OnDetachedFromWindow() { }

        /// <summary>
        /// Every attached view gets the same shared token object, whichever window it is in.
        /// </summary>
        public IBinder WindowToken => IsAttachedToWindow ? WindowBinder.Instance : null;

        /// <summary>
        /// The frame is always the whole display; Android leaves out the areas covered by system
        /// bars and the soft keyboard.
        /// </summary>
        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            var metrics = Util.DisplayMetrics.Default;
            outRect.Set(0, 0, metrics.WidthPixels, metrics.HeightPixels);
        }

        // Size: no measuring; fixed sizes come from the layout params, match-parent from the parent, the root fills the display.
        public int Width => ResolveSize(true);

        public int Height => ResolveSize(false);

        /// <summary>
        /// Sizes come from the layout params, not from a measure and layout pass. For example, a
        /// match_parent child of a 300-pixel parent with 10 pixels of padding on each side and a
        /// 5-pixel left margin gets 300 - 20 - 5 = 275. In Android, Width is 0 until the view has
        /// been laid out.
        /// </summary>
        private int ResolveSize(bool horizontal)
        {
            var lp = LayoutParameters;
            var size = lp == null ? (Parent == null ? ViewGroup.LayoutParams.MatchParent : ViewGroup.LayoutParams.WrapContent) : (horizontal ? lp.Width : lp.Height);
            if (size >= 0) return size;
            if (size == ViewGroup.LayoutParams.MatchParent)
            {
                if (Parent is View parent)
                {
                    var margins = lp as ViewGroup.MarginLayoutParams;
                    var inner = horizontal
                        ? parent.Width - parent.PaddingLeft - parent.PaddingRight - (margins?.LeftMargin ?? 0) - (margins?.RightMargin ?? 0)
                        : parent.Height - parent.PaddingTop - parent.PaddingBottom - (margins?.TopMargin ?? 0) - (margins?.BottomMargin ?? 0);
                    return Math.Max(0, inner);
                }
                var metrics = Util.DisplayMetrics.Default;
                return horizontal ? metrics.WidthPixels : metrics.HeightPixels;
            }
            var measured = horizontal ? measuredWidth : measuredHeight;
            return Math.Max(0, measured);
        }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right => Left + Width;
        public int Bottom => Top + Height;

        public int MeasuredWidth => measuredWidth >= 0 ? measuredWidth : Width;
        public int MeasuredHeight => measuredHeight >= 0 ? measuredHeight : Height;

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The default size is 0 where the spec is unspecified; Android uses the suggested
            // minimum size taken from the background and minimum width or height.
            SetMeasuredDimension(GetDefaultSize(0, widthMeasureSpec), GetDefaultSize(0, heightMeasureSpec));
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            this.measuredWidth = measuredWidth;
            this.measuredHeight = measuredHeight;
        }

        public static int GetDefaultSize(int size, int measureSpec)
            => MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);

        /// <summary>
        /// Only Left and Top are stored, and OnSizeChanged is never called, while Android records
        /// all four edges and calls onSizeChanged when the size changes.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != Left || t != Top;
            Left = l;
            Top = t;
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

        protected virtual void OnDraw(Canvas canvas) { }

        public void Invalidate() { }

        /// <summary>Schedules a layout pass of the whole tree: it dispatches the global-layout listeners once, on the main looper, if the tree is then in a window.</summary>
        public virtual void RequestLayout() => RootView.ScheduleLayoutPass();

        private bool layoutPassPending;

        private void ScheduleLayoutPass()
        {
            if (layoutPassPending) return;
            layoutPassPending = true;
            Looper.MainLooper.Post(() =>
            {
                layoutPassPending = false;
                if (Parent == null && IsAttachedToWindow) DispatchGlobalLayout();
            });
        }

        internal virtual void DispatchGlobalLayout() => viewTreeObserver?.DispatchOnGlobalLayout();

        public ViewTreeObserver ViewTreeObserver => viewTreeObserver ??= new ViewTreeObserver(this);

        // Scrolling
        public int ScrollX { get => scrollX; set => ScrollTo(value, scrollY); }
        public int ScrollY { get => scrollY; set => ScrollTo(scrollX, value); }
        public virtual void ScrollTo(int x, int y)
        {
            scrollX = x;
            scrollY = y;
        }

        // Focus
        public bool IsFocused { get; private set; }
        public bool HasFocus => IsFocused;
        /// <summary>
        /// This always returns true and marks the view focused, ignoring Focusable, Enabled and
        /// Visibility; Android returns false for a view that cannot take focus.
        /// </summary>
        public bool RequestFocus()
        {
            if (OwnerActivity is App.Activity activity)
            {
                if (activity.CurrentFocus != null && activity.CurrentFocus != this) activity.CurrentFocus.ClearFocus();
                activity.CurrentFocus = this;
            }
            IsFocused = true;
            return true;
        }
        public void ClearFocus()
        {
            if (OwnerActivity is App.Activity activity && activity.CurrentFocus == this) activity.CurrentFocus = null;
            IsFocused = false;
        }
        private App.Activity OwnerActivity => Context.FindActivity() ?? RootView.Context.FindActivity();

        // Animation
        public ViewPropertyAnimator Animate() => animator ??= new ViewPropertyAnimator(this);

        public Animations.Animation Animation { get; private set; }

        public void StartAnimation(Animations.Animation animation)
        {
            Animation = animation;
            animation?.Begin(this);
        }

        public void ClearAnimation()
        {
            Animation?.Cancel();
            Animation = null;
        }

        // Posting to the main looper
        public bool Post(Action action) { Looper.MainLooper.Post(action); return true; }
        public bool Post(Java.Lang.IRunnable action) { Looper.MainLooper.Post(action.Run); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Looper.MainLooper.Post(action, delayMillis); return true; }
        public bool PostDelayed(Java.Lang.IRunnable action, long delayMillis) { Looper.MainLooper.Post(action.Run, delayMillis); return true; }

        // Clicks and touches
        private EventHandler click;

        /// <summary>Click handlers; adding one makes the view clickable, as Android's listener does.</summary>
        public event EventHandler Click
        {
            add { click += value; Clickable = true; }
            remove { click -= value; }
        }

        public event EventHandler<TouchEventArgs> Touch;

        public void SetOnTouchListener(IOnTouchListener listener) => touchListener = listener;

        public bool HasOnClickListeners => click != null;

        /// <summary>Calls the click listeners as a tap would; true when one ran. Nothing runs while the view is disabled.</summary>
        public virtual bool PerformClick()
        {
            // A disabled view returns false without calling the listeners, while Android's
            // performClick calls the click listener even when the view is disabled.
            if (!Enabled) return false;
            var handled = false;
            if (click != null)
            {
                click(this, EventArgs.Empty);
                handled = true;
            }
            return handled;
        }

        /// <summary>Delivers a touch: the touch listener first, then Touch handlers, then OnTouchEvent (which clicks on Up).</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Enabled && touchListener != null && touchListener.OnTouch(this, e)) return true;
            if (Enabled && Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled) return true;
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            var clickable = Clickable || HasOnClickListeners;
            if (!clickable || !Enabled) return clickable;
            if (e.Action == MotionEventActions.Down) Pressed = true;
            if (e.Action == MotionEventActions.Cancel) Pressed = false;
            if (e.Action == MotionEventActions.Up)
            {
                Pressed = false;
                PerformClick();
            }
            return true;
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public static class MeasureSpec
        {
            private const int ModeShift = 30;
            private const int ModeMask = 0x3 << ModeShift;

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);

            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);

            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
        }

        private sealed class WindowBinder : Java.Lang.Object, IBinder
        {
            public static readonly WindowBinder Instance = new WindowBinder();
        }
    }

    public interface IViewParent
    {
        IViewParent Parent { get; }
        void RequestLayout();
    }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }

    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }
}
