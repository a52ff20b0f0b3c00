/*
 * Sends analytics events to Firebase Analytics, and every overload ends in the dictionary
 * overload. A screen view is an event with a fixed name and one screen-name parameter. A single
 * parameter becomes a one-entry dictionary. With no parameters the event is sent with a null
 * bundle; otherwise each dictionary entry is copied into an Android Bundle as a string.
 */
using System.Collections.Generic;
using Android.OS;
using Firebase.Analytics;

namespace Pelnetix
{
    public class AnalyticsHelper
    {
        public static void LogScreenView(string screenName)
        {
            LogEvent(ViewScreen_EventName, ScreenName_ParameterName, screenName);
        }

        public static void LogEvent(string eventName)
        {
            LogEvent(eventName, null);
        }

        public static void LogEvent(string eventName, string parameterName, string value)
        {
            var parameters = new Dictionary<string, string>
            {
                { parameterName, value }
            };

            LogEvent(eventName, parameters);
        }

        public static void LogEvent(string eventName, Dictionary<string, string> parameters = null)
        {
            Log.Debug($"Logging analytics event: {eventName}", null);

            // The Firebase instance is looked up from App.Activity on every call rather than
            // cached.
            var analytics = FirebaseAnalytics.GetInstance(App.Activity);

            if (parameters == null)
            {
                analytics.LogEvent(eventName, null);
                return;
            }

            Bundle bundle = new Bundle();

            foreach (var p in parameters)
            {
                bundle.PutString(p.Key, p.Value);
            }

            analytics.LogEvent(eventName, bundle);
        }

        public const string ViewScreen_EventName = "ScreenView";
        public const string ScreenName_ParameterName = "ScreenName";
    }
}
