/*
 * Keeps child controllers as a stack and shows them in a vertical layout: the navigation bar at a
 * fixed height over a content frame that fills the rest. Pushing adds a controller on top,
 * transitions to it and hides the one below. Popping transitions back, removes the popped
 * controllers and their views, and unloads them top first. After each change, UpdateNavigationBar
 * points the bar at the top controller and tells it whether back is possible.
 */
using Android.App;
using Android.Views;
using Android.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// A stack of controllers under a navigation bar: the top one is shown, the ones below stay
    /// loaded but hidden. Popped controllers are unloaded.
    /// </summary>
    public class XNavigationController : XViewController
    {
        FrameLayout content;

        public XNavigationController(Activity activity, XViewController rootViewController) : base(activity)
        {
            NavigationBar = new XNavigationBar(activity);
            // The bar's back button pops one controller, animated.
            NavigationBar.BackActioned += (sender, e) => PopController(true);
            AddChildController(rootViewController);
        }

        public XNavigationBar NavigationBar { get; }

        /// <summary>
        /// The stack, bottom first.
        /// </summary>
        public XViewController[] Controllers => GetChildControllers().ToArray();

        XViewController Top => GetChildControllers().LastOrDefault();

        /// <summary>
        /// Only the top controller counts as visible, while every child is owned.
        /// </summary>
        private protected override IEnumerable<XViewController> VisibleChildControllers => Top is { } top ? new[] { top } : Enumerable.Empty<XViewController>();

        private protected override IEnumerable<XViewController> OwnedChildControllers => GetChildControllers();

        private protected override void OnViewCreated()
        {
            var layout = new LinearLayout(Activity) { Orientation = Orientation.Vertical };
            content = new FrameLayout(Activity);
            layout.AddView(NavigationBar, ViewGroup.LayoutParams.MatchParent, XNavigationBar.Height.dp());
            // Height 0 with weight 1 gives the content frame all the height left under the bar.
            layout.AddView(content, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0, 1));
            View.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // Controllers pushed before the view existed are shown now, but only the top one.
            if (Top is { } top)
            {
                Show(top);
            }
        }

        public void ConfigureNavigationBar(NavigationBarConfiguration configuration)
        {
            NavigationBar.Configure(configuration);
            UpdateNavigationBar();
        }

        public void PushController(XViewController controller, bool animated = true)
        {
            var previous = Top;
            AddChildController(controller);
            // Before the view is loaded, a push only changes the stack; OnViewCreated shows the
            // top later.
            if (IsViewLoaded)
            {
                Transition(previous, controller, animated, () =>
                {
                    Show(controller);
                    if (previous?.IsViewLoaded == true)
                    {
                        // The previous controller stays loaded but hidden, so popping back to it
                        // needs no reload.
                        previous.View.Visibility = ViewStates.Gone;
                    }
                });
            }
        }

        public void PopController(bool animated = true)
        {
            var stack = GetChildControllers();
            if (stack.Count > 1)
            {
                // The stack is bottom first, so Count - 2 is the one under the top: for A, B, C
                // this pops to B and removes C.
                PopToController(stack[stack.Count - 2], animated);
            }
        }

        public void PopToRootController(bool animated = true) => PopToController(GetChildControllers().FirstOrDefault(), animated);

        /// <summary>
        /// Pops every controller above the given one, which is then shown.
        /// </summary>
        public void PopToController(XViewController controller, bool animated = true)
        {
            var stack = GetChildControllers();
            var index = stack.IndexOf(controller);
            // Nothing happens for a controller not in the stack or already on top, so popping at
            // the root does nothing.
            if (index < 0 || index == stack.Count - 1)
            {
                return;
            }
            var top = Top;
            var popped = stack.Skip(index + 1).ToList();
            Transition(top, controller, animated, () =>
            {
                foreach (var poppedController in popped)
                {
                    RemoveChildController(poppedController);
                    if (poppedController.IsViewLoaded && content != null)
                    {
                        content.RemoveView(poppedController.View);
                    }
                }
                if (IsViewLoaded)
                {
                    Show(controller);
                }
            });
            // Unloaded from the top down, the reverse of the order they were pushed.
            foreach (var poppedController in Enumerable.Reverse(popped))
            {
                poppedController.UnloadView();
            }
        }

        void Show(XViewController controller)
        {
            ShowIn(content, controller);
            UpdateNavigationBar();
        }

        void UpdateNavigationBar()
        {
            if (Top is { } top)
            {
                // More than one child means there is a controller to go back to.
                NavigationBar.Show(top, GetChildControllers().Count > 1);
            }
        }
    }
}
