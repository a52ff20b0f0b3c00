/*
 * Holds the settings that Provider and Logger read: the ingestion key, app name, tags, minimum
 * level, batch limits, metadata, category prefixes to strip and the console error switch. The host
 * name is looked up lazily through DNS the first time it is read, unless a value was set before
 * that.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net;

namespace WelbeBex.Logging.LogDNA
{
  public class LogDNAOptions
  {
    private const string UnknownHostName = "unknown";
    private string hostName = UnknownHostName;
    private bool hostNameTriedDNSSet = false;

    public LogDNAOptions(string ingestionKey, string appName)
    {
      this.IngestionKey = ingestionKey;
      this.AppName = appName;
    }

    public string[] Tags { get; set; } = new string[] { };
    public string IngestionKey { get; set; }
    public string AppName { get; set; }
    public string HostName
    {
      get
      {
        // The lookup runs only while the name is still the placeholder and no lookup has been
        // tried, so a name set by the caller is never overwritten.
        if (hostName == UnknownHostName && !hostNameTriedDNSSet)
        {
          lock (hostName)
          {
            try
            {
              hostName = Dns.GetHostName();
            }
            finally
            {
              // Set in finally, so a lookup that throws is not retried; the exception still
              // reaches the caller, and later reads return "unknown".
              hostNameTriedDNSSet = true;
            }
          }
        }

        return hostName;
      }
      set
      {
        hostName = value;
      }
    }

    public LogLevel MinimumLogLevel { get; set; } = LogLevel.Information;
    public int MaximumBatchSize { get; set; } = 100;
    public TimeSpan MaximumBatchAge { get; set; } = TimeSpan.FromSeconds(20);
    public Dictionary<string, object> Metadata { get; } = new Dictionary<string, object>();
    public string[] RemoveCategoryPrefixes { get; set; } = new string[] { };
    public bool WriteErrorsToConsole { get; set; }
  }
}
