/*
 * Hosts one child controller per tab in a content area stacked above an XTabBar, and shows only
 * the selected child. Taps go from XTabBar.ItemActioned to Select and then out through
 * TabBarItemActioned; the SelectedIndex setter and the Controllers setter also go through Select.
 * Selection may change before the view is loaded. In that case only the index and the bar's
 * marking change, and OnViewCreated shows the selected child once the layout exists.
 */
using Android.App;
using Android.Views;
using Android.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// Tabs: one controller shown at a time above the tab bar; tapping a tab shows its controller
    /// (hiding the one before) and raises TabBarItemActioned.
    /// </summary>
    public class XTabBarController : XViewController
    {
        /// <summary>
        /// Every entry must be an XViewController: the loops and Selected cast each one to it.
        /// </summary>
        IViewController[] controllers = Array.Empty<IViewController>();
        TabBarConfiguration configuration = new TabBarConfiguration();
        /// <summary>
        /// Starts at 0 even when there are no controllers; Selected treats any out-of-range value
        /// as no selection.
        /// </summary>
        int selectedIndex;
        FrameLayout content;

        public XTabBarController(Activity activity) : base(activity)
        {
            TabBar = new XTabBar(activity);
            TabBar.ItemActioned += index =>
            {
                // Select runs first, so handlers already see the new SelectedIndex. A tap on a tab
                // that has no controller is ignored by Select but still raises the event.
                Select(index);
                TabBarItemActioned?.Invoke(this, new TabBarItemActionedEventArgs(index));
            };
        }

        public XTabBar TabBar { get; }

        public event EventHandler<TabBarItemActionedEventArgs> TabBarItemActioned;

        /// <summary>
        /// One controller a tab, in tab order.
        /// </summary>
        public IViewController[] Controllers
        {
            get => controllers;
            set
            {
                // The outgoing children are detached before the new array replaces them.
                foreach (XViewController old in controllers)
                {
                    RemoveChildController(old);
                }
                // Null is stored as an empty array, so the loops and Length never see null.
                controllers = value ?? Array.Empty<IViewController>();
                foreach (XViewController controller in controllers)
                {
                    AddChildController(controller);
                }
                RefreshTabBar();
                if (IsViewLoaded)
                {
                    // Keeps the same tab when it still exists, else moves to the last one: index 2
                    // stays 2 with five controllers and becomes 1 with two. With none, Min gives
                    // -1, Select ignores it, and selectedIndex is left unchanged.
                    Select(Math.Min(selectedIndex, controllers.Length - 1));
                }
            }
        }

        public virtual int SelectedIndex
        {
            get => selectedIndex;
            set => Select(value);
        }

        /// <summary>
        /// Null when the index is out of range, for example when there are no controllers.
        /// </summary>
        XViewController Selected => selectedIndex >= 0 && selectedIndex < controllers.Length ? (XViewController)controllers[selectedIndex] : null;

        /// <summary>
        /// The selected tab, while it is still one of the children (GetChildControllers is the live
        /// list, which callers may clear after unloading the tabs themselves).
        /// </summary>
        private protected override IEnumerable<XViewController> VisibleChildControllers => Selected is { IsViewLoaded: true } selected && GetChildControllers().Contains(selected) ? new[] { selected } : Enumerable.Empty<XViewController>();

        /// <summary>
        /// All children are owned, shown or not; only the selected one counts as visible.
        /// </summary>
        private protected override IEnumerable<XViewController> OwnedChildControllers => GetChildControllers();

        /// <summary>
        /// The tabs come from the configuration's items, or else from the controllers' own
        /// TabBarItem.
        /// </summary>
        public void ConfigureTabBar(TabBarConfiguration configuration)
        {
            this.configuration = configuration;
            RefreshTabBar();
        }

        private protected override void OnViewCreated()
        {
            var layout = new LinearLayout(Activity) { Orientation = Orientation.Vertical };
            content = new FrameLayout(Activity);
            // Height 0 with weight 1 gives the content all the height left over after the bar's
            // fixed height.
            layout.AddView(content, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0, 1));
            layout.AddView(TabBar, ViewGroup.LayoutParams.MatchParent, XTabBar.Height.dp());
            View.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // Shows a tab that was selected before the view existed.
            if (Selected is { } selected)
            {
                Show(selected);
            }
        }

        /// <summary>
        /// The bar's tab count follows whichever list is used, so it can differ from the number of
        /// controllers when the configuration supplies its own items.
        /// </summary>
        void RefreshTabBar() => TabBar.SetItems(configuration.TabBarItems ?? controllers.Cast<XViewController>().Select(c => c.TabBarItem).ToArray(), configuration);

        void Select(int index)
        {
            // An out-of-range index changes nothing at all, not even the bar.
            if (index < 0 || index >= controllers.Length)
            {
                return;
            }
            var previous = Selected;
            selectedIndex = index;
            TabBar.SetSelected(index);
            var next = Selected;
            // Before loading, only the index and the bar are updated.
            if (!IsViewLoaded)
            {
                return;
            }
            // If the same tab was tapped again, or the previous tab never loaded, there is nothing
            // to hide, so the transition has no outgoing controller.
            if (previous == next || previous?.IsViewLoaded != true)
            {
                Transition(null, next, false, () => Show(next));
                return;
            }
            // The previous view is hidden with Gone after the next one is shown; it is not
            // removed.
            Transition(previous, next, false, () =>
            {
                Show(next);
                previous.View.Visibility = ViewStates.Gone;
            });
        }

        void Show(XViewController controller) => ShowIn(content, controller);
    }
}
