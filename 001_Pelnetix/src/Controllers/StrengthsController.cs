/*
 * Builds an Android screen that shows the user's first five and last five strengths in a list,
 * under a title, a subtitle with an inline link and a two-tab bar. The constructor slices the two
 * lists, and CreateViews builds the title, tab bar and list with its binder. AddSubviewsNative
 * then adds those same views to the layout, so it depends on CreateViews having assigned them
 * first. Tab changes swap the binder's list and update the list view. A share button sends the
 * public profile URL, and an optional start position is scrolled to shortly after the screen
 * appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Widget;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Controllers
{
    public class StrengthsController : ViewController
    {
        ConstraintLayout layout;
        NestedScrollView scrollView;

        XLabel subtitle;
        ILabel title;

        /// <summary>
        /// Both lists are taken from App.UserData.Strengths in its stored order. With fewer than
        /// ten strengths the two lists overlap. With three strengths, for example, each list holds
        /// all three.
        /// </summary>
        List<Strength> topStrengths;
        List<Strength> bottomStrengths;

        MaterialTabBar reviewTabBar;
        ICollectionView strengthsReviewCollectionView;
        ICollectionViewLayout strengthsReviewCollectionLayout;
        StrengthsReviewBinder strengthsReviewBinder;
        /// <summary>
        /// Null means the screen opens at the top. Otherwise its Row is clamped against the list
        /// when the screen appears.
        /// </summary>
        Position? scrollsToPosition;

        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();

            AddSubviewsNative();
            ConfigureConstraintsNative();
        }

        private void AddSubviewsNative()
        {
            // Ids are generated here and later below because ConstraintSet connects views only by
            // id.
            layout = new ConstraintLayout(Activity);
            layout.Id = Android.Views.View.GenerateViewId();

            scrollView = new NestedScrollView(Activity);
            scrollView.Id = Android.Views.View.GenerateViewId();

            subtitle = CreateView<XLabel>(view =>
            {
                view.Font = Pelnetix.BrandFont.MuliRegular(16);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = Pelnetix.BrandColour.FieldTextDark;
            });

            (new View[] {
                title.AsNative(),
                subtitle.AsNative(),
                reviewTabBar.AsNative(),
                strengthsReviewCollectionView.AsNative(),
            }).AddViews(layout);

            // -1 is MatchParent for width and height. The layout fills the scroll view, and the
            // scroll view fills the controller's root view.
            scrollView.AddView(layout, -1, -1);
            View.AddView(scrollView, -1, -1);
        }

        private void ConfigureConstraintsNative()
        {
            // Stacks the views vertically in the order title, subtitle, tab bar, list. The title
            // and subtitle are inset by Padding2 on both sides, while the tab bar and list span
            // the full width.
            ConstraintSet cs = new ConstraintSet();

            cs.Connect(
                    title.AsNative().Id,
                    (int)ConstraintSet.Top,
                    layout.Id,
                    (int)ConstraintSet.Top,
                    Constants.Padding2);

            cs.Connect(
                    title.AsNative().Id,
                    (int)ConstraintSet.Right,
                    layout.Id,
                    (int)ConstraintSet.Right,
                    Constants.Padding2);

            cs.Connect(
                    title.AsNative().Id,
                    (int)ConstraintSet.Left,
                    layout.Id,
                    (int)ConstraintSet.Left,
                    Constants.Padding2);

            cs.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

            cs.Connect(
                    subtitle.AsNative().Id,
                    (int)ConstraintSet.Top,
                    title.AsNative().Id,
                    (int)ConstraintSet.Bottom,
                    Constants.Padding2);

            cs.Connect(
                    subtitle.AsNative().Id,
                    (int)ConstraintSet.Right,
                    layout.Id,
                    (int)ConstraintSet.Right,
                    Constants.Padding2);

            cs.Connect(
                    subtitle.AsNative().Id,
                    (int)ConstraintSet.Left,
                    layout.Id,
                    (int)ConstraintSet.Left,
                    Constants.Padding2);

            cs.ConstrainHeight(subtitle.AsNative().Id, ConstraintSet.WrapContent);

            cs.Connect(
                    reviewTabBar.AsNative().Id,
                    (int)ConstraintSet.Top,
                    subtitle.AsNative().Id,
                    (int)ConstraintSet.Bottom,
                    Constants.Padding);

            cs.Connect(
                    reviewTabBar.AsNative().Id,
                    (int)ConstraintSet.Left,
                    layout.Id,
                    (int)ConstraintSet.Left);

            cs.Connect(
                    reviewTabBar.AsNative().Id,
                    (int)ConstraintSet.Right,
                    layout.Id,
                    (int)ConstraintSet.Right);

            // The tab bar gets a fixed height. The title, subtitle and list wrap their content
            // instead.
            cs.ConstrainHeight(reviewTabBar.AsNative().Id, 48.dp());

            cs.Connect(
                strengthsReviewCollectionView.AsNative().Id,
                (int)ConstraintSet.Top,
                reviewTabBar.AsNative().Id,
                (int)ConstraintSet.Bottom,
                Constants.Padding);

            cs.Connect(
                strengthsReviewCollectionView.AsNative().Id,
                (int)ConstraintSet.Left,
                layout.Id,
                (int)ConstraintSet.Left);

            cs.Connect(
                strengthsReviewCollectionView.AsNative().Id,
                (int)ConstraintSet.Right,
                layout.Id,
                (int)ConstraintSet.Right);

            // The list's bottom is pinned to the layout bottom while its height wraps content.
            // This lets the layout, and so the scroll view, grow with the number of rows.
            cs.Connect(
                strengthsReviewCollectionView.AsNative().Id,
                (int)ConstraintSet.Bottom,
                layout.Id,
                (int)ConstraintSet.Bottom);

            cs.ConstrainHeight(strengthsReviewCollectionView.AsNative().Id, ConstraintSet.WrapContent);

            // Nothing set on cs takes effect until it is applied to the layout.
            cs.ApplyTo(layout);
        }

        private void ScrollToTopNative()
        {
            // Smoothly scrolls the outer scroll view back to its origin.
            scrollView.SmoothScrollTo(0, 0);
        }

        private void ShareStrengthsNative()
        {
            // Sends the URL as a plain-text ACTION_SEND intent. It is started directly on the
            // activity, without wrapping it in a chooser.
            var share = new Intent();
            share.SetAction(Intent.ActionSend);
            share.PutExtra(Intent.ExtraText, App.UserData.User.PublicProfileURL);
            share.SetType("text/plain");
            Activity.StartActivity(share);
        }

        private void SetAttributedLinkNative(string text, string[] links)
        {
            // The single action highlights the substring "here" in the subtitle in Orange1 and
            // opens the user's StrengthsProfile in a web view when tapped. links.Merge pairs the
            // link words with these actions.
            var actions = new ClickableSpanAction[] {
                new ClickableSpanAction(() => subtitle.AsNative<Android.Widget.TextView>().HighlightSubstring("here",
                Pelnetix.BrandColour.Orange1,
                Pelnetix.BrandColour.Orange1.WithAlpha(0.5),
                () => {
                    this.OpenWebViewController("Strengths Profile", App.UserData.User.StrengthsProfile);
                })),
            };

            var allActions = links.Merge(actions);

            // The base text colour is set before the spannable text is applied, so the text
            // outside the link is FieldTextDark.
            subtitle.SetTextColor(Pelnetix.BrandColour.FieldTextDark);
            subtitle.AsNative<Android.Widget.TextView>().SetSpannableTextWithLink(text, Pelnetix.BrandColour.Orange1, allActions);
        }

        public StrengthsController(Position? scrollsToPosition = null) : base()
        {
            this.scrollsToPosition = scrollsToPosition;

            topStrengths = App.UserData.Strengths.Take(5).ToList();
            bottomStrengths = App.UserData.Strengths.TakeLast(5).ToList();
        }

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();

            CreateViews();
        }

        public override void OnAfterViewLoadedShared()
        {
            base.OnAfterViewLoadedShared();

            SetAttributedLinkNative("Here are the details of your top and bottom 5 VIA Character Strengths.\nView your full VIA Character summary here", new string[] { "here" });
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);
            AnalyticsHelper.LogScreenView("Strengths");

            // The scroll runs after a 0.25 delay, and only the default branch exists, so Section
            // is ignored and section 0 is always used. For example, with 5 rows and Row 7,
            // maxIndex is 4 and the index becomes 4. Row -2 gives 0, and an empty list also gives
            // index 0.
            if (scrollsToPosition.HasValue)
            {
                Async.DoAfter(0.25, () =>
                {
                    switch (scrollsToPosition.Value.Section)
                    {

                        default:
                            var rowCount = strengthsReviewBinder.GetItemCount(0);

                            var maxIndex = Math.Max(0, rowCount - 1);
                            var actualIndex = Math.Max(0, Math.Min(scrollsToPosition.Value.Row, maxIndex));
                            var actualPosition = new Position(0, actualIndex);

                            strengthsReviewCollectionView.ScrollToPosition(actualPosition, true);
                            break;
                    }
                });
            }
        }

        void CreateViews()
        {
            View.BackgroundColour = Pelnetix.BrandColour.Blank;

            // The share button is placed as the navigation bar's right item. Tapping it goes
            // through ShareStrengths to the native send intent.
            var shareButton = CreateView<IImageButton>(view =>
            {
                view.BackgroundColour = Colour.Transparent;
                view.Image = Image.FromBundle("icon_share");
                view.Actioned += ShareStrengths;
            });

            NavigationItem.RightBarButtonItem = new XBarButtonItem
            {

                CustomView = shareButton
            };

            title = CreateView<ILabel>(view =>
            {
                view.Font = Pelnetix.BrandFont.MuliBold(24);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = Pelnetix.BrandColour.FieldTextDark;
                view.Text = "Superpowers";
            });

            // Tab index 0 ("TOP 5") and any other index map to the top and bottom lists in
            // SegmentChanged.
            reviewTabBar = CreateView<MaterialTabBar>(view =>
            {
                view.Items = new string[] { "TOP 5", "BOTTOM 5" };
                view.SelectedItemTintColour = Pelnetix.BrandColour.Orange1;
                view.UnSelectedItemTintColour = Pelnetix.BrandColour.Stone3;
                view.TintColour = Pelnetix.BrandColour.Orange1;
                view.BottomLineColour = Pelnetix.BrandColour.Stone3;
                view.SegmentChanged += SegmentChanged;
            });

            strengthsReviewCollectionLayout = new VerticalTableLayout(null);

            strengthsReviewCollectionView = CreateView<XCollectionView>(cv =>
            {
                cv.BackgroundColour = Colour.Transparent;
                cv.Layout = strengthsReviewCollectionLayout;
                cv.WrapContent = true;
            });

            // The binder starts on the top list, which is the one that tab index 0 maps to.
            strengthsReviewBinder = new StrengthsReviewBinder(topStrengths);
            // Any row action reloads the whole list rather than a single row.
            strengthsReviewBinder.RowActioned += (object sender, EventArgs e) =>
            {
                strengthsReviewCollectionView.Reload();
            };

            strengthsReviewCollectionView.Adapter = new XCollectionViewAdapter(strengthsReviewBinder);
        }

        /// <summary>
        /// Only index 0 selects Top. Every other index selects Bottom.
        /// </summary>
        void SegmentChanged(object sender, TabBarItemSelectedEventArgs e) =>
            SwitchToMode(e.Index == 0 ? StrengthType.Top : StrengthType.Bottom);

        void SwitchToMode(StrengthType mode)
        {
            switch (mode)
            {
                case StrengthType.Top:
                    // The binder's list field is replaced directly, so the binder reads the new
                    // list for every row after this.
                    strengthsReviewBinder.strengths = topStrengths;
                    break;
                case StrengthType.Bottom:
                    strengthsReviewBinder.strengths = bottomStrengths;
                    break;
            }

            // Update is given a snapshot array of the chosen list, an empty completion callback,
            // and true.
            var newStrengths = strengthsReviewBinder.strengths.ToArray();
            strengthsReviewCollectionView.Update(newStrengths, () => { }, true);
        }

        void ShareStrengths(object sender, EventArgs e) => ShareStrengthsNative();
    }
}
