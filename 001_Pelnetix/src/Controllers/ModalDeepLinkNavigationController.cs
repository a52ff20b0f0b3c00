/*
 * Wraps a root controller in a navigation stack and puts a transparent close button with a white
 * "close" icon at size 25 in the root's left bar slot. Tapping it calls DismissController.
 */
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Controllers;

public class ModalDeepLinkNavigationController: NavigationController  {
    public ModalDeepLinkNavigationController(XViewController rootViewController): base(rootViewController) {
        IImageButton close = this.CreateView<IImageButton>(view => {
            view.BackgroundColour = Colour.Transparent;
            view.Image = Icon.Image("close", 25, Colour.White);
            view.Actioned += CloseButtonTapped;
        });
        
        rootViewController.NavigationItem.LeftBarButtonItem = new XBarButtonItem { CustomView = close };
    }

    private void CloseButtonTapped(object sender, EventArgs e) {
        DismissController();
    }
}
