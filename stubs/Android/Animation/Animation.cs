// Stand-in for Android.Animation (Mono.Android): a value animator jumps to its end value and calls its update handlers once with it.
namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        public long Duration { get; protected set; } = 300;

        /// <summary>
        /// Finishes before Start returns, with no frames in between and no wait for Duration,
        /// unlike Android, which steps the animation over its duration on the looper.
        /// </summary>
        public void Start() => JumpToEnd();

        protected virtual void JumpToEnd() { }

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

        private ValueAnimator(object[] values)
        {
            this.values = values;
            AnimatedValue = values.Length > 0 ? values[0] : null;
        }

        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator(values.Cast<object>().ToArray());

        public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator(values.Cast<object>().ToArray());

        /// <summary>The current value, boxed as the animator's value type (int for OfInt, float for OfFloat).</summary>
        public object AnimatedValue { get; private set; }

        public ValueAnimator SetDuration(long duration) { Duration = duration; return this; }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        protected override void JumpToEnd()
        {
            AnimatedValue = values.Length > 0 ? values[values.Length - 1] : null;
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation) { Animation = animation; }
            public ValueAnimator Animation { get; }
        }
    }
}
