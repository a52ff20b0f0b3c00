/*
 * A four-tab root screen in which each tab wraps its screen in a NavigationController. A 2dp strip
 * at the top of the tab bar holds an orange bar that slides under the selected tab. The
 * constructor binds dependencies, configures tab items and controllers, and subscribes to taps.
 * Both a tap and the SelectedIndex setter go through TabBarSelectionChanged. That method refreshes
 * the navigation bar, moves the indicator, notifies the tab's child controllers and records the
 * index.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System.Linq;
using WelbeBex.Xplat;
using static WelbeBex.Xplat.Bootstrapper;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Controllers
{
    public class MainController : XTabBarController
    {
        /// <summary>
        /// A full-width, 2dp, Stone4 strip pinned to the top of the tab bar. It hosts barView.
        /// </summary>
        private FrameLayout indicatorView;
        /// <summary>
        /// An orange bar one tab wide that slides inside indicatorView to mark the selected tab.
        /// </summary>
        private FrameLayout barView;

        /// <summary>
        /// Initialise must run before the label mode is set, because it configures the tab bar.
        /// </summary>
        public MainController() : base(App.Activity)
        {
            Initialise();
            TabBar.BottomNavigationView.LabelVisibilityMode = Google.Android.Material.Navigation.NavigationBarView.LabelVisibilityLabeled;
        }

        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();

            indicatorView = new Android.Widget.FrameLayout(Activity);
            indicatorView.SetBackgroundColor((Color)BrandColour.Stone4);
            TabBar.AddView(indicatorView, ViewGroup.LayoutParams.MatchParent, 2.dp(), config =>
            {
                config.Gravity = GravityFlags.Top;
            });

            barView = new Android.Widget.FrameLayout(Activity);
            barView.SetBackgroundColor((Color)BrandColour.Orange1);

            // The tab width in pixels, using integer division. For example, 1080 px / 4
            // controllers = 270 px.
            int width = HostInfo.ScreenWidthPixels / Controllers.Length;

            indicatorView.AddView(barView, width, 2.dp(), config =>
            {
                config.Gravity = GravityFlags.Top;
            });
        }

        /// <summary>
        /// Recomputes the tab width and slides the bar to width × index over 300 ms. On a 1080 px
        /// screen, index 2 moves it to 540 px. Each child of the selected tab's navigation
        /// controller then receives appearance callbacks.
        /// </summary>
        private void SetTabBarState(int selectedTabIndex)
        {
            int width = HostInfo.ScreenWidthPixels / Controllers.Length;

            barView.Animate().TranslationX(width * selectedTabIndex).SetDuration(300).Start();
            var controllers = (Controllers[selectedTabIndex] as NavigationController).GetChildControllers();

            controllers?.ToList().ForEach(c =>
            {
                c.OnViewAppearedShared(true);
                c.OnViewAppearedShared(true);
                c.OnViewAppearedShared(true);
            });

            // This is so hacky, I know and I don't care :D

            var skillsQuestController = controllers.FirstOrDefault(c => c is SkillsQuestController) as SkillsQuestController;

            // The SkillsQuest chart is reloaded only when that controller is among the selected
            // tab's children.
            if (skillsQuestController != null)
            {
                skillsQuestController.ReloadChartView();
            }
        }

        // Dependencies
        [Dependency]
        protected Microsoft.Extensions.Logging.ILogger Log { get; set; }

        /// <summary>
        /// Filled in by BindDependencies in Initialise.
        /// </summary>
        [Dependency]
        protected Pelnetix.Services.IRuntime Runtime { get; set; }

        [Dependency]
        protected Pelnetix.Services.ISettings Settings { get; set; }

        /// <summary>
        /// The order of TabBarItems must match the order of Controllers, because item index i
        /// selects controller i and places the bar at slot i.
        /// </summary>
        public void Initialise()
        {
            this.BindDependencies();

            ConfigureTabBar(new TabBarConfiguration()
            {
                BackgroundColour = Colour.White,
                UnselectedLabelColour = BrandColour.Stone2,
                SelectedLabelColour = BrandColour.Orange1,
                ShowsSeparator = false,
                LabelFont = BrandFont.MuliRegular(11),
                IconVerticalOffset = 0,
                LabelVerticalOffset = -2,
                Theme = XTabBar.TabBarTheme.Dark,
                TabBarItems = new TabBarItem[] { new TabBarItem()
                {
                     // Tab titles come from localised strings and are shown in upper case.
                     Title = Strings.TabLabelHome.ToUpper(),
                     Icon = Image.FromBundle("tab_home"),
                     SelectedIcon = Image.FromBundle("tab_home").TintedImage(BrandColour.Orange1)
                }, new TabBarItem()
                {
                     Title = Strings.TabLabelSkillsQuest.ToUpper(),
                     Icon = Image.FromBundle("nav_skillsquest"),
                     SelectedIcon = Image.FromBundle("nav_skillsquest_selected")
                }, new TabBarItem()
                {
                     Title = Strings.TabLabelMiniQuest.ToUpper(),
                     Icon = Image.FromBundle("nav_miniquests"),
                     SelectedIcon = Image.FromBundle("nav_miniquests_selected")
                }, new TabBarItem()
                {
                     Title = Strings.TabLabelReflections.ToUpper(),
                     Icon = Image.FromBundle("nav_reflections"),
                     SelectedIcon = Image.FromBundle("nav_reflections_selected")
                }}
            });

            // The length of this array sets the tab width used by the indicator bar.
            Controllers = new IViewController[]
            {
                new NavigationController(new DashboardController()),
                new NavigationController(new SkillsQuestController()),
                new NavigationController(new MiniQuestController()),
                new NavigationController(new ReflectionsController()),
            };

            // Routes tab taps into the same selection path that the SelectedIndex setter uses.
            TabBarItemActioned += OnTabBarItemActioned;
        }

        private void OnTabBarItemActioned(object sender, TabBarItemActionedEventArgs e)
        {
            TabBarSelectionChanged(e.ItemIndex);
        }

        /// <summary>
        /// Uses an "as" cast with "?." so a tab that is not a NavigationController skips the
        /// navigation bar update.
        /// </summary>
        private void TabBarSelectionChanged(int index)
        {
            var selectedController = Controllers[index] as NavigationController;
            selectedController?.UpdateNavigationBar();

            SetTabBarState(index);

            _selectedIndex = index;
        }

        /// <summary>
        /// Holds the last selection made by a tap or by the setter. The overridden getter returns
        /// this value.
        /// </summary>
        private int _selectedIndex;

        /// <summary>
        /// The setter updates the base tab bar first, then the local index, then runs the same
        /// selection side effects as a tap.
        /// </summary>
        public override int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                base.SelectedIndex = value;
                _selectedIndex = value;
                TabBarSelectionChanged(value);
            }
        }
    }
}
