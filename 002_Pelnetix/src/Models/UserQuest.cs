/*
 * Builds a user's quest progress from one JSON property: the property name is the integer quest ID
 * and the value is an object of integer fields.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Text.Json;

namespace Pelnetix.Models
{
    public class UserQuest
    {
        public UserQuest(ILogger<CoreLog> log, JsonProperty json)
        {
            Log = log;

            ID = int.Parse(json.Name);
            // Every value in the object must be a JSON number that fits in an int, or Deserialize
            // throws JsonException.
            var dict = JsonSerializer.Deserialize<Dictionary<string, int>>(json.Value.ToString());
            // points_total is required; a missing key throws KeyNotFoundException.
            PossiblePoints = dict["points_total"];

            if (dict.TryGetValue("points_percent", out int percent))
            {
                PointsPercent = percent;
            }

            if (dict.TryGetValue("points", out int points))
            {
                Points = points;
            }

            // The cast does not check range, so an unlisted number becomes an unnamed Status
            // value.
            if (dict.TryGetValue("status", out int status))
            {
                Status = (Status)status;
            }
            else
            {
                // A missing status is read as Locked, while a missing points or points_percent
                // stays 0.
                Status = Status.Locked;
            }
        }

        private ILogger Log { get; }

        public int ID { get; private set; }
        public Status Status { get; private set; }
        public int Points { get; private set; }
        public int PossiblePoints { get; private set; }
        public int PointsPercent { get; private set; }
    }
}
