/*
 * Holds one sidekick record read from a JSON object. The constructor copies ten string properties
 * out of the object and keeps the logger. Nothing changes after construction.
 */
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Pelnetix.Models
{
    /// <summary>
    /// The companion revealed by a skills quest; HintLevel1 to 4 tease it level by level.
    /// </summary>
    public class Sidekick
    {
        private ILogger Log { get; }
        public string QuestID { get; private set; }
        public string Title { get; private set; }
        public string Subtitle { get; private set; }
        public string Content { get; private set; }
        public string ImageURL { get; private set; }
        public string ThumbURL { get; private set; }
        public string HintLevel1 { get; private set; }
        public string HintLevel2 { get; private set; }
        public string HintLevel3 { get; private set; }
        public string HintLevel4 { get; private set; }

        /// <summary>
        /// Every key must be present: GetProperty throws KeyNotFoundException for a missing one,
        /// and GetString throws when a value is neither a string nor null. So a partial object
        /// fails construction instead of leaving fields empty, and a JSON null gives a null
        /// property.
        /// </summary>
        public Sidekick(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;
            QuestID = json.GetProperty("quest_id").GetString();
            Title = json.GetProperty("title").GetString();
            Subtitle = json.GetProperty("subtitle").GetString();
            Content = json.GetProperty("content").GetString();
            ImageURL = json.GetProperty("image").GetString();
            ThumbURL = json.GetProperty("thumb").GetString();
            HintLevel1 = json.GetProperty("hint_level_1").GetString();
            HintLevel2 = json.GetProperty("hint_level_2").GetString();
            HintLevel3 = json.GetProperty("hint_level_3").GetString();
            HintLevel4 = json.GetProperty("hint_level_4").GetString();
        }
    }
}
