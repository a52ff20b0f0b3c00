/*
 * Stores persisted user flags, credentials, push-token state and per-step reattempt counts, with a
 * generic string get and set by key.
 */
using System.Collections.Generic;

namespace Pelnetix.Services
{
    public interface ISettings
    {
        bool OnboardingCompleted { get; set; }
        bool StartedSelfAwareness { get; set; }
        string? Password { get; set; }
        string? Email { get; set; }
        string? NativePushToken { get; set; }
        bool DidUploadPushNotificationToken { get; set; }
        bool DidPlayInitialSound { get; set; }
        /// <summary>
        /// Reattempt counts are keyed by string, and each holds an int.
        /// </summary>
        Dictionary<string, int> QuestStepsReattempts { get; set; }
        string? GetString(string key);
        void SetString(string key, string value);
    }
}
