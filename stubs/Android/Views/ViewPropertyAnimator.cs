// Stand-in for Android.Views.ViewPropertyAnimator (Mono.Android): Start() applies the target values at once and posts the end action to the main looper for when the animation would end; as on Android, an animation not started explicitly starts by itself on the next pass of the looper.
using Android.OS;

namespace Android.Views
{
    public sealed class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View view;
        private readonly List<Action<View>> targets = new List<Action<View>>();
        private Java.Lang.IRunnable endAction;
        private bool startPending;

        internal ViewPropertyAnimator(View view) { this.view = view; }

        public long Duration { get; private set; } = 300;
        public long StartDelay { get; private set; }
        public Animations.IInterpolator Interpolator { get; private set; }

        public ViewPropertyAnimator SetDuration(long duration) { Duration = duration; return this; }
        public ViewPropertyAnimator SetStartDelay(long delay) { StartDelay = delay; return this; }
        public ViewPropertyAnimator SetInterpolator(Animations.IInterpolator interpolator) { Interpolator = interpolator; return this; }
        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable) { endAction = runnable; return this; }

        public ViewPropertyAnimator Alpha(float value) => Target(v => v.Alpha = value);
        public ViewPropertyAnimator ScaleX(float value) => Target(v => v.ScaleX = value);
        public ViewPropertyAnimator ScaleY(float value) => Target(v => v.ScaleY = value);
        public ViewPropertyAnimator TranslationX(float value) => Target(v => v.TranslationX = value);
        public ViewPropertyAnimator TranslationY(float value) => Target(v => v.TranslationY = value);

        private ViewPropertyAnimator Target(Action<View> apply)
        {
            targets.Add(apply);
            if (!startPending)
            {
                startPending = true;
                Looper.MainLooper.Post(() => { if (startPending) Start(); });
            }
            return this;
        }

        /// <summary>Jumps to the end: the targets are set now; the end action runs from the main looper once the start delay and duration have passed.</summary>
        public void Start()
        {
            startPending = false;
            var end = endAction;
            endAction = null;
            foreach (var apply in targets) apply(view);
            targets.Clear();
            if (end != null) Looper.MainLooper.Post(end.Run, StartDelay + Duration);
        }

        public void Cancel()
        {
            startPending = false;
            targets.Clear();
            endAction = null;
        }
    }
}
