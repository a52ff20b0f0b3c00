// Stand-in for Play Core in-app review and its tasks (Com.Google.Android.Play.Core.Review / .Tasks): every flow completes at once with success, nothing is shown.
using Android.App;
using Android.Content;
using Android.OS;

namespace Com.Google.Android.Play.Core.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    /// <summary>A task that is already complete; listeners are called later, on the main looper.</summary>
    public class Task : Java.Lang.Object
    {
        private readonly Java.Lang.Object result;

        public Task(bool isSuccessful, Java.Lang.Object result)
        {
            IsSuccessful = isSuccessful;
            this.result = result;
        }

        public bool IsComplete => true;

        public bool IsSuccessful { get; }

        public Java.Lang.Object GetResult(Java.Lang.Class type) => result;

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            Looper.MainLooper.Post(() => listener.OnComplete(this));
            return this;
        }
    }
}

namespace Com.Google.Android.Play.Core.Review
{
    using Task = Com.Google.Android.Play.Core.Tasks.Task;

    public class ReviewInfo : Java.Lang.Object
    {
    }

    public interface IReviewManager
    {
        Task RequestReviewFlow();

        Task LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo);
    }

    public static class ReviewManagerFactory
    {
        /// <summary>How many review flows have been launched (nothing is shown); for a host or test to read.</summary>
        public static int LaunchedFlows { get; set; }

        public static IReviewManager Create(Context context) => new ReviewManager();

        private sealed class ReviewManager : IReviewManager
        {
            public Task RequestReviewFlow() => new Task(true, new ReviewInfo());

            public Task LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo)
            {
                // As on Android, a flow cannot be launched without the ReviewInfo its request gave.
                ArgumentNullException.ThrowIfNull(reviewInfo);
                LaunchedFlows++;
                return new Task(true, null);
            }
        }
    }
}
