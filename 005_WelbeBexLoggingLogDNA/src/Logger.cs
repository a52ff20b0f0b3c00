/*
 * Buffers log lines in memory and sends them in batches as gzipped JSON over HTTP POST to the
 * ingestion URL. Log appends a Line under lineLock and calls SendIfReady, which a one-second timer
 * also calls. SendIfReady takes the whole buffer once it reaches the size or age limit, then
 * builds and posts the batch on a thread-pool task. Errors are printed only when
 * WriteErrorsToConsole is set. Scope names go on a stack that is shared across instances and kept
 * per async flow.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace WelbeBex.Logging.LogDNA
{
  public class Logger : ILogger
  {
    /// <summary>
    /// Log levels are cast to this enum by number, for example Trace (0) becomes TRACE and Critical
    /// (5) becomes FATAL. LogLevel.None (6) has no name here, but IsEnabled filters it out first.
    /// </summary>
    private enum Level { TRACE, DEBUG, INFO, WARN, ERROR, FATAL }

    /// <summary>
    /// Pushes its name when it is constructed and pops it when disposed, so scopes must be disposed
    /// in reverse order of creation.
    /// </summary>
    private class Scope : IDisposable
    {
      private Logger logger;
      public Scope(Logger logger, string name)
      {
        this.logger = logger;
        this.logger.PushScope(name);
      }

      public void Dispose()
      {
        logger.PopScope();
      }
    }
    /// <summary>
    /// The timestamp is taken when the line is created. The batch age check and the sent
    /// "timestamp" field both use it.
    /// </summary>
    private class Line
    {
      public Line(LogLevel level, string message, Exception exception)
      {
        Timestamp = DateTimeOffset.Now;
        this.Level = level;
        this.Message = message;
        this.Exception = exception;
      }

      public DateTimeOffset Timestamp { get; }
      public LogLevel Level { get; }
      public string Message { get; }
      public Exception Exception { get; }
    }

    /// <summary>
    /// Read once, when the type is first used. Setting the environment variable later has no
    /// effect.
    /// </summary>
    private static readonly string IngestionURL = Environment.GetEnvironmentVariable("LOGDNA_INGESTION_URL") ?? "https://logs.logdna.com/logs/ingest";
    private readonly LogDNAOptions options;
    private readonly HttpClient apiClient;
    private readonly string categoryName;
    private readonly List<Line> lines;
    private readonly Timer batchTimer;
    private readonly object lineLock = new object();

    internal Logger(LogDNAOptions options, HttpClient apiClient, string categoryName)
    {
      this.options = options;
      this.apiClient = apiClient;
      this.categoryName = categoryName;
      this.lines = new List<Line>();
      // Ticks every second so that aged lines are flushed even when no new log calls arrive.
      this.batchTimer = new Timer(TimerFired, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    private void TimerFired(object state)
    {
      SendIfReady();
    }

    private string GetUnixTimestamp(DateTimeOffset dateTime)
    {
      // Milliseconds become seconds with three decimals in invariant culture, for example 1234567
      // ms gives "1234.567".
      return ((double)dateTime.ToUnixTimeMilliseconds() / 1000).ToString("0.000", CultureInfo.InvariantCulture);
    }

    private void Log(LogLevel level, string message, Exception exception)
    {
      try
      {
        // A blank message with no exception is dropped, because it would produce an empty line.
        if (string.IsNullOrWhiteSpace(message) && exception == null)
        {
          return;
        }
        lock (lineLock)
        {
          lines.Add(new Line(level, message, exception));
        }
        SendIfReady();
      }
      catch (Exception ex)
      {
        if (options.WriteErrorsToConsole)
        {
          Console.WriteLine(ex);
        }
      }
    }

    private void SendIfReady()
    {
      // This count is read without the lock, as a quick exit only; the real test is repeated under
      // lineLock.
      if (lines.Count == 0)
      {
        return;
      }

      try
      {
        var linesToSend = new Line[] { };
        lock (lineLock)
        {
          // A batch is ready at MaximumBatchSize lines or when its oldest line is older than
          // MaximumBatchAge. With the defaults (100 lines, 20 s) and one-second ticks, a lone line
          // waits about 20 to 21 seconds.
          if (lines.Count > 0 && (lines.Count >= options.MaximumBatchSize || lines[0].Timestamp <= (DateTimeOffset.Now.Subtract(options.MaximumBatchAge))))
          {
            // Copying and clearing inside one lock gives each buffered line to exactly one sender,
            // even when the timer and Log race.
            linesToSend = lines.ToArray();
            lines.Clear();
          }
        }
        if (linesToSend.Length == 0)
        {
          return;
        }

        // The caller does not wait for the task. Exceptions inside it are caught below and never
        // reach the logging call.
        Task.Run(async () =>
        {
          string category = categoryName;
          // Only the first matching prefix is removed. With "App." and "App.Web." in that order,
          // "App.Web.Home" becomes "Web.Home".
          foreach (var removePrefix in options.RemoveCategoryPrefixes)
          {
            if (category.StartsWith(removePrefix))
            {
              category = category.Remove(0, removePrefix.Length);
              break;
            }
          }

          var escapedHostName = Uri.EscapeDataString(options.HostName);
          var escapedTags = Uri.EscapeDataString(string.Join(',', options.Tags));

          byte[] jsonData;
          using (var memoryStream = new MemoryStream())
          {
            using (var jsonWriter = new Utf8JsonWriter(memoryStream, new JsonWriterOptions()
            {
              Indented = true,
              Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            }))
            {
              jsonWriter.WriteStartObject();
              jsonWriter.WriteStartArray("lines");
              foreach (var line in linesToSend)
              {
                jsonWriter.WriteStartObject();
                jsonWriter.WriteNumber("timestamp", ((double)line.Timestamp.ToUnixTimeMilliseconds() / 1000));
                jsonWriter.WriteString("app", options.AppName);
                jsonWriter.WriteString("level", ((Level)line.Level).ToString());
                // Falls back from the message to the exception's message, then to an empty string.
                // The category is always prefixed in brackets.
                jsonWriter.WriteString("line", $"[{category}] {(line.Message ?? line.Exception?.Message ?? "").Trim()}");
                // "meta" is written only when there is metadata or an exception. Metadata keys and
                // values are trimmed, and a null value is written as JSON null.
                if (options.Metadata.Count > 0 || line.Exception != null)
                {
                  jsonWriter.WriteStartObject("meta");
                  foreach (var metadata in options.Metadata)
                  {
                    jsonWriter.WriteString(metadata.Key.Trim(), metadata.Value?.ToString().Trim());
                  }
                  if (line.Exception != null)
                  {
                    jsonWriter.WriteStartObject("Exception");
                    jsonWriter.WriteString("Message", line.Exception.Message?.Trim());
                    jsonWriter.WriteString("StackTrace", line.Exception.StackTrace?.Trim());
                    jsonWriter.WriteEndObject();
                  }
                  jsonWriter.WriteEndObject();
                }
                jsonWriter.WriteEndObject();
              }
              jsonWriter.WriteEndArray();
              jsonWriter.WriteEndObject();
            }
            jsonData = memoryStream.ToArray();
          }

          using (var gzipData = new MemoryStream())
          {
            // leaveOpen is true so the buffer outlives the gzip stream. The gzip stream must be
            // disposed before reading so its final block is flushed.
            using (var gzip = new System.IO.Compression.GZipStream(gzipData, System.IO.Compression.CompressionMode.Compress, true))
            {
              gzip.Write(jsonData, 0, jsonData.Length);
            }
            // The buffer is rewound so StreamContent sends it from the start.
            gzipData.Position = 0;
            try
            {
              var request = new HttpRequestMessage(HttpMethod.Post, $"{IngestionURL}?hostname={escapedHostName}&now={GetUnixTimestamp(DateTimeOffset.Now)}&tags={escapedTags}&compress=1");
              request.Content = new StreamContent(gzipData);
              request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
              request.Content.Headers.ContentEncoding.Add("gzip");
              var response = await apiClient.SendAsync(request);
              // The response body is read only when console errors are enabled; otherwise non-OK
              // responses are ignored silently.
              if (response.StatusCode != HttpStatusCode.OK && options.WriteErrorsToConsole)
              {
                try
                {
                  var responseBody = await response.Content.ReadAsStringAsync();
                  if (options.WriteErrorsToConsole)
                  {
                    Console.WriteLine($"Error response {(int)response.StatusCode} {response.StatusCode} from LogDNA: {responseBody}");
                  }
                }
                catch (Exception ex)
                {
                  if (options.WriteErrorsToConsole)
                  {
                    Console.WriteLine($"Exception reading response body from LogDNA response {(int)response.StatusCode} {response.StatusCode}: {ex}");
                  }
                }
              }
            }
            catch (Exception ex)
            {
              if (options.WriteErrorsToConsole)
              {
                // The failed batch is not retried. It is lost, and its JSON is printed for
                // inspection.
                Console.WriteLine($"Exception sending log line to LogDNA. Message: {ex.ToString().Trim()}\nSent JSON:\n{Encoding.UTF8.GetString(jsonData)}");
              }
            }
          }
        });
      }
      catch (Exception ex)
      {
        // If preparing the batch throws, lines still buffered are discarded.
        lines.Clear();
        if (options.WriteErrorsToConsole)
        {
          Console.WriteLine(ex);
        }
      }
    }

    /// <summary>
    /// Static and AsyncLocal: every Logger shares one stack per async flow, created on the first
    /// push in that flow.
    /// </summary>
    private static readonly AsyncLocal<Stack<string>> scopes = new AsyncLocal<Stack<string>>();

    private void PushScope(string scope)
    {
      if (scopes.Value == null)
      {
        scopes.Value = new Stack<string>();
      }
      scopes.Value.Push(scope);
    }

    private void PopScope()
    {
      // Assumes a matching push in the same async flow; popping with no stack created throws.
      scopes.Value.Pop();
    }

    public bool IsEnabled(LogLevel logLevel)
    {
      // Both the None check and the options minimum are applied. With the default Information,
      // Debug and Trace are dropped.
      return logLevel != LogLevel.None && logLevel >= options.MinimumLogLevel;
    }

    public IDisposable BeginScope<TState>(TState state)
    {
      // A null state becomes "[unscoped]" so the stack always gets a name.
      return new Scope(this, state?.ToString() ?? "[unscoped]");
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
      if (!IsEnabled(logLevel))
      {
        return;
      }

      // The message is the state's ToString result; the formatter and eventId are not used.
      Log(logLevel, state?.ToString(), exception);
    }
  }
}
