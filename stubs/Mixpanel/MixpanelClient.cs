// Stand-in for Mixpanel's C# client (mixpanel-csharp): MixpanelClient keeps every message it would send in memory.
using System.Reflection;

namespace Mixpanel
{
    /// <summary>A message the client would have sent: Kind is "track", "people_set" or "alias".</summary>
    public sealed record MixpanelMessage(string Kind, string Token, string Event, IReadOnlyDictionary<string, object> Properties);

    public class MixpanelClient
    {
        private static readonly List<MixpanelMessage> messages = new List<MixpanelMessage>();

        private readonly string token;
        private readonly object superProperties;

        /// <summary>
        /// The config argument is ignored in this stub.
        /// </summary>
        public MixpanelClient(string token, object config = null, object superProperties = null)
        {
            this.token = token;
            this.superProperties = superProperties;
        }

        /// <summary>Every message any client has sent, oldest first (a copy).</summary>
        public static IReadOnlyList<MixpanelMessage> Messages { get { lock (messages) { return messages.ToList(); } } }

        public static void ClearMessages() { lock (messages) { messages.Clear(); } }

        /// <summary>Tracks an event; the super properties given at construction go with it.</summary>
        public Task<bool> TrackAsync(string @event, object properties = null)
        {
            var all = ToDictionary(superProperties);
            foreach (var pair in ToDictionary(properties))
            {
                all[pair.Key] = pair.Value;
            }
            return Add("track", @event, all);
        }

        public Task<bool> PeopleSetAsync(object properties) => Add("people_set", null, ToDictionary(properties));

        public Task<bool> AliasAsync(object distinctId, object alias)
            => Add("alias", null, new Dictionary<string, object> { ["distinct_id"] = distinctId, ["alias"] = alias });

        private Task<bool> Add(string kind, string @event, Dictionary<string, object> properties)
        {
            lock (messages)
            {
                messages.Add(new MixpanelMessage(kind, token, @event, properties));
            }
            // This stub always returns true and sends nothing; the real client posts each message
            // to Mixpanel over HTTP, and its result reflects whether that succeeded.
            return Task.FromResult(true);
        }

        private static Dictionary<string, object> ToDictionary(object properties)
        {
            var result = new Dictionary<string, object>();
            if (properties is IDictionary<string, object> dictionary)
            {
                foreach (var pair in dictionary)
                {
                    result[pair.Key] = pair.Value;
                }
            }
            else if (properties != null)
            {
                foreach (var property in properties.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    result[property.Name] = property.GetValue(properties);
                }
            }
            return result;
        }
    }
}
