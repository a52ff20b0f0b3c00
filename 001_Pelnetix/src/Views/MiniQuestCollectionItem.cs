/*
 * Builds and fills one card in a quest collection: a category caption above a rounded, raised
 * white card that holds a header image, the quest title, a points score, optional days and actions
 * counters, and a button. The constructor must run InitialiseViews, then create the two
 * ConstraintLayouts, then AddViews and SetConstraints, because each step uses views made by the
 * one before. Bind runs after the public category and Quest fields are set. It picks the level and
 * step to show from App.UserData, fills the texts and records userStepIndex, which the button's
 * tap handler later uses to open that step through FlowManager.
 */
using System;
using System.Reflection.Metadata;
using System.Linq;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using Java.Lang;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static WelbeBex.Xplat.UI.Droid.DroidExtensions;

namespace Pelnetix.Views
{
    public class MiniQuestCollectionItem : XCollectionViewItem
    {
        /// <summary>
        /// layout is the outer container placed in the item's root view and holds skillTitle and
        /// containerView; containerView is the white card that holds every other child.
        /// </summary>
        private ConstraintLayout layout, containerView;
        private ILabel pointsLabel;
        /// <summary>
        /// category and Quest must be set before Bind, which reads category.GroupTitle and Quest's
        /// Levels, Title and ImageURL.
        /// </summary>
        public MiniQuestCategory category;
        public Quest Quest;
        /// <summary>
        /// Every Bind overwrites Level with the level it chooses, and the button's tap handler
        /// reads it back.
        /// </summary>
        public Level Level;
        /// <summary>
        /// Set to a value from 0 to 3 on every path through Bind; the tap handler reads it with
        /// .Value, so Bind must run before the button can be used.
        /// </summary>
        private int? userStepIndex;
        private ILabel skillTitle;
        private IImageView headerImage;
        private ILabel titleLabel;
        private BigButton textButton;
        private ILabel daysDigitLabel;
        private ILabel daysTitleLabel;
        private ILabel actionsDigitLabel;
        private ILabel actionsTitleLabel;

        public MiniQuestCollectionItem(Context context) : base(context)
        {
            // Creates every child view except pointsLabel; this must come before AddViews, which
            // only places existing views.
            InitialiseViews();
            layout = new ConstraintLayout(context) { Id = View.GenerateViewId() };
            containerView = new ConstraintLayout(context) { Id = View.GenerateViewId() };
            containerView.SetBackgroundColor(Colour.White);
            AddViews();
            // The views must already be added and have ids before SetConstraints links them.
            SetConstraints();
        }
        /// <summary>
        /// Creates pointsLabel, places skillTitle and the card in layout and the other views in the
        /// card, then adds layout to the item's root view with -1 for both sizes, which is
        /// MATCH_PARENT.
        /// </summary>
        public void AddViews()
        {
            pointsLabel = this.CreateView<ILabel>(
               (label) =>
               {
                   label.TextColour = BrandColour.Stone2;
                   label.Font = BrandFont.MuliSemiBold(24f);
                   label.MaximumLines = 999;
               }
           );

            layout.AddViews(
                skillTitle.AsNative(),
                containerView
            );

            containerView.AddViews(
                headerImage.AsNative(),
                titleLabel.AsNative(),
                pointsLabel.AsNative(),
                daysDigitLabel.AsNative(),
                daysTitleLabel.AsNative(),
                actionsDigitLabel.AsNative(),
                actionsTitleLabel.AsNative(),
                textButton.AsNative()
            );
            ((ViewGroup)View).AddView(layout, -1, -1);

            // Clipping to a rounded outline trims each digit label's translucent background to 5dp
            // corners.
            daysDigitLabel.AsNative().ClipToOutline = true;
            daysDigitLabel.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(5.dp());

            actionsDigitLabel.AsNative().ClipToOutline = true;
            actionsDigitLabel.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(5.dp());

            // The card gets 15dp rounded corners and an 8dp elevation shadow.
            containerView.ClipToOutline = true;
            containerView.OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
            containerView.Elevation = 8.dp();

            // Turning off child clipping in layout and in the item lets content such as the card's
            // shadow draw past the parents' bounds.
            layout.SetClipChildren(false);
            SetClipChildren(false);
        }

        /// <summary>
        /// Builds one ConstraintSet for the children of both containers, then applies it to
        /// containerView and to layout, so each container takes the constraints for its own
        /// children. Inside the card the vertical chain runs: a 230dp header at the top, title and
        /// points under it, two 40dp counters under the title, and a 58dp button under the days
        /// counter that reaches the card's bottom. The card's wrap-content height follows this
        /// chain.
        /// </summary>
        private void SetConstraints()
        {
            ConstraintSet constraintSet = new ConstraintSet();
            {
                constraintSet.Connect(skillTitle.AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top);
                constraintSet.Connect(skillTitle.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2 * 2);
                constraintSet.Connect(skillTitle.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2 * 2);
                constraintSet.ConstrainHeight(skillTitle.AsNative().Id, ConstraintSet.WrapContent); // set skills text

                // The card hangs 5dp below the caption. Its side inset is Padding2, half the
                // caption's inset, and its bottom inset is Padding.
                constraintSet.Connect(containerView.Id, (int)ConstraintSet.Top, skillTitle.AsNative().Id, (int)ConstraintSet.Bottom, 5.dp());
                constraintSet.Connect(containerView.Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
                constraintSet.Connect(containerView.Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
                constraintSet.Connect(containerView.Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom, Constants.Padding);
                constraintSet.ConstrainHeight(containerView.Id, ConstraintSet.WrapContent);

                constraintSet.Connect(headerImage.AsNative().Id, (int)ConstraintSet.Top, containerView.Id, (int)ConstraintSet.Top);
                constraintSet.Connect(headerImage.AsNative().Id, (int)ConstraintSet.Left, containerView.Id, (int)ConstraintSet.Left);
                constraintSet.Connect(headerImage.AsNative().Id, (int)ConstraintSet.Right, containerView.Id, (int)ConstraintSet.Right);
                constraintSet.ConstrainHeight(headerImage.AsNative().Id, 230.dp()); // set header image

                // Points sit at the right under the header. The title runs from the left edge to
                // Padding2 before the points, so a longer score narrows the title rather than
                // overlapping it.
                constraintSet.Connect(pointsLabel.AsNative().Id, (int)ConstraintSet.Top, headerImage.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
                constraintSet.Connect(pointsLabel.AsNative().Id, (int)ConstraintSet.Right, containerView.Id, (int)ConstraintSet.Right, Constants.Padding);
                constraintSet.ConstrainHeight(pointsLabel.AsNative().Id, ConstraintSet.WrapContent);

                constraintSet.Connect(titleLabel.AsNative().Id, (int)ConstraintSet.Top, headerImage.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
                constraintSet.Connect(titleLabel.AsNative().Id, (int)ConstraintSet.Left, containerView.Id, (int)ConstraintSet.Left, Constants.Padding);
                constraintSet.Connect(titleLabel.AsNative().Id, (int)ConstraintSet.Right, pointsLabel.AsNative().Id, (int)ConstraintSet.Left, Constants.Padding2);
                constraintSet.ConstrainHeight(titleLabel.AsNative().Id, ConstraintSet.WrapContent); // set title text

                // The actions counter is laid out from right to left: its title sits against the
                // card's right edge and the 40dp digit sits PaddingHalfed to its left. The title
                // has no top link and takes its height position from CenterVertically below.
                constraintSet.Connect(actionsTitleLabel.AsNative().Id, (int)ConstraintSet.Right, containerView.Id, (int)ConstraintSet.Right, Constants.Padding);
                constraintSet.ConstrainHeight(actionsTitleLabel.AsNative().Id, ConstraintSet.WrapContent);

                constraintSet.Connect(actionsDigitLabel.AsNative().Id, (int)ConstraintSet.Top, titleLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
                constraintSet.Connect(actionsDigitLabel.AsNative().Id, (int)ConstraintSet.Right, actionsTitleLabel.AsNative().Id, (int)ConstraintSet.Left, Constants.PaddingHalfed);
                constraintSet.ConstrainWidth(actionsDigitLabel.AsNative().Id, 40.dp());
                constraintSet.ConstrainHeight(actionsDigitLabel.AsNative().Id, 40.dp()); // set digit points bg width & height

                constraintSet.CenterVertically(actionsTitleLabel.AsNative().Id, actionsDigitLabel.AsNative().Id); // set actions title vertical center to digit points

                constraintSet.Connect(daysDigitLabel.AsNative().Id, (int)ConstraintSet.Top, titleLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
                constraintSet.Connect(daysDigitLabel.AsNative().Id, (int)ConstraintSet.Left, containerView.Id, (int)ConstraintSet.Left, Constants.Padding);
                constraintSet.ConstrainWidth(daysDigitLabel.AsNative().Id, 40.dp());
                constraintSet.ConstrainHeight(daysDigitLabel.AsNative().Id, 40.dp()); // set digit days bg width & height

                // The days title spans from just right of the days digit to the left edge of the
                // actions digit, taking the width between the two counters.
                constraintSet.Connect(daysTitleLabel.AsNative().Id, (int)ConstraintSet.Left, daysDigitLabel.AsNative().Id, (int)ConstraintSet.Right, Constants.PaddingHalfed);
                constraintSet.Connect(daysTitleLabel.AsNative().Id, (int)ConstraintSet.Right, actionsDigitLabel.AsNative().Id, (int)ConstraintSet.Left);
                constraintSet.CenterVertically(daysTitleLabel.AsNative().Id, daysDigitLabel.AsNative().Id); // set days title vertical center to digit days
                constraintSet.ConstrainHeight(daysTitleLabel.AsNative().Id, ConstraintSet.WrapContent);

                // The button hangs from the days digit, and UpdateUINative later replaces this top
                // link.
                constraintSet.Connect(textButton.AsNative().Id, (int)ConstraintSet.Top, daysDigitLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
                constraintSet.Connect(textButton.AsNative().Id, (int)ConstraintSet.Left, containerView.Id, (int)ConstraintSet.Left, Constants.Padding);
                constraintSet.Connect(textButton.AsNative().Id, (int)ConstraintSet.Right, containerView.Id, (int)ConstraintSet.Right, Constants.Padding);
                constraintSet.Connect(textButton.AsNative().Id, (int)ConstraintSet.Bottom, containerView.Id, (int)ConstraintSet.Bottom, Constants.Padding);
                constraintSet.ConstrainHeight(textButton.AsNative().Id, 58.dp()); // set text button
            }

            constraintSet.ApplyTo(containerView);
            constraintSet.ApplyTo(layout);
        }

        /// <summary>
        /// Null or empty URLs are ignored, so the header keeps the image it already showed rather
        /// than being cleared.
        /// </summary>
        private void LoadImage(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                headerImage.SetImageFromURL(url);
            }
        }

        /// <summary>
        /// Shows "points / max pts" with everything after the points number in a 12pt MuliSemiBold
        /// face; the number keeps the label's 24pt size.
        /// </summary>
        private void SetPointsAttributedString(int points, int maxPoints)
        {
            var textView = (TextView)pointsLabel.AsNative();

            var text = $"{points} / {maxPoints} pts";
            SpannableString spannableString = new SpannableString(text);
            
            // Counts back from the end over " / " (3 chars), the digits of maxPoints and " pts" (4
            // chars). For points 40 and maxPoints 120, the text "40 / 120 pts" has length 12, and
            // 12 - (3 + 3 + 4) = 2, so the span covers " / 120 pts" whatever the width of the
            // points number.
            int spanStart = text.Length - (3 + maxPoints.ToString().Length + 4);
            spannableString.SetSpan(new WelbeBex.Xplat.UI.Droid.TypefaceSpan(BrandFont.MuliSemiBold(12)), spanStart, text.Length, SpanTypes.ExclusiveExclusive);
            textView.SetText(spannableString, TextView.BufferType.Spannable);
        }

        /// <summary>
        /// Bind passes missionStarted here, not the level status, so the days and actions counters
        /// and their titles are Visible only while the mission step is in progress and Gone
        /// otherwise. It then clones layout's constraints, clears the button's top link and relinks
        /// it. When the flag is false it links to the bottom of the days digit, and when true to
        /// the bottom of the title. The set is then applied to layout.
        /// </summary>
        private void UpdateUINative(bool hasInProgressMission)
        {
            daysDigitLabel.AsNative().Visibility = !hasInProgressMission ? ViewStates.Gone : ViewStates.Visible;
            daysTitleLabel.AsNative().Visibility = !hasInProgressMission ? ViewStates.Gone : ViewStates.Visible;
            actionsDigitLabel.AsNative().Visibility = !hasInProgressMission ? ViewStates.Gone : ViewStates.Visible;
            actionsTitleLabel.AsNative().Visibility = !hasInProgressMission ? ViewStates.Gone : ViewStates.Visible;

            ConstraintSet constraintSet = new ConstraintSet();
            constraintSet.Clone(layout);
            constraintSet.Clear(textButton.AsNative().Id, (int)ConstraintSet.Top);

            if (!hasInProgressMission)
            {
                constraintSet.Connect(textButton.AsNative().Id, (int)ConstraintSet.Top, daysDigitLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            }
            else
            {
                constraintSet.Connect(textButton.AsNative().Id, (int)ConstraintSet.Top, titleLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            }

            constraintSet.ApplyTo(layout);
        }

        /// <summary>
        /// Creates each child through CreateView and styles it in the callback; pointsLabel is
        /// created later, in AddViews.
        /// </summary>
        private void InitialiseViews()
        {
            DynamicDimension = DimensionType.None;
            skillTitle = this.CreateView<ILabel>(
                (label) =>
                {
                    label.Font = BrandFont.MuliRegular(12);
                    label.TextColour = BrandColour.Stone2;
                    label.VerticalGravity = VerticalGravity.Centre;
                    label.HorizontalGravity = HorizontalGravity.Left;
                    label.MaximumLines = 0;
                }
            );

            headerImage = this.CreateView<IImageView>(
                (view) =>
                {
                    view.ScaleMode = ImageScaleMode.ScaleAspectFill;
                }
            );

            titleLabel = this.CreateView<ILabel>(
              (label) =>
              {
                  label.Font = BrandFont.MuliExtraBold(21);
                  label.TextColour = BrandColour.Stone1;
                  label.VerticalGravity = VerticalGravity.Centre;
                  label.HorizontalGravity = HorizontalGravity.Left;
                  label.MaximumLines = 0;
              }
            );

            // The two digit labels share one style: a single line of white 24pt text centred on a
            // half-transparent Sky2 fill, which Bind can change to Pepper.
            daysDigitLabel = this.CreateView<ILabel>(
              (label) =>
              {
                  label.Font = BrandFont.MuliRegular(24);
                  label.TextColour = Colour.White;
                  label.VerticalGravity = VerticalGravity.Centre;
                  label.HorizontalGravity = HorizontalGravity.Centre;
                  label.MaximumLines = 1;
                  label.BackgroundColour = BrandColour.Sky2.WithAlpha(0.5);
              }
            );

            daysTitleLabel = this.CreateView<ILabel>(
              (label) =>
              {
                  label.Font = BrandFont.MuliRegular(16);
                  label.TextColour = BrandColour.Stone1;
                  label.VerticalGravity = VerticalGravity.Centre;
                  label.MaximumLines = 0;
              }
            );

            actionsDigitLabel = this.CreateView<ILabel>(
              (label) =>
              {
                  label.Font = BrandFont.MuliRegular(24);
                  label.TextColour = Colour.White;
                  label.VerticalGravity = VerticalGravity.Centre;
                  label.HorizontalGravity = HorizontalGravity.Centre;
                  label.MaximumLines = 1;
                  label.BackgroundColour = BrandColour.Sky2.WithAlpha(0.5);
              }
            );

            actionsTitleLabel = this.CreateView<ILabel>(
              (label) =>
              {
                  label.Font = BrandFont.MuliRegular(16);
                  label.TextColour = BrandColour.Stone1;
                  label.VerticalGravity = VerticalGravity.Centre;
                  label.MaximumLines = 0;
              }
            );

            textButton = this.CreateView<BigButton>(
                (label) =>
                {
                    label.Style = ButtonStyle.OutlinedWhite;
                    // Rebuilds the user's steps for the current Level in App.UserData order and
                    // takes the one at userStepIndex. It then opens the Level step with the same
                    // ID through FlowManager. The list must have an entry at that index, and Bind
                    // builds it with the same filter so the indices match.
                    label.Actioned += (s, e) =>
                    {
                        var userSteps = App.UserData.QuestSteps.Where(s => Level.Steps.Any(ls => ls.ID == s.ID)).ToList();

                        Step step = Level.Steps.FirstOrDefault(s => s.ID == userSteps[userStepIndex.Value].ID);

                        if (step != null)
                        {
                            FlowManager.Shared.StepSelected(step);
                        }
                    };
                }
            );
        }

        /// <summary>
        /// Reads the current Quest and App.UserData to choose a level and a step, fills every
        /// label, picks the button text and index, and finishes with the points text, the image and
        /// the counter layout.
        /// </summary>
        public override void Bind()
        {
            // Chooses the first quest level whose user entry is InProgress and otherwise falls
            // back to the first level. Levels are matched by comparing Level.ID with the user
            // entry's ID as a string. Each level checked before an in-progress one needs a user
            // entry, because .Status is read straight from FirstOrDefault's result.
            Level = Quest.Levels.FirstOrDefault(l => App.UserData.QuestLevels.FirstOrDefault(level => l.ID == level.ID.ToString()).Status == Status.InProgress) ?? Quest.Levels[0];
            UserQuestLevel userLevel = App.UserData.QuestLevels.FirstOrDefault(l => Level.ID == l.ID.ToString());
            // Keeps the user steps that belong to this level, in user-data order, with the same
            // filter the tap handler uses.
            var userSteps = App.UserData.QuestSteps.Where(s => Level.Steps.Any(ls => ls.ID == s.ID)).ToList();
            // This level-wide flag controls the days texts and whether the button is shown;
            // missionStarted controls whether the counters are shown.
            bool hasInProgressMission = userLevel.Status == Status.InProgress;

            skillTitle.Text = category.GroupTitle.ToUpper();
            titleLabel.Text = Quest.Title;


            // The deadline comes from the level's third step: the FinishDate of its matching user
            // step minus now, which is negative once that date has passed. The level needs at
            // least three steps, and the third needs a user entry.
            var target = Level.Steps[2].Days;
            var target2 = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == Level.Steps[2].ID).FinishDate;
            var today = DateTime.Now;
            var difference = target2.Subtract(today);

            // When the level is not in progress, the days digit is empty on Pepper, its title
            // reads "Level not started", and the button is hidden.
            daysDigitLabel.Text = hasInProgressMission ? Extensions.GetRemainingTimeValue(difference) : "";
            daysDigitLabel.BackgroundColour = hasInProgressMission ? BrandColour.Sky2.WithAlpha(0.5) : BrandColour.Pepper;
            daysTitleLabel.Text = hasInProgressMission ? $"{Extensions.GetRemainingTimeLabelFormatted(difference)} to complete mission" : "Level not\nstarted";
            textButton.IsHidden = !hasInProgressMission;

            bool missionStarted = false;
            // The first of the user steps at positions 0 to 3 that is InProgress sets the button
            // text and userStepIndex, and each Count check keeps the index in range. When none is
            // in progress, the final branch uses index 0.
            if (userSteps.Count >= 1 && userSteps[0].Status == Status.InProgress)
            {
                // learn step
                textButton.Text = "CONTINUE MY LEARNING"; // learn
                userStepIndex = 0;
            }
            else if (userSteps.Count >= 2 && userSteps[1].Status == Status.InProgress)
            {
                // test step
                textButton.Text = "TEST MY LEARNING"; // test
                userStepIndex = 1;
            }
            else if (userSteps.Count >= 3 && userSteps[2].Status == Status.InProgress)
            {
                // mission
                var totalModules = Level.Steps[2].Modules.Count();

                foreach (var mission in Level.Steps[2].Modules)
                {
                    if (mission.Reflections.Any(r => App.UserData.UserActions.Any(ur => ur.ParentId == r.Id.ToString())))
                    {
                        totalModules -= 1;
                    }
                }

                actionsDigitLabel.Text = totalModules.ToString();
                actionsDigitLabel.BackgroundColour = hasInProgressMission ? BrandColour.Sky2.WithAlpha(0.5) : BrandColour.Pepper;
                actionsTitleLabel.Text = hasInProgressMission ? "Actions\nremaining" : "Level not\nstarted";

                textButton.Text = "CONTINUE MY MISSION"; // mission
                userStepIndex = 2;

                // Only this branch writes the actions texts and sets missionStarted. In the other
                // branches those views may hold text from an earlier bind, but UpdateUINative
                // hides them.
                missionStarted = true;
            }
            else if (userSteps.Count >= 4 && userSteps[3].Status == Status.InProgress)
            {
                // reflect step
                textButton.Text = "CONTINUE MY REFLECTION"; // reflect
                userStepIndex = 3;
            }
            else
            {
                // none step => first must
                textButton.Text = "CONTINUE QUEST"; // learn
                userStepIndex = 0;
            }

            // The score is the user's points for this level out of the level's total points.
            var userLevelPoints = userLevel.Points;
            SetPointsAttributedString(userLevelPoints, Level.Points);

            LoadImage(Quest.ImageURL);
            UpdateUINative(missionStarted);
        }


        /// <summary>
        /// Clears only the button text; the labels, image, Level and userStepIndex stay until the
        /// next Bind overwrites them.
        /// </summary>
        public override void Unbind()
        {
            textButton.Text = "";
        }
    }
}
