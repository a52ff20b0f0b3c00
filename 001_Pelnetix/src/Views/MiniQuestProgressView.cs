/*
 * Builds two Android container views for mini quests. MiniQuestProgressView shows a list of steps
 * side by side in a collection view filled through a MiniQuestStepsBinder, and passes the step at
 * a tapped row to FlowManager.Shared.StepSelected. MiniQuestsExpandableView shows a category's
 * title button above a vertical stack of MiniQuestView rows and a separator line. Tapping the
 * title flips Collapsed, which hides or shows the stack and swaps the chevron icon. In both
 * classes Initialise creates the child views before the constructor attaches them, so it must run
 * first.
 */
using System;
using AndroidX.ConstraintLayout.Widget;
using WelbeBex.Graphics.Icons.MaterialDesign;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Models;
using Pelnetix.Views;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Constraints = AndroidX.ConstraintLayout.Widget.ConstraintSet;
using GridLayout = WelbeBex.Xplat.UI.Droid.GridLayout;

namespace Pelnetix.Views
{
	/// <summary>
	/// Horizontal strip of step items, 45 dp tall and as wide as its parent. The steps list passed
	/// in is kept and indexed when a row is actioned, so its order must match the list copy handed
	/// to the binder.
	/// </summary>
	public class MiniQuestProgressView : XContainerView
	{
		private ConstraintLayout layout;

		private ICollectionView stepsCollectionView;
		private ICollectionViewLayout stepsCollectionLayout;
		private MiniQuestStepsBinder stepsBinder;

        /// <summary>
        /// Read by Initialise for the binder and by the row handler for lookups, so it is assigned
        /// before Initialise runs.
        /// </summary>
        private List<Step> Steps;

		public MiniQuestProgressView(List<Step> steps) : base(App.Activity)
		{
			Steps = steps;

            // Must follow the Steps assignment, because Initialise builds the binder from Steps,
            // and must precede AddViews, which needs stepsCollectionView.
            Initialise();

            layout = new ConstraintLayout(App.Activity);
            layout.Id = Android.Views.View.GenerateViewId();

            AddViews();
        }

        public void AddViews()
        {
            // Only the collection view is attached here; its height is fixed at 45 dp while its
            // width follows the parent.
            this.AddView(stepsCollectionView.AsNative(), ViewGroup.LayoutParams.MatchParent, 45.dp());
        }

        private void Initialise()
		{
			// Grid layout built with 1 and a horizontal direction, so the step items run side by
			// side.
			stepsCollectionLayout = new GridLayout(Context, 1)
			{
				Direction = Direction.Horizontal
			};
			stepsCollectionView = this.CreateView<XCollectionView>(cv => cv.Layout = stepsCollectionLayout);
            stepsBinder = new MiniQuestStepsBinder(Steps.ToList());
            // The args arrive as plain EventArgs and are cast to CollectionViewItemEventArgs;
            // Position.Row indexes Steps, so a tap on the third item (Row 2) selects Steps[2].
            stepsBinder.RowActioned += (object sender, EventArgs e)=>
            {
                CollectionViewItemEventArgs rowEventArgs = e as CollectionViewItemEventArgs;
                FlowManager.Shared.StepSelected(Steps[rowEventArgs.Position.Row]);
            };
            // The adapter is set after the RowActioned handler is attached to the binder it wraps.
            stepsCollectionView.Adapter = new XCollectionViewAdapter(stepsBinder);
        }

        private void ReloadUI()
        {

        }
	}


    /// <summary>
    /// Expandable section for one MiniQuestCategory: a title button, a vertical list of quest views
    /// and a 1 dp separator, positioned inside a ConstraintLayout.
    /// </summary>
    public class MiniQuestsExpandableView : XContainerView
    {
        private readonly ConstraintLayout layout;

        private TitleButton superPowersTitleButton;
        private readonly LinearLayout questsListView;
        private IContainerView separator;

        private MiniQuestCategory category;
        /// <summary>
        /// Quest views built by Initialise; SetupConstraints moves them into questsListView.
        /// </summary>
        List<XControl> views = new List<XControl>();
        /// <summary>
        /// Backing field for Collapsed; this starting value is set directly, so UpdateUINative does
        /// not run for it.
        /// </summary>
        private bool _collapsed = true;

        public MiniQuestsExpandableView(MiniQuestCategory category) : base(App.Activity)
        {
            this.category = category;

            // Must run before the views are added below, since it creates superPowersTitleButton,
            // separator and the quest views.
            Initialise();

            layout = new ConstraintLayout(Context)
            {
                Id = Android.Views.View.GenerateViewId()
            };

            questsListView = new LinearLayout(Context)
            {
                Orientation = Orientation.Vertical
            };

            // All three children go into the ConstraintLayout; their positions come from the
            // ConstraintSet in SetupConstraints.
            layout.AddViews(superPowersTitleButton, questsListView, separator.AsNative());

            this.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            // Called last because it needs questsListView to exist and already be a child of
            // layout.
            SetupConstraints();
        }

        public void SetupConstraints()
        {
            for (int i = 0; i < views.Count; i++)
            {
                // Each quest view fills the width and wraps its height; every row after the first
                // gets a top margin of Constants.Padding, so three rows get two margins.
                questsListView.AddView(views[i], ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, (config) => {
                    if (i > 0)
                        config.TopMargin = Constants.Padding;
            });
            }

            var constraintSet = new Constraints();

            // Title is pinned to the top and inset Padding2 left and right; the list sits Padding
            // below it at full width; the separator is 1 dp high, Padding2 below the list, inset
            // Padding2 at the sides, and linked to the layout's bottom to close the vertical
            // chain.
            constraintSet.Connect(superPowersTitleButton.Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top);
            constraintSet.Connect(superPowersTitleButton.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            constraintSet.Connect(superPowersTitleButton.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            constraintSet.ConstrainHeight(superPowersTitleButton.Id, ViewGroup.LayoutParams.WrapContent);

            constraintSet.Connect(questsListView.Id, ConstraintSet.Top, superPowersTitleButton.Id, ConstraintSet.Bottom, Constants.Padding);
            constraintSet.Connect(questsListView.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            constraintSet.Connect(questsListView.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            constraintSet.ConstrainHeight(questsListView.Id, ViewGroup.LayoutParams.WrapContent);

            constraintSet.Connect(separator.AsNative().Id, ConstraintSet.Top, questsListView.Id, ConstraintSet.Bottom, Constants.Padding2);
            constraintSet.Connect(separator.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            constraintSet.Connect(separator.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            constraintSet.Connect(separator.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding2);
            constraintSet.ConstrainHeight(separator.AsNative().Id, 1.dp());

            constraintSet.ApplyTo(layout);


            //Do not clip: show shadow from child view
            layout.SetClipToPadding(false);
            layout.SetClipChildren(false);
            questsListView.SetClipToPadding(false);
            questsListView.SetClipChildren(false);
        }


        private void UpdateUINative()
        {
            // Gone rather than Invisible, so a collapsed list takes no space and the separator
            // moves up under the title.
            questsListView.Visibility = Collapsed ? ViewStates.Gone : ViewStates.Visible;
            superPowersTitleButton.Icon = Icon.Image(Collapsed ? "chevron-down" : "chevron-up", 25, BrandColour.Stone2);
        }

        public bool Collapsed
        {
            get { return _collapsed; }
            // Every assignment, even of the same value, refreshes the list visibility and the
            // chevron.
            set {

                _collapsed = value;
                UpdateUINative();
            }
        }

        private void Initialise()
        {
            superPowersTitleButton = this.CreateView<TitleButton>(view =>
            {
                view.TextColour = BrandColour.Stone1;
                view.HighlightedTextColour = BrandColour.Stone1;

                view.Icon = Icon.Image("chevron-up", 25, BrandColour.Stone2);
                view.Text = category.GroupTitle;
                // Each tap inverts Collapsed through the setter, so the list and icon follow.
                view.Actioned += (a, b) =>
                {
                    this.Collapsed = !this.Collapsed;
                };
            });

            separator = this.CreateView<IContainerView>(view =>
            {
                view.BackgroundColour = BrandColour.GreyBorder;
            });

            // One MiniQuestView per quest, in category order.
            foreach (var quest in category.Quests.ToList())
            {

                var option = new MiniQuestView(quest);

                if (option != null)
                {
                    views.Add(option);
                }
            }
        }
    }
}
