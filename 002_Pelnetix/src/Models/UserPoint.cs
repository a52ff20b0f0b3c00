/*
 * Reads one points entry from a JSON object. Title, integer value and date are required, and the
 * date stays a raw string.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Text;
using System.Text.Json;

namespace Pelnetix.Models
{
    public class UserPoint
    {
        public UserPoint(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;

            Title = json.GetProperty("title").GetString();
            // GetInt32 throws if value is not a JSON number that fits in an int.
            Value = json.GetProperty("value").GetInt32();
            Date = json.GetProperty("date").GetString();
            if (json.TryGetProperty("modified", out var modified))
            {
                // Modified is true only for the JSON literal true; a string "true" or a missing
                // property leaves it false.
                Modified = modified.ValueKind == JsonValueKind.True;
            }
        }
        private ILogger Log { get; }

        public string? ID { get; private set; }
        public string? Title { get; private set; }
        public int Value { get; private set; }
        public string? Date { get; private set; }
        public bool Modified { get; private set; }
        public DateTime CreationDate { get; private set; }
        public DateTime UpdatedDate { get; private set; }
    }
}
