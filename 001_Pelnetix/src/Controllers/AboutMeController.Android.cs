/*
 * Builds the Android view tree for the about-me screen. The shared views made in CreateViews are
 * wrapped as native views, placed in a ConstraintLayout inside a NestedScrollView, and positioned
 * top to bottom with one ConstraintSet. OnViewLoadedNative runs the steps in a fixed order. It
 * first adds the views, then constrains them, because the set refers to children by Id. Last, it
 * builds the question rows. Question and answer labels sit in a vertical LinearLayout, which
 * ReloadQuestionsNative empties and refills whenever the shared code rebuilds the label lists.
 * Sharing goes through an Android send intent shown in a chooser.
 */
using System;
using System.Linq;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Widget;
using Pelnetix.Models;
using Pelnetix.Services;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static Pelnetix.Strings;

namespace Pelnetix.Controllers;

public partial class AboutMeController
{
	/// <summary>
	/// Native-only containers created in AddSubviewsNative; they exist only after
	/// OnViewLoadedNative has run.
	/// </summary>
	private ConstraintLayout layout;
	private NestedScrollView scrollView;
	private Android.Widget.LinearLayout codeStack;
	private Android.Widget.LinearLayout questionsContainer;

	/// <summary>
	/// Cross-platform views assigned by CreateViews in the shared code; AddSubviewsNative
	/// dereferences them, so they must already be created when it runs.
	/// </summary>
	ILabel title;
	IImageButton editIcon;
	IImageView profileImage;
	ILabel profileImageLabel;
	ILabel name;
	ILabel email;
	ILabel codeLabel;
	ITextButton codeShareButton;
	IContainerView separator;
	ILabel quizResultsTitle;
	Views.BigButton editResponsesButton;

	public override void OnViewLoadedNative()
	{
		base.OnViewLoadedNative();

		// Views must be children of layout before ConfigureConstraintsNative applies its set, and
		// questionsContainer must exist before ReloadQuestionsAnswers ends in
		// ReloadQuestionsNative.
		AddSubviewsNative();
		ConfigureConstraintsNative();

		ReloadQuestionsAnswers();
	}

	void AddSubviewsNative()
	{
		this.layout = new ConstraintLayout(this.Activity);
		// The layout and each child need a real Id, because the ConstraintSet names both the
		// children and the parent edges by Id.
		layout.Id = Android.Views.View.GenerateViewId();

		this.codeStack = new Android.Widget.LinearLayout(this.Activity);
		codeStack.Orientation = Android.Widget.Orientation.Horizontal;
		codeStack.Id = Android.Views.View.GenerateViewId();
		codeStack.SetGravity(Android.Views.GravityFlags.CenterHorizontal);
		// -2 is Android's WRAP_CONTENT and -1, used below, is MATCH_PARENT. The code text and the
		// share link therefore sit side by side at their natural size, 8dp apart, centred as a
		// pair.
		codeStack.AddView(codeLabel.AsNative(), -2, -2, config => {
			config.RightMargin = 8.dp();
		});
		codeStack.AddView(codeShareButton.AsNative(), -2, -2, config => {});

		this.questionsContainer = new Android.Widget.LinearLayout(App.Activity);
		questionsContainer.Orientation = Android.Widget.Orientation.Vertical;
		questionsContainer.Id = Android.Views.View.GenerateViewId();

		this.scrollView = new NestedScrollView(this.Activity);
		scrollView.Id = Android.Views.View.GenerateViewId();

		layout.AddViews(
			title.AsNative(),
			editIcon.AsNative(),
			profileImage.AsNative(),
			profileImageLabel.AsNative(),
			name.AsNative(),
			email.AsNative(),
			codeStack,
			separator.AsNative(),
			quizResultsTitle.AsNative(),
			questionsContainer,
			editResponsesButton.AsNative()
		);
		// The ConstraintLayout fills the scroll view, which fills the controller's root view, so
		// content taller than the screen scrolls.
		scrollView.AddView(layout, -1, -1);
		View.AddView(scrollView, -1, -1);

		// A 100dp corner radius on the 200dp square set in ConfigureConstraintsNative is half the
		// side, which clips the view to a circle.
		this.profileImage.AsNative().ClipToOutline = true;
		this.profileImage.AsNative().OutlineProvider = new Pelnetix.Views.RoundedCornerOutlineProvider(100.dp());

		// The initial label gets the same circle; the two views overlap, and ReloadDetails hides
		// the label when an image is present.
		this.profileImageLabel.AsNative().ClipToOutline = true;
		this.profileImageLabel.AsNative().OutlineProvider = new Pelnetix.Views.RoundedCornerOutlineProvider(100.dp());
	}

	void ConfigureConstraintsNative()
	{
		// Each view is tied to the one above it, from title down to editResponsesButton, whose
		// bottom is tied to the layout bottom so the column is anchored at both ends.
		var constraintSet = new ConstraintSet();

		constraintSet.Connect(title.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding2);
		constraintSet.Connect(title.AsNative().Id, ConstraintSet.Right, editIcon.AsNative().Id, ConstraintSet.Left, Constants.Padding2);
		constraintSet.Connect(title.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
		constraintSet.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

		// The pencil is centred vertically on the title and pinned to the right edge; the profile
		// picture below starts from the icon's bottom, not the title's.
		constraintSet.CenterVertically(editIcon.AsNative().Id, title.AsNative().Id);
		constraintSet.Connect(editIcon.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
		constraintSet.ConstrainHeight(editIcon.AsNative().Id, ConstraintSet.WrapContent);
		constraintSet.ConstrainWidth(editIcon.AsNative().Id, ConstraintSet.WrapContent);

		constraintSet.Connect(profileImage.AsNative().Id, ConstraintSet.Top, editIcon.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
		constraintSet.Connect(profileImage.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
		constraintSet.Connect(profileImage.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
		// Tying both left and right to the parent centres the fixed 200dp square horizontally.
		constraintSet.ConstrainHeight(profileImage.AsNative().Id, 200.dp());
		constraintSet.ConstrainWidth(profileImage.AsNative().Id, 200.dp());

		// These are the same constraints as profileImage, so the initial label lies exactly over
		// the picture.
		constraintSet.Connect(profileImageLabel.AsNative().Id, ConstraintSet.Top, editIcon.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
		constraintSet.Connect(profileImageLabel.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
		constraintSet.Connect(profileImageLabel.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
		constraintSet.ConstrainHeight(profileImageLabel.AsNative().Id, 200.dp());
		constraintSet.ConstrainWidth(profileImageLabel.AsNative().Id, 200.dp());

		constraintSet.Connect(name.AsNative().Id, ConstraintSet.Top, profileImage.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
		constraintSet.Connect(name.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
		constraintSet.Connect(name.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
		constraintSet.ConstrainHeight(name.AsNative().Id, ConstraintSet.WrapContent);

		constraintSet.Connect(email.AsNative().Id, ConstraintSet.Top, name.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
		constraintSet.Connect(email.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
		constraintSet.Connect(email.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
		constraintSet.ConstrainHeight(email.AsNative().Id, ConstraintSet.WrapContent);

		constraintSet.Connect(codeStack.Id, ConstraintSet.Top, email.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
		constraintSet.Connect(codeStack.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
		constraintSet.Connect(codeStack.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
		constraintSet.ConstrainHeight(codeStack.Id, ConstraintSet.WrapContent);

		// The separator has no side margins, so it spans the full width, and PaddingDoubled above
		// it sets the quiz section apart.
		constraintSet.Connect(separator.AsNative().Id, ConstraintSet.Top, codeStack.Id, ConstraintSet.Bottom, Constants.PaddingDoubled);
		constraintSet.Connect(separator.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
		constraintSet.Connect(separator.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
		constraintSet.ConstrainHeight(separator.AsNative().Id, 1.dp());

		constraintSet.Connect(quizResultsTitle.AsNative().Id, ConstraintSet.Top, separator.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
		constraintSet.Connect(quizResultsTitle.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
		constraintSet.Connect(quizResultsTitle.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
		constraintSet.ConstrainHeight(quizResultsTitle.AsNative().Id, ConstraintSet.WrapContent);

		// The question list and the button use the smaller Padding above them, unlike the Padding2
		// between the profile rows.
		constraintSet.Connect(questionsContainer.Id, ConstraintSet.Top, quizResultsTitle.AsNative().Id, ConstraintSet.Bottom, Constants.Padding);
		constraintSet.Connect(questionsContainer.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
		constraintSet.Connect(questionsContainer.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
		constraintSet.ConstrainHeight(questionsContainer.Id, ConstraintSet.WrapContent);

		constraintSet.Connect(editResponsesButton.AsNative().Id, ConstraintSet.Top, questionsContainer.Id, ConstraintSet.Bottom, Constants.Padding);
		constraintSet.Connect(editResponsesButton.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
		constraintSet.Connect(editResponsesButton.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
		// Only the last view is tied to the layout bottom, which closes the vertical sequence.
		constraintSet.Connect(editResponsesButton.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding2);
		constraintSet.ConstrainHeight(editResponsesButton.AsNative().Id, 58.dp());

		// Nothing is positioned until the set is applied to the layout.
		constraintSet.ApplyTo(layout);
	}

	void ReloadQuestionsNative()
	{
		// Rows are rebuilt from scratch on each call, so labels from an earlier set of responses
		// do not remain.
		questionsContainer.RemoveAllViews();
		// This relies on questions and answers holding one label per sign-up question, in the same
		// order, as ReloadQuestionsAnswers builds them just before this call.
		for (var i = 0; i < App.UserData.SignUpQuestions.Count(); i++)
		{
			questionsContainer.AddView(questions[i].AsNative(), -1, -2, config => {
				config.TopMargin = Constants.Padding2;
			});

			questionsContainer.AddView(answers[i].AsNative(), -1, -2, config => {
				config.TopMargin = Constants.Padding2;
				// Only the final answer also gets a bottom margin. With three questions, that is
				// the answer at i == 2.
				if (i == App.UserData.SignUpQuestions.Count() - 1)
				{
					config.BottomMargin = Constants.Padding2;
				}
			});
		}
	}

	void ScrollToTopNative()
	{
		// Animates the scroll view back to its origin.
		scrollView.SmoothScrollTo(0, 0);
	}

	void ShareText(string text, IView sourceView)
	{
		// A plain-text ACTION_SEND wrapped in a chooser with an empty title lets the user pick any
		// app that accepts shared text.
		var sendIntent = new Android.Content.Intent();
		sendIntent.SetAction(Android.Content.Intent.ActionSend);
		sendIntent.PutExtra(Android.Content.Intent.ExtraText, text);
		sendIntent.SetType("text/plain");
		var shareIntent = Android.Content.Intent.CreateChooser(sendIntent, "");
		Activity.StartActivity(shareIntent);
	}
}
