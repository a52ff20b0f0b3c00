/*
 * Android home tab that shows an email-confirmation banner above a container holding one of two
 * child dashboards, chosen by Settings.StartedSelfAwareness. OnViewLoadedShared builds the views
 * and registers FlowManager listeners, and OnViewUnloadedShared removes them. OnViewLoadedNative
 * lays out the views CreateViews made and uploads the push token if it has not been saved yet.
 * OnAfterViewLoadedShared places the right child dashboard and sets the banner's visibility.
 * OnCompleteListener handles a finished Play Core review-info task by launching the in-app review
 * flow.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Runtime;
using Android.Views;
using Android.OS;

using Com.Google.Android.Play.Core.Review;
using Com.Google.Android.Play.Core.Tasks;

using Pelnetix.Services;
using Pelnetix.Views;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Settings = Pelnetix.Services.Settings;
using System.Threading;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Microsoft.Extensions.DependencyInjection;
using Mixpanel;
using System.Threading.Tasks;

namespace Pelnetix.Controllers
{
    /// <summary>
    /// Receives a completed Play Core task; on success it reads the ReviewInfo result and starts
    /// the review flow with the manager given at construction.
    /// </summary>
    public class OnCompleteListener : Java.Lang.Object, Com.Google.Android.Play.Core.Tasks.IOnCompleteListener
    {
        private readonly IReviewManager _reviewManager;

        private ReviewInfo review = null;

        public void OnComplete(Com.Google.Android.Play.Core.Tasks.Task tsk)
        {
            // Every exception is swallowed, so a failed request or launch leaves no log and simply
            // shows no review.
            try
            {
                if (tsk.IsSuccessful)
                {
                    // GetResult needs the Java class object of ReviewInfo to unwrap the task's
                    // result before the cast.
                    review = (ReviewInfo)tsk.GetResult(Java.Lang.Class.FromType(typeof(ReviewInfo)));
                    
                    // A fresh listener with the same manager is attached to the launch task, so
                    // this same OnComplete runs again when the review flow finishes.
                    _reviewManager.LaunchReviewFlow((Activity)App.Activity, review).AddOnCompleteListener(new OnCompleteListener(_reviewManager));
                }
            }
            catch (System.Exception)
            {
            }
        }

        public OnCompleteListener(IReviewManager reviewManager)
        {
            _reviewManager = reviewManager;
        }
    }

    /// <summary>
    /// Controller containing the Dashboard, Home or Portal feature of the app.
    /// </summary>
    public class DashboardController : ViewController
    {
        private FirstUseDashboardController firstTimeChildController;
        private RegularDashboardController normalChildController;
        private ViewController currentChildController;
        private WelbeBex.Xplat.UI.IContainerView childControllerContainerView;
        private NotificationView notificationView;

        public DashboardController()
        {
            TabBarItem.Image = WelbeBex.Xplat.UI.Image.FromBundle("tab_home")
                .TintedImage(BrandColour.Stone2);
            TabBarItem.SelectedImage = WelbeBex.Xplat.UI.Image.FromBundle("tab_home")
                .TintedImage(BrandColour.Orange1);
            TabBarItem.Title = Strings.TabLabelHome;
            NavigationItem.Title = Strings.DashboardControllerTitle;
        }
        
        /// <summary>
        /// Saves the device ID to the API so PushNotifications can be sent to the device.
        /// </summary>
        /// <param name="deviceTokenString">The device token string.</param>
        private void SaveDevice(string deviceTokenString)
        {
            // The host's device identifier is the key the API stores the push token under.
            string deviceID = WelbeBex.Xplat.Bootstrapper.HostInfo.DeviceIdentifier;

            // Sent to the API as the string "2".
            int platform = 2;

            // The upload runs through DoOnMain, so SaveDevice returns before the API call
            // finishes.
            WelbeBex.Xplat.Async.DoOnMain(async () =>
            {
                try
                {
                    var cts = new CancellationTokenSource();

                    await App.Instance.ServiceProvider
                        .GetRequiredService<IAPIClient>()
                        .UpsertDeviceToken(deviceID, platform.ToString(), deviceTokenString, cts.Token);

                    // The flag is set only after the upsert succeeds, so a failure leaves it false
                    // and the next OnViewLoadedNative tries again.
                    Settings.DidUploadPushNotificationToken = true;
                }
                catch (Exception ex)
                {
                    // Failures are logged and not rethrown, so the screen keeps working without a
                    // saved token.
                    Log.Error(
                        $"Exception thrown attempting to upsert Android device with ID {deviceID}", ex);
                }
            });
        }
        
        /// <summary>
        /// Whether the receiver is on first time display mode.
        /// </summary>
        /// <value>true if is first time controller; otherwise, false.</value>
        public bool IsDisplayingFirstTimeChildController
        {
            get
            {
                // False until SwitchToDisplayMode has placed a first child controller.
                return currentChildController is FirstUseDashboardController;
            }
        }
        
        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();

            CreateViews();
            ConfigureNavigationBar();

            // Registered on load and removed in OnViewUnloadedShared; the matching delegates keep
            // an unloaded controller from receiving tab switches or user-data updates.
            FlowManager.SwitchToTabBarControllerListeners.Add(SwitchToSkillsQuestController);
            FlowManager.UserDataUpdatedListeners.Add(UpdateEmailValidationViewsNative);
        }

        public override void OnViewUnloadedShared()
        {
            base.OnViewUnloadedShared();

            FlowManager.SwitchToTabBarControllerListeners.Remove(SwitchToSkillsQuestController);
            FlowManager.UserDataUpdatedListeners.Remove(UpdateEmailValidationViewsNative);
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);

            Mixpanel.Instance.Track("Home Screen Viewed", new
            {
                OS = App.Instance.OperatingSystemName,
                DistinctId = Mixpanel.Instance.DistinctId
            });
        }
        
        public override void OnAfterViewLoadedShared()
        {
            base.OnAfterViewLoadedShared();
            
            // Runs after CreateViews, because SwitchToDisplayModeNative adds child views to the
            // container that CreateViews made.
            SwitchToDisplayMode();
            UpdateEmailValidationViewsNative();
        }
        
        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();
            CreateSubviewsNative();

            // Uses the token already stored in settings; the flag stays false until an upload
            // succeeds.
            if (!Settings.DidUploadPushNotificationToken)
            {
                // New device token hasn't been saved to the API.
                SaveDevice(Settings.NativePushToken);
            }
        }

        public void CreateViews()
        {
            // Holds whichever child dashboard is current; CreateSubviewsNative places it below the
            // banner.
            childControllerContainerView = this.CreateView<IContainerView>();

            notificationView = this.CreateView<NotificationView>(view =>
            {
                view.BackgroundColour = WelbeBex.Xplat.UI.Colour.White;

                // Starts hidden; UpdateEmailValidationViewsNative sets the real visibility from
                // the user's validation state.
                view.IsHidden = true;
                view.Title = "Confirm your email address to earn 100 bonus points";
                view.Icon = WelbeBex.Xplat.UI.Image.FromBundle("mail_outline");
                view.ButtonActioned = async () =>
                {
                    var cancellationTokenSource = new CancellationTokenSource();
                    // The boolean result of the resend request decides whether the information or
                    // the error alert is shown.
                    if (await AppData.ResendEmailValidation(App.UserData.User.Email, cancellationTokenSource.Token))
                    {
                        await new WelbeBex.Xplat.UI.Alert()
                        {
                            Mode = WelbeBex.Xplat.UI.AlertMode.Information,
                            Title = "Check your inbox",
                            Message = $"We've sent an email to:\n{App.UserData.User.Email}\n\nTap the link in the email to confirm your email address.\n\nDidn’t get the email?\n\nCheck your spam/junk folder and check we have the correct email (as shown above). If it’s incorrect, you can edit it in your profile.",
                            PrimaryButton = Strings.AlertButtonLabelOK
                        }.OpenAsync(this);
                    }
                    else
                    {
                        await new WelbeBex.Xplat.UI.Alert()
                        {
                            Mode = WelbeBex.Xplat.UI.AlertMode.Error,
                            Title = "Could not verify email",
                            Message = "An error has occured, please try again later.",
                            PrimaryButton = Strings.AlertButtonLabelOK
                        }.OpenAsync(this);
                    }
                };
            });
        }

        /// <summary>
        /// Creates the subviews on the native platform.
        /// </summary>
        private void CreateSubviewsNative()
        {
            // Vertical stack filling the root view: banner on top, child container below, both
            // sized to their content height.
            var mainLayout = new Android.Widget.LinearLayout(Activity);
            mainLayout.Orientation = Android.Widget.Orientation.Vertical;
            
            ((Android.Views.ViewGroup)View).AddView(mainLayout, Android.Widget.LinearLayout.LayoutParams.MatchParent, Android.Widget.LinearLayout.LayoutParams.MatchParent);

            // notificationView and childControllerContainerView must already exist, so CreateViews
            // has to have run first.
            mainLayout.AddView(notificationView.AsNative(), Android.Widget.LinearLayout.LayoutParams.MatchParent, Android.Widget.LinearLayout.LayoutParams.WrapContent);
            mainLayout.AddView(childControllerContainerView.AsNative(), Android.Widget.LinearLayout.LayoutParams.MatchParent, Android.Widget.LinearLayout.LayoutParams.WrapContent);
        }

        private void ConfigureNavigationBar()
        {
        }
        
        public void SwitchToDisplayMode()
        {
            var oldController = currentChildController;
            
            // The cast gives both branches of the conditional one type; the chosen field is null
            // until that dashboard has been built once.
            var newController = Settings.StartedSelfAwareness ?
                (ViewController)normalChildController : firstTimeChildController;

            // If the flag still picks the same dashboard type as the current one, nothing changes;
            // this is the usual case on repeat calls.
            if (oldController != null && 
                newController != null && 
                newController.GetType() == oldController.GetType())
            {
                return;
            }
            
            // The missing dashboard is built and cached in its field, so later switches reuse the
            // same controller and its view.
            if (newController == null)
            {
                newController = Settings.StartedSelfAwareness ?
                    normalChildController = new RegularDashboardController()
                    : firstTimeChildController = new FirstUseDashboardController();
            }

            SwitchToDisplayModeNative(oldController, newController);
        }

        private void SwitchToDisplayModeNative(ViewController oldChildController, 
            ViewController newChildController)
        {
            // First switch: the container is empty, so the child is attached, its view added full
            // size, and it becomes current.
            if (oldChildController == null)
            {
                // No controller was already loaded into the container.
                AddChildController(newChildController);
                childControllerContainerView.AsNative<XContainerView>().AddView(newChildController.View, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
                newChildController.DidMoveToParentController(this);
                currentChildController = newChildController;
                return;
            }

            // A dashboard shown before keeps its parent, so it is only re-attached when it has
            // none.
            if (newChildController.ParentController == null)
            {
                AddChildController(newChildController);
            }

            // The old child's view is not removed; the new one is either added on top or brought
            // to the front, hiding the other.
            if (newChildController.View.Parent == null)
            {
                // Container doesn't know about this controller's View yet
                childControllerContainerView.AsNative<XContainerView>().AddView(newChildController.View, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
                newChildController.DidMoveToParentController(this);
            }
            else
            {
                newChildController.View.BringToFront();
            }

            currentChildController = newChildController;
        }
        
        /// <summary>
        /// Index 1 selects the second tab and then opens the upcoming skills-quest view; index 2
        /// only selects the third tab; other indexes do nothing.
        /// </summary>
        protected void SwitchToSkillsQuestController(int index)
        {
            // Without a tab bar controller there is no tab to switch to, so the request is
            // ignored.
            if (TabBarController == null)
            {
                return;
            }
            
            switch (index)
            {
                case 1:
                    if (TabBarController.SelectedIndex != 1)
                    {
                        TabBarController.SelectedIndex = 1;
                    }

                    // The call into SkillsQuestController runs after a delay of 0.2 instead of
                    // right after the tab change.
                    WelbeBex.Xplat.Async.DoAfter(0.2, () =>
                    {
                        ((TabBarController.Controllers[index] as NavigationController).Controllers[0] as SkillsQuestController)
                            .SwitchToSkillsQuestUpcoming();
                    });
                    break;
                case 2:
                    if (TabBarController.SelectedIndex != 2)
                    {
                        TabBarController.SelectedIndex = 2;
                    }
                    break;
            }
        }

        private void UpdateEmailValidationViewsNative()
        {
            // Gone removes the banner from the layout entirely, so the child container moves up;
            // Visible shows it while the email is unconfirmed.
            notificationView.AsNative().Visibility = App.UserData.User.IsValidated ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;
        }
    }
}
