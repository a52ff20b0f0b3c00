/*
 * Renders one status as a rounded, raised card. It has a 70dp image at the top right, a small
 * title and a large subtitle to its left, and a full-width description below. The constructor
 * creates the subviews, wraps them in an inner ConstraintLayout inside the item's View and then
 * constrains them. Bind copies the text and image URL from Status, and Unbind clears the image.
 * Setting IsActive dims or restores the card and rewrites the title from the number of completed
 * quest levels.
 */
using System;
using System.Linq;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Autofac;
using static Android.Views.ViewGroup;

using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Controllers;
using Pelnetix.Models;

namespace Pelnetix.Views
{
    public class StatusCollectionItem : XCollectionViewItem
    {
        private ConstraintLayout layout;
        public UserDataStatus Status;
        private bool _isActive;
        ILabel title;
        ILabel bigSubtitle;
        ILabel description;
        IImageView imageView;

        public StatusCollectionItem(Context context) : base(context)
        {
            this.InitialiseViews();
            // The layout must exist before AddViews and ConfigureConstraints, since both use it.
            // InitialiseViews runs first so that the subviews exist when AddViews reads them.
            this.layout = new ConstraintLayout(context);  
            this.layout.Id = View.GenerateViewId();
            this.AddViews();
            this.ConfigureConstraints();
        }

        public void AddViews()
        {
            this.layout.AddViews(title.AsNative(),
            bigSubtitle.AsNative(),
            description.AsNative(),
            imageView.AsNative());
            this.View.AddView(layout, LayoutParams.MatchParent, LayoutParams.MatchParent);

            // Clipping to a 15dp rounded outline trims the corners of the card's content. The same
            // outline shapes the shadow from the 4dp elevation.
            this.ClipToOutline = true;
            this.OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
            this.Elevation = 4.dp();
        }

        private void ConfigureConstraints()
        {
            var set = new ConstraintSet();
            var layout = this.layout;


            set.Connect(imageView.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding2);
            set.Connect(imageView.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            set.ConstrainWidth(imageView.AsNative().Id, WelbeBex.Xplat.UI.Droid.DroidExtensions.dp(70));
            set.ConstrainHeight(imageView.AsNative().Id, WelbeBex.Xplat.UI.Droid.DroidExtensions.dp(70));

            set.Connect(title.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding2);
            set.Connect(title.AsNative().Id, ConstraintSet.Right, imageView.AsNative().Id, ConstraintSet.Left, Constants.Padding2);
            set.Connect(title.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            set.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

            set.Connect(bigSubtitle.AsNative().Id, ConstraintSet.Top, title.AsNative().Id, ConstraintSet.Bottom, WelbeBex.Xplat.UI.Droid.DroidExtensions.dp(5));
            set.Connect(bigSubtitle.AsNative().Id, ConstraintSet.Right, imageView.AsNative().Id, ConstraintSet.Left, Constants.Padding2);
            set.Connect(bigSubtitle.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            set.ConstrainHeight(bigSubtitle.AsNative().Id, ConstraintSet.WrapContent);

            // The description's top follows the image's bottom, not the subtitle's. Its position
            // therefore depends only on the 70dp image height plus spacing, whatever the length of
            // the title text. It is the only view pinned to the layout's bottom.
            set.Connect(description.AsNative().Id, ConstraintSet.Top, imageView.AsNative().Id, ConstraintSet.Bottom, 5.dp());
            set.Connect(description.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            set.Connect(description.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            set.Connect(description.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding2);
            set.ConstrainHeight(description.AsNative().Id, ConstraintSet.WrapContent);
            
            set.ApplyTo(layout);
        }

        private void LoadImage(string url)
        {
            // A null or empty URL leaves whatever image the view already holds.
            if(!string.IsNullOrEmpty(url))
            {
                imageView.SetImageFromURL(url);
            }
        }

        void SetIsActiveNative(bool isActive)
        {
            // Inactive cards are drawn at 40% opacity.
            this.View.Alpha = isActive ? 1f : 0.4f;

            if (isActive)
            {
                title.Text = "Current status";
            }
            else
            {
                // Counts the levels with Status.Complete across every entry in
                // App.UserData.QuestLevels, not only those of this status.
                var levelsCompleted = App.UserData.QuestLevels.Count(l => l.Status == Pelnetix.Models.Status.Complete);
                // int.Parse throws if Status.Levels is null or not a whole number. Example: Levels
                // "5" with 3 completed gives 2 and "Complete 2 more levels". With 4 completed it
                // gives 1 and the singular "level". With 5 or more completed the result is 0 or
                // less, which shows "Completed".
                var levelsLeft = int.Parse(Status.Levels) - levelsCompleted;
                string oneOrTwo = levelsLeft > 1 ? "levels" : "level";
                if (levelsLeft > 0)
                {
                    title.Text = $"Complete {levelsLeft} more {oneOrTwo}";
                }
                else
                {
                    title.Text = "Completed";
                }
            }
        }

        /// <summary>
        /// Setting this updates the title and opacity straight away, so Status must be assigned
        /// before setting it to false. Bind never touches the title, so the title keeps the text
        /// from the last IsActive set, or "Current status" from creation.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return this._isActive;
            }
            set
            {
                this._isActive = value;
                this.SetIsActiveNative(this._isActive);
            }
        }

        void InitialiseViews()
        {
            this.DynamicDimension = DimensionType.None;
            this.BackgroundColour = Colour.White;

            imageView = this.CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.Fit;
            });

            title = this.CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone3;
                view.Font = BrandFont.MuliBold(13);

                view.Text = "Current status";
            });

            bigSubtitle = this.CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone1;
                view.Font = BrandFont.MuliBold(24);
            });

            description = this.CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.VerticalGravity = VerticalGravity.Centre;
                view.TextColour = BrandColour.Stone2;
                view.Font = BrandFont.MuliRegular(14);
            });
        }

        /// <summary>
        /// Reads Status fields without null checks, so Status must be set before binding.
        /// </summary>
        public override void Bind()
        {
            description.Text = Status.Content;
            bigSubtitle.Text = Status.Title;
            LoadImage(Status.ImageURL);
        }
        public override void Unbind()
        {
            // LoadImage skips empty URLs, so clearing here means a card rebound to a status
            // without a URL shows no image instead of the earlier one.
            imageView.Image = null;
        }
    }
}
