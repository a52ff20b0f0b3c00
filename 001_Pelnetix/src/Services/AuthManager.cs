/*
 * Wraps sign-up, sign-in and sign-out around the API client, settings and purchase manager given
 * to the constructor. Sign-up returns the API result unchanged, and sign-in also passes the user's
 * email to the purchase manager. Sign-out clears the stored session data, then switches the app's
 * state. Callers add actions to UserDetailsUpdatedListeners, and UserDetailsUpdated runs them in
 * list order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Pelnetix.Models;

using Microsoft.Extensions.Logging;

using WelbeBex.Xplat;

namespace Pelnetix.Services
{
    public class AuthManager : IAuthManager
    {
        public AuthManager(
            ILogger<CoreLog> log,
            IAPIClient apiClient,
            ISettings settings,
            IIAPManager iapManager)
        {
            Log = log;
            APIClient = apiClient;
            Settings = settings;
            IAPManager = iapManager;
        }

        /// <summary>
        /// A public mutable list; adding or removing a listener while UserDetailsUpdated is looping
        /// over it throws.
        /// </summary>
        public List<Action> UserDetailsUpdatedListeners = new List<Action>();

        private ILogger Log { get; }
        private IAPIClient APIClient { get; }
        private ISettings Settings { get; }
        private IIAPManager IAPManager { get; }

        public async Task<Result<UserData>> SignUp(SignUp signUp, bool simulation, CancellationToken cancellationToken)
        {
            return await APIClient.ExecuteSignUpAsync(signUp, simulation, cancellationToken);
        }

        public async Task<Result<UserData>> SignIn(string email, string password, CancellationToken cancellationToken)
        {
            var result = await APIClient.LoadUserAsync(email, password, cancellationToken);
            // Runs whatever the sign-in outcome is; a null result or value passes a null email.
            IAPManager.ProcessUnfinishedTransactions(result?.Value?.User.Email);
            return result;
        }

        public async Task SignOut()
        {
            App.UserData = null;

            Settings.Email = null;
            Settings.Password = null;
            Settings.DidUploadPushNotificationToken = false;

            Mixpanel.Instance.ReloadClient();

            // The state switch runs after a 0.25 delay, and the method itself awaits nothing.
            Async.DoAfter(0.25, () =>
            {
                App.Instance.SwitchToState(App.State.SignUpSignIn);
            });
        }

        public void UserDetailsUpdated()
        {
            foreach (var listener in UserDetailsUpdatedListeners)
            {
                listener();
            }
        }
    }
}
