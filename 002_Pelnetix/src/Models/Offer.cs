/*
 * Reads an offer from a JSON object with required id, email, subject, title and points keys. Each
 * value must be a JSON string or null; a missing key throws KeyNotFoundException.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Models
{
    public class Offer
    {
        private ILogger Log { get; }

        public string Id { get; private set; }

        public string Email { get; private set; }

        public string Subject { get; private set; }

        public string Points { get; private set; }

        public string Title { get; private set; }

        public Offer(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;
            Id = json.GetProperty("id").GetString()!;
            Email = json.GetProperty("email").GetString()!;
            Subject = json.GetProperty("subject").GetString()!;
            Title = json.GetProperty("title").GetString()!;
            // points is kept as text, so a numeric JSON value makes GetString throw
            // InvalidOperationException.
            Points = json.GetProperty("points").GetString()!;
        }
    }
}
