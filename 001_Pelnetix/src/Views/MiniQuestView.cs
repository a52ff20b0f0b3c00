/*
 * Builds a rounded, raised Android card for one quest and changes which parts of it show based on
 * the user's progress on that quest. The constructor first creates every child view in Initialise.
 * It then adds them to a ConstraintLayout, nests the lock overlay inside the start button,
 * positions everything in SetConstraints and sets visibility in UpdateUINative. Image downloads
 * are posted to run later. Status is read from the user's stored quest records each time it is
 * used, so the card only reflects new progress when UpdateUINative runs again.
 */
using System;
using System.Linq;
using AndroidX.ConstraintLayout.Widget;
using Android.Content;
using Android.Views;
using Android.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using DroidExtensions = WelbeBex.Xplat.UI.Droid.DroidExtensions;
namespace Pelnetix.Views {
    /// <summary>
    /// A card for a single quest. Its child views are created once, and afterwards only their
    /// visibility and the card's tap handler change with the quest's status.
    /// </summary>
    public class MiniQuestView : XControl {
        /// <summary>
        /// The card's only direct child. Every other view is placed in it, except the lock overlay,
        /// which is placed inside startButton.
        /// </summary>
        ConstraintLayout constraintLayout;
        /// <summary>
        /// The quest shown. Its ID is matched against the user's records to work out Status, and
        /// its first level supplies the progress steps and the tap targets.
        /// </summary>
        Quest Quest;
        IImageView headerImage;
        /// <summary>
        /// Transparent tap area laid exactly over headerImage. It opens the quest video.
        /// </summary>
        XControl playButton;
        ILabel title;
        ILabel description;
        /// <summary>
        /// Sits in the same slot under the description as progressView and the completion row.
        /// UpdateUINative shows only one of these at a time.
        /// </summary>
        BigButton startButton;
        IImageView lockIcon;
        /// <summary>
        /// Round dark backing for lockIcon, placed at the end of startButton.
        /// </summary>
        IContainerView iconContainer;
        MiniQuestProgressView progressView;
        ILabel completionLabel;
        IImageView completionIcon;
        IContainerView badgeIconBG;
        IImageView badgeIcon;
        IContainerView containerView;
        /// <summary>
        /// Initialise must run first, because every later step reads the child fields it fills in.
        /// </summary>
        public MiniQuestView(Quest quest) : base(App.Activity) {
            this.Quest = quest;
            Initialise();
            constraintLayout = new ConstraintLayout(App.Activity);
            constraintLayout.Id = View.GenerateViewId();
            constraintLayout.Id = View.GenerateViewId();
            constraintLayout.SetBackgroundColor(WelbeBex.Xplat.UI.Colour.White);
            // The -1 width and height are Android's match-parent value, so the card fills this
            // control apart from the side margins.
            this.AddView(constraintLayout,-1,-1,(FrameLayout.LayoutParams config)=>{config.SetMargins(Constants.Padding2,0,Constants.Padding2,0);});
            // Children added later draw on top when they have the same elevation, so playButton
            // lands over headerImage and badgeIcon over badgeIconBG.
            constraintLayout.AddViews(
                this.description.AsNative(),
                this.title.AsNative(),
                this.headerImage.AsNative(),
                this.playButton.AsNative(),
                this.startButton.AsNative(),
                this.progressView,
                this.completionLabel.AsNative(),
                this.completionIcon.AsNative(),
                this.badgeIconBG.AsNative(),
                this.badgeIcon.AsNative());
            
            // The start button is 58dp tall, so 10dp top and bottom margins leave the container
            // 38dp high. Its width is dp(58) minus dp(20), which is also about 38dp, so the
            // container is a square held at the button's end.
            this.startButton.AsNative<BigButton>().AddView(iconContainer.AsNative(),DroidExtensions.dp(58)-DroidExtensions.dp(20),-1,(FrameLayout.LayoutParams config)=>{
                config.Gravity = GravityFlags.End;
                config.SetMargins(DroidExtensions.dp(10),DroidExtensions.dp(10),DroidExtensions.dp(10),DroidExtensions.dp(10));
            });
            
            // The 5dp margin on every side leaves the lock image about 28dp square inside the 38dp
            // circle.
            this.iconContainer.AsNative<XContainerView>().AddView(this.lockIcon.AsNative(),-1,-1,(FrameLayout.LayoutParams config)=>{
                config.SetMargins(DroidExtensions.dp(5),DroidExtensions.dp(5),DroidExtensions.dp(5),DroidExtensions.dp(5));
            });
            constraintLayout.SetClipChildren(false);
            constraintLayout.SetClipToPadding(false);
            // ClipToOutline on the next lines trims the card and all its children to 15dp rounded
            // corners. Without it, the header image's square corners would show.
            constraintLayout.OutlineProvider =  new RoundedCornerOutlineProvider(DroidExtensions.dp(15));
            constraintLayout.Elevation = DroidExtensions.dp(4);
            constraintLayout.ClipToOutline = true;
            // A 29dp radius is half of the 58dp size set in SetConstraints, so the badge backing
            // is drawn as a circle.
            this.badgeIconBG.AsNative().OutlineProvider =  new RoundedCornerOutlineProvider(DroidExtensions.dp(29));
            this.badgeIconBG.AsNative().ClipToOutline = true;
            this.badgeIcon.AsNative().OutlineProvider =  new RoundedCornerOutlineProvider(DroidExtensions.dp(19));
            this.badgeIcon.AsNative().Elevation = DroidExtensions.dp(4);
            this.badgeIcon.AsNative().ClipToOutline = true;
            
            // The radius is half of the 38dp container's side, which turns the square into a
            // circle.
            this.iconContainer.AsNative().OutlineProvider = new RoundedCornerOutlineProvider((DroidExtensions.dp(58)-DroidExtensions.dp(20))/2);
            this.iconContainer.AsNative().ClipToOutline = true;
            // Raises the lock and its backing in z order so they draw above the button's own
            // surface, which may have its own elevation.
            this.lockIcon.AsNative().SetZ(100);
            this.iconContainer.AsNative().SetZ(100);
            // The constraints refer to child IDs, so they can only be applied after all children
            // have been added to constraintLayout above.
            SetConstraints();
            UpdateUINative();
            // Posting puts the image downloads off until after the constructor has finished and
            // the view has had a chance to attach.
            Post(LoadImages);
            
        }
        /// <summary>
        /// Builds the whole layout in one ConstraintSet and applies it to constraintLayout. The
        /// header is fixed at the top, with title and description stacked under it. Three
        /// alternatives share the area below the description: the start button, the progress bar
        /// and the completion row. Each of them ties both its top and bottom edge, so a
        /// fixed-height view is centred between the description and the card's bottom.
        /// </summary>
        void SetConstraints(){
            var constraintSet = new ConstraintSet();
            var currentView = this.constraintLayout;
            constraintSet.Connect(this.headerImage.AsNative().Id, ConstraintSet.Top, currentView.Id, ConstraintSet.Top);
            constraintSet.Connect(this.headerImage.AsNative().Id, ConstraintSet.Left, currentView.Id, ConstraintSet.Left);
            constraintSet.Connect(this.headerImage.AsNative().Id, ConstraintSet.Right, currentView.Id, ConstraintSet.Right);
            constraintSet.ConstrainHeight(this.headerImage.AsNative().Id, DroidExtensions.dp(230));
            
            
            // All four edges are tied to the header, so the play tap area covers exactly the 230dp
            // image.
            constraintSet.Connect(this.playButton.AsNative().Id, ConstraintSet.Top, this.headerImage.AsNative().Id, ConstraintSet.Top);
            constraintSet.Connect(this.playButton.AsNative().Id, ConstraintSet.Left, this.headerImage.AsNative().Id, ConstraintSet.Left);
            constraintSet.Connect(this.playButton.AsNative().Id, ConstraintSet.Right, this.headerImage.AsNative().Id, ConstraintSet.Right);
            constraintSet.Connect(this.playButton.AsNative().Id, ConstraintSet.Bottom, this.headerImage.AsNative().Id, ConstraintSet.Bottom);
            
            constraintSet.Connect(this.title.AsNative().Id, ConstraintSet.Top, this.headerImage.AsNative().Id, ConstraintSet.Bottom,Constants.Padding);
            constraintSet.Connect(this.title.AsNative().Id, ConstraintSet.Left, currentView.Id, ConstraintSet.Left,Constants.Padding);
            constraintSet.Connect(this.title.AsNative().Id, ConstraintSet.Right, currentView.Id, ConstraintSet.Right,Constants.Padding);
            constraintSet.ConstrainHeight(this.title.AsNative().Id, ConstraintSet.WrapContent);
            
            constraintSet.Connect(this.description.AsNative().Id, ConstraintSet.Top, this.title.AsNative().Id, ConstraintSet.Bottom,Constants.Padding);
            constraintSet.Connect(this.description.AsNative().Id, ConstraintSet.Left, currentView.Id, ConstraintSet.Left,Constants.Padding);
            constraintSet.Connect(this.description.AsNative().Id, ConstraintSet.Right, currentView.Id, ConstraintSet.Right,Constants.Padding);
            constraintSet.ConstrainHeight(this.description.AsNative().Id, ConstraintSet.WrapContent);
            
            constraintSet.Connect(this.startButton.AsNative().Id, ConstraintSet.Top, this.description.AsNative().Id, ConstraintSet.Bottom,Constants.Padding);
            constraintSet.Connect(this.startButton.AsNative().Id, ConstraintSet.Left, currentView.Id, ConstraintSet.Left,Constants.Padding);
            constraintSet.Connect(this.startButton.AsNative().Id, ConstraintSet.Right, currentView.Id, ConstraintSet.Right,Constants.Padding);
            constraintSet.Connect(this.startButton.AsNative().Id, ConstraintSet.Bottom, currentView.Id, ConstraintSet.Bottom,Constants.Padding);
            constraintSet.ConstrainHeight(this.startButton.AsNative().Id, DroidExtensions.dp(58));
            
            // Unlike the start button, the progress view has no side margins and runs the full
            // width of the card.
            constraintSet.Connect(this.progressView.Id,ConstraintSet.Top, this.description.AsNative().Id, ConstraintSet.Bottom,Constants.Padding);
            constraintSet.Connect(this.progressView.Id,ConstraintSet.Left, currentView.Id, ConstraintSet.Left);
            constraintSet.Connect(this.progressView.Id,ConstraintSet.Right, currentView.Id, ConstraintSet.Right);
            constraintSet.Connect(this.progressView.Id,ConstraintSet.Bottom, currentView.Id, ConstraintSet.Bottom,Constants.Padding);
            constraintSet.ConstrainHeight(this.progressView.Id, DroidExtensions.dp(45));
            
            constraintSet.Connect(this.completionIcon.AsNative().Id, ConstraintSet.Top, this.description.AsNative().Id, ConstraintSet.Bottom,Constants.Padding);
            constraintSet.Connect(this.completionIcon.AsNative().Id, ConstraintSet.Left, currentView.Id, ConstraintSet.Left,Constants.Padding);
            constraintSet.Connect(this.completionIcon.AsNative().Id, ConstraintSet.Bottom, currentView.Id, ConstraintSet.Bottom,Constants.Padding);
            constraintSet.ConstrainHeight(this.completionIcon.AsNative().Id, DroidExtensions.dp(24));
            constraintSet.ConstrainWidth(this.completionIcon.AsNative().Id, DroidExtensions.dp(24));
            
            // The label takes the icon's vertical centre, so the 24dp check and the text line up
            // on one row.
            constraintSet.CenterVertically(this.completionLabel.AsNative().Id, this.completionIcon.AsNative().Id);
            constraintSet.Connect(this.completionLabel.AsNative().Id, ConstraintSet.Left, this.completionIcon.AsNative().Id, ConstraintSet.Right,Constants.Padding);
            constraintSet.Connect(this.completionLabel.AsNative().Id, ConstraintSet.Right, currentView.Id, ConstraintSet.Right,Constants.Padding);
            constraintSet.ConstrainHeight(this.completionLabel.AsNative().Id, ConstraintSet.WrapContent);
            
            // Pins a 58dp badge backing 8dp inside the card's top-right corner, on top of the
            // header image.
            constraintSet.Connect(this.badgeIconBG.AsNative().Id, ConstraintSet.Top, currentView.Id, ConstraintSet.Top,DroidExtensions.dp(8));
            constraintSet.Connect(this.badgeIconBG.AsNative().Id, ConstraintSet.Right, currentView.Id, ConstraintSet.Right,DroidExtensions.dp(8));
            constraintSet.ConstrainHeight(this.badgeIconBG.AsNative().Id, DroidExtensions.dp(58));
            constraintSet.ConstrainWidth(this.badgeIconBG.AsNative().Id, DroidExtensions.dp(58));
                
            // Ties all four edges to the backing with 5dp margins, keeping the badge image centred
            // and inset inside the circle.
            constraintSet.Connect(this.badgeIcon.AsNative().Id, ConstraintSet.Top, this.badgeIconBG.AsNative().Id, ConstraintSet.Top,DroidExtensions.dp(5));
            constraintSet.Connect(this.badgeIcon.AsNative().Id, ConstraintSet.Right, this.badgeIconBG.AsNative().Id, ConstraintSet.Right,DroidExtensions.dp(5));
            constraintSet.Connect(this.badgeIcon.AsNative().Id, ConstraintSet.Left, this.badgeIconBG.AsNative().Id, ConstraintSet.Left,DroidExtensions.dp(5));
            constraintSet.Connect(this.badgeIcon.AsNative().Id, ConstraintSet.Bottom, this.badgeIconBG.AsNative().Id, ConstraintSet.Bottom,DroidExtensions.dp(5));
            
            constraintSet.ApplyTo(currentView);
        }
        /// <summary>
        /// Null or empty URLs are skipped, which leaves the grey background set in Initialise
        /// showing in place of an image.
        /// </summary>
        void LoadImage(string url) {
            if (!String.IsNullOrEmpty(url)) {
                
                this.headerImage.SetImageFromURL(url);
            }
        }
        void LoadBadgeImage(string url) {
            if (!String.IsNullOrEmpty(url)) {
                
                this.badgeIcon.SetImageFromURL(url);
            }
        }
        
        /// <summary>
        /// Shows one bottom section per status. NotStarted and Locked show the start button,
        /// InProgress shows the progress bar, and Complete shows the completion row and the badge.
        /// Only Complete attaches ViewActioned, so a tap on the card itself opens the quest's first
        /// step only once the quest is finished. For standard events, removing a handler that was
        /// never added does nothing. A status not listed here leaves the visibility as it was.
        /// </summary>
        void UpdateUINative() {
            switch (Status) {
                case Status.NotStarted:
                case Status.Locked:
                    this.completionIcon.AsNative().Visibility = ViewStates.Gone;
                    this.completionLabel.AsNative().Visibility = ViewStates.Gone;
                    this.progressView.AsNative().Visibility = ViewStates.Gone;
                    this.startButton.AsNative().Visibility = ViewStates.Visible;
                    this.badgeIcon.AsNative().Visibility = ViewStates.Gone;
                    this.badgeIconBG.AsNative().Visibility = ViewStates.Gone;
                    Actioned -= ViewActioned;
                    break;
                case Status.InProgress:
                    this.completionIcon.AsNative().Visibility = ViewStates.Gone;
                    this.completionLabel.AsNative().Visibility = ViewStates.Gone;
                    this.progressView.AsNative().Visibility = ViewStates.Visible;
                    this.startButton.AsNative().Visibility = ViewStates.Gone;
                    this.badgeIcon.AsNative().Visibility = ViewStates.Gone;
                    this.badgeIconBG.AsNative().Visibility = ViewStates.Gone;
                    Actioned -= ViewActioned;
                    break;
                case Status.Complete:
                    this.completionIcon.AsNative().Visibility = ViewStates.Visible;
                    this.completionLabel.AsNative().Visibility = ViewStates.Visible;
                    this.progressView.AsNative().Visibility = ViewStates.Gone;
                    this.startButton.AsNative().Visibility = ViewStates.Gone;
                    this.badgeIcon.AsNative().Visibility = ViewStates.Visible;
                    this.badgeIconBG.AsNative().Visibility = ViewStates.Visible;
                    Actioned += ViewActioned;
                    break;
            }
                
        }
        /// <summary>
        /// Looks up the user's record whose ID, turned into a string, equals Quest.ID. If there is
        /// no record, the quest counts as Locked, and otherwise it takes the record's status. The
        /// property is worked out fresh on every read, not stored.
        /// </summary>
        Status Status {
            get {
                if (App.UserData.Quests.FirstOrDefault(q => q.ID.ToString() == Quest.ID) == null)
                    return Status.Locked;
                return App.UserData.Quests.FirstOrDefault(q => q.ID.ToString() == Quest.ID).Status;
            }
        }
        bool IsLockedQuest {
            get {
                return Status == Status.Locked;
            }
        }
        /// <summary>
        /// Creates each child view and gives it its quest-specific content. Later steps in the
        /// constructor rely on every field here being set.
        /// </summary>
        void Initialise() {
            this.headerImage = this.CreateView<IImageView>(view =>{
                view.ScaleMode = ImageScaleMode.AspectFill;
                view.BackgroundColour = BrandColour.GreyBorder;
                
            });
            this.playButton = this.CreateView<XControl>(view=>{
                view.Actioned += PlayVideoActioned;
                // Without a video URL, the tap area is both hidden and disabled, so
                // PlayVideoActioned is only reached when a URL exists.
                view.IsHidden = String.IsNullOrEmpty(Quest.VideoURL);
                view.Enabled = !String.IsNullOrEmpty(Quest.VideoURL);
            });
            this.title = this.CreateView<ILabel>(label =>{
                label.Font = BrandFont.MuliExtraBold(16);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                label.Text = Quest.Title;
            });
            this.description = this.CreateView<ILabel>(label =>{
                label.Font = BrandFont.MuliRegular(16);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                label.Text = Quest.Content;
                
                
            });
            this.startButton = this.CreateView<BigButton>(button =>{
                button.Text = "GET STARTED";
                // The button's style comes from the quest's own colour string, so each quest's
                // start button matches its theme.
                var colour = Colour.FromString(Quest.ColorHexString);
                
                button.Style = colour.ButtonStyleForColour();
                
                
                button.Actioned += delegate {
                    // Opens the first level, so Quest.Levels must hold at least one entry.
                    FlowManager.Shared.LevelSelected(this.Quest.Levels[0]);
                };
            });
           
            this.completionLabel = this.CreateView<ILabel>(label =>{
                label.Font = BrandFont.MuliSemiBold(16);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                label.Text = "MINI QUEST COMPLETE";
                
                
            });
            this.completionIcon = this.CreateView<IImageView>(view =>{
                view.Image = Icon.Image("check-circle",25,BrandColour.Electric);
                view.ScaleMode = ImageScaleMode.AspectFit;
            });
            this.lockIcon =  this.CreateView<IImageView>(view=>{
                view.ScaleMode = ImageScaleMode.AspectFit;
                view.Image = Icon.Image("lock",25,Colour.White);
                // The lock overlay's visibility is decided only here, from the status at
                // construction. Locked quests show the same start button as NotStarted, with this
                // lock added.
                view.IsHidden = !IsLockedQuest;
            });
            this.iconContainer =  this.CreateView<IContainerView>(view=>{
                view.BackgroundColour = BrandColour.Stone1.WithAlpha(0.64);
                view.IsHidden = !IsLockedQuest;
            });
            this.containerView = this.CreateView<IContainerView>(view => {
                view.BackgroundColour = Colour.White;
            });
            // The progress bar is built from the steps of the first level only.
            this.progressView = new MiniQuestProgressView(Quest.Levels[0].Steps.ToList());
            this.badgeIcon = this.CreateView<IImageView>(view =>{
                view.ScaleMode = ImageScaleMode.AspectFit;
            });
            
            this.badgeIconBG = this.CreateView<IContainerView>(view =>{
                view.BackgroundColour = Colour.White.WithAlpha(0.8);
            });
            
        }
        /// <summary>
        /// Both calls read Quest, and Quest.Badge must not be null for the badge URL to be read.
        /// </summary>
        void LoadImages() {
            LoadImage(Quest.ImageURL);
            LoadBadgeImage(Quest.Badge.BadgeImageURL);
        }
        void ViewActioned(object sender, EventArgs e) {
            // Opens the first step of the first level. FirstOrDefault on Levels gives null when
            // there are no levels, and the following .Steps would then fail. The step passed on is
            // null when that level has no steps.
            FlowManager.Shared.StepSelected(this.Quest.Levels.FirstOrDefault().Steps.FirstOrDefault());
        }
        void PlayVideoActioned(object sender, EventArgs e) {
            // Starts the video player from the app's current activity with the quest's video URL.
            Extensions.OpenVideoPlayerActivity(App.Activity,Quest.VideoURL);
        }
        
    }
}
