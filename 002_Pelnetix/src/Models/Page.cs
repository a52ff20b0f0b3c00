/*
 * Builds a content page from a JSON object. id, content, title, template and the boolean
 * show_in_menu are required, and redirect is optional.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Models
{
    public class Page
    {
        private ILogger Log { get; }

        public string Id { get; private set; }

        public string ContentHTML { get; private set; }

        public string HTMLTemplate { get; private set; }

        public string? RedirectURL { get; private set; }

        public bool ShowInMenu { get; private set; }
        
        public string Title { get; private set; }

        public Page(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;
            Id = json.GetProperty("id").GetString()!;
            ContentHTML = json.GetProperty("content").GetString()!;
            Title = json.GetProperty("title").GetString()!;
            // show_in_menu must be JSON true or false; any other kind makes GetBoolean throw
            // InvalidOperationException.
            ShowInMenu = json.GetProperty("show_in_menu").GetBoolean();
            HTMLTemplate = json.GetProperty("template").GetString()!;

            // RedirectURL stays null when redirect is absent, and is also null when the key holds
            // JSON null.
            if(json.TryGetProperty("redirect", out JsonElement redirectUrl))
            {
                RedirectURL = redirectUrl.GetString();
            }
        }
    }
}
