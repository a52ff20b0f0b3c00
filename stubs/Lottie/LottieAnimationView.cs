// Stand-in for Lottie (Com.Airbnb.Lottie): LottieAnimationView keeps the animation's name; playing jumps to the end and tells the listeners.
using Android.Animation;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace Com.Airbnb.Lottie
{
    public class LottieAnimationView : ImageView
    {
        private readonly List<Animator.IAnimatorListener> listeners = new List<Animator.IAnimatorListener>();
        private bool looping;

        public LottieAnimationView(Context context) : base(context) { }

        /// <summary>The name (cache key) of the animation set last, e.g. "fireworks.json".</summary>
        public string AnimationName { get; private set; }

        /// <summary>The JSON of the animation set last.</summary>
        public string AnimationJson { get; private set; }

        /// <summary>The frames of the animation set last; null until one is set.</summary>
        public LottieComposition Composition { get; private set; }

        public float Progress { get; set; }

        public float MinProgress { get; private set; }

        public float MaxProgress { get; private set; } = 1f;

        public bool IsAnimating { get; private set; }

        public void SetAnimationFromJson(string jsonString, string cacheKey)
        {
            AnimationJson = jsonString;
            AnimationName = cacheKey;
            Composition = LottieComposition.FromJson(jsonString);
        }

        public void SetMinAndMaxProgress(float minProgress, float maxProgress)
        {
            MinProgress = minProgress;
            MaxProgress = maxProgress;
            Progress = Math.Clamp(Progress, minProgress, maxProgress);
        }

        public void Loop(bool loop) => looping = loop;

        public void AddAnimatorListener(Animator.IAnimatorListener listener) => listeners.Add(listener);

        public void RemoveAnimatorListener(Animator.IAnimatorListener listener) => listeners.Remove(listener);

        public void RemoveAllAnimatorListeners() => listeners.Clear();

        /// <summary>A looping animation stays playing; any other ends at once: Progress goes to the end and the end listeners run on the main looper.</summary>
        public void PlayAnimation()
        {
            IsAnimating = true;
            foreach (var listener in listeners.ToArray())
            {
                listener.OnAnimationStart(null);
            }
            if (looping)
            {
                return;
            }
            Progress = MaxProgress;
            Looper.MainLooper.Post(() =>
            {
                if (!IsAnimating)
                {
                    return;
                }
                IsAnimating = false;
                foreach (var listener in listeners.ToArray())
                {
                    listener.OnAnimationEnd(null);
                }
            });
        }

        public void PauseAnimation() => IsAnimating = false;
    }
}
