/*
 * Shows one user note that belongs to a module as a scrolling screen with a title, the note text,
 * and a row holding the update date and delete and edit buttons. The constructor finds the note
 * once. SetupViews builds the labels and buttons when the view loads, and AddSubviews and
 * ConfigureConstraintsNative read those same fields to nest and place them. While the view is
 * loaded it listens to FlowManager for note changes and refreshes its labels. Deleting calls
 * AppData and, on success, reports the change through FlowManager before leaving the screen.
 */
using System;
using System.Linq;
using System.Threading;

using Android.OS;

using AndroidX.ConstraintLayout.Widget;

using Pelnetix.Controllers;
using Pelnetix.Models;

using WelbeBex.Graphics;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Controllers
{
	public class ActionViewNoteController : SkillsQuestStepBaseController
	{
		/// <summary>
		/// `layout` is the scroll view's only child and stacks the title, the description and the
		/// action row; `actionView` is that nested row.
		/// </summary>
		ConstraintLayout layout;
		ConstraintLayout actionView;

		public override void AddSubviews()
		{
			base.AddSubviews();

			layout = new ConstraintLayout(Activity) { Id = Android.Views.View.GenerateViewId() };
			actionView = new ConstraintLayout(Activity) { Id = Android.Views.View.GenerateViewId() };

			// The row's children must be inside actionView so the ConstraintSet applied to
			// actionView can find them by Id.
			actionView.AddViews(updatedAtLabel.AsNative(), deleteButton.AsNative(), editButton.AsNative());

			layout.AddViews(missionTitle.AsNative(), descriptionLabel.AsNative(), actionView);

			// Width matches the scroll view and height wraps the content, so a long note makes the
			// layout taller and it scrolls.
			scrollView.AddView(layout, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
		}

		public override void ConfigureConstraintsNative()
		{
			base.ConfigureConstraintsNative();

			// One set holds the rules for both containers; each ApplyTo call uses the entries for
			// that container's own children.
			var constraintSet = new ConstraintSet();
			var layout = this.layout;

			// Title, description and row stack top to bottom, each inset Padding2 from both sides,
			// with Padding between them.
			constraintSet.Connect(missionTitle.AsNative().Id, (int) ConstraintSet.Top, layout.Id, (int) ConstraintSet.Top, Constants.Padding2);
			constraintSet.Connect(missionTitle.AsNative().Id, (int) ConstraintSet.Left, layout.Id, (int) ConstraintSet.Left, Constants.Padding2);
			constraintSet.Connect(missionTitle.AsNative().Id, (int) ConstraintSet.Right, layout.Id, (int) ConstraintSet.Right, Constants.Padding2);
			constraintSet.ConstrainHeight(missionTitle.AsNative().Id, (int) ConstraintSet.WrapContent);

			constraintSet.Connect(descriptionLabel.AsNative().Id, (int) ConstraintSet.Top, missionTitle.AsNative().Id, (int) ConstraintSet.Bottom, Constants.Padding);
			constraintSet.Connect(descriptionLabel.AsNative().Id, (int) ConstraintSet.Left, layout.Id, (int) ConstraintSet.Left, Constants.Padding2);
			constraintSet.Connect(descriptionLabel.AsNative().Id, (int) ConstraintSet.Right, layout.Id, (int) ConstraintSet.Right, Constants.Padding2);
			constraintSet.ConstrainHeight(descriptionLabel.AsNative().Id, (int) ConstraintSet.WrapContent);

			constraintSet.Connect(actionView.Id, (int) ConstraintSet.Top, descriptionLabel.AsNative().Id, (int) ConstraintSet.Bottom, Constants.Padding);
			constraintSet.Connect(actionView.Id, (int) ConstraintSet.Left, layout.Id, (int) ConstraintSet.Left, Constants.Padding2);
			constraintSet.Connect(actionView.Id, (int) ConstraintSet.Right, layout.Id, (int) ConstraintSet.Right, Constants.Padding2);
			constraintSet.ConstrainHeight(actionView.Id, (int) ConstraintSet.WrapContent);

			// Top and bottom connections to the row centre the edit button vertically, pinned to
			// the row's right edge.
			constraintSet.Connect(editButton.AsNative().Id, (int) ConstraintSet.Top, actionView.Id, (int) ConstraintSet.Top);
			constraintSet.Connect(editButton.AsNative().Id, (int) ConstraintSet.Right, actionView.Id, (int) ConstraintSet.Right);
			constraintSet.Connect(editButton.AsNative().Id, (int) ConstraintSet.Bottom, actionView.Id, (int) ConstraintSet.Bottom);
			constraintSet.ConstrainHeight(editButton.AsNative().Id, (int) ConstraintSet.WrapContent);
			constraintSet.ConstrainWidth(editButton.AsNative().Id, (int) ConstraintSet.WrapContent);

			constraintSet.Connect(deleteButton.AsNative().Id, (int) ConstraintSet.Top, actionView.Id, (int) ConstraintSet.Top);
			// Delete sits PaddingHalfed to the left of edit, so the two buttons are chained from
			// the right.
			constraintSet.Connect(deleteButton.AsNative().Id, (int) ConstraintSet.Right, editButton.AsNative().Id, (int) ConstraintSet.Left, Constants.PaddingHalfed);
			constraintSet.Connect(deleteButton.AsNative().Id, (int) ConstraintSet.Bottom, actionView.Id, (int) ConstraintSet.Bottom);
			constraintSet.ConstrainHeight(deleteButton.AsNative().Id, (int) ConstraintSet.WrapContent);
			constraintSet.ConstrainWidth(deleteButton.AsNative().Id, (int) ConstraintSet.WrapContent);

			constraintSet.Connect(updatedAtLabel.AsNative().Id, (int) ConstraintSet.Top, actionView.Id, (int) ConstraintSet.Top);
			constraintSet.Connect(updatedAtLabel.AsNative().Id, (int) ConstraintSet.Left, actionView.Id, (int) ConstraintSet.Left);
			// The date label fills the space from the row's left edge to Padding2 before the
			// delete button.
			constraintSet.Connect(updatedAtLabel.AsNative().Id, (int) ConstraintSet.Right, deleteButton.AsNative().Id, (int) ConstraintSet.Left, Constants.Padding2);
			constraintSet.ConstrainHeight(updatedAtLabel.AsNative().Id, (int) ConstraintSet.WrapContent);

			constraintSet.ApplyTo(actionView);
			constraintSet.ApplyTo(layout);
		}

		public override StepType StepType => StepType.Mission;

		Module Module;
		UserNote UserNote;
		CancellationTokenSource cancellationTokenSource;
		public ActionViewNoteController(Step step, Module module, Colour colour) : base(step, colour)
		{
			Module = module;

			// Uses the first note whose ParentId equals the module's ID; with no match UserNote
			// stays null, the description is empty and delete does nothing.
			UserNote = App.UserData.UserNotes.Where(n => n.ParentId == Module.ID).FirstOrDefault();
		}

		public override void OnViewLoadedShared()
		{
			base.OnViewLoadedShared();
			SetupViews();
			// Added here and removed on unload; removing the same method group of this instance
			// takes the listener off again.
			FlowManager.NoteChangedListeners.Add(UpdateNote);
		}

		public override void OnViewUnloadedShared()
		{
			base.OnViewUnloadedShared();
			FlowManager.NoteChangedListeners.Remove(UpdateNote);
		}

		public override void OnViewAppearedShared(bool animated)
		{
			base.OnViewAppearedShared(animated);
			AnalyticsHelper.LogScreenView("Log action");
		}

		ILabel missionTitle;
		ILabel descriptionLabel;
		ILabel updatedAtLabel;
		IImageButton deleteButton;
		IImageButton editButton;

		void SetupViews()
		{
			missionTitle = this.CreateView<ILabel>(view => {
               view.Font = BrandFont.MuliExtraBold(20);
               view.MaximumLines = 0;
               view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Left;
               view.TextColour = BrandColour.Stone1;
               view.Text = "Action Notes";
			});

			descriptionLabel = this.CreateView<ILabel>(view => {
				view.Font = BrandFont.MuliRegular(16);
				view.MaximumLines = 0;
				view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone1;
				view.Text = UserNote?.Content;
			});

			updatedAtLabel = this.CreateView<ILabel>(view => {
				view.Font = BrandFont.MuliRegular(16);
				view.MaximumLines = 0;
				view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone3;
				// With no note the interpolated value is empty, so the label reads just "Updated:
				// ".
				view.Text = $"Updated: {UserNote?.UpdatedDate.ToShortDateString()}";
			});

			deleteButton = this.CreateView<IImageButton>(view => {
				view.Image = Icon.Image("delete", 25, BrandColour.Stone3);
				view.ScaleMode = ImageScaleMode.AspectFit;
				view.Actioned += (s, e) => {
					// Confirmation sheet: only the Delete button calls DeleteNote, and Cancel just
					// hides the alert.
					var alert = new Alert() {
						Title = "Are you sure you want to delete this note?",
						Mode = AlertMode.ActionSheet,
						Cancellable = true,
						SecondaryButtons = new Alert.Button[]{
							new Alert.Button() { 
								Label = "Delete", 
								Handler = () => DeleteNote(),
								Type = Alert.ButtonType.Destructive
							},
							new Alert.Button() {
								Label = "Cancel",
								Handler = () => this.HideAlert(),
								Type = Alert.ButtonType.Default
							}
						}
					};
					alert.Open(this);
				};
            });
            editButton = this.CreateView<IImageButton>(view => {
				view.Image = Icon.Image("pencil", 25, BrandColour.Stone3);
				view.ScaleMode = ImageScaleMode.AspectFit;
				view.Actioned += (s, e) => {
					// Edit opens the edit screen for the same step, module and colour; saved
					// changes return through the NoteChangedListeners registered on load.
					var controller = new ActionEditNoteController(step, Module, themeColour);
					this.NavigationController.PushController(controller, true);
				};
            });
		}

		/// <summary>
		/// Applies only when a note is shown and the event's note has the same ID; events for other
		/// notes are ignored. The UserNote field itself is not replaced, so later comparisons and
		/// deletes still use the note found in the constructor.
		/// </summary>
		void UpdateNote(ActionNoteEventArgs args)
		{
			var updatedNote = args.UserNote;
            
            if (UserNote != null && UserNote.ID == updatedNote.ID)
            {
				descriptionLabel.Text = updatedNote.Content;
				updatedAtLabel.Text = $"Updated: {updatedNote.UpdatedDate.ToShortDateString()}";
            }
		}

		async void DeleteNote()
        {
            if (UserNote == null)
                return;
            // Both buttons stay disabled while the request runs, so the note cannot be deleted
            // twice or edited mid-delete.
            deleteButton.IsEnabled = false;
            editButton.IsEnabled = false;
            cancellationTokenSource = new CancellationTokenSource();
            var result = await AppData.DeleteNote(UserNote.ID, cancellationTokenSource.Token);
            // On error the screen stays open, the buttons are enabled again and listeners are
            // not told of any change.
            if (result.Error != null)
            {
                deleteButton.IsEnabled = true;
                editButton.IsEnabled = true;
                return;
            }
            
            // After a successful delete, other listeners are told first, then the text is cleared
            // and the screen is popped if it has a navigation controller.
            FlowManager.Shared.UpdateNote(UserNote, ActionNoteType.Delete);
			descriptionLabel.Text = null;
			NavigationController?.PopController(true);
		}
	}
}
