// Stand-in for Android.Animation (Mono.Android): animators jump to their end value, call the update listeners once with it, then post the end listeners.
using Android.OS;

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        private readonly List<IAnimatorListener> listeners = new List<IAnimatorListener>();

        public virtual long Duration { get; set; } = 300;
        public bool IsRunning { get; protected set; }
        public bool IsStarted { get; protected set; }

        public virtual Animator SetDuration(long duration) { Duration = duration; return this; }

        public void AddListener(IAnimatorListener listener) => listeners.Add(listener);
        public void RemoveListener(IAnimatorListener listener) => listeners.Remove(listener);
        public void RemoveAllListeners() => listeners.Clear();

        public event EventHandler AnimationEnd;
        public event EventHandler AnimationStart;

        public virtual void Start()
        {
            IsStarted = true;
            IsRunning = true;
            foreach (var l in listeners.ToArray()) l.OnAnimationStart(this);
            AnimationStart?.Invoke(this, EventArgs.Empty);
            JumpToEnd();
            Looper.MainLooper.Post(() =>
            {
                if (!IsRunning) return;
                IsRunning = false;
                IsStarted = false;
                foreach (var l in listeners.ToArray()) l.OnAnimationEnd(this);
                AnimationEnd?.Invoke(this, EventArgs.Empty);
            });
        }

        protected virtual void JumpToEnd() { }

        public virtual void Cancel()
        {
            if (!IsRunning) return;
            IsRunning = false;
            IsStarted = false;
            foreach (var l in listeners.ToArray()) l.OnAnimationCancel(this);
            foreach (var l in listeners.ToArray()) l.OnAnimationEnd(this);
            AnimationEnd?.Invoke(this, EventArgs.Empty);
        }

        public virtual void End() => Cancel();

        public interface IAnimatorListener
        {
            void OnAnimationCancel(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationRepeat(Animator animation);
            void OnAnimationStart(Animator animation);
        }
    }

    public class ValueAnimator : Animator
    {
        private readonly object[] values;

        public ValueAnimator() : this(new object[] { 0f, 1f }) { }

        private ValueAnimator(object[] values)
        {
            this.values = values;
            AnimatedValue = values.Length > 0 ? values[0] : null;
        }

        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator(values.Cast<object>().ToArray());

        public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator(values.Cast<object>().ToArray());

        /// <summary>The current value, boxed as the animator's value type (int for OfInt, float for OfFloat).</summary>
        public object AnimatedValue { get; private set; }

        public float AnimatedFraction { get; private set; }

        public int RepeatCount { get; set; }

        public new ValueAnimator SetDuration(long duration) { Duration = duration; return this; }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public void AddUpdateListener(IAnimatorUpdateListener listener) => updateListeners.Add(listener);

        private readonly List<IAnimatorUpdateListener> updateListeners = new List<IAnimatorUpdateListener>();

        protected override void JumpToEnd()
        {
            AnimatedValue = values.Length > 0 ? values[values.Length - 1] : null;
            AnimatedFraction = 1f;
            foreach (var l in updateListeners.ToArray()) l.OnAnimationUpdate(this);
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation) { Animation = animation; }
            public ValueAnimator Animation { get; }
        }

        public interface IAnimatorUpdateListener
        {
            void OnAnimationUpdate(ValueAnimator animation);
        }
    }
}
