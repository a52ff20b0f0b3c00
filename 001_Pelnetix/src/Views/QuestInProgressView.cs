/*
 * Shows a quest in progress as a single stepper view for the given quest and level, inside a
 * ConstraintLayout that fills the container. InitialiseViews creates the stepper, AddSubviews
 * attaches it and turns clipping off, and SetConstraints pins it to the layout, so InitialiseViews
 * must run before AddSubviews.
 */
using Android.Graphics;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;

using Google.Android.Material.Button;

using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

using Button = Google.Android.Material.Button.MaterialButton;
using Color = Android.Graphics.Color;

namespace Pelnetix.Views;

public class QuestInProgressView : QuestView
{
    private AndroidX.ConstraintLayout.Widget.ConstraintLayout layout;
    private QuestStepperView questStepperView;

    public QuestInProgressView(IAppData appData, Quest quest, Level level) : base(appData, quest, level)
    {

    }
    public override void AddSubviews()
    {
        base.AddSubviews();

        this.layout = new AndroidX.ConstraintLayout.Widget.ConstraintLayout(Context);
        this.layout.Id = View.GenerateViewId();

        // questStepperView stays null until InitialiseViews runs, so this line depends on that
        // call coming first.
        this.layout.AddViews(this.questStepperView.AsNative());
        ((ViewGroup)containerView.AsNative()).AddView(this.layout, -1, -1);

        // Clipping is off on both the layout and the stepper, so the stepper's content can draw
        // past the bounds of either one.
        this.layout.SetClipChildren(false);
        this.layout.SetClipToPadding(false);
        this.layout.ClipToOutline = false;

        ((ViewGroup)questStepperView).SetClipChildren(false);
        ((ViewGroup)questStepperView).SetClipToPadding(false);
        ((View)questStepperView).ClipToOutline = false;
    }

    public override void SetConstraints()
    {
        base.SetConstraints();

        var constraintSet = new ConstraintSet();
        var view = this.layout;

        // All four edges are pinned to the layout and the height wraps, so the layout's size
        // follows the stepper's content.
        constraintSet.Connect(questStepperView.AsNative().Id, (int)ConstraintSet.Top, view.Id, (int)ConstraintSet.Top);
        constraintSet.Connect(questStepperView.AsNative().Id, (int)ConstraintSet.Left, view.Id, (int)ConstraintSet.Left);
        constraintSet.Connect(questStepperView.AsNative().Id, (int)ConstraintSet.Right, view.Id, (int)ConstraintSet.Right);
        constraintSet.Connect(questStepperView.AsNative().Id, (int)ConstraintSet.Bottom, view.Id, (int)ConstraintSet.Bottom);
        constraintSet.ConstrainHeight(questStepperView.AsNative().Id, (int)ConstraintSet.WrapContent);

        constraintSet.ApplyTo(layout);
    }

    public override void InitialiseViews()
    {
        base.InitialiseViews();

        this.questStepperView = new QuestStepperView(Quest, Level);
    }
}
