/*
 * Builds one quest step's progress from a JSON property, keeping the property name as a string ID.
 * The property values are parsed one by one inside a single try block.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace Pelnetix.Models
{
    public class UserQuestStep
    {
        public UserQuestStep(ILogger<CoreLog> log, JsonProperty json)
        {
            Log = log;

            ID = json.Name;

            try
            {
                // Values deserialize as boxed JsonElement objects, or null for JSON null. Their
                // ToString gives the number's text or the string's value, so int.Parse accepts
                // both 5 and "5".
                var dict = JsonSerializer.Deserialize<Dictionary<string, object>>(json.Value.ToString());

                if (dict["points"] == null)
                    Points = 0;
                else
                    Points = int.Parse(dict["points"]!.ToString()!);

                PossiblePoints = int.Parse(dict["points_total"]!.ToString()!);
                PointsPercent = int.Parse(dict["points_percent"]!.ToString()!);
                // Any failure is logged and swallowed, so fields set before it keep their values.
                // Example: with status missing, Points, PossiblePoints and PointsPercent are
                // filled, but Status stays NotStarted.
                Status = (Status)int.Parse(dict["status"]!.ToString()!);

                // Without finishes, FinishDate stays DateTime.MinValue.
                if (dict.ContainsKey("finishes"))
                {
                    var date = DateTime.ParseExact(dict["finishes"]!.ToString()!, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    FinishDate = date;

                }
            }
            catch (Exception e)
            {
                Log.Debug("Caught an exception while deserializing UserQuestStep json", e);
            }
        }

        private ILogger Log { get; }

        public string? ID { get; private set; }
        public Status Status { get; private set; }
        public int Points { get; private set; }
        public DateTime FinishDate { get; private set; }
        public int PossiblePoints { get; private set; }
        public int PointsPercent { get; private set; }
    }
}
