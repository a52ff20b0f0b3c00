/*
 * Creates Logger instances that share one options object and one HttpClient. The client is set up
 * once with Basic authorization from the ingestion key and keep-alive headers. Disposing the
 * provider disposes that client, after which loggers created by it can no longer send.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace WelbeBex.Logging.LogDNA
{
  public class Provider : ILoggerProvider
  {
    private HttpClient apiClient;

    public Provider(LogDNAOptions options)
    {
      Options = options;

      apiClient = new HttpClient();
      // The key is trimmed and sent as the Basic user name with an empty password. That is why a
      // trailing colon is added when missing, so "abc" becomes "abc:" before Base64 encoding.
      var apiKey = options.IngestionKey.Trim();
      if (!apiKey.EndsWith(":"))
      {
        apiKey += ":";
      }
      apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(apiKey)));
      apiClient.DefaultRequestHeaders.Add("Connection", "keep-alive");
      apiClient.DefaultRequestHeaders.Add("Keep-Alive", "60000");
    }

    public LogDNAOptions Options { get; }

    public ILogger CreateLogger(string categoryName)
    {
      return new Logger(Options, apiClient, categoryName);
    }

    #region IDisposable Support
    private bool disposedValue = false;

    /// <summary>
    /// disposedValue makes repeated Dispose calls do nothing after the first.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        if (disposing)
        {
          apiClient.Dispose();
        }

        disposedValue = true;
      }
    }

    public void Dispose()
    {
      Dispose(true);
    }
    #endregion
  }
}
