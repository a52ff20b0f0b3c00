/*
 * Reads a badge from a JSON object in which every key is optional. A missing key leaves its
 * property null. The id may arrive as a JSON string or a number, and either way it is stored as a
 * string.
 */
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Pelnetix.Models;

public class Badge
{
    public Badge(ILogger<CoreLog> log, JsonElement json)
    {
        this.Log = log;

        JsonElement titleElement;
        if (json.TryGetProperty("title", out titleElement))
        {
            BadgeTitle = titleElement.GetString();
        }

        JsonElement imageElement;
        if (json.TryGetProperty("image", out imageElement))
        {
            BadgeImageURL = imageElement.GetString();
        }

        JsonElement contentElement;
        if (json.TryGetProperty("content", out contentElement))
        {
            BadgeContent = contentElement.GetString();
        }

        JsonElement idElement;
        if (json.TryGetProperty("id", out idElement))
        {
            // A string element yields its text through ToString. Any other kind goes to GetInt64,
            // which throws for non-numbers, fractions or values outside the long range. For
            // example, the number 42 becomes "42".
            if (idElement.ValueKind == JsonValueKind.String)
            {
                Id = idElement.ToString();
            }
            else
            {
                Id = idElement.GetInt64().ToString();
            }

        }

    }

    private ILogger Log { get; }

    public string? Id { get; private set; }

    public string? BadgeTitle { get; private set; }

    public string? BadgeImageURL { get; private set; }

    public string? BadgeContent { get; private set; }

}
