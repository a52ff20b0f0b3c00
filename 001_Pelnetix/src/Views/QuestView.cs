/*
 * Builds a quest section with an upper-cased quest title, a hidden "lock" icon beside it and an
 * empty container below them that subclasses can reach. The constructor stores the quest, level
 * and app data, then runs InitialiseViews, AddSubviews and SetConstraints in that order, because
 * each step reads what the one before it made. The subviews must exist before they are added, and
 * the inner ConstraintLayout must exist before the constraints refer to its Id. All three steps
 * are virtual, so a subclass can replace any of them.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using Autofac;
using AndroidX.ConstraintLayout.Widget;

using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Controllers;
using Pelnetix.Models;

namespace Pelnetix.Views
{
    public class QuestView : XContainerView
    {
        private ConstraintLayout layout;
        public IAppData AppData;
        public Quest Quest;
        public Level Level;
        protected ILabel questTitle;
        protected IImageView titleIcon;
        protected IContainerView containerView;

        /// <summary>
        /// Quest must be non-null before InitialiseViews runs, because the title reads Quest.Title.
        /// The three virtual setup methods are called from here, so a subclass override runs before
        /// that subclass's own constructor body and cannot rely on fields set there.
        /// </summary>
        public QuestView(IAppData appData, Quest quest,Level level = null) : base(App.Activity)
        {
            Quest = quest;
            Level = level;
            AppData = appData;
            InitialiseViews();
            AddSubviews();
            SetConstraints();
        }

        public virtual void AddSubviews()
        { 
            // The views go into an inner ConstraintLayout that fills this view, because a
            // ConstraintSet can only position the children of a ConstraintLayout.
            this.layout = new ConstraintLayout(Context);  
            this.layout.Id = View.GenerateViewId();

            this.layout.AddViews(this.questTitle.AsNative(),
                this.titleIcon.AsNative(),
                this.containerView.AsNative());
            this.AddView(layout, ConstraintLayout.LayoutParams.MatchParent, ConstraintLayout.LayoutParams.MatchParent);
            // Clipping is turned off on this view, the inner layout and the container. Content of
            // the container can then draw outside the bounds of all three levels. If it were left
            // on at any one level, the content would still be cut there.
            this.SetClipChildren(false);
            this.SetClipToPadding(false);
            this.ClipToOutline = false;
            this.layout.SetClipChildren(false);
            this.layout.SetClipToPadding(false);
            this.layout.ClipToOutline = false;

            this.containerView.AsNative<XContainerView>().SetClipChildren(false);
            this.containerView.AsNative<XContainerView>().SetClipToPadding(false);
            this.containerView.AsNative<XContainerView>().ClipToOutline = false;
        }

        public virtual void SetConstraints()
        {
            var set = new ConstraintSet();

            set.Connect(questTitle.AsNative().Id, (int)ConstraintSet.Top, this.layout.Id, (int)ConstraintSet.Top);
            // The title sits at the top-left with a left margin of twice Constants.Padding2. The
            // icon is attached to the title's right edge with Constants.Padding between them.
            set.Connect(questTitle.AsNative().Id, (int)ConstraintSet.Left, this.layout.Id, (int)ConstraintSet.Left, Constants.Padding2*2);
            set.ConstrainHeight(questTitle.AsNative().Id, ConstraintSet.WrapContent);

            set.Connect(titleIcon.AsNative().Id, (int)ConstraintSet.Top, this.layout.Id, (int)ConstraintSet.Top);
            set.Connect(titleIcon.AsNative().Id, (int)ConstraintSet.Left, questTitle.AsNative().Id, (int)ConstraintSet.Right, Constants.Padding);
            set.ConstrainHeight(titleIcon.AsNative().Id, ConstraintSet.WrapContent);
            set.ConstrainWidth(titleIcon.AsNative().Id, ConstraintSet.WrapContent);

            // The container hangs 5dp below the icon's bottom, not the title's. It stretches
            // across the full width and is pinned to the layout's bottom.
            set.Connect(containerView.AsNative().Id, (int)ConstraintSet.Top, titleIcon.AsNative().Id, (int)ConstraintSet.Bottom, 5.dp());
            set.Connect(containerView.AsNative().Id, (int)ConstraintSet.Left, this.layout.Id, (int)ConstraintSet.Left);
            set.Connect(containerView.AsNative().Id, (int)ConstraintSet.Right, this.layout.Id, (int)ConstraintSet.Right);
            set.Connect(containerView.AsNative().Id, (int)ConstraintSet.Bottom, this.layout.Id, (int)ConstraintSet.Bottom);
            set.ConstrainHeight(this.containerView.AsNative().Id, ConstraintSet.WrapContent);

            set.ApplyTo(this.layout);

            titleIcon.IsHidden = true;
        }

        public virtual void InitialiseViews()
        {
             questTitle = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(12);
                view.TextColour = BrandColour.Stone2;

                view.VerticalGravity = VerticalGravity.Centre;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.MaximumLines = 0;
                view.Text = Quest.Title.ToUpper();
            });

            titleIcon = this.CreateView<IImageView>(view =>
            {
                view.Image = Icon.Image("lock", 24, BrandColour.Stone2);
                view.ScaleMode = ImageScaleMode.Fit;
                view.IsHidden = true;
            });

            this.containerView = this.CreateView<IContainerView>();
        }
    }
}
