/*
 * Builds a screen of text inputs for writing or editing reflections, and saves them as one group.
 * The constructor picks one of three modes from its argument. A null list means adding. A list
 * whose group ID matches a quest step means editing that step's reflections. Any other list means
 * editing a general reflection. SetupViews creates the title, one input view per step module or
 * per template, and the two buttons; AddSubviews and ConfigureConstraintsNative then place those
 * same objects, so SetupViews must run before them. Saving rebuilds the reflections in view order
 * and submits them, and the screen closes only on success.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

using AndroidX.ConstraintLayout.Widget;

using Android.Util;
using Android.Views;
using Android.Widget;

using Pelnetix.Models;
using Pelnetix.Views;

using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Controllers
{
    public class AddReflectionController : ViewController
    {
        private ConstraintLayout layout;
        private LinearLayout suggestiveViewsContainer;
        private ScrollView scrollView;

        private ILabel title;
        private BigButton saveButton;
        private BigButton cancelButton;

        /// <summary>
        /// The step whose ID matches a group ID in Reflections; it stays null when adding or when
        /// no step matches, and that null is what makes isGeneralReflection true.
        /// </summary>
        private Step Step;
        private List<UserReflection> Reflections;

        private List<SuggestiveTextInputView> suggestiveViews = new List<SuggestiveTextInputView>();

        /// <summary>
        /// A copy of the app's templates taken at construction; its order sets both the order of
        /// the views and the index used when saving.
        /// </summary>
        private List<Reflection> TemplateReflections;
        private CancellationTokenSource cancellationTokenSource;

        public AddReflectionController(List<UserReflection> reflections = null)
        {
            Reflections = reflections;
            TemplateReflections = AppData.ReflectionTemplates.ToList();

            // Walks every quest, level and step with no break after a match, so when several steps
            // match, the last one visited wins; with no match, Step stays null and the screen
            // edits a general reflection.
            if (!isAddingReflection)
            {
                foreach (Quest quest in AppData.Quests)
                {
                    foreach (Level level in quest.Levels)
                    {
                        foreach (var step in level.Steps)
                        {
                            if (Reflections.Any(r => r.GroupId == step.ID))
                            {
                                Step = step;
                            }
                        }
                    }
                }
            }
        }

        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();

            AddSubviews();
            ConfigureConstraintsNative();
        }

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();

            SetupViews();
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);

            // Adding is checked first because isGeneralReflection is also true while adding, when
            // Step is null.
            if (isAddingReflection)
            {
                AnalyticsHelper.LogScreenView("Add reflection");

                Mixpanel.Instance.Track("Reflection New Started", new
                {
                    platform = App.Instance.OperatingSystemName,
                    distinct_id = Mixpanel.Instance.DistinctId,
                });
            }
            else if (isGeneralReflection)
            {
                AnalyticsHelper.LogScreenView("Editing general reflection");
            }
            else
            {
                AnalyticsHelper.LogScreenView("Editing reflection");
            }
        }

        private void SetupViews()
        {
            View.BackgroundColour = BrandColour.Blank;

            SetupViewsNative();

            // Step mode makes one input per module, in module order; SaveActioned relies on that
            // order when it indexes Step.Modules.
            if (!isAddingReflection && !isGeneralReflection)
            {
                foreach (var module in Step.Modules.ToList())
                {
                    var suggestiveView = CreateView<SuggestiveTextInputView>(view =>
                    {
                        view.Title = module.QuestionTitle;
                        view.DescriptionPlaceHolder = module.Placeholder;

                        // Prefill comes from the app-wide UserReflections, matched by module ID,
                        // not from the Reflections list passed in.
                        var reflection = App.UserData.UserReflections.FirstOrDefault(r => r.ParentId == module.ID);

                        if (reflection != null)
                        {
                            view.Content = reflection.Content;
                            // Maps each suggestion to whether the saved reflection's tags contain
                            // it; ToDictionary throws if a suggestion appears twice.
                            view.Suggestions = module.Suggestions.ToDictionary(s => s, s => reflection.Tags.Contains(s));
                        }
                        else
                        {
                            view.Suggestions = module.Suggestions.ToDictionary(s => s, s => false);
                        }

                        // Key for the view's persisted draft; for example, step ID "s1" and module
                        // ID "m2" give "s1-m2". SaveActioned removes it after a successful save.
                        view.PersistanceKey = Step.ID + "-" + module.ID;
                    });

                    suggestiveViews.Add(suggestiveView);
                }
            }
            else
            {
                // Adding and general-edit modes make one input per template, in
                // TemplateReflections order.
                foreach (var reflection in TemplateReflections)
                {
                    var suggestiveView = CreateView<SuggestiveTextInputView>(view =>
                    {
                        view.Title = reflection.Title;
                        view.DescriptionPlaceHolder = reflection.Placeholder;

                        var userReflection = Reflections?.FirstOrDefault(r => r.ParentId == reflection.Id.ToString());

                        // Saved content and tags prefill only when editing; otherwise every
                        // suggestion starts unselected.
                        if (userReflection != null && !isAddingReflection)
                        {
                            view.Content = userReflection.Content;
                            view.Suggestions = reflection.Suggestions.ToDictionary(s => s, s => userReflection.Tags.Contains(s));
                        }
                        else
                        {
                            view.Suggestions = reflection.Suggestions.ToDictionary(s => s, s => false);
                        }

                        // Adding and editing general reflections share this key; for example,
                        // template Id 3 gives "General-3" in both modes.
                        view.PersistanceKey = $"General-{reflection.Id}";
                    });

                    suggestiveViews.Add(suggestiveView);
                }
            }

            saveButton = CreateView<BigButton>(view =>
            {
                view.Text = "SAVE";
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Actioned += SaveActioned;
            });

            cancelButton = CreateView<BigButton>(view =>
            {
               view.Text = "CANCEL";
               view.Style = ButtonStyle.FilledWhite;
               view.Actioned += CancelActioned;
            });
        }

        private void CancelActioned(object sender, EventArgs e)
        {
            // Leaves without saving; drafts stored under each view's PersistanceKey are not
            // removed on this path.
            NavigationController.PopController(true);
        }

        private async void SaveActioned(object sender, EventArgs e)
        {
            // Stays disabled until the submit call returns, so repeated taps during the await
            // cannot submit twice; it is enabled again only on error.
            saveButton.Enabled = false;
            cancellationTokenSource = new CancellationTokenSource();

            var listOfReflections = new List<UserReflection>();
            int index = 0;

            // One new GUID per save, shared by every reflection created when adding, so that they
            // form one group.
            var templateId = Guid.NewGuid().ToString();

            // index pairs each view with the module or template it was built from, relying on
            // SetupViews creating the views in that same order.
            foreach (var suggestedView in suggestiveViews)
            {
                if (!isAddingReflection && !isGeneralReflection)
                {
                    // Editing keeps the existing group by reusing the GroupId of the first
                    // reflection passed in.
                    var reflectionGroupId = Reflections.First().GroupId;

                    // A null SelectedSuggestions gives a null tag array, not an empty one.
                    UserReflection suggestedTextview = new UserReflection(Log, reflectionGroupId, Step.Modules.ToList()[index].ID, suggestedView.Title, suggestedView.Content, suggestedView.SelectedSuggestions?.ToArray());
                    listOfReflections.Add(suggestedTextview);
                }
                else if (!isAddingReflection && isGeneralReflection)
                {
                    var reflectionGroupId = Reflections.First().GroupId;

                    UserReflection suggestedTextview = new UserReflection(Log, reflectionGroupId, TemplateReflections[index].Id.ToString(), suggestedView.Title, suggestedView.Content, suggestedView.SelectedSuggestions?.ToArray());
                    listOfReflections.Add(suggestedTextview);
                }
                else
                {
                    // For example, with three templates, adding yields three reflections that
                    // share templateId as their group, each with its template's Id as parent ID.
                    UserReflection suggestedTextview = new UserReflection(Log, templateId, TemplateReflections[index].Id.ToString(), suggestedView.Title, suggestedView.Content, suggestedView.SelectedSuggestions?.ToArray());
                    listOfReflections.Add(suggestedTextview);
                }

                index++;
            }

            var result = await AppData.SumbitReflections(false, listOfReflections.ToArray(), cancellationTokenSource.Token);

            // On failure the screen stays open with the entered text, and the user can retry.
            if (result.Error != null)
            {
                saveButton.Enabled = true;
                ShowError("Could not save reflection, please try again");
            }
            else
            {
                // On success the screen closes, the flow manager gets the saved list, and each
                // view's persisted draft is removed.
                NavigationController?.PopController(true);

                FlowManager.Shared.ReflectionsAdded(listOfReflections);

                foreach (var suggestiveView in suggestiveViews)
                {
                    suggestiveView.RemovePersistance();
                }
            }
        }

        private void SetupViewsNative()
        {
            title = CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone1;
                view.Font = BrandFont.MuliBold(24f);
                view.LineTruncationMode = LineTruncation.WordWrap;

                if (!isAddingReflection && !isGeneralReflection)
                {
                    // Step mode shows the step's intro as HTML; the other modes show a fixed
                    // prompt.
                    view.SetHTMLText(Step.Intro, null);
                }
                else
                {
                    view.Text = "What do you want to reflect on?";
                }
            });
        }

        public void AddSubviews()
        {
            layout = new ConstraintLayout(App.Activity);
            layout.Id = Android.Views.View.GenerateViewId();

            suggestiveViewsContainer = new LinearLayout(App.Activity);
            suggestiveViewsContainer.Orientation = Orientation.Vertical;

            scrollView = new ScrollView(App.Activity);

            // -1 and -2 are Android's MATCH_PARENT and WRAP_CONTENT, so each input is full width
            // and as tall as its content, with Constants.Padding above it.
            foreach (var suggestedView in suggestiveViews.ToArray())
            {
                suggestiveViewsContainer.AddView(suggestedView, -1, -2, config =>
                {
                    config.TopMargin = Constants.Padding;
                });
            }

            layout.AddViews(
                title.AsNative(null),
                suggestiveViewsContainer,
                cancelButton,
                saveButton
            );
            // The constraint layout sits inside the scroll view so tall content can scroll, and
            // the scroll view fills the controller's view.
            scrollView.AddView(layout, -1, -1);

            View.AddView(scrollView, -1, -1);
        }

        public void ConfigureConstraintsNative()
        {
            // Stacks title, input container, save and cancel from top to bottom; cancel's bottom
            // is pinned to the layout's bottom to end the vertical chain.
            var set = new ConstraintSet();
            var parent = layout;

            set.Connect(title.AsNative(null).Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding2);
            set.Connect(title.AsNative(null).Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            set.Connect(title.AsNative(null).Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            set.ConstrainHeight(title.AsNative(null).Id, ConstraintSet.WrapContent);

            set.Connect(suggestiveViewsContainer.Id, ConstraintSet.Top, title.AsNative(null).Id, ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(suggestiveViewsContainer.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            set.Connect(suggestiveViewsContainer.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            set.ConstrainHeight(suggestiveViewsContainer.Id, ConstraintSet.WrapContent);

            set.Connect(saveButton.AsNative(null).Id, ConstraintSet.Top, suggestiveViewsContainer.Id, ConstraintSet.Bottom, Constants.Padding);
            set.Connect(saveButton.AsNative(null).Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding);
            set.Connect(saveButton.AsNative(null).Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding);
            // Both buttons get a fixed 58dp height, and cancel sits 10dp below save.
            set.ConstrainHeight(saveButton.AsNative(null).Id, 58.dp());

            set.Connect(cancelButton.AsNative(null).Id, ConstraintSet.Top, saveButton.AsNative(null).Id, ConstraintSet.Bottom, 10.dp());
            set.Connect(cancelButton.AsNative(null).Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding);
            set.Connect(cancelButton.AsNative(null).Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding);
            set.Connect(cancelButton.AsNative(null).Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding);
            set.ConstrainHeight(cancelButton.AsNative(null).Id, 58.dp());

            set.ApplyTo(parent);
        }

        protected override void OnKeyboardVisibilityChanged(bool isVisible)
        {
            base.OnKeyboardVisibilityChanged(isVisible);

            // Adds 200dp of bottom padding while the keyboard is shown, which gives extra scroll
            // room below the buttons; RequestLayout applies the change.
            layout.SetPadding(0, 0, 0, isVisible ? 200.dp() : 0);
            layout.RequestLayout();
        }

        private void ScrollToTopNative()
        {
            scrollView.SmoothScrollTo(0, 0);
        }

        /// <summary>
        /// True only when the constructor received a null list.
        /// </summary>
        private bool isAddingReflection
        {
            get => Reflections == null;
        }

        /// <summary>
        /// Also true while adding, because Step is looked up only for a non-null list.
        /// </summary>
        private bool isGeneralReflection
        {
            get => Step == null;
        }
    }
}
