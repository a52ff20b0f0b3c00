/*
 * Exposes app preferences as typed properties over the shared settings store from Bootstrapper.
 * Each property reads and writes one key on every access, so nothing is cached here. Booleans
 * default to false and strings to null when unset, and the reattempt map is stored as a JSON
 * string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using WelbeBex.Xplat;

namespace Pelnetix.Services
{
    public class Settings : ISettings
    {
        static ISettingsStore settingsStore = Bootstrapper.SettingsStore;

        public bool OnboardingCompleted 
        {
            get { return settingsStore.GetBool(nameof(OnboardingCompleted), false).Value; }
            set { settingsStore.SetBool(nameof(OnboardingCompleted), value); }
        }

        public bool DidPlayInitialSound 
        {
			get { return settingsStore.GetBool("PlayedInitalUserSound", false).Value; }
            set { settingsStore.SetBool("PlayedInitalUserSound", value); }
        }

        public bool StartedSelfAwareness
        {
            get { return settingsStore.GetBool("StartedSelfAwareness", false).Value; }
            set { settingsStore.SetBool("StartedSelfAwareness", value); }
        }

        public string Password
        {
            get { return settingsStore.GetString("Password", null); }
            set { settingsStore.SetString("Password", value); }
        }

        public string Email
        {
            get { return settingsStore.GetString("Email", null); }
            set { settingsStore.SetString("Email", value); }
        }

        public string NativePushToken
        {
            get { return settingsStore.GetString(nameof(NativePushToken), null); }
            set { settingsStore.SetString(nameof(NativePushToken), value); }
        }

        public bool DidUploadPushNotificationToken
        {
            get { return settingsStore.GetBool(nameof(DidUploadPushNotificationToken), false).Value; }
            set { settingsStore.SetBool(nameof(DidUploadPushNotificationToken), value); }
        }

        /// <summary>
        /// The getter deserializes a new dictionary on each read, so changing the returned
        /// dictionary is not saved. Callers must assign it back to persist it.
        /// </summary>
        public Dictionary<string, int> QuestStepsReattempts
        {
            get 
            {
                // An unset key yields an empty string, which JsonConvert turns into null. The ??
                // below then gives an empty map.
                var stepsReattempts = JsonConvert.DeserializeObject<Dictionary<string, int>>(settingsStore.GetString(nameof(QuestStepsReattempts), ""));
                return stepsReattempts ?? new Dictionary<string, int>(); 
            }
            set 
            { 
                var stepsReattemptsJson = JsonConvert.SerializeObject(value);
                settingsStore.SetString(nameof(QuestStepsReattempts), stepsReattemptsJson); 
            }
        }

        /// <summary>
        /// Returns null when the key is unset.
        /// </summary>
        public string GetString(string key)
        {
            return settingsStore.GetString(key, null);
        }

        /// <summary>
        /// A null value removes the key instead of storing it, so a later GetString returns null
        /// again.
        /// </summary>
        public void SetString(string key, string value)
        {
            if (value == null)
            {
                settingsStore.Remove(key);
                return;
            }

            settingsStore.SetString(key, value);
        }
    }
}
