using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Pelnetix.Models
{
    /// <summary>
    /// A rank the user reaches by completing levels; Levels is the number needed, as text.
    /// </summary>
    public class UserDataStatus
    {
        private ILogger Log { get; }
        public string Title { get; private set; }
        public string ImageURL { get; private set; }
        public string Content { get; private set; }
        public string Levels { get; private set; }

        public UserDataStatus(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;
            Title = json.GetProperty("title").GetString();
            ImageURL = json.GetProperty("image").GetString();
            Content = json.GetProperty("content").GetString();
            Levels = json.GetProperty("levels").GetString();
        }
    }
}
