/*
 * Builds an Android card for one level of a quest, with the level number, the title, the points, a
 * progress bar, a "Show details" button that swaps in the level intro, and a list of the level's
 * steps. The constructor runs a fixed sequence: InitialiseViews creates every child, AddSubviews
 * puts them in a ConstraintLayout, SetConstraints stacks them top to bottom, and ReloadUI applies
 * the quest colour and point totals. Taps on a step row reach FlowManager through StepsBinder's
 * RowActioned event. A tap on the card background selects the last completed step, or the first
 * step if none is complete. Completion and point data are read from App.UserData each time they
 * are needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using WelbeBex.Xplat.UI;
using static WelbeBex.Xplat.UI.Droid.DroidExtensions;
using Colour = WelbeBex.Xplat.UI.Colour;
using ConstraintSet = AndroidX.ConstraintLayout.Widget.ConstraintSet;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Models;

namespace Pelnetix.Views
{
	public class QuestStepperView : XContainerView
	{
		/// <summary>
		/// Feeds the collection view one section with one QuestStartedStepCollectionItem per step
		/// and no section headers, and passes row taps on through RowActioned.
		/// </summary>
		public class StepsBinder : ICollectionViewBinder
		{

			public event EventHandler RowActioned;

			public List<Step> Steps
			{
				get => steps;
				// Assigning a new list rebuilds the flag list so that it has exactly one entry per
				// step again.
				set
				{
					steps = value;
					Init();
				}
			}

			List<Step> steps = new List<Step>();
			/// <summary>
			/// Holds one flag per step, kept the same length as steps by Init; OnItemActioned
			/// leaves only the tapped row set to true.
			/// </summary>
			List<bool> isCheckedList = new List<bool>();

			public int currentQuestion = 0;

			public StepsBinder(List<Step> steps)
			{
				this.steps = steps;
				Init();
			}

			private void Init()
			{
				// Clearing first keeps the flag count equal to the step count when the list is
				// replaced, rather than adding to the old flags.
				isCheckedList.Clear();

				int index = 0;

				foreach (Step s in steps)
				{
					isCheckedList.Add(false);
					index++;
				}
			}

			#region ICollectionViewBinder

			/// <summary>
			/// Each cell is read as a QuestStartedStepCollectionItem, which matches the type
			/// GetTypeForItem reports for every row.
			/// </summary>
			public void BindItem(ICollectionViewItem item, Position position)
			{
				QuestStartedStepCollectionItem cell = item as QuestStartedStepCollectionItem;

				cell.Step = steps[position.Row];
				// A step counts as selected only when the user's record for it is Complete;
				// FirstOrDefault gives null when the user has no record with that ID, and reading
				// Status then fails.
				cell.IsSelected = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == cell.Step.ID).Status == Status.Complete;
				// With three steps, row 0 gets IsFirst and row 2 gets IsLast. A single step is
				// both first and last.
				cell.IsLast = position.Row == steps.Count - 1;
				cell.IsFirst = position.Row == 0;

				cell.Bind();
			}

			public void BindSectionHeader(ICollectionViewItem item, int section)
			{
			}

			public bool DisplaySectionHeaders()
			{
				return false;
			}

			public object GetDataForItem(Position position)
			{
				return steps[position.Row];
			}

			public object GetDataForSectionHeader(int section)
			{
				return null;
			}

			public int GetItemCount(int section)
			{
				return steps.Count;
			}

			public int GetSectionCount()
			{
				return 1;
			}

			public Type GetTypeForItem(Position position)
			{
				return typeof(QuestStartedStepCollectionItem);
			}

			public Type GetTypeForSectionHeader(int section)
			{
				return null;
			}

			public void OnItemActioned(Position position)
			{
				// Every flag is reset before the tapped row is set, so at most one row is marked.
				// The row index has to be inside the steps list or the assignment below throws.
				for (int i = 0; i < isCheckedList.Count; i++)
				{
					isCheckedList[i] = false;
				}

				isCheckedList[position.Row] = true;

				RowActioned?.Invoke(this, new CollectionViewItemEventArgs(position));
			}
			#endregion
		}

		ConstraintLayout layout;
		ILabel levelLabel;
		ILabel titleLabel;
		ILabel pointsLabel;
		ILabel moreInfoLabel;
		ProgressBar progressBar;
		BigButton showDetailsButton;

		ICollectionView stepsCollectionView;
		ICollectionViewLayout stepsCollectionLayout;
		StepsBinder stepsBinder;

		XControl innerContainerView;

		/// <summary>
		/// Fixed when the card is built; supplies the texts, the steps and the colour used
		/// throughout.
		/// </summary>
		readonly Level Level;
		readonly Quest Quest;

		public QuestStepperView(Quest quest, Level level) : base(App.Activity)
		{
			Quest = quest;
			Level = level;

			// The order matters: AddSubviews needs the views InitialiseViews creates,
			// SetConstraints needs the layout and ids from AddSubviews, and ReloadUI then restyles
			// the views that already exist.
			InitialiseViews();
			AddSubviews();
			SetConstraints();
			ReloadUI();
		}

		public void AddSubviews()
		{
			layout = new ConstraintLayout(Context);
			// ConstraintSet connects views by id, so the container needs a generated id before any
			// constraint refers to it.
			layout.Id = View.GenerateViewId();

            // innerContainerView is added first, so it draws under the labels and acts as the
            // coloured background.
            layout.AddViews(
			innerContainerView.AsNative(),
			levelLabel.AsNative(),
			titleLabel.AsNative(),
			pointsLabel.AsNative(),
			showDetailsButton.AsNative(),
			progressBar.AsNative(),
			stepsCollectionView.AsNative(),
			moreInfoLabel.AsNative()
			);

			// The -1 values are Android's match-parent size, so the layout fills this view apart
			// from the side margins.
			this.AddView(layout, -1, -1, config =>
			{
				config.SetMargins(Constants.Padding2, 0, Constants.Padding2, 0);
			});

			// The corners are 15dp and the elevation is 4dp for a shadow; ClipToOutline trims the
			// content to the rounded outline.
			layout.SetClipChildren(false);
			layout.SetClipToPadding(false);
			layout.OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
			layout.Elevation = 4.dp();
			layout.ClipToOutline = true;
		}

		public void SetConstraints()
		{
			// The background panel is pinned to all four edges. Every other child hangs below the
			// one above it, so the height grows with the text and the step list.
			ConstraintSet set = new ConstraintSet();
			var container = layout;

			//Main container
			set.Connect(innerContainerView.AsNative().Id, (int)ConstraintSet.Top, container.Id, (int)ConstraintSet.Top);
			set.Connect(innerContainerView.AsNative().Id, (int)ConstraintSet.Start, container.Id, (int)ConstraintSet.Start);
			set.Connect(innerContainerView.AsNative().Id, (int)ConstraintSet.End, container.Id, (int)ConstraintSet.End);
			set.Connect(innerContainerView.AsNative().Id, (int)ConstraintSet.Bottom, container.Id, (int)ConstraintSet.Bottom);

			set.Connect(levelLabel.AsNative().Id, (int)ConstraintSet.Top, container.Id, (int)ConstraintSet.Top, Constants.Padding);
			set.Connect(levelLabel.AsNative().Id, (int)ConstraintSet.Start, container.Id, (int)ConstraintSet.Start, Constants.Padding);
			set.Connect(levelLabel.AsNative().Id, (int)ConstraintSet.End, container.Id, (int)ConstraintSet.End, Constants.Padding);
			set.ConstrainHeight(levelLabel.AsNative().Id, ConstraintSet.WrapContent);

			set.Connect(titleLabel.AsNative().Id, (int)ConstraintSet.Top, levelLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			set.Connect(titleLabel.AsNative().Id, (int)ConstraintSet.Start, container.Id, (int)ConstraintSet.Start, Constants.Padding);
			set.Connect(titleLabel.AsNative().Id, (int)ConstraintSet.End, container.Id, (int)ConstraintSet.End, Constants.Padding);
			set.ConstrainHeight(titleLabel.AsNative().Id, ConstraintSet.WrapContent);

			set.Connect(pointsLabel.AsNative().Id, (int)ConstraintSet.Top, titleLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			set.Connect(pointsLabel.AsNative().Id, (int)ConstraintSet.Start, container.Id, (int)ConstraintSet.Start, Constants.Padding);
			set.Connect(pointsLabel.AsNative().Id, (int)ConstraintSet.End, container.Id, (int)ConstraintSet.End, Constants.Padding);
			set.ConstrainHeight(pointsLabel.AsNative().Id, ConstraintSet.WrapContent);

			set.Connect(progressBar.AsNative().Id, (int)ConstraintSet.Top, pointsLabel.AsNative().Id, (int)ConstraintSet.Bottom, 10.dp());
			set.Connect(progressBar.AsNative().Id, (int)ConstraintSet.Start, container.Id, (int)ConstraintSet.Start, Constants.Padding);
			set.Connect(progressBar.AsNative().Id, (int)ConstraintSet.End, container.Id, (int)ConstraintSet.End, Constants.Padding);
			set.ConstrainHeight(progressBar.AsNative().Id, 8.dp());

			set.Connect(showDetailsButton.AsNative().Id, (int)ConstraintSet.Top, progressBar.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			set.Connect(showDetailsButton.AsNative().Id, (int)ConstraintSet.Start, container.Id, (int)ConstraintSet.Start, Constants.Padding);
			set.Connect(showDetailsButton.AsNative().Id, (int)ConstraintSet.End, container.Id, (int)ConstraintSet.End, Constants.Padding);
			set.ConstrainHeight(showDetailsButton.AsNative().Id, 24.dp());

			//More info label
			set.Connect(moreInfoLabel.AsNative().Id, (int)ConstraintSet.Top, progressBar.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			set.Connect(moreInfoLabel.AsNative().Id, (int)ConstraintSet.Start, container.Id, (int)ConstraintSet.Start, Constants.Padding);
			set.Connect(moreInfoLabel.AsNative().Id, (int)ConstraintSet.End, container.Id, (int)ConstraintSet.End, Constants.Padding);
			set.ConstrainHeight(moreInfoLabel.AsNative().Id, ConstraintSet.WrapContent);

			//Steps
			set.Connect(stepsCollectionView.AsNative().Id, (int)ConstraintSet.Top, showDetailsButton.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			set.Connect(stepsCollectionView.AsNative().Id, (int)ConstraintSet.Start, container.Id, (int)ConstraintSet.Start);
			set.Connect(stepsCollectionView.AsNative().Id, (int)ConstraintSet.End, container.Id, (int)ConstraintSet.End);
			set.Connect(stepsCollectionView.AsNative().Id, (int)ConstraintSet.Bottom, container.Id, (int)ConstraintSet.Bottom);
			set.ConstrainHeight(stepsCollectionView.AsNative().Id, ConstraintSet.WrapContent);

			set.ApplyTo(layout);

			// Gone removes the label from layout as well as from view, so it takes no space until
			// it is revealed.
			moreInfoLabel.AsNative().Visibility = ViewStates.Gone;
		}

		void ShowMoreInfoNative()
		{
			showDetailsButton.AsNative().Visibility = ViewStates.Gone;

			moreInfoLabel.AsNative().Visibility = ViewStates.Visible;

			ConstraintSet set = new ConstraintSet();
			// Cloning keeps every existing constraint, so only the list's top anchor moves. The
			// old top link is cleared before the new one is added.
			set.Clone(layout);
			set.Clear(stepsCollectionView.AsNative().Id, (int)ConstraintSet.Top);
			set.Connect(stepsCollectionView.AsNative().Id, (int)ConstraintSet.Top, moreInfoLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
			set.ApplyTo(layout);
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			base.OnLayout(changed, left, top, right, bottom);

			// Progress is recalculated only when the bounds change and user data exists. For
			// example, 30 earned of a level worth 120 gives 0.25; 0 earned gives 0 without any
			// division.
			if (App.UserData != null && changed)
			{
				// The level's ID is a string, so each record's ID is converted with ToString
				// before the comparison.
				var completedQuestLevel = App.UserData.QuestLevels.FirstOrDefault(l => Level.ID == l.ID.ToString());
				int currentPoints = completedQuestLevel.Points;
				progressBar.Progress = currentPoints == 0 ? 0 : (float)currentPoints / (float)Level.Points;
			}
		}

		public void InitialiseViews()
		{
			levelLabel = this.CreateView<ILabel>(label =>
			{
				label.Font = BrandFont.MuliSemiBold(12);
				label.TextColour = Colour.White;
				label.VerticalGravity = VerticalGravity.Centre;
				label.HorizontalGravity = HorizontalGravity.Left;
				label.MaximumLines = 0;
				label.Text = $"LEVEL {Level.Number}";
			});

			titleLabel = this.CreateView<ILabel>(label =>
			{
				label.Font = BrandFont.MuliExtraBold(21);
				label.TextColour = Colour.White;
				label.VerticalGravity = VerticalGravity.Centre;
				label.HorizontalGravity = HorizontalGravity.Left;
				label.MaximumLines = 0;
				label.Text = Level.Title;
			});

			pointsLabel = this.CreateView<ILabel>(label =>
			{
				label.Font = BrandFont.MuliSemiBold(20);
				label.TextColour = Colour.White;
				label.VerticalGravity = VerticalGravity.Centre;
				label.HorizontalGravity = HorizontalGravity.Left;
				label.MaximumLines = 0;
			});

			progressBar = this.CreateView<ProgressBar>(bar =>
			{
				bar.BarBackgroundColour = Colour.White;
				bar.BackgroundColour = BrandColour.Sky2.WithAlpha(0.5);
			});

			showDetailsButton = this.CreateView<BigButton>(button =>
			{
				button.TextNormal = "Show details";
				button.Style = ButtonStyle.NoFillNoBorderWithIcon;
				button.TextColour = Colour.White.WithAlpha(0.75);
				button.HighlightedTextColour = Colour.White;

				var c = Colour.FromString(Quest.ColorHexString);
				// The icon uses the text colour chosen for the quest colour, at 75% alpha to match
				// the button text.
				button.Icon = Icon.Image("plus-circle-outline", 24, c.TextColourForBrandColour().WithAlpha(0.75));

				button.Actioned += MoreInfoActioned;
			});

			moreInfoLabel = this.CreateView<ILabel>(label =>
			{
				label.Font = BrandFont.MuliRegular(16);

				var c = Colour.FromString(Quest.ColorHexString);
				label.TextColour = c.TextColourForBrandColour();
				label.VerticalGravity = VerticalGravity.Centre;
				label.HorizontalGravity = HorizontalGravity.Left;
				label.MaximumLines = 0;
				label.Text = Level.Intro;
				label.IsHidden = true;
			});

			innerContainerView = this.CreateView<XControl>(view =>
			{
				view.BackgroundColour = Colour.White;
				// A tap on the coloured background goes to PanelActioned.
				view.Actioned += PanelActioned;
			});

			stepsCollectionLayout = new VerticalTableLayout(null);

			stepsCollectionView = this.CreateView<XCollectionView>(cv =>
			{
				cv.BackgroundColour = Colour.White;
				cv.Layout = stepsCollectionLayout;
				// Together with the WrapContent height constraint, this makes the list as tall as
				// its rows.
				cv.WrapContent = true;
			});

			// The binder gets its own copy of the steps. The handler below indexes Level.Steps by
			// row, which relies on the copy keeping the same order.
			stepsBinder = new StepsBinder(Level.Steps.ToList());
			stepsBinder.RowActioned += (sender, e) =>
			{
				var args = e as CollectionViewItemEventArgs;
				FlowManager.Shared.StepSelected(Level.Steps[args.Position.Row]);
			};

			stepsCollectionView.Adapter = new XCollectionViewAdapter(stepsBinder);
		}

		private void MoreInfoActioned(object sender, EventArgs e)
		{
			ShowMoreInfoNative();
		}

		private void PanelActioned(object sender, EventArgs e)
		{
			// Takes the last step in level order that has a Complete record. With steps A, B and
			// C, where A and B are complete, B is chosen. If none is complete, the first step is
			// used, so the level needs at least one step.
			var lastCompltedStep = Level.Steps.LastOrDefault(s => App.UserData.QuestSteps.Any(qs => qs.ID == s.ID && qs.Status == Status.Complete));
			if (lastCompltedStep != null)
			{
				FlowManager.Shared.StepSelected(lastCompltedStep);
			}
			else
			{
				FlowManager.Shared.StepSelected(Level.Steps[0]);
			}
		}

		void ReloadUI()
		{
			// Points come from the user's record for this level. The label below shows them
			// against the level total.
			var completedQuestLevel = App.UserData.QuestLevels.FirstOrDefault(l => Level.ID == l.ID.ToString());
			int points = completedQuestLevel.Points;

			// Each text colour is derived from the quest colour by TextColourForBrandColour, so
			// the text stays readable on the coloured panel.
			var c = Colour.FromString(Quest.ColorHexString);
			innerContainerView.BackgroundColour = c;

			levelLabel.TextColour = c.TextColourForBrandColour();
			titleLabel.TextColour = c.TextColourForBrandColour();

			pointsLabel.TextColour = c.TextColourForBrandColour();
			pointsLabel.SetPointsAttributedString(points, Level.Points, c.TextColourForBrandColour());

			showDetailsButton.TextColour = c.TextColourForBrandColour();
			showDetailsButton.Icon.TintedImage(c);
		}
	}
}
