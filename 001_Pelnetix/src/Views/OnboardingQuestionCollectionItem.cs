/*
 * Shows one answer option of an onboarding question as a rounded, bordered card, with an ordinal
 * label beside a wrapping title label. The constructor first builds the labels, then the
 * constraint layout, adds the labels to it and pins them, so InitialiseViews must run before
 * AddViews and ConfigureConstraints. Bind copies the ordinal and title from PossibleAnswer into
 * the labels. IsSelected, IsCorrectAnswer and touches only redraw the border layer through
 * SetLayerBorderDrawable, and each call replaces the previous look.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class OnboardingQuestionCollectionItem : XCollectionViewItem
    {
        /// <summary>
        /// Holds both labels; it is created in the constructor after the labels exist and gets a
        /// generated Id before the constraints refer to it.
        /// </summary>
        ConstraintLayout layout;
        /// <summary>
        /// Must be assigned before Bind runs, because Bind reads its Ordinal and Title without a
        /// null check.
        /// </summary>
        public IAnswer PossibleAnswer;

        /// <summary>
        /// Backing values for IsSelected and IsCorrectAnswer; touch handling changes the border
        /// without updating them.
        /// </summary>
        bool _isSelected = false;
        bool _isCorrectAnswer = false;

        ILabel answerNumber;
        ILabel answerText;

        public OnboardingQuestionCollectionItem(Context context)
            : base(context)
        {
            InitialiseViews();
            this.layout = new ConstraintLayout(context);
            this.layout.Id = View.GenerateViewId();
            AddViews();
            ConfigureConstraints();
        }

        public void AddViews()
        {
            layout.AddViews(new View[] {
                answerNumber.AsNative(),
                answerText.AsNative()
            });

            ((ViewGroup)this.View).AddView(layout, LayoutParams.MatchParent, LayoutParams.MatchParent);
            // Clipping to the outline cuts the content to the same 15dp rounded corners the border
            // layer draws.
            this.ClipToOutline = true;
            this.OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
            // Starting look: Stone4 as the first colour with Transparent as the second.
            this.SetLayerBorderDrawable(15.dp(), 2, BrandColour.Stone4, Colour.Transparent);
        }

        private void ConfigureConstraints()
        {
            var constraintSet = new ConstraintSet();
           
            constraintSet.Connect(answerNumber.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding);
            constraintSet.Connect(answerNumber.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding);
            constraintSet.ConstrainHeight(answerNumber.AsNative().Id, ConstraintSet.WrapContent);

            constraintSet.Connect(answerText.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding);
            // Chains the text to the number's right edge, so a wider ordinal pushes the title
            // right; tying the text to the bottom as well lets it set the item's height.
            constraintSet.Connect(answerText.AsNative().Id, ConstraintSet.Left, answerNumber.AsNative().Id, ConstraintSet.Right, Constants.Padding);
            constraintSet.Connect(answerText.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding);
            constraintSet.Connect(answerText.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding);
            constraintSet.ConstrainHeight(answerText.AsNative().Id, ConstraintSet.WrapContent);


            constraintSet.ApplyTo(layout);
        }

        /// <summary>
        /// Checked gives Electric for both colours, and unchecked gives Stone4 and White, so an
        /// item unchecked after a touch ends with White rather than the Transparent it started
        /// with.
        /// </summary>
        private void SetIsCheckedNative(bool isChecked)
        {
            this.SetLayerBorderDrawable(15.dp(), 2, isChecked ? BrandColour.Electric : BrandColour.Stone4, isChecked ? BrandColour.Electric : Colour.White);
        }

        /// <summary>
        /// Passing true yields Teal2 for both colours; false yields Electric, the same look as a
        /// checked item.
        /// </summary>
        void HighlightAsCorrectAnswerNative(bool highlight)
        {
            var clr = highlight == false ? BrandColour.Electric : BrandColour.Teal2;
            this.SetLayerBorderDrawable(15.dp(), 2, clr, clr);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Only Down and Cancel change the border: a press shows the checked look at once, a
            // cancelled gesture clears it, and Up leaves it as it is; base.OnTouchEvent still runs
            // for every event.
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    SetIsChecked(true);
                    break;
                case MotionEventActions.Cancel:
                    SetIsChecked(false);
                    break;
            }

            return base.OnTouchEvent(e);
        }


        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                SetIsChecked(_isSelected);
            }
        }
        public bool IsCorrectAnswer
        {
            get
            {
                return _isCorrectAnswer;
            }
            set
            {
                _isCorrectAnswer = value;
                HighlightAsCorrectAnswer(_isCorrectAnswer);
            }
        }

        void InitialiseViews()
        {
            this.DynamicDimension = DimensionType.None;

            answerNumber = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliRegular(16);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Centered;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 1;
            });

            answerText = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliRegular(16);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Centered;
                label.HorizontalGravity = HorizontalGravity.Left;
                // The number label allows one line, while this one is given 0 so the title can
                // wrap.
                label.MaximumLines = 0;
            });
        }

        private void SetIsChecked(bool isChecked)
        {
            SetIsCheckedNative(isChecked);
        }

        public void HighlightAsCorrectAnswer(bool highlight)
        {
            HighlightAsCorrectAnswerNative(highlight);
        }

        public override void Bind()
        {
            answerNumber.Text = PossibleAnswer.Ordinal;
            answerText.Text = PossibleAnswer.Title;
        }

        public override void Unbind()
        {
        }
    }
}
