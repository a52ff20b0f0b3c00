/*
 * Shows a full-screen celebration after a level, quest, mini quest or status is completed, then
 * hands control to the next completion screen. The constructor only stores the quest, level and
 * completion type. OnViewLoadedShared creates the Lottie animations and labels, and
 * OnViewLoadedNative places them in a ConstraintLayout, so the shared step must run before the
 * native one or the fields it reads are still null. The completion type drives the animation
 * files, texts, colours, sound and analytics name. A tap anywhere, or on the button, runs
 * ContinueActioned, which picks the next controller and asks the parent switcher to show it.
 */
using AndroidX.ConstraintLayout.Widget;
using Com.Airbnb.Lottie;
using Pelnetix.Models;
using Pelnetix.Services;
using Pelnetix.Views;
using System;
using System.Linq;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Controllers
{
    public class GenericCompletionController : ViewController
    {
        ConstraintLayout layout;

        LottieAnimationView fireworksAnimation;
        LottieAnimationView animationView;

        Quest quest;
        Level level;
        /// <summary>
        /// Chooses the animations, texts, colours, sound and next screen. It is set only in the
        /// constructor and never changes, so ContinueActioned builds a new controller when it needs
        /// a different type, as it does when going from Level to Quest.
        /// </summary>
        CompletionType completionType;

        ILabel title;
        ILabel subtitle;
        ILabel subtitle2;
        BigButton continueButton;
        IContainerView centeringContainer;

        /// <summary>
        /// Adds the views to the layout and then constrains them. Both steps read fields filled by
        /// CreateViewsNative and SetupViews, so those must already have run.
        /// </summary>
        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();
            AddSubviews();
            ConfigureConstraintsNative();
        }

        /// <summary>
        /// Creates the two Lottie views with generated Ids, which the ConstraintSet needs in order
        /// to refer to them. Status completions get fireworks behind the trophy, and every other
        /// type gets confetti.
        /// </summary>
        public async void CreateViewsNative()
        {
            //fireworks aniamtion
            fireworksAnimation = new LottieAnimationView(Android.App.Application.Context);
            fireworksAnimation.Id = Android.Views.View.GenerateViewId();
            fireworksAnimation.SetupAnimation(completionType == CompletionType.Status ? "animation_fireworks" : "animation_confetti");

            fireworksAnimation.PlayAnimation();
            fireworksAnimation.SetScaleType(Android.Widget.ImageView.ScaleType.Matrix);

            //trophy animation
            string file = "";
            // Picks the trophy animation for the type. For example, a Quest completion shows the
            // cup and a Level shows the hexagon diamond. A type not listed here leaves the file
            // name empty.
            switch (this.completionType)
            {
                case CompletionType.MiniQuest:
                    file = "animation_miniquest";
                    break;

                case CompletionType.Level:
                    file = "animation_hexagon_diamond";
                    break;

                case CompletionType.Quest:
                    file = "animation_cup";
                    break;

                case CompletionType.Status:
                    file = "animation_crown";
                    break;
            }

            animationView = new LottieAnimationView(Android.App.Application.Context);
            animationView.Id = Android.Views.View.GenerateViewId();
            animationView.SetupAnimation(file);

            animationView.PlayAnimation();
            // Loop is called on the trophy view here, but not on the background animation above.
            animationView.Loop(true);
        }

        public void AddSubviews()
        {
            //base
            layout = new ConstraintLayout(App.Activity);
            layout.Id = Android.Views.View.GenerateViewId();
            // Every view that ConfigureConstraintsNative connects must already be a child of this
            // layout when the set is applied, because ConstraintLayout constraints act only on its
            // direct children.
            layout.AddViews(title.AsNative(), subtitle.AsNative(), subtitle2.AsNative(), continueButton.AsNative(), fireworksAnimation, animationView);

            //on the root
            View.AddView(layout, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
            // Making the whole layout clickable lets a tap anywhere advance the screen, which
            // matches the button's TAP TO CONTINUE text. Both routes call ContinueActioned.
            layout.Clickable = true;
            layout.Click += (s, e) => ContinueActioned(this, EventArgs.Empty);
        }

        public void ConfigureConstraintsNative()
        {
            // Builds one ConstraintSet and applies it at the end. The vertical column is title,
            // trophy animation, subtitle and subtitle2, each placed below the one before. The
            // background animation is tied to all four edges of the layout, and the button is
            // pinned to the bottom.
            var set = new ConstraintSet();
            var constrainContainer = layout;

            //fireworks animaiton
            set.Connect(fireworksAnimation.Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top);
            set.Connect(fireworksAnimation.Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            set.Connect(fireworksAnimation.Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            set.Connect(fireworksAnimation.Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom);
            set.ConstrainHeight(fireworksAnimation.Id, ConstraintSet.MatchParent);
            set.ConstrainHeight(fireworksAnimation.Id, ConstraintSet.MatchParent);

            //title
            set.Connect(title.AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top, Constants.PaddingDoubled * 2);
            set.Connect(title.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
            set.Connect(title.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
            set.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

            //animation view
            set.Connect(animationView.Id, (int)ConstraintSet.Top, title.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(animationView.Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            set.Connect(animationView.Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            // The trophy has a fixed 200 dp height. As a result, the subtitle's position depends
            // only on the title's wrapped height and the paddings.
            set.ConstrainHeight(animationView.Id, 200.dp());

            //subtitle
            set.Connect(subtitle.AsNative().Id, (int)ConstraintSet.Top, animationView.Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(subtitle.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
            set.Connect(subtitle.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
            set.ConstrainHeight(subtitle.AsNative().Id, ConstraintSet.WrapContent);

            //subtitle2
            set.Connect(subtitle2.AsNative().Id, (int)ConstraintSet.Top, subtitle.AsNative().Id, (int)ConstraintSet.Bottom, 10.dp());
            set.Connect(subtitle2.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
            set.Connect(subtitle2.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
            set.ConstrainHeight(subtitle2.AsNative().Id, ConstraintSet.WrapContent);

            //button
            set.Connect(continueButton.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom, Constants.Padding);
            set.Connect(continueButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
            set.Connect(continueButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
            set.ConstrainHeight(continueButton.AsNative().Id, 58.dp());

            // Commits every connection above to the layout in one step. Constraints added to the
            // set after this call would not take effect unless the set were applied again.
            set.ApplyTo(constrainContainer);
        }


        void AnimateViewNative()
        {
            // Fades the whole screen over 500 ms, from the zero alpha set in SetupViews to fully
            // opaque.
            View.Animate().SetDuration(500).Alpha(1).Start();
        }

        /// <summary>
        /// Status completions use a purple background with white text. All other types use the
        /// Blank brand colour with Stone text.
        /// </summary>
        bool StatusCompletionMode
        {
            get { return this.completionType == CompletionType.Status; }
        }

        /// <summary>
        /// Only stores its inputs. No views exist until the view-loading callbacks run.
        /// </summary>
        public GenericCompletionController(Quest quest, Level level, CompletionType type)
        {
            this.completionType = type;
            this.quest = quest;
            this.level = level;
        }

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();
            // The order matters here: the views are created first, then styled by SetupViews
            // (which sets alpha to 0), and finally faded in by AnimateViewNative.
            CreateViewsNative();
            SetupViews();
            AnimateViewNative();
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);

            // This local title is only the analytics label and hides the title field inside this
            // method. Quest and MiniQuest share the trophy label and fanfare.
            string title = "";
            string sound = "";

            switch (this.completionType)
            {
                case CompletionType.Level:
                    title = "Medal reveal";
                    sound = "medal_fanfare";
                    break;

                case CompletionType.Quest:
                case CompletionType.MiniQuest:
                    title = "Trophy reveal";
                    sound = "trophy_fanfare";
                    break;

                case CompletionType.Status:
                    title = "Crown reveal";
                    sound = "crown_fanfare";
                    break;
            }

            // The quest's position is one-based. For example, a quest third in AppData.Quests with
            // level number 4 logs "Q3L4: Completion - Medal reveal" for a Level completion. A
            // quest not found in the list gives IndexOf -1, which becomes Q0.
            var questIndex = (AppData.Quests.ToList().IndexOf(quest)) + 1;
            var levelIndex = level.Number;
            AnalyticsHelper.LogScreenView($"Q{questIndex}L{levelIndex}: Completion - {title}");
            SoundsManager.Instance.PlaySound(sound);
        }

        void SetupViews()
        {
            // Starts the screen invisible so that AnimateViewNative can fade it in.
            this.View.Alpha = 0;
            this.View.BackgroundColour = StatusCompletionMode ? Colour.FromString("#441c8b") : BrandColour.Blank;
            title = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliExtraBold(22);
                view.TextColour = StatusCompletionMode ? Colour.White : BrandColour.Stone1;
                view.VerticalGravity = VerticalGravity.Center;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.MaximumLines = 0;


                switch (this.completionType)
                {
                    case CompletionType.Level: view.Text = $"Level {level.Number} Complete"; break;
                    // The Quest and MiniQuest titles break onto a second line with an explicit
                    // newline.
                    case CompletionType.Quest: view.Text = $"{this.quest.Title}\nQuest Complete"; break;
                    case CompletionType.MiniQuest: view.Text = $"Mini Quest\nComplete"; break;
                    // The Status title reads the user's current status title instead of the
                    // quest's title.
                    case CompletionType.Status: view.Text = $"{App.UserData.Status.Title} Quest Complete"; break;
                }
            });

            subtitle = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliExtraBold(18);
                view.TextColour = StatusCompletionMode ? Colour.White : BrandColour.Stone1;
                view.VerticalGravity = VerticalGravity.Center;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.MaximumLines = 0;


                switch (this.completionType)
                {
                    case CompletionType.Level:
                    case CompletionType.MiniQuest: view.Text = "Congratulations!"; break;
                    case CompletionType.Quest: view.Text = "This is major!"; break;
                    case CompletionType.Status: view.Text = "Amazing!"; break;
                }
            });

            subtitle2 = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(18);
                view.TextColour = StatusCompletionMode ? Colour.White : BrandColour.Stone1;
                view.VerticalGravity = VerticalGravity.Center;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.MaximumLines = 0;

                switch (this.completionType)
                {
                    case CompletionType.Quest: view.Text = "Time to celebrate!"; break;
                    case CompletionType.Level: view.Text = "You're crushing it."; break;
                    case CompletionType.Status: view.Text = "How can you top that?"; break;
                    // Only the MiniQuest text names the quest here. The other types use fixed
                    // phrases.
                    case CompletionType.MiniQuest: view.Text = $"You've finished\n{quest.Title}"; break;
                }
            });

            continueButton = this.CreateView<BigButton>(view =>
            {
                view.Text = "TAP TO CONTINUE";
                view.Style = ButtonStyle.TransparentWhite;
                view.TextColour = StatusCompletionMode ? Colour.White : BrandColour.Stone2;

                view.Actioned += ContinueActioned;
            });

            this.centeringContainer = this.CreateView<IContainerView>(view =>
            {

            });
        }

        /// <summary>
        /// Chooses the next screen, and the first matching branch wins. For example, a MiniQuest
        /// always goes to the badge reveal even when its quest is complete. The parent controller
        /// is expected to be a CompletionControllerSwitcher.
        /// </summary>
        async void ContinueActioned(object sender, EventArgs e)
        {

            var controllerSwitcher = this.ParentController as CompletionControllerSwitcher;
            // User-data quest IDs are turned into strings before being compared with quest.ID.
            // lastLevel is true only when this level's ID equals the ID of the last entry in
            // quest.Levels.
            var questComplete = App.UserData.Quests.FirstOrDefault(q => q.ID.ToString() == quest.ID).Status == Status.Complete;
            var lastLevel = quest.Levels.Last().ID == level.ID;

            //check what to show next and jump over if needed
            if (completionType == CompletionType.MiniQuest)
            {
                var badge = new BadgeRevealController(quest, level, completionType);
                controllerSwitcher.SwitchToViewController(badge);
            }
            else if (questComplete && completionType == CompletionType.Level && lastLevel)
            {
                var completionController = new GenericCompletionController(quest, level, CompletionType.Quest);
                controllerSwitcher.SwitchToViewController(completionController);
            }
            else if (App.UserData.Quests.All(q => q.Status == Status.Complete) && completionType == CompletionType.Quest)
            {
                var chartController = new ChartCompletionController(quest, level, CompletionType.Status, false);
                controllerSwitcher.SwitchToViewController(chartController);
            }
            else if (completionType == CompletionType.Status)
            {
                var chartController = new ChartCompletionController(quest, level, this.completionType, true);
                controllerSwitcher.SwitchToViewController(chartController);
            }
            else
            {
                var chartController = new ChartCompletionController(quest, level, completionType, false);
                controllerSwitcher.SwitchToViewController(chartController);
            }
        }
    }
}
