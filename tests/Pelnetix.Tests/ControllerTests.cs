/*
 * Exercises the framework's controllers directly on bare Activities, with no app around them.
 * Screen writes each lifecycle hook into a shared log, so the tests can assert the exact order of
 * hooks when a root is set, a controller is pushed or popped, and a tab is switched. They also
 * check which views are Visible or Gone afterwards. The last test checks that BindDependencies
 * fills every [Dependency] property from the static Bootstrapper.ServiceProvider, whether it is
 * inherited or private, and leaves unmarked ones alone.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Microsoft.Extensions.DependencyInjection;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Xunit;

namespace Pelnetix.Tests;

// The framework's controllers: navigation, tabs and dependency binding.
public class ControllerTests
{
    /// <summary>
    /// Records each Shared and Native hook under its name, so the log shows how the two kinds
    /// interleave.
    /// </summary>
    class Screen : XViewController
    {
        readonly List<string> log;
        readonly string name;

        public Screen(Activity activity, string name, List<string> log) : base(activity) { this.name = name; this.log = log; }

        public override void OnViewLoadedShared() => log.Add($"{name} loaded");
        public override void OnAfterViewLoadedNative() => log.Add($"{name} after loaded");
        public override void OnViewAppearingShared(bool animated) => log.Add($"{name} appearing");
        public override void OnViewAppearedNative(bool animated) => log.Add($"{name} appeared");
        public override void OnViewDisappearingShared(bool animated) => log.Add($"{name} disappearing");
        public override void OnViewDisappearedNative(bool animated) => log.Add($"{name} disappeared");
        public override void OnViewUnloadedShared() => log.Add($"{name} unloaded");
    }

    [Fact]
    public void Push_and_pop_run_both_controllers_hooks_in_order_and_show_the_top_one()
    {
        Looper.PrepareMainLooper();
        var activity = new Activity();
        var log = new List<string>();
        var first = new Screen(activity, "A", log);
        var navigation = new XNavigationController(activity, first);
        XViewController.SetRootController(activity, navigation);
        // Setting the root runs A's whole appearance sequence straight away.
        Assert.Equal(new[] { "A loaded", "A after loaded", "A appearing", "A appeared" }, log);

        log.Clear();
        var second = new Screen(activity, "B", log);
        navigation.PushController(second, true);
        // The outgoing controller starts disappearing first and finishes disappearing before the
        // incoming one has appeared. The covered view is made Gone, not removed.
        Assert.Equal(new[] { "A disappearing", "B loaded", "B after loaded", "B appearing", "A disappeared", "B appeared" }, log);
        Assert.Equal(ViewStates.Gone, first.View.Visibility);
        Assert.Same(navigation, second.NavigationController);

        log.Clear();
        navigation.PopController(true);
        // Popping mirrors the push, and B is unloaded only after A has appeared, leaving one
        // controller on the stack.
        Assert.Equal(new[] { "B disappearing", "A appearing", "B disappeared", "A appeared", "B unloaded" }, log);
        Assert.Equal(ViewStates.Visible, first.View.Visibility);
        Assert.Single(navigation.Controllers);
    }

    [Fact]
    public void Tapping_a_tab_shows_its_controller_and_hides_the_one_before()
    {
        Looper.PrepareMainLooper();
        var activity = new Activity();
        var log = new List<string>();
        var tabs = new XTabBarController(activity);
        var home = new Screen(activity, "Home", log);
        var more = new Screen(activity, "More", log);
        home.TabBarItem.Title = "HOME";
        more.TabBarItem.Title = "MORE";
        tabs.Controllers = new IViewController[] { home, more };
        var actioned = -1;
        tabs.TabBarItemActioned += (sender, e) => actioned = e.ItemIndex;
        XViewController.SetRootController(activity, tabs);
        // Drops Home's first appearance so that only the hooks of the tab switch are checked.
        log.Clear();

        // The second child of the first LinearLayout in the tab bar is the MORE tab; inside it,
        // child 1 is the title TextView.
        var tab = (ViewGroup)tabs.TabBar.FindDescendant<LinearLayout>().GetChildAt(1);
        Assert.Equal("MORE", ((TextView)tab.GetChildAt(1)).Text);
        tab.PerformClick();

        // A tab switch runs the same hook order as a push.
        Assert.Equal(new[] { "Home disappearing", "More loaded", "More after loaded", "More appearing", "Home disappeared", "More appeared" }, log);
        Assert.Equal(1, actioned);
        Assert.Equal(1, tabs.SelectedIndex);
        Assert.Equal(ViewStates.Gone, home.View.Visibility);
        Assert.Equal(ViewStates.Visible, more.View.Visibility);
    }

    interface IGreeter { }

    class Greeter : IGreeter { }

    class BaseScreen : XViewController
    {
        /// <summary>
        /// Each BaseScreen makes its own Activity.
        /// </summary>
        public BaseScreen() : base(new Activity()) { }

        [Dependency]
        public IGreeter InBase { get; protected set; }
    }

    class BoundScreen : BaseScreen
    {
        [Dependency]
        IGreeter Private { get; set; }

        /// <summary>
        /// Has no [Dependency], so it must stay null.
        /// </summary>
        public IGreeter Unmarked { get; set; }

        public IGreeter PrivateValue => Private;
    }

    [Fact]
    public void BindDependencies_fills_every_marked_property_from_the_service_provider()
    {
        // ServiceProvider is static, so this provider stays set for any later code that reads it.
        Bootstrapper.ServiceProvider = new ServiceCollection().AddSingleton<IGreeter, Greeter>().BuildServiceProvider();
        var screen = new BoundScreen();

        screen.BindDependencies();

        Assert.IsType<Greeter>(screen.InBase);
        // Greeter is registered as a singleton, so both properties get the same instance.
        Assert.Same(screen.InBase, screen.PrivateValue);
        Assert.Null(screen.Unmarked);
    }
}
