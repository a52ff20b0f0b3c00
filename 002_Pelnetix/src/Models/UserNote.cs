/*
 * Holds one user note, either read from a server JSON object or built locally from an ID, parent
 * and content, and writes it back out as a JSON request body. The JSON constructor reads every
 * field from required properties except the optional parent. The local constructor sets only ID,
 * parent, content and a local-time update stamp. GetCreationDateFormatted compares CreationDate
 * with the current local time and returns a relative phrase such as "5 minutes ago".
 */
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using System.Text.Json;

namespace Pelnetix.Models
{
    public class UserNote
    {
        public UserNote(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;

            // id, content, user_id, created and updated are required; GetProperty throws
            // KeyNotFoundException when one is absent, and the note is not built.
            ID = json.GetProperty("id").GetString();
            Content = json.GetProperty("content").GetString();
            // parent_id is optional, and a JSON null value leaves ParentId null.
            if (json.TryGetProperty("parent_id", out var parentIdProperty))
            {
                ParentId = parentIdProperty.GetString();
            }
            UserID = json.GetProperty("user_id").GetString();

            var createdString = json.GetProperty("created").GetString();
            // ParseExact with the invariant culture accepts only this layout; any other layout
            // throws FormatException. The result has DateTimeKind.Unspecified.
            CreationDate = DateTime.ParseExact(createdString, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            var updatedString = json.GetProperty("updated").GetString();
            UpdatedDate = DateTime.ParseExact(updatedString, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        public UserNote(ILogger log, string? id, string? parentId, string content)
        {
            Log = log;

            ID = id;
            ParentId = parentId;
            Content = content;
            // Only UpdatedDate is stamped, so CreationDate keeps DateTime.MinValue for notes built
            // this way.
            UpdatedDate = DateTime.Now;
        }

        private ILogger Log { get; }

        public string? ID { get; private set; }
        public string? Content { get; private set; }
        public string? ParentId { get; private set; }
        public string? UserID { get; private set; }
        public DateTime CreationDate { get; private set; }
        public DateTime UpdatedDate { get; private set; }

        /// <summary>
        /// Builds the request body by hand, so only double quotes, backslashes and newlines are altered;
        /// tabs and other control characters pass through as they are.
        /// </summary>
        public string GetJSONString()
        {
            string content = Content!;
            // Straight double quotes become a typographic quote rather than an escape sequence, so
            // no character of the note can end the JSON string early.
            content = content.Replace("\"", "”");
            // Backslashes are doubled before newlines become \n, so the backslash that the newline
            // step adds is not doubled again.
            content = content.Replace("\\", "\\\\");
            content = content.Replace("\n", "\\n");

            string jsonString = "";
            jsonString += "{";
            // The same escaped content is sent as both title and content.
            jsonString += $"\"title\":\"{ content }\",";
            jsonString += $"\"content\":\"{ content }\",";
            // A null ParentId interpolates as an empty string, giving "parent_id":"".
            jsonString += $"\"parent_id\":\"{ ParentId }\"";
            jsonString += "}";

            return jsonString;
        }
        
        public string GetCreationDateFormatted()
        {
            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - CreationDate.Ticks);
            // Example: for a note created 50 minutes ago, delta is 3000, which is not under 45*60,
            // so the method returns "an hour ago".
            double delta = Math.Abs(ts.TotalSeconds);

            if (delta < 60)
            {
                return ts.Seconds == 1 ? "one second ago" : ts.Seconds + " seconds ago";
            }
            if (delta < 120)
            {
                return "a minute ago";
            }
            if (delta < 45 * 60)
            {
                return ts.Minutes + " minutes ago";
            }
            if (delta < 90 * 60)
            {
                return "an hour ago";
            }
            if (delta < 24 * 60 * 60)
            {
                return ts.Hours + " hours ago";
            }
            if (delta < 48 * 60 * 60)
            {
                return "yesterday";
            }
            if (delta < 30 * 24 * 60 * 60)
            {
                return ts.Days + " days ago";
            }
            if (delta < 12 * 30 * 24 * 60 * 60)
            {
                // Example: at 40 days, months = floor(40/30) = 1, which gives "one month ago".
                int months = Convert.ToInt32(Math.Floor((double)ts.Days / 30));
                return months <= 1 ? "one month ago" : months + " months ago";
            }
            else
            {
                // Between 360 and 364 days, years is floor(days/365) = 0, which the <= 1 test also
                // turns into "one year ago".
                int years = Convert.ToInt32(Math.Floor((double)ts.Days / 365));
                return years <= 1 ? "one year ago" : years + " years ago";
            }
        }
    }
}
