using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using Com.Airbnb.Lottie;
using Microsoft.Extensions.DependencyInjection;
using Pelnetix.Controllers;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix
{
    /// <summary>
    /// The app's helpers on views, models and values.
    /// </summary>
    public static class Extensions
    {
        #region Views

        /// <summary>
        /// Adds the views in order; a view without an id gets a generated one, so constraint sets
        /// can refer to it.
        /// </summary>
        public static void AddViews(this ViewGroup layout, params View[] views)
        {
            foreach (var view in views)
            {
                if (view.Id == View.NoId)
                {
                    view.Id = View.GenerateViewId();
                }
                layout.AddView(view);
            }
        }

        public static void AddViews(this View[] views, ViewGroup layout) => layout.AddViews(views);

        /// <summary>
        /// Scrolls so the view's top sits offset pixels below the top of the scroll view.
        /// </summary>
        public static void ScrollToView(this NestedScrollView scrollView, View view, int offset, bool animated)
        {
            var y = view.Top;
            for (var parent = view.Parent as View; parent != null && parent != scrollView; parent = parent.Parent as View)
            {
                y += parent.Top;
            }

            if (animated)
            {
                scrollView.SmoothScrollTo(0, y - offset);
            }
            else
            {
                scrollView.ScrollTo(0, y - offset);
            }
        }

        #endregion

        #region Text

        /// <summary>
        /// Shows the HTML with its links tappable. A tapped link goes to linkActioned when one is
        /// given, else it opens as Android opens links.
        /// </summary>
        public static void SetHTMLText(this ILabel label, string html, Action<LinkEventArgs> linkActioned = null)
        {
            var textView = label.AsNative();
            textView.SetText(Html.FromHtml(html, FromHtmlOptions.ModeLegacy), TextView.BufferType.Spannable);

            if (linkActioned == null)
            {
                textView.MovementMethod = LinkMovementMethod.Instance;
                return;
            }

            var movementMethod = new CustomLinkMovementMethod();
            movementMethod.LinkActioned += (sender, e) => linkActioned(e);
            textView.MovementMethod = movementMethod;
        }

        /// <summary>
        /// Underlines the whole text, shown in colour, and in highlightedColour while pressed.
        /// </summary>
        public static void SetUnderlinedAttributedButtonText(this ITextButton button, string text, Color colour, Color highlightedColour)
        {
            button.TextColour = Colour.FromArgb(colour.ToArgb());
            button.HighlightedTextColour = Colour.FromArgb(highlightedColour.ToArgb());
            button.AsNative().SetText(Underlined(text), TextView.BufferType.Spannable);
        }

        public static void SetUnderlinedAttributedLabelText(this ILabel label, string text, Colour colour)
        {
            label.TextColour = colour;
            label.AsNative().SetText(Underlined(text), TextView.BufferType.Spannable);
        }

        static SpannableString Underlined(string text)
        {
            var underlined = new SpannableString(text);
            underlined.SetSpan(new UnderlineSpan(), 0, text.Length, SpanTypes.ExclusiveExclusive);
            return underlined;
        }

        /// <summary>
        /// Shows e.g. "40 / 120 pts" in colour, with " / 120 pts" in a smaller font than the
        /// label's.
        /// </summary>
        public static void SetPointsAttributedString(this ILabel label, int points, int maxPoints, Colour colour)
        {
            var text = $"{points} / {maxPoints} pts";
            var spannable = new SpannableString(text);
            spannable.SetSpan(new WelbeBex.Xplat.UI.Droid.TypefaceSpan(BrandFont.MuliSemiBold(12)), points.ToString().Length, text.Length, SpanTypes.ExclusiveExclusive);

            label.TextColour = colour;
            label.AsNative().SetText(spannable, TextView.BufferType.Spannable);
        }

        /// <summary>
        /// Sets the text with each key of links tappable (its first occurrence), in linkColour,
        /// running its span's action when tapped.
        /// </summary>
        public static void SetSpannableTextWithLink(this TextView label, string text, Colour linkColour, Dictionary<string, ClickableSpanAction> links)
        {
            var spannable = new SpannableString(text);
            foreach (var link in links)
            {
                var start = text.IndexOf(link.Key, StringComparison.Ordinal);
                spannable.SetSpan(link.Value, start, start + link.Key.Length, SpanTypes.ExclusiveExclusive);
                spannable.SetSpan(new ForegroundColorSpan(linkColour), start, start + link.Key.Length, SpanTypes.ExclusiveExclusive);
            }

            label.SetText(spannable, TextView.BufferType.Spannable);
            label.MovementMethod = LinkMovementMethod.Instance;
        }

        /// <summary>
        /// Shows the substring in highlightedColour for a moment, then in colour again, and runs
        /// the action. A substring not in the text is only not highlighted.
        /// </summary>
        public static void HighlightSubstring(this TextView label, string substring, Colour colour, Colour highlightedColour, Action action)
        {
            var text = new SpannableString(label.TextFormatted);
            var start = text.ToString().IndexOf(substring, StringComparison.Ordinal);
            if (start >= 0)
            {
                var end = start + substring.Length;
                var highlight = new ForegroundColorSpan(highlightedColour);
                text.SetSpan(highlight, start, end, SpanTypes.ExclusiveExclusive);
                label.SetText(text, TextView.BufferType.Spannable);

                Async.DoAfter(0.2, () =>
                {
                    text.RemoveSpan(highlight);
                    text.SetSpan(new ForegroundColorSpan(colour), start, end, SpanTypes.ExclusiveExclusive);
                    label.SetText(text, TextView.BufferType.Spannable);
                });
            }

            action();
        }

        /// <summary>
        /// Pairs each key with the action at the same position.
        /// </summary>
        public static Dictionary<string, ClickableSpanAction> Merge(this string[] keys, params ClickableSpanAction[] actions)
        {
            return keys.Zip(actions).ToDictionary(pair => pair.First, pair => pair.Second);
        }

        #endregion

        #region Colours

        /// <summary>
        /// White on dark colours, the darkest brand text colour on light ones.
        /// </summary>
        public static Colour TextColourForBrandColour(this Colour colour)
        {
            var lightness = (0.299 * colour.R + 0.587 * colour.G + 0.114 * colour.B) / 255;
            return lightness > 0.6 ? BrandColour.Stone1 : Colour.White;
        }

        /// <summary>
        /// The filled button style whose colour is nearest to the given one.
        /// </summary>
        public static ButtonStyle ButtonStyleForColour(this Colour colour)
        {
            var styles = new (Colour Colour, ButtonStyle Style)[]
            {
                (BrandColour.Orange1, ButtonStyle.FilledOrangeWithShadow),
                (BrandColour.Purple2, ButtonStyle.FilledPurpleWithShadow),
                (BrandColour.Magenta2, ButtonStyle.FilledMagentaWithShadow),
                (BrandColour.Blue2, ButtonStyle.FilledBlueWithShadow),
                (BrandColour.Pepper, ButtonStyle.FilledPepperWithShadow),
                (BrandColour.Yellow2, ButtonStyle.FilledYellowWithShadow),
                (BrandColour.Cranberry2, ButtonStyle.FilledCranberryWithShadow),
                (BrandColour.Teal1, ButtonStyle.FilledTealWithShadow),
                (BrandColour.Electric, ButtonStyle.FilledElectricWithShadow),
            };
            return styles.MinBy(s => Math.Pow(s.Colour.R - colour.R, 2) + Math.Pow(s.Colour.G - colour.G, 2) + Math.Pow(s.Colour.B - colour.B, 2)).Style;
        }

        /// <summary>
        /// A slightly darker shade, so the indicator's edge shows on light colours.
        /// </summary>
        public static Colour LegendIndicatorOutlineForColour(this Colour colour) => colour.DarkerShade(2);

        #endregion

        #region Models

        public static Colour ThemeColour(this Quest quest) => Colour.FromString(quest.ColorHexString);

        /// <summary>
        /// The quest's levels the user has not completed; the sidekick shows when none are left.
        /// </summary>
        public static int LevelsUntilSidekickReveal(this Quest quest)
        {
            return quest.Levels.Count(level => App.UserData.QuestLevels.FirstOrDefault(l => l.ID.ToString() == level.ID)?.Status != Status.Complete);
        }

        public static bool IsSidekickRevealed(this Quest quest) => quest.LevelsUntilSidekickReveal() == 0;

        /// <summary>
        /// The title in large type over the subtitle in small capitals.
        /// </summary>
        public static XAttributedText AttributedSidekickTitle(this Sidekick sidekick)
        {
            var title = new XAttributedText(sidekick.Title, new XTextAttributes { Font = BrandFont.MuliExtraBold(32) });
            var subtitle = new XAttributedText(sidekick.Subtitle.ToUpper(), new XTextAttributes { Font = BrandFont.MuliBold(14) });
            return title.Appending(subtitle, "\n");
        }

        public static string FriendlyName(this StepType type)
        {
            switch (type)
            {
                case StepType.Learning:
                    return "Learn";
                case StepType.Test:
                    return "Test";
                case StepType.Mission:
                    return "Mission";
                default:
                    return "Reflect";
            }
        }

        /// <summary>
        /// The leaderboard animation (a Lottie asset name): its own for the leader, else by the
        /// user's percentile band.
        /// </summary>
        public static string AnimationNameForPercentile(this int percentile, bool isFirst) => "animation_" + LeaderboardBand(percentile, isFirst);

        /// <summary>
        /// The leaderboard icon (an image name), chosen as AnimationNameForPercentile chooses.
        /// </summary>
        public static string IconNameForPercentile(this int percentile, bool isFirst) => LeaderboardBand(percentile, isFirst);

        static string LeaderboardBand(int percentile, bool isFirst)
        {
            if (isFirst)
            {
                return "leaderboard_first";
            }
            return percentile >= 75 ? "leaderboard_top" : percentile >= 50 ? "leaderboard_middle" : "leaderboard_bottom";
        }

        #endregion

        #region Values

        public static bool IsValidEmailAddress(this string text) => Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// A password needs at least 8 characters; validationError says what is wrong, or is null.
        /// </summary>
        public static bool IsValidPassword(this string text, out string validationError)
        {
            validationError = text.Length < 8 ? "Password must be at least 8 characters" : null;
            return validationError == null;
        }

        /// <summary>
        /// An absolute http or https address.
        /// </summary>
        public static bool IsValidURL(this string text)
        {
            return Uri.TryCreate(text, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// The number of whole days left, or of hours when less than a day, or of minutes when less
        /// than an hour; 0 once the time has passed.
        /// </summary>
        public static string GetRemainingTimeValue(this TimeSpan time) => RemainingTime(time).Value.ToString();

        /// <summary>
        /// The unit of GetRemainingTimeValue: "days", "day", "hours", "hour", "minutes" or
        /// "minute".
        /// </summary>
        public static string GetRemainingTimeLabelFormatted(this TimeSpan time)
        {
            var (value, unit) = RemainingTime(time);
            return value == 1 ? unit : unit + "s";
        }

        static (int Value, string Unit) RemainingTime(TimeSpan time)
        {
            if (time.TotalDays >= 1)
            {
                return ((int)time.TotalDays, "day");
            }
            if (time.TotalHours >= 1)
            {
                return ((int)time.TotalHours, "hour");
            }
            return (Math.Max(0, (int)time.TotalMinutes), "minute");
        }

        #endregion

        #region Animations

        /// <summary>
        /// Loads the asset Lottie/{name}.json into the view; a failure is logged and leaves it
        /// empty.
        /// </summary>
        public static void SetupAnimation(this LottieAnimationView view, string name)
        {
            try
            {
                using var reader = new StreamReader(Application.Context.Assets.Open($"Lottie/{name}.json"));
                view.SetAnimationFromJson(reader.ReadToEnd(), name);
            }
            catch (Exception e)
            {
                Log.Debug($"Failed to load Lottie animation '{name}'.", e);
            }
        }

        /// <summary>
        /// The progress (0 to 1) of two times of the loaded animation, each written
        /// "hours:minutes:seconds:frames". Before an animation is loaded it is the whole range.
        /// </summary>
        public static Tuple<float, float> AnimationProgressForFrame(this LottieAnimationView view, string startFrame, string endFrame)
        {
            var composition = view.Composition;
            if (composition == null)
            {
                return Tuple.Create(0f, 1f);
            }

            float Progress(string time)
            {
                var parts = time.Split(':').Select(int.Parse).ToArray();
                var frame = ((parts[0] * 60 + parts[1]) * 60 + parts[2]) * composition.FrameRate + parts[3];
                return Math.Clamp((frame - composition.StartFrame) / (composition.EndFrame - composition.StartFrame), 0f, 1f);
            }

            return Tuple.Create(Progress(startFrame), Progress(endFrame));
        }

        #endregion

        #region Navigation

        public static void OpenVideoPlayerActivity(this Activity activity, string url)
        {
            var intent = new Intent(activity, typeof(VideoPlayerActivity));
            intent.PutExtra(VideoPlayerActivity.VideoUrl, url);
            activity.StartActivity(intent);
        }

        /// <summary>
        /// Pushes a web view of the address, titled title.
        /// </summary>
        public static void OpenWebViewController(this XViewController controller, string title, string url)
        {
            controller.NavigationController.PushController(new WebViewController(new Uri(url)) { Title = title }, true);
        }

        /// <summary>
        /// Presents the VIA character strengths survey: the content of the quests' VIA module (the
        /// Self-Awareness mission's). Closing it calls completion with whether the survey went on
        /// to its end page (an address ending in "integrated"), where the results have been taken
        /// into the user's data.
        /// </summary>
        public static void OpenVIASurveyWebViewController(this XViewController controller, Action<bool> completion)
        {
            var module = App.Instance.ServiceProvider.GetRequiredService<IAppData>().Quests.SelectMany(q => q.Levels)
                .SelectMany(l => l.Steps).SelectMany(s => s.Modules).First(m => m.Type == ModuleType.VIASurvey);
            var survey = new WebViewController(module.ContentHTML) { Title = "VIA Survey" };

            var closeItem = new XBarButtonItem { Title = Strings.AlertButtonLabelClose };
            closeItem.Actioned += (sender, e) =>
            {
                survey.DismissController(true, () => completion(survey.CurrentUrl?.EndsWith("/integrated") == true));
            };
            survey.NavigationItem.RightBarButtonItem = closeItem;

            controller.PresentController(new NavigationController(survey), true);
        }

        #endregion
    }
}
