/*
 * Holds leaderboard figures read from one JSON object: four required integers and a message.
 * Construction throws when a key is missing or when a number does not fit an int.
 */
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Pelnetix.Models
{
    public class Leaderboard
    {
        public Leaderboard(ILogger<CoreLog> log, JsonElement json)
        {
            this.Log = log;

            this.Leader = json.GetProperty("leader").GetInt32();
            this.Points = json.GetProperty("points").GetInt32();
            this.Pos = json.GetProperty("pos").GetInt32();
            this.Percentile = json.GetProperty("percentile").GetInt32();
            // A JSON null here gives a null Message. Any other non-string value throws.
            this.Message = json.GetProperty("message").GetString();
        }

        private ILogger Log { get; }

        public int Leader { get; private set; }

        public int Points { get; private set; }

        public int Pos { get; private set; }

        public int Percentile { get; private set; }

        public string? Message { get; private set; }

    }
}
