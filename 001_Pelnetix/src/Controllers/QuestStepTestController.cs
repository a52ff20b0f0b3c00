/*
 * Two controllers build a quest step screen: a base that shows the step title, a separator and a
 * scroll area inside a white rounded card on the theme colour, and a test step that puts a
 * QuestionsView inside that scroll area. Shared setup creates the cross-platform views, and native
 * setup then places them into Android ConstraintLayouts, so OnViewLoadedShared must run before
 * OnViewLoadedNative. The subclass extends both phases through the virtual AddSubviews and
 * ConfigureConstraintsNative, always calling the base first. When every question is answered, the
 * correct count is raised as an event, the step is marked complete and the screen is popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Widget;
using Pelnetix.Models;
using Pelnetix.Views;
using Android.Graphics;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Android.Views;


namespace Pelnetix.Controllers
{
	/// <summary>
	/// Builds the step screen's frame; subclasses add their content to scrollView.
	/// </summary>
	public class SkillsQuestStepBaseController : ViewController
	{
		protected ConstraintLayout alw;
		protected NestedScrollView scrollView;
		IContainerView ContainerView;
		protected ILabel title;
		protected IContainerView separator;
		protected Step step;
		protected Colour themeColour;

		/// <summary>
		/// AddSubviews must come before ConfigureConstraintsNative, because constraints can only be
		/// applied to views already added to alw.
		/// </summary>
		public override void OnViewLoadedNative()
		{
			base.OnViewLoadedNative();
			AddSubviews();
			ConfigureConstraintsNative();
		}

		public virtual void AddSubviews()
		{
			// The outline and ClipToOutline together clip the card's children to 15dp rounded
			// corners.
			ContainerView.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
			ContainerView.AsNative().ClipToOutline = true;
			// scrollView is created here, so an override may use it only after calling
			// base.AddSubviews.
			scrollView = new NestedScrollView(Activity);
			alw = new ConstraintLayout(Activity)
			{
				Id = View.GenerateViewId(),
			};
			alw.AddViews(title.AsNative(), separator.AsNative(), scrollView);
			ContainerView.AsNative<XContainerView>().AddView(alw, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			View.AddView(ContainerView.AsNative(), ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
		}

		/// <summary>
		/// Stacks the views vertically: title (Padding2 margins, wrapped height), then a full-width
		/// 1dp separator Padding2 below it, then the scroll view filling the rest down to the
		/// bottom.
		/// </summary>
		public virtual void ConfigureConstraintsNative()
		{
			var constraintSet = new ConstraintSet();
			var view = alw;
			constraintSet.Connect(title.AsNative().Id,
				ConstraintSet.Top, view.Id, ConstraintSet.Top, Constants.Padding2);
			constraintSet.Connect(title.AsNative().Id,
				ConstraintSet.Left, view.Id, ConstraintSet.Left, Constants.Padding2);
			constraintSet.Connect(title.AsNative().Id,
				ConstraintSet.Right, view.Id, ConstraintSet.Right, Constants.Padding2);
			constraintSet.ConstrainHeight(title.AsNative().Id, ViewGroup.LayoutParams.WrapContent);
			
			constraintSet.Connect(separator.AsNative().Id, ConstraintSet.Top, title.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
			constraintSet.Connect(separator.AsNative().Id, ConstraintSet.Left, view.Id, ConstraintSet.Left);
			constraintSet.Connect(separator.AsNative().Id, ConstraintSet.Right, view.Id, ConstraintSet.Right);
			constraintSet.ConstrainHeight(separator.AsNative().Id, 1.dp());
			
			constraintSet.Connect(scrollView.Id,ConstraintSet.Top, separator.AsNative().Id, ConstraintSet.Bottom);

			constraintSet.Connect(scrollView.Id, ConstraintSet.Left, view.Id, ConstraintSet.Left);
			constraintSet.Connect(scrollView.Id, ConstraintSet.Right, view.Id, ConstraintSet.Right);
			constraintSet.Connect(scrollView.Id, ConstraintSet.Bottom, view.Id, ConstraintSet.Bottom);
			// Only the views connected in this set are changed when it is applied to alw.
			constraintSet.ApplyTo(view);
		}

		/// <summary>
		/// The base returns the default StepType; subclasses override it.
		/// </summary>
		public virtual StepType StepType { get; }

		public override Colour NavigationBarBackgroundColour => themeColour;

		public SkillsQuestStepBaseController(Step step, Colour themeColour)
		{
			this.step = step;
			this.themeColour = themeColour;
		}

		public override void OnViewLoadedShared()
		{
			base.OnViewLoadedShared();
			View.BackgroundColour = themeColour;
			// These views must exist before OnViewLoadedNative, which adds and constrains them.
			ContainerView = this.CreateView<IContainerView>(view =>
			{
				view.BackgroundColour = Colour.White;
			});
			separator = this.CreateView<IContainerView>(view => view.BackgroundColour = BrandColour.GreyBorder);
			title = this.CreateView<ILabel>(view =>
			{
				view.Font = BrandFont.MuliRegular(16f);
				view.TextColour = BrandColour.Stone1;
				view.VerticalGravity = VerticalGravity.Top;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.MaximumLines = 0;
				view.Text = step.Title;
			});
		}

	}
	
	/// <summary>
	/// Presents a step's questions and reports the result. Passing AnsweredQuestions opens it in
	/// answers mode.
	/// </summary>
	public class SkillsQuestTestingStepController : SkillsQuestStepBaseController
	{
		private ConstraintLayout layout;
		private QuestionsView questionsView;
		private Level level;
		private bool answersMode;
		private List<IQuestion> AnsweredQuestions;

		public override void OnViewLoadedNative()
		{
			base.OnViewLoadedNative();
		}

		/// <summary>
		/// Wraps questionsView in its own layout and places it inside the scroll view that
		/// base.AddSubviews creates.
		/// </summary>
		public override void AddSubviews()
		{
			base.AddSubviews();
			
			layout = new ConstraintLayout(Activity)
			{
				Id = View.GenerateViewId()
			};
			layout.AddViews(questionsView.AsNative());
			// WrapContent height lets the questions grow taller than the viewport so that they
			// scroll.
			scrollView.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
		}

		/// <summary>
		/// The base set is applied to alw first; this second set is applied only to the inner
		/// layout.
		/// </summary>
		public override void ConfigureConstraintsNative()
		{
			base.ConfigureConstraintsNative();
			var constraintSet = new ConstraintSet();
			var view = layout;
			constraintSet.Connect(questionsView.AsNative().Id,
				ConstraintSet.Top, view.Id, ConstraintSet.Top, Constants.Padding2);
			constraintSet.Connect(questionsView.AsNative().Id,
				ConstraintSet.Left, view.Id, ConstraintSet.Left, Constants.Padding2);
			constraintSet.Connect(questionsView.AsNative().Id,
				ConstraintSet.Right, view.Id, ConstraintSet.Right, Constants.Padding2);
			constraintSet.Connect(questionsView.AsNative().Id,
				ConstraintSet.Bottom, view.Id, ConstraintSet.Bottom, Constants.Padding2);
			constraintSet.ConstrainHeight(questionsView.AsNative().Id, ViewGroup.LayoutParams.WrapContent);
			constraintSet.ApplyTo(view);
		}

		public override StepType StepType => StepType.Test;

		public event EventHandler<CorrectAnswersEventArgs> QuestionsAnswered;
		
		public SkillsQuestTestingStepController(Level level, Step step, Colour colour, List<IQuestion> AnsweredQuestions = null) : base(step, colour)
		{
			Title = level.Title;
			// A non-null list, even an empty one, turns on answers mode.
			answersMode = (AnsweredQuestions != null);
			this.AnsweredQuestions = AnsweredQuestions;
			this.level = level;
		}

		/// <summary>
		/// questionsView is built here because AddSubviews needs it later, during the native phase.
		/// </summary>
		public override void OnViewLoadedShared()
		{
			base.OnViewLoadedShared();
			// A stored reattempt count for this step picks which retry set to take from each
			// module. Retry questions are used only when every module has a retry set at that
			// index.
			if (Settings.QuestStepsReattempts.TryGetValue(step.ID, out var reattemptGroups) &&
				step.Modules.All(m => m.ReattemptQuestions != null && m.ReattemptQuestions.Count() > reattemptGroups))
			{
				// For example, with a stored count of 1 and two retry sets in every module, the
				// set at index 1 of each module is taken, giving one question per module.
				var questions = step.Modules.Select(m => m.ReattemptQuestions[reattemptGroups])
					.ToList();
				questionsView = new QuestionsView(questions, AnsweredQuestions, answersMode);
			}
			else
			{
				// Otherwise the modules themselves serve as the questions.
				questionsView = new QuestionsView(step.Modules.Select(m => m as IQuestion).ToList(), AnsweredQuestions, answersMode);
			}
			// Subscribing here links this controller to the answer and completion events of
			// questionsView.
			questionsView.QuestionAnswered += QuestionAnswered;
			questionsView.QuestionsCompleted += QuestionsCompleted;
		}

		public override void OnViewAppearedShared(bool animated)
		{
			base.OnViewAppearedShared(animated);
			AnalyticsHelper.LogScreenView("Testing - " + this.Title);
		}

		private void QuestionAnswered(object sender, QuestionAnswerEventArgs e)
		{
			// The level's quest may be missing, so the quest fields are sent as null.
			var quest = AppData.Quests.FirstOrDefault(q => q.ID == level.QuestID);
			Mixpanel.Instance.Track("Quest Level Test Step Completed", new
			{
				OS = App.Instance.OperatingSystemName,
				Distinct_Id = Mixpanel.Instance.DistinctId,
				QuestID = quest?.ID,
				QuestTitle = quest?.Title,
				LevelID = level.ID,
				LevelTitle = level.Title,
				StepType = step.Type,
				StepTitle = step.Title,
				QuestStepId = step.ID,
				QuestStepType = step.ID,
				Question = e.Question,
				Answer = e.Answer
			});
		}

		/// <summary>
		/// Each answered question needs at least one answer, and its first answer must have
		/// IsCorrectAnswer set, because that is the value that gets counted.
		/// </summary>
		void QuestionsCompleted(object sender, EventArgs e)
		{
			var correctAnswersCount = questionsView.AnsweredQuestions.Where(
					a => a.Answers.First().IsCorrectAnswer.Value).Count();
			// Listeners get the correct count and the answered list before the step state changes
			// and the screen is popped.
			QuestionsAnswered?.Invoke(this, new CorrectAnswersEventArgs(correctAnswersCount, questionsView.AnsweredQuestions));
			FlowManager.Shared.ExpandableStateChanged(StepType, ExpandableStepState.CompleteExpanded);
			NavigationController.PopController(true);
		}
	}
}
