/*
 * Builds a collapsible "how this works" section: a title button sits above a ConstraintLayout. At
 * first the layout shows an intro Lottie clip, a question label and two buttons, while a four-page
 * ViewPager and its dot indicator stay hidden underneath. Tapping the title sets IsCollapsed to
 * false, which replays the intro segment and shows the layout. "SHOW ME" swaps the buttons, label
 * and intro for the pager and dots and plays the first panel, while "NO THANKS" collapses the
 * section; both record a Mixpanel event. Each page change plays that panel's animation and moves
 * the dots.
 */
using System;
using System.IO;
using System.Linq;
using Android.Content;
using AndroidX.ViewPager.Widget;
using Android.Widget;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Android.Views;
using Pelnetix.Controllers;
using AndroidX.ConstraintLayout.Widget;
using Com.Airbnb.Lottie;
using Pelnetix.Models;
using WelbeBex.Xplat;
using P = Android.Graphics.Color; // Prevent conflict between Android.Graphics.Color and WelbeBex.Xplat.UI.Colour

namespace Pelnetix.Views
{
    public class InfoPagesView : XContainerView
    {
        private ConstraintLayout constraintLayout;
		private LottieAnimationView initialAnimationView;
        private ViewPager pagerView;
        private PageControl pagerDots;
        private FrameLayout centeringView;
        private ITextButton title;
        private BigButton StartButton, EndButton;
        private ILabel initialLabel;

        /// Conditionally Sets a Callback to trigger if a starting Quest is selected
        public Level Level;

        private IContainerView containerView;

        /// <summary>
        /// The four panels share one animation file and take adjacent frame ranges, so paging steps
        /// through consecutive segments of it. Initialise fills in each panel's View, and the
        /// adapter and HandlePageChange index this array by pager position, so the order here is
        /// the page order.
        /// </summary>
        private Panel[] panels = new Panel[]
        {
            new Panel("animation_hodieicon_howitworks", Strings.SkillsQuestInfoDescription1, "00:00:00:00", "00:00:03:19", null),
            new Panel("animation_hodieicon_howitworks", Strings.SkillsQuestInfoDescription2, "00:00:03:20", "00:00:06:26", null),
            new Panel("animation_hodieicon_howitworks", Strings.SkillsQuestInfoDescription3, "00:00:06:27", "00:00:09:29", null),
            new Panel("animation_hodieicon_howitworks", Strings.SkillsQuestInfoDescription4, "00:00:09:30", "00:00:12:30", 10),
        };

        public InfoPagesView(Context context)
            : base(context)
        {
            // Must come first: title, initialLabel, both buttons and the panel views used below
            // are all created in Initialise and would still be null without it.
            Initialise();

			this.initialAnimationView = new LottieAnimationView(this.Context);
			// SetupAnimation is async void and returns to the constructor at its first await, so
			// the clip may still be loading when construction finishes.
			this.SetupAnimation();

            centeringView = new FrameLayout(context);
            pagerView = new ViewPager(context)
            {
                Id = View.GenerateViewId(),
                Adapter = new Adapter(panels),
            };
            // The event arguments are ignored; HandlePageChange reads the new position back from
            // pagerView.CurrentItem.
            pagerView.PageSelected += (a, b) => { HandlePageChange(); };
            // NumberOfPages comes from panels.Length, so the dot count always matches the page
            // count.
            pagerDots = new PageControl(context)
            {
                NumberOfPages = panels.Length,
                PageIndicatorTintColor = (P)Colour.FromString("#D4CFC9"),
                CurrentPageIndicatorTintColor = (P)BrandColour.Orange1,
            };

            constraintLayout = new ConstraintLayout(context);
            constraintLayout.Id = View.GenerateViewId();
            constraintLayout.Id = View.GenerateViewId();

            var container = new LinearLayout(this.Context) { Orientation = Orientation.Vertical };

            // -1 and -2 are Android's MatchParent and WrapContent, so the title fills the width at
            // its own height.
            container.AddView(title.AsNative(), -1, -2, config =>
            {
                config.SetMargins(Constants.Padding, Constants.Padding, Constants.Padding, Constants.Padding);
            });
            // Collapsing hides only this layout, so the title stays on screen as the way to expand
            // again.
            container.AddView(constraintLayout, -1, -2);

            this.AddView(container, -1, -1);

            // Every child must be added before SetConstraints runs, since the ConstraintSet is
            // applied to the layout's existing children.
            constraintLayout.AddViews(
                centeringView,
                EndButton.AsNative(),
                StartButton.AsNative(),
                pagerDots,
                pagerView,
                initialLabel.AsNative(),
			    initialAnimationView
            );

			this.SetConstraints();
        }

		/// <summary>
		/// The intro animation and the pager are both pinned to the layout top and overlap;
		/// ShowButtonsNative keeps only one of them visible at a time. The label hangs below the
		/// intro and the buttons below the label, while the dots hang below the pager; the buttons
		/// and the dots are all tied to the layout bottom.
		/// </summary>
		private void SetConstraints()
		{
			var constraintSet = new ConstraintSet();

			// Sets up the facade for all of the animations to smoothly transition from. The container has no constraints
			// prior to this, so they wont initially render
			constraintSet.Connect(this.centeringView.Id, ConstraintSet.Left, this.constraintLayout.Id, ConstraintSet.Left);
			constraintSet.Connect(this.centeringView.Id, ConstraintSet.Right, this.constraintLayout.Id, ConstraintSet.Right);
			constraintSet.Connect(this.centeringView.Id, ConstraintSet.Top, this.constraintLayout.Id, ConstraintSet.Top);

			constraintSet.Connect(this.initialAnimationView.Id, ConstraintSet.Top, this.constraintLayout.Id, ConstraintSet.Top, Constants.PaddingHalfed);
			constraintSet.Connect(this.initialAnimationView.Id, ConstraintSet.Left, this.constraintLayout.Id, ConstraintSet.Left);
			constraintSet.Connect(this.initialAnimationView.Id, ConstraintSet.Right, this.constraintLayout.Id, ConstraintSet.Right);
			constraintSet.ConstrainHeight(this.initialAnimationView.Id, DroidExtensions.dp(110));

			constraintSet.Connect(this.initialLabel.AsNative().Id, ConstraintSet.Top, this.initialAnimationView.Id, ConstraintSet.Bottom, Constants.Padding2);
			constraintSet.Connect(this.initialLabel.AsNative().Id, ConstraintSet.Left, this.constraintLayout.Id, ConstraintSet.Left, Constants.PaddingDoubled);
			constraintSet.Connect(this.initialLabel.AsNative().Id, ConstraintSet.Right, this.constraintLayout.Id, ConstraintSet.Right, Constants.PaddingDoubled);
			constraintSet.ConstrainHeight(this.initialLabel.AsNative().Id, ConstraintSet.WrapContent);

			constraintSet.Connect(pagerView.Id, ConstraintSet.Top, this.constraintLayout.Id, ConstraintSet.Top, Constants.PaddingHalfed);
			constraintSet.Connect(pagerView.Id, ConstraintSet.Left, this.constraintLayout.Id, ConstraintSet.Left);
			constraintSet.Connect(pagerView.Id, ConstraintSet.Right, this.constraintLayout.Id, ConstraintSet.Right);
			constraintSet.ConstrainHeight(pagerView.Id, DroidExtensions.dp(240));

			constraintSet.Connect(this.pagerDots.Id, ConstraintSet.Top, this.pagerView.Id, ConstraintSet.Bottom, Constants.PaddingHalfed);
			constraintSet.Connect(this.pagerDots.Id, ConstraintSet.Left, constraintLayout.Id, ConstraintSet.Left);
			constraintSet.Connect(this.pagerDots.Id, ConstraintSet.Right, constraintLayout.Id, ConstraintSet.Right);
			constraintSet.Connect(this.pagerDots.Id, ConstraintSet.Bottom, constraintLayout.Id, ConstraintSet.Bottom, Constants.Padding);
			constraintSet.ConstrainHeight(pagerDots.Id, DroidExtensions.dp(20));
			constraintSet.ConstrainWidth(pagerDots.Id, ConstraintSet.WrapContent);

			constraintSet.Connect(this.EndButton.AsNative().Id, ConstraintSet.Top, this.initialLabel.AsNative().Id, ConstraintSet.Bottom, Constants.PaddingHalfed);
            constraintSet.Connect(this.EndButton.AsNative().Id, ConstraintSet.Left, constraintLayout.Id, ConstraintSet.Left, Constants.Padding2);
            // EndButton's right edge and StartButton's left edge attach to the centering view,
            // each with a margin of half of Padding2, so the two buttons split the width with a
            // Padding2 gap between them.
            constraintSet.Connect(this.EndButton.AsNative().Id, ConstraintSet.Right, centeringView.Id, ConstraintSet.Left, Constants.Padding2 / 2);
            constraintSet.Connect(this.EndButton.Id, ConstraintSet.Bottom, constraintLayout.Id, ConstraintSet.Bottom, Constants.Padding);
			constraintSet.ConstrainHeight(this.EndButton.AsNative().Id, DroidExtensions.dp(58));

			constraintSet.Connect(this.StartButton.AsNative().Id, ConstraintSet.Top, this.initialLabel.AsNative().Id, ConstraintSet.Bottom, Constants.PaddingHalfed);
            constraintSet.Connect(this.StartButton.AsNative().Id, ConstraintSet.Right, constraintLayout.Id, ConstraintSet.Right, Constants.Padding2);
            constraintSet.Connect(this.StartButton.AsNative().Id, ConstraintSet.Left, centeringView.Id, ConstraintSet.Right, Constants.Padding2 / 2);
            constraintSet.Connect(this.StartButton.Id, ConstraintSet.Bottom, constraintLayout.Id, ConstraintSet.Bottom, Constants.Padding);
			constraintSet.ConstrainHeight(this.StartButton.AsNative().Id, DroidExtensions.dp(58));

			constraintSet.ApplyTo(constraintLayout);

            // A Gone child of a ConstraintLayout still anchors constraints but collapses to a
            // point, so the hidden centeringView resolves to the horizontal centre for the
            // buttons. The pager and dots start hidden so the intro state shows first.
            centeringView.Visibility = ViewStates.Gone;
            pagerDots.Visibility = ViewStates.Gone;
            pagerView.Visibility = ViewStates.Gone;
		}

        private int CurrentPanelNative => pagerView.CurrentItem;

		/// <summary>
		/// Reads Lottie/&lt;name&gt;.json from the app assets and passes the text to the intro
		/// view. A missing or unreadable asset is only logged and leaves the intro view with no
		/// animation.
		/// </summary>
		private async void SetupAnimation()
		{
			var animationName = "animation_hodieicon_howitworks";
			try
			{
				using var stream = new StreamReader(Android.App.Application.Context.Assets.Open("Lottie/" + animationName + ".json"));
				var json = await stream.ReadToEndAsync();

				this.initialAnimationView.SetAnimationFromJson(json, animationName);

			}
			catch (Exception ex)
			{
				Log.Debug($"Failed to load Lottie animation '{animationName}'.", ex);
			}
		}

		/// <summary>
		/// Turns the two frame markers into a progress range, limits playback to that range and
		/// plays, so only the opening segment of the clip runs. It is public and also runs every
		/// time the section is expanded.
		/// </summary>
		public void StartAnimation()
		{
			const string startFrame = "00:00:00:00";
			const string endFrame = "00:00:01:19";

			var progress = this.initialAnimationView.AnimationProgressForFrame(startFrame, endFrame);
			this.initialAnimationView.SetMinAndMaxProgress(progress.Item1, progress.Item2);
			this.initialAnimationView?.PlayAnimation();
		}

        private void ScrollToNextPanelNative()
        {
            // With four panels this advances only from pages 0 to 2; on the last page it does
            // nothing.
            if (pagerView.Adapter.Count - 1 > pagerView.CurrentItem)
            {
                var currentPosition = pagerView.CurrentItem;
                pagerView.SetCurrentItem(currentPosition + 1, true);
            }
        }

        private void ScrollToPreviousPanelNative()
        {
            // Stops at page 0, which lets StartHereActioned call it more times than needed.
            if (pagerView.CurrentItem > 0)
            {
                var currentPosition = pagerView.CurrentItem;
                pagerView.SetCurrentItem(currentPosition - 1, true);
            }
        }

        private void HandlePageChange()
        {
            panels[this.CurrentPanel].View.PlayAnimation();
            pagerDots.CurrentPage = this.CurrentPanel;
        }

        /// <summary>
        /// Passing true hides the two buttons, the intro and the label and shows the pager and
        /// dots; false restores the intro state. Only visibility changes, so the pager keeps
        /// whatever page it was on.
        /// </summary>
        private void ShowButtonsNative(bool show)
        {
            StartButton.AsNative().Visibility = show ? ViewStates.Gone : ViewStates.Visible;
            EndButton.AsNative().Visibility = show ? ViewStates.Gone : ViewStates.Visible;
            pagerDots.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            pagerView.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
			initialAnimationView.Visibility = show ? ViewStates.Gone : ViewStates.Visible;
            initialLabel.AsNative().Visibility = show ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Starts false, and the constructor never calls UpdateViewNative, so the layout begins
        /// visible without the intro having played until StartAnimation or this property is used.
        /// </summary>
        private bool _isCollapsed;

        /// <summary>
        /// Every assignment, even of an unchanged value, runs UpdateViewNative, so setting false
        /// again replays the intro segment.
        /// </summary>
        public bool IsCollapsed
        {
            get => _isCollapsed;
            set
            {
                _isCollapsed = value;
                UpdateViewNative();
            }
        }

        private void UpdateViewNative()
        {
            if (!this.IsCollapsed)
            {
                this.StartAnimation();
            }
            constraintLayout.Visibility = IsCollapsed ? ViewStates.Gone : ViewStates.Visible;
        }

        private void Initialise()
        {
            // Tapping the title routes to TitleActioned, which expands the section.
            title = this.CreateView<ITextButton>(label =>
            {
                label.Font = BrandFont.MuliBold(16);
                label.TextColour = BrandColour.Sky2;
                label.HighlightedTextColour = BrandColour.Sky1;
                label.Text = "HOW THIS WORKS";
                label.HighlightedBackgroundColour = Colour.Transparent;
                label.BorderColour = Colour.Transparent;

                label.Actioned += TitleActioned;
            });

            initialLabel = this.CreateView<ILabel>(view =>
            {
                // 999 lines lets the question wrap without any practical limit.
                view.MaximumLines = 999;
                view.VerticalGravity = VerticalGravity.Top;
                view.LineTruncationMode = LineTruncation.End;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.FieldText;
                view.Font = BrandFont.MuliRegular(16);
                view.Text = Strings.SkillsQuestHowItWorksQuestion;
            });

            // Each panel gets its own OnboardingPanel view, built once here; the adapter reuses
            // these same views instead of creating new ones. Writing panel back into the array
            // keeps the assigned View whether Panel is a class or a struct.
            for (int i = 0; i < panels.Length; i++)
            {
                var panel = panels[i];
                panel.View = CreateView<OnboardingPanel>();
                panel.View.Configure(panel.Config);
                panel.View.DescriptionFont = BrandFont.MuliRegular(16);

                panels[i] = panel;
            }

            StartButton = CreateView<BigButton>(view =>
            {
                view.Style = ButtonStyle.OutlinedWhite;
                view.Actioned += StartActioned;
                view.Text = "SHOW ME";
            });
            EndButton = CreateView<BigButton>(view =>
            {
                view.Style = ButtonStyle.OutlinedWhite;
                view.Actioned += EndActioned;
                view.Text = "NO THANKS";
            });
            containerView = CreateView<IContainerView>(view =>
            {
            });
        }

        void TitleActioned(object sender, System.EventArgs e)
        {
            this.IsCollapsed = false;
        }

        void StartActioned(object sender, System.EventArgs e)
        {
            this.ShowButtonsNative(true);

			// Both buttons send the same event name; only value tells the two taps apart.
			Mixpanel.Instance.Track(
				"Quest Tutorial Tapped",
				new
				{
					type = App.Instance.OperatingSystemName,
					mixpanelUserId = Mixpanel.Instance.DistinctId,
					value = "Show me"
				}
			);

			// The first panel is played directly because HandlePageChange runs only from
			// PageSelected, and making the pager visible is not a page change.
			this.panels.FirstOrDefault().View?.PlayAnimation();
        }

        void EndActioned(object sender, System.EventArgs e)
        {
			Mixpanel.Instance.Track(
				"Quest Tutorial Tapped",
				new
				{
					type = App.Instance.OperatingSystemName,
					mixpanelUserId = Mixpanel.Instance.DistinctId,
					value = "No thanks"
				}
			);

			// Only collapses; the buttons stay visible, so expanding again shows the intro state.
			IsCollapsed = true;
        }

        void NextActioned(object sender, System.EventArgs e)
        {
            ScrollToNextPanelNative();
        }

        void PreviousActioned(object sender, System.EventArgs e)
        {
            ScrollToPreviousPanelNative();
        }

        /// <summary>
        /// Hands Level to FlowManager when it is set, then collapses the section, restores the
        /// intro state and pages back to the first panel.
        /// </summary>
        void StartHereActioned(object sender, System.EventArgs e)
        {
            if (Level != null)
            {
                #pragma warning disable CS0612 // Type or member is obsolete
                FlowManager.Shared.LevelSelected(Level);
                #pragma warning restore CS0612 // Type or member is obsolete
            }

            IsCollapsed = true;
            ShowButtonsNative(false);

            // panels.Length - 1 steps back reach page 0 from the last page (3 to 0 with four
            // panels); from an earlier page the extra calls stop at 0.
            for (int i = 0; i < panels.Length - 1; i++)
            {
                ScrollToPreviousPanelNative();
            }
        }

        private int CurrentPanel => this.CurrentPanelNative;

        /// <summary>
        /// Serves the prebuilt panel views. InstantiateItem adds the panel's view and returns that
        /// same view as the page key, IsViewFromObject matches by identity, and DestroyItem removes
        /// the view from the container.
        /// </summary>
        private class Adapter : PagerAdapter
        {
            /// <summary>
            /// The outer view's panels field holds the array strongly, so it stays reachable for as
            /// long as that view does.
            /// </summary>
            private WeakReference<Panel[]> panelsRef;

            public Adapter(Panel[] panels)
            {
                panelsRef = new WeakReference<Panel[]>(panels);
            }

            Panel[] Panels => panelsRef?.Get();

            public override int Count
            {
                get { return Panels.Length; }
            }

            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                var view = Panels[position].View;
                container.AddView(view, -1, -1);
                return view;
            }

            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
            {
                var view = Panels[position].View;
                container.RemoveView(view);
            }

            public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object)
            {
                return view == @object;
            }
        }
    }
}
