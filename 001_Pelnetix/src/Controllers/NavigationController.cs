/*
 * Base navigation stack for the app. It binds the injected logger, runtime and settings on
 * construction and centres titles. It builds the bar from a shared default configuration. When
 * UpdateNavigationBar is called, it overrides the colours with those of the last ViewController in
 * the stack.
 */
using Microsoft.Extensions.Logging;
using Pelnetix.Services;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Controllers;

public class NavigationController: XNavigationController {
    [Dependency] protected ILogger Log { get; set; }
    [Dependency] protected IRuntime Runtime { get; set; }
    [Dependency] protected ISettings Settings { get; set; }
    
    public NavigationController(XViewController rootViewController): base(App.Activity, rootViewController) {
        Initialise();

        NavigationBar.TitleCenterAligned = true;
    }

    void Initialise() {
        this.BindDependencies();
    }

    public static NavigationBarConfiguration GetDefaultConfiguration() {
        return new NavigationBarConfiguration {
            BackgroundColour = BrandColour.Orange1,
            BackButtonImage = Image.FromBundle("icon_arrow_left"),
            ButtonTintColour = Colour.White,
            TitleFont = BrandFont.MuliBold(16),
            TitleColour = Colour.White,
            ShowsSeparator = false
        };
    }

    protected void ConfigureNavigationBar() {
        ConfigureNavigationBar(GetDefaultConfiguration());
    }

    public void UpdateNavigationBar() {
        // Takes the last ViewController entry in Controllers. Last throws
        // InvalidOperationException if there is none.
        var controller = Controllers.Where(i => i is ViewController).Last() as ViewController;
        if (controller != null) {
            var config = GetDefaultConfiguration();
            config.BackgroundColour = controller.NavigationBarBackgroundColour;
            // The controller's tint colour is applied to both buttons and title. Background, back
            // image, font and separator keep their default values.
            config.ButtonTintColour = controller.NavigationBarTintColour;
            config.TitleColour = controller.NavigationBarTintColour;

            ConfigureNavigationBar(config);
            controller.SetStatusBar();
        }
    }
}
