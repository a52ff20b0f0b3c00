/*
 * Builds a scrolling dashboard with a leaderboard status card, up to five strengths shown as
 * "superpowers", skill quests grouped into in-progress and ready-to-start, and completed mini
 * quests. Shared lifecycle code creates the cross-platform views and registers FlowManager
 * listeners. Native code adds the views to one ConstraintLayout, chains them vertically, and
 * toggles empty-state label/button pairs by changing visibility and re-anchoring constraints.
 * After load, binders are built from App.UserData and AppData. ReloadUI then rebuilds every list,
 * and it runs again whenever FlowManager reports a step state change or a logged action. Row taps
 * resolve a step or level and raise it through FlowManager, and this controller's own
 * StepSelected/LevelSelected handlers present the quest flow or a purchase screen only while tab 0
 * is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Content;
using Microsoft.Extensions.Logging;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Widget;
using Pelnetix.Models;
using Pelnetix.Views;
using Pelnetix.Controllers;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using static WelbeBex.Xplat.Async;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Controllers
{
	/// <summary>
	/// Holds the quest lists in fields so the row-tap handlers can index them by the same rows the
	/// binders display. Those lists are rebuilt by ReloadUI.
	/// </summary>
	public class RegularDashboardController : ViewController
	{
		/// <summary>
		/// Skill quests that have at least one level whose matching user level is InProgress.
		/// Section 0 rows of the skills list index into this list.
		/// </summary>
		List<Quest> inProgressQuests = new List<Quest>();
		/// <summary>
		/// Skill quests with a completed level, no level in progress, and some level NotStarted or
		/// Locked. Section 1 rows of the skills list index into this list.
		/// </summary>
		List<Quest> toStartQuests = new List<Quest>();
		/// <summary>
		/// Pairs of mini quest category and completed mini quest. The same list instance is given
		/// to MiniQuestBinder and is cleared and refilled in place, so its row order is the tap
		/// handler's row order.
		/// </summary>
		List<(MiniQuestCategory, Quest)> categoryQuests = new List<(MiniQuestCategory, Quest)>();

		public RegularDashboardController()
		{
		}
	
		#region Native

		/// <summary>
		/// Root layout for every section, placed inside scrollView. It gets a generated Id because
		/// ConstraintSet connections refer to the parent by id.
		/// </summary>
		ConstraintLayout layout;
		NestedScrollView scrollView;

		/// <summary>
		/// Pinned to the top and both sides of the layout, then set Gone once the constraints are
		/// applied. No other view is anchored to it.
		/// </summary>
		FrameLayout centeringView;
	
		public override void OnViewLoadedNative()
		{
			base.OnViewLoadedNative();

			// Subviews must be children of layout before the constraints are built, because
			// ConstraintSet.ApplyTo only positions children of the layout it is applied to.
			// AddSubviewsNative also relies on CreateViewsShared having already created the shared
			// views.
			AddSubviewsNative();
			ConfigureConstraintsNative();

		}

		void AddSubviewsNative()
		{
			layout = new ConstraintLayout(Activity);
			layout.Id = global::Android.Views.View.GenerateViewId();
			scrollView = new NestedScrollView(Activity);
			scrollView.Id = global::Android.Views.View.GenerateViewId();
			scrollView.SetBackgroundColor(BrandColour.Blank);

			centeringView = new FrameLayout(Activity);

			// Adds every shared view's native counterpart as a child of layout. Each one has to be
			// added here for its constraints to take effect.
			layout.AddViews(
				centeringView,
				leaderboardStatusView.AsNative(),
				superPowersTitleButton.AsNative(),
				superpowersCollectionView.AsNative(),
				emptySuperpowerLabel.AsNative(),
				skillsQuestSeparator.AsNative(),
				skillsQuestTitleButton.AsNative(),
				nextQuestDescription.AsNative(),
				nextQuestButton.AsNative(),
				skillsQuestCollectionView.AsNative(),
				miniQuestSeparator.AsNative(),
				miniQuestTitleButton.AsNative(),
				miniQuestCollectionView.AsNative(),
				nextMiniQuestDescription.AsNative(),
				nextMiniQuestButton.AsNative());

			// The layout goes inside the scroll view, and the scroll view fills the controller's
			// root view, so a tall dashboard scrolls vertically.
			scrollView.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			View.AddView(scrollView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

			superpowersCollectionLayout.SectionInset = new EdgeInsets(16, 0, 16, 0);
			
			// Turns off child, padding and outline clipping on the superpower and mini quest
			// collections and on the layout. Item content can then draw past the collection views'
			// bounds instead of being cut off.
			superpowersCollectionView.AsNative<XCollectionView>().SetClipChildren(false);
			layout.SetClipChildren(false);
			superpowersCollectionView.AsNative<XCollectionView>().SetClipChildren(false);
			superpowersCollectionView.AsNative<XCollectionView>().SetClipToPadding(false);
			superpowersCollectionView.AsNative<XCollectionView>().ClipToOutline = false;
			
			miniQuestCollectionView.AsNative<XCollectionView>().SetClipChildren(false);
			miniQuestCollectionView.AsNative<XCollectionView>().SetClipToPadding(false);
			miniQuestCollectionView.AsNative<XCollectionView>().ClipToOutline = false;

		}

		void ConfigureConstraintsNative()
		{
			// Builds one vertical chain: leaderboard card, superpowers title, strengths grid,
			// skills separator, skills title, skills list, mini separator, mini title, mini list.
			// Empty-state labels and buttons hang off the same title anchors as the lists they
			// replace.
			var constraints = new ConstraintSet();
			constraints.Connect(centeringView.Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
			constraints.Connect(centeringView.Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
			constraints.Connect(centeringView.Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top);
			
			// The leaderboard card is the top of the chain, inset by Padding2 from the top and
			// both sides, with a wrap-content height.
			constraints.Connect(leaderboardStatusView.AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top, Constants.Padding2);

			constraints.Connect(leaderboardStatusView.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.Connect(leaderboardStatusView.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);

			constraints.ConstrainHeight(leaderboardStatusView.AsNative().Id, ConstraintSet.WrapContent);

			constraints.Connect(superPowersTitleButton.AsNative().Id, (int)ConstraintSet.Top, leaderboardStatusView.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);

			constraints.Connect(superPowersTitleButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(superPowersTitleButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight(superPowersTitleButton.AsNative().Id, ConstraintSet.WrapContent);

			constraints.Connect(superpowersCollectionView.AsNative().Id, (int)ConstraintSet.Top, superPowersTitleButton.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			constraints.Connect(superpowersCollectionView.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
			constraints.Connect(superpowersCollectionView.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
			// The strengths grid scrolls horizontally, so its height is fixed to a single item's
			// default height rather than wrapping its content.
			constraints.ConstrainHeight(superpowersCollectionView.AsNative().Id, StrengthsCollectionItem.DefaultHeight);

			// The empty label is tied to all four edges of the strengths grid, so it takes up the
			// same space and shows in its place when the user has no strengths.
			constraints.Connect(emptySuperpowerLabel.AsNative().Id, (int)ConstraintSet.Bottom, superpowersCollectionView.AsNative().Id, (int)ConstraintSet.Bottom);
			constraints.Connect(emptySuperpowerLabel.AsNative().Id, (int)ConstraintSet.Right, superpowersCollectionView.AsNative().Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(emptySuperpowerLabel.AsNative().Id, (int)ConstraintSet.Left, superpowersCollectionView.AsNative().Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.Connect(emptySuperpowerLabel.AsNative().Id, (int)ConstraintSet.Top, superpowersCollectionView.AsNative().Id, (int)ConstraintSet.Top);
			
			// Separators are 1-unit-high full-width lines with PaddingDoubled above them.
			constraints.Connect(skillsQuestSeparator.AsNative().Id, (int)ConstraintSet.Top, superpowersCollectionView.AsNative().Id, (int)ConstraintSet.Bottom, Constants.PaddingDoubled);
			constraints.Connect(skillsQuestSeparator.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
			constraints.Connect(skillsQuestSeparator.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
			constraints.ConstrainHeight(skillsQuestSeparator.AsNative().Id, 1.dp());
			
			constraints.Connect(skillsQuestTitleButton.AsNative().Id, (int)ConstraintSet.Top, skillsQuestSeparator.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			constraints.Connect(skillsQuestTitleButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(skillsQuestTitleButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight(skillsQuestTitleButton.AsNative().Id, ConstraintSet.WrapContent);

			constraints.Connect(skillsQuestCollectionView.AsNative().Id, (int)ConstraintSet.Top, skillsQuestTitleButton.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			constraints.Connect(skillsQuestCollectionView.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
			constraints.Connect(skillsQuestCollectionView.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
			constraints.ConstrainHeight(skillsQuestCollectionView.AsNative().Id, ConstraintSet.WrapContent);

			// The description shares its top anchor with skillsQuestCollectionView.
			// ShowSkillQuestEmptyViewNative makes only one of the two visible at a time.
			constraints.Connect(nextQuestDescription.AsNative().Id, (int)ConstraintSet.Top, skillsQuestTitleButton.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			constraints.Connect(nextQuestDescription.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(nextQuestDescription.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight(nextQuestDescription.AsNative().Id, ConstraintSet.WrapContent);

			constraints.Connect(nextQuestButton.AsNative().Id, (int)ConstraintSet.Top, nextQuestDescription.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
			constraints.Connect(nextQuestButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(nextQuestButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight(nextQuestButton.AsNative().Id, 58.dp());
			
			// This is the initial anchor for the mini separator. ShowSkillQuestEmptyViewNative
			// clears it and reconnects it to either the skills list or nextQuestButton.
			constraints.Connect(miniQuestSeparator.AsNative().Id, (int)ConstraintSet.Top, skillsQuestCollectionView.AsNative().Id, (int)ConstraintSet.Bottom, Constants.PaddingDoubled);
			constraints.Connect(miniQuestSeparator.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
			constraints.Connect(miniQuestSeparator.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
			constraints.ConstrainHeight(miniQuestSeparator.AsNative().Id, 1.dp());
			
			constraints.Connect(miniQuestTitleButton.AsNative().Id, (int)ConstraintSet.Top, miniQuestSeparator.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			constraints.Connect(miniQuestTitleButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(miniQuestTitleButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight(miniQuestTitleButton.AsNative().Id, ConstraintSet.WrapContent);

			constraints.Connect(miniQuestCollectionView.AsNative().Id, (int)ConstraintSet.Top, miniQuestTitleButton.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			constraints.Connect(miniQuestCollectionView.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
			constraints.Connect(miniQuestCollectionView.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
			// Only the mini quest list is pinned to the layout's bottom, which sets where the
			// scroll content ends. ShowMiniQuestEmptyViewNative adds the same kind of pin to
			// nextMiniQuestButton when the empty state shows.
			constraints.Connect(miniQuestCollectionView.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom, Constants.PaddingDoubled);
			constraints.ConstrainHeight(miniQuestCollectionView.AsNative().Id, ConstraintSet.WrapContent);
			
			// Like the skills empty state, the mini description hangs off the mini title, in the
			// same slot as the mini list.
			constraints.Connect(nextMiniQuestDescription.AsNative().Id, (int)ConstraintSet.Top, miniQuestTitleButton.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			constraints.Connect(nextMiniQuestDescription.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(nextMiniQuestDescription.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight(nextMiniQuestDescription.AsNative().Id, ConstraintSet.WrapContent);

			constraints.Connect(nextMiniQuestButton.AsNative().Id, (int)ConstraintSet.Top, nextMiniQuestDescription.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
			constraints.Connect(nextMiniQuestButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(nextMiniQuestButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight(nextMiniQuestButton.AsNative().Id, 58.dp());

			constraints.ApplyTo(layout);
			
			// Hidden after the constraints are applied, so it takes up no space in the chain.
			centeringView.Visibility = ViewStates.Gone;
		}
		
		/// <summary>
		/// Shows the whole mini quest section only once NeedsToCompleteSelfAwareness is false.
		/// Otherwise all five of its views are Gone.
		/// </summary>
		void ReloadUINative()
		{
			var shouldShow = !NeedsToCompleteSelfAwareness;
			
			miniQuestSeparator.AsNative().Visibility = shouldShow ? ViewStates.Visible : ViewStates.Gone;
			miniQuestTitleButton.AsNative().Visibility = shouldShow ? ViewStates.Visible : ViewStates.Gone;
			miniQuestCollectionView.AsNative().Visibility = shouldShow ? ViewStates.Visible : ViewStates.Gone;
			nextMiniQuestDescription.AsNative().Visibility = shouldShow ? ViewStates.Visible : ViewStates.Gone;
			nextMiniQuestButton.AsNative().Visibility = shouldShow ? ViewStates.Visible : ViewStates.Gone;
		}
		
		/// <summary>
		/// When show is true, displays the "no quests" description and button and hides the skills
		/// list, and the reverse when false. It clones the current constraints so that only the
		/// mini separator's top anchor changes. The old anchor is cleared first, so two top
		/// connections never coexist. Example: with no in-progress and no to-start quests, show is
		/// true and the separator sits PaddingDoubled below nextQuestButton.
		/// </summary>
		void ShowSkillQuestEmptyViewNative(bool show)
		{
			nextQuestButton.AsNative().Visibility = show ? ViewStates.Visible : ViewStates.Gone;
			nextQuestDescription.AsNative().Visibility = show ? ViewStates.Visible : ViewStates.Gone;
			skillsQuestCollectionView.AsNative().Visibility = !show ? ViewStates.Visible : ViewStates.Gone;

			var constraints = new ConstraintSet();
			constraints.Clone(layout);
			constraints.Clear(miniQuestSeparator.AsNative().Id, (int)ConstraintSet.Top);

			if (!show)
			{
				constraints.Connect(miniQuestSeparator.AsNative().Id, (int)ConstraintSet.Top, skillsQuestCollectionView.AsNative().Id, (int)ConstraintSet.Bottom, Constants.PaddingDoubled);
			}
			else
			{
				constraints.Connect(miniQuestSeparator.AsNative().Id, (int)ConstraintSet.Top, nextQuestButton.AsNative().Id, (int)ConstraintSet.Bottom, Constants.PaddingDoubled);
			}

			constraints.ApplyTo(layout);
		}

		/// <summary>
		/// Does nothing while the mini section is hidden, so the Gone state set by ReloadUINative
		/// is not overridden. When show is false, the button's bottom pin is cleared and not
		/// re-added, which leaves the mini list's bottom pin as the end of the content.
		/// </summary>
		void ShowMiniQuestEmptyViewNative(bool show)
		{
			if (!NeedsToCompleteSelfAwareness)
			{
				nextMiniQuestButton.AsNative().Visibility = show ? ViewStates.Visible : ViewStates.Gone;
				nextMiniQuestDescription.AsNative().Visibility = show ? ViewStates.Visible : ViewStates.Gone;
				miniQuestCollectionView.AsNative().Visibility = !show ? ViewStates.Visible : ViewStates.Gone;

				var constraints = new ConstraintSet();
				constraints.Clone(layout);
				constraints.Clear(nextMiniQuestButton.AsNative().Id, (int)ConstraintSet.Bottom);

				if (show)
				{
					constraints.Connect(nextMiniQuestButton.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom, Constants.PaddingDoubled);
				}

				constraints.ApplyTo(layout);
			}
		}

		/// <summary>
		/// Takes the first quest in AppData.Quests and its level numbered 1, then finds the user
		/// level whose ID.ToString() equals that level's ID. The result is true unless that user
		/// level is Complete. It is re-evaluated on every access, so it reflects the latest user
		/// data.
		/// </summary>
		private bool NeedsToCompleteSelfAwareness => !(App.UserData.QuestLevels.FirstOrDefault(ql => ql.ID.ToString() == AppData.Quests.First().Levels.FirstOrDefault(l => l.Number == 1).ID).Status == Status.Complete);
		#endregion

	
		#region Shared

		/// <summary>
		/// Creates the shared views and subscribes four handlers to FlowManager.
		/// OnViewUnloadedShared removes the same four.
		/// </summary>
		public override void OnViewLoadedShared()
		{
			base.OnViewLoadedShared();

			CreateViewsShared();

			View.BackgroundColour = BrandColour.Blank;

			FlowManager.StepSelectedListeners.Add(StepSelected);
			FlowManager.StepStateChangedListeners.Add(StepUpdated);
			FlowManager.LevelSelectedListeners.Add(LevelSelected);
			FlowManager.ActionChangedListeners.Add(ActionLogged);
			
		}
		
		public override void OnViewUnloadedShared()
		{
			base.OnViewUnloadedShared();
			
			FlowManager.StepSelectedListeners.Remove(StepSelected);
			FlowManager.StepStateChangedListeners.Remove(StepUpdated);
			FlowManager.ActionChangedListeners.Remove(ActionLogged);
			FlowManager.LevelSelectedListeners.Remove(LevelSelected);
		}
		
		#endregion

		#region Views

		/// <summary>
		/// Creates every dashboard view and sets its fixed text, styling and tap action. The
		/// binders are created later, in OnAfterViewLoadedShared.
		/// </summary>
		void CreateViewsShared()
		{
			leaderboardStatusView = this.CreateView<LeaderboardStatusView>((view) =>
			{
				view.BackgroundColour = Colour.White;
				view.Status = App.UserData.Status;
			});
			
			superPowersTitleButton = this.CreateView<TitleButton>((view) =>
			{
				view.TextColour = BrandColour.Stone1;
				view.HighlightedTextColour = BrandColour.Stone1;
				view.Icon = view.HighlightedIcon = view.Icon.TintedImage(BrandColour.Stone2);

				view.Text = "Superpowers";
				// Tapping the title opens the strengths screen only when the user has at least one
				// strength. With zero strengths the tap is ignored.
				view.Actioned += (a, b) =>
				{
					if (App.UserData.Strengths.Count() <= 0)
					{
						return;
					}
					
					var strengthsController = new StrengthsController();
					NavigationController.PushController(strengthsController, true);
				};
			});
			emptySuperpowerLabel = this.CreateView<ILabel>((view) =>
			{
				view.Font = BrandFont.MuliRegular(20f);
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Center;
				view.TextColour = BrandColour.Stone2;
				view.Text = "Keep going with Self Awareness: Level 1 to discover your superpowers";
			});
			// Horizontal grid with 12-unit spacing between items and lines, used by the strengths
			// collection.
			superpowersCollectionLayout = new WelbeBex.Xplat.UI.Droid.GridLayout(Activity, 1)
			{
				Direction = Direction.Horizontal,
				InteritemSpacing = 12f,
				LineSpacing = 12f
			};
			superpowersCollectionView = this.CreateView<XCollectionView>((cv) =>
			{
				cv.BackgroundColour = Colour.Transparent;
				cv.Layout = superpowersCollectionLayout;
			});
			
			skillsQuestSeparator = this.CreateView<IContainerView>((view) =>
			{
				view.BackgroundColour = BrandColour.GreyBorder;
			});
			
			skillsQuestTitleButton = this.CreateView<TitleButton>((view) =>
			{
				view.TextColour = BrandColour.Stone1;
				view.HighlightedTextColour = BrandColour.Stone1;
				view.Icon = view.HighlightedIcon = view.Icon.TintedImage(BrandColour.Stone2);

				view.Text = "Skills Quest";
				view.Actioned += (a, b) =>
				{
					// Switches to tab 1, the same tab nextQuestButton reaches through FlowManager.
					TabBarController.SelectedIndex = 1;
				};
			});
			skillsQuestCollectionLayout = new VerticalTableLayout(Activity)
			{
				SectionInset = new EdgeInsets(16, 0, 16, 16),
				InteritemSpacing = 16f,
				LineSpacing = 16f
			};
			// WrapContent lets the list take its items' height inside the constraint chain, which
			// uses a wrap-content height for it.
			skillsQuestCollectionView = this.CreateView<XCollectionView>((cv) =>
			{
				cv.BackgroundColour = Colour.Transparent;
				cv.Layout = skillsQuestCollectionLayout;
				cv.WrapContent = true;
			});
			
			miniQuestSeparator = this.CreateView<IContainerView>((view) =>
			{
				view.BackgroundColour = BrandColour.GreyBorder;
			});
			
			miniQuestTitleButton = this.CreateView<TitleButton>((view) =>
			{
				view.TextColour = BrandColour.Stone1;
				view.HighlightedTextColour = BrandColour.Stone1;
				view.Icon = view.HighlightedIcon = view.Icon.TintedImage(BrandColour.Stone2);

				view.Text = "Mini Quests";
				view.Actioned += (a, b) =>
				{
					// Switches to tab 2, the same tab nextMiniQuestButton reaches through
					// FlowManager.
					TabBarController.SelectedIndex = 2;
				};
			});
			miniQuestCollectionLayout = new VerticalTableLayout(Activity);
			miniQuestCollectionView = this.CreateView<XCollectionView>((cv) =>
			{
				cv.BackgroundColour = Colour.Transparent;
				cv.Layout = miniQuestCollectionLayout;
				cv.WrapContent = true;
			});

			nextQuestDescription = this.CreateView<ILabel>((view) =>
			{
				view.Text = "You don't have any quests in progress";
				view.Font = BrandFont.MuliRegular(16f);
				view.TextColour = BrandColour.Stone2;
				// Starts hidden. ShowSkillQuestEmptyViewNative later sets its native visibility
				// from the quest counts.
				view.IsHidden = true;
			});
			nextQuestButton = this.CreateView<BigButton>(view =>
			{
				view.Style = ButtonStyle.FilledOrangeWithShadow;
				view.Text = "Choose your next quest";
				// Sends the user to tab 1, the skills tab the title button also selects.
				view.Actioned += (s, e) => FlowManager.Shared.SwitchToTabBarChildController(1);
				view.IsHidden = true;
			});
			nextMiniQuestDescription = this.CreateView<ILabel>((view) =>
			{
				view.Text = "You don't have any mini quests in progress";
				view.Font = BrandFont.MuliRegular(16f);
				view.TextColour = BrandColour.Stone2;
				view.IsHidden = true;
			});
			nextMiniQuestButton = this.CreateView<BigButton>(view =>
			{
				view.Style = ButtonStyle.OutlinedWhite;
				view.Text = "FIND YOUR NEXT MINI QUEST";
				view.Actioned += (s, e) => FlowManager.Shared.SwitchToTabBarChildController(2);
				view.IsHidden = true;
			});
		}

		/// <summary>
		/// All of these are created in CreateViewsShared. The three binders are created in
		/// OnAfterViewLoadedShared and must exist before ReloadUI runs.
		/// </summary>
		LeaderboardStatusView leaderboardStatusView;
		
		TitleButton superPowersTitleButton;
		ICollectionView superpowersCollectionView;
		ICollectionViewLayout superpowersCollectionLayout;
		SuperpowersBinder superpowersBinder;
		ILabel emptySuperpowerLabel;
		
		IContainerView skillsQuestSeparator;
		TitleButton skillsQuestTitleButton;
		ICollectionView skillsQuestCollectionView;
		ICollectionViewLayout skillsQuestCollectionLayout;
		SkillsQuestBinder skillsQuestBinder;
		
		IContainerView miniQuestSeparator;
		TitleButton miniQuestTitleButton;
		ICollectionView miniQuestCollectionView;
		ICollectionViewLayout miniQuestCollectionLayout;
		MiniQuestBinder miniQuestBinder;

		ILabel nextQuestDescription;
		BigButton nextQuestButton;
		
		ILabel nextMiniQuestDescription;
		BigButton nextMiniQuestButton;

		#endregion

		#region AfterViewLoaded

		/// <summary>
		/// Builds the three binders and their adapters from user data, wires their row-tap
		/// handlers, and then calls ReloadUI to fill the skills list and set the empty states.
		/// </summary>
		public override void OnAfterViewLoadedShared()
		{
			base.OnAfterViewLoadedShared();

			// Only the first five strengths are shown. ReloadUI reapplies the same limit.
			superpowersBinder = new SuperpowersBinder(App.UserData.Strengths.Take(5).ToList());
			superpowersBinder.RowActioned += (sender, e) =>
			{
				// Passes the tapped item's position so the strengths screen can open at that item.
				var controller = new StrengthsController((e as CollectionViewItemEventArgs).Position);
				NavigationController.PushController(controller, true);
			};
			superpowersCollectionView.Adapter = new XCollectionViewAdapter(superpowersBinder);
			
			inProgressQuests = AppData.Quests.Where(q => q.Levels.Any(l =>
			{
				var level = App.UserData.QuestLevels.FirstOrDefault(ql => ql.ID.ToString() == l.ID);
				return level.Status == Status.InProgress;
			})).ToList();
			
			// Example: level statuses [Complete, NotStarted, Locked] are included. [Complete,
			// InProgress] are excluded because a level is in progress. [NotStarted, Locked] are
			// excluded because nothing is complete. A quest with every level Complete is also
			// excluded.
			toStartQuests = AppData.Quests.Where(q =>
			{
				// There is at least a level that has been completed
				if (q.Levels.Any(l =>
				{
					var level = App.UserData.QuestLevels.FirstOrDefault(ql => ql.ID.ToString() == l.ID);
					return level.Status == Status.Complete;
				}))
				{
					// No Level was In progress and there is at least  a level that has not been started or that is locked
					if (q.Levels.All(l =>
					{
						var level = App.UserData.QuestLevels.FirstOrDefault(ql => ql.ID.ToString() == l.ID);
						return level.Status != Status.InProgress;
					}) && (
						q.Levels.Any(l =>
						{
							var level = App.UserData.QuestLevels.FirstOrDefault(ql => ql.ID.ToString() == l.ID);
							return level.Status == Status.NotStarted;
						})
					|| q.Levels.Any(l =>
					{
						var level = App.UserData.QuestLevels.FirstOrDefault(ql => ql.ID.ToString() == l.ID);
						return level.Status == Status.Locked;
					})))
					{
						return true;
					}
				}

				return false;
			}).ToList();
			
			// Starts empty. ReloadUI replaces it with InProgress then NotStarted entries, and that
			// order matches sections 0 and 1 in the tap handler below.
			var content = new OrderedDictionary<Status, List<Quest>>();

			skillsQuestBinder = new SkillsQuestBinder(content);
			skillsQuestBinder.RowActioned += (sender, e) =>
			{
				// Section 0 rows index inProgressQuests and section 1 rows index toStartQuests.
				// This relies on ReloadUI inserting the dictionary keys in that order.
				switch (e.Position.Section)
				{
					case 0:
						var inProgressQuest = inProgressQuests[e.Position.Row];
						var inProgressLevel = inProgressQuest.Levels.FirstOrDefault(l => App.UserData.QuestLevels.FirstOrDefault(level => l.ID == level.ID.ToString()).Status == Status.InProgress);
						// Where keeps App.UserData.QuestSteps order, so userSteps lists the user's
						// records for this level's steps in that source order.
						var userSteps = App.UserData.QuestSteps.Where(s => inProgressLevel.Steps.Any(ls => ls.ID == s.ID)).ToList();

						// Picks the first of the first four user steps that is InProgress, and
						// falls back to index 0 if none is. Example: statuses [Complete, Complete,
						// InProgress, NotStarted] give index 2.
						var userStepIndex = 0;
						if (userSteps.Count >= 1 && userSteps[0].Status == Status.InProgress)
						{
							userStepIndex = 0;
						}
						else if (userSteps.Count >= 2 && userSteps[1].Status == Status.InProgress)
						{
							userStepIndex = 1;
						}
						else if (userSteps.Count >= 3 && userSteps[2].Status == Status.InProgress)
						{
							userStepIndex = 2;
						}
						else if (userSteps.Count >= 4 && userSteps[3].Status == Status.InProgress)
						{
							userStepIndex = 3;
						}

						// Maps the chosen user step back to the level's Step object by ID.
						// FlowManager then calls the registered StepSelected handler.
						var step = inProgressLevel.Steps.FirstOrDefault(s => s.ID == userSteps[userStepIndex].ID);
						if (step != null)
						{
							FlowManager.Shared.StepSelected(step);
						}
						
						break;

					case 1:
						var toStartQuest = toStartQuests[e.Position.Row];
						var completedSkillLevel = toStartQuest.Levels.FirstOrDefault(l => App.UserData.QuestLevels.FirstOrDefault(level => l.ID == level.ID.ToString()).Status == Status.Complete);
						// Uses the first completed level's Number as an index into Levels.
						// Example: with three levels, first completed Number 1 gives Levels[1],
						// the second level, while Number 3 fails 3 < 3 and takes Last(). With no
						// completed level it takes Levels[0].
						var levelToStart = completedSkillLevel != null ? completedSkillLevel.Number < toStartQuest.Levels.Count() ? toStartQuest.Levels[completedSkillLevel.Number] : toStartQuest.Levels.Last() : toStartQuest.Levels[0];
	
						FlowManager.Shared.LevelSelected(levelToStart);
						
						break;
				}
			};
			skillsQuestCollectionView.Adapter = new XCollectionViewAdapter(skillsQuestBinder);

			categoryQuests.Clear();
			foreach (var category in AppData.MiniQuestCategories)
			{
				// Only mini quests whose user quest record is Complete are listed. The
				// null-conditional treats a missing record as not complete.
				foreach (var quest in category.Quests.Where(l => App.UserData.Quests.FirstOrDefault(qs => qs.ID.ToString() == l.ID)?.Status == Status.Complete))
				{
					categoryQuests.Add((category, quest));
				}
			}

			miniQuestBinder = new MiniQuestBinder(categoryQuests);
			miniQuestBinder.RowActioned += (sender, e) =>
			{
				var quest = categoryQuests[e.Position.Row].Item2;
				var inProgressLevel = quest.Levels.FirstOrDefault(l => App.UserData.QuestLevels.FirstOrDefault(a => l.ID == a.ID.ToString()).Status == Status.InProgress);
				// Uses the level in progress if there is one, otherwise the quest's first level.
				// The step choice below then works the same way as for skill quests.
				var level = inProgressLevel ?? quest.Levels[0];

				var userSteps = App.UserData.QuestSteps.Where(s => level.Steps.Any(ls => ls.ID == s.ID)).ToList();
				var userStepIndex = 0;
				if (userSteps.Count >= 1 && userSteps[0].Status == Status.InProgress)
				{
					userStepIndex = 0;
				}
				else if (userSteps.Count >= 2 && userSteps[1].Status == Status.InProgress)
				{
					userStepIndex = 1;
				}
				else if (userSteps.Count >= 3 && userSteps[2].Status == Status.InProgress)
				{
					userStepIndex = 2;
				}
				else if (userSteps.Count >= 4 && userSteps[3].Status == Status.InProgress)
				{
					userStepIndex = 3;
				}

				var step = level.Steps.FirstOrDefault(s => s.ID == userSteps[userStepIndex].ID);
				if (step != null)
				{
					FlowManager.Shared.StepSelected(step);
				}
			};
			miniQuestCollectionView.Adapter = new XCollectionViewAdapter(miniQuestBinder);

			ReloadUI();
		}

		public override void OnViewAppearedShared(bool animated)
		{
			base.OnViewAppearedShared(animated);
			// Records a screen view under this name each time the dashboard appears.
			AnalyticsHelper.LogScreenView("Dashboard - Regular");
		}

		/// <summary>
		/// Ignored unless the dashboard tab (index 0) is selected and self-awareness has started. A
		/// missing TabBarController yields -1, which also returns early.
		/// </summary>
		private void StepSelected(StepSelectedEventArgs args)
		{
			var selectedTabIndex = TabBarController?.SelectedIndex ?? -1;
			if (selectedTabIndex != 0 || !Settings.StartedSelfAwareness)
			{
				return;
			}

			// Searches mini quests first and then skill quests. Single requires exactly one quest
			// to own a level with the step's QuestLevelID.
			var possibleQuests = AppData.MiniQuestCategories.SelectMany(m => m.Quests).ToList();
			possibleQuests.AddRange(AppData.Quests.ToList());

			var quest = possibleQuests.Single(q => q.Levels.FirstOrDefault(l => l.ID == args.Step.QuestLevelID) != null);
			var level = quest.Levels.FirstOrDefault(l => l.ID == args.Step.QuestLevelID);
			// shouldNotify is false here, so no follow-up StepStateChanged is raised for a step
			// that was simply selected.
			PresentFlowController(quest, level, args.Step, false);
		}

		private void StepUpdated(StepSelectedEventArgs args)
		{
			ReloadUI();
		}

		/// <summary>
		/// Only acts when the dashboard tab is selected and self-awareness has started.
		/// </summary>
		private async void LevelSelected(LevelSelectedEventArgs args)
		{
			if (TabBarController?.SelectedIndex == 0 && Settings.StartedSelfAwareness)
			{
				var indeterminateProgressTokenSource = new CancellationTokenSource();

				var quest = AppData.Quests.FirstOrDefault(q => q.ID == args.Level.QuestID);
				var level = App.UserData.QuestLevels.FirstOrDefault(l => l.ID.ToString() == args.Level.ID);
				// A level other than its quest's first one, whose user status is still Locked,
				// goes through the purchase screen instead of starting.
				if (args.Level.ID != AppData.Quests.FirstOrDefault(q => q.ID == args.Level.QuestID)?.Levels.First().ID && level.Status == Status.Locked)
				{
					var purchaseController = new IAPController(quest, args.Level, true);
					Log.Debug("Setting the purchaseController.PurchaseSuccessful action to our Reload method");
					purchaseController.PurchaseSuccessful = () =>
					{
						// After a successful purchase, the same level is raised again after 0.3 s.
						// If its status has left Locked by then, the else branch starts it.
						DoAfter(0.3, () => FlowManager.Shared.LevelSelected(args.Level));
					};
					PresentController(new NavigationController(purchaseController), true);
				}
				else
				{
					// Not-locked path: shows progress, updates the level's first step with a null
					// second argument, and presents the flow only if that call reports no error.
					// On error the progress is replaced by an error message and nothing is
					// presented.
					ShowProgress(Strings.ProgressTitle);

					var firstLevelStep = args.Level.Steps.First();
					var updateStepResult = await AppData.UpdateStep(firstLevelStep.ID, null,
						cancellationToken: indeterminateProgressTokenSource.Token);
					if (updateStepResult.Error != null)
					{
						ShowError("An error has occured, could not start the level. Please try again.");
						return;
					}

					// The progress alert is hidden before the flow is presented. Passing null as
					// the step lets the flow controller start without a preselected step.
					this.HideAlert();
					PresentFlowController(quest, args.Level, null, true);
				}
			}
		}
	
		/// <summary>
		/// Wraps SkillsQuestFlowController in its own NavigationController and presents it without
		/// animation.
		/// </summary>
		private void PresentFlowController(Quest quest, Level level, Step step, bool shouldNotify)
		{
			var flowController = new NavigationController(new SkillsQuestFlowController(quest, level, step));
			PresentController(flowController, false);

			if (shouldNotify)
			{
				// After 0.6 s it raises StepStateChanged for the level's first step. That also
				// reaches StepUpdated here, so the dashboard reloads once the new level has
				// started.
				DoAfter(0.6, () => FlowManager.Shared.StepStateChanged(level.Steps.First()));
			}
		}

		private void ActionLogged(ActionSelectedEventArgs args)
		{
			ReloadUI();
		}
		
		/// <summary>
		/// Rebuilds every section from current user data. It first sets the mini section's
		/// visibility, then refreshes strengths, mini quests and skill quests, each followed by its
		/// empty-state toggle.
		/// </summary>
		private void ReloadUI()
		{
			ReloadUINative();
			
			superpowersBinder.strengths = App.UserData.Strengths.Take(5).ToList();
			superpowersCollectionView.Reload();
			// The label is shown only when the user has no strengths at all, not just when the
			// five-item list is empty.
			emptySuperpowerLabel.IsHidden = App.UserData.Strengths.Count() > 0;
			
			categoryQuests.Clear();
			foreach (var category in AppData.MiniQuestCategories)
			{
				foreach (var quest in category.Quests.Where(l =>
				         {
					         // The explicit null check gives the same result as the ?. used in
					         // OnAfterViewLoadedShared: quests without a user record are left out.
					         var userQuest = App.UserData.Quests.FirstOrDefault(qs => qs.ID.ToString() == l.ID);
					         if (userQuest == null)
					         {
						         return false;
					         }
					         
					         return userQuest.Status == Status.Complete;
				         }))
				{
					categoryQuests.Add((category, quest));
				}
			}
			// Reassigns the same list instance the binder already holds, then reloads the
			// collection to show the refilled rows.
			miniQuestBinder.categoryQuests = categoryQuests;
			miniQuestCollectionView.Reload();
			
			// Empty state shows when there are zero completed mini quests. It has no effect while
			// the mini section is hidden.
			ShowMiniQuestEmptyViewNative(categoryQuests.Count <= 0);
			
			inProgressQuests = AppData.Quests.Where(q => q.Levels.Any(l =>
			{
				var level = App.UserData.QuestLevels.FirstOrDefault(ql => ql.ID.ToString() == l.ID);
				return level.Status == Status.InProgress;
			})).ToList();
			toStartQuests = AppData.Quests.Where(q =>
			{
				// There is at least a level that has been completed
				if (q.Levels.Any(l =>
				{
					var level = App.UserData.QuestLevels.FirstOrDefault(ql => ql.ID.ToString() == l.ID);
					return level.Status == Status.Complete;
				}))
				{
					// No Level was In progress and there is at least  a level that has not been started or that is locked
					if (q.Levels.All(l =>
					    {
						    var level = App.UserData.QuestLevels.FirstOrDefault(ql => ql.ID.ToString() == l.ID);
						    return level.Status != Status.InProgress;
					    }) && (
						    q.Levels.Any(l =>
						    {
							    var level = App.UserData.QuestLevels.FirstOrDefault(ql => ql.ID.ToString() == l.ID);
							    return level.Status == Status.NotStarted;
						    })
						    || q.Levels.Any(l =>
						    {
							    var level = App.UserData.QuestLevels.FirstOrDefault(ql => ql.ID.ToString() == l.ID);
							    return level.Status == Status.Locked;
						    })))
					{
						return true;
					}
				}

				return false;
			}).ToList();
			// Key order defines the sections: InProgress is section 0 and NotStarted is section 1,
			// matching the row-tap switch.
			var content = new OrderedDictionary<Status, List<Quest>>
			{
				{ Status.InProgress, inProgressQuests },
				{ Status.NotStarted, toStartQuests }
			};
			skillsQuestBinder.Quests = content;
			skillsQuestCollectionView.Reload();
			
			// The "no quests" state shows only when both lists are empty. Example: zero in
			// progress with two to start still shows the list.
			ShowSkillQuestEmptyViewNative(inProgressQuests.Count <= 0 && !(toStartQuests.Count > 0));
		}
		#endregion
	}
}
