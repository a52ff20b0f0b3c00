/*
 * Holds one user reflection or action, either read from a server JSON object or built locally, and
 * writes it as a JSON request body with tags. The JSON constructor requires id, title, content,
 * tags, user_id and created. It reads is_action, is_reflection, parent_id and group_id only when
 * they are present. The local constructor sets group, parent, title, content and tags, and leaves
 * ID, UserID and CreationDate at their defaults. GetCreationDateFormatted turns the age of
 * CreationDate into the same relative phrases as UserNote.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Pelnetix.Models
{
    public class UserReflection
    {
        public UserReflection(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;

            ID = json.GetProperty("id").GetString();
            Title = json.GetProperty("title").GetString();
            Content = json.GetProperty("content").GetString();
            var tags = new List<string?>();

            // tags must be a JSON array, or EnumerateArray throws InvalidOperationException. A
            // null entry is kept as a null tag.
            foreach (var entry in json.GetProperty("tags").EnumerateArray())
            {
                tags.Add(entry.GetString());
            }
            Tags = tags.ToArray();

            // The Null check leaves the flag null for JSON null; any other non-boolean value makes
            // GetBoolean throw.
            if (json.TryGetProperty("is_action", out var isAction) && isAction.ValueKind != JsonValueKind.Null)
            {
                IsAction = isAction.GetBoolean();
            }
            if (json.TryGetProperty("is_reflection", out var isReflection) && isReflection.ValueKind != JsonValueKind.Null)
            {
                IsReflection = isReflection.GetBoolean();
            }
            if (json.TryGetProperty("parent_id", out var parentIdProperty))
            {
                ParentId = parentIdProperty.GetString();
            }
            if (json.TryGetProperty("group_id", out var groupIdProperty))
            {
                GroupId = groupIdProperty.GetString();
            }
            UserID = json.GetProperty("user_id").GetString();

            var createdString = json.GetProperty("created").GetString();
            // created must match this exact invariant-culture layout, or ParseExact throws
            // FormatException.
            CreationDate = DateTime.ParseExact(createdString, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        public UserReflection(ILogger log, string? groupId, string? parentId,string? title, string? content, string[]? tags)
        {
            Log = log;

            ParentId = parentId;
            GroupId = groupId;
            Title = title;
            Content = content;
            // A null tags argument becomes an empty array, so GetJSONString writes "tags":[].
            Tags = tags ?? new string[0];
        }

        private ILogger Log { get; }

        public string? ID { get; private set; }
        public string? Title { get; private set; }
        public string? Content { get; private set; }
        public string[]? Tags { get; private set; }
        public bool? IsAction { get; private set; }
        public bool? IsReflection { get; private set; }
        public string? ParentId { get; private set; }
        public string? GroupId { get; private set; }
        public string? UserID { get; private set; }
        public DateTime CreationDate { get; private set; }

        public string GetJSONString()
        {
            // This replaces quotes in the Title property itself, so Title changes after the first
            // call. Calling the method again gives the same result because no straight quotes
            // remain.
            Title = Title!.Replace("\"", "”");
            string content = Content!;
            content = content.Replace("\"", "”");
            // Doubling backslashes before converting newlines keeps the inserted \n from being
            // doubled. Title only gets the quote replacement.
            content = content.Replace("\\", "\\\\");
            content = content.Replace("\n", "\\n");

            string tagsString = "";
            int i = 0;
            foreach (var tag in Tags!)
            {
                tagsString += "\"" + tag + "\"";
                // The comma goes after every tag except the last. Example: tags a and b give
                // "a","b". Tags are written as they are, without escaping.
                tagsString += i == Tags!.Length - 1 ? "" : ",";
                i++;
            }

            string jsonString = "";
            jsonString += "{";
            jsonString += $"\"title\":\"{ Title }\",";
            jsonString += $"\"content\":\"{ content }\",";
            // A null ParentId or GroupId is written as an empty string value.
            jsonString += $"\"parent_id\":\"{ ParentId }\",";
            jsonString += $"\"group_id\":\"{ GroupId }\",";
            jsonString += $"\"tags\":[{ tagsString }]";
            jsonString += "}";

            return jsonString;
        }

        public string GetCreationDateFormatted()
        {
            // The age is measured against local time, and the phrase thresholds match UserNote:
            // for example, 100 seconds gives "a minute ago" and 30 hours gives "yesterday".
            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - CreationDate.Ticks);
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
                int months = Convert.ToInt32(Math.Floor((double)ts.Days / 30));
                return months <= 1 ? "one month ago" : months + " months ago";
            }
            else
            {
                int years = Convert.ToInt32(Math.Floor((double)ts.Days / 365));
                return years <= 1 ? "one year ago" : years + " years ago";
            }
        }
    }
}
