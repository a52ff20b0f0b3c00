/*
 * Builds a quest level's progress from one JSON property whose name is the integer level ID.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Text.Json;

namespace Pelnetix.Models
{
    public class UserQuestLevel
    {
        public UserQuestLevel(ILogger<CoreLog> log, JsonProperty json)
        {
            Log = log;

            ID = int.Parse(json.Name);
            var dict = JsonSerializer.Deserialize<Dictionary<string, int>>(json.Value.ToString());

            // Unlike UserQuest, all four keys are required here; any one missing throws
            // KeyNotFoundException, and the level is not built.
            Status = (Status)dict["status"];
            Points = dict["points"];
            PossiblePoints = dict["points_total"];
            PointsPercent = dict["points_percent"];
        }

        private ILogger Log { get; }

        public int ID { get; private set; }
        public Status Status { get; private set; }
        public int Points { get; private set; }
        public int PossiblePoints { get; private set; }
        public int PointsPercent { get; private set; }
    }
}
