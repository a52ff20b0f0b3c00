// Stand-in for Firebase Analytics (Firebase.Analytics): logged events are kept in memory, nothing is sent.
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
    /// <summary>An event as logged: its name and the parameters bundle (null when none was given).</summary>
    public sealed record AnalyticsEvent(string Name, Bundle Parameters);

    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        private static readonly FirebaseAnalytics instance = new FirebaseAnalytics();
        private static readonly List<AnalyticsEvent> events = new List<AnalyticsEvent>();

        private FirebaseAnalytics() { }

        /// <summary>Every event logged so far, oldest first (a copy).</summary>
        public static IReadOnlyList<AnalyticsEvent> Events { get { lock (events) { return events.ToList(); } } }

        public static void ClearEvents() { lock (events) { events.Clear(); } }

        public static FirebaseAnalytics GetInstance(Context context) => instance;

        public void LogEvent(string name, Bundle parameters)
        {
            lock (events)
            {
                events.Add(new AnalyticsEvent(name, parameters));
            }
        }
    }
}
