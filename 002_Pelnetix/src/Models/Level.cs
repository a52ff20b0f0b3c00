/*
 * Builds a quest level from a JSON element: the required fields are read directly, then any
 * entries under "QuestStep" become Step objects ordered by their Number.
 */
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Pelnetix.Models
{
    public class Level
    {
        private ILogger Log { get; }
        public string ID { get; private set; }
        public string QuestID { get; private set; }
        public string Title { get; private set; }
        public string Intro { get; set; }
        public string Encouragement { get; set; }
        public int Number { get; private set; }
        public int Points { get; private set; }
        public Step[] Steps { get; set; }

        public Level(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;
            ID = json.GetProperty("id").GetString();
            Title = json.GetProperty("title").GetString();
            Intro = json.GetProperty("intro").GetString();
            Encouragement = json.GetProperty("encouragement").GetString();
            // The number field arrives as a JSON string and is parsed, so "3" works but a JSON
            // number 3 makes GetString throw; points, by contrast, must be a JSON number.
            Number = int.Parse( json.GetProperty("number").GetString() );
            Points = json.GetProperty("points").GetInt32();
            QuestID = json.GetProperty("quest_id").GetString();
            List<Step> stepsList = [];

            // Steps are optional: without "QuestStep" the level gets an empty array rather than
            // null.
            if (json.TryGetProperty("QuestStep", out var steps))
            {
                foreach (var step in steps.EnumerateArray())
                {
                    stepsList.Add(new Step((ILogger<CoreLog>)Log, step));
                }
            }
            stepsList.Sort((x, y) => x.Number.CompareTo(y.Number));
            Steps = stepsList.ToArray();
        }
    }


}
