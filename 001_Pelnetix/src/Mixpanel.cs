/*
 * Wraps a Mixpanel analytics client in a lazily created shared instance tied to a distinct id. The
 * id is the signed-in user's Uuid, or a fresh GUID when no user exists; AssignAlias later links
 * that GUID to the user's Uuid, and Track sends events.
 */
using System;

namespace Pelnetix
{
    //https://mixpanel.com/help/reference/c-sharp

    public class Mixpanel
    {
        private const string ProjectToken = "YOUR_MIXPANEL_PROJECT_TOKEN";

        private readonly global::Mixpanel.MixpanelClient mixpanelClient;

        private static Mixpanel _instance;
        public static Mixpanel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Mixpanel();
                }

                return _instance;
            }
        }

        public String DistinctId;

        /// <summary>
        /// Passes DistinctId as the client's super properties, so it is attached to each message
        /// this client sends.
        /// </summary>
        private Mixpanel()
        {
            var user = App.UserData?.User;
            if (user != null)
            {
                DistinctId = user.Uuid;
                mixpanelClient = new global::Mixpanel.MixpanelClient(ProjectToken, null, new { DistinctId });
                mixpanelClient.PeopleSetAsync(new { DistinctId, user.Username, user.Email });
            }
            else
            {
                DistinctId = Guid.NewGuid().ToString();
                mixpanelClient = new global::Mixpanel.MixpanelClient(ProjectToken, null, new { DistinctId });
            }
            
        }

        /// <summary>
        /// Existing references to the old Instance keep their old client; only later Instance reads
        /// see the rebuilt one.
        /// </summary>
        public void ReloadClient()
        {
            _instance = new Mixpanel();
        }

        public void AssignAlias()
        {
            // Without a user this does nothing; otherwise the alias is sent before DistinctId
            // switches, so the old id is linked to the Uuid.
            var user = App.UserData?.User;
            if (user != null)
            {
                mixpanelClient.AliasAsync(DistinctId, user.Uuid);
                DistinctId = user.Uuid;
                mixpanelClient.PeopleSetAsync(new { DistinctId, user.Username, user.Email });
            }
        }

        public void Track(string @event, object properties = null)
        {
            // The returned task is not awaited, so Track returns before sending completes.
            mixpanelClient.TrackAsync(@event, properties);
        }
    }
}
