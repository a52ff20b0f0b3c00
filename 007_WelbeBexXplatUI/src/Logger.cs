/*
 * Writes diagnostic messages for the collection view at four levels, filtered by Config.LogLevel.
 * Each message carries a tag, the calling file's name, the line and a level code, and is pushed
 * onto LogMessages and written to the console. Verbose, Debug and Info also log when a stopwatch's
 * elapsed time reaches LogSlowEventsThreshold, even below the configured level; Warning ignores
 * that threshold.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Linq;
using static WelbeBex.Xplat.UI.Droid.XCollectionView;
using LogLevel = WelbeBex.Xplat.UI.Droid.XCollectionView.Configuration.LogLevels;

namespace WelbeBex.Xplat.UI{
    static class Logger {
        const string prefix = "[XCollectionView]";
        /// <summary>
        /// Nothing in this class removes entries, so the stack keeps every logged message, newest
        /// on top.
        /// </summary>
        public static ConcurrentStack<string> LogMessages { get; private set; } = new ConcurrentStack<string>();

        internal static void Verbose(string message, Stopwatch watch = null,
            [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            var elapsedMs = watch?.Elapsed.TotalMilliseconds ?? 0;
            // Without a watch elapsedMs is 0, so a threshold of 0 lets every call through. With a
            // threshold of 50 and 72 ms elapsed, the message logs even when LogLevel is set above
            // Verbose.
            var logSlowEventsThreshold = Config.LogSlowEventsThreshold.HasValue &&
                                         Config.LogSlowEventsThreshold.Value <= elapsedMs;

            const LogLevel p_level = LogLevel.Verbose;
            // Lower LogLevel values are more verbose: a message passes when the configured level
            // is at or below this method's level.
            if(Config.LogLevel <= p_level || logSlowEventsThreshold){
                // The timing prefix is added only when time actually passed, for example
                // "72ms\tloading".
                if (elapsedMs > 0)
                {
                    message = $"{elapsedMs}ms\t{message}";
                }

                // CallerFilePath gives the full path; only the part after the last '/' is kept. A
                // path without '/' stays whole.
                file = file?.Split('/').LastOrDefault();
                Log($"{prefix}/{file}:{line}[VRB]: {message}");
            }
        }

        internal static void Debug(string message, Stopwatch watch = null,
            [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            var elapsedMs = watch?.Elapsed.TotalMilliseconds ?? 0;
            var logSlowEventsThreshold = Config.LogSlowEventsThreshold.HasValue &&
                                         Config.LogSlowEventsThreshold.Value <= elapsedMs;

            const LogLevel p_level = LogLevel.Debug;
            if(Config.LogLevel <= p_level || logSlowEventsThreshold){
                if (elapsedMs > 0)
                {
                    message = $"{elapsedMs}ms\t{message}";
                }

                file = file?.Split('/').LastOrDefault();
                Log($"{prefix}/{file}:{line}[DBG]: {message}");
            }
        }

        internal static void Info(string message, Stopwatch watch = null,
            [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            var elapsedMs = watch?.Elapsed.TotalMilliseconds ?? 0;
            var logSlowEventsThreshold = Config.LogSlowEventsThreshold.HasValue && Config.LogSlowEventsThreshold.Value <= elapsedMs;

            const LogLevel p_level = LogLevel.Info;
            if(Config.LogLevel <= p_level || logSlowEventsThreshold){
                if (elapsedMs > 0)
                {
                    message = $"{elapsedMs}ms\t{message}";
                }

                file = file?.Split('/').LastOrDefault();
                Log($"{prefix}/{file}:{line}[NFO]: {message}");
            }
        }

        internal static void Warning(string message, Stopwatch watch = null,
            [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel p_level = LogLevel.Warning;
            // No slow-event override here, so warnings depend only on the configured level.
            if(Config.LogLevel <= p_level){
                // Unlike the other levels, any supplied watch adds the prefix, even at 0 ms.
                if (watch != null)
                {
                    var elapsedMs = watch.Elapsed.TotalMilliseconds;
                    message = $"{elapsedMs}ms\t{message}";
                }

                file = file?.Split('/').LastOrDefault();
                Log($"{prefix}/{file}:{line}[WRN]: {message}");
            }
        }

        /// <summary>
        /// Every level funnels through here, so the in-memory history and the console output always
        /// match.
        /// </summary>
        static void Log(string message)
        {
            LogMessages.Push(message);
            Console.WriteLine(message);
        }
    }
}
