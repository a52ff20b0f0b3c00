using Android.OS;

namespace WelbeBex.Xplat
{
    /// <summary>
    /// Runs work on the main (UI) thread's looper or on the thread pool.
    /// </summary>
    public static class Async
    {
        /// <summary>
        /// Runs at once when called on the main thread, else posts to it.
        /// </summary>
        public static void DoOnMain(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                Looper.MainLooper.Post(action);
            }
        }

        /// <summary>
        /// Runs on the main thread once the delay has passed.
        /// </summary>
        public static void DoAfter(double seconds, Action action) => Looper.MainLooper.Post(action, (long)Math.Round(seconds * 1000));

        public static void DoAfter(TimeSpan delay, Action action) => DoAfter(delay.TotalSeconds, action);

        public static Task DoInBackground(Action action) => Task.Run(action);

        public static Task DoInBackground(Func<Task> action) => Task.Run(action);
    }
}
