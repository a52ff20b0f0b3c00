/*
 * Builds and fills an Android dashboard card for a quest whose level the user is working on. The
 * constructor creates the shared-UI subviews, wraps their native views in a ConstraintLayout
 * inside the item's own view, and pins them with one ConstraintSet. Every subview must exist
 * before it is added, and must be added before the constraints are applied. Bind reads the bound
 * Quest and App.UserData to pick a level, fill the labels, choose the button caption and store
 * which user step the button should open. The button's tap handler later reads that stored index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables.Shapes;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Models;
using static Pelnetix.Extensions;
using static Pelnetix.FlowManager;

namespace Pelnetix.Views
{
    /// <summary>
    /// Relies on the base class for Data, Level, View and DynamicDimension; Level is assigned in
    /// Bind and read again by the button's tap handler.
    /// </summary>
    public class DashboardQuestInProgressCollectionItem : DashboardQuestCollectionItem
    {
            /// <summary>
            /// Root of the native hierarchy; its generated Id is what lets the ConstraintSet attach
            /// subviews to the parent's edges.
            /// </summary>
            ConstraintLayout layout;
            /// <summary>
            /// Position in the filtered list of user steps, not in Level.Steps, that Bind picks for
            /// the button; it is null until the first Bind, and the tap handler reads it with
            /// .Value.
            /// </summary>
            int? userStepIndex;
        // subviews
        ILabel skillTitle;
        IContainerView containerView;
        ILabel levelLabel;
        ILabel titleLabel;
        ILabel pointsLabel;
        BigButton textButton;
        ILabel infoLabel;
        IImageView infoIcon;
        ILabel daysDigitLabel;
        ILabel daysTitleLabel;
        ILabel actionsDigitLabel;
        ILabel actionsTitleLabel;

        public DashboardQuestInProgressCollectionItem(Context context) : base(context)
        {
            // Runs first because AddViews and ConfigureConstraints call AsNative on every subview
            // field, which would otherwise still be null.
            InitialiseViews();

            layout = new ConstraintLayout(context);
            // ConstraintSet refers to views only by Id, and the parent constraints use layout.Id,
            // so the Id is generated before any constraint is made.
            layout.Id = Android.Views.View.GenerateViewId();

            // Views are added before constraints are configured because ApplyTo only affects
            // children already in the layout.
            AddViews();
            ConfigureConstraints();

        }

        /// <summary>
        /// Adds the native subviews to the layout, then puts the layout into the item's root view
        /// at full width and height. It also gives the card and the two digit badges rounded
        /// outlines. The root view is cast to ViewGroup here, so it must be one.
        /// </summary>
        public void AddViews()
        {
            // Children draw in this order, so the card background listed early sits under the
            // labels and the button listed after it.
            layout.AddViews(
                skillTitle.AsNative(),
                containerView.AsNative(),
                titleLabel.AsNative(),
                levelLabel.AsNative(),
                pointsLabel.AsNative(),
                infoIcon.AsNative(),
                infoLabel.AsNative(),
                daysDigitLabel.AsNative(),
                daysTitleLabel.AsNative(),
                actionsDigitLabel.AsNative(),
                actionsTitleLabel.AsNative(),
                textButton.AsNative()
            );
            ((ViewGroup)View).AddView(layout, Android.Widget.LinearLayout.LayoutParams.MatchParent, Android.Widget.LinearLayout.LayoutParams.MatchParent);

            // ClipToOutline is paired with each outline provider so content is clipped to the
            // rounded shape: 15dp for the card, 5dp for the two 40dp digit squares.
            containerView.AsNative().ClipToOutline = true;
            containerView.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(15.dp());

            daysDigitLabel.AsNative().ClipToOutline = true;
            daysDigitLabel.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(5.dp());

            actionsDigitLabel.AsNative().ClipToOutline = true;
            actionsDigitLabel.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(5.dp());

        }

        /// <summary>
        /// Places the skill title above a coloured card. Level, title and points stack at the
        /// card's left, a days and actions column sits at its top right, and a button or info row
        /// goes under the points.
        /// </summary>
        void ConfigureConstraints()
        {

            var constraints = new ConstraintSet();

            // skill title
            constraints.Connect(skillTitle.AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top);
            constraints.Connect(skillTitle.AsNative().Id, (int)ConstraintSet.Start, layout.Id, (int)ConstraintSet.Start, Constants.Padding2);
            constraints.Connect(skillTitle.AsNative().Id, (int)ConstraintSet.End, layout.Id, (int)ConstraintSet.End, Constants.Padding2);
            constraints.ConstrainHeight(skillTitle.AsNative().Id, Android.Widget.LinearLayout.LayoutParams.WrapContent);

            // container view
            constraints.Connect(containerView.AsNative().Id, (int)ConstraintSet.Top, skillTitle.AsNative().Id, (int)ConstraintSet.Bottom, 5.dp());
            constraints.Connect(containerView.AsNative().Id, (int)ConstraintSet.Start, layout.Id, (int)ConstraintSet.Start);
            constraints.Connect(containerView.AsNative().Id, (int)ConstraintSet.End, layout.Id, (int)ConstraintSet.End);
            // The bottom is tied to the layout's bottom, so the card takes all the height left
            // under the skill title.
            constraints.Connect(containerView.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom);

            // Level label
            constraints.Connect(levelLabel.AsNative().Id, (int)ConstraintSet.Top, containerView.AsNative().Id, (int)ConstraintSet.Top, Constants.Padding);
            constraints.Connect(levelLabel.AsNative().Id, (int)ConstraintSet.Start, containerView.AsNative().Id, (int)ConstraintSet.Start, Constants.Padding);
            constraints.Connect(levelLabel.AsNative().Id, (int)ConstraintSet.End, containerView.AsNative().Id, (int)ConstraintSet.End, Constants.Padding);
            constraints.ConstrainHeight(levelLabel.AsNative().Id, Android.Widget.LinearLayout.LayoutParams.WrapContent);

            // Title label
            constraints.Connect(titleLabel.AsNative().Id, (int)ConstraintSet.Top, levelLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(titleLabel.AsNative().Id, (int)ConstraintSet.Start, containerView.AsNative().Id, (int)ConstraintSet.Start, Constants.Padding);
            // The title's end stops at the days column's start, so a long title wraps before it
            // can run under the badges.
            constraints.Connect(titleLabel.AsNative().Id, (int)ConstraintSet.End, daysTitleLabel.AsNative().Id, (int)ConstraintSet.Start, Constants.Padding);
            constraints.ConstrainHeight(titleLabel.AsNative().Id, Android.Widget.LinearLayout.LayoutParams.WrapContent);

            // Actions label
            constraints.Connect(actionsDigitLabel.AsNative().Id, (int)ConstraintSet.Top, containerView.AsNative().Id, (int)ConstraintSet.Top, Constants.Padding);
            // The badge columns chain from the right. The actions digit is pinned to the card's
            // top right, and its 70dp title is centred under it. The days title ends 5dp left of
            // that title, and the days digit is centred above the days title.
            constraints.Connect(actionsDigitLabel.AsNative().Id, (int)ConstraintSet.End, containerView.AsNative().Id, (int)ConstraintSet.End, Constants.Padding);
            constraints.ConstrainWidth(actionsDigitLabel.AsNative().Id, 40.dp());
            constraints.ConstrainHeight(actionsDigitLabel.AsNative().Id, 40.dp());

            constraints.Connect(actionsTitleLabel.AsNative().Id, (int)ConstraintSet.Top, actionsDigitLabel.AsNative().Id, (int)ConstraintSet.Bottom, 10.dp());
            constraints.Connect(actionsTitleLabel.AsNative().Id, (int)ConstraintSet.Start, actionsDigitLabel.AsNative().Id, (int)ConstraintSet.Start);
            constraints.Connect(actionsTitleLabel.AsNative().Id, (int)ConstraintSet.End, actionsDigitLabel.AsNative().Id, (int)ConstraintSet.End);
            constraints.ConstrainHeight(actionsTitleLabel.AsNative().Id, Android.Widget.LinearLayout.LayoutParams.WrapContent);
            constraints.ConstrainWidth(actionsTitleLabel.AsNative().Id, 70.dp());

            // Days label
            constraints.Connect(daysDigitLabel.AsNative().Id, (int)ConstraintSet.Top, containerView.AsNative().Id, (int)ConstraintSet.Top, Constants.Padding);
            constraints.Connect(daysDigitLabel.AsNative().Id, (int)ConstraintSet.Start, daysTitleLabel.AsNative().Id, (int)ConstraintSet.Start);
            constraints.Connect(daysDigitLabel.AsNative().Id, (int)ConstraintSet.End, daysTitleLabel.AsNative().Id, (int)ConstraintSet.End);
            constraints.ConstrainWidth(daysDigitLabel.AsNative().Id, 40.dp());
            constraints.ConstrainHeight(daysDigitLabel.AsNative().Id, 40.dp());

            constraints.Connect(daysTitleLabel.AsNative().Id, (int)ConstraintSet.Top, daysDigitLabel.AsNative().Id, (int)ConstraintSet.Bottom, 10.dp());
            // The days title has no start constraint; its position comes only from this end link
            // and its fixed 70dp width.
            constraints.Connect(daysTitleLabel.AsNative().Id, (int)ConstraintSet.End, actionsTitleLabel.AsNative().Id, (int)ConstraintSet.Start, 5.dp());
            constraints.ConstrainHeight(daysTitleLabel.AsNative().Id, Android.Widget.LinearLayout.LayoutParams.WrapContent);
            constraints.ConstrainWidth(daysTitleLabel.AsNative().Id, 70.dp());


            // Points / XP label
            constraints.Connect(pointsLabel.AsNative().Id, (int)ConstraintSet.Top, titleLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(pointsLabel.AsNative().Id, (int)ConstraintSet.Start, titleLabel.AsNative().Id, (int)ConstraintSet.Start);
            constraints.Connect(pointsLabel.AsNative().Id, (int)ConstraintSet.End, containerView.AsNative().Id, (int)ConstraintSet.End, Constants.Padding);
            constraints.ConstrainHeight(pointsLabel.AsNative().Id, Android.Widget.LinearLayout.LayoutParams.WrapContent);
                        
            //Is in progress quest infos
            constraints.Connect(infoIcon.AsNative().Id, (int)ConstraintSet.Top, pointsLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            // The info icon and the button both hang below the points label. The info row is made
            // Gone at the end of this method, so the button takes that slot.
            constraints.Connect(infoIcon.AsNative().Id, (int)ConstraintSet.Start, containerView.AsNative().Id, (int)ConstraintSet.Start, Constants.Padding);
            constraints.ConstrainWidth(infoIcon.AsNative().Id, 24.dp());
            constraints.ConstrainHeight(infoIcon.AsNative().Id, 24.dp());

            constraints.Connect(infoLabel.AsNative().Id, (int)ConstraintSet.Top, infoIcon.AsNative().Id, (int)ConstraintSet.Top);
            constraints.Connect(infoLabel.AsNative().Id, (int)ConstraintSet.Start, infoIcon.AsNative().Id, (int)ConstraintSet.End, Constants.Padding);
            constraints.Connect(infoLabel.AsNative().Id, (int)ConstraintSet.End, containerView.AsNative().Id, (int)ConstraintSet.End, Constants.Padding);
            constraints.Connect(infoLabel.AsNative().Id, (int)ConstraintSet.Bottom, containerView.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.ConstrainHeight(infoLabel.AsNative().Id, Android.Widget.LinearLayout.LayoutParams.WrapContent);

            //Button
            constraints.Connect(textButton.AsNative().Id, (int)ConstraintSet.Top, pointsLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(textButton.AsNative().Id, (int)ConstraintSet.Start, containerView.AsNative().Id, (int)ConstraintSet.Start, Constants.Padding);
            constraints.Connect(textButton.AsNative().Id, (int)ConstraintSet.End, containerView.AsNative().Id, (int)ConstraintSet.End, Constants.Padding);
            constraints.Connect(textButton.AsNative().Id, (int)ConstraintSet.Bottom, containerView.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.ConstrainHeight(textButton.AsNative().Id, 58.dp());
            



            // None of the connections above take effect until this call applies them to the
            // layout's children.
            constraints.ApplyTo(layout);

            // Set after ApplyTo so the info row is Gone from the first layout pass; both views
            // were also created with IsHidden set.
            infoLabel.AsNative().Visibility = ViewStates.Gone;
            infoIcon.AsNative().Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Shows the days and actions badges with their titles only when passed true. Bind passes
        /// true only when the third user step is in progress, which also hides badge text left from
        /// an earlier Bind.
        /// </summary>
        void UpdateUINative(bool hasInProgressMission)
        {
            daysDigitLabel.AsNative().Visibility = !hasInProgressMission? ViewStates.Gone : ViewStates.Visible;
            daysTitleLabel.AsNative().Visibility = !hasInProgressMission ? ViewStates.Gone : ViewStates.Visible;
            actionsDigitLabel.AsNative().Visibility = !hasInProgressMission ? ViewStates.Gone : ViewStates.Visible;
            actionsTitleLabel.AsNative().Visibility = !hasInProgressMission ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Creates each subview through the shared UI factory and sets its fixed styling; colours
        /// that depend on the quest are set later in Bind.
        /// </summary>
        private void InitialiseViews()
        {
            DynamicDimension = DimensionType.Width;

            skillTitle = this.CreateView<ILabel>(label => {
                label.Font = BrandFont.MuliRegular(12f);
                label.TextColour = BrandColour.Stone2;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
            });

            containerView = this.CreateView<IContainerView>(view => {
            });

            levelLabel = this.CreateView<ILabel>(label => {
                label.Font = BrandFont.MuliSemiBold(12f);
                label.TextColour = Colour.White;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;                
            });

            titleLabel = this.CreateView<ILabel>(label => {
                label.Font = BrandFont.MuliExtraBold(21f);
                label.TextColour = Colour.White;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
            });

            pointsLabel = this.CreateView<ILabel>(label => {
                label.Font = BrandFont.MuliSemiBold(24f);
                label.TextColour = Colour.White;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
            });

            daysDigitLabel = this.CreateView<ILabel>(label => {
                label.Font = BrandFont.MuliRegular(24f);
                label.TextColour = Colour.White;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Center;
                label.MaximumLines = 1;
                // Bind replaces this 0.4 alpha background with either Sky2 at 0.5 or Pepper.
                label.BackgroundColour = BrandColour.Sky2.WithAlpha(0.4);
            });

            daysTitleLabel = this.CreateView<ILabel>(label => {
                label.Font = BrandFont.MuliRegular(12f);
                label.TextColour = Colour.White;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Center;
                label.MaximumLines = 0;
            });

            actionsDigitLabel = this.CreateView<ILabel>(label => {
                label.Font = BrandFont.MuliRegular(24f);
                label.TextColour = Colour.White;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Center;
                label.MaximumLines = 1;
                label.BackgroundColour = BrandColour.Sky2.WithAlpha(0.4);
            });

            actionsTitleLabel = this.CreateView<ILabel>(label => {
                label.Font = BrandFont.MuliRegular(12f);
                label.TextColour = Colour.White;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Center;
                label.MaximumLines = 0;
            });

            infoLabel = this.CreateView<ILabel>(label => {
                label.Font = BrandFont.MuliRegular(12f);
                label.TextColour = Colour.White;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                label.IsHidden = true;
            });

            textButton = this.CreateView<BigButton>(label => {
                label.Style = ButtonStyle.TransparentWhiteBorder;
                // Runs on each tap and relies on Bind having already set Level and userStepIndex
                // for the current data.
                label.Actioned += (s, e) => {
                    // Rebuilds the same filtered list as Bind at tap time, so the stored index
                    // applies to the user's current steps in App.UserData order.
                    var userSteps = App.UserData.QuestSteps.Where(s => Level.Steps.Any(ls => ls.ID == s.ID)).ToList();
                    // Maps the chosen user step back to its Level step by ID. With userStepIndex
                    // 2, the ID of the third matching user step selects the Level step that has
                    // that ID.
                    var step = Level.Steps.FirstOrDefault(s => s.ID == userSteps[userStepIndex.Value].ID);
                    if (step != null)
                    {
                        // Hands the Level step to the shared FlowManager; when no ID matches, the
                        // tap does nothing.
                        FlowManager.Shared.StepSelected(step);
                    }
                };
            });

            infoIcon = this.CreateView<IImageView>(view => {
                view.ScaleMode = ImageScaleMode.Fit;
                // Clock icon used only in the info row, which ConfigureConstraints keeps Gone.
                view.Image = Icon.Image("clock-outline", 25, Colour.White.WithAlpha(0.65f));
                view.IsHidden = true;
            });
        }

        public override void Bind()
        {
            // Binds only Quest data; any other Data leaves the views as they were.
            if (Data is Quest quest)
            {
                // Picks the first quest level whose matching user level, compared by ID as a
                // string, is InProgress. It falls back to the first level when none is. The result
                // stays in Level for the tap handler.
                Level = quest.Levels.FirstOrDefault(l => App.UserData.QuestLevels.FirstOrDefault(level => l.ID == level.ID.ToString()).Status == Models.Status.InProgress) ?? quest.Levels[0];
                // User record for the chosen level; its Status and Points drive the started state
                // and the points label.
                Models.UserQuestLevel userLevel = App.UserData.QuestLevels.FirstOrDefault(l => Level.ID == l.ID.ToString());
                // Only the user steps that belong to this level, kept in App.UserData order; the
                // branch chain below indexes into this list.
                List<UserQuestStep> userSteps = App.UserData.QuestSteps.Where(s => Level.Steps.Any(ls => ls.ID == s.ID)).ToList();
                var isLevelStarted = userLevel.Status == Models.Status.InProgress;
                skillTitle.Text = quest.Title.ToUpper();
                levelLabel.Text = $"LEVEL {Level.Number}";
                titleLabel.Text = Level.Title;

                // The level's third step supplies the deadline shown in the days badge, whichever
                // step the user is on.
                var reflectionStep = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == Level.Steps[2].ID);
                var deadline = reflectionStep.FinishDate;
                var today = DateTime.Now;
                // Remaining time is the deadline minus the local time now; a deadline five days
                // ahead gives about five days, which the two extension methods below turn into the
                // badge value and its caption.
                var remainingTime = (deadline - today);
                daysDigitLabel.Text = isLevelStarted ? remainingTime.GetRemainingTimeValue() : "";
                // A level that is not started shows an empty Pepper badge with "Level not started"
                // instead of a count.
                daysDigitLabel.BackgroundColour = isLevelStarted ? BrandColour.Sky2.WithAlpha(0.5) : BrandColour.Pepper;
                daysTitleLabel.Text = isLevelStarted ? remainingTime.GetRemainingTimeLabelFormatted() + " to complete mission" : "Level not started";

                // The button appears only for a started level; its caption and index are still set
                // below either way.
                textButton.IsHidden = !isLevelStarted;
                    
                        
                // Checks user steps 0 to 3 in order and stops at the first one that is InProgress;
                // that index is what the button opens. Statuses Complete, Complete, InProgress
                // take the mission branch with index 2. With none in progress, the caption is
                // CONTINUE LEVEL and step 0 opens.
                var isMission = false;
                if (userSteps.Count() >= 1 && userSteps[0].Status == Models.Status.InProgress)
                {
                    textButton.Text = "CONTINUE MY LEARNING";
                    userStepIndex = 0;

                }
                else if (userSteps.Count() >= 2 && userSteps[1].Status == Models.Status.InProgress)
                {
                    textButton.Text = "TEST MY LEARNING";
                    userStepIndex = 1;
                }
                else if (userSteps.Count() >= 3 && userSteps[2].Status == Models.Status.InProgress)
                {
                    // reflection
                    var modules = Level.Steps[2].Modules.Where(m => m.Type == ModuleType.Action);
                    // The count starts at the number of action modules and drops by one for each module
                    // with at least one reflection the user has an action for. Example: with 4
                    // modules and actions under 3 of them, it shows 1. It never goes below zero.
                    var remainingActions = modules.Count();
                    foreach (var module in modules)
                    {
                        if (module.Reflections.Any(r => App.UserData.UserActions.Any(ur=> ur.ParentId == r.Id.ToString())))
                            remainingActions--;
                    }

                    // The actions badge text is written only in this branch; in the others,
                    // UpdateUINative(false) hides the badges.
                    actionsDigitLabel.Text = remainingActions.ToString();
                    actionsDigitLabel.BackgroundColour = isLevelStarted ? BrandColour.Sky2.WithAlpha(0.5) : BrandColour.Pepper;
                    actionsTitleLabel.Text = isLevelStarted ? "Actions remaining" : "Level not started";
                    textButton.Text = "CONTINUE MY MISSION";
                    userStepIndex = 2;
                    isMission = true;
                }
                else if (userSteps.Count() >= 4 && userSteps[3].Status == Models.Status.InProgress)
                {
                    textButton.Text = "CONTINUE MY REFLECTION";
                    userStepIndex = 3;
                }
                else
                {
                    textButton.Text = "CONTINUE LEVEL";
                    userStepIndex = 0;
                }


                // The user's earned points for the level and the level's total are passed to the
                // shared helper that formats the points label.
                int Points = userLevel.Points;

                Extensions.SetPointsAttributedString(pointsLabel, Points, Level.Points, Colour.White);


                // The card colour comes from the quest's hex string, and the text and button
                // colours follow from it. The two digit badges keep the white text set when they
                // were created.
                var colour = Colour.FromString(quest.ColorHexString);
                containerView.BackgroundColour = colour;
                levelLabel.TextColour = colour.TextColourForBrandColour();
                titleLabel.TextColour = colour.TextColourForBrandColour();
                pointsLabel.TextColour = colour.TextColourForBrandColour();
                daysTitleLabel.TextColour = colour.TextColourForBrandColour();
                actionsTitleLabel.TextColour = colour.TextColourForBrandColour();
                textButton.TextColour = colour.TextColourForBrandColour();
                // White derived text gets the white-bordered button style; any other colour gets
                // the dark-bordered one.
                textButton.Style = colour.TextColourForBrandColour() == Colour.White ? ButtonStyle.TransparentWhiteBorder : ButtonStyle.TransparentDarkBorder;

                // Called last so the badge visibility matches the branch chosen above.
                UpdateUINative(isMission);
            }
        }
       
        /// <summary>
        /// Clears only the button caption; the other labels, Level and userStepIndex keep their
        /// values until the next Bind.
        /// </summary>
        public override void Unbind()
        {
            textButton.Text = "";
        }
    }
}
