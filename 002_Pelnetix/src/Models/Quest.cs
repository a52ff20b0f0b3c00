/*
 * Builds a quest from a JSON object, including its levels and optional badge, and can make a
 * shallow copy of itself. The public constructor reads the required scalar keys and parses two
 * integers that arrive as strings. It builds Level objects sorted by number, and adds a Badge only
 * when that key exists. Clone goes through the protected copy constructor, which copies every
 * property by plain assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Models
{
    public class Quest
    {
        private ILogger Log { get; }
        public string ID { get; private set; } = default!;

        public string Title { get; private set; } = default!;

        public string? ColorHexString { get; private set; }

        public string ImageURL { get; private set; } = default!;

        public string VideoURL { get; private set; } = default!;

        public string? MoreInfoURL { get; private set; } = default!;

        public int ChapterID { get; private set; } = default!;

        public string? PageId { get; private set; } = default!;

        public bool Paid { get; private set; } = default!;

        public bool IsEnabled { get; private set; } = default!;

        public int Weight { get; private set; } = default!;

        public string Content { get; set; } = default!;

        public Level[] Levels { get; set; } = default!;

        public Badge? Badge { get; private set; } = default!;

        /// <summary>
        /// page_id, video_url and Badge are the only optional keys, so PageId, VideoURL and Badge
        /// stay null when they are missing. Any other missing key throws KeyNotFoundException.
        /// </summary>
        public Quest(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;
            ID = json.GetProperty("id").GetString()!;
            Title = json.GetProperty("title").GetString()!;
            ColorHexString = json.GetProperty("color").GetString()!;
            ImageURL = json.GetProperty("image").GetString()!;
            Content = json.GetProperty("content").GetString()!;
            IsEnabled = json.GetProperty("enabled").GetBoolean();
            MoreInfoURL = json.GetProperty("moreinfo_url").GetString()!;
            // status_id must be a JSON string holding an integer, e.g. "4" gives ChapterID 4. A
            // JSON number makes GetString throw, and text such as "four" makes int.Parse throw
            // FormatException.
            ChapterID = int.Parse(json.GetProperty("status_id").GetString()!);

            if(json.TryGetProperty("page_id", out JsonElement pageId))
            {
                PageId = pageId.GetString();
            }

            if(json.TryGetProperty("video_url", out JsonElement videoURL))
            {
                VideoURL = videoURL.GetString()!;
            }

            Paid = json.GetProperty("paid").GetBoolean();
            // weight follows the same rule as status_id: "10" gives Weight 10.
            Weight = int.Parse(json.GetProperty("weight").GetString()!);

            var levels = new List<Level>();
            foreach (var x in json.GetProperty("QuestLevel").EnumerateArray())
            {
                levels.Add(new Level((ILogger<CoreLog>)Log, x));
            }

            // Levels are ordered by ascending Number whatever the JSON order, e.g. 3, 1, 2 becomes
            // 1, 2, 3. List.Sort is not stable, so levels with equal numbers may end up in either
            // order.
            levels.Sort((x, y) => x.Number.CompareTo(y.Number));
            this.Levels = levels.ToArray();

            if (json.TryGetProperty("Badge", out JsonElement badgeJson))
            {
                this.Badge = new Badge((ILogger<CoreLog>)Log, badgeJson);
            }
        }

        protected Quest(ILogger<CoreLog> log, Quest quest)
        {
            Log = log;
            ID = quest.ID;
            Title = quest.Title;
            ColorHexString = quest.ColorHexString;
            ImageURL = quest.ImageURL;
            Content = quest.Content;
            IsEnabled = quest.IsEnabled;
            MoreInfoURL = quest.MoreInfoURL;
            VideoURL = quest.VideoURL;
            Paid = quest.Paid;
            Weight = quest.Weight;
            // Levels and Badge are copied by reference, so the clone shares the same array and
            // badge object with the original.
            Levels = quest.Levels;
            PageId = quest.PageId;
            ChapterID = quest.ChapterID;
            Badge = quest.Badge;
        }

        public Quest Clone()
        {
            return new Quest((ILogger<CoreLog>)Log, this);
        }

    }
}
