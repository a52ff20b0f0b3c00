/*
 * Holds one onboarding entry, a title and a video URL, both read from required JSON keys; a
 * missing key throws KeyNotFoundException.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Models
{
    public class OnboardingItem
    {
        private ILogger Log { get; }

        public string Title { get; private set; }

        public string VideoURL { get; private set; }

        public OnboardingItem(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;
            Title = json.GetProperty("title").GetString()!;
            VideoURL = json.GetProperty("video").GetString()!;
        }
    }
}
