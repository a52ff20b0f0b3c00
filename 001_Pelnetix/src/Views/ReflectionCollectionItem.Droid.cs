/*
 * Builds a white, rounded card for a group of user reflections: a coloured tag naming the quest
 * level or "General reflection", one or all reflections as title/description label pairs, a "Show
 * more"/"Show less" link and the newest creation date. Bind reads UserReflections and Quests,
 * picks the header text and colour, then calls ReloadReflections. That method makes fresh labels
 * into two parallel lists and hands them to ReloadReflectionsUINative, which rebuilds the vertical
 * container and moves the date label depending on whether the link is shown. Assigning
 * ShouldShowAllReflections repeats that rebuild at once, and the link itself only raises
 * ShowMoreInfoActioned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using DroidExtensions = WelbeBex.Xplat.UI.Droid.DroidExtensions;

namespace Pelnetix.Views
{
    public class ReflectionCollectionItem : XCollectionViewItem
    {
        ConstraintLayout layout;

        LinearLayout headerContainer;

        LinearLayout reflectionsContainer;
        /// <summary>
        /// Parallel to reflectionsDescriptions: index i in both lists belongs to the same
        /// reflection, and ReloadReflectionsUINative reads them by that shared index.
        /// </summary>
        List<ILabel> reflectionsTitles = new List<ILabel>();
        List<ILabel> reflectionsDescriptions = new List<ILabel>();

        public List<UserReflection> UserReflections;
        public List<Quest> Quests;
        /// <summary>
        /// Raised with the whole UserReflections list, not a single item, wrapped in
        /// ActionLoggedEventArgs.
        /// </summary>
        public EventHandler<ActionLoggedEventArgs> DeleteButtonActioned;
        public Action ShowMoreInfoActioned;

        ILabel lastEditTitle;
        IImageButton editButton;
        PaddedLabel reflectionType;
        ITextButton showMore;

        bool _shouldShowAllReflections;

        public ReflectionCollectionItem(Context context) : base(context)
        {
            // Also creates reflectionType through InitViewsNative, so AddViews can place it in
            // headerContainer.
            InitialiseViews();

            layout = new ConstraintLayout(context);
            layout.Id = View.GenerateViewId();

            headerContainer = new LinearLayout(App.Activity);
            headerContainer.Orientation = Orientation.Horizontal;
            headerContainer.Id = View.GenerateViewId();

            reflectionsContainer = new LinearLayout(App.Activity);
            reflectionsContainer.Orientation = Orientation.Vertical;
            reflectionsContainer.Id = View.GenerateViewId();

            AddViews();
            ConfigureConstraints();
        }

        /// <summary>
        /// Built directly as a native PaddedLabel rather than through CreateView, with 10dp side
        /// and 2dp vertical insets and 5dp rounded corners so it reads as a coloured tag.
        /// </summary>
        void InitViewsNative()
        {
            reflectionType = new PaddedLabel(Context);
            reflectionType.MaximumLines = 0;
            reflectionType.Padding = new EdgeInsets(DroidExtensions.dp(10), DroidExtensions.dp(2), DroidExtensions.dp(10), DroidExtensions.dp(2));
            reflectionType.Font = BrandFont.MuliBold(16);
            reflectionType.TextColour = Colour.White;
            reflectionType.BackgroundColour = BrandColour.Orange1;
            reflectionType.ClipToOutline = true;
            reflectionType.OutlineProvider = new RoundedCornerOutlineProvider(DroidExtensions.dp(5));
        }

        public void AddViews()
        {
            headerContainer.AddView(reflectionType, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            layout.AddViews(editButton.AsNative(),
                            lastEditTitle.AsNative(),
                            headerContainer,
                            reflectionsContainer,
                            showMore.AsNative());

            View.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            ClipToOutline = true;
            OutlineProvider = new RoundedCornerOutlineProvider(DroidExtensions.dp(15));
            Elevation = DroidExtensions.dp(4);
        }

        /// <summary>
        /// Stacks header, reflections, link and date from top to bottom, with the header's right
        /// edge stopping half a padding short of the 25dp square delete button in the top-right
        /// corner. The link-to-date connection made here is replaced whenever
        /// ShouldShowMoreInfoButtonNative runs.
        /// </summary>
        void ConfigureConstraints()
        {
            var set = new ConstraintSet();

            set.Connect(editButton.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding);
            set.Connect(editButton.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding);
            set.ConstrainHeight(editButton.AsNative().Id, DroidExtensions.dp(25));
            set.ConstrainWidth(editButton.AsNative().Id, DroidExtensions.dp(25));

            set.Connect(headerContainer.Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding);
            set.Connect(headerContainer.Id, ConstraintSet.Right, editButton.AsNative().Id, ConstraintSet.Left, Constants.PaddingHalfed);
            set.Connect(headerContainer.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding);
            set.ConstrainHeight(headerContainer.Id, ConstraintSet.WrapContent);

            set.Connect(reflectionsContainer.Id, ConstraintSet.Top, headerContainer.Id, ConstraintSet.Bottom);
            set.Connect(reflectionsContainer.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding);
            set.Connect(reflectionsContainer.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding);
            set.ConstrainHeight(reflectionsContainer.Id, ConstraintSet.WrapContent);

            set.Connect(showMore.AsNative().Id, ConstraintSet.Top, reflectionsContainer.Id, ConstraintSet.Bottom, Constants.Padding);
            set.Connect(showMore.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding);
            set.ConstrainHeight(showMore.AsNative().Id, ConstraintSet.WrapContent);

            set.Connect(lastEditTitle.AsNative().Id, ConstraintSet.Top, showMore.AsNative().Id, ConstraintSet.Bottom, Constants.Padding);
            set.Connect(lastEditTitle.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding);
            set.Connect(lastEditTitle.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding);
            set.ConstrainHeight(lastEditTitle.AsNative().Id, ConstraintSet.WrapContent);

            set.ApplyTo(layout);
        }

        void ReloadReflectionsUINative(List<UserReflection> reflections)
        {
            // Clears the views from any earlier reload so only the current label pairs remain.
            reflectionsContainer.RemoveAllViews();
            for (var i = 0; i < reflections.Count(); i++)
            {
                // The first title sits Padding below the header; each later title gets 36dp so
                // separate reflections are spaced apart, while a description sits 8dp under its
                // own title.
                var topPadding = i == 0 ? Constants.Padding : DroidExtensions.dp(36);
                reflectionsContainer.AddView(reflectionsTitles[i].AsNative(), ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, (config) =>
                {
                    config.TopMargin = topPadding;
                });
                reflectionsContainer.AddView(reflectionsDescriptions[i].AsNative(), ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, (config) =>
                {
                    config.TopMargin = DroidExtensions.dp(8);
                });
            }
            // Depends on the full UserReflections count, not the shown subset, so with two
            // reflections the link stays visible while only one is displayed.
            ShouldShowMoreInfoButtonNative(UserReflections.Count > 1);
        }

        void ShouldShowMoreInfoButtonNative(bool shouldShow)
        {
            showMore.AsNative().Visibility = shouldShow ? ViewStates.Visible : ViewStates.Gone;
            // Clones the current constraints so only the date label's top link changes and
            // everything else from ConfigureConstraints is kept.
            var set = new ConstraintSet();
            set.Clone(layout);
            set.Clear(lastEditTitle.AsNative().Id, ConstraintSet.Top);
            if (shouldShow)
            {
                set.Connect(lastEditTitle.AsNative().Id, ConstraintSet.Top, showMore.AsNative().Id, ConstraintSet.Bottom, DroidExtensions.dp(30));
            }
            else
            {
                // With the link Gone, the date attaches directly under the reflections with
                // Padding2 instead of leaving a 30dp gap below an invisible view.
                set.Connect(lastEditTitle.AsNative().Id, ConstraintSet.Top, reflectionsContainer.Id, ConstraintSet.Bottom, Constants.Padding2);
            }

            set.ApplyTo(layout);
        }

        public bool ShouldShowAllReflections
        {
            get => _shouldShowAllReflections;
            // Rebuilds all reflection labels immediately, so UserReflections must already hold at
            // least one item when this is assigned.
            set
            {
                _shouldShowAllReflections = value;
                ReloadReflections();
            }
        }

        void InitialiseViews()
        {
            DynamicDimension = DimensionType.Height;
            BackgroundColour = Colour.White;

            lastEditTitle = this.CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;

                view.TextColour = BrandColour.Stone3;
                view.Font = BrandFont.MuliSemiBold(14);
            });

            editButton = this.CreateView<IImageButton>(view =>
            {
                // This icon button is the delete control despite its field name; Bind hides it for
                // reflections tied to a quest step.
                view.Image = Icon.Image("delete", 25, BrandColour.Stone2);
                view.ScaleMode = WelbeBex.Xplat.UI.ImageScaleMode.Fit;
                view.Actioned += (s, e) =>
                {
                    DeleteButtonActioned?.Invoke(this, new ActionLoggedEventArgs(UserReflections));
                };
            });

            showMore = this.CreateView<ITextButton>(label =>
            {
                label.Font = BrandFont.MuliRegular(16);
                label.TextColour = BrandColour.Stone3;
                label.Actioned += MoreInfoActioned;
                label.BorderColour = Colour.Transparent;
                label.BackgroundColour = Colour.Transparent;
                label.HighlightedBackgroundColour = Colour.Transparent;
                label.HighlightedTextColour = BrandColour.Stone2;
                label.SetUnderlinedAttributedButtonText("Show more", BrandColour.Stone3, (Color)BrandColour.Stone3.WithAlpha(0.5));
            });

            InitViewsNative();
        }

        public override void Bind()
        {
            // Sorts by CreationDate and takes the last, so the label shows the newest reflection's
            // date; an empty UserReflections throws here.
            lastEditTitle.Text = UserReflections.OrderBy(r => r.CreationDate).Last().GetCreationDateFormatted();

            ReloadReflections();

            // Finds the first quest with a level containing a step whose ID equals the first
            // reflection's GroupId, skipping null Levels or Steps; no match means a general
            // reflection.
            var quest = Quests.FirstOrDefault(q => q.Levels?.FirstOrDefault(l => l.Steps?.FirstOrDefault(m => m.ID == UserReflections.First().GroupId) != null) != null);

            if(quest != null)
            {
                var stepDetail = quest.Levels.FirstOrDefault(l => l.Steps?.FirstOrDefault(m => m.ID == UserReflections.First().GroupId) != null);
                // Repeats the search to get the matching level, e.g. quest title "Calm" with level
                // Number 2 gives "Calm L2".
                reflectionType.Text = $"{quest.Title} L{stepDetail.Number}";
                editButton.IsHidden = true;
            }
            else
            {
                reflectionType.Text = "General reflection";
                editButton.IsHidden = false;
            }

            // Quest reflections use the quest's own hex colour for the tag; general ones fall back
            // to Orange1.
            reflectionType.BackgroundColour = quest != null ? Colour.FromString(quest.ColorHexString) : BrandColour.Orange1;
        }

        public override void Unbind()
        {
        }

        void ReloadReflections()
        {
            reflectionsTitles.Clear();
            reflectionsDescriptions.Clear();

            // When collapsed only the first reflection in list order is shown, which is not
            // necessarily the newest one used for the date label.
            var reflections = ShouldShowAllReflections ? UserReflections : new List<UserReflection> { UserReflections.First() };

            foreach (var reflection in reflections)
            {
                var title = this.CreateView<ILabel>(view =>
                {
                    view.MaximumLines = 0;
                    view.HorizontalGravity = HorizontalGravity.Left;

                    view.TextColour = BrandColour.Stone1;
                    view.Font = BrandFont.MuliExtraBold(14);
                    view.Text = reflection.Title;
                });
                reflectionsTitles.Add(title);

                var description = this.CreateView<ILabel>(view =>
                {
                    view.MaximumLines = 0;
                    view.HorizontalGravity = HorizontalGravity.Left;

                    view.TextColour = BrandColour.Stone1;
                    view.Font = BrandFont.MuliRegular(18);
                    // Each tag is followed by ". " and then the content, e.g. tags
                    // ["Calm","Focus"] with content "Good day" gives "Calm. Focus. Good day".
                    var tags = "";
                    foreach (var tag in reflection.Tags)
                        tags += tag + ". ";
                    view.Text = tags + reflection.Content;
                });
                reflectionsDescriptions.Add(description);
            }



            // The link text follows the current state, so tapping it shows "Show less" once
            // everything is expanded.
            showMore.SetUnderlinedAttributedButtonText(ShouldShowAllReflections ? "Show less" : "Show more", BrandColour.Stone3, (Color)BrandColour.Stone3.WithAlpha(0.5));
            ReloadReflectionsUINative(reflections);
        }

        void MoreInfoActioned(object sender, EventArgs e)
        {
            // Called without a null check, so ShowMoreInfoActioned must be assigned before the
            // link can be tapped.
            ShowMoreInfoActioned.Invoke();
        }
    }
}
