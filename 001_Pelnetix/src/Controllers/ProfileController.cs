/*
 * Builds and runs an Android profile screen: a scrolling ConstraintLayout that stacks a waving
 * Lottie icon, a greeting, an optional partner block, points, superpowers, status, achievements,
 * sidekicks, optional mini quest badges and a coaching link. OnViewLoadedNative runs its steps in
 * a fixed order, because each step needs the views or Ids made by the one before it. Two
 * conditions are read more than once and decide both which views are added and how they are
 * constrained: whether the partner is enabled, and HasCompletedSelfAwareness.
 * OnAfterViewLoadedShared attaches binders to the collection views and calls ReloadDetails, which
 * also runs whenever the auth manager reports updated user details. ReloadDetails refills the
 * binders from App.UserData and toggles the empty labels and the title chevrons.
 */
using System;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using Pelnetix.Models;
using Pelnetix.Services;
using Pelnetix.Controllers;
using Microsoft.Extensions.Logging;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using AndroidX.Core.Widget;
using AndroidX.ConstraintLayout.Widget;
using Com.Airbnb.Lottie;
using Pelnetix.Views;
using Serilog.Events;
using Android.Widget;
using Android.Views;
using Microsoft.Extensions.DependencyInjection;
using WelbeBex.Xplat;
using Android.OS;

namespace Pelnetix.Controllers
{
	/// <summary>
	/// Lifecycle overrides split the work between native Android layout code and shared view
	/// creation. Fields hold every section's views so that later steps (constraints, ReloadDetails)
	/// can reach them after creation.
	/// </summary>
	public class ProfileController : ViewController
	{
		/// <summary>
		/// Created first in SetupViewsNative, because CreateViewsShared ends by loading and playing
		/// an animation on it.
		/// </summary>
		private LottieAnimationView		animationView;
		/// <summary>
		/// Root of every section view; all constraints in ConfigureConstraintsNative resolve
		/// against its Id or its children's Ids.
		/// </summary>
		private ConstraintLayout		layout;
		/// <summary>
		/// Wraps the layout so the whole profile scrolls; ScrollToTopNative scrolls this view.
		/// </summary>
		private NestedScrollView		scrollView;
		/// <summary>
		/// Created only when the partner is enabled and null otherwise, so every use sits behind
		/// the same Partner.Enabled check.
		/// </summary>
		private LinearLayout linearLayout;
		/// <summary>
		/// Assigned near the end of CreateViewsShared; SetAnimation and PlayAnimation read it, so
		/// neither may run before that assignment.
		/// </summary>
		private Config config;

		/// <summary>
		/// Styled once in CreateViewsShared; ReloadDetails rewrites its text from the current
		/// username.
		/// </summary>
		private ILabel					helloLabel;
		/// <summary>
		/// Exists only when the partner is enabled and today is before the partner expiry;
		/// AddSubviewsNative repeats that test before adding it.
		/// </summary>
		private ILabel partnerLabel;
		/// <summary>
		/// Created only when the partner has a non-empty ScheduleRtf.
		/// </summary>
		private BigButton goToScheduleButton;
		/// <summary>
		/// Created only when the partner has a non-empty LeaderboardUrl.
		/// </summary>
		private BigButton goToLeaderboardButton;
		/// <summary>
		/// Pushes the points balance screen; its top anchors to the partner block or to the
		/// greeting.
		/// </summary>
		private TitleButton 			pointsTitleButton;
		/// <summary>
		/// Filled once at creation with monthly and total points and leaderboard text;
		/// ReloadDetails does not refresh it.
		/// </summary>
		private UserPointsView			pointsView;

		// Status
		private IContainerView			statusSeparator;
		/// <summary>
		/// Pushes StatusController when tapped.
		/// </summary>
		private TitleButton				statusTitleButton;
		/// <summary>
		/// Receives App.UserData.Status only at creation; ReloadDetails leaves it unchanged.
		/// </summary>
		private StatusInfoView 			statusInfoView;

		// Achievements
		private IContainerView			achievementsSeparator;
		/// <summary>
		/// Pushes AchievementsController only when the user has at least one achievement.
		/// </summary>
		private TitleButton				achievementsTitleButton;
		/// <summary>
		/// Its height is set from AchievementCollectionItem.DefaultHeight plus two paddings in
		/// ConfigureConstraintsNative.
		/// </summary>
		private ICollectionView			achievementsCollectionView;
		/// <summary>
		/// Horizontal GridLayout; AddSubviewsNative gives it a 48 inset on one side where the other
		/// sections use 0.
		/// </summary>
		private ICollectionViewLayout	achievementsCollectionLayout;
		/// <summary>
		/// Starts with an empty list in OnAfterViewLoadedShared; ReloadDetails replaces its
		/// achievements before each reload.
		/// </summary>
		private AchievementsBinder		achievementsBinder;
		/// <summary>
		/// Starts hidden and overlays the collection view; ReloadDetails shows it only when there
		/// are no achievements.
		/// </summary>
		private ILabel					emptyAchievementsLabel;

		// Sidekicks
		private IContainerView			sidekickSeparator;
		/// <summary>
		/// Pushes SideKicksController only when the user has any sidekicks.
		/// </summary>
		private TitleButton				sidekickTitleButton;
		/// <summary>
		/// Fixed at SidekickCollectionItem.FixedHeight by the constraints.
		/// </summary>
		private ICollectionView			sidekickCollectionView;
		/// <summary>
		/// Horizontal GridLayout with 16 spacing between items and lines.
		/// </summary>
		private ICollectionViewLayout	sidekickCollectionLayout;
		/// <summary>
		/// Built with the full quest list so it can relate each sidekick to its quest;
		/// ReloadDetails sets its Sidekicks.
		/// </summary>
		private SidekickBinder			sidekickBinder;
		/// <summary>
		/// Overlays the sidekick collection; visibility follows the filtered sidekick list in
		/// ReloadDetails.
		/// </summary>
		private ILabel					emptySidekickLabel;

		//MiniQuest Badges
		private IContainerView miniQuestSeparator;
		/// <summary>
		/// These views are always created, but they are added and constrained only when
		/// HasCompletedSelfAwareness is true.
		/// </summary>
		private TitleButton miniQuestTitleButton;
		/// <summary>
		/// Hidden by ReloadDetails when the user has no badges, so the empty label takes its place.
		/// </summary>
		private ICollectionView miniQuestCollectionView;
		/// <summary>
		/// Horizontal GridLayout, spaced like the sidekick row.
		/// </summary>
		private ICollectionViewLayout miniQuestCollectionLayout;

		/// <summary>
		/// Built from every quest across all mini quest categories plus the user's badges;
		/// ReloadDetails refreshes only the badge list.
		/// </summary>
		private BadgesBinder miniQuestBinder;
		/// <summary>
		/// ReloadDetails sets its visibility to the opposite of whether any badges exist.
		/// </summary>
		private ILabel emptyMiniQuestLabel;

		// Superpowers
		private IContainerView			superpowersSeparator;
		/// <summary>
		/// Pushes StrengthsController only when the user has strengths.
		/// </summary>
		private TitleButton				superPowersTitleButton;
		/// <summary>
		/// Shows at most five strengths, because ReloadDetails passes Take(5) to its binder.
		/// </summary>
		private ICollectionView			superpowersCollectionView;
		/// <summary>
		/// Horizontal GridLayout with 12 spacing, matching achievements.
		/// </summary>
		private ICollectionViewLayout	superpowersCollectionLayout;
		/// <summary>
		/// Starts with an empty list; ReloadDetails replaces its strengths.
		/// </summary>
		private SuperpowersBinder		superpowersBinder;
		/// <summary>
		/// Hidden when any strength exists, both at creation and in ReloadDetails.
		/// </summary>
		private ILabel					emptySuperpowerLabel;

		/// <summary>
		/// Its top anchor depends on whether the mini quest section is present.
		/// </summary>
		private IContainerView			coachingSeparator;
		/// <summary>
		/// Last item in the vertical chain; its bottom is pinned to the layout's bottom.
		/// </summary>
		private TitleButton				coachingButton;

		/// <summary>
		/// Runs four steps whose order matters: create the Lottie view, create the shared views,
		/// add them to native containers, then constrain them.
		/// </summary>
		public override void OnViewLoadedNative()
		{
			base.OnViewLoadedNative();

			// Must come first, because CreateViewsShared calls SetAnimation on animationView.
			this.SetupViewsNative();
			// Creates every section view and the animation config that the next two steps read.
			this.CreateViewsShared();
			// Calls AsNative on the views created above, so it fails if they do not exist yet.
			this.AddSubviewsNative();
			// ConstraintSet.ApplyTo only positions children already inside the layout, so this
			// step must follow AddSubviewsNative.
			this.ConfigureConstraintsNative();
		}

		private void SetupViewsNative()
		{
			// Bound to the current Activity like every other native view here; it gets its Id from
			// the framework.
			this.animationView = new LottieAnimationView(base.Activity);
		}

		private void AddSubviewsNative()
		{
			// A generated Id lets the ConstraintSet refer to this layout as the parent in Connect
			// calls.
			this.layout = new ConstraintLayout(base.Activity)
			{
				Id = View.GenerateViewId()
			};

			// The scroll view gets an Id too, although the constraints never reference it.
			this.scrollView = new NestedScrollView(base.Activity)
			{
				Id = View.GenerateViewId()
			};

			// Adds every section that is always shown as a direct child. The order here does not
			// set the on-screen order; ConfigureConstraintsNative does that, for example placing
			// superpowers above status.
			layout.AddViews(
				this.animationView,
				this.helloLabel.AsNative(),
				this.pointsTitleButton.AsNative(),
				this.pointsView.AsNative(),
				this.statusSeparator.AsNative(),
				this.statusTitleButton.AsNative(),
				this.statusInfoView.AsNative(),
				this.achievementsSeparator.AsNative(),
				this.achievementsTitleButton.AsNative(),
				this.achievementsCollectionView.AsNative(),
				this.sidekickSeparator.AsNative(),
				this.sidekickTitleButton.AsNative(),
				this.sidekickCollectionView.AsNative(),
				this.superpowersSeparator.AsNative(),
				this.superPowersTitleButton.AsNative(),
				this.superpowersCollectionView.AsNative(),
				this.emptySidekickLabel.AsNative(),
				this.emptySuperpowerLabel.AsNative(),
				this.emptyAchievementsLabel.AsNative(),
				this.coachingSeparator.AsNative(),
				this.coachingButton.AsNative()
			);

			// Must agree with the same check in ConfigureConstraintsNative, or constraints would
			// point at views that are not in the layout. The property is recomputed on each read.
			if (this.HasCompletedSelfAwareness)
			{
				layout.AddViews(
				this.miniQuestSeparator.AsNative(),
				this.miniQuestTitleButton.AsNative(),
				this.miniQuestCollectionView.AsNative(),
				this.emptyMiniQuestLabel.AsNative()
				);
			}

			// The partner block is a vertical LinearLayout that the constraints place under the
			// greeting; it holds the label and a button row.
			if (App.UserData.Partner.Enabled is true)
			{
				this.linearLayout = new LinearLayout(base.Activity)
				{
					Id = View.GenerateViewId()
				};
				// Vertical stacking puts the partner label above the button row.
				this.linearLayout.Orientation = Orientation.Vertical;

				// The button row has no Id because only the parent LinearLayout positions it,
				// never the ConstraintSet.
				var buttonLayout = new LinearLayout(base.Activity);
				buttonLayout.Orientation = Orientation.Horizontal;

				// DateTime.Today is today's date at midnight. If Expires is also midnight on some
				// day, the label stops showing on that day itself. This test must match the one in
				// CreateViewsShared, because partnerLabel is only created when it holds.
				if (DateTime.Today < App.UserData.Partner.Expires)
				{
					linearLayout.AddView(this.partnerLabel.AsNative());
				}

				// The row is added when at least one of the two buttons exists. It is 40dp tall
				// with a 10dp top gap above it.
				if (!string.IsNullOrEmpty(App.UserData.Partner.LeaderboardUrl) || !string.IsNullOrEmpty(App.UserData.Partner.ScheduleRtf))
				{
					linearLayout.AddView(buttonLayout,
						ViewGroup.LayoutParams.MatchParent,
						40.dp(),
						config =>
						{
							config.TopMargin = 10.dp();
						});
				}

				if (!string.IsNullOrEmpty(App.UserData.Partner.ScheduleRtf))
				{
					// Width 0 with weight 1 makes the buttons share the row. With both present
					// each takes half, and the 5dp right margin here plus the leaderboard's 5dp
					// left margin leave a 10dp gap. With one button, it fills the row.
					buttonLayout.AddView(goToScheduleButton, 0, 40.dp(), 1f, config =>
							{
								config.RightMargin = 5.dp();
							});
				}

				if (!string.IsNullOrEmpty(App.UserData.Partner.LeaderboardUrl))
				{
					// Same weighting as the schedule button; its left margin completes the 10dp
					// gap between the two.
					buttonLayout.AddView(goToLeaderboardButton, 0, 40.dp(), 1f, config =>
							{
								config.LeftMargin = 5.dp();
							});
				}

				// Added without layout params of its own; its position and height come from the
				// partner constraints.
				layout.AddView(this.linearLayout);
			}

			// The layout fills the scroll view, and the constraint chain below gives it its
			// content height.
			this.scrollView.AddView(this.layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			// The scroll view fills the controller's root view.
			this.View.AddView(this.scrollView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

			int insets = 16;
			// Achievements get 16 on three sides and 48 on the fourth. The other three rows get 16
			// on two sides and 0 on the others.
			this.achievementsCollectionLayout.SectionInset       = new EdgeInsets(insets, insets, insets, 48);
			this.sidekickCollectionLayout.SectionInset     = new EdgeInsets(insets, 0, insets, 0);
			this.superpowersCollectionLayout.SectionInset  = new EdgeInsets(insets, 0, insets, 0);
			this.miniQuestCollectionLayout.SectionInset  = new EdgeInsets(insets, 0, insets, 0);
			
			// With clipping off on both the layout and the scroll view, child content can draw
			// beyond its own bounds instead of being cut at the parent's edge.
			this.layout.SetClipChildren(false);
			this.scrollView.SetClipChildren(false);
		}

		/// <summary>
		/// Builds one ConstraintSet forming a single vertical chain and applies it once. The chain
		/// runs: animation, greeting, optional partner block, points, superpowers, status,
		/// achievements, sidekicks, optional mini quests, coaching.
		/// </summary>
		private void ConfigureConstraintsNative()
		{
			var set = new ConstraintSet();

			// Animation
			set.Connect     (this.animationView.Id,                ConstraintSet  .Top,     this.layout.Id,                 ConstraintSet  .Top,    Constants.Padding2);
			// The icon is a fixed 54dp square, centred horizontally under the top padding.
			set.ConstrainHeight(this.animationView.Id, 54.dp());
			set.ConstrainWidth(this.animationView.Id, 54.dp());
			set.CenterHorizontally(this.animationView.Id, this.layout.Id);

			// Title
			set.Connect     (this.helloLabel.AsNative().Id,    ConstraintSet  .Top,    this.animationView.Id, ConstraintSet .Bottom, 5.dp());
			// The greeting sits 5dp below the icon with Padding2 on both sides, and wraps its
			// height for multiple lines.
			set.Connect     (this.helloLabel.AsNative().Id,    ConstraintSet  .Right,    this.layout.Id, ConstraintSet .Right, Constants.Padding2);
			set.Connect     (this.helloLabel.AsNative().Id,    ConstraintSet  .Left,    this.layout.Id, ConstraintSet .Left, Constants.Padding2);
			set.ConstrainHeight(this.helloLabel.AsNative().Id,    ConstraintSet.WrapContent);

			//Partner
			if (App.UserData.Partner.Enabled is true)
			{
			// Only constrained when the block was created and added; see the matching check in
			// AddSubviewsNative.
			set.Connect(this.linearLayout.Id, ConstraintSet.Top, this.helloLabel.AsNative().Id, ConstraintSet.Bottom, 5.dp());
			set.Connect(this.linearLayout.Id, ConstraintSet.Right, this.layout.Id, ConstraintSet.Right, Constants.Padding2);
			set.Connect(this.linearLayout.Id, ConstraintSet.Left, this.layout.Id, ConstraintSet.Left, Constants.Padding2);
			set.ConstrainHeight(this.linearLayout.Id, ConstraintSet.WrapContent);
			}

			// Points
			set.Connect     (this.pointsTitleButton.AsNative().Id,    ConstraintSet  .Top,    App.UserData.Partner.Enabled is true ? this.linearLayout.Id : this.helloLabel.AsNative().Id, ConstraintSet .Bottom, Constants.Padding);
			set.Connect		(this.pointsTitleButton.AsNative().Id,	ConstraintSet .Right,	this.layout.Id, ConstraintSet .Right,		Constants.Padding2);
			set.Connect		(this.pointsTitleButton.AsNative().Id,	ConstraintSet .Left,	this.layout.Id, ConstraintSet .Left,		Constants.Padding2);
			set.ConstrainHeight(this.pointsTitleButton.AsNative().Id, ConstraintSet.WrapContent);

			set.Connect     (this.pointsView.AsNative().Id,    ConstraintSet  .Top,    this.pointsTitleButton.AsNative().Id, ConstraintSet .Bottom, Constants.Padding);
			set.Connect		(this.pointsView.AsNative().Id,	ConstraintSet .Right,	this.layout.Id, ConstraintSet .Right,		Constants.Padding2);
			set.Connect		(this.pointsView.AsNative().Id,		ConstraintSet .Left,	this.layout.Id, ConstraintSet .Left,		Constants.Padding2);
			set.ConstrainHeight(this.pointsView.AsNative().Id,	ConstraintSet.WrapContent);

			// Superpowers come straight after points on screen, although they are added later in
			// AddSubviewsNative.
			set.Connect		(this.superpowersSeparator.AsNative().Id,	ConstraintSet.Top, this.pointsView.AsNative().Id, 			ConstraintSet.Bottom, Constants.PaddingDoubled);
			set.Connect		(this.superpowersSeparator.AsNative().Id,	ConstraintSet.Right,	this.layout.Id,						ConstraintSet.Right);
			set.Connect		(this.superpowersSeparator.AsNative().Id,	ConstraintSet.Left,	this.layout.Id,						ConstraintSet.Left);
			// Separators span the full width with no side margin and are 1dp thick.
			set.ConstrainHeight(this.superpowersSeparator.AsNative().Id, 1.dp());

			set.Connect     (this.superPowersTitleButton.AsNative().Id,    ConstraintSet  .Top,    this.superpowersSeparator.AsNative().Id, ConstraintSet .Bottom, Constants.Padding2);
			set.Connect		(this.superPowersTitleButton.AsNative().Id,	ConstraintSet .Right,	this.layout.Id, ConstraintSet .Right,		Constants.Padding2);
			set.Connect		(this.superPowersTitleButton.AsNative().Id,		ConstraintSet .Left,	this.layout.Id, ConstraintSet .Left,		Constants.Padding2);
			set.ConstrainHeight(this.superPowersTitleButton.AsNative().Id,	ConstraintSet.WrapContent);

			set.Connect     (this.superpowersCollectionView.AsNative().Id,    ConstraintSet  .Top,    this.superPowersTitleButton.AsNative().Id, ConstraintSet .Bottom, Constants.Padding2);
			set.Connect		(this.superpowersCollectionView.AsNative().Id,	ConstraintSet .Right,	this.layout.Id, ConstraintSet .Right);
			set.Connect		(this.superpowersCollectionView.AsNative().Id,		ConstraintSet .Left,	this.layout.Id, ConstraintSet .Left);
			// The horizontal row has a fixed height from StrengthsCollectionItem.DefaultHeight
			// rather than wrapping its items.
			set.ConstrainHeight(this.superpowersCollectionView.AsNative().Id, StrengthsCollectionItem.DefaultHeight);

			// Pinning all four edges to the collection view lays the empty message over the same
			// area, inset by Padding2 on the sides.
			set.Connect(this.emptySuperpowerLabel.AsNative().Id, ConstraintSet.Top, this.superpowersCollectionView.AsNative().Id, ConstraintSet.Top);
			set.Connect(this.emptySuperpowerLabel.AsNative().Id, ConstraintSet.Right, this.superpowersCollectionView.AsNative().Id, ConstraintSet.Right, Constants.Padding2);
			set.Connect(this.emptySuperpowerLabel.AsNative().Id, ConstraintSet.Left, this.superpowersCollectionView.AsNative().Id, ConstraintSet.Left, Constants.Padding2);
			set.Connect(this.emptySuperpowerLabel.AsNative().Id, ConstraintSet.Bottom, this.superpowersCollectionView.AsNative().Id, ConstraintSet.Bottom);

			// Status follows the superpowers row with a doubled gap.
			set.Connect		(this.statusSeparator.AsNative().Id,	ConstraintSet.Top, this.superpowersCollectionView.AsNative().Id, 			ConstraintSet.Bottom, Constants.PaddingDoubled);
			set.Connect		(this.statusSeparator.AsNative().Id,	ConstraintSet.Right,	this.layout.Id,						ConstraintSet.Right);
			set.Connect		(this.statusSeparator.AsNative().Id,	ConstraintSet.Left,	this.layout.Id,						ConstraintSet.Left);
			set.ConstrainHeight(this.statusSeparator.AsNative().Id, 1.dp());

			set.Connect     (this.statusTitleButton.AsNative().Id,	ConstraintSet.Top,    this.statusSeparator.AsNative().Id, 	ConstraintSet .Bottom, Constants.Padding2);
			set.Connect		(this.statusTitleButton.AsNative().Id,	ConstraintSet.Right,	this.layout.Id, 						ConstraintSet .Right, Constants.Padding2);
			set.Connect		(this.statusTitleButton.AsNative().Id,		ConstraintSet .Left,	this.layout.Id, 						ConstraintSet .Left, Constants.Padding2);
			set.ConstrainHeight(this.statusTitleButton.AsNative().Id,	ConstraintSet.WrapContent);

			// The status info view wraps its height between side paddings.
			set.Connect     (this.statusInfoView.AsNative().Id,	ConstraintSet  .Top,    this.statusTitleButton.AsNative().Id, 	ConstraintSet .Bottom, Constants.Padding2);
			set.Connect		(this.statusInfoView.AsNative().Id,	ConstraintSet .Right,	this.layout.Id, 						ConstraintSet .Right, Constants.Padding2);
			set.Connect		(this.statusInfoView.AsNative().Id,		ConstraintSet .Left,	this.layout.Id, 						ConstraintSet .Left, Constants.Padding2);
			set.ConstrainHeight(this.statusInfoView.AsNative().Id,	ConstraintSet.WrapContent);

			// Achievements follow status, again after a doubled gap.
			set.Connect     (this.achievementsSeparator.AsNative().Id,    ConstraintSet  .Top, this.statusInfoView.AsNative().Id, ConstraintSet .Bottom, Constants.PaddingDoubled);
			set.Connect		(this.achievementsSeparator.AsNative().Id,	ConstraintSet .Right,	this.layout.Id, ConstraintSet .Right);
			set.Connect		(this.achievementsSeparator.AsNative().Id,		ConstraintSet .Left,	this.layout.Id, ConstraintSet .Left);
			set.ConstrainHeight(this.achievementsSeparator.AsNative().Id, 1.dp());

			set.Connect     (this.achievementsTitleButton.AsNative().Id,    ConstraintSet  .Top,    this.achievementsSeparator.AsNative().Id, ConstraintSet .Bottom, Constants.Padding2);
			set.Connect		(this.achievementsTitleButton.AsNative().Id,	ConstraintSet .Right,	this.layout.Id, ConstraintSet .Right, Constants.Padding2);
			set.Connect		(this.achievementsTitleButton.AsNative().Id,		ConstraintSet .Left,	this.layout.Id, ConstraintSet .Left, Constants.Padding2);
			set.ConstrainHeight(this.achievementsTitleButton.AsNative().Id,	ConstraintSet.WrapContent);

			set.Connect     (this.achievementsCollectionView.AsNative().Id,    ConstraintSet  .Top,   this.achievementsTitleButton.AsNative().Id, ConstraintSet .Bottom);
			set.Connect		(this.achievementsCollectionView.AsNative().Id,	ConstraintSet .Right,	this.layout.Id, ConstraintSet .Right);
			set.Connect		(this.achievementsCollectionView.AsNative().Id,		ConstraintSet .Left,	this.layout.Id, ConstraintSet .Left);
			// The height adds Padding2 and PaddingDoubled to the item height, so the row is taller
			// than a single item.
			set.ConstrainHeight(this.achievementsCollectionView.AsNative().Id, AchievementCollectionItem.DefaultHeight+Constants.Padding2+Constants.PaddingDoubled);

			// Same overlay pattern as the superpowers empty label.
			set.Connect     (this.emptyAchievementsLabel.AsNative().Id,    ConstraintSet  .Top,   this.achievementsCollectionView.AsNative().Id, ConstraintSet .Top);
			set.Connect		(this.emptyAchievementsLabel.AsNative().Id,	ConstraintSet .Right,	this.achievementsCollectionView.AsNative().Id, ConstraintSet .Right, Constants.Padding2);
			set.Connect		(this.emptyAchievementsLabel.AsNative().Id,		ConstraintSet .Left,	this.achievementsCollectionView.AsNative().Id, ConstraintSet .Left, Constants.Padding2);
			set.Connect		(this.emptyAchievementsLabel.AsNative().Id,		ConstraintSet .Bottom,	this.achievementsCollectionView.AsNative().Id, ConstraintSet .Bottom);

			// Sidekicks
			set.Connect(this.sidekickSeparator.AsNative().Id, ConstraintSet.Top, this.achievementsCollectionView.AsNative().Id, ConstraintSet.Bottom);
			set.Connect(this.sidekickSeparator.AsNative().Id, ConstraintSet.Right, this.layout.Id, ConstraintSet.Right);
			set.Connect(this.sidekickSeparator.AsNative().Id, ConstraintSet.Left, this.layout.Id, ConstraintSet.Left);
			set.ConstrainHeight(this.sidekickSeparator.AsNative().Id, 1.dp());

			set.Connect(this.sidekickTitleButton.AsNative().Id, ConstraintSet.Top, this.sidekickSeparator.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
			set.Connect(this.sidekickTitleButton.AsNative().Id, ConstraintSet.Right, this.layout.Id, ConstraintSet.Right, Constants.Padding2);
			set.Connect(this.sidekickTitleButton.AsNative().Id, ConstraintSet.Left, this.layout.Id, ConstraintSet.Left, Constants.Padding2);
			set.ConstrainHeight(this.sidekickTitleButton.AsNative().Id, ConstraintSet.WrapContent);

			// The label is constrained before the collection view it anchors to. The set applies
			// all constraints together, so this order has no effect.
			set.Connect(this.emptySidekickLabel.AsNative().Id, ConstraintSet.Top, this.sidekickCollectionView.AsNative().Id, ConstraintSet.Top);
			set.Connect(this.emptySidekickLabel.AsNative().Id, ConstraintSet.Right, this.sidekickCollectionView.AsNative().Id, ConstraintSet.Right, Constants.Padding2);
			set.Connect(this.emptySidekickLabel.AsNative().Id, ConstraintSet.Left, this.sidekickCollectionView.AsNative().Id, ConstraintSet.Left, Constants.Padding2);
			set.Connect(this.emptySidekickLabel.AsNative().Id, ConstraintSet.Bottom, this.sidekickCollectionView.AsNative().Id, ConstraintSet.Bottom);

			set.Connect(this.sidekickCollectionView.AsNative().Id, ConstraintSet.Top, this.sidekickTitleButton.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
			set.Connect(this.sidekickCollectionView.AsNative().Id, ConstraintSet.Right, this.layout.Id, ConstraintSet.Right);
			set.Connect(this.sidekickCollectionView.AsNative().Id, ConstraintSet.Left, this.layout.Id, ConstraintSet.Left);
			// Sidekick items use their own fixed height constant.
			set.ConstrainHeight(this.sidekickCollectionView.AsNative().Id, SidekickCollectionItem.FixedHeight);

			// The mini quest section is inserted between sidekicks and coaching. The coaching
			// separator's anchor changes with it, so the chain never references views that were
			// not added.
			if (this.HasCompletedSelfAwareness) //Skills Quest 1 
			{
				// MiniQuests Badges 
				set.Connect(this.miniQuestSeparator.AsNative().Id, ConstraintSet.Top, this.sidekickCollectionView.AsNative().Id, ConstraintSet.Bottom, Constants.PaddingDoubled);
				set.Connect(this.miniQuestSeparator.AsNative().Id, ConstraintSet.Right, this.layout.Id, ConstraintSet.Right);
				set.Connect(this.miniQuestSeparator.AsNative().Id, ConstraintSet.Left, this.layout.Id, ConstraintSet.Left);
				set.ConstrainHeight(this.miniQuestSeparator.AsNative().Id, 1.dp());

				set.Connect(this.miniQuestTitleButton.AsNative().Id, ConstraintSet.Top, this.miniQuestSeparator.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
				set.Connect(this.miniQuestTitleButton.AsNative().Id, ConstraintSet.Right, this.layout.Id, ConstraintSet.Right, Constants.Padding2);
				set.Connect(this.miniQuestTitleButton.AsNative().Id, ConstraintSet.Left, this.layout.Id, ConstraintSet.Left, Constants.Padding2);
				set.ConstrainHeight(this.miniQuestTitleButton.AsNative().Id, ConstraintSet.WrapContent);

				set.Connect(this.miniQuestCollectionView.AsNative().Id, ConstraintSet.Top, this.miniQuestTitleButton.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
				set.Connect(this.miniQuestCollectionView.AsNative().Id, ConstraintSet.Right, this.layout.Id, ConstraintSet.Right);
				set.Connect(this.miniQuestCollectionView.AsNative().Id, ConstraintSet.Left, this.layout.Id, ConstraintSet.Left);
				// The mini quest row reuses the strengths item height.
				set.ConstrainHeight(this.miniQuestCollectionView.AsNative().Id, StrengthsCollectionItem.DefaultHeight);

				set.Connect(this.emptyMiniQuestLabel.AsNative().Id, ConstraintSet.Top, this.miniQuestCollectionView.AsNative().Id, ConstraintSet.Top);
				set.Connect(this.emptyMiniQuestLabel.AsNative().Id, ConstraintSet.Right, this.miniQuestCollectionView.AsNative().Id, ConstraintSet.Right, Constants.Padding2);
				set.Connect(this.emptyMiniQuestLabel.AsNative().Id, ConstraintSet.Left, this.miniQuestCollectionView.AsNative().Id, ConstraintSet.Left, Constants.Padding2);
				set.Connect(this.emptyMiniQuestLabel.AsNative().Id, ConstraintSet.Bottom, this.miniQuestCollectionView.AsNative().Id, ConstraintSet.Bottom);

				set.Connect(this.coachingSeparator.AsNative().Id, ConstraintSet.Top, this.miniQuestCollectionView.AsNative().Id, ConstraintSet.Bottom, Constants.PaddingDoubled);
			}
			else
			{
				// Without mini quests, coaching hangs directly from the sidekick row.
				set.Connect(this.coachingSeparator.AsNative().Id, ConstraintSet.Top, this.sidekickCollectionView.AsNative().Id, ConstraintSet.Bottom, Constants.PaddingDoubled);
			}

			set.Connect(this.coachingSeparator.AsNative().Id, ConstraintSet.Right, this.layout.Id, ConstraintSet.Right);
			set.Connect(this.coachingSeparator.AsNative().Id, ConstraintSet.Left, this.layout.Id, ConstraintSet.Left);
			set.ConstrainHeight(this.coachingSeparator.AsNative().Id, 1.dp());

			set.Connect(this.coachingButton.AsNative().Id, ConstraintSet.Top, this.coachingSeparator.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
			set.Connect(this.coachingButton.AsNative().Id, ConstraintSet.Right, this.layout.Id, ConstraintSet.Right, Constants.Padding2);
			set.Connect(this.coachingButton.AsNative().Id, ConstraintSet.Left, this.layout.Id, ConstraintSet.Left, Constants.Padding2);
			// Pinning the last item's bottom closes the chain to the layout's bottom edge.
			set.Connect(this.coachingButton.AsNative().Id, ConstraintSet.Bottom, this.layout.Id, ConstraintSet.Bottom, Constants.Padding2);
			set.ConstrainHeight(this.coachingButton.AsNative().Id, ConstraintSet.WrapContent);

			// Applies every connection above in one pass to the layout's children.
			set.ApplyTo(this.layout);

			// Nav bar
			this.NavigationItem.LeftBarButtonItem.CustomView.AsNative<XImageButton>(view =>
			{
				// Keeps the existing left padding and sets the other three sides to 20dp.
				view.SetPadding(view.PaddingLeft, 20.dp(), 20.dp(), 20.dp());
			});
		}

		/// <summary>
		/// Scrolls smoothly back to the top-left of the content.
		/// </summary>
		private void ScrollToTopNative()
		{
			this.scrollView.SmoothScrollTo(0, 0);
		}

		/// <summary>
		/// Loads the animation JSON named in config from the app assets and gives it to the Lottie
		/// view. Callers cannot await an async void method, so all errors are caught here; a
		/// missing or unreadable asset is only logged and the icon stays empty.
		/// </summary>
		private async void SetAnimation()
		{
			try
			{
				// The path is built as "Lottie/" + AnimationName + ".json" inside the assets
				// folder.
				using (StreamReader sr = new StreamReader(Android.App.Application.Context.Assets.Open("Lottie/" + config.AnimationName + ".json")))
				{
					string result = await sr.ReadToEndAsync();
					// The animation name is passed as the second argument along with the JSON
					// text.
					this.animationView.SetAnimationFromJson(result, config.AnimationName);
				}
			}
			catch (Exception ex)
			{
				this.Log.Debug("Failed to load Lottie animation '" + config.AnimationName + "'.", ex);
			}
		}

		public void PlayAnimation()
		{
			// When both frame strings are set, the extension converts them to a pair of progress
			// values, and playback is limited to that segment.
			if (config.StartFrame != null && config.EndFrame != null)
			{
				var progress = animationView.AnimationProgressForFrame(config.StartFrame, config.EndFrame);
				this.animationView.SetMinAndMaxProgress(progress.Item1, progress.Item2);
			}

			// The null-conditional call skips playback if the view was never created.
			this.animationView?.PlayAnimation();
		}

		/// <summary>
		/// Finds level number 1 of the first quest, then the user's quest-level entry whose ID
		/// string equals that level's ID. The result is true when that entry's Status is Complete.
		/// Each read recomputes it.
		/// </summary>
		private bool HasCompletedSelfAwareness
		{
			get
			{
				Level selfAwareness1 = AppData.Quests.First().Levels.FirstOrDefault(l => l.Number == 1);
				return App.UserData.QuestLevels.FirstOrDefault(ql => ql.ID.ToString() == selfAwareness1.ID).Status == Pelnetix.Models.Status.Complete;
			}
		}

		/// <summary>
		/// Only sets the navigation title; views are built later by the lifecycle overrides.
		/// </summary>
		public ProfileController()
		{
			this.NavigationItem.Title = Strings.ProfileControllerTitle;
		}

		/// <summary>
		/// Subscribes ReloadDetails so the profile refreshes when user details change. The cast
		/// means AuthManager must be the concrete AuthManager type.
		/// </summary>
		public override void OnViewLoadedShared()
		{
			base.OnViewLoadedShared();
			((AuthManager)this.AuthManager).UserDetailsUpdatedListeners.Add(this.ReloadDetails);
		}

		/// <summary>
		/// Removes the same method-group delegate added on load. Delegates compare equal by target
		/// and method, so the removal matches.
		/// </summary>
		public override void OnViewUnloadedShared()
		{
			base.OnViewUnloadedShared();
			((AuthManager)this.AuthManager).UserDetailsUpdatedListeners.Remove(this.ReloadDetails);
		}

		/// <summary>
		/// Creates and styles every shared view and wires its taps, then sets up and starts the
		/// icon animation. Data-dependent text comes from ReloadDetails, except points and status,
		/// which are set here.
		/// </summary>
		private void CreateViewsShared()
		{
			this.View.BackgroundColour = BrandColour.Blank;
			// The transparent gear button on the right opens the settings alert.
			var settingsButton = this.CreateView<IImageButton>(view =>
			{
				view.BackgroundColour = Colour.Transparent;
				view.Image = Image.FromBundle("gear");
				view.Actioned += OpenSettings;
			});
			this.NavigationItem.RightBarButtonItem = new XBarButtonItem
			{
				CustomView = settingsButton
			};

			// The white 25-size close icon on the left dismisses this controller.
			var close = this.CreateView<IImageButton>(view =>
			{
				view.BackgroundColour = Colour.Transparent;
				view.Image = Icon.Image("close",
					size: 25,
					colour: Colour.White);
				view.Actioned += (s, e) => this.DismissController();
			});
			this.NavigationItem.LeftBarButtonItem = new XBarButtonItem
			{
				CustomView = close
			};

			// MaximumLines 0 lets the greeting wrap to any number of lines; its text comes from
			// ReloadDetails.
			this.helloLabel = this.CreateView<ILabel>(view =>
			{
				view.Font = BrandFont.MuliExtraBold(36f);
				view.MaximumLines = 0;
				view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Center;
				view.TextColour = BrandColour.FieldTextDark;
			});

			// Creation conditions here must match AddSubviewsNative; otherwise it would add views
			// that are still null.
			if (App.UserData.Partner.Enabled is true)
			{
				if (DateTime.Today < App.UserData.Partner.Expires)
				{
					this.partnerLabel = this.CreateView<ILabel>(view =>
					{
						view.Font = BrandFont.MuliExtraBold(18f);
						view.MaximumLines = 0;
						view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Center;
						view.TextColour = BrandColour.FieldTextDark;
						// The label text includes the partner's Title.
						view.Text = $"You're a {App.UserData.Partner.Title} program participant";
					});
				}

				if (!string.IsNullOrEmpty(App.UserData.Partner.ScheduleRtf))
				{
					goToScheduleButton = this.CreateView<BigButton>(view =>
					{
						view.Text = "SCHEDULE";
						view.Style = ButtonStyle.TransparentDarkBorder;
						view.Actioned += this.GoToScheduleTapped;
					});
				}

				if (!string.IsNullOrEmpty(App.UserData.Partner.LeaderboardUrl))
				{
					goToLeaderboardButton = this.CreateView<BigButton>(view =>
					{
						view.Text = "LEADERBOARD";
						view.Style = ButtonStyle.TransparentDarkBorder;
						view.Actioned += this.GoToLeaderboardTapped;
					});
				}
			}

			// Points
			this.pointsTitleButton = this.CreateView<TitleButton>(view =>
			{
				view.TextColour = BrandColour.Stone1;
				view.HighlightedTextColour = BrandColour.Stone1;
				// The current icon is replaced by a Stone2-tinted copy, and the same image is used
				// for the highlighted state.
				view.Icon = view.HighlightedIcon = view.Icon.TintedImage(BrandColour.Stone2);
				view.Text = "Points";
				view.Actioned += (a, b) =>
				{
					Mixpanel.Instance.Track("Profile Section Tapped", new { Platform = App.Instance.OperatingSystemName, DistinctId = Mixpanel.Instance.DistinctId, Section = "Points" });
					var pointBalanceController = new PointsBalanceController();
					this.NavigationController.PushController(pointBalanceController);
				};
			});

			this.pointsView = this.CreateView<UserPointsView>(view =>
			{
				// The points values are read once from App.UserData here.
				view.MonthlyPoints = App.UserData.Leaderboard.Points.ToString();
				view.TotalPoints = App.UserData.Points.ToString();
				view.UpperTitles = App.UserData.Leaderboard.Message;
				view.TellMeMore += () =>
				{
					// Opens the page with Id "91" from AppData.Pages, presented modally. If no
					// such page exists, the tap does nothing.
					var dictionary = AppData.Pages.FirstOrDefault(p => p.Id == "91");
					if (dictionary is not null)
					{
						NavigationController navigationController = new NavigationController(new PageDetailController(dictionary, true));
						NavigationController.PresentController(navigationController);
					}
				};

				// A leaderboard position of 1 shows "YOU!!"; any other position shows the leader's
				// value as text.
				var isLeader = App.UserData.Leaderboard.Pos == 1;
				view.LowerTitle = isLeader ? "YOU!!" : App.UserData.Leaderboard.Leader.ToString();

				// The percentile and the leader flag choose the animation; the callback passed
				// after it does nothing.
				var animation = App.UserData.Leaderboard.Percentile.AnimationNameForPercentile(isLeader);
				view.PlayAnimation(animation, true, () => { });

				// Fireworks play only while the setting is false. Setting it true stops later
				// builds of this screen from replaying them.
				if (Settings.DidPlayInitialSound is false)
				{
					view.PlayFireworks();
					Settings.DidPlayInitialSound = true;
				}
			});

			// Status
			this.statusSeparator = this.CreateView<IContainerView>(view =>
			{
				view.BackgroundColour = BrandColour.GreyBorder;
			});
			this.statusTitleButton = this.CreateView<TitleButton>(view =>
			{
				view.TextColour = BrandColour.Stone1;
				view.HighlightedTextColour = BrandColour.Stone1;
				view.Icon = view.HighlightedIcon = view.Icon.TintedImage(BrandColour.Stone2);
				view.Text = "Skills Quest chapter";
				view.Actioned += (a, b) =>
				{
					Mixpanel.Instance.Track("Profile Section Tapped", new { Platform = App.Instance.OperatingSystemName, DistinctId = Mixpanel.Instance.DistinctId, Section = "Status" });
					var statusController = new StatusController();
					this.NavigationController.PushController(statusController);
				};
			});
			this.statusInfoView = this.CreateView<StatusInfoView>(view =>
			{
				// The status is set once here and not refreshed by ReloadDetails.
				view.Status = App.UserData.Status;
			});

			// Achievements
			this.achievementsSeparator = this.CreateView<IContainerView>(view =>
			{
				view.BackgroundColour = BrandColour.GreyBorder;
			});
			this.achievementsTitleButton = this.CreateView<TitleButton>(view =>
			{
				view.TextColour = BrandColour.Stone1;
				view.HighlightedTextColour = BrandColour.Stone1;
				view.Icon = view.HighlightedIcon = view.Icon.TintedImage(BrandColour.Stone2);
				view.Text = "Achievements";
				view.Actioned += (a, b) =>
				{
					// With no achievements the tap is ignored; ReloadDetails hides the chevron in
					// the same case.
					if (App.UserData.Achievements.Count() > 0)
					{
						Mixpanel.Instance.Track("Profile Section Tapped", new { Platform = App.Instance.OperatingSystemName, DistinctId = Mixpanel.Instance.DistinctId, Section = "Achievements" });
						// A null position opens the achievements list without a selected item,
						// unlike the row taps, which pass a position.
						var achievementsController = new AchievementsController(null);
						this.NavigationController.PushController(achievementsController);
					}
				};
			});
			// Horizontal GridLayout built with a count of 1, using 12 spacing between items and
			// lines.
			this.achievementsCollectionLayout = new GridLayout(base.Activity, 1)
			{
				InteritemSpacing = 12f,
				LineSpacing = 12f,
				Direction = WelbeBex.Xplat.UI.Direction.Horizontal,
			};

			this.achievementsCollectionView = this.CreateView<XCollectionView>(cv =>
			{
				cv.BackgroundColour = Colour.Transparent;
				cv.Layout = this.achievementsCollectionLayout;
			});

			this.emptyAchievementsLabel = this.CreateView<ILabel>(view =>
			{
				view.Font = BrandFont.MuliRegular(20f);
				view.MaximumLines = 0;
				view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone2;
				view.Text = "When you earn quest completion certificates, they will display here";
				// Starts hidden; ReloadDetails shows it when there are no achievements.
				view.IsHidden = true;
			});

			// Sidekicks
			this.sidekickSeparator = this.CreateView<IContainerView>(view =>
			{
				view.BackgroundColour = BrandColour.GreyBorder;
			});
			this.sidekickTitleButton = this.CreateView<TitleButton>(view =>
			{
				view.TextColour = BrandColour.Stone1;
				view.HighlightedTextColour = BrandColour.Stone1;
				view.Icon = view.HighlightedIcon = view.Icon.TintedImage(BrandColour.Stone2);
				view.Text = "My Sidekicks";
				view.Actioned += (a, b) =>
				{
					// With no sidekicks at all the tap is ignored, even if some would be filtered
					// out in ReloadDetails.
					if (App.UserData.Sidekicks.Count() > 0)
					{
						Mixpanel.Instance.Track("Profile Section Tapped", new { Platform = App.Instance.OperatingSystemName, DistinctId = Mixpanel.Instance.DistinctId, Section = "Sidekicks" });
						var sidekickController = new SideKicksController(null);
						this.NavigationController.PushController(sidekickController);
					}
				};
			});

			this.emptySidekickLabel = this.CreateView<ILabel>(view =>
			{
				view.Font = BrandFont.MuliRegular(20f);
				view.MaximumLines = 0;
				view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone2;
				view.Text = "As you complete each of the 6x Skills Quests you will reveal a ‘sidekick’";
				// The initial state counts all sidekicks; ReloadDetails later uses only those
				// whose quest has a completed level.
				view.IsHidden = App.UserData.Sidekicks.Count() > 0;
			});

			this.sidekickCollectionLayout = new GridLayout(base.Activity, 1)
			{
				InteritemSpacing = 16f,
				LineSpacing = 16f,
				Direction = WelbeBex.Xplat.UI.Direction.Horizontal,
			};

			this.sidekickCollectionView = this.CreateView<XCollectionView>(cv =>
			{
				cv.BackgroundColour = Colour.Transparent;
				cv.Layout = this.sidekickCollectionLayout;
			});

			// MiniQuests Badges

			this.miniQuestSeparator = this.CreateView<IContainerView>(view =>
			{
				view.BackgroundColour = BrandColour.GreyBorder;
			});

			this.miniQuestTitleButton = this.CreateView<TitleButton>(view =>
			{
				view.TextColour = BrandColour.Stone1;
				view.HighlightedTextColour = BrandColour.Stone1;
				view.Icon = view.HighlightedIcon = view.Icon.TintedImage(BrandColour.Stone2);
				view.Text = "Mini Quest badges";
				view.Actioned += (a, b) =>
				{
					// Navigation requires at least one badge.
					if (App.UserData.Badges.Count() > 0)
					{
						Mixpanel.Instance.Track("Profile Section Tapped", new { Platform = App.Instance.OperatingSystemName, DistinctId = Mixpanel.Instance.DistinctId, Section = "Mini Quest badges" });
						var badgesController = new BadgesController(null);
						this.NavigationController.PushController(badgesController);
					}
				};
			});

			// ReloadDetails later resets this label's visibility from whether any badges exist.
			this.emptyMiniQuestLabel = this.CreateView<ILabel>(view =>
			{
				view.Font = BrandFont.MuliRegular(20f);
				view.MaximumLines = 0;
				view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone2;
				view.Text = "As you complete Mini Quests, the badges you collect will display here";
				view.IsHidden = App.UserData.Sidekicks.Count() > 0;
			});

			this.miniQuestCollectionLayout = new GridLayout(base.Activity, 1)
			{
				InteritemSpacing = 16f,
				LineSpacing = 16f,
				Direction = WelbeBex.Xplat.UI.Direction.Horizontal
			};

			this.miniQuestCollectionView = this.CreateView<XCollectionView>(cv =>
			{
				cv.BackgroundColour = Colour.Transparent;
				cv.Layout = this.miniQuestCollectionLayout;
			});

			// Superpowers
			this.superpowersSeparator = this.CreateView<IContainerView>(view =>
			{
				view.BackgroundColour = BrandColour.GreyBorder;
			});
			this.superPowersTitleButton = this.CreateView<TitleButton>(view =>
			{
				view.TextColour = BrandColour.Stone1;
				view.HighlightedTextColour = BrandColour.Stone1;
				view.Icon = view.HighlightedIcon = view.Icon.TintedImage(BrandColour.Stone2);
				view.Text = "Superpowers";
				view.Actioned += (a, b) =>
				{
					// Navigation requires at least one strength.
					if (App.UserData.Strengths.Count() > 0)
					{
						Mixpanel.Instance.Track("Profile Section Tapped", new { Platform = App.Instance.OperatingSystemName, DistinctId = Mixpanel.Instance.DistinctId, Section = "Superpowers" });
						var superPowersController = new StrengthsController(null);
						this.NavigationController.PushController(superPowersController);
					}
				};
			});

			this.emptySuperpowerLabel = this.CreateView<ILabel>(view =>
			{
				view.Font = BrandFont.MuliRegular(20f);
				view.MaximumLines = 0;
				view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone2;
				view.Text = "Keep going with Self Awareness: Level 1 to discover your superpowers";
				// Hidden when any strength exists; ReloadDetails repeats the same test.
				view.IsHidden = App.UserData.Strengths.Count() > 0;
			});

			this.superpowersCollectionLayout = new GridLayout(base.Activity, 1)
			{
				InteritemSpacing = 12f,
				LineSpacing = 12f,
				Direction = WelbeBex.Xplat.UI.Direction.Horizontal,
			};

			this.superpowersCollectionView = this.CreateView<XCollectionView>(cv =>
			{
				cv.BackgroundColour = Colour.Transparent;
				cv.Layout = this.superpowersCollectionLayout;
			});

			// Coaching
			this.coachingSeparator = this.CreateView<IContainerView>(view =>
			{
				view.BackgroundColour = BrandColour.GreyBorder;
			});
			this.coachingButton = this.CreateView<TitleButton>(view =>
			{
				view.TextColour = BrandColour.Stone1;
				view.HighlightedTextColour = BrandColour.Stone1;
				view.Icon = view.HighlightedIcon = view.Icon.TintedImage(BrandColour.Stone2);
				view.Text = "Book coaching";
				view.Actioned += (a, b) =>
				{
					Mixpanel.Instance.Track("Profile Section Tapped", new { Platform = App.Instance.OperatingSystemName, DistinctId = Mixpanel.Instance.DistinctId, Section = "Book coaching" });
					// The coaching entry pushes RedeemController.
					var sidekickController = new RedeemController();
					this.NavigationController.PushController(sidekickController);
				};
			});

			// Must be assigned before SetAnimation and PlayAnimation below, because both read it.
			this.config = new Config
			{
				AnimationName = "animation_hodieicon_hodiewave",
				StartFrame = "00:00:00:00",
				EndFrame = "00:00:02:49"
			};

			// SetAnimation is not awaited, so creation continues while the JSON loads. Playback is
			// scheduled 0.3 later through Async.DoAfter.
			this.SetAnimation();
			Async.DoAfter(0.3, () =>
			{
				this.PlayAnimation();
			});
		}

		/// <summary>
		/// Runs after the views exist. Each collection view gets a binder-backed adapter with empty
		/// data, then ReloadDetails fills them all.
		/// </summary>
		public override void OnAfterViewLoadedShared()
		{
			base.OnAfterViewLoadedShared();

			achievementsBinder = new AchievementsBinder(new List<Achievement>());
			achievementsBinder.RowActioned += (s, e) =>
			{
				// The event args are cast to CollectionViewItemEventArgs to read the tapped
				// Position, which opens the list at that item.
				var achievementsController = new AchievementsController((e as CollectionViewItemEventArgs).Position);
				this.NavigationController.PushController(achievementsController);
			};
			this.achievementsCollectionView.Adapter = new XCollectionViewAdapter(this.achievementsBinder);

			// The sidekick binder also receives every quest from AppData.
			sidekickBinder = new SidekickBinder(new List<Sidekick>(), AppData.Quests.ToList());
			sidekickBinder.RowActioned += (sender, e) =>
			{
				// This handler reads e.Position without a cast.
				var sidekickController = new SideKicksController(e.Position);
				this.NavigationController.PushController(sidekickController);
			};
			this.sidekickCollectionView.Adapter = new XCollectionViewAdapter(this.sidekickBinder);

			// The mini quest binder is built even when the section is not in the layout. It gets
			// all quests from every mini quest category flattened into one list, the user's
			// badges, and true.
			this.miniQuestBinder = new BadgesBinder(AppData.MiniQuestCategories.SelectMany(m => m.Quests).ToList(), App.UserData.Badges.ToList(), true);
			this.miniQuestBinder.RowActioned += (s, e) =>
			{
				var badgesController = new BadgesController((e as CollectionViewItemEventArgs).Position);
				this.NavigationController.PushController(badgesController);
			};
			this.miniQuestCollectionView.Adapter = new XCollectionViewAdapter(this.miniQuestBinder);

			// Starts empty; ReloadDetails supplies up to five strengths.
			this.superpowersBinder = new SuperpowersBinder(new List<Strength>());
			this.superpowersBinder.RowActioned += (sender, e) =>
			{
				var strengthController = new StrengthsController((e as CollectionViewItemEventArgs).Position);
				this.NavigationController.PushController(strengthController);
			};
			this.superpowersCollectionView.Adapter = new XCollectionViewAdapter(this.superpowersBinder);

			// First fill of the greeting and the four rows.
			this.ReloadDetails();
		}

		/// <summary>
		/// Logs a screen view and a Mixpanel event on every appearance, not only the first.
		/// </summary>
		public override void OnViewAppearedShared(bool animated) 
		{ 
			base.OnViewAppearedShared(animated); 

			AnalyticsHelper.LogScreenView("Profile");
			Mixpanel.Instance.Track("Profile Screen Viewed", new { Platform = App.Instance.OperatingSystemName, DistinctId = Mixpanel.Instance.DistinctId });
		}

		/// <summary>
		/// Refreshes the greeting, sidekicks, mini quest badges, superpowers and achievements from
		/// App.UserData. It is safe to call repeatedly, since each binder's data is replaced before
		/// its reload.
		/// </summary>
		private void ReloadDetails()
		{
			// The greeting is built as "Hello " + username + "!".
			this.helloLabel.Text = "Hello " + App.UserData.User.Username + "!";

			// A quest counts as available when the user has completed at least one of its levels.
			// For example, a quest with levels A and B where A is Complete is included. The query
			// is lazy and is evaluated again each time it is enumerated.
			var avaliableQuests = AppData.Quests.Where(q =>
			{
				var levelList = q.Levels.Where(l =>
				{
					return App.UserData.QuestLevels.FirstOrDefault(qs => qs.ID.ToString() == l.ID).Status == Pelnetix.Models.Status.Complete;
				});

				if (levelList is null)
				{
					return false;
				}
				else
				{
					return levelList.Count() > 0;
				}
			});

			// Sidekicks
			var sidekicks = App.UserData.Sidekicks.Where((Sidekick s) =>
			{
				return avaliableQuests.Any(q => q.ID == s.QuestID);
			});

			// Each ToList on this query runs the filter again, here and in the two checks below.
			this.sidekickBinder.Sidekicks = sidekicks.ToList();
			this.sidekickCollectionView.Reload();

			// The empty label and the chevron follow the filtered count, not the raw sidekick
			// list.
			this.emptySidekickLabel.IsHidden = sidekicks.ToList().Count > 0;
			this.sidekickTitleButton.ShowChevron(sidekicks.ToList().Count > 0);

			// MiniQuests Badges

			var hasAnyBadges = App.UserData.Badges.Any();

			// The binder the collection view shows takes the current badges before the Reload below.
			this.miniQuestBinder.userBadges = App.UserData.Badges.ToList();
			// Reloading after the binder update makes the row show the current badges.
			this.miniQuestCollectionView.Reload();

			// Unlike the other rows, the mini quest collection view itself is hidden when there
			// are no badges.
			this.miniQuestCollectionView.IsHidden = !hasAnyBadges;
			this.emptyMiniQuestLabel.IsHidden = hasAnyBadges;
			this.miniQuestTitleButton.ShowChevron(hasAnyBadges);

			// Superpowers
			this.superpowersBinder.strengths = App.UserData.Strengths.Take(5).ToList();
			// The row shows at most five strengths, while the empty label and chevron below test
			// the full list. With seven strengths, five are shown and the chevron is on.
			this.superpowersCollectionView.Reload();

			this.emptySuperpowerLabel.IsHidden = App.UserData.Strengths.Count() > 0;
			this.superPowersTitleButton.ShowChevron(App.UserData.Strengths.Count() > 0);

			// Achievements
			this.achievementsBinder.achievements = App.UserData.Achievements.ToList();
			// The binder got the full achievements list just before this reload.
			this.achievementsCollectionView.Reload();

			// The label and chevron switch on the same non-empty test that gates the title tap.
			this.emptyAchievementsLabel.IsHidden = App.UserData.Achievements.Count() > 0;
			this.achievementsTitleButton.ShowChevron(App.UserData.Achievements.Count() > 0);
		}

		/// <summary>
		/// Shows a cancellable settings alert with About Me, Account settings and a destructive Log
		/// out action.
		/// </summary>
		private void OpenSettings(object sender, EventArgs e)
		{
			var alert = new Alert
			{
				Title = "Settings",
				SecondaryButtons = new[]
				{
					new Alert.Button
					{
						Type = Alert.ButtonType.Default,
						Label = "About Me",
						Handler = () =>
						{
							// The About Me and Account settings handlers track the tapped section,
							// then push their controller on this navigation stack.
							Mixpanel.Instance.Track("Profile Section Tapped", new { Platform = App.Instance.OperatingSystemName, DistinctId = Mixpanel.Instance.DistinctId, Section = "About me" });
							var aboutMeController = new AboutMeController();
							this.NavigationController.PushController(aboutMeController);
						}
					},
					new Alert.Button
					{
						Type = Alert.ButtonType.Default,
						Label = "Account settings",
						Handler = () =>
						{
							Mixpanel.Instance.Track("Profile Section Tapped", new { Platform = App.Instance.OperatingSystemName, DistinctId = Mixpanel.Instance.DistinctId, Section = "Account settings" });
							var accountSettingsController = new AccountSettingsController();
							this.NavigationController.PushController(accountSettingsController);
						}
					},
					new Alert.Button
					{
						Type = Alert.ButtonType.Destructive,
						Label = "Log out",
						Handler = () =>
						{
							// Log out signs out, clears the self awareness flag and dismisses this
							// screen. It then unloads and disposes every child controller of the
							// tab bar controller, running the shared unload before the native one.
							this.AuthManager.SignOut();
							Settings.StartedSelfAwareness = false;
							this.DismissController();
							var controllers = (PresentingController.TabBarController as XViewController).GetChildControllers();
							controllers?.ToList().ForEach(c =>
							{
								c.OnViewUnloadedShared();
								c.OnViewUnloadedNative();
								c.DisposeUsingReflection();
								c = null;
							});

							// The count is read after the loop, then the returned collection is
							// cleared.
							this.Log.Warning($"{GetType().Name} unloaded {controllers?.Count()} child controllers");
							controllers?.Clear();
						}
					}
				},
				Cancellable = true
			};

			// Not awaited; the alert's buttons carry out all further work.
			alert.OpenAsync(this);
		}

		/// <summary>
		/// Presents the schedule in its own navigation controller. When the schedule asks to go to
		/// a quest, this profile is dismissed first, and the tab switches only after dismissal.
		/// </summary>
		private void GoToScheduleTapped(object sender, EventArgs e)
		{
			var scheduleController = new ScheduleController();

			scheduleController.GoToQuestActioned += (_, isMiniQuest) =>
			{
				this.DismissController(animated: true, action: () =>
				{
					// Tab index 2 is chosen for mini quests and 1 otherwise.
					FlowManager.Shared.SwitchToTabBarChildController(isMiniQuest ? 2 : 1);
				});
			};

			NavigationController navigationController = new NavigationController(scheduleController);

			PresentController(navigationController);
		}

		private void GoToLeaderboardTapped(object sender, EventArgs e)
		{
			// The leaderboard button only exists when LeaderboardUrl is non-empty, so the URL
			// passed here has content.
			this.OpenWebViewController("Leaderboard", App.UserData.Partner.LeaderboardUrl);
		}

		/// <summary>
		/// Names the Lottie asset and an optional start and end frame as strings. PlayAnimation
		/// limits playback to that range only when both frames are set.
		/// </summary>
		public class Config
		{
			public string AnimationName { get; set; }
			public string StartFrame { get; set; }
			public string EndFrame { get; set; }
		}
	}
}
