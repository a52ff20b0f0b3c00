/*
 * Builds an Android screen where the signed-in user changes their password: a title, old and new
 * password fields and a save button, stacked in a ConstraintLayout inside a NestedScrollView. The
 * shared load step creates the cross-platform views, and the native load step wraps them in
 * Android views and ties them together with constraints, so the shared step must have filled the
 * fields before the native one reads them. Saving checks that both fields are filled, hashes the
 * old password through AppData and compares it with the stored user password, and validates the
 * new one. It then sends the new password with UpdateUserDetails and pops the screen once the
 * success alert's OK is tapped.
 */
using System;
using System.Threading;
using Android.Views;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using ConstraintSet = AndroidX.ConstraintLayout.Widget.ConstraintSet;

namespace Pelnetix.Controllers
{
    public class ChangePasswordController : ViewController
    {
        /// <summary>
        /// Root of the form content; built in AddSubviewsNative and given extra bottom padding
        /// while the keyboard shows.
        /// </summary>
        private AndroidX.ConstraintLayout.Widget.ConstraintLayout layout;
		private AndroidX.Core.Widget.NestedScrollView scrollView;

        ILabel title;
        MaterialTextField oldPassword, newPassword;
        BigButton saveButton;

        /// <summary>
        /// AddSubviewsNative must give the layout its id and parent every view before
        /// ConfigureConstraintsNative refers to those ids, so the order of these two calls matters.
        /// </summary>
        public override void OnViewLoadedNative ()
        {
            base.OnViewLoadedNative ();
            AddSubviewsNative ();
            ConfigureConstraintsNative ();
        }

        void AddSubviewsNative ()
        {
            layout = new AndroidX.ConstraintLayout.Widget.ConstraintLayout (Activity);
            // The generated id lets the ConstraintSet connect children to this parent by id.
            layout.Id = View.GenerateViewId ();
            // Clipping is turned off on both containers so children may draw outside their own
            // bounds.
            layout.SetClipChildren (false);
            layout.SetClipToPadding (false);

			scrollView = new AndroidX.Core.Widget.NestedScrollView (Activity);
			scrollView.Id = View.GenerateViewId ();
			scrollView.SetClipChildren (false);
			scrollView.SetClipToPadding (false);

			layout.AddViews (
                title.AsNative (), oldPassword.AsNative (), newPassword.AsNative (), saveButton.AsNative ()
            );

            // The scroll view holds the constraint layout so the form can scroll when it is taller
            // than the screen.
            scrollView.AddView (layout, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
            View.AddView (scrollView, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
        }

        void ConfigureConstraintsNative ()
        {
            var constraints = new AndroidX.ConstraintLayout.Widget.ConstraintSet ();
			// Each view is pinned left and right with Padding2 and chained below the previous one.
			// Only the title is pinned to the top and only the save button to the bottom, which
			// fixes the column order: title, old password, new password, save.
			constraints.Connect (title.AsNative ().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding2);
			constraints.Connect (title.AsNative ().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
			constraints.Connect (title.AsNative ().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight (title.AsNative ().Id, ConstraintSet.WrapContent);

			constraints.Connect (oldPassword.AsNative ().Id, ConstraintSet.Top, title.AsNative ().Id, ConstraintSet.Bottom, Constants.Padding);
			constraints.Connect (oldPassword.AsNative ().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
			constraints.Connect (oldPassword.AsNative ().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight (oldPassword.AsNative ().Id, ConstraintSet.WrapContent);

			constraints.Connect (newPassword.AsNative ().Id, ConstraintSet.Top, oldPassword.AsNative ().Id, ConstraintSet.Bottom, Constants.Padding2);
			constraints.Connect (newPassword.AsNative ().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
			constraints.Connect (newPassword.AsNative ().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight (newPassword.AsNative ().Id, ConstraintSet.WrapContent);

			constraints.Connect (saveButton.AsNative ().Id, ConstraintSet.Top, newPassword.AsNative ().Id, ConstraintSet.Bottom, Constants.PaddingDoubled);
			constraints.Connect (saveButton.AsNative ().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
			constraints.Connect (saveButton.AsNative ().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
			constraints.Connect (saveButton.AsNative ().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding2);
			// The save button alone gets a fixed height of 58.dp() rather than wrapping its
			// content.
			constraints.ConstrainHeight (saveButton.AsNative ().Id, 58.dp());

			// None of the connections above take effect until ApplyTo writes them into layout.
			constraints.ApplyTo (layout);
        }

		protected override void OnKeyboardVisibilityChanged(bool isVisible)
		{
			base.OnKeyboardVisibilityChanged(isVisible);

			// While the keyboard is up, 200.dp() of bottom padding makes the scrollable content
			// taller so the lower fields and button can be scrolled above it. The padding goes
			// back to 0 when the keyboard hides.
			layout.SetPadding(0, 0, 0, isVisible ? 200.dp() : 0);
			layout.RequestLayout();
		}

		void ScrollToTopNative ()
        {
            scrollView.SmoothScrollTo(0, 0);
        }

        public ChangePasswordController ()
        {
        }
        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);
            AnalyticsHelper.LogScreenView("Change password");
        }
        /// <summary>
        /// The views created here are the fields that OnViewLoadedNative later wraps as native
        /// views.
        /// </summary>
        public override void OnViewLoadedShared ()
        {
            base.OnViewLoadedShared ();
            CreateViewsShared ();
        }

        void CreateViewsShared ()
		{
            title = this.CreateView<ILabel> (new ViewConfigurationDelegate<ILabel> (view => {
				view.Font = BrandFont.MuliBold(24f);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Natural;
                view.TextColour = BrandColour.FieldTextDark;
                view.Text = "Change password";
            }));

            // Both password fields use secure text entry, with a trailing icon that toggles
            // visibility.
            oldPassword = this.CreateView<MaterialTextField>(view =>
            {
                view.LabelText = "Old password";
                view.TrailingIcon = TrailingIcon.TogglePasswordVisibility;
                view.SetKeyboardEntryType(KeyboardEntryType.SecureText);
            });

            newPassword = this.CreateView<MaterialTextField>(view =>
            {
                view.LabelText = "New password";
                view.TrailingIcon = TrailingIcon.TogglePasswordVisibility;
                view.SetKeyboardEntryType(KeyboardEntryType.SecureText);
            });

            saveButton = this.CreateView<BigButton>(view => {
                view.Text = "SAVE";
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Actioned += SaveActioned;
            });
        }
        /// <summary>
        /// Validates in a fixed order and stops at the first problem: an empty new password, then
        /// an empty old password, then an old password whose hash differs from the stored one, then
        /// a new password that IsValidPassword rejects. Only when all checks pass does it show
        /// progress and send the update.
        /// </summary>
        async void SaveActioned (object sender, EventArgs e)
        {
            DismissKeyboard();
            CancellationTokenSource tokenSource = new CancellationTokenSource();

            // Blank means null, empty or only whitespace, so a field holding "   " is rejected
            // like an empty one.
            if (string.IsNullOrWhiteSpace(newPassword.ValueText))
            {
                newPassword.ShowError(Pelnetix.Strings.SignUpFormEmptyPasswordError);
            }
            else if (string.IsNullOrWhiteSpace(oldPassword.ValueText))
            {
                oldPassword.ShowError(Pelnetix.Strings.SignUpFormEmptyPasswordError);
            }
            else
            {
                // The typed old password is hashed and compared with App.UserData.User.Password,
                // so the stored value must be in the same hashed form for the check to pass.
                var hashedPassword = await AppData.GetHashForString(oldPassword.ValueText, tokenSource.Token);
                if (hashedPassword != App.UserData.User.Password) { oldPassword.ShowError("Your old password is incorrect"); return; }
                string validationError;
                // The return value is ignored; only a non-empty validationError counts as a
                // failure.
                newPassword.ValueText.IsValidPassword(out validationError);

                if (!string.IsNullOrEmpty(validationError))
                {
                    newPassword.ShowError(validationError);
                    return;
                }

                ShowProgress("Updating password...");
                // The first two details are passed as null here. EditProfileController calls the
                // same method with name and email, and null in this password position.
                var result = await AppData.UpdateUserDetails(null, null, newPassword.ValueText, tokenSource.Token);

                if (result.Error == null)
                {
                    // The screen is popped only from the alert's OK handler, so the user stays
                    // here until they acknowledge the success.
                    await WelbeBex.Xplat.UI.Droid.DroidExtensions.OpenAsync(new Alert
                    {
                        Mode = AlertMode.Normal,
                        Title = "Success",
                        Message = "Your password has been changed.",
                        PrimaryButton = new Alert.Button
                        {
                            Label = Strings.AlertButtonLabelOK,
                            Handler = () =>
                            {
                                this.NavigationController.PopController(true);
                            }
                        }
                    }, this);
                }
                else
                {
                    // Any non-null result.Error ends here with one generic message, and the screen
                    // stays open so the user can try again.
                    ShowError("An error has occured while trying to change your password, please try again.");
                }
            }
        }
    }
}
