/*
 * Builds and drives an Android end-of-step results screen: a score animation with a title,
 * optional subtitle lines, a main button, a redo text button, a help icon and a pop-up tip card.
 * The constructor creates every child view first, lays them out in a vertical ConstraintLayout
 * chain, and then fades most of them out. A caller sets Step, StepType, Score and PossibleScore,
 * calls UpdateUIBasedOnScore to pick texts from the score percentage, and then calls AnimateScore
 * to reveal the views. The result of that percentage check also changes which event each button
 * raises.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using Com.Airbnb.Lottie;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class CompletionView : XContainerView
    {
        private ConstraintLayout constraintLayout;
        ScoreView scoreView;
        ILabel title;
        BigButton completeButton;
        ITextButton redoButton;
        IContainerView redoContainer;
        IImageButton tipsButton;
        ILabel subtitle;
        ILabel lowerSubtitle;
        IContainerView tipTextContainer;
        ILabel tipText;
        IImageButton closeTipButton;
        ITextButton subtitleButton;
        IImageButton lowerScoreIcon;
        /// <summary>
        /// Must be assigned before UpdateUIBasedOnScore runs or either tip icon is tapped, because
        /// those read its result texts, its ID and its tip texts.
        /// </summary>
        public Pelnetix.Models.Step Step;
        private ScoreViewStyle scoreViewStyle;
        /// <summary>
        /// Read both by SetConstraints and by the complete button setup, so it is stored before
        /// Initialise runs.
        /// </summary>
        private bool showsCompleteButton;
        

        public CompletionView(ScoreViewStyle style, bool showsCompleteButton = true) : base(App.Activity)
        {
            this.scoreViewStyle = style;
            this.showsCompleteButton = showsCompleteButton;
            // Initialise must run first: every step below reads the child view fields it fills in.
            this.Initialise();
            constraintLayout = new ConstraintLayout(App.Activity) { Id = GenerateViewId() };
            constraintLayout.Id = GenerateViewId();
            constraintLayout.ClipToOutline = false;

            var tipLayout = new Android.Widget.LinearLayout(this.Context);
            tipLayout.Orientation = Android.Widget.Orientation.Vertical;
            tipLayout.AddView(closeTipButton.AsNative(), 25.dp(), 25.dp(), (Android.Widget.LinearLayout.LayoutParams config) =>
            {
                config.Gravity = GravityFlags.Right;
                config.RightMargin = Constants.Padding2;
                config.TopMargin = Constants.Padding2;
            });
            tipLayout.AddView(tipText.AsNative(), ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, (Android.Widget.LinearLayout.LayoutParams config) =>
            {
                config.SetMargins(Constants.Padding2, Constants.Padding2, Constants.Padding2, Constants.Padding2);
            });
            tipTextContainer.AsNative<XContainerView>().AddView(tipLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // An empty handler still makes the card clickable, so taps on the tip card are
            // consumed and do not reach the views beneath it.
            tipTextContainer.AsNative().Click += (s, e) => { };

            scoreView.ClipToOutline = false;
            this.AddView(constraintLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // All children must be in the layout before SetConstraints runs, because
            // ConstraintSet.ApplyTo only positions views that are children of the layout it is
            // applied to.
            constraintLayout.AddViews(tipTextContainer.AsNative(), scoreView.AsNative(), title.AsNative(), subtitle.AsNative(), subtitleButton.AsNative(), lowerSubtitle.AsNative(), completeButton, redoContainer.AsNative(), redoButton.AsNative(), tipsButton.AsNative(), lowerScoreIcon.AsNative());
            
            // The tip card sits one dp higher than the complete button, so the card draws over the
            // button's shadow when the two overlap.
            completeButton.AsNative().Elevation = 20.dp();
            tipTextContainer.AsNative().ClipToOutline = true;
            tipTextContainer.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(5.dp());
            tipTextContainer.AsNative().Elevation = 21.dp();
            // Clipping is turned off at each level so elevation shadows and the info icon, which
            // overhangs the score view's corner, are not cut off at the parent bounds.
            this.SetClipChildren(false);
            this.SetClipToPadding(false);
            base.ClipToOutline = false;
            constraintLayout.SetClipChildren(false);
            constraintLayout.SetClipToPadding(false);
            constraintLayout.ClipToOutline = false;
            this.SetConstraints();
            // The constructor ends with empty texts collapsed and the fade-in views at zero alpha,
            // ready for AnimateScore.
            this.ReloadTitlesVisibility();
            this.HideViews();
        }

        /// <summary>
        /// Builds one vertical chain from the top of the root: title, subtitle, subtitle button, a
        /// 164 dp square score view, lower subtitle, a 58 dp complete button, and the redo row
        /// pinned to the root bottom. A view set to Gone is kept as a zero-size point by
        /// ConstraintLayout, so the chain still holds when a subtitle is empty.
        /// </summary>
        private void SetConstraints()
        {
            var set = new ConstraintSet();
            var root = constraintLayout;

            // Title
            set.Connect(title.AsNative().Id, (int)ConstraintSet.Top, root.Id, (int)ConstraintSet.Top, Constants.Padding);
            set.Connect(title.AsNative().Id, (int)ConstraintSet.Left, root.Id, (int)ConstraintSet.Left);
            set.Connect(title.AsNative().Id, (int)ConstraintSet.Right, root.Id, (int)ConstraintSet.Right);
            set.ConstrainHeight(title.AsNative().Id, ConstraintSet.ConstraintWrapContent);
            
            // Subtitle
            set.Connect(subtitle.AsNative().Id, (int)ConstraintSet.Top, title.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            set.Connect(subtitle.AsNative().Id, (int)ConstraintSet.Left, root.Id, (int)ConstraintSet.Left);
            set.Connect(subtitle.AsNative().Id, (int)ConstraintSet.Right, root.Id, (int)ConstraintSet.Right);
            set.ConstrainHeight(subtitle.AsNative().Id, ConstraintSet.ConstraintWrapContent);

            // Subtitle Button
            set.Connect(subtitleButton.AsNative().Id, (int)ConstraintSet.Top, subtitle.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            set.Connect(subtitleButton.AsNative().Id, (int)ConstraintSet.Left, root.Id, (int)ConstraintSet.Left);
            set.Connect(subtitleButton.AsNative().Id, (int)ConstraintSet.Right, root.Id, (int)ConstraintSet.Right);
            set.ConstrainHeight(subtitleButton.AsNative().Id, ConstraintSet.ConstraintWrapContent);

            // Animation
            set.Connect(scoreView.AsNative().Id, (int)ConstraintSet.Top, subtitleButton.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            set.Connect(scoreView.AsNative().Id, (int)ConstraintSet.Left, root.Id, (int)ConstraintSet.Left);
            set.Connect(scoreView.AsNative().Id, (int)ConstraintSet.Right, root.Id, (int)ConstraintSet.Right);
            set.ConstrainHeight(scoreView.AsNative().Id, 164.dp());
            set.ConstrainWidth(scoreView.AsNative().Id, 164.dp());
            
            // The negative margins push the 25 dp info icon past the score view's bottom-right
            // corner instead of inside it.
            set.Connect(lowerScoreIcon.AsNative().Id, (int)ConstraintSet.Bottom, scoreView.AsNative().Id, (int)ConstraintSet.Bottom, -Constants.Padding2);
            set.Connect(lowerScoreIcon.AsNative().Id, (int)ConstraintSet.Right, scoreView.AsNative().Id, (int)ConstraintSet.Right, -Constants.Padding2);
            set.ConstrainHeight(lowerScoreIcon.AsNative().Id, 25.dp());
            set.ConstrainWidth(lowerScoreIcon.AsNative().Id, 25.dp());

            // Lower Subtitle
            set.Connect(lowerSubtitle.AsNative().Id, (int)ConstraintSet.Top, scoreView.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            set.Connect(lowerSubtitle.AsNative().Id, (int)ConstraintSet.Left, root.Id, (int)ConstraintSet.Left);
            set.Connect(lowerSubtitle.AsNative().Id, (int)ConstraintSet.Right, root.Id, (int)ConstraintSet.Right);
            set.ConstrainHeight(lowerSubtitle.AsNative().Id, ConstraintSet.ConstraintWrapContent);

            // Continue Button
            set.Connect(completeButton.AsNative().Id, (int)ConstraintSet.Top, lowerSubtitle.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            set.Connect(completeButton.AsNative().Id, (int)ConstraintSet.Left, root.Id, (int)ConstraintSet.Left);
            set.Connect(completeButton.AsNative().Id, (int)ConstraintSet.Right, root.Id, (int)ConstraintSet.Right);
            set.ConstrainHeight(completeButton.AsNative().Id, 58.dp());
            
            // Redo container
            set.Connect(redoContainer.AsNative().Id, (int)ConstraintSet.Top, completeButton.AsNative().Id, (int)ConstraintSet.Bottom, (5).dp());
            set.Connect(redoContainer.AsNative().Id, (int)ConstraintSet.Bottom, root.Id, (int)ConstraintSet.Bottom, Constants.Padding);
            set.ConstrainHeight(redoContainer.AsNative().Id, 58.dp());
            // The redo container wraps its content and is centred; the redo button and help icon
            // are siblings in the root layout that are pinned to its edges, not children of it.
            set.CenterHorizontally(redoContainer.AsNative().Id, root.Id);
            set.ConstrainWidth(redoContainer.AsNative().Id, ConstraintSet.ConstraintWrapContent);
            
            // Redo text button
            set.Connect(redoButton.AsNative().Id, (int)ConstraintSet.Left, redoContainer.AsNative().Id, (int)ConstraintSet.Left);
            // The redo button and help icon are tied to each other, with half of Padding2 on each
            // side, so the pair forms a horizontal chain inside the redo row.
            set.Connect(redoButton.AsNative().Id, (int)ConstraintSet.Right, tipsButton.AsNative().Id, (int)ConstraintSet.Left, Constants.Padding2 / 2);
            set.Connect(redoButton.AsNative().Id, (int)ConstraintSet.Top, redoContainer.AsNative().Id, (int)ConstraintSet.Top);
            set.Connect(redoButton.AsNative().Id, (int)ConstraintSet.Bottom, redoContainer.AsNative().Id, (int)ConstraintSet.Bottom);
            set.ConstrainWidth(redoButton.AsNative().Id, ConstraintSet.ConstraintWrapContent); 
            
            // Tips buttom
            set.Connect(tipsButton.AsNative().Id, (int)ConstraintSet.Left, redoButton.AsNative().Id, (int)ConstraintSet.Right, Constants.Padding2 / 2);
            set.Connect(tipsButton.AsNative().Id, (int)ConstraintSet.Right, redoContainer.AsNative().Id, (int)ConstraintSet.Right);
            set.Connect(tipsButton.AsNative().Id, (int)ConstraintSet.Top, redoContainer.AsNative().Id, (int)ConstraintSet.Top);
            set.Connect(tipsButton.AsNative().Id, (int)ConstraintSet.Bottom, redoContainer.AsNative().Id, (int)ConstraintSet.Bottom);
            set.ConstrainHeight(tipsButton.AsNative().Id, 25.dp());
            set.ConstrainWidth(tipsButton.AsNative().Id, 25.dp());

            // Tips text container
            set.Connect(tipTextContainer.AsNative().Id, (int)ConstraintSet.Left, root.Id, (int)ConstraintSet.Left);
            set.Connect(tipTextContainer.AsNative().Id, (int)ConstraintSet.Right, root.Id, (int)ConstraintSet.Right);
            // The default anchor puts the tip card just above the redo row; ShowTipNative can move
            // this anchor.
            set.Connect(tipTextContainer.AsNative().Id, (int)ConstraintSet.Bottom, redoContainer.AsNative().Id, (int)ConstraintSet.Top);
            set.ConstrainHeight(tipTextContainer.AsNative().Id, ConstraintSet.ConstraintWrapContent);
            
            set.ApplyTo(root);
            
            // Visibility and alpha are set after ApplyTo. The redo button, help icon and info icon
            // start transparent and only appear through AnimateScore.
            completeButton.AsNative().Visibility = this.showsCompleteButton ? ViewStates.Visible : ViewStates.Gone;
            tipTextContainer.AsNative().Visibility = ViewStates.Gone;
            lowerScoreIcon.AsNative().Visibility = ViewStates.Gone;
            redoButton.AsNative().Alpha = 0;
            tipsButton.AsNative().Alpha = 0;
            lowerScoreIcon.AsNative().Alpha = 0;
            
        }

        /// <summary>
        /// Fades the score view in over 300 ms and the remaining controls after the delay given to
        /// Async.DoAfter. The score ring gets the fraction Score / PossibleScore; for example, 7 of
        /// 10 points gives 0.7. The title and subtitle are never faded, so they stay visible
        /// throughout.
        /// </summary>
        public void AnimateScore(bool updatingScore, bool showsCompletionPercentageFirst = false)
        {
            this.scoreView.AsNative().Animate().SetDuration(300).Alpha(1).Start();
            
            Async.DoAfter(1, () =>
            {
                this.completeButton.AsNative().Animate().SetDuration(300).Alpha(1).Start();
                this.tipsButton.AsNative().Animate().SetDuration(300).Alpha(1).Start();
                this.redoButton.AsNative().Animate().SetDuration(300).Alpha(1).Start();
                this.redoContainer.AsNative().Animate().SetDuration(300).Alpha(1).Start();
                this.lowerSubtitle.AsNative().Animate().SetDuration(300).Alpha(1).Start();
                this.subtitleButton.AsNative().Animate().SetDuration(300).Alpha(1).Start();
                this.lowerScoreIcon.AsNative().Animate().SetDuration(300).Alpha(1).Start();
            });
            
            this.scoreView.Score = (float)this.Score / (float)this.PossibleScore;
            this.scoreView.StartAnimation(updatingScore, showsCompletionPercentageFirst);
        }

        /// <summary>
        /// A label or button with null or empty text is set to Gone, which closes its slot in the
        /// vertical chain. The title is not included here and always keeps its space.
        /// </summary>
        public void ReloadTitlesVisibility()
        {
            var subTitleVisibility = !string.IsNullOrEmpty(this.subtitle.Text);
            this.subtitle.AsNative().Visibility = subTitleVisibility ? ViewStates.Visible : ViewStates.Gone;
            
            var lowerSubtitleVisibility = !string.IsNullOrEmpty(this.lowerSubtitle.Text);
            this.lowerSubtitle.AsNative().Visibility = lowerSubtitleVisibility ? ViewStates.Visible : ViewStates.Gone;
            
            var subtitleButtonVisibility = !string.IsNullOrEmpty(this.subtitleButton.Text);
            this.subtitleButton.AsNative().Visibility = subtitleButtonVisibility ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Clones the live constraints so every other view keeps its place, and only swaps the
        /// card's bottom anchor. It sits above the redo row for the redo help, or Padding2 above
        /// the info icon for the lower-score info. Hiding through the close button uses the default
        /// argument, so the anchor goes back to the redo row.
        /// </summary>
        public void ShowTipNative(bool show, bool isForRedoInfo = true)
        {
            tipTextContainer.AsNative().Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            
            var set = new ConstraintSet();
            set.Clone(constraintLayout);
            set.Clear(tipTextContainer.AsNative().Id, (int)ConstraintSet.Bottom);
            if (isForRedoInfo)
            {
                set.Connect(tipTextContainer.AsNative().Id, (int)ConstraintSet.Bottom, redoContainer.AsNative().Id, (int)ConstraintSet.Top);
            }
            else
            {
                set.Connect(tipTextContainer.AsNative().Id, (int)ConstraintSet.Bottom, lowerScoreIcon.AsNative().Id, (int)ConstraintSet.Top, Constants.Padding2);
            }
            
            set.ApplyTo(constraintLayout);
        }

        public void HideTipButtonNative(bool hide)
        {
            tipsButton.AsNative().Visibility = hide ? ViewStates.Gone : ViewStates.Visible;
        }
        
        public event EventHandler CompleteActioned;
        public event EventHandler RedoActioned;
        public event EventHandler SubtitleButtonActioned;


        /// <summary>
        /// Equal counts as higher: a score that matches the stored points still returns true.
        /// </summary>
        private bool isHigherThanLastScore
        {
            get
            {
                return this.Score >= highestScore;
            }
        }
        
        /// <summary>
        /// Looks up the user's saved quest step with the same ID as Step and returns its Points,
        /// which is the score recorded before this attempt.
        /// </summary>
        private int highestScore
        {
            get
            {
                return App.UserData.QuestSteps.FirstOrDefault(q => q.ID == Step.ID).Points;
            }
        }
        private int _score;
        public int Score
        {
            get => this._score;
            // The score view shows the number as text, so 42 is displayed as "42" while the int is
            // kept for the percentage maths.
            set
            {
                this.scoreView.Value = value + "";
                this._score = value;
            }
        }
        public int PossibleScore { get; set; }
        
        public string Title
        {
            set
            {
                this.title.Text = value;
            }
        }
        
        /// <summary>
        /// These three setters re-run ReloadTitlesVisibility, so setting null or empty text
        /// collapses the view at once.
        /// </summary>
        public string Subtitle
        {
            set
            {
                this.subtitle.Text = value;
                this.ReloadTitlesVisibility();
            }
        }
        
        public string LowerSubtitle
        {
            set
            {
                this.lowerSubtitle.Text = value;
                this.ReloadTitlesVisibility();
            }
        }
        
        public string SubtitleButtonTitle
        {
            set
            {
                this.subtitleButton.Text = value;
                this.ReloadTitlesVisibility();
            }
        }

        public string MainButtonTitle
        {
            set
            {
                this.completeButton.Text = value;
            }
        }
        
        public string RedoButtonTitle
        {
            set
            {
                this.redoButton.Text = value;
            }
        }

        public string AnimationName
        {
            set
            {
                this.scoreView.AnimationName = value;
            }
        }

        private Controllers.StepType _stepType;
        /// <summary>
        /// Test steps label the percentage "% CORRECT"; every other step type gets "% COMPLETE".
        /// </summary>
        public Controllers.StepType StepType
        {
            set
            {
                this.scoreView.preCompletionText = value == Controllers.StepType.Test ? "% CORRECT" : "% COMPLETE";
                this._stepType = value;
            }
            get => this._stepType;
        }
        

        /// <summary>
        /// Creates and styles every child view and wires its tap handlers; it assigns no layout.
        /// The score view starts with a full fraction of 1 until AnimateScore sets the real one.
        /// </summary>
        private void Initialise()
        {
            scoreView = new ScoreView(this.scoreViewStyle);
            scoreView.Score = 1f;
            scoreView.Units = "POINTS";
            scoreView.PrimaryColour = BrandColour.Electric;
            
            title = this.CreateView<ILabel>( view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.Stone1;
                view.Font = BrandFont.MuliExtraBold(21f);
            });
            
            subtitle = this.CreateView<ILabel>( view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.Stone1;
                view.Font = BrandFont.MuliRegular(18f);
            });
            
            subtitleButton = this.CreateView<ITextButton>( view =>
            {
                view.TextColour = BrandColour.Blue2;
                view.HighlightedTextColour = BrandColour.Blue2.WithAlpha(0.5f);
                view.HighlightedBackgroundColour = Colour.Transparent;
                view.BackgroundColour = Colour.Transparent;
                view.Font = BrandFont.MuliSemiBold(14f);
                view.BorderWidth = 0;
                view.Actioned += (s, e) =>
                {
                    this.SubtitleButtonActioned?.Invoke(this, EventArgs.Empty);
                };
            });
            
            lowerSubtitle = this.CreateView<ILabel>( view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.Stone1;
                view.Font = BrandFont.MuliRegular(18f);
            });
            
            completeButton = this.CreateView<BigButton>( view =>
            {
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                // The main and redo buttons go through CompleteButtonActioned and
                // RedoButtonActioned rather than raising events directly, so the low-score check
                // can swap which event each one raises.
                view.Actioned += CompleteButtonActioned;
                view.IsHidden = !this.showsCompleteButton;
                
            });
            
            redoButton = this.CreateView<ITextButton>( view =>
            {
                view.TextColour = BrandColour.Blue2;
                view.HighlightedTextColour = BrandColour.Blue2.WithAlpha(0.5f);
                view.HighlightedBackgroundColour = Colour.Transparent;
                view.BackgroundColour = Colour.Transparent;
                view.Font = BrandFont.MuliSemiBold(14f);
                view.BorderWidth = 0;
                view.Actioned += RedoButtonActioned;
            });
            
            tipsButton = this.CreateView<IImageButton>( view =>
            {
                view.Image = Icon.Image("help-circle-outline", 25, BrandColour.Stone3);
                view.ScaleMode = ImageScaleMode.CenterFit;
                // The tip card is shown first and then filled with the step's redo explanation;
                // the info icon below does the same with the lower-than-previous text.
                view.Actioned += (s,e) =>
                {
                    this.ShowTipNative(true);
                    tipText.Text = this.Step.RedoText;
                };
            });
            
            lowerScoreIcon = this.CreateView<IImageButton>( view =>
            {
                view.Image = Icon.Image("information", 25, BrandColour.Pepper);
                view.ScaleMode = ImageScaleMode.CenterFit;
                view.Actioned += (s,e) =>
                {
                    this.ShowTipNative(true, false);
                    tipText.Text = this.Step.ResultLessThanPreviousInfo;
                };
                // Hidden at first; UpdateUIBasedOnScore shows it for test steps when the score is
                // below the saved points.
                view.IsHidden = true;
            });
            
            closeTipButton = this.CreateView<IImageButton>( view =>
            {
                view.Image = Icon.Image("close", 25, BrandColour.Stone3);
                view.ScaleMode = ImageScaleMode.CenterFit;
                view.Actioned += (s,e) =>
                {
                    this.ShowTipNative(false);
                };
            });
            
            redoContainer = this.CreateView<IContainerView>( view =>
            {
            });
            
            // Starts hidden and gets a white background; the rounded outline and elevation are
            // added in the constructor.
            tipTextContainer = this.CreateView<IContainerView>( view =>
            {
                view.BackgroundColour = Colour.White;
                view.IsHidden = true;
            });
            
            tipText = this.CreateView<ILabel>( view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone2;
                view.Font = BrandFont.MuliRegular(16f);
            });
            
            
        }

        /// <summary>
        /// Stays null until UpdateUIBasedOnScore runs. While it is null, each button raises the
        /// event matching its own name.
        /// </summary>
        bool? isLowScore;
        /// <summary>
        /// On a low score the roles swap: the redo text button raises CompleteActioned. This
        /// matches its low-score labels, "Progress to mission" and "Progress to Summary
        /// Reflection", which move forward instead of repeating.
        /// </summary>
        private void RedoButtonActioned(object sender, EventArgs e)
        {
            if(!isLowScore.HasValue)
            {
                RedoActioned?.Invoke(this, EventArgs.Empty);
                return;
            }
            
            if(isLowScore.Value)
            {
                CompleteActioned?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                RedoActioned?.Invoke(this, EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// On a low score the main button, labelled "Try again" or "REVISIT MISSION", raises
        /// RedoActioned instead of CompleteActioned.
        /// </summary>
        private void CompleteButtonActioned(object sender, EventArgs e)
        {
            if(!isLowScore.HasValue)
            {
                CompleteActioned?.Invoke(this, EventArgs.Empty);
                return;
            }
            
            if(isLowScore.Value)
            {
                RedoActioned?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                CompleteActioned?.Invoke(this, EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// The redo button and help icon are not set here; SetConstraints already makes them
        /// transparent.
        /// </summary>
        public void HideViews()
        {
            redoContainer.AsNative().Alpha = 0;
            lowerSubtitle.AsNative().Alpha = 0;
            subtitleButton.AsNative().Alpha = 0;
            completeButton.AsNative().Alpha = 0;
            this.scoreView.AsNative().Alpha = 0;
            lowerScoreIcon.AsNative().Alpha = 0;
        }

        /// <summary>
        /// Works out the score percentage and sets the texts and the help icon to match. The
        /// defaults set first stand for any step type other than Test or Mission.
        /// </summary>
        public void UpdateUIBasedOnScore()
        {
            // Below 60 % counts as low: 5 of 10 is 50 % and is low, while 6 of 10 is exactly 60 %
            // and is not.
            var isLowScore = ((float)Score / (float)PossibleScore * 100f) < 60;
            // Stored in the field so the button handlers can route their events; the local
            // variable of the same name hides the field inside this method.
            this.isLowScore = isLowScore;
            LowerSubtitle = isLowScore ?  Step.ResultLowScoreBody : Step.ResultDefaultBody;
            this.Title = isLowScore ? Step.ResultLowScoreTitle : Step.ResultDefaultTitle;
           
            switch (this.StepType)
            {
                case Controllers.StepType.Test:
                    // For tests, the low-score title and body are also used when the score did not
                    // reach the saved points. For example, 8 of 10 is 80 % and is not low, but it
                    // still gets the low-score wording if 9 points were saved before.
                    LowerSubtitle = isLowScore || !isHigherThanLastScore ?  Step.ResultLowScoreBody : Step.ResultDefaultBody;
                    this.Title = isLowScore || !isHigherThanLastScore ? Step.ResultLowScoreTitle : Step.ResultDefaultTitle;
                    completeButton.Text = isLowScore ? "Try again" : "Start Mission";
                    redoButton.Text = isLowScore ? "Progress to mission" : "Revisit testing";
                    // The info icon appears only when this score is strictly below the saved
                    // points.
                    lowerScoreIcon.IsHidden = isHigherThanLastScore;
                    // The help icon explains redoing, so it is hidden on a low score, when the
                    // redo button instead moves forward.
                    HideTipButtonNative(isLowScore);
                    break;
                case Controllers.StepType.Mission:
                    LowerSubtitle = isLowScore ?  Step.ResultLowScoreBody : Step.ResultDefaultBody;
                    // Passes a new list copied from the user's quest steps; a true result replaces
                    // either title with "Mission ended", whatever the score.
                    var missionEnded = Step.HasMissionEnded(App.UserData.QuestSteps.ToList());

                    this.Title = missionEnded ? "Mission ended" : isLowScore ? Step.ResultLowScoreTitle : Step.ResultDefaultTitle;
                    completeButton.Text = isLowScore ? "REVISIT MISSION" : "ADD SUMMARY REFLECTION";
                    redoButton.Text = isLowScore ? "Progress to Summary Reflection" : "Revisit mission";
                    HideTipButtonNative(isLowScore);
                    break;
            }
        }
    }
}
