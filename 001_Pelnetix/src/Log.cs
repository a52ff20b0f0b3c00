/*
 * Wraps Serilog behind a static Log facade. Configure builds a global logger that accepts every
 * level but sends only Information and above to its single LogDNA sink. The level methods pass the
 * message's ToString and the optional exception to Serilog's static logger.
 */
using System;
using System.Diagnostics;
using Android.Graphics;
using WelbeBex.Xplat;

namespace Pelnetix
{
    public static class Log
    {
        /// <summary>
        /// Must run before log output is expected to reach the sink; until Serilog.Log.Logger is
        /// replaced, calls go to Serilog's default logger.
        /// </summary>
        public static void Configure()
        {
            var basicLogger = new Serilog.LoggerConfiguration().MinimumLevel.Verbose()
            .WriteTo.LogDNA("YOUR_LOGDNA_INGESTION_KEY", "Pelnetix", "App", Serilog.Events.LogEventLevel.Information);

            Serilog.Log.Logger = basicLogger.CreateLogger();
        }

        /// <summary>
        /// Verbose and Debug pass the logger's minimum level but fall below the sink's Information
        /// threshold, so they are not shipped. message?.ToString() passes null rather than throwing
        /// when message is null.
        /// </summary>
        public static void Verbose(object message, Exception exception = null) => Serilog.Log.Verbose(exception, message?.ToString());
        public static void Debug(object message, Exception exception = null) => Serilog.Log.Debug(exception, message?.ToString());
        public static void Info(object message, Exception exception = null) => Serilog.Log.Information(exception, message?.ToString());
        public static void Warning(object message, Exception exception = null) => Serilog.Log.Warning(exception, message?.ToString());
        public static void Error(object message, Exception exception = null) => Serilog.Log.Error(exception, message?.ToString());
        
    }
}
