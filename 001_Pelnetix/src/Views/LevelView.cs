/*
 * Builds a card for one level of a quest. The top of the card shows the level number, title,
 * points and a progress bar on the quest's colour, and a white lower section holds the intro text
 * and a start button. An optional lock badge sits over the right end of the button. The
 * constructor stores its inputs and calls Initialise, which creates and styles every child view
 * and then fills them through ReloadUI. Only after that does it nest the children in a
 * ConstraintLayout inside a rounded container and position them with SetConstraints. The button's
 * text, style and enabled state depend on the accessible flag, the locked flag and
 * NeedsToCompleteSelfAwareness, which reads the user's progress on level 1 of the first quest.
 */
using System.Linq;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Models;

namespace Pelnetix.Views
{
    public class LevelView : XContainerView
    {
        ConstraintLayout constraintLayout;
        Quest quest;
        Level level;
        /// <summary>
        /// Set once in the constructor and read by the constructor, ReloadUI and the lock-badge
        /// visibility code; nothing here changes them afterwards.
        /// </summary>
        bool AccessibleLevel;
        bool LockedLevel;
        /// <summary>
        /// Supplies the quest list that NeedsToCompleteSelfAwareness searches for level number 1.
        /// </summary>
        IAppData AppData;
        IContainerView containerView;
        IContainerView bottomContainerView;
        ILabel description;
        BigButton startButton;
        IImageView lockIcon;
        IContainerView iconContainer;
        ILabel levelLabel;
        ILabel titleLabel;
        ILabel pointsLabel;
        ProgressBar progressBar;

        public LevelView(Quest quest, Level level, bool isAccessible, bool isLocked, IAppData appData) : base(App.Activity)
        {
            this.quest = quest;
            this.level = level;
            AccessibleLevel = isAccessible;
            LockedLevel = isLocked;
            AppData = appData;

            // Initialise must run first, because every child view field below is null until it has
            // created them.
            Initialise();

            constraintLayout = new ConstraintLayout(App.Activity);
            // The layout needs an Id because SetConstraints anchors children to parent.Id.
            constraintLayout.Id = Android.Views.View.GenerateViewId();
            constraintLayout.Id = Android.Views.View.GenerateViewId();
            // -1 is Android's MATCH_PARENT, so the container fills this view apart from the
            // horizontal Padding2 margins.
            AddView(containerView.AsNative(), -1, -1, config =>
            {
                config.SetMargins(Constants.Padding2, 0, Constants.Padding2, 0);
            });
            containerView.AsNative<XContainerView>().AddView(constraintLayout, -1, -1);

            // Children are drawn in add order, so the white bottom container sits behind the
            // description and button, and the lock icon is drawn above its backing circle.
            constraintLayout.AddViews(bottomContainerView.AsNative(), description.AsNative(), startButton.AsNative(), levelLabel.AsNative(), titleLabel.AsNative(), pointsLabel.AsNative(), progressBar.AsNative(), iconContainer.AsNative(), lockIcon.AsNative());

            // Children may draw outside their own bounds, but ClipToOutline on the container still
            // trims everything to the 15dp rounded corners that cast the 4dp shadow.
            containerView.AsNative<XContainerView>().SetClipChildren(false);
            containerView.AsNative<XContainerView>().SetClipToPadding(false);
            containerView.AsNative<XContainerView>().OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
            containerView.AsNative<XContainerView>().Elevation = 4.dp();
            containerView.AsNative<XContainerView>().ClipToOutline = true;

            // The radius is half the 38dp width and height (58dp button minus 10dp insets at top
            // and bottom), so the badge background is clipped to a circle.
            iconContainer.AsNative<XContainerView>().OutlineProvider = new RoundedCornerOutlineProvider((58.dp() - 20.dp()) / 2);
            iconContainer.AsNative<XContainerView>().ClipToOutline = true;

            SetConstraints();

            // The badge starts hidden and is shown only when the level is accessible,
            // self-awareness is not required and the level is locked.
            lockIcon.AsNative().Visibility = ViewStates.Gone;
            iconContainer.AsNative().Visibility = ViewStates.Gone;
            if (AccessibleLevel && !NeedsToCompleteSelfAwareness)
            {
                lockIcon.AsNative().Visibility = LockedLevel ? ViewStates.Visible : ViewStates.Gone;
                iconContainer.AsNative().Visibility = LockedLevel ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        void SetConstraints()
        {
            var constraints = new ConstraintSet();
            var parent = constraintLayout;
            // The top stack runs level label, title, points, progress bar, each hanging from the
            // bottom of the one above and pinned to both sides with Padding.
            constraints.Connect(levelLabel.AsNative().Id, (int)ConstraintSet.Top, parent.Id, (int)ConstraintSet.Top, Constants.Padding);
            constraints.Connect(levelLabel.AsNative().Id, (int)ConstraintSet.Start, parent.Id, (int)ConstraintSet.Start, Constants.Padding);
            constraints.Connect(levelLabel.AsNative().Id, (int)ConstraintSet.End, parent.Id, (int)ConstraintSet.End, Constants.Padding);
            constraints.ConstrainHeight(levelLabel.AsNative().Id, ConstraintSet.WrapContent);

            constraints.Connect(titleLabel.AsNative().Id, (int)ConstraintSet.Top, levelLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(titleLabel.AsNative().Id, (int)ConstraintSet.Start, parent.Id, (int)ConstraintSet.Start, Constants.Padding);
            constraints.Connect(titleLabel.AsNative().Id, (int)ConstraintSet.End, parent.Id, (int)ConstraintSet.End, Constants.Padding);
            constraints.ConstrainHeight(titleLabel.AsNative().Id, ConstraintSet.WrapContent);

            constraints.Connect(pointsLabel.AsNative().Id, (int)ConstraintSet.Top, titleLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(pointsLabel.AsNative().Id, (int)ConstraintSet.Start, parent.Id, (int)ConstraintSet.Start, Constants.Padding);
            constraints.Connect(pointsLabel.AsNative().Id, (int)ConstraintSet.End, parent.Id, (int)ConstraintSet.End, Constants.Padding);
            constraints.ConstrainHeight(pointsLabel.AsNative().Id, ConstraintSet.WrapContent);

            constraints.Connect(progressBar.AsNative().Id, (int)ConstraintSet.Top, pointsLabel.AsNative().Id, (int)ConstraintSet.Bottom, 10.dp());
            constraints.Connect(progressBar.AsNative().Id, (int)ConstraintSet.Start, parent.Id, (int)ConstraintSet.Start, Constants.Padding);
            constraints.Connect(progressBar.AsNative().Id, (int)ConstraintSet.End, parent.Id, (int)ConstraintSet.End, Constants.Padding);
            constraints.ConstrainHeight(progressBar.AsNative().Id, 8.dp());

            // The description starts inside the white bottom section rather than directly below
            // the progress bar.
            constraints.Connect(description.AsNative().Id, (int)ConstraintSet.Top, bottomContainerView.AsNative().Id, (int)ConstraintSet.Top, Constants.Padding);
            constraints.Connect(description.AsNative().Id, (int)ConstraintSet.Start, parent.Id, (int)ConstraintSet.Start, Constants.Padding);
            constraints.Connect(description.AsNative().Id, (int)ConstraintSet.End, parent.Id, (int)ConstraintSet.End, Constants.Padding);
            constraints.ConstrainHeight(description.AsNative().Id, ConstraintSet.WrapContent);

            constraints.Connect(startButton.AsNative().Id, (int)ConstraintSet.Top, description.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(startButton.AsNative().Id, (int)ConstraintSet.Start, parent.Id, (int)ConstraintSet.Start, Constants.Padding);
            constraints.Connect(startButton.AsNative().Id, (int)ConstraintSet.End, parent.Id, (int)ConstraintSet.End, Constants.Padding);
            // Pinning the button to the parent bottom closes the vertical chain, so the card's
            // height follows its content.
            constraints.Connect(startButton.AsNative().Id, (int)ConstraintSet.Bottom, parent.Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.ConstrainHeight(startButton.AsNative().Id, 58.dp());

            // The badge sits inside the button's right end, inset 10dp from its top, bottom and
            // end. Its width matches the resulting 38dp height.
            constraints.Connect(iconContainer.AsNative().Id, (int)ConstraintSet.Bottom, startButton.AsNative().Id, (int)ConstraintSet.Bottom, 10.dp());
            constraints.Connect(iconContainer.AsNative().Id, (int)ConstraintSet.End, startButton.AsNative().Id, (int)ConstraintSet.End, 10.dp());
            constraints.Connect(iconContainer.AsNative().Id, (int)ConstraintSet.Top, startButton.AsNative().Id, (int)ConstraintSet.Top, 10.dp());
            constraints.ConstrainWidth(iconContainer.AsNative().Id, 58.dp() - 20.dp());

            // The lock image fills the badge with a 5dp inset on every side.
            constraints.Connect(lockIcon.AsNative().Id, (int)ConstraintSet.Bottom, iconContainer.AsNative().Id, (int)ConstraintSet.Bottom, 5.dp());
            constraints.Connect(lockIcon.AsNative().Id, (int)ConstraintSet.End, iconContainer.AsNative().Id, (int)ConstraintSet.End, 5.dp());
            constraints.Connect(lockIcon.AsNative().Id, (int)ConstraintSet.Top, iconContainer.AsNative().Id, (int)ConstraintSet.Top, 5.dp());
            constraints.Connect(lockIcon.AsNative().Id, (int)ConstraintSet.Start, iconContainer.AsNative().Id, (int)ConstraintSet.Start, 5.dp());

            // The white section spans the full width with no margin, from below the progress bar
            // to the bottom of the card. This gives the description and button their white
            // background.
            constraints.Connect(bottomContainerView.AsNative().Id, (int)ConstraintSet.Top, progressBar.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(bottomContainerView.AsNative().Id, (int)ConstraintSet.Start, parent.Id, (int)ConstraintSet.Start);
            constraints.Connect(bottomContainerView.AsNative().Id, (int)ConstraintSet.End, parent.Id, (int)ConstraintSet.End);
            constraints.Connect(bottomContainerView.AsNative().Id, (int)ConstraintSet.Bottom, parent.Id, (int)ConstraintSet.Bottom);

            constraints.ApplyTo(parent);
        }


        bool NeedsToCompleteSelfAwareness
        {
            get
            {
                // True when the user has not completed level 1 of the first quest in AppData and
                // this quest is not the first quest in the user data. User-data IDs are compared
                // as strings. The lookups rerun on every access, and ReloadUI and the constructor
                // read this property four times in all.
                var firstLevel = AppData.Quests.First().Levels.FirstOrDefault(l => l.Number == 1);
                return App.UserData.QuestLevels.FirstOrDefault(ql => ql.ID.ToString() == firstLevel.ID).Status != Status.Complete && quest.ID != App.UserData.Quests.First().ID.ToString();
            }
        }

        void Initialise()
        {
            description = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliRegular(16);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
            });
            bottomContainerView = this.CreateView<IContainerView>(view =>
            {
                view.BackgroundColour = Colour.White;
            });

            containerView = this.CreateView<IContainerView>(view =>
            {
                view.BackgroundColour = Colour.White;
            });
            levelLabel = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliSemiBold(12);
                label.TextColour = Colour.White;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
            });
            titleLabel = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliExtraBold(21);
                label.TextColour = Colour.White;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
            });
            pointsLabel = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliSemiBold(20);
                label.TextColour = Colour.White;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
            });
            progressBar = this.CreateView<ProgressBar>(bar =>
            {
                bar.BarBackgroundColour = Colour.White;
                bar.BackgroundColour = BrandColour.Sky2.WithAlpha(0.5);
            });
            startButton = this.CreateView<BigButton>(button =>
            {
                button.Text = "START HERE!";
                button.Style = ButtonStyle.FilledGreyNoIcon;
                // Tapping hands this level to FlowManager. ReloadUI disables the button whenever
                // the level cannot be started.
                button.Actioned += (s, e) =>
                {
                    FlowManager.Shared.LevelSelected(level);
                };
            });
            lockIcon = this.CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.Center;
                view.Image = Icon.Image("lock", 25, Colour.White);
                view.IsHidden = true;
            });
            iconContainer = this.CreateView<IContainerView>(view =>
            {
                view.BackgroundColour = BrandColour.Stone1.WithAlpha(0.64);
                view.IsHidden = true;
            });
            // Called here so that texts and colours are in place before the constructor attaches
            // the views.
            ReloadUI();
        }

        void ReloadUI()
        {
            levelLabel.Text = $"LEVEL {level.Number}";
            titleLabel.Text = level.Title;
            description.Text = level.Intro;
            // Looks up the user's record for this level by matching its ID against the string form
            // of each stored ID.
            var points = App.UserData.QuestLevels.FirstOrDefault(l => level.ID == l.ID.ToString()).Points;
            // Progress is a fraction of the level's total, so 30 of 120 points gives 0.25. The
            // zero check returns 0 without dividing, which also avoids 0/0 for a level worth no
            // points.
            progressBar.Progress = points == 0 ? 0 : (float)points / level.Points;

            Extensions.SetPointsAttributedString(pointsLabel, points, level.Points, Colour.White);

            // The quest's hex colour drives the top background, a contrasting text colour for the
            // white labels and the button style.
            var colour = Colour.FromString(quest.ColorHexString);
            containerView.BackgroundColour = colour;
            startButton.Style = Extensions.ButtonStyleForColour(colour);
            levelLabel.TextColour = Extensions.TextColourForBrandColour(colour);
            titleLabel.TextColour = Extensions.TextColourForBrandColour(colour);
            pointsLabel.TextColour = Extensions.TextColourForBrandColour(colour);

            // Three cases apply. If the level is accessible and self-awareness is not required,
            // the button gets the quest style, reads "START HERE!" and is enabled. If it is
            // accessible but self-awareness is still required, the button is grey, reads "START
            // WITH SELF AWARENESS" and is disabled. If it is not accessible, the button is grey,
            // reads "COMPLETE LOWER LEVELS" and is disabled.
            startButton.Style = AccessibleLevel && !NeedsToCompleteSelfAwareness ? Extensions.ButtonStyleForColour(colour) : ButtonStyle.FilledGreyNoIcon;
            startButton.Text = AccessibleLevel ? !NeedsToCompleteSelfAwareness ? "START HERE!" : "START WITH SELF AWARENESS" : "COMPLETE LOWER LEVELS";
            startButton.Enabled = AccessibleLevel && !NeedsToCompleteSelfAwareness;
            // The lock badge mirrors LockedLevel only when the level can be started; otherwise it
            // keeps its hidden setting from Initialise.
            if (AccessibleLevel && !NeedsToCompleteSelfAwareness)
            {
                lockIcon.IsHidden = !LockedLevel;
                iconContainer.IsHidden = !LockedLevel;
            }
        }
    }
}
