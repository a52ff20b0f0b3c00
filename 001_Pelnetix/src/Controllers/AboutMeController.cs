/*
 * Builds the cross-platform about-me screen from App.UserData: a profile header, the user's code
 * with a share link, and one question and answer pair per sign-up question. CreateViews creates
 * and styles the views, then ReloadDetails writes the user fields. ReloadDetails runs again
 * whenever AuthManager reports updated details, for as long as the view is loaded.
 * ReloadQuestionsAnswers rebuilds the parallel label lists and hands them to the platform layout,
 * and it runs again after the responses screen reports changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelnetix.Models;
using Pelnetix.Services;
using WelbeBex.Xplat.UI;
using static Pelnetix.Strings;

namespace Pelnetix.Controllers;

public partial class AboutMeController : ViewController
{
	/// <summary>
	/// These are parallel lists: index i of each holds the question and answer labels for the same
	/// sign-up question, and the platform code reads both by that shared index.
	/// </summary>
	readonly List<ILabel> questions = new List<ILabel>();
	readonly List<ILabel> answers = new List<ILabel>();

	public AboutMeController() : base() { }

	public override void OnViewLoadedShared()
	{
		base.OnViewLoadedShared();

		((AuthManager)AuthManager).UserDetailsUpdatedListeners.Add(ReloadDetails);

		CreateViews();
	}

	public override void OnViewUnloadedShared()
	{
		// Delegates made from the same method on the same instance compare equal, so this undoes
		// the Add in OnViewLoadedShared and stops updates from reaching an unloaded view.
		base.OnViewUnloadedShared();

		((AuthManager)AuthManager).UserDetailsUpdatedListeners.Remove(ReloadDetails);
	}

	public override void OnViewAppearedShared(bool animated)
	{
		base.OnViewAppearedShared(animated);

		// Logged on every appearance, not only on the first load.
		AnalyticsHelper.LogScreenView("About me");
	}

	#region UI

	/// <summary>
	/// Assigns every view field the platform layout code uses, then fills in the user data once
	/// through ReloadDetails.
	/// </summary>
	void CreateViews()
	{
		View.BackgroundColour = BrandColour.Blank;

		this.title = this.CreateView<ILabel>(view =>
		{
			view.Font = BrandFont.MuliBold(24);
			view.MaximumLines = 0;
			view.HorizontalGravity = HorizontalGravity.Left;
			view.TextColour = BrandColour.FieldTextDark;
			view.Text = AboutMeControllerTitle;
		});

		this.editIcon = this.CreateView<IImageButton>(view =>
		{
			view.ScaleMode = ImageScaleMode.AspectFit;
			view.Image = Icon.Image("pencil", 25, BrandColour.Stone2);
			view.HighlightedImage = Icon.Image("pencil", 25, BrandColour.Stone1);
			view.Actioned += EditProfileActioned;
		});

		this.profileImage = this.CreateView<IImageView>(view =>
		{
			view.ScaleMode = ImageScaleMode.AspectFit;
		});

		this.profileImageLabel = this.CreateView<ILabel>(view =>
		{
			view.Font = BrandFont.MuliBold(70f);
			view.MaximumLines = 0;
			view.HorizontalGravity = HorizontalGravity.Centre;
			view.TextColour = BrandColour.FieldTextDark;
			view.BackgroundColour = BrandColour.Orange5;
		});

		this.name = this.CreateView<ILabel>(view =>
		{
			view.Font = BrandFont.MuliSemiBold(24);
			view.MaximumLines = 0;
			view.HorizontalGravity = HorizontalGravity.Centre;
			view.TextColour = BrandColour.FieldTextDark;
		});

		this.email = this.CreateView<ILabel>(view =>
		{
			view.Font = BrandFont.MuliRegular(16);
			view.MaximumLines = 0;
			view.HorizontalGravity = HorizontalGravity.Centre;
			view.TextColour = BrandColour.FieldTextDark;
		});

		this.codeLabel = this.CreateView<ILabel>(view =>
		{
			view.Text = AboutMeControllerCodeLabel;
			view.Font = BrandFont.MuliRegular(16);
			view.MaximumLines = 1;
			view.HorizontalGravity = HorizontalGravity.Left;
			view.TextColour = BrandColour.FieldTextDark;
		});

		this.codeShareButton = this.CreateView<ITextButton>(view =>
		{
			view.Text = AboutMeControllerCodeShareButton;
			view.Font = BrandFont.MuliRegular(16);
			view.TextColour = BrandColour.Blue2;
			view.BackgroundColour = Colour.Transparent;
			view.BorderWidth = 0;
			view.Actioned += (sender, args) => {
				// The code is read at tap time, so it reflects the latest user data.
				ShareText(App.UserData.User.Code, view);
			};
		});

		this.separator = this.CreateView<IContainerView>(view =>
		{
			view.BackgroundColour = BrandColour.GreyBorder;
		});

		this.quizResultsTitle = this.CreateView<ILabel>(view =>
		{
			view.Font = BrandFont.MuliBold(21f);
			view.MaximumLines = 0;
			view.HorizontalGravity = HorizontalGravity.Left;
			view.TextColour = BrandColour.FieldTextDark;
			view.Text = "My situation";
		});

		this.editResponsesButton = this.CreateView<Views.BigButton>(view =>
		{
			view.Style = Views.ButtonStyle.OutlinedWhite;
			view.Text = "EDIT MY RESPONSES";
			view.Actioned += EditResponsesActioned;
		});

		ReloadDetails();
	}

	void ReloadDetails()
	{
		// A null username or email shows as empty text.
		name.Text = App.UserData.User.Username ?? "";
		email.Text = App.UserData.User.Email ?? "";
		// Replaces the label-only text set in CreateViews with that text, a space, then the code.
		codeLabel.Text = $"{AboutMeControllerCodeLabel} {App.UserData.User.Code}";
		// This is the initial for the placeholder circle: the first character of the username,
		// upper-cased. For example, "sam" gives "S", and a null or empty name gives an empty
		// string.
		profileImageLabel.Text = string.Concat((App.UserData.User.Username ?? "").Take(1)).ToUpper();
		// The initial is shown only when no profile image is set.
		profileImageLabel.IsHidden = profileImage.Image != null;
	}

	void ReloadQuestionsAnswers()
	{
		// Clearing first keeps both counts equal to the current number of sign-up questions.
		questions.Clear();
		answers.Clear();

		foreach (var question in App.UserData.SignUpQuestions)
		{
			var questionLabel = this.CreateView<ILabel>(view =>
			{
				view.Font = BrandFont.MuliRegular(16);
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.TextColour = BrandColour.FieldTextDark;
				view.Text = question.QuestionTitle;
			});

			questions.Add(questionLabel);

			var answerLabel = this.CreateView<ILabel>(view =>
			{
				view.Font = BrandFont.MuliExtraBold(16);
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.TextColour = BrandColour.FieldTextDark;
				// Shows the first entry of PossibleAnswers; indexing [0] requires each question to
				// have at least one entry.
				view.Text = question.PossibleAnswers[0].Text;
			});

			answers.Add(answerLabel);
		}

		ReloadQuestionsNative();
	}

	void EditProfileActioned(object sender, EventArgs e)
	{
		var controller = new EditProfileController();
		NavigationController.PushController(controller, true);
	}

	void EditResponsesActioned(object sender, EventArgs e)
	{
		var controller = new OnboardingQuestionsController(null);
		// When the responses screen reports an update, the question rows are rebuilt from
		// App.UserData.
		controller.ResponsesUpdated += (s, args) => {
			ReloadQuestionsAnswers();
		};
		NavigationController.PushController(controller, true);
	}

	#endregion
}
