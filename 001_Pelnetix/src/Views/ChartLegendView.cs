/*
 * Builds a rounded, stone-coloured panel that lists a legend for the given quests in a collection
 * view. The constructor stores its inputs, builds the collection view and its binder, then wraps
 * the view in a constraint layout that fills the panel and pins the view to all four edges.
 */
using Android.App;
using Android.Views;

using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

using Pelnetix.Models;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;

namespace Pelnetix.Views;

public class ChartLegendView : XContainerView {

    ConstraintLayout constraintLayout;

    ICollectionView legendCollectionView;
    ICollectionViewLayout legendCollectionLayout;
    ChartLegendBinder legendBinder;

    bool IsSmallScreen;
    List<Quest> quests;

    /// <summary>
    /// Both fields must be set before Initialise, which reads IsSmallScreen and quests. Initialise
    /// must also run before the layout is built, because the layout adds legendCollectionView. The
    /// -1 arguments to AddView are Android's MATCH_PARENT, so the layout fills the panel.
    /// </summary>
    public ChartLegendView(List<Quest> quests, bool IsSmallScreen) : base(App.Activity) {

        this.quests = quests;
        this.IsSmallScreen = IsSmallScreen;
        Initialise();

        constraintLayout = new ConstraintLayout(App.Activity) {
            Id = View.GenerateViewId()
        };
        constraintLayout.Id = View.GenerateViewId();
        this.AddView(constraintLayout, -1, -1);
        constraintLayout.AddViews(legendCollectionView.AsNative());
        // Clipping to the outline keeps children inside the rounded 13 dp shape that the outline
        // provider supplies.
        this.AsNative().ClipToOutline = true;
        this.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(13.dp());

        SetConstraints();
    }

    void SetConstraints() {

        var constraints = new ConstraintSet();
        var cL = constraintLayout;

        constraints.Connect(legendCollectionView.AsNative().Id, (int)ConstraintSet.Top, cL.Id, (int)ConstraintSet.Top);
        constraints.Connect(legendCollectionView.AsNative().Id, (int)ConstraintSet.Left, cL.Id, (int)ConstraintSet.Left);
        constraints.Connect(legendCollectionView.AsNative().Id, (int)ConstraintSet.Right, cL.Id, (int)ConstraintSet.Right);
        constraints.Connect(legendCollectionView.AsNative().Id, (int)ConstraintSet.Bottom, cL.Id, (int)ConstraintSet.Bottom);

        // The height wraps its content while the top and bottom stay connected, so a collection
        // shorter than the layout is centred vertically.
        constraints.ConstrainHeight(legendCollectionView.AsNative().Id, ConstraintSet.WrapContent);

        constraints.ApplyTo(cL);
    }

    void Initialise() {

        BackgroundColour = BrandColour.Stone5;
        // Item spacing is 8 on small screens and 16 otherwise, and the same value is used for all
        // four section edges.
        int Inset = IsSmallScreen ? 8 : 16;

        legendCollectionLayout = new StaggeredGridLayout(3) {
            InteritemSpacing = Inset,
            SectionInset = new EdgeInsets(Inset, Inset, Inset, Inset)
        };

        legendCollectionView = this.CreateView<XCollectionView>(
            cv => {
                cv.BackgroundColour = Colour.Transparent;
                cv.Layout = legendCollectionLayout;
                cv.WrapContent = true;
            }
        );

        legendBinder = new ChartLegendBinder(quests);
        legendCollectionView.Adapter = new XCollectionViewAdapter(legendBinder);
    }


}
