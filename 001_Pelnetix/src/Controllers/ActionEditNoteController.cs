/*
 * A quest step screen for writing or editing a note tied to a module. The constructor looks up any
 * existing note for the module. SetupViews, called from OnViewLoadedShared, builds a title, a
 * multi-line field and two buttons. The field is filled from that note, or else from a draft kept
 * in the settings store. AddSubviews puts these views in a ConstraintLayout inside the base scroll
 * view, and ConfigureConstraintsNative stacks them vertically. Every text change overwrites the
 * draft. Save submits the note, updates the flow manager, pops the screen and deletes the draft;
 * cancel only pops, so the draft is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Android;
using Android.Text;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using Pelnetix.Views;
using Microsoft.Extensions.Logging;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static AndroidX.ConstraintLayout.Widget.ConstraintSet;
using static Android.Views.View;
using static Pelnetix.Views.MaterialMultiLineTextFieldOutlined;
using static Pelnetix.Views.MaterialTextField;

namespace Pelnetix.Controllers
{
    public class ActionEditNoteController : SkillsQuestStepBaseController
    {
        private ConstraintLayout layout;

        public override void AddSubviews()
        {
            base.AddSubviews();

            // A generated Id is needed because ConfigureConstraintsNative refers to this layout as
            // the parent by its Id.
            layout = new ConstraintLayout(Activity)
            {
                Id = GenerateViewId(),
            };

            // These views must already exist from SetupViews, and they must be direct children of
            // layout, because ConstraintSet.ApplyTo only constrains the layout's children.
            layout.AddViews(new View[] {
                missionTitle.AsNative (),
                descriptionTextField.AsNative (),
                cancelButton,
                saveButton,
            });

            // A WrapContent height lets the layout grow to the height of its content, so the
            // scroll view can scroll when that content is taller than the screen.
            scrollView.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }

        public override void ConfigureConstraintsNative()
        {
            base.ConfigureConstraintsNative();
            var c = new ConstraintSet();

            var parent = layout;
            
            // Each view hangs from the bottom of the one above it: title, then note field, then
            // save, then cancel.
            c.Connect(missionTitle.AsNative().Id, ConstraintSet.Top, parent.Id, ConstraintSet.Top, Constants.Padding2);
            c.Connect(missionTitle.AsNative().Id, ConstraintSet.Left, parent.Id, ConstraintSet.Left, Constants.Padding2);
            c.Connect(missionTitle.AsNative().Id, ConstraintSet.Right, parent.Id, ConstraintSet.Right, Constants.Padding2);
            c.ConstrainHeight(missionTitle.AsNative().Id, ConstraintSet.WrapContent);

            c.Connect(descriptionTextField.AsNative().Id, ConstraintSet.Top, missionTitle.AsNative().Id, ConstraintSet.Bottom, Constants.Padding);
            c.Connect(descriptionTextField.AsNative().Id, ConstraintSet.Left, parent.Id, ConstraintSet.Left, Constants.Padding2);
            c.Connect(descriptionTextField.AsNative().Id, ConstraintSet.Right, parent.Id, ConstraintSet.Right, Constants.Padding2);
            // The note field gets a fixed height of 120dp, whatever the length of the text.
            c.ConstrainHeight(descriptionTextField.AsNative().Id, 120.dp());

            c.Connect(saveButton.AsNative().Id, ConstraintSet.Top, descriptionTextField.AsNative().Id, ConstraintSet.Bottom, Constants.Padding);
            c.Connect(saveButton.AsNative().Id, ConstraintSet.Left, parent.Id, ConstraintSet.Left, Constants.Padding);
            c.Connect(saveButton.AsNative().Id, ConstraintSet.Right, parent.Id, ConstraintSet.Right, Constants.Padding);
            c.ConstrainHeight(saveButton.AsNative().Id, 58.dp());

            c.Connect(cancelButton.AsNative().Id, ConstraintSet.Top, saveButton.AsNative().Id, ConstraintSet.Bottom, 10.dp());
            c.Connect(cancelButton.AsNative().Id, ConstraintSet.Left, parent.Id, ConstraintSet.Left, Constants.Padding);
            c.Connect(cancelButton.AsNative().Id, ConstraintSet.Right, parent.Id, ConstraintSet.Right, Constants.Padding);
            // This is the only bottom connection in the chain, and it gives the wrap-content
            // layout its bottom edge.
            c.Connect(cancelButton.AsNative().Id, ConstraintSet.Bottom, parent.Id, ConstraintSet.Bottom, Constants.Padding);
            c.ConstrainHeight(cancelButton.AsNative().Id, 58.dp());

            c.ApplyTo(layout);
        }

        public override Controllers.StepType StepType
        {
            get { return Controllers.StepType.Mission; }
        }

        /// <summary>
        /// Created anew on each save that passes validation; its token goes to SumbitNote.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        private ILabel missionTitle;
        private Pelnetix.Views.IMaterialMultiLineTextFieldOutlined descriptionTextField;

        private BigButton saveButton, cancelButton;

        Module Module;
        UserNote UserNote;
        
        public ActionEditNoteController(Step step, Module module, Colour colour) : base(step, colour)
        {   
            Module = module;
            // Holds the first note whose ParentId equals the module ID, or null if there is none;
            // later code uses ?. because of that.
            UserNote = App.UserData.UserNotes.Where(n => n.ParentId == Module.ID).FirstOrDefault();
        }

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();
            SetupViews();
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);

            AnalyticsHelper.LogScreenView("Log action");
        }

        private void SetupViews()
        {
            missionTitle = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliExtraBold(20);

                label.MaximumLines = 0;
                label.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Left;
                label.TextColour = BrandColour.Stone1;
                label.Text = "Action Notes";
            });

            descriptionTextField = this.CreateView<MaterialMultiLineTextFieldOutlined>(createTextfield =>
            {
                createTextfield.LabelText = "Enter notes";
                // If the found note has content "x", the field shows "x". If there is no note or
                // its content is empty, it shows the draft stored under a key built from the step
                // and module IDs.
                createTextfield.ValueText = string.IsNullOrEmpty(UserNote?.Content) ? Bootstrapper.SettingsStore.GetString($"User-Note-{step.ID}-{Module.ID}") : UserNote?.Content;
                createTextfield.TextDidChanged += (s, e) =>
                {
                    // Saving the draft on every change keeps unsaved text across leaving and
                    // reopening this screen.
                    Bootstrapper.SettingsStore.SetString($"User-Note-{step.ID}-{Module.ID}", e.Text!);
                };
            });

            saveButton = this.CreateView<BigButton>(v => {

                v.Text = "ADD";
                v.Style = ButtonStyle.FilledOrangeWithShadow;
                v.Actioned += SaveActioned;
            });

            cancelButton = this.CreateView<BigButton>(v => {
                v.Text = "CANCEL";
                v.Style = ButtonStyle.FilledWhite;
                v.Actioned += CancelActioned;

            });

        }
        private void CancelActioned(object sender, EventArgs e)
        {
            NavigationController.PopController(true);
        }

        async void SaveActioned(object sender, EventArgs e)
        {
            // Disabling the button first stops repeated taps from submitting twice during the
            // await; each failure path enables it again.
            saveButton.Enabled = false;

            if(string.IsNullOrEmpty(descriptionTextField.ValueText))
            {
                saveButton.Enabled = true;
                await new WelbeBex.Xplat.UI.Alert
                {
                    Mode = AlertMode.Error,
                    Title = Strings.AlertTitleUnexpectedError,
                    Message = "Please add a note.",
                    PrimaryButton = Strings.AlertButtonLabelOK
                }.OpenAsync(this);
                return;
            }

            cancellationTokenSource = new CancellationTokenSource();

            // Carries the existing note's ID when one was found, or null when there was none.
            UserNote userNote = new UserNote(null,UserNote?.ID, Module.ID, descriptionTextField.ValueText); 
            var submissionResponse = await AppData.SumbitNote(userNote, cancellationTokenSource.Token);
            // On failure the screen and the draft stay in place so the user can retry.
            if (submissionResponse.Error != null)
            {
                saveButton.Enabled = true;
                ShowError("Could not save note, please try again");
                return;
            }

            // The local update only happens after a successful submit.
            FlowManager.Shared.UpdateNote(userNote, ActionNoteType.Update);
            NavigationController?.PopController(true);
            // The draft is removed only after a successful save, so the next open falls back to
            // the saved note.
            Bootstrapper.SettingsStore.Remove($"User-Note-{step.ID}-{Module.ID}");
        }
    }
}
