using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Pelnetix.Controllers;
using Pelnetix.Models;
using Pelnetix.Services;
using WelbeBex.Graphics.Icons;
using WelbeBex.Graphics.Icons.MaterialDesign;
using WelbeBex.Logging.LogDNA;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix
{
    /// <summary>
    /// The Android application: builds the app's services, holds the signed-in user's data and
    /// switches between onboarding, sign-up/sign-in and the main tabs.
    /// </summary>
    [Application]
    public class App : Application
    {
        public enum State { Onboarding, SignUpSignIn, Main }

        public static App Instance { get; private set; }

        /// <summary>
        /// The launcher activity every controller is shown in.
        /// </summary>
        public static Activity Activity { get; private set; }

        /// <summary>
        /// The signed-in user's data; null while nobody is signed in.
        /// </summary>
        public static UserData UserData { get; set; }

        public IServiceProvider ServiceProvider { get; private set; }

        public string OperatingSystemName => "Android";

        public event EventHandler AppEnteredForeground;
        public event EventHandler AppEnteredBackground;

        /// <summary>
        /// A link the app was opened with, handled once the main tabs show.
        /// </summary>
        private string pendingLink;

        public App() { }

        public App(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override void OnCreate()
        {
            base.OnCreate();
            Instance = this;

            Log.Configure();

            var services = new ServiceCollection();
            services.AddLogging(builder => builder.AddLogDNA("YOUR_LOGDNA_INGESTION_KEY", "Pelnetix"));
            services.AddSingleton<Microsoft.Extensions.Logging.ILogger>(provider => provider.GetRequiredService<ILogger<CoreLog>>());
            services.AddSingleton<IRuntime, AndroidRuntime>();
            services.AddSingleton<ISettings, Settings>();
            services.AddSingleton<IAPIClient, APIClient>();
            services.AddSingleton<IAppData, AppData>();
            services.AddSingleton<IIAPManager, IAPManager>();
            services.AddSingleton<IAuthManager, AuthManager>();
            services.AddSingleton<IXIconSource, MaterialDesignExtended>();
            services.AddSingleton<XIconService>();
            ServiceProvider = services.BuildServiceProvider();
            Bootstrapper.ServiceProvider = ServiceProvider;

            // Screens that send the user to another tab do it through FlowManager; the main tabs on
            // show then switch.
            FlowManager.SwitchToTabBarControllerListeners.Add(index =>
            {
                if ((Activity as BaseActivity)?.ContentController is MainController main)
                {
                    main.SelectedIndex = index;
                }
            });
        }

        public void SwitchToState(State state)
        {
            XViewController controller = state switch
            {
                State.Onboarding => new OnboardingController(),
                State.SignUpSignIn => new NavigationController(new SignupSignInController()),
                _ => new MainController(),
            };

            ((BaseActivity)Activity).SetContentController(controller);
        }

        /// <summary>
        /// Reloads the signed-in user's data from the server and tells every listener.
        /// </summary>
        public async Task UpdateUserData()
        {
            var result = await ServiceProvider.GetRequiredService<IAPIClient>().GetUserData(CancellationToken.None);

            if (result.Error == null)
            {
                UserData = result.Value;
                FlowManager.Shared.UserDataUpdated();
            }
        }

        /// <summary>
        /// Opens what a link in the app's content points to: a tab, the profile, a page, or else
        /// the browser.
        /// </summary>
        public void HtmlLinkActioned(string link)
        {
            if (!DeepLink.TryParse(link, out var deepLink))
            {
                OpenBrowser(link);
                return;
            }

            var root = ((BaseActivity)Activity).ContentController;

            switch (deepLink.Type)
            {
                case DeepLinkType.Tab when root is MainController main:
                    var tab = Array.IndexOf(new[] { "home", "skills", "compass", "reflections" }, deepLink.Id.ToLower());
                    if (tab >= 0)
                    {
                        main.SelectedIndex = tab;
                    }
                    break;

                case DeepLinkType.App when deepLink.Id == "profile":
                    root.PresentController(new ModalDeepLinkNavigationController(new ProfileController()), true);
                    break;

                case DeepLinkType.App when deepLink.Id == "page":
                    OpenPage(link.Split('/').Last(), root);
                    break;

                case DeepLinkType.Page:
                    OpenPage(deepLink.Id, root);
                    break;
            }
        }

        private void OpenPage(string pageID, XViewController root)
        {
            var page = ServiceProvider.GetRequiredService<IAppData>().Pages?.FirstOrDefault(p => p.Id == pageID);

            if (page != null)
            {
                root.PresentController(new ModalDeepLinkNavigationController(new PageDetailController(page, true)), true);
            }
        }

        /// <summary>
        /// Handles the link the app was opened with, once the main tabs show.
        /// </summary>
        public void HandlePendingColdBootNotification()
        {
            var link = pendingLink;
            pendingLink = null;

            if (link != null)
            {
                HtmlLinkActioned(link);
            }
        }

        public void OpenBrowser(string url)
        {
            Activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
        }

        public void OpenExternalUrl(string url) => OpenBrowser(url);

        public void OpenEmailComposer(string address, string subject, string body)
        {
            var intent = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse("mailto:" + address));
            intent.PutExtra(Intent.ExtraSubject, subject);
            intent.PutExtra(Intent.ExtraText, body);

            Activity.StartActivity(Intent.CreateChooser(intent, subject));
        }

        /// <summary>
        /// The launcher activity: it shows LaunchController, which moves the app on to its next
        /// state once the app data has loaded.
        /// </summary>
        [Activity(MainLauncher = true, Theme = "@style/AppTheme")]
        public class AppActivity : BaseActivity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                App.Activity = this;
                Instance.pendingLink = Intent?.DataString;
                SetContentController(new LaunchController());
            }

            protected override void OnNewIntent(Intent intent)
            {
                base.OnNewIntent(intent);

                if (intent?.DataString != null)
                {
                    Instance.HtmlLinkActioned(intent.DataString);
                }
            }

            protected override void OnResume()
            {
                base.OnResume();
                Instance.AppEnteredForeground?.Invoke(this, EventArgs.Empty);
            }

            protected override void OnPause()
            {
                base.OnPause();
                Instance.AppEnteredBackground?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
