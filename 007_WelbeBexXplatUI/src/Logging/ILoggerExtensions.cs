using System;

namespace Microsoft.Extensions.Logging
{
    /// <summary>
    /// Short logging calls on any ILogger. The message is logged as it is, never read as a
    /// message template, so braces in it are kept.
    /// </summary>
    public static class ILoggerExtensions
    {
        public static void Debug(this ILogger log, string message, Exception exception = null) => Write(log, LogLevel.Debug, message, exception);

        public static void Info(this ILogger log, string message, Exception exception = null) => Write(log, LogLevel.Information, message, exception);

        public static void Warning(this ILogger log, string message, Exception exception = null) => Write(log, LogLevel.Warning, message, exception);

        public static void Error(this ILogger log, string message, Exception exception = null) => Write(log, LogLevel.Error, message, exception);

        private static void Write(ILogger log, LogLevel level, string message, Exception exception)
        {
            log.Log(level, default, message, exception, (m, e) => m);
        }
    }
}
