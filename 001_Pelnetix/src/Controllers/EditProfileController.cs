/*
 * Shows the signed-in user's email and first name in editable fields, with a link to the
 * change-password screen and a save button, laid out in a ConstraintLayout inside a
 * NestedScrollView. The current values are read live from App.UserData.User through the username
 * and email properties, both to fill the fields and to detect what changed. Saving validates both
 * fields and stops when nothing differs. When the email differs, it first calls AuthManager.SignUp
 * with the new address, then sends name and email through AppData.UpdateUserDetails. On success
 * AuthManager is told the details changed, and the screen pops once the alert is dismissed.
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
    public class EditProfileController : ViewController
    {
        private AndroidX.ConstraintLayout.Widget.ConstraintLayout layout;
		private AndroidX.Core.Widget.NestedScrollView scrollView;

        ILabel title;
        MaterialTextField emailField, nameField;
        ITextButton changePasswordButton;
        BigButton saveButton;

        /// <summary>
        /// These are read from App.UserData.User on every access rather than cached, so after a
        /// save they reflect whatever that user object then holds.
        /// </summary>
        string username
        {
            get
            {
                return App.UserData.User.Username;
            }
        }

        string email
        {
            get
            {
                return App.UserData.User.Email;
            }
        }

        /// <summary>
        /// This assumes CreateViewsShared has already set the view fields, since both native steps
        /// call AsNative on each of them.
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
            layout.Id = View.GenerateViewId ();
            layout.SetClipChildren (false);
            layout.SetClipToPadding (false);
            
			scrollView = new AndroidX.Core.Widget.NestedScrollView (Activity);
			scrollView.Id = View.GenerateViewId ();
			scrollView.SetClipChildren (false);
			scrollView.SetClipToPadding (false);

			// The order here does not set the vertical order. That comes from the constraints,
			// which chain title, email, name, change-password link and save.
			layout.AddViews (
                title.AsNative(), 
                emailField.AsNative(), 
                nameField.AsNative(), 
                changePasswordButton.AsNative(), 
                saveButton.AsNative()
            );

			scrollView.AddView (layout, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
            View.AddView (scrollView, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
            ((Android.Widget.TextView)changePasswordButton.AsNative<XTextButton>()).Gravity = GravityFlags.Left;
        }

        void ConfigureConstraintsNative ()
        {
            var constraints = new AndroidX.ConstraintLayout.Widget.ConstraintSet ();
			constraints.Connect (title.AsNative ().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding2);
			constraints.Connect (title.AsNative ().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
			constraints.Connect (title.AsNative ().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight (title.AsNative ().Id, ConstraintSet.WrapContent);

			constraints.Connect (emailField.AsNative ().Id, ConstraintSet.Top, title.AsNative ().Id, ConstraintSet.Bottom, Constants.Padding);
			constraints.Connect (emailField.AsNative ().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
			constraints.Connect (emailField.AsNative ().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight (emailField.AsNative ().Id, ConstraintSet.WrapContent);

			constraints.Connect (nameField.AsNative ().Id, ConstraintSet.Top, emailField.AsNative ().Id, ConstraintSet.Bottom, Constants.Padding2);
			constraints.Connect (nameField.AsNative ().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
			constraints.Connect (nameField.AsNative ().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight (nameField.AsNative ().Id, ConstraintSet.WrapContent);

			// PaddingDoubled above the link and above the save button spaces the actions further
			// from the fields than the fields are from each other.
			constraints.Connect (changePasswordButton.AsNative ().Id, ConstraintSet.Top, nameField.AsNative ().Id, ConstraintSet.Bottom, Constants.PaddingDoubled);
			constraints.Connect (changePasswordButton.AsNative ().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
			constraints.Connect (changePasswordButton.AsNative ().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight (changePasswordButton.AsNative ().Id, ConstraintSet.WrapContent);

			constraints.Connect (saveButton.AsNative ().Id, ConstraintSet.Top, changePasswordButton.AsNative ().Id, ConstraintSet.Bottom, Constants.PaddingDoubled);
			constraints.Connect (saveButton.AsNative ().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
			constraints.Connect (saveButton.AsNative ().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
			constraints.Connect (saveButton.AsNative ().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding2);
			constraints.ConstrainHeight (saveButton.AsNative ().Id, 58.dp());

			constraints.ApplyTo (layout);
        }

		protected override void OnKeyboardVisibilityChanged(bool isVisible)
		{
			base.OnKeyboardVisibilityChanged(isVisible);

			// The 200.dp() bottom padding shown while the keyboard is up lets the lower controls
			// scroll above it.
			layout.SetPadding(0, 0, 0, isVisible ? 200.dp() : 0);
			layout.RequestLayout();
		}

		void ScrollToTopNative ()
        {
            scrollView.SmoothScrollTo(0, 0);
        }

        public EditProfileController ()
        {
        }

        public override void OnViewLoadedShared ()
        {
            base.OnViewLoadedShared ();
            CreateViewsShared ();
        }
        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);
            AnalyticsHelper.LogScreenView("Edit profile");
        }

        void CreateViewsShared ()
		{
            title = this.CreateView<ILabel> (new ViewConfigurationDelegate<ILabel> (view => {
				view.Font = BrandFont.MuliBold(24f);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Natural;
                view.TextColour = BrandColour.FieldTextDark;
                view.Text = "My details";
            }));

            emailField = this.CreateView<MaterialTextField>(view => {
                view.LabelText = "Email";
                // Prefilled with the current email; SaveActioned compares against the same
                // property to tell whether it changed.
                view.ValueText = email;
            });

            nameField = this.CreateView<MaterialTextField>(view => {
                view.LabelText = "First name";
                view.ValueText = username;
            });

            // Styled as a plain text link, with no border or background in either state; the text
            // turns Orange1 while pressed.
            changePasswordButton = this.CreateView<ITextButton>(label => {
                label.Font = BrandFont.MuliRegular(16f);
                label.Actioned += ChangePasswordActioned;
                label.BorderColour = Colour.Transparent;
                label.BackgroundColour = Colour.Transparent;
                label.HighlightedBackgroundColour = Colour.Transparent;
                label.HighlightedTextColour = BrandColour.Orange1;
                label.TextColour = BrandColour.Blue2;
                label.Text = "Change your password";
            });

            saveButton = this.CreateView<BigButton>(view => {
                view.Text = "SAVE";
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Actioned += SaveActioned;
            });
        }
        /// <summary>
        /// Both field checks run before returning, so every invalid field shows its error at once.
        /// </summary>
        async void SaveActioned (object sender, EventArgs e)
        {
            DismissKeyboard();

            // The email is invalid when it is blank or when IsValidEmailAddress returns false. The
            // blank check comes first, so IsValidEmailAddress is never reached with a null value.
            bool emailInvalid = string.IsNullOrWhiteSpace(emailField.ValueText) || !emailField.ValueText.IsValidEmailAddress();
            bool nameEmpty = string.IsNullOrWhiteSpace(nameField.ValueText);
            if (emailInvalid)
            {
                emailField.ShowError(Pelnetix.Strings.SignUpFormInvalidEmailError);
            }
            if (nameEmpty)
            {
                nameField.ShowError(Pelnetix.Strings.SignUpFormEmptyNameError);
            }
            if (emailInvalid || nameEmpty)
            {
                return;
            }

            // This is an exact string comparison, so a case change or an added space counts as a
            // change; for example "Anna " differs from "Anna".
            if (nameField.ValueText == username && emailField.ValueText == email){ ShowError("Nothing to update"); return; }

            //EDIT EMAIL OR NAME
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            ShowProgress("Updating details...");
            // The SignUp call runs only for a new email, with a fixed password value and true as
            // its second argument. It must succeed first: on error its message is shown and
            // UpdateUserDetails is never reached.
            if (emailField.ValueText != email) 
            {
                SignUp signUp = new SignUp();
                signUp.Email = emailField.ValueText;
                signUp.Password = "SomeDummyValue123";
                var signUpResult = await AuthManager.SignUp(signUp, true, tokenSource.Token);
                if (signUpResult.Error != null){ShowError(signUpResult.Error.Message); return;}

            }
         

            // Name and email are both sent even when only one changed, and the password position
            // is null.
            var result = await AppData.UpdateUserDetails(nameField.ValueText, emailField.ValueText, null, tokenSource.Token);
            if ( result.Error == null)
            {
                // AuthManager is notified only after a successful update, before the alert opens.
                AuthManager.UserDetailsUpdated();
                await WelbeBex.Xplat.UI.Droid.DroidExtensions.OpenAsync(new Alert
                {
                    Mode = AlertMode.Normal,
                    Title = "Success",
                    Message = "Your details have been changed.",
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
                ShowError("An error has occured while trying to change your password, please try again.");
            }
        }
        /// <summary>
        /// A new ChangePasswordController is pushed each time. That screen pops itself after a
        /// successful change, which returns the user here.
        /// </summary>
        void ChangePasswordActioned (object sender, EventArgs e)
        {
            var controller = new ChangePasswordController ();
            NavigationController.PushController (controller, true);
        }
    }
}
