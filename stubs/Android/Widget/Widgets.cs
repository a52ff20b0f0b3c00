// Stand-in for the other Android.Widget views (Mono.Android): ImageView, ImageButton, ProgressBar, VideoView and MediaController keep what is set on them.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    public class ImageView : View
    {
        private ScaleType scaleType = ScaleType.FitCenter;

        public ImageView(Context context) : base(context) { }

        protected ImageView(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The image shown (a drawable keeps its name; a host prints it).</summary>
        public Drawable Drawable { get; private set; }

        public virtual void SetImageDrawable(Drawable drawable) => Drawable = drawable;

        public void SetScaleType(ScaleType scaleType) => this.scaleType = scaleType;

        public ScaleType GetScaleType() => scaleType;

        public ColorFilter ColorFilter { get; private set; }

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);

        public void SetColorFilter(ColorFilter cf) => ColorFilter = cf;

        public sealed class ScaleType : Java.Lang.Object
        {
            private readonly string name;
            private ScaleType(string name) { this.name = name; }
            public static readonly ScaleType Matrix = new ScaleType("MATRIX");
            public static readonly ScaleType FitXy = new ScaleType("FIT_XY");
            public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
            public static readonly ScaleType Center = new ScaleType("CENTER");
            public static readonly ScaleType CenterCrop = new ScaleType("CENTER_CROP");
            public override string ToString() => name;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; Focusable = true; }

        protected ImageButton(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { Clickable = true; }
    }

    public class ProgressBar : View
    {
        private int progress;

        public ProgressBar(Context context) : base(context) { }

        protected ProgressBar(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Lowering Max leaves a larger Progress in place here, while ProgressBar lowers Progress
        /// to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;

        public int Min { get; set; }

        public int Progress
        {
            get => progress;
            set => progress = System.Math.Clamp(value, Min, Max);
        }

        public bool Indeterminate { get; set; }

        public Drawable ProgressDrawable { get; set; }

        public Android.Content.Res.ColorStateList IndeterminateTintList { get; set; }
    }

    /// <summary>Keeps the video's address and position; Start() marks it playing. Nothing is decoded, so Duration is 0 until a host sets it.</summary>
    public class VideoView : View
    {
        private int position;

        public VideoView(Context context) : base(context) { }

        public Net.Uri VideoUri { get; private set; }

        public MediaController MediaController { get; private set; }

        public bool IsPlaying { get; private set; }

        public int CurrentPosition => position;

        /// <summary>
        /// Settable and 0 until set here, while VideoView's Duration is read-only and gives -1
        /// until the video is prepared.
        /// </summary>
        public int Duration { get; set; }

        public void SetVideoURI(Net.Uri uri) { VideoUri = uri; position = 0; }

        public void SetMediaController(MediaController controller) => MediaController = controller;

        /// <summary>
        /// Does nothing here, whereas on Android it puts the video surface above the window.
        /// </summary>
        public void SetZOrderOnTop(bool onTop) { }

        public void Start() => IsPlaying = true;

        public void Pause() => IsPlaying = false;

        public void StopPlayback() { IsPlaying = false; position = 0; }

        public void SeekTo(int msec) => position = System.Math.Max(0, msec);
    }

    public class MediaController : FrameLayout
    {
        public MediaController(Context context) : base(context) { }

        public View AnchorView { get; private set; }

        public bool IsShowing { get; private set; }

        public void SetAnchorView(View view) => AnchorView = view;

        public virtual void Show() => IsShowing = true;

        public virtual void Hide() => IsShowing = false;
    }
}
