// Stand-in for Android.Views.Animations (Mono.Android): view animations end at once (a repeating one stays running until cancelled); interpolators are plain markers.
using Android.Content;
using Android.OS;

namespace Android.Views.Animations
{
    public interface IInterpolator { }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator { }

    public enum Dimension { Absolute = 0, RelativeToSelf = 1, RelativeToParent = 2 }

    public abstract class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public int RepeatCount { get; set; }
        public IInterpolator Interpolator { get; private set; }
        public bool HasStarted { get; private set; }
        public bool HasEnded { get; private set; }

        /// <summary>
        /// The resource id is ignored and a new LinearInterpolator is always set, while Android
        /// loads the interpolator named by the resource.
        /// </summary>
        public void SetInterpolator(Context context, int resID) => Interpolator = new LinearInterpolator();
        public void SetInterpolator(IInterpolator interpolator) => Interpolator = interpolator;

        internal void Begin(View view)
        {
            HasStarted = true;
            HasEnded = false;
            if (RepeatCount == -1) return;
            // The animation ends on the next main-looper turn whatever its Duration, while Android
            // runs it for Duration milliseconds.
            Looper.MainLooper.Post(() =>
            {
                if (HasEnded) return;
                HasEnded = true;
            });
        }

        public void Cancel() => HasEnded = true;
    }

    public class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue)
        {
            FromDegrees = fromDegrees;
            ToDegrees = toDegrees;
        }

        public float FromDegrees { get; }
        public float ToDegrees { get; }
    }

    public class LayoutAnimationController : Java.Lang.Object
    {
        public class AnimationParameters : Java.Lang.Object
        {
            public int Count { get; set; }
            public int Index { get; set; }
        }
    }

    public class GridLayoutAnimationController : LayoutAnimationController
    {
        public new class AnimationParameters : LayoutAnimationController.AnimationParameters
        {
            public int Column { get; set; }
            public int Row { get; set; }
            public int ColumnsCount { get; set; }
            public int RowsCount { get; set; }
        }
    }
}
