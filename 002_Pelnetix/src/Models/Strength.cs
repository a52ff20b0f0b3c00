using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Pelnetix.Models
{
    /// <summary>
    /// A character strength; the ids are numbers in text, since the strengths a user picks are
    /// sent back as a JSON array of bare ids.
    /// </summary>
    public class Strength : IEquatable<Strength>
    {
        private ILogger Log { get; }
        public string ID { get; private set; }
        public string Title { get; private set; }
        public string Intro { get; private set; }
        public string Content { get; private set; }
        public string ImageURL { get; private set; }
        public string ImagePillURL { get; private set; }

        public Strength(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;
            ID = json.GetProperty("id").GetString();
            Title = json.GetProperty("title").GetString();
            Intro = json.GetProperty("intro").GetString();
            Content = json.GetProperty("content").GetString();
            ImageURL = json.GetProperty("image").GetString();
            ImagePillURL = json.GetProperty("image_pill").GetString();
        }

        public bool Equals(Strength other) => ID == other?.ID;
    }
}
