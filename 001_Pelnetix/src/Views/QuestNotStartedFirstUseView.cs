/*
 * Shows a quest that has not been started as one not-started view inside a ConstraintLayout that
 * fills the container, with a footer asking the user to finish another level first.
 * InitialiseViews creates and configures that view, AddSubviews attaches it, and SetConstraints
 * pins it to every edge with a wrapping height.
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

public class QuestNotStartedFirstUseView : QuestView
{
    private AndroidX.ConstraintLayout.Widget.ConstraintLayout layout;
    private QuestNotStartedView questView;

    public QuestNotStartedFirstUseView(IAppData appData, Quest quest, Level? level) : base(appData, quest, level)
    {
    }
    public override void AddSubviews()
    {
        base.AddSubviews();

        this.layout = new AndroidX.ConstraintLayout.Widget.ConstraintLayout(Context);
        this.layout.Id = View.GenerateViewId();

        // Uses questView from InitialiseViews; only the clipping of children is turned off here,
        // not clipping to padding or outline.
        this.layout.AddViews(this.questView.AsNative());
        ((ViewGroup)containerView.AsNative()).AddView(this.layout, -1, -1);

        this.layout.SetClipChildren(false);
    }

    public override void SetConstraints()
    {
        base.SetConstraints();

        var constraintSet = new ConstraintSet();

        constraintSet.Connect(questView.AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top);
        constraintSet.Connect(questView.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
        constraintSet.Connect(questView.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
        constraintSet.Connect(questView.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom);
        constraintSet.ConstrainHeight(questView.AsNative().Id, (int)ConstraintSet.WrapContent);

        constraintSet.ApplyTo(layout);
    }

    public override void InitialiseViews()
    {
        base.InitialiseViews();


        this.questView = this.CreateView<QuestNotStartedView>(v =>
        {
            // Only the quest whose ID is "1" hides the title icon and gets a start button. For any
            // other ID the icon shows and there is no start button, so the footer text is the only
            // prompt.
            titleIcon.IsHidden = Quest.ID == "1";
            v.Quest = Quest;
            v.BottomDescription = "COMPLETE SELF AWARENESS LEVEL 1 BEFORE ACCESSING THIS QUEST";
            v.HasStartButton = Quest.ID == "1";
            v.BackgroundColour = Colour.White;
        });
    }
}
