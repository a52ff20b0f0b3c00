/*
 * Builds an Android screen that lists the user's sidekicks whose quest has any completed level,
 * and below them the quests whose LevelsUntilSidekickReveal still equals their level count. The
 * shared load hook creates the labels and collection views in CreateViews. The native load hook
 * then puts those views in a ConstraintLayout inside a NestedScrollView and pins them into one
 * vertical column. The native steps read views that only CreateViews assigns, so creation must
 * come first. OnAfterViewLoadedShared later attaches binders and adapters built from
 * AppData.Quests and App.UserData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Controllers
{
    public class SideKicksController : ViewController
    {
        /// <summary>
        /// Root container of the screen content: it is the scroll view's only child and the view
        /// that ConfigureConstraintsNative applies its ConstraintSet to.
        /// </summary>
        private AndroidX.ConstraintLayout.Widget.ConstraintLayout layout;
        /// <summary>
        /// Wraps layout so the whole stacked column scrolls as one; ScrollToTopNative scrolls it
        /// back to the origin.
        /// </summary>
        private AndroidX.Core.Widget.NestedScrollView scrollView;

        private WelbeBex.Xplat.UI.ILabel title;
        private WelbeBex.Xplat.UI.ILabel subtitle;
        private WelbeBex.Xplat.UI.ICollectionView sidekicksCollectionView;
        private WelbeBex.Xplat.UI.ICollectionViewLayout sidekicksCollectionLayout;
        /// <summary>
        /// Built in OnAfterViewLoadedShared; the row tap handler indexes its Sidekicks list by the
        /// tapped row to find the quest behind that row.
        /// </summary>
        private SideKicksBinder sidekicksBinder;

        private WelbeBex.Xplat.UI.ILabel remainingQuestsTitle;
        private WelbeBex.Xplat.UI.ICollectionView remainingQuestsCollectionView;
        private WelbeBex.Xplat.UI.ICollectionViewLayout remainingQuestsCollectionLayout;
        private RemainingQuestsBinder remainingQuestsBinder;

        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();

            // Views must be inside layout before constraints are built, because ConstraintSet
            // addresses them by Id and ApplyTo only affects children of layout.
            AddSubviewsNative();
            ConfigureConstraintsNative();
        }

        private void AddSubviewsNative()
        {
            // ConstraintSet refers to the parent by Id, so layout gets a generated Id before any
            // Connect call uses layout.Id.
            layout = new AndroidX.ConstraintLayout.Widget.ConstraintLayout(Activity);
            layout.Id = Android.Views.View.GenerateViewId();

            scrollView = new AndroidX.Core.Widget.NestedScrollView(Activity);
            scrollView.Id = Android.Views.View.GenerateViewId();

            // These fields are assigned only in CreateViews; if that has not run yet, they are
            // still null here.
            layout.AddViews(new Android.Views.View[]
            {
                title.AsNative(),
                subtitle.AsNative(),
                sidekicksCollectionView.AsNative(),
                remainingQuestsTitle.AsNative(),
                remainingQuestsCollectionView.AsNative()
            });

            // Both containers fill their parent in each direction: layout inside the scroll view,
            // and the scroll view inside the controller's root View.
            scrollView.AddView(layout, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
            View.AddView(scrollView, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);

            // The remaining-quests grid gets its section inset here, after the view is attached,
            // rather than in its initializer.
            remainingQuestsCollectionLayout.SectionInset = new WelbeBex.Xplat.UI.EdgeInsets(16, 0, 16, 0);
        }

        private void ConfigureConstraintsNative()
        {
            // Builds one vertical column: each view's Top connects to the Bottom of the view above
            // it, Start and End attach to the layout edges, and each height wraps its content.
            var constraints = new AndroidX.ConstraintLayout.Widget.ConstraintSet();

            // The three labels get a Constants.Padding2 margin on the top and on both sides.
            constraints.Connect(title.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Top,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Top, Constants.Padding2);
            constraints.Connect(title.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.End,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.End, Constants.Padding2);
            constraints.Connect(title.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Start,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Start, Constants.Padding2);
            constraints.ConstrainHeight(title.AsNative().Id, Android.Views.ViewGroup.LayoutParams.WrapContent);

            constraints.Connect(subtitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Top,
                title.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Bottom, Constants.Padding2);
            constraints.Connect(subtitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.End,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.End, Constants.Padding2);
            constraints.Connect(subtitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Start,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Start, Constants.Padding2);
            constraints.ConstrainHeight(subtitle.AsNative().Id, Android.Views.ViewGroup.LayoutParams.WrapContent);

            // The sidekick list connects to the layout edges with no side margin, so it spans the
            // full width, unlike the labels above it.
            constraints.Connect(sidekicksCollectionView.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Top,
                subtitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Bottom, Constants.Padding2);
            constraints.Connect(sidekicksCollectionView.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.End,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.End);
            constraints.Connect(sidekicksCollectionView.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Start,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Start);
            constraints.ConstrainHeight(sidekicksCollectionView.AsNative().Id, Android.Views.ViewGroup.LayoutParams.WrapContent);

            // The gap above this label is Constants.Padding, whereas the other vertical gaps use
            // Padding2.
            constraints.Connect(remainingQuestsTitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Top,
                sidekicksCollectionView.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Bottom, Constants.Padding);
            constraints.Connect(remainingQuestsTitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.End,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.End, Constants.Padding2);
            constraints.Connect(remainingQuestsTitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Start,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Start, Constants.Padding2);
            constraints.ConstrainHeight(remainingQuestsTitle.AsNative().Id, Android.Views.ViewGroup.LayoutParams.WrapContent);

            constraints.Connect(remainingQuestsCollectionView.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Top,
                remainingQuestsTitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Bottom, Constants.Padding2);
            constraints.Connect(remainingQuestsCollectionView.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.End,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.End);
            constraints.Connect(remainingQuestsCollectionView.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Start,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Start);
            // Only the last view is tied to the layout's bottom, which closes the vertical chain
            // so the content ends Constants.Padding below the grid.
            constraints.Connect(remainingQuestsCollectionView.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Bottom,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Bottom, Constants.Padding);
            constraints.ConstrainHeight(remainingQuestsCollectionView.AsNative().Id, Android.Views.ViewGroup.LayoutParams.WrapContent);

            // Applies the constraints to the children of layout; a view that was not added to
            // layout beforehand is not affected.
            constraints.ApplyTo(layout);
        }

        private void ScrollToTopNative()
        {
            scrollView.SmoothScrollTo(0, 0);
        }


        /// <summary>
        /// A quest qualifies when at least one of its levels has a user level state with Status
        /// Complete. It is recomputed on every read. For example, a quest with levels A, B and C
        /// where only B's state is Complete is included; if none of the three is Complete, it is
        /// excluded.
        /// </summary>
        private List<Models.Quest> sidekickQuests
        {
            get
            {
                return AppData.Quests.Where(q =>
                {
                    var completedLevels = q.Levels.Where(l =>
                    {
                        // The state is matched by comparing its ID, converted to a string, with
                        // the level's ID as text, so both sides must format identically to match.
                        var levelState = App.UserData.QuestLevels.FirstOrDefault(qs => qs.ID.ToString() == l.ID);
                        return levelState.Status == Models.Status.Complete;
                    });
                    if (completedLevels is null)
                    {
                        return false;
                    }
                    return completedLevels.Count() > 0;
                }).ToList();
            }
        }

        private List<Models.Sidekick> sidekicks
        {
            get
            {
                // Keeps the user's sidekicks whose QuestID matches a quest in sidekickQuests.
                // Because sidekickQuests is a property, the whole quest filter is rebuilt once for
                // each sidekick inside Any.
                return App.UserData.Sidekicks.Where(s => sidekickQuests.Any(q => q.ID == s.QuestID)).ToList();
            }
        }
        /// <summary>
        /// Set from the constructor; OnViewAppearedShared only checks whether it has a value.
        /// </summary>
        private Position? scrollsToPosition;

        public SideKicksController(Position? scrollsToPosition = default)
        {
            this.scrollsToPosition = scrollsToPosition;
        }

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();

            CreateViews();
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);

            // Runs on every appearance, so the screen view is logged each time and not only the
            // first time.
            AnalyticsHelper.LogScreenView("Sidekicks");

            if (scrollsToPosition.HasValue)
            {
                Async.DoAfter(0.25, () =>
                {
                });
            }
        }

        private void CreateViews()
        {
            View.BackgroundColour = BrandColour.Blank;

            // The three labels share MaximumLines 0, left gravity and the dark field text colour;
            // only the font and the text differ.
            title = CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliBold(24);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.FieldTextDark;
                view.Text = "My Sidekicks";
            });
            subtitle = CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(16);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.FieldTextDark;
                view.Text = "After completing all 5 levels of a skill you reveal one of your 6 sidekicks!";
            });

            // Each layout object is created before its collection view, so the CreateView callback
            // can assign it as cv.Layout.
            sidekicksCollectionLayout = new WelbeBex.Xplat.UI.Droid.VerticalTableLayout(null)
            {
                InteritemSpacing = 12,
                LineSpacing = 12,
            };

            sidekicksCollectionView = CreateView<WelbeBex.Xplat.UI.Droid.XCollectionView>(cv =>
            {
                cv.BackgroundColour = WelbeBex.Xplat.UI.Colour.Transparent;

                cv.Layout = sidekicksCollectionLayout;
                // WrapContent lets the view size itself to its items, which matches the
                // WrapContent height given to it in ConfigureConstraintsNative.
                cv.WrapContent = true;
            });

            remainingQuestsTitle = CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(16);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.FieldTextDark;
                view.Text = "Complete the remaining quests to complete your team!";
            });

            remainingQuestsCollectionLayout = new WelbeBex.Xplat.UI.Droid.GridLayout(null, 2)
            {
                InteritemSpacing = 16,
                LineSpacing = 16
            };

            remainingQuestsCollectionView = CreateView<WelbeBex.Xplat.UI.Droid.XCollectionView>(cv =>
            {
                cv.BackgroundColour = WelbeBex.Xplat.UI.Colour.Transparent;

                cv.Layout = remainingQuestsCollectionLayout;
                cv.WrapContent = true;
            });
        }

        public override void OnAfterViewLoadedShared()
        {
            base.OnAfterViewLoadedShared();

            // Binders are attached only here, after the views exist. This binder gets the filtered
            // sidekick list together with every quest.
            sidekicksBinder = new SideKicksBinder(sidekicks.ToList(), AppData.Quests.ToList());
            sidekicksBinder.RowActioned += (sender, e) =>
            {
                // e is cast to CollectionViewItemEventArgs to read the tapped row, which indexes
                // the binder's own Sidekicks list rather than re-running the sidekicks filter.
                var args = e as CollectionViewItemEventArgs;
                var sidekick = sidekicksBinder.Sidekicks[args.Position.Row];
                var quest = AppData.Quests.FirstOrDefault(q => q.ID == sidekick.QuestID);

                // The list is reloaded only when the tapped sidekick's quest reports its sidekick
                // as revealed; otherwise the tap changes nothing.
                if (quest.IsSidekickRevealed())
                {
                    sidekicksCollectionView.Reload();
                }
            };

            sidekicksCollectionView.Adapter = new WelbeBex.Xplat.UI.Droid.XCollectionViewAdapter(sidekicksBinder);

            // A quest is listed when LevelsUntilSidekickReveal equals its total level count. A
            // 5-level quest with 5 still to go is included, and one with 3 to go is excluded. This
            // binder receives all of the user's sidekicks, not the filtered list.
            remainingQuestsBinder = new RemainingQuestsBinder(App.UserData.Sidekicks.ToList(),
                AppData.Quests.Where(q => q.LevelsUntilSidekickReveal() == q.Levels.Count()).ToList());
            remainingQuestsBinder.RowActioned += (sender, e) => { };

            remainingQuestsCollectionView.Adapter = new WelbeBex.Xplat.UI.Droid.XCollectionViewAdapter(remainingQuestsBinder);
        }

        private void MoreInfoActioned(object sender, EventArgs e)
        {
        }
    }

}
