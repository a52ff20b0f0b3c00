using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Text.Json;

namespace Pelnetix.Models
{
    /// <summary>
    /// A prompt the user answers (an action of a mission, or a reflection template); the user's
    /// answers point back to it through their parent id.
    /// </summary>
    public class Reflection
    {
        private ILogger Log { get; }
        public string Id { get; private set; }
        public string Title { get; private set; }
        public string? Placeholder { get; private set; }
        public string[] Suggestions { get; private set; }

        public Reflection(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;
            Id = json.GetProperty("id").GetString();
            Title = json.GetProperty("title").GetString();
            if (json.TryGetProperty("placeholder", out var placeholder))
            {
                Placeholder = placeholder.GetString();
            }
            // Always an array, empty when there is no "suggestions" key.
            var suggestions = new List<string>();
            if (json.TryGetProperty("suggestions", out var suggestionsElement))
            {
                foreach (var x in suggestionsElement.EnumerateArray())
                {
                    suggestions.Add(x.GetString());
                }
            }
            Suggestions = suggestions.ToArray();
        }
    }
}
