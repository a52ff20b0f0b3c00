using Android.OS;

namespace WelbeBex.Xplat
{
    /// <summary>
    /// Runs work on the main (UI) thread's looper or on the thread pool.
    /// </summary>
    public static class Async
    {
        /// <summary>
        /// Posts to the main thread, so the work runs after the caller's (XCollectionView.Layout relies on the deferral).
        /// </summary>
        public static void DoOnMain(Action action) => Looper.MainLooper.Post(action);

        /// <summary>
        /// Runs on the main thread once the delay has passed.
        /// </summary>
        public static void DoAfter(double seconds, Action action) => Looper.MainLooper.Post(action, (long)Math.Round(seconds * 1000));

        public static void DoAfter(TimeSpan delay, Action action) => DoAfter(delay.TotalSeconds, action);

        public static Task DoInBackground(Action action) => Task.Run(action);

        public static Task DoInBackground(Func<Task> action) => Task.Run(action);
    }
}
