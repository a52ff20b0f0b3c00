/*
 * Builds and runs the screen for logging an action. It shows one free-text answer with tappable
 * suggestions for each of the module's reflections, a notes section, and Save and Cancel buttons.
 * OnViewLoadedShared creates the shared views and subscribes to note changes. AddSubviews then
 * puts them into a ConstraintLayout inside the base scroll view, and ConfigureConstraintsNative
 * stacks them vertically. Saving checks that every question has an answer, submits one
 * UserReflection per question, marks the module's action as logged, closes the screen and clears
 * each input's saved draft. Note edits made on other screens arrive through UpdateNote, which
 * toggles the "My notes" button and re-anchors the inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Controllers
{
    /// <summary>
    /// Step controller that collects the user's answers to the module's reflections and submits
    /// them as a logged action.
    /// </summary>
    public class LogActionController : SkillsQuestStepBaseController
    {
        #region Variables

        ConstraintLayout layout;
        LinearLayout suggestiveViewsContainer;

        /// <summary>
        /// One input view per entry in Module.Reflections, in the same order. SaveActioned depends
        /// on this order to match answers to reflection ids by index.
        /// </summary>
        List<SuggestiveTextInputView> suggestiveViews = new List<SuggestiveTextInputView>();
        Module Module;
        CancellationTokenSource cancellationTokenSource;


        ILabel missionTitle;
        ILabel myNotesLabel;
        IImageButton myNotesEditButton;
        LeftAlignedIconButton myNotesButton;
        /// <summary>
        /// True while a user note exists for this module. It decides whether the "My notes" button
        /// is shown and what the inputs container hangs below.
        /// </summary>
        bool hasNote = false;


        BigButton saveButton;
        BigButton cancelButton;

        #endregion // Variables

        #region Initialization

        public LogActionController(Step step, Module module, Colour colour) : base(step, colour)
        {
            Module = module;
            // Only checks whether a note with this module's ID as parent exists; the note itself
            // is not kept.
            hasNote = App.UserData.UserNotes.Where(n => n.ParentId == Module.ID).FirstOrDefault() !=
                null;
        }

        /// <summary>
        /// Needs SetupViews to have created the labels, buttons and input views first, otherwise
        /// these fields are null.
        /// </summary>
        public override void AddSubviews()
        {
            base.AddSubviews();
            this.layout = new ConstraintLayout(Activity);
            this.layout.Id = View.GenerateViewId();

            this.suggestiveViewsContainer = new LinearLayout(Activity);
            this.suggestiveViewsContainer.Orientation = Orientation.Vertical;

            //#####################################################

            var notesLabel = myNotesLabel.AsNative<TextView>();
            // The regular-weight span starts at a fixed offset of 55 and runs to the end of the
            // text, so it is tied to the exact label text set in SetupViews. A text shorter than
            // 55 characters would make SetSpan reject the range.
            var attributtedNotesLabel = new SpannableString(myNotesLabel.Text);
            attributtedNotesLabel.SetSpan(new TypefaceSpan(BrandFont.MuliRegular(16)), 55, attributtedNotesLabel.Length(), SpanTypes.ExclusiveExclusive);
            notesLabel.SetText(attributtedNotesLabel, TextView.BufferType.Spannable);

            // Clipping to the outline lets the 21dp rounded outline actually round the visible
            // 42dp button into a circle.
            myNotesEditButton.AsNative().ClipToOutline = true;
            myNotesEditButton.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(21.dp());

            //#####################################################

            foreach (var view in this.suggestiveViews.ToArray())
            {
                // -1 and -2 are Android's MatchParent and WrapContent: each input spans the full
                // width, takes its natural height, and gets a top margin that separates the
                // stacked inputs.
                this.suggestiveViewsContainer.AddView(view, -1, -2, (LinearLayout.LayoutParams config) =>
                {
                    config.TopMargin = Constants.Padding;
                    return;
                });
            }

            

            //#####################################################

            myNotesButton.AsNative().Visibility = hasNote ? ViewStates.Visible : ViewStates.Gone;

            // Every view must be a child of the layout before ConfigureConstraintsNative connects
            // them by Id, because constraints only resolve against children of the same
            // ConstraintLayout.
            layout.AddViews(
                suggestiveViewsContainer,
                cancelButton,
                missionTitle.AsNative(),
                myNotesLabel.AsNative(),
                myNotesEditButton.AsNative(),
                myNotesButton.AsNative(),
                saveButton

            );

            // WrapContent height lets the layout grow with the number of reflections so the scroll
            // view can scroll through them.
            this.scrollView.AddView(this.layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }

        /// <summary>
        /// Chains the views top to bottom: title, notes label with the edit button beside it, the
        /// optional "My notes" button, the inputs container, Save, and Cancel. Cancel is pinned to
        /// the layout's bottom.
        /// </summary>
        public override void ConfigureConstraintsNative()
        {
            base.ConfigureConstraintsNative();
            var constraintSet = new ConstraintSet();
            var parentLayout = layout;

            // The title is anchored to the layout's top with the larger padding and stretched
            // between both side edges.
            constraintSet.Connect(missionTitle.AsNative().Id,
                            (int)ConstraintSet.Top, this.layout.Id,
                            (int)ConstraintSet.Top, Constants.Padding2);

            constraintSet.Connect(missionTitle.AsNative().Id,
                            (int)ConstraintSet.Left, this.layout.Id,
                            (int)ConstraintSet.Left, Constants.Padding);

            constraintSet.Connect(missionTitle.AsNative().Id,
                            (int)ConstraintSet.Right, this.layout.Id,
                            (int)ConstraintSet.Right, Constants.Padding);

            constraintSet.ConstrainHeight(missionTitle.AsNative().Id, ConstraintSet.WrapContent);

            // ### Note button

            constraintSet.Connect(myNotesEditButton.AsNative().Id,
                            (int)ConstraintSet.Top, myNotesLabel.AsNative().Id,
                            (int)ConstraintSet.Top);

            // Top and bottom are tied to the notes label, so the fixed 42dp button is centred
            // vertically on the label whatever the label's height.
            constraintSet.Connect(myNotesEditButton.AsNative().Id,
                            (int)ConstraintSet.Right, this.layout.Id,
                            (int)ConstraintSet.Right, Constants.Padding);

            constraintSet.Connect(myNotesEditButton.AsNative().Id,
                            (int)ConstraintSet.Bottom, myNotesLabel.AsNative().Id,
                            (int)ConstraintSet.Bottom);

            constraintSet.ConstrainHeight(myNotesEditButton.AsNative().Id, 42.dp());
            constraintSet.ConstrainWidth(myNotesEditButton.AsNative().Id, 42.dp());

            // ### Label

            constraintSet.Connect(myNotesLabel.AsNative().Id,
                            (int)ConstraintSet.Top, missionTitle.AsNative().Id,
                            (int)ConstraintSet.Bottom, Constants.Padding);

            constraintSet.Connect(myNotesLabel.AsNative().Id,
                            (int)ConstraintSet.Left, this.layout.Id,
                            (int)ConstraintSet.Left, Constants.Padding);

            // The label's right edge stops at the edit button, so long text wraps before the
            // button instead of running under it.
            constraintSet.Connect(myNotesLabel.AsNative().Id,
                            (int)ConstraintSet.Right, myNotesEditButton.AsNative().Id,
                            (int)ConstraintSet.Left, Constants.Padding);

            constraintSet.ConstrainHeight(myNotesLabel.AsNative().Id, ConstraintSet.WrapContent);

            // ### My notes button

            UpdateNoteButtonConstraintsNative();

            //#####################################################

            

            constraintSet.Connect(saveButton.AsNative().Id,
                            (int)ConstraintSet.Top, suggestiveViewsContainer.Id,
                            (int)ConstraintSet.Bottom, Constants.Padding);

            constraintSet.Connect(saveButton.AsNative().Id,
                            (int)ConstraintSet.Left, layout.Id,
                            (int)ConstraintSet.Left, Constants.Padding);

            constraintSet.Connect(saveButton.AsNative().Id,
                            (int)ConstraintSet.Right, layout.Id,
                            (int)ConstraintSet.Right, Constants.Padding);

            // Save and Cancel both use a fixed 58dp height. Their width comes from the left and
            // right connections to the layout.
            constraintSet.ConstrainHeight(saveButton.AsNative().Id, 58.dp());

            //#####################################################

            constraintSet.Connect(cancelButton.AsNative().Id,
                            (int)ConstraintSet.Top, saveButton.AsNative().Id,
                            (int)ConstraintSet.Bottom, 10.dp());

            constraintSet.Connect(cancelButton.AsNative().Id,
                            (int)ConstraintSet.Left, layout.Id,
                            (int)ConstraintSet.Left, Constants.Padding);

            constraintSet.Connect(cancelButton.AsNative().Id,
                            (int)ConstraintSet.Right, layout.Id,
                            (int)ConstraintSet.Right, Constants.Padding);

            // Pinning Cancel's bottom to the layout closes the vertical chain, so the layout's
            // wrapped height ends just below Cancel.
            constraintSet.Connect(cancelButton.AsNative().Id,
                            (int)ConstraintSet.Bottom, layout.Id,
                            (int)ConstraintSet.Bottom, Constants.Padding);

            constraintSet.ConstrainHeight(cancelButton.AsNative().Id, 58.dp());

            constraintSet.ApplyTo(parentLayout);
        }

        /// <summary>
        /// Positions the "My notes" button and the inputs container in their own ConstraintSet.
        /// UpdateNote can therefore re-apply just this part when a note is added or removed,
        /// without rebuilding the rest.
        /// </summary>
        private void UpdateNoteButtonConstraintsNative()
        {
            // Without a note the button is made invisible and gets no constraints in this set. The
            // container is then anchored to the label instead, so the button's space is skipped.
            myNotesButton.AsNative().Visibility = hasNote ? ViewStates.Visible : ViewStates.Invisible;
            var constraintSet = new ConstraintSet();
            var parentLayout = layout;

            if (hasNote)
            {
                constraintSet.Connect(myNotesButton.AsNative().Id,
                            (int)ConstraintSet.Top, myNotesLabel.AsNative().Id,
                            (int)ConstraintSet.Bottom, Constants.Padding);

                constraintSet.Connect(myNotesButton.AsNative().Id,
                            (int)ConstraintSet.Left, this.layout.Id,
                            (int)ConstraintSet.Left, Constants.Padding);

                constraintSet.Connect(myNotesButton.AsNative().Id,
                                (int)ConstraintSet.Right, this.layout.Id,
                                (int)ConstraintSet.Right, Constants.Padding);

                constraintSet.ConstrainHeight(myNotesButton.AsNative().Id, ConstraintSet.WrapContent);
            }
            

            //####################################

            constraintSet.Connect(suggestiveViewsContainer.Id,
                            (int)ConstraintSet.Top, hasNote ? myNotesButton.AsNative().Id : myNotesLabel.AsNative().Id,
                            (int)ConstraintSet.Bottom, Constants.Padding2);

            constraintSet.Connect(suggestiveViewsContainer.Id,
                            (int)ConstraintSet.Left, this.layout.Id,
                            (int)ConstraintSet.Left);

            constraintSet.Connect(suggestiveViewsContainer.Id,
                            (int)ConstraintSet.Right, this.layout.Id,
                            (int)ConstraintSet.Right);

            constraintSet.ConstrainHeight(suggestiveViewsContainer.Id, ConstraintSet.WrapContent);

            constraintSet.ApplyTo(parentLayout);
        }

        #endregion // Initialization

        #region Keyboard
        /// <summary>
        /// While the keyboard is up, 200dp of bottom padding makes the scrollable content taller so
        /// the lowest inputs and buttons can be scrolled above the keyboard. The padding is removed
        /// when the keyboard hides.
        /// </summary>
        protected override void OnKeyboardVisibilityChanged(bool isVisible)
        {
            base.OnKeyboardVisibilityChanged(isVisible);

            layout.SetPadding(0, 0, 0, isVisible ? 200.dp() : 0);
            layout.RequestLayout();
        }
        #endregion // Keyboard

        public override StepType StepType => StepType.Mission;

        private void ScrollToTopNative()
        {
            scrollView.SmoothScrollTo(0, 0);
        }

        #region UniversalControllerMethods

        /// <summary>
        /// SetupViews runs here, so the view fields exist only after this call. The listener added
        /// here is removed in OnViewUnloadedShared.
        /// </summary>
        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();

            SetupViews();
            FlowManager.NoteChangedListeners.Add(UpdateNote);
        }

        public override void OnViewUnloadedShared()
        {
            base.OnViewUnloadedShared();
            // Removing the same method group on the same instance unsubscribes the listener, so
            // note changes stop reaching a screen that has been unloaded.
            FlowManager.NoteChangedListeners.Remove(UpdateNote);
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);
            AnalyticsHelper.LogScreenView("Log action");
            
        }

        #endregion // UniversalControllerMethods

        /// <summary>
        /// Creates every view and wires its actions. It appends to suggestiveViews without clearing
        /// the list, so it is meant to run once per controller.
        /// </summary>
        void SetupViews()
        {
            missionTitle = this.CreateView<ILabel>((view) =>
            {
                view.Font = BrandFont.MuliExtraBold(20);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone1;
                view.Text = "Log this action";
            });

            myNotesLabel = this.CreateView<ILabel>((view) =>
            {
                view.Text = "Do you want to add any notes for this action? (Optional)";
                view.Font = BrandFont.MuliExtraBold(16);
                view.MaximumLines = 999;
            });

            myNotesEditButton = this.CreateView<IImageButton>((view) =>
            {
                view.Image = Icon.Image("pencil", 25, BrandColour.Stone2);
                view.BackgroundColour = BrandColour.Stone5;
               
                // The pencil opens the note editor for this step and module. The result comes back
                // through the NoteChangedListeners callback, not a return value.
                view.Actioned += (sender, e) =>
                {
                    ActionEditNoteController controller = new ActionEditNoteController(step, Module, themeColour);
                    NavigationController.PushController(controller, true);
                };
            });

            myNotesButton = this.CreateView<LeftAlignedIconButton>((view) =>
            {
                view.Title = "My notes";
                view.Icon = Image.FromBundle("note");
                view.isUnderlined = true;
                view.BackgroundColour = BrandColour.Stone5;

                view.Actioned += (sender, e) =>
                {
                    ActionViewNoteController controller = new ActionViewNoteController(step, Module, themeColour);
                    NavigationController.PushController(controller, true);
                };
            });

            foreach (var reflection in Module.Reflections)
            {
                var suggestiveView = this.CreateView<SuggestiveTextInputView>((view) =>
                {
                    view.Title = reflection.Title;
                    view.DescriptionPlaceHolder = reflection.Placeholder;

                    // Pre-fills the input from the first stored user action whose ParentId equals
                    // this reflection's id as a string, restoring an earlier answer and its chosen
                    // tags.
                    var action = App.UserData.UserActions.FirstOrDefault(r => r.ParentId == reflection.Id.ToString());
                    if (action != null)
                    {
                        view.Content = action.Content;
                        // Maps each suggestion to whether the earlier action's tags contain it.
                        // ToDictionary throws if a reflection lists the same suggestion twice.
                        view.Suggestions = reflection.Suggestions.ToDictionary(s => s, s => action.Tags.Contains(s));
                    }
                    else
                    {
                        view.Suggestions = reflection.Suggestions.ToDictionary(s => s, s => false);
                    }

                    // Key for the input's saved draft, for example step 3, module 7, reflection 12
                    // gives "3-7-12". It is unique per reflection within a step and module.
                    view.PersistanceKey = $"{step.ID}-{Module.ID}-{reflection.Id}";
                });
                this.suggestiveViews.Add(suggestiveView);
            }
            saveButton = this.CreateView<BigButton>((view) =>
            {
                view.Text = "SAVE";
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Actioned += this.SaveActioned;
            });
            cancelButton = this.CreateView<BigButton>((view) =>
            {
                view.Text = "CANCEL";
                view.Style = ButtonStyle.FilledWhite;
                view.Actioned += this.CancelActioned;
            });
        }

        #region ButtonActions
        private void CancelActioned(object sender, EventArgs e)
        {
            this.NavigationController.PopController(true);
        }

        /// <summary>
        /// Disables Save before any await so repeated taps cannot submit twice. Every early return
        /// re-enables it. After a successful save it stays disabled because the screen is being
        /// closed.
        /// </summary>
        private async void SaveActioned(object sender, EventArgs e)
        {
            saveButton.Enabled = false;
            
            //####################################
            
            if (suggestiveViews.Any(v => string.IsNullOrEmpty(v.Content) && v.SelectedSuggestions.Count() == 0))
            {
                saveButton.Enabled = true;
                
                await new Alert()
                {
                    Mode = AlertMode.Error,
                    Title = Strings.AlertTitleUnexpectedError,
                    Message = "Please provide answers to all questions",
                    PrimaryButton = Strings.AlertButtonLabelOK
                }.OpenAsync(this);
                return;
            }

            //####################################
            
            cancellationTokenSource = new CancellationTokenSource();

            var reflections = new List<UserReflection>();
            var count = 0;
            foreach (var view in suggestiveViews)
            {
                // The count index pairs each view with Module.Reflections in the order SetupViews
                // created them. Each UserReflection carries that reflection's id, the view's title
                // and text, and its selected suggestions.
                var reflection = new UserReflection(this.Log, null, Module.Reflections[count].Id.ToString(), view.Title, view.Content, view.SelectedSuggestions.ToArray());
                reflections.Add(reflection);
                count++;
            }
            // The token source is recreated on each save attempt. A failed result re-enables Save
            // and keeps the screen open with its inputs, so the user can retry.
            var result = await AppData.SumbitReflections(true, reflections.ToArray(), cancellationTokenSource.Token);
            if (result.Error != null)
            {
                saveButton.Enabled = true;
                this.ShowError("Could not save action, please try again");
                return;
            }

            // The module's action is recorded as logged before the screen closes. The
            // null-conditional pop tolerates a controller that is no longer in a navigation stack.
            FlowManager.Shared.UpdateAction(Module, ActionSelectedEventArgs.ActionSelectionType.Logged);
            this.NavigationController?.PopController(true);

            foreach (var view in suggestiveViews)
            {
                // Drafts are cleared only after a successful submit, so a failed or cancelled save
                // keeps the typed answers for the next visit.
                view.RemovePersistance();
            }
        }

        #endregion // ButtonActions

        /// <summary>
        /// Ignores notes belonging to other modules. For this module, only an Update event sets
        /// hasNote; any other note event type clears it. The note button and container are then
        /// re-laid out to match.
        /// </summary>
        void UpdateNote(ActionNoteEventArgs args)
        {
            UserNote userNote = args.UserNote;
            if (Module.ID == userNote.ParentId)
            {
                hasNote = args.actionNoteType == ActionNoteType.Update;
                UpdateNoteButtonConstraintsNative();
            }
        }  
    }
}
