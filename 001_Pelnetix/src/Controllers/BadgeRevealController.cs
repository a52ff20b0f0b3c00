/*
 * Shows an Android screen after a completion that reveals the badge earned for a quest. The screen
 * fades in over the quest's theme colour, grows and fades a white circle behind the badge while
 * the badge image fades in, and plays a sound. The constructor finds the badge by the quest's ID.
 * OnViewLoadedShared creates and styles the views and starts the fade. OnViewLoadedNative arranges
 * those same views in a scroll view, so they must exist before it runs. OnAfterViewLoadedShared
 * wires the buttons and starts the reveal, and the buttons then pass control to the parent
 * CompletionControllerSwitcher or to FlowManager.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Pelnetix.Models;
using Pelnetix.Services;
using Pelnetix.Views;
using WelbeBex.Graphics;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using AndroidX.Core.Widget;

namespace Pelnetix.Controllers
{
    public class BadgeRevealController : ViewController
    {
        private NestedScrollView scrollView;
        private LinearLayout contentStack;

        /// <summary>
        /// The user's badge whose Id equals the quest's ID, or null when none matches; the
        /// subtitles read its title and content directly.
        /// </summary>
        private readonly Badge badge;
        private readonly Quest quest;
        private readonly Level level;
        private readonly CompletionType completionType;

        IImageView compassImage;
        XLabel title;
        IImageView imageView;
        XLabel subtitle;
        XLabel subtitle2;
        private XTextButton hintHelpLabel;
        BigButton levelButton;
        BigButton doneButton;
        XContainerView rippleView;

        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();

            scrollView = new NestedScrollView(Activity);
            // FillViewport stretches the content to at least the screen height, so short content
            // still fills the quest-coloured page.
            scrollView.FillViewport = true;

            contentStack = new LinearLayout(Activity);
            contentStack.Orientation = Orientation.Vertical;
            contentStack.SetGravity(GravityFlags.CenterHorizontal);
            // Clipping is turned off on this stack and on the image frame because the ripple
            // scales to 120% of its 200dp box (240dp) and would otherwise be cut at the parent
            // edges.
            contentStack.SetClipChildren(false);
            contentStack.SetClipToPadding(false);
            contentStack.ClipToOutline = false;
            
            contentStack.AddView(compassImage.AsNative(), DroidExtensions.dp(48), DroidExtensions.dp(48), layout =>
            {
                layout.TopMargin = Constants.Padding;
                layout.Gravity = GravityFlags.Center;
            });
            contentStack.AddView(title, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, layout =>
            {
            });

            var rippleImageFrameLayout = new FrameLayout(Activity);
            rippleImageFrameLayout.SetClipChildren(false);
            rippleImageFrameLayout.SetClipToPadding(false);
            rippleImageFrameLayout.ClipToOutline = false;

            // A 100dp corner radius on a 200dp square gives a full circle, and ClipToOutline makes
            // the white fill follow that circle as it scales.
            rippleView.OutlineProvider = new RoundedCornerOutlineProvider(DroidExtensions.dp(100));
            rippleView.ClipToOutline = true;

            // The ripple is added before the badge image, so the FrameLayout draws the image on
            // top of the white circle.
            rippleImageFrameLayout.AddView(rippleView, DroidExtensions.dp(200), DroidExtensions.dp(200), layout =>
            {
                layout.Gravity = GravityFlags.Center;
            });
            rippleImageFrameLayout.AddView(imageView.AsNative(), DroidExtensions.dp(200), DroidExtensions.dp(200), layout =>
            {
                layout.Gravity = GravityFlags.Center;
            });
            
            contentStack.AddView(rippleImageFrameLayout, DroidExtensions.dp(200), DroidExtensions.dp(200), layout =>
            {
                layout.TopMargin = Constants.Padding2;
            });
            contentStack.AddView(subtitle, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, layout =>
            {
                layout.TopMargin = Constants.Padding;
            });
            contentStack.AddView(subtitle2, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, layout =>
            {
                layout.TopMargin = Constants.Padding;
            });
            contentStack.AddView(hintHelpLabel, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, layout =>
            {
                layout.TopMargin = Constants.Padding;
            });
            contentStack.AddView(levelButton, ViewGroup.LayoutParams.MatchParent, DroidExtensions.dp(58), layout =>
            {
                layout.TopMargin = Constants.Padding;
            });
            contentStack.AddView(doneButton, LinearLayout.LayoutParams.WrapContent, DroidExtensions.dp(44), layout =>
            {
                layout.TopMargin = Constants.Padding;
                // The extra bottom margin keeps the Done button clear of the scroll view's lower
                // edge when the content is taller than the screen.
                layout.BottomMargin = Constants.PaddingDoubled * 2;
            });

            scrollView.AddView(contentStack, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, layout =>
            {
                layout.LeftMargin = Constants.PaddingDoubled;
                layout.TopMargin = Constants.PaddingDoubled;
                layout.RightMargin = Constants.PaddingDoubled;
                layout.BottomMargin = Constants.PaddingDoubled;
            });
            View.AddView(scrollView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        private void LoadImage(string url)
        {
            // A null or empty URL leaves the image empty, but StartRipple still fades the empty
            // image view in.
            if (!string.IsNullOrEmpty(url))
            {
                imageView.SetImageFromURL(url);
            }
        }

        private void AnimateViewNative()
        {
            // Fades the whole screen from the alpha 0 set in OnViewLoadedShared up to fully opaque
            // over 500 ms.
            View.Animate().SetDuration(500).Alpha(1).Start();
        }
        
        private void StartRipple()
        {
            // Scale and alpha run as separate calls with the same 800 ms duration, so the circle
            // grows to 1.2 times its size and fades to nothing while the badge image, which starts
            // at alpha 0, fades in.
            rippleView.AsNative().Animate().ScaleX(1.2f).SetDuration(800).Start();
            rippleView.AsNative().Animate().ScaleY(1.2f).SetDuration(800).Start();
            rippleView.AsNative().Animate().Alpha(0).SetDuration(800).Start();
            imageView.AsNative().Animate().Alpha(1).SetDuration(800).Start();
        }

        public BadgeRevealController(Pelnetix.Models.Quest quest, Pelnetix.Models.Level level, CompletionType type)
        {
            // Matches badges to the quest by comparing badge Id with quest ID, and keeps the first
            // match.
            badge = App.UserData.Badges.FirstOrDefault(f => f.Id == quest.ID);

            this.quest = quest;
            this.level = level;

            completionType = type;
        }

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();

            View.Alpha = 0;
            View.BackgroundColour = quest.ThemeColour();
            title = CreateView<XLabel>(view =>
            {
                // The newline splits the title across two lines.
                view.Text = "Mini quest\nbadge";
                view.MaximumLines = 0;
                view.TextColour = Colour.White;
                view.Font = BrandFont.MuliBold(20);
                view.HorizontalGravity = HorizontalGravity.Center;
            });
            compassImage = CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.AspectFit;
                view.Image = Image.FromBundle("compass");
            });
            imageView = CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.AspectFit;
                // Starts the badge image transparent so StartRipple can fade it in.
                view.AsNative().Alpha = 0;
                
            });
            subtitle = CreateView<XLabel>(view =>
            {
                view.Text = "You've earned a " + badge.BadgeTitle;
                view.MaximumLines = 0;
                view.TextColour = Colour.White;
                view.Font = BrandFont.MuliBold(14);
                view.HorizontalGravity = HorizontalGravity.Center;
            });
            subtitle2 = CreateView<XLabel>(view =>
            {
                view.Text = badge.BadgeContent;
                view.MaximumLines = 0;
                view.TextColour = Colour.White;
                view.Font = BrandFont.MuliRegular(14);
                view.HorizontalGravity = HorizontalGravity.Center;
            });
            rippleView = CreateView<XContainerView>(view =>
                {
                    view.BackgroundColour = Colour.White;
                }
            );

            levelButton = CreateView<BigButton>(view =>
        {
            view.HighlightedTextColour = Colour.White.WithAlpha(0.4);
            view.Style = ButtonStyle.TransparentWhiteBorder;
            view.TextColour = Colour.White;
            // This test must stay the same as the one in LevelButtonOnActioned, so the button text
            // matches what the tap does. The partner schedule is offered only while the partner is
            // enabled, today is before its expiry, and schedule text is present.
            if (App.UserData.Partner.Enabled && DateTime.Today < App.UserData.Partner.Expires && !string.IsNullOrEmpty(App.UserData.Partner.ScheduleRtf))
            {
                view.Text = "VIEW SCHEDULE";
                return;
            }
            view.Text = "START NEXT MINI QUEST";
        });

            doneButton = CreateView<BigButton>(view =>
            {
                view.Text = "DONE";
                view.TextColour = Colour.White;
                view.HighlightedTextColour = Colour.White.WithAlpha(0.4);
                view.Style = ButtonStyle.TransparentWhite;
            });

            hintHelpLabel = CreateView<XTextButton>(view =>
            {
                view.SetUnderlinedAttributedButtonText("What's this?", Colour.White, ((Color)Colour.White.WithAlpha(0.5)));
                view.TextColour = Colour.White;
                view.Font = BrandFont.MuliRegular(14);
                view.BackgroundColour = Colour.Transparent;
                view.HighlightedBackgroundColour = Colour.Transparent;
                view.HighlightedTextColour = Colour.White;
                view.BorderWidth = 0;
                // The hint button is wired here when it is created, not in
                // OnAfterViewLoadedShared, and it is not unsubscribed on unload.
                view.Actioned += WhatsThisActioned;
            });

            AnimateViewNative();
        }
        
        void WhatsThisActioned(object sender, EventArgs e)
        {
            // Looks up a fixed help page by Id; if no page has that Id, the tap does nothing.
            var page = AppData.Pages.FirstOrDefault(p => p.Id == "104");

            if (page != null)
            {
                NavigationController controller = new NavigationController(new PageDetailController(page, true));
                PresentController(controller);
            }
        }

        public override void OnAfterViewLoadedShared()
        {
            base.OnAfterViewLoadedShared();

            // Handlers are attached here and detached in OnViewUnloadedShared, so loading the view
            // again does not stack duplicate handlers.
            doneButton.Actioned += DoneButtonOnActioned;
            levelButton.Actioned += LevelButtonOnActioned;

            // Reload runs only after the views exist, because it animates the ripple and image
            // views and sets the image.
            Reload();
        }

        public override void OnViewUnloadedShared()
        {
            base.OnViewUnloadedShared();

            doneButton.Actioned -= DoneButtonOnActioned;
            levelButton.Actioned -= LevelButtonOnActioned;
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);
            // questIndex is the quest's 1-based position in AppData.Quests, and becomes 0 when the quest is
            // not found (IndexOf returns -1). For example, the third quest at level 2 logs "Q3L2:
            // Completion - Mini Quest".
            var questIndex = AppData.Quests.ToList().IndexOf(quest) + 1;
            var levelNumber = level.Number;
            AnalyticsHelper.LogScreenView($"Q{questIndex}L{levelNumber}: Completion - Mini Quest");
        }
        private void Reload()
        {
            StartRipple();

            // The image URL is loaded after the animations start, so the image may arrive after it
            // has already started fading in.
            LoadImage(badge.BadgeImageURL);
            SoundsManager.Instance.PlaySound("sparkly_reveal");
        }

        void DoneButtonOnActioned(object sender, EventArgs e)
        {
            // A Status completion does not close the flow; it replaces this screen with a
            // GenericCompletionController in the same switcher. Every other completion type
            // dismisses the switcher with false.
            if(this.completionType == CompletionType.Status)
            {
                var completionController = new GenericCompletionController(quest, level, completionType);
                // The screen expects to be hosted by a CompletionControllerSwitcher, and both
                // branches call into it.
                var parentController = ParentController as CompletionControllerSwitcher;
                parentController.SwitchToViewController(completionController);
            }
            else
            {
                var parentController = ParentController as CompletionControllerSwitcher;
                parentController.Dismiss(false);
            }
        }

        void LevelButtonOnActioned(object sender, EventArgs e)
        {
            // When the partner schedule applies, the tap opens the schedule and skips the
            // dismissal and the next-level or next-quest navigation.
            if (App.UserData.Partner.Enabled && DateTime.Today < App.UserData.Partner.Expires && !string.IsNullOrEmpty(App.UserData.Partner.ScheduleRtf))
            {
                ViewScheduleOnActioned();
                return;
            }
          
            var parentController = ParentController as CompletionControllerSwitcher;
            // The switcher is dismissed first, and any follow-up navigation is queued with
            // Async.DoAfter so it runs later, not right away.
            parentController.Dismiss(true);

            if (completionType == CompletionType.Level)
            {
                // For example, finishing level 2 looks for level 3 in the same quest; if the quest
                // has no level with that number, nothing is queued.
                int nextLevelNumber = this.level.Number + 1;
                Level nextLevel = quest.Levels.FirstOrDefault(l => l.Number == nextLevelNumber);

                if (nextLevel != null)
                {
                    Async.DoAfter(1.0, () => FlowManager.Shared.LevelSelected(nextLevel));
                }
            }
            else if (completionType == CompletionType.Quest)
            {
                // The result is only tested for null. If AppData.Quests holds only this quest, no
                // tab switch happens; otherwise the app moves to tab 1 rather than to the quest
                // that was found.
                Quest nextQuest = AppData.Quests.Where(q => q != this.quest).FirstOrDefault();

                if (nextQuest != null)
                    Async.DoAfter(1.0, () => FlowManager.Shared.SwitchToTabBarChildController(1));
            }
        }

        private void ViewScheduleOnActioned()
        {
            var scheduleController = new ScheduleController();
            // Choosing a quest from the schedule closes this completion flow and then switches to
            // tab 2 for a mini quest or tab 1 otherwise.
            scheduleController.GoToQuestActioned += (_, isMiniQuest) =>
            {
                var parentController = ParentController as CompletionControllerSwitcher;
                parentController.Dismiss(true);
                Async.DoAfter(1.0, () => FlowManager.Shared.SwitchToTabBarChildController(isMiniQuest ? 2 : 1));
            };
            NavigationController controller = new NavigationController(scheduleController);
            // The schedule is shown over this screen inside its own NavigationController.
            PresentController(controller);
        }
    }
}
