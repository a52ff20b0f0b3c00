/*
 * Turns one JSON object into an achievement record holding required string fields and an optional
 * date. It also gives a display form of that date. Equality compares only Id, so two instances
 * built from different JSON with the same id count as equal.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using System.Globalization;

namespace Pelnetix.Models;

public class Achievement: IEquatable<Achievement>
{
    public Achievement(ILogger<CoreLog> log, JsonElement json)
    {
        this.Log = log;

        // Each of these keys must exist. GetProperty throws KeyNotFoundException when a key is
        // missing, and GetString throws when the value is neither a string nor null. A JSON null
        // slips past the null-forgiving operator as null.
        this.Id = json.GetProperty("id").GetString()!;
        this.Intro = json.GetProperty("intro_rtf").GetString()!;
        this.Content = json.GetProperty("content_rtf").GetString()!;
        this.Title = json.GetProperty("title").GetString()!;
        this.ImageURL = json.GetProperty("image").GetString()!;
        this.QuestID = json.GetProperty("quest_id").GetString()!;
        this.MinScore = json.GetProperty("min_score").GetString()!;

        JsonElement dateElement;
        // The date key is optional. When it is absent, Date stays null.
        if (json.TryGetProperty("date", out dateElement))
        {
            Date = dateElement.GetString();
        }
    }

    private ILogger Log { get; }

    public string Id { get; private set; }

    public string Intro { get; private set; }

    public string Content { get; private set; }

    public string ImageURL { get; private set; }

    public string MinScore { get; private set; }

    public string QuestID { get; private set; }

    public string? Date { get; private set; }

    public string Title { get; private set; }

    public string DateFormatted()
    {
        string? dateString = this.Date;
        string format = "yyyy-MM-dd";
        DateTime result;

        // Only an exact year-month-day value with four, two and two digits parses. It is then
        // shown as day, full month name and year. The month name comes from the current culture,
        // because the interpolation passes none. A null, empty or differently shaped Date gives an
        // empty string.
        if (DateTime.TryParseExact(dateString, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
        {
            return $"{result:dd MMMM yyyy}";
        }

        return "";
    }

    public bool Equals(Achievement? other)
    {
        // Ordinal string comparison of the two Ids. A null other compares this Id against null.
        return this.Id == other?.Id;
    }
}
