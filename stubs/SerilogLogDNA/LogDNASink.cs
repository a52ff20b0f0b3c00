// Stand-in for Serilog's LogDNA sink (WriteTo.LogDNA): hands every event to the project's own LogDNA logger (part 005, WelbeBex.Logging.LogDNA).
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using WelbeBex.Logging.LogDNA;

/// <summary>In the global namespace, so WriteTo.LogDNA is found wherever a LoggerConfiguration is built.</summary>
public static class LogDNALoggerConfigurationExtensions
{
    /// <summary>Writes events at or above <paramref name="restrictedToMinimumLevel"/> to LogDNA under <paramref name="appName"/>, tagged <paramref name="tag"/>.</summary>
    public static LoggerConfiguration LogDNA(this LoggerSinkConfiguration sinkConfiguration, string ingestionKey, string appName, string tag,
        LogEventLevel restrictedToMinimumLevel = LogEventLevel.Information)
    {
        var options = new LogDNAOptions(ingestionKey, appName)
        {
            Tags = new[] { tag },
            MinimumLogLevel = (LogLevel)(int)restrictedToMinimumLevel,
        };
        return sinkConfiguration.Sink(new LogDNASink(new Provider(options), appName), restrictedToMinimumLevel);
    }

    private sealed class LogDNASink : ILogEventSink, IDisposable
    {
        private readonly Provider provider;
        private readonly Microsoft.Extensions.Logging.ILogger logger;

        public LogDNASink(Provider provider, string categoryName)
        {
            this.provider = provider;
            logger = provider.CreateLogger(categoryName);
        }

        // Serilog's levels Verbose..Fatal are numbered as Microsoft.Extensions.Logging's Trace..Critical.
        public void Emit(LogEvent logEvent)
            => logger.Log((LogLevel)(int)logEvent.Level, default, logEvent.RenderMessage(), logEvent.Exception, (message, _) => message);

        public void Dispose() => provider.Dispose();
    }
}
