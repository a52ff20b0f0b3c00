using System.Reflection;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Views;
using Microsoft.Extensions.DependencyInjection;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// A screen: its view, made when first asked for, and the lifecycle the subclasses override.
    /// Loading runs OnViewLoadedShared, OnViewLoadedNative, OnAfterViewLoadedShared,
    /// OnAfterViewLoadedNative; showing runs OnViewAppearing* then OnViewAppeared*; hiding runs
    /// OnViewDisappearing* then OnViewDisappeared*; unloading runs OnViewUnloaded* (each Shared,
    /// then Native). Containers (navigation, tabs, added children) pass showing and hiding on to
    /// the children whose views they show.
    /// </summary>
    public class XViewController : IViewController
    {
        enum Appearance { Disappeared, Appearing, Appeared, Disappearing }

        static readonly ConditionalWeakTable<Activity, XViewController> roots = new ConditionalWeakTable<Activity, XViewController>();

        readonly List<XViewController> childControllers = new List<XViewController>();
        XContainerView view;
        Appearance appearance;

        /// <summary>The controller that presented this one (kept after it is dismissed).</summary>
        XViewController presentingController;

        /// <summary>On a presented controller: the screen it covers.</summary>
        XViewController presentedOver;

        /// <summary>On a screen (root or presented): the controller presented over it.</summary>
        XViewController presentedController;

        public XViewController(Activity activity)
        {
            Activity = activity;
        }

        public Activity Activity { get; }

        string title;

        /// <summary>
        /// The controller's title; setting it sets the navigation item's title too, so a shown bar follows it.
        /// </summary>
        public string Title { get => title; set { title = value; NavigationItem.Title = value; } }

        public NavigationItem NavigationItem { get; } = new NavigationItem();

        public TabBarItem TabBarItem { get; } = new TabBarItem();

        public XViewController ParentController { get; private set; }

        public XNavigationController NavigationController => Ancestor<XNavigationController>();

        public XTabBarController TabBarController => Ancestor<XTabBarController>();

        /// <summary>
        /// The controller that presented this one, or the one containing it.
        /// </summary>
        public XViewController PresentingController => Screen.presentingController;

        public bool IsViewLoaded => view != null;

        public XContainerView View
        {
            get
            {
                if (view == null)
                {
                    view = new XContainerView(Activity) { Id = Android.Views.View.GenerateViewId() };
                    OnViewCreated();
                    OnViewLoadedShared();
                    OnViewLoadedNative();
                    OnAfterViewLoadedShared();
                    OnAfterViewLoadedNative();
                }
                return view;
            }
        }

        #region Lifecycle

        public virtual void OnViewLoadedShared() { }
        public virtual void OnViewLoadedNative() { }
        public virtual void OnAfterViewLoadedShared() { }
        public virtual void OnAfterViewLoadedNative() { }
        public virtual void OnViewAppearingShared(bool animated) { }
        public virtual void OnViewAppearingNative(bool animated) { }
        public virtual void OnViewAppearedShared(bool animated) { }
        public virtual void OnViewAppearedNative(bool animated) { }
        public virtual void OnViewDisappearingShared(bool animated) { }
        public virtual void OnViewDisappearingNative(bool animated) { }
        public virtual void OnViewDisappearedShared(bool animated) { }
        public virtual void OnViewDisappearedNative(bool animated) { }
        public virtual void OnViewUnloadedShared() { }
        public virtual void OnViewUnloadedNative() { }

        /// <summary>
        /// Containers build their own views here, before the loaded hooks run.
        /// </summary>
        private protected virtual void OnViewCreated() { }

        /// <summary>
        /// The children shown in this controller's view; they appear and disappear with it.
        /// </summary>
        private protected virtual IEnumerable<XViewController> VisibleChildControllers => childControllers.Where(c => c.view?.Parent != null);

        /// <summary>
        /// The children unloaded with this controller.
        /// </summary>
        private protected virtual IEnumerable<XViewController> OwnedChildControllers => Enumerable.Empty<XViewController>();

        private protected bool IsShowing => appearance is Appearance.Appearing or Appearance.Appeared;

        internal void BeginAppearance(bool appearing, bool animated)
        {
            if (appearing)
            {
                if (IsShowing)
                {
                    return;
                }
                appearance = Appearance.Appearing;
                _ = View;
                OnViewAppearingShared(animated);
                OnViewAppearingNative(animated);
            }
            else
            {
                if (!IsShowing)
                {
                    return;
                }
                appearance = Appearance.Disappearing;
                OnViewDisappearingShared(animated);
                OnViewDisappearingNative(animated);
            }
            foreach (var child in VisibleChildControllers.ToList())
            {
                child.BeginAppearance(appearing, animated);
            }
        }

        internal void EndAppearance(bool appearing, bool animated)
        {
            if (appearance != (appearing ? Appearance.Appearing : Appearance.Disappearing))
            {
                return;
            }
            appearance = appearing ? Appearance.Appeared : Appearance.Disappeared;
            if (appearing)
            {
                OnViewAppearedShared(animated);
                OnViewAppearedNative(animated);
            }
            else
            {
                OnViewDisappearedShared(animated);
                OnViewDisappearedNative(animated);
            }
            foreach (var child in VisibleChildControllers.ToList())
            {
                child.EndAppearance(appearing, animated);
            }
        }

        /// <summary>
        /// Hides one controller and shows another: disappearing and appearing hooks, then the
        /// view change, then disappeared and appeared hooks. Hooks run only while the container
        /// is showing.
        /// </summary>
        private protected void Transition(XViewController hiding, XViewController showing, bool animated, Action changeViews)
        {
            var hooks = IsShowing;
            if (hooks)
            {
                hiding?.BeginAppearance(false, animated);
                showing?.BeginAppearance(true, animated);
            }
            changeViews();
            if (hooks)
            {
                hiding?.EndAppearance(false, animated);
                showing?.EndAppearance(true, animated);
            }
        }

        /// <summary>
        /// Puts the controller's view in the container (taking it from where it was) and shows it.
        /// </summary>
        private protected static void ShowIn(ViewGroup content, XViewController controller)
        {
            var controllerView = controller.View;
            if (controllerView.Parent != content)
            {
                (controllerView.Parent as ViewGroup)?.RemoveView(controllerView);
                content.AddView(controllerView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            }
            controllerView.Visibility = ViewStates.Visible;
        }

        internal virtual void UnloadView()
        {
            if (view == null)
            {
                return;
            }
            foreach (var child in OwnedChildControllers.Reverse().ToList())
            {
                child.UnloadView();
            }
            OnViewUnloadedShared();
            OnViewUnloadedNative();
            (view.Parent as ViewGroup)?.RemoveView(view);
            view = null;
            appearance = Appearance.Disappeared;
        }

        #endregion

        #region Children

        public void AddChildController(XViewController controller)
        {
            if (controller.ParentController == this)
            {
                return;
            }
            controller.ParentController?.childControllers.Remove(controller);
            childControllers.Add(controller);
            controller.ParentController = this;
        }

        /// <summary>
        /// Called once the child's view is in this controller's view: a showing parent shows it.
        /// </summary>
        public virtual void DidMoveToParentController(XViewController parent)
        {
            if (parent?.IsShowing == true && view?.Parent != null)
            {
                BeginAppearance(true, false);
                if (parent.appearance == Appearance.Appeared)
                {
                    EndAppearance(true, false);
                }
            }
        }

        /// <summary>
        /// The live list of children (for a navigation controller, its stack).
        /// </summary>
        public List<XViewController> GetChildControllers() => childControllers;

        private protected void RemoveChildController(XViewController controller)
        {
            childControllers.Remove(controller);
            controller.ParentController = null;
        }

        T Ancestor<T>() where T : XViewController
        {
            for (var controller = ParentController; controller != null; controller = controller.ParentController)
            {
                if (controller is T found)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The outermost container of this controller: the activity's root or a presented one.
        /// </summary>
        XViewController Screen
        {
            get
            {
                var screen = this;
                while (screen.ParentController != null)
                {
                    screen = screen.ParentController;
                }
                return screen;
            }
        }

        #endregion

        #region Presenting

        /// <summary>
        /// Shows the controller over the whole screen. The screen below is only hidden until it is
        /// dismissed: none of its appearance hooks run, either way.
        /// </summary>
        public void PresentController(XViewController controller, bool animated = true, Action completion = null)
        {
            var below = Screen;
            while (below.presentedController != null)
            {
                below = below.presentedController;
            }
            var frame = below.View.Parent as ViewGroup ?? (ViewGroup)Activity.Window.DecorView;
            controller.presentingController = this;
            controller.presentedOver = below;
            below.presentedController = controller;

            controller.BeginAppearance(true, animated);
            frame.AddView(controller.View, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            below.View.Visibility = ViewStates.Gone;
            controller.EndAppearance(true, animated);
            completion?.Invoke();
        }

        /// <summary>
        /// Closes what this controller presented; else, for a child added with
        /// AddChildController, removes it from its parent; else closes the presented screen this
        /// controller is in. The closed controllers are unloaded.
        /// </summary>
        public void DismissController(bool animated = true, Action action = null)
        {
            var screen = Screen;
            if (screen.presentedController != null)
            {
                screen.presentedController.DismissScreen(animated);
            }
            else if (ParentController != null && ParentController is not XNavigationController && ParentController is not XTabBarController)
            {
                var parent = ParentController;
                BeginAppearance(false, animated);
                (view?.Parent as ViewGroup)?.RemoveView(view);
                EndAppearance(false, animated);
                parent.RemoveChildController(this);
                UnloadView();
            }
            else if (screen.presentedOver != null)
            {
                screen.DismissScreen(animated);
            }
            action?.Invoke();
        }

        void DismissScreen(bool animated)
        {
            presentedController?.DismissScreen(false);
            var below = presentedOver;
            BeginAppearance(false, animated);
            (view?.Parent as ViewGroup)?.RemoveView(view);
            below.View.Visibility = ViewStates.Visible;
            EndAppearance(false, animated);
            below.presentedController = null;
            presentedOver = null;
            UnloadView();
        }

        #endregion

        #region The activity's root

        /// <summary>
        /// Makes the controller the activity's content (replacing and hiding the one before, and
        /// dismissing whatever it presented) and shows it. The one before keeps its view: the app
        /// unloads it when it is done with it.
        /// </summary>
        public static void SetRootController(Activity activity, XViewController controller)
        {
            roots.TryGetValue(activity, out var old);
            while (old?.presentedController != null)
            {
                old.presentedController.DismissScreen(false);
            }
            roots.AddOrUpdate(activity, controller);
            old?.BeginAppearance(false, false);
            controller.BeginAppearance(true, false);
            activity.SetContentView(controller.View);
            old?.EndAppearance(false, false);
            controller.EndAppearance(true, false);
        }

        public static XViewController GetRootController(Activity activity) => roots.TryGetValue(activity, out var root) ? root : null;

        /// <summary>
        /// As the activity goes: dismisses what its content controller presented and unloads it, so none of its
        /// controllers goes on taking the app's events.
        /// </summary>
        public static void UnloadRootController(Activity activity)
        {
            if (roots.TryGetValue(activity, out var root))
            {
                while (root.presentedController != null)
                {
                    root.presentedController.DismissScreen(false);
                }
                root.UnloadView();
                roots.Remove(activity);
            }
        }

        /// <summary>
        /// What Back does: closes a cancellable alert (an alert that is not cancellable keeps
        /// Back from doing anything else), else goes back in the navigation controller shown,
        /// else dismisses the presented screen. False when none of these applies.
        /// </summary>
        public static bool HandleBackPressed(Activity activity)
        {
            if (Alert.HandleBackPressed(activity))
            {
                return true;
            }
            var screen = GetRootController(activity);
            if (screen == null)
            {
                return false;
            }
            while (screen.presentedController != null)
            {
                screen = screen.presentedController;
            }
            XNavigationController navigation = null;
            for (var controller = screen; controller != null; controller = controller.VisibleChildControllers.FirstOrDefault())
            {
                navigation = controller as XNavigationController ?? navigation;
            }
            if (navigation?.Controllers.Length > 1)
            {
                navigation.PopController(true);
                return true;
            }
            if (screen.presentedOver != null)
            {
                screen.DismissScreen(true);
                return true;
            }
            return false;
        }

        #endregion

        #region Views, alerts and services

        public T CreateView<T>(ViewConfigurationDelegate<T> config = null) => DroidExtensions.CreateView(Activity, config);

        public void HideAlert() => Alert.Close();

        public Task OpenAsync(Alert alert) => alert.Show(this);

        /// <summary>
        /// Colours the status bar like the navigation bar this controller is shown in.
        /// </summary>
        public void SetStatusBar()
        {
            if (NavigationController?.NavigationBar.Configuration is { } configuration)
            {
                Activity.Window.SetStatusBarColor(configuration.BackgroundColour);
            }
        }

        /// <summary>
        /// Fills every property marked [Dependency] (on this class and its bases, any access)
        /// from Bootstrapper.ServiceProvider.
        /// </summary>
        public void BindDependencies()
        {
            var services = Bootstrapper.ServiceProvider ?? throw new InvalidOperationException("Bootstrapper.ServiceProvider is not set");
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (property.CanWrite && property.IsDefined(typeof(Pelnetix.DependencyAttribute), true))
                    {
                        property.SetValue(this, services.GetRequiredService(property.PropertyType));
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the platform objects (views and the like) held in this controller's fields
        /// and clears those fields.
        /// </summary>
        public void DisposeUsingReflection()
        {
            for (var type = GetType(); type != typeof(XViewController); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(this) is Java.Lang.Object platformObject)
                    {
                        platformObject.Dispose();
                        field.SetValue(this, null);
                    }
                }
            }
        }

        #endregion
    }
}
