/*
 * Builds a first-use dashboard screen: a scrolling stack of a heading, an intro card, a partner
 * card or a quest card, a human-skills card, a thin separator, a second heading and a closing
 * card. CreateViewsShared builds the views into fields, AddSubviewsNative places their native
 * forms in a ConstraintLayout inside a ScrollView, and ConfigureConstraintsNative chains them
 * vertically by view id. OnViewLoadedNative runs these three in that order, which they need.
 * HasPartner picks the middle card and is read again at each step, so all three steps must see the
 * same value. Card taps switch tabs or open page detail screens.
 */
using System;
using WelbeBex.Xplat.UI.Droid;
using WelbeBex.Xplat.UI;
using AndroidX.ConstraintLayout.Widget;
using Android.Views;
using Android.Widget;
using System.Linq;
using Android.Content.Res;
using Pelnetix.Models;
using Pelnetix.Views;

namespace Pelnetix.Controllers
{
    public class FirstUseDashboardController : ViewController
    {
        /// <summary>
        /// Root of the stacked content and the only child of scrollView, so content taller than the
        /// screen scrolls; every constraint's parent edge refers to its Id.
        /// </summary>
        private ConstraintLayout layout;
        private ScrollView scrollView;
        /// <summary>
        /// Pinned to the layout's top, left and right, then set to Gone once constraints are
        /// applied, so it takes no space in the visible stack.
        /// </summary>
        private FrameLayout centeringView;

        private ILabel section1Title;
        private DashboardInfoView infoView2;
        /// <summary>
        /// Only one of these two cards is created, depending on HasPartner; the other field stays
        /// null.
        /// </summary>
        private FirstTimeQuestView firstTimeQuestView;
        private FirstTimePartnerView firstTimePartnerView;
        private FirstTimeSkillView firstTimeSkillView;
        private IContainerView separatorLine2;
        private ILabel section2Title;
        private DashboardInfoView infoView3;

        /// <summary>
        /// Fields are null until CreateViewsShared runs, and ApplyTo only affects views already
        /// inside layout, so the steps must run in this order.
        /// </summary>
        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();

            CreateViewsShared();
            AddSubviewsNative();
            ConfigureConstraintsNative();
        }


        private void AddSubviewsNative()
        {
            layout = new ConstraintLayout(Activity);
            // ConstraintSet refers to views only by id, so each container needs a generated id
            // before any constraint is set.
            layout.Id = global::Android.Views.View.GenerateViewId();

            scrollView = new ScrollView(Activity);
            scrollView.Id = global::Android.Views.View.GenerateViewId();
            scrollView.SetBackgroundColor(BrandColour.Blank);

            centeringView = new FrameLayout(Activity);
            centeringView.Id = global::Android.Views.View.GenerateViewId();
            // These views are added whichever HasPartner says; exactly one of the partner or quest
            // cards is added after them.
            layout.AddViews(centeringView,
                section1Title.AsNative(),
                infoView2.AsNative(),
                firstTimeSkillView.AsNative(),
                separatorLine2.AsNative(),
                section2Title.AsNative(),
                infoView3.AsNative());

            if (HasPartner)
            {
                layout.AddViews(firstTimePartnerView.AsNative());
            }
            else
            {
                layout.AddViews(firstTimeQuestView.AsNative());
            }

            // Both layers fill their parent, leaving the constraint chain to decide the content
            // height inside the scroll.
            scrollView.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            View.AddView(scrollView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }


        private void ConfigureConstraintsNative()
        {
            // Builds one vertical chain in which each view's top hangs from the bottom of the one
            // above. Sides are inset by Padding2, except for centeringView and the full-width
            // separator. The middle card gets Padding2 * 2 above and below; for example, if
            // Padding2 were 16, it would sit 32 below infoView2, and the skill view would sit 32
            // below it.
            var constraintsSet = new ConstraintSet();

            constraintsSet.Connect(centeringView.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            constraintsSet.Connect(centeringView.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            constraintsSet.Connect(centeringView.Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top);

            constraintsSet.Connect(section1Title.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding2);
            constraintsSet.Connect(section1Title.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            constraintsSet.Connect(section1Title.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            constraintsSet.ConstrainHeight(section1Title.AsNative().Id, ConstraintSet.WrapContent);

            constraintsSet.Connect(infoView2.AsNative().Id, ConstraintSet.Top, section1Title.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
            constraintsSet.Connect(infoView2.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            constraintsSet.Connect(infoView2.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            constraintsSet.ConstrainHeight(infoView2.AsNative().Id, ConstraintSet.WrapContent);

            // Must agree with the branch taken when creating and adding views, because only the
            // chosen card exists and the skill view's top hangs from whichever card did.
            if (HasPartner)
            {
                constraintsSet.Connect(firstTimePartnerView.AsNative().Id, ConstraintSet.Top, infoView2.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2 * 2);
                constraintsSet.Connect(firstTimePartnerView.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
                constraintsSet.Connect(firstTimePartnerView.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
                constraintsSet.ConstrainHeight(firstTimePartnerView.AsNative().Id, ConstraintSet.WrapContent);

                constraintsSet.Connect(firstTimeSkillView.AsNative().Id, ConstraintSet.Top, firstTimePartnerView.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2 * 2);
            }
            else
            {
                constraintsSet.Connect(firstTimeQuestView.AsNative().Id, ConstraintSet.Top, infoView2.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2 * 2);
                constraintsSet.Connect(firstTimeQuestView.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
                constraintsSet.Connect(firstTimeQuestView.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
                constraintsSet.ConstrainHeight(firstTimeQuestView.AsNative().Id, ConstraintSet.WrapContent);

                constraintsSet.Connect(firstTimeSkillView.AsNative().Id, ConstraintSet.Top, firstTimeQuestView.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2 * 2);
            }


            // The skill view's top was set in the branch above; its sides and height are the same
            // in both cases.
            constraintsSet.Connect(firstTimeSkillView.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            constraintsSet.Connect(firstTimeSkillView.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left,Constants.Padding2);
            constraintsSet.ConstrainHeight(firstTimeSkillView.AsNative().Id, ConstraintSet.WrapContent);

            constraintsSet.Connect(separatorLine2.AsNative().Id, ConstraintSet.Top, firstTimeSkillView.Id, ConstraintSet.Bottom, Constants.PaddingDoubled);
            constraintsSet.Connect(separatorLine2.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            constraintsSet.Connect(separatorLine2.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            constraintsSet.ConstrainHeight(separatorLine2.AsNative().Id, 1.dp());

            constraintsSet.Connect(section2Title.AsNative().Id, ConstraintSet.Top, separatorLine2.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
            constraintsSet.Connect(section2Title.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            constraintsSet.Connect(section2Title.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            constraintsSet.ConstrainHeight(section2Title.AsNative().Id, ConstraintSet.WrapContent);

            constraintsSet.Connect(infoView3.AsNative().Id, ConstraintSet.Top, section2Title.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
            constraintsSet.Connect(infoView3.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            constraintsSet.Connect(infoView3.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            // Only infoView3 ties to the layout's bottom, which closes the chain and leaves
            // Padding2 of space after the last card.
            constraintsSet.Connect(infoView3.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding2);
            constraintsSet.ConstrainHeight(infoView3.AsNative().Id, ConstraintSet.WrapContent);

            // Connections recorded in constraintsSet have no effect on the views until this call.
            constraintsSet.ApplyTo(layout);

            centeringView.Visibility = global::Android.Views.ViewStates.Gone;
        }

        /// <summary>
        /// Read on each use rather than stored, so its value at each build step decides which card
        /// is built, added and constrained.
        /// </summary>
        private bool HasPartner => App.UserData.Partner.Enabled;

        public FirstUseDashboardController() : base() { }

        public override void OnViewLoadedShared()
        {
            // The background is set before the base call. Each CreateViewsShared call replaces the
            // view fields with new instances.
            View.BackgroundColour = BrandColour.Blank;
            base.OnViewLoadedShared();

            CreateViewsShared();

        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);

            // Runs on every appearance, not only on the first load, so returning to this screen
            // logs another view.
            AnalyticsHelper.LogScreenView("Dashboard - First use");
        }
        /// <summary>
        /// Builds every view into its field, each configured through the callback given to
        /// CreateView. The body contains no await, so it runs straight through to the end before
        /// returning.
        /// </summary>
        private async void CreateViewsShared()
        {
            section1Title = this.CreateView<ILabel>((view) =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone1;
                view.Font = BrandFont.MuliExtraBold(28);
                view.Text = "Begin your skills quest!";
            });

            infoView2 = this.CreateView<DashboardInfoView>((view) =>
            {
                view.BackgroundColour = Colour.White;
                // infoView2 and infoView3 play consecutive ranges of the same animation: this one
                // ends at 00:00:02:09, where infoView3 begins.
                view.Configure(new DashboardInfoView.Config
                {
                    AnimationName = "animation_hodieicon_forgotpassword",
                    Description = "Here's your first step to building the human skills you need to succeed...",
                    StartFrame = "00:00:00:00",
                    EndFrame = "00:00:02:09",
                });
            });

            if (HasPartner)
            {
                firstTimePartnerView = this.CreateView<FirstTimePartnerView>((view) =>
        {
            view.BackgroundColour = Colour.White;
            // The card takes its content from the same Partner object whose Enabled flag
            // HasPartner checks.
            view.Partner = App.UserData.Partner;
            view.ButtonActioned += (s, e) =>
            {
                // Switches the tab bar to index 1; the quest card's button does the same, so both
                // middle cards lead to the same tab.
                TabBarController.SelectedIndex = 1;
            };
        });
            }
            else
            {
                firstTimeQuestView = this.CreateView<FirstTimeQuestView>((view) =>
        {
            view.BackgroundColour = BrandColour.Purple2;
            view.Title = "Your Skills Quest will take you on a journey through 6 human skill areas.";
            view.Subtitle = "You’ll make your way through ‘Self Awareness’ first to unlock the other 5 skill areas.";
            view.ButtonTitle = "START MY QUEST";
            view.ButtonActioned += (s, e) =>
            {
                TabBarController.SelectedIndex = 1;
            };
        });

            }

            firstTimeSkillView = this.CreateView<FirstTimeSkillView>((view) =>
            {
                view.Title = "Human skills";
                view.Subtitle = "What are they and why do they matter?";
                // Handled by HumanSkillsActioned, which pushes page "5" onto this controller's
                // navigation stack.
                view.Actioned += HumanSkillsActioned;
            });

            separatorLine2 = this.CreateView<IContainerView>((view) =>
            {
                view.BackgroundColour = BrandColour.GreyBorder;
            });

            section2Title = this.CreateView<ILabel>((view) =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone1;
                view.Font = BrandFont.MuliExtraBold(28);
                view.Text = "Earn, discover, reveal.";
            });

            infoView3 = this.CreateView<DashboardInfoView>((view) =>
            {
                view.BackgroundColour = Colour.White;
                view.Configure(new DashboardInfoView.Config
                {
                    AnimationName = "animation_hodieicon_forgotpassword",
                    Description = "As you earn points, discover your Superpowers and reveal your unique team of Sidekicks, they'll appear here in your home screen.",
                    Subtitle = "Tell me more",
                    StartFrame = "00:00:02:09",
                    EndFrame = "00:00:03:09",
                });

                view.SubtitleActioned += (s, e) =>
                {
                    // If no page has Id "10", the tap does nothing. Unlike HumanSkillsActioned,
                    // the detail screen is wrapped in its own NavigationController and presented
                    // over this one rather than pushed.
                    var page = AppData.Pages.FirstOrDefault(p => p.Id == "10");
                    if (page != null)
                    {
                        var navController = new NavigationController(new PageDetailController(page, true));
                        this.NavigationController.PresentController(navController, true, null);
                    }
                };

            });
        }


        void HumanSkillsActioned(object sender, EventArgs e)
        {
            // A missing page "5" makes the tap a no-op. Otherwise the detail screen is pushed,
            // animated, onto the current stack, with false as the constructor flag where the
            // presented path passes true.
            var page = AppData.Pages.FirstOrDefault(p => p.Id == "5");
            if (page != null)
            {
                var detailController = new PageDetailController(page, false);
                this.NavigationController.PushController(detailController, true);
            }
        }
    }
}
