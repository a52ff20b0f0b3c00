/*
 * Draws a chart from three stacked layers that fill the same constraint layout: a background
 * image, a Lottie band animation, and one overlay image per counted quest level. Initialise
 * creates these views and counts each quest's levels from App.UserData, and the constructor then
 * adds them to the layout. AddSegmentIfNeeded later recounts the levels and adds or replaces
 * segments. Segments maps a "questID_levelNumber" key to each overlay and its status, while Quests
 * keeps the last counts seen for each quest so that changes can be detected. ReplayAnimations and
 * AnimateSegment fade and scale the segments in.
 */
using Android.Content;
using Android.Views;

using Microsoft.Extensions.Logging;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

using Pelnetix.Models;
using AndroidX.ConstraintLayout.Widget;
using Com.Airbnb.Lottie;
using Android.Graphics;
using Java.Lang;

using Serilog;
using System.IO;
using Android.Content.Res;
using static Android.Icu.Text.ListFormatter;
using Exception = System.Exception;
using static Android.Views.View;

namespace Pelnetix.Views;

public class ChartView : XContainerView {

    readonly ConstraintLayout constraintLayout;

    LottieAnimationView bandsView;
    IImageView BaseImage;

    readonly bool animatesBand;
    /// <summary>
    /// Keys are the quest ID, an underscore and a number, e.g. "q1_3". Each value holds the overlay
    /// view and the status that sets its resting alpha.
    /// </summary>
    readonly Dictionary<string, (IImageView view, Status status)> Segments = new Dictionary<string, (IImageView view, Status status)>();
    /// <summary>
    /// For each quest, holds the counts from GetCompletedInprogressLevelsForQuest at the last
    /// check: the first item is the InProgress count and the second is the Complete count.
    /// Insertion order also fixes each quest's position, which selects its image name.
    /// </summary>
    readonly Dictionary<Quest, (int CompletedlevelsIndex, int InprogresslevelsIndex)> Quests = new Dictionary<Quest, (int CompletedlevelsIndex, int InprogresslevelsIndex)>();
    /// <summary>
    /// Initialise runs first because it creates BaseImage, bandsView and every initial segment that
    /// the layout then takes in. bandsView exists at once, since SetupChartBandsNative assigns it
    /// before its first await.
    /// </summary>
    public ChartView(List<Quest> quests, bool animatesBands) : base(Android.App.Application.Context) {

        foreach (Quest quest in quests) {
            Quests.Add(quest, (0, 0));
        }

        animatesBand = animatesBands;
        Initialise();

        constraintLayout = new ConstraintLayout(Android.App.Application.Context) {
            Id = View.GenerateViewId()
        };

        constraintLayout.Id = View.GenerateViewId();

        // Children draw in the order they are added, so segments, added last, sit above the bands,
        // and the bands sit above the background.
        this.AddView(constraintLayout, -1, -1);

        var views = new List<View>() {
            BaseImage.AsNative(),
            bandsView
        };
        constraintLayout.AddViews(views.ToArray());

        SetConstraints();
        AddSegmentsNative();
    }

    void SetConstraints() {

        var constraints = new ConstraintSet();
        var cL = constraintLayout;

        constraints.Connect(BaseImage.AsNative().Id, (int)ConstraintSet.Top, cL.Id, (int)ConstraintSet.Top);
        constraints.Connect(BaseImage.AsNative().Id, (int)ConstraintSet.Left, cL.Id, (int)ConstraintSet.Left);
        constraints.Connect(BaseImage.AsNative().Id, (int)ConstraintSet.Right, cL.Id, (int)ConstraintSet.Right);
        constraints.Connect(BaseImage.AsNative().Id, (int)ConstraintSet.Bottom, cL.Id, (int)ConstraintSet.Bottom);

        constraints.Connect(bandsView.Id, (int)ConstraintSet.Top, cL.Id, (int)ConstraintSet.Top);
        constraints.Connect(bandsView.Id, (int)ConstraintSet.Left, cL.Id, (int)ConstraintSet.Left);
        constraints.Connect(bandsView.Id, (int)ConstraintSet.Right, cL.Id, (int)ConstraintSet.Right);
        constraints.Connect(bandsView.Id, (int)ConstraintSet.Bottom, cL.Id, (int)ConstraintSet.Bottom);

        constraints.ApplyTo(cL);
    }

    /// <summary>
    /// Every initial segment gets alpha 0.9 here, whatever its status. Only AddSegmentNative and
    /// the animations use 0.3 for in-progress segments. Each view needs a generated ID before a
    /// ConstraintSet can refer to it.
    /// </summary>
    void AddSegmentsNative() {

        foreach (var segment in Segments) {
            segment.Value.view.AsNative().Id = View.GenerateViewId();
            this.constraintLayout.AddView(segment.Value.view.AsNative());
            segment.Value.view.AsNative().Alpha = 0.9f;
        }

        var constraints = new ConstraintSet();
        // The set is cloned so the existing BaseImage and bandsView constraints are kept.
        constraints.Clone(constraintLayout);

        foreach (var segment in Segments) {

            constraints.Connect(segment.Value.view.AsNative().Id, (int)ConstraintSet.Top, this.constraintLayout.Id, (int)ConstraintSet.Top);
            constraints.Connect(segment.Value.view.AsNative().Id, (int)ConstraintSet.Left, this.constraintLayout.Id, (int)ConstraintSet.Left);
            constraints.Connect(segment.Value.view.AsNative().Id, (int)ConstraintSet.Right, this.constraintLayout.Id, (int)ConstraintSet.Right);
            constraints.Connect(segment.Value.view.AsNative().Id, (int)ConstraintSet.Bottom, this.constraintLayout.Id, (int)ConstraintSet.Bottom);
        }

        constraints.ApplyTo(constraintLayout);
    }

    /// <summary>
    /// Adds one segment after construction with its status-based alpha and pins it to all four
    /// edges like the others. Cloning keeps the constraints that are already applied.
    /// </summary>
    void AddSegmentNative((IImageView view, Status status) seg) {

        seg.view.AsNative().Alpha = seg.status == Status.Complete ? 0.9f : 0.3f;

        seg.view.AsNative().Id = View.GenerateViewId();
        this.constraintLayout.AddView(seg.view.AsNative());

        var constraints = new ConstraintSet();
        constraints.Clone(constraintLayout);

        constraints.Connect(seg.view.AsNative().Id, (int)ConstraintSet.Top, this.constraintLayout.Id, (int)ConstraintSet.Top);
        constraints.Connect(seg.view.AsNative().Id, (int)ConstraintSet.Left, this.constraintLayout.Id, (int)ConstraintSet.Left);
        constraints.Connect(seg.view.AsNative().Id, (int)ConstraintSet.Right, this.constraintLayout.Id, (int)ConstraintSet.Right);
        constraints.Connect(seg.view.AsNative().Id, (int)ConstraintSet.Bottom, this.constraintLayout.Id, (int)ConstraintSet.Bottom);

        constraints.ApplyTo(constraintLayout);
    }

    public void AnimateSegment(Quest quest, Level level, Action completion) {

        // The key must match one built in SetupInitialSegments or AddSegmentView, otherwise the
        // dictionary indexer throws KeyNotFoundException.
        string levelKey = $"{quest.ID}_{level.Number}";

        var segment = Segments[levelKey];
        segment.view.AsNative().Alpha = 0;

        AnimateSegment(segment, levelKey, completion);
    }

    public void AnimateSegment((IImageView view, Status status) segment, string segmentKey, Action completion) {

        //prepare segment for animation
        segment.view.AsNative().ScaleX = 2;
        segment.view.AsNative().ScaleY = 2;

        //animate
        segment.view.AsNative().Animate().ScaleY(1f).SetDuration(1000).Start();
        segment.view.AsNative().Animate().ScaleX(1f).SetDuration(1000).Start();
        // Fades to the resting alpha (0.9 for complete, 0.3 for in progress) over 1000 ms while
        // scaling back to 1. It then dips to 0.5 or 0.2 for 200 ms and returns over 400 ms, so
        // each segment settles after 1600 ms.
        segment.view.AsNative().Animate().Alpha(segment.status == Status.Complete ? 0.9f : 0.3f).SetDuration(1000).WithEndAction(new Java.Lang.Runnable(() => {

            segment.view.AsNative().Animate().Alpha(segment.status == Status.Complete ? 0.5f : 0.2f).SetDuration(200).WithEndAction(new Java.Lang.Runnable(() => {

                segment.view.AsNative().Animate().Alpha(segment.status == Status.Complete ? 0.9f : 0.3f).SetDuration(400).WithEndAction(new Java.Lang.Runnable(() => {
                   
                    // Completion runs only for keys whose last character is 5, e.g. "q1_5". A key
                    // ending in any other digit calls nothing, and a key ending in a non-digit
                    // makes int.Parse throw.
                    if (int.Parse(segmentKey?.Last().ToString()) == 5) {
                        completion();
                    }

                })).Start();

            })).Start();

        })).Start();
    }

    /// <summary>
    /// The JSON is read from assets asynchronously, so the animation may be set after the
    /// constructor returns. A failure is logged and leaves bandsView without an animation.
    /// </summary>
    async void SetupChartBandsNative() {

        bandsView = new LottieAnimationView(App.Activity);

        string animationName = "animation_radar_bands";

        try {
            using (var stream = new StreamReader(Android.App.Application.Context.Assets.Open($"Lottie/{animationName}.json"))) {
                var json = await stream.ReadToEndAsync();

                bandsView.SetAnimationFromJson(json, animationName);
            }
        } catch (Exception e) {
            Log.Debug($"Failed to load Lottie animation '{animationName}'.", e);
        }

        // With band animation off, the bands are shown fixed at 0.9 progress and ReplayAnimations
        // never plays them.
        if (!animatesBand) {
            bandsView.Progress = 0.9f;
        }
    }

    /// <summary>
    /// Hides every segment and waits 500 ms. It restarts the bands from 0 when they animate, then
    /// starts each segment's animation 250 ms after the previous one, in dictionary order.
    /// </summary>
    public async void ReplayAnimations(Action completion) {

        foreach (var segment in Segments) {
            segment.Value.view.AsNative().Alpha = 0;
        }

        await System.Threading.Tasks.Task.Delay(500);

        if (animatesBand) {
            bandsView.Progress = 0f;
            bandsView.PlayAnimation();
        }

        int delay = 250;

        foreach (var segment in Segments) {
            await System.Threading.Tasks.Task.Delay(delay);
            AnimateSegment(segment.Value, segment.Key, completion);
        }
    }

    void Initialise() {

        BaseImage = this.CreateView<IImageView>(view => {
            view.Image = Image.FromBundle("empty_chart_background");
            view.ScaleMode = ImageScaleMode.Center;
        });

        SetupChartBandsNative();

        SetupInitialSegments();
    }

    /// <summary>
    /// For each quest, creates one segment per counted level, numbered 1 to total. The first ones,
    /// as many as the Complete count, are Complete and the rest are InProgress. Example: 2 complete
    /// levels and 1 in-progress level give q1_1 and q1_2 as Complete and q1_3 as InProgress, and
    /// (1, 2) is stored.
    /// </summary>
    void SetupInitialSegments() {

        int index = 0;
        var newIndexes = new List<(int CompletedlevelsIndex, int InprogresslevelsIndex)>();

        foreach (var quest in Quests.Keys) {

            var completedInprogressLevels = GetCompletedInprogressLevelsForQuest(quest);
            newIndexes.Add((completedInprogressLevels.completed, completedInprogressLevels.inprogress));

            for (int i = 0; i < completedInprogressLevels.total; i++) {

                var segment = this.CreateView<IImageView>(view => {

                    // index is the quest's position among Quests' keys and selects the image
                    // family, while i + 1 selects the numbered image.
                    string questName = GetSegmentQuestName(index);
                    view.Image = Image.FromBundle($"pelnetix_graphs_{questName}_{i + 1}");
                    view.ScaleMode = ImageScaleMode.Center;

                });

                Segments.Add($"{quest.ID}_{i + 1}", (segment, i < completedInprogressLevels.inprogress ? Status.Complete : Status.InProgress));
            }

            index++;
        }

        // Counts are written back after the loop and matched by position through ElementAt. This
        // relies on the key order being the same as in the loop above.
        int counter = 0;
        foreach (var indexes in newIndexes) {
            Quests[Quests.ElementAt(counter).Key] = indexes;
            counter++;
        }
    }

    /// <summary>
    /// Continuing from stored (1, 2): if the third level becomes complete, the Complete count 3
    /// &gt; 2 adds a Complete q1_3 that replaces the InProgress one, and (0, 3) is stored. Starting
    /// a fourth level then gives an InProgress count of 1 &gt; 0, which adds q1_4. Counts that drop
    /// add and remove nothing.
    /// </summary>
    public void AddSegmentIfNeeded() {

        var newIndexes = new List<(int CompletedlevelsIndex, int InprogresslevelsIndex)>();

        foreach (var quest in Quests.Keys) {

            var completedInprogressLevels = GetCompletedInprogressLevelsForQuest(quest);

            if (completedInprogressLevels.inprogress > Quests[quest].InprogresslevelsIndex) {
                AddSegmentView(quest, completedInprogressLevels, Status.Complete);
            }

            if (completedInprogressLevels.completed > Quests[quest].CompletedlevelsIndex) {
                AddSegmentView(quest, completedInprogressLevels, Status.InProgress);
            }

            newIndexes.Add((completedInprogressLevels.completed, completedInprogressLevels.inprogress));
        }

        int counter = 0;
        foreach (var indexes in newIndexes) {
            Quests[Quests.ElementAt(counter).Key] = indexes;
            counter++;
        }
    }

    /// <summary>
    /// For a Complete segment, the image number and key use the Complete count; for an InProgress
    /// segment they use the total level count. The quest's position in Quests selects the image
    /// family, as in SetupInitialSegments.
    /// </summary>
    void AddSegmentView(Quest quest, (int completed, int inprogress, int total) completionLevel, Status status) {

        var segment = this.CreateView<IImageView>(view => {

            int index = Quests.Keys.ToList().IndexOf(quest);
            string questName = GetSegmentQuestName(index);
            view.Image = Image.FromBundle($"pelnetix_graphs_{questName}_{(status == Status.Complete ? completionLevel.inprogress : completionLevel.total)}");
            view.ScaleMode = ImageScaleMode.Center;

        });

        // The key is the image number, as for the initial segments. Any existing entry with that
        // key is replaced, in the dictionary and in the layout.
        string key = $"{quest.ID}_{(status == Status.Complete ? completionLevel.inprogress : completionLevel.total)}";

        if (Segments.ContainsKey(key)) {
            constraintLayout.RemoveView(Segments[key].view.AsNative());
            Segments.Remove(key);
        }

        Segments.Add(key, (segment, status));

        AddSegmentNative((segment, status));
    }

    (int completed, int inprogress, int total) GetCompletedInprogressLevelsForQuest(Quest q) {

        (int completed, int inprogress, int total) levelsCount = (0, 0, 0);

        // Each level is matched to the user's record by comparing the record's ID, as a string,
        // with the level's ID.
        foreach (var level in q.Levels) {

            var userLevel = App.UserData.QuestLevels.FirstOrDefault(l => l.ID.ToString() == level.ID);

            // The inprogress field counts Complete levels and completed counts InProgress ones.
            // Other statuses count in neither, so total covers only these two.
            levelsCount.inprogress += (userLevel.Status == Status.Complete ? 1 : 0);
            levelsCount.completed += (userLevel.Status == Status.InProgress ? 1 : 0);
        }

        levelsCount.total = levelsCount.inprogress + levelsCount.completed;

        return levelsCount;
    }

    /// <summary>
    /// Maps a quest's position to an image-name part. Positions above 5, and negative ones, reuse
    /// the first name.
    /// </summary>
    string GetSegmentQuestName(int index) {
        return index switch {
            0 => "selfawareness",
            1 => "communicatingwithimpact",
            2 => "workingtogether",
            3 => "mindfulness",
            4 => "owningit",
            5 => "creativity",
            _ => "selfawareness"
        };
    }
}
