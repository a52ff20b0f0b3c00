/*
 * Shows a full-screen list of the pages flagged for the menu, with a close button in the left bar
 * slot. Shared setup creates the collection view and the button. Native setup places the
 * collection view in a ConstraintLayout pinned to all four edges. After load, a binder is
 * attached. Tapping a row either opens that page's redirect URL in the browser or pushes a
 * PageDetailController.
 */
using AndroidX.ConstraintLayout.Widget;

using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Models;

namespace Pelnetix.Controllers;

public class MoreController: ViewController {
    ConstraintLayout layout;

    ICollectionView moreCollectionView;
    ICollectionViewLayout moreCollectionLayout;
    MoreBinder moreBinder;

    public override void OnViewLoadedNative() {
        base.OnViewLoadedNative();

        AddSubviewsNative();
        ConfigureConstraintsNative();
    }

    /// <summary>
    /// Reads moreCollectionView, so CreateViews must already have created it before this runs.
    /// </summary>
    void AddSubviewsNative() {
        layout = new(Activity);
        // The ConstraintSet below connects views by id, so the layout needs a real generated id.
        layout.Id = Android.Views.View.GenerateViewId();

        var views = new Android.Views.View[]{
            moreCollectionView.AsNative()
        };
        layout.AddViews(views);
        View.AddView(layout, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
    }

    void ConfigureConstraintsNative() {
        var constraints = new ConstraintSet();

        // Top, left, right and bottom are each tied to the matching edge of the parent layout.
        constraints.Connect(moreCollectionView.AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top);
        constraints.Connect(moreCollectionView.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
        constraints.Connect(moreCollectionView.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
        constraints.Connect(moreCollectionView.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom);

        // Height matches the constraints pinned top and bottom, so the list fills the screen
        // and scrolls within it.
        constraints.ConstrainHeight(moreCollectionView.AsNative().Id, ConstraintSet.MatchConstraint);

        constraints.ApplyTo(layout);
    }

    /// <summary>
    /// This is re-filtered on every read. For example, with pages A, B and C where B has ShowInMenu
    /// false, it yields A and C, so row 1 maps to C.
    /// </summary>
    List<Page> Pages => AppData.Pages.Where(p => p.ShowInMenu).ToList();
    
    public MoreController() {
        NavigationItem.Title = Strings.MoreControllerTitle;
    }

    public override void OnViewLoadedShared() {
        base.OnViewLoadedShared();
        CreateViews();
    }
    
    public override void OnViewAppearedShared(bool animated) {
        base.OnViewAppearedShared(animated);
        
        AnalyticsHelper.LogScreenView("More");
    }

    void CreateViews() {
        View.BackgroundColour = BrandColour.Blank;

        moreCollectionLayout = new VerticalTableLayout(null);
        moreCollectionView = this.CreateView<XCollectionView>(cv => {
            cv.BackgroundColour = Colour.Transparent;
            cv.Layout = moreCollectionLayout;
        });

        IImageButton closeButton = this.CreateView<IImageButton>(view => {
            view.BackgroundColour = Colour.Transparent;
            view.Image = Icon.Image("close", 25, Colour.White);
            view.AsNative().SetPadding(5, 5, 5, 5);
            view.Actioned += CloseButtonTapped;
        });
            
        NavigationItem.LeftBarButtonItem = new XBarButtonItem()
        {
            CustomView = closeButton
        };
    }

    public override void OnAfterViewLoadedShared() {
        base.OnAfterViewLoadedShared();
        // The binder gets one snapshot list, while the tap handler below reads Pages again to find
        // the tapped row.
        moreBinder = new(Pages);
        moreBinder.RowActioned += (sender, e) => {
                var eventArgs = e as CollectionViewItemEventArgs;
                var page = Pages[eventArgs.Position.Row];
                
                // A page with a redirect URL is opened in the browser and the handler returns
                // early, so no detail controller is pushed.
                if (!string.IsNullOrEmpty(page.RedirectURL)) {
                    App.Instance.OpenBrowser(page.RedirectURL);
                    return;
                }
 
                var controller = new PageDetailController(page);
                NavigationController.PushController(controller);
                };
        moreCollectionView.Adapter = new XCollectionViewAdapter(moreBinder);
    }

 
    void CloseButtonTapped(object sender, EventArgs e) {
        DismissController();
    }
}
