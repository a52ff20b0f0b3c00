/*
 * Registers a Provider built from LogDNA options on a logging builder; the overload taking a key
 * and app name wraps them in new options first.
 */
using Microsoft.Extensions.Logging;

namespace WelbeBex.Logging.LogDNA
{
  public static class Extensions
  {
    public static ILoggingBuilder AddLogDNA(this ILoggingBuilder builder, LogDNAOptions options)
    {
      builder.AddProvider(new Provider(options));
      return builder;
    }

    public static ILoggingBuilder AddLogDNA(this ILoggingBuilder builder, string ingestionKey, string appName)
    {
      return builder.AddLogDNA(new LogDNAOptions(ingestionKey, appName));
    }
  }
}
