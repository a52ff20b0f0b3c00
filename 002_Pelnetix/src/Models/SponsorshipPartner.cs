using System;
using System.Globalization;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Models
{
    /// <summary>
    /// The organisation sponsoring the user, if any; a user without one has Enabled false.
    /// </summary>
    public class SponsorshipPartner
    {
        private ILogger Log { get; }
        public bool Enabled { get; private set; }
        /// <summary>
        /// DateTime.MaxValue when the sponsorship has no end date ("expires" null).
        /// </summary>
        public DateTime Expires { get; private set; }
        public bool IsTasterPlate { get; private set; }
        public string? Title { get; private set; }
        public string? ImageURL { get; private set; }
        public string? Description { get; private set; }
        public string? LeaderboardUrl { get; private set; }
        /// <summary>
        /// The partner's schedule as HTML, shown in the app's HTML template.
        /// </summary>
        public string? ScheduleRtf { get; private set; }

        public SponsorshipPartner(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;
            Enabled = json.GetProperty("enabled").GetBoolean();
            var expires = json.GetProperty("expires").GetString();
            Expires = expires == null ? DateTime.MaxValue : DateTime.ParseExact(expires, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            IsTasterPlate = json.GetProperty("taster_plate").GetBoolean();
            Title = json.GetProperty("title").GetString();
            ImageURL = json.GetProperty("image").GetString();
            Description = json.GetProperty("description").GetString();
            LeaderboardUrl = json.GetProperty("leaderboard_url").GetString();
            ScheduleRtf = json.GetProperty("schedule_rtf").GetString();
        }
    }
}
