using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Firebase.Messaging;

namespace Pelnetix.Host
{
    /// <summary>
    /// Plays Android's part for the app: creates the Application and its activities, runs their
    /// lifecycle, pumps the main looper, shows the screen as text and passes the user's taps and
    /// typing on.
    /// </summary>
    public sealed class Device : IDisposable
    {
        private readonly List<Activity> activities = new List<Activity>();

        /// <summary>What the app asked the system to open outside itself (browser, e-mail, share).</summary>
        public List<string> Outside { get; } = new List<string>();

        public Device()
        {
            Looper.PrepareMainLooper();
            Activity.ClearStartedIntents();
            Activity.Finished += (sender, e) => Close((Activity)sender);
        }

        public App App { get; private set; }

        public Activity Activity => activities.LastOrDefault();

        /// <summary>Starts the app as the launcher would, and runs it until it is idle.</summary>
        public void Start()
        {
            CreateApplication();
            Launch();
        }

        public void CreateApplication()
        {
            App = new App();
            App.OnCreate();
            // Firebase hands the app this installation's registration token as it starts.
            FirebaseMessagingService.DeliverNewToken("fcm-" + WelbeBex.Xplat.Bootstrapper.HostInfo.DeviceIdentifier);
        }

        /// <summary>Opens the launcher activity, as a tap on the app's icon does.</summary>
        public void Launch()
        {
            Open(new App.AppActivity(), new Intent());
            Settle();
        }

        /// <summary>Closes the app's activities, as the system does when the app's task ends.</summary>
        public void Dispose()
        {
            while (Activity != null)
            {
                Close(Activity);
            }
            Activity.ClearStartedIntents();
        }

        /// <summary>Runs the main looper until nothing is due, then handles what the app asked the system for.</summary>
        public void Settle()
        {
            do
            {
                Looper.MainLooper.RunUntilIdle();
            }
            while (HandleStartedIntents());
        }

        public void Wait(double seconds)
        {
            Looper.MainLooper.RunFor(TimeSpan.FromSeconds(seconds));
            Settle();
        }

        /// <summary>Runs the app until the condition holds; false if it did not within the timeout.</summary>
        public bool WaitFor(Func<bool> condition, double seconds = 20)
        {
            var done = Looper.MainLooper.RunUntil(condition, TimeSpan.FromSeconds(seconds));
            Settle();
            return done;
        }

        public bool WaitForText(string text, double seconds = 20) => WaitFor(() => Screen().Contains(text, StringComparison.OrdinalIgnoreCase), seconds);

        /// <summary>Taps the link showing the text in a web page on the screen.</summary>
        private bool TapWebLink(string text)
        {
            foreach (var web in Visible(Activity.Window.DecorView).OfType<WebView>())
            {
                foreach (System.Text.RegularExpressions.Match link in System.Text.RegularExpressions.Regex.Matches(web.Data ?? "", "<a [^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>"))
                {
                    if (Matches(System.Text.RegularExpressions.Regex.Replace(link.Groups[2].Value, "<[^>]+>", ""), text))
                    {
                        web.FollowLink(System.Net.WebUtility.HtmlDecode(link.Groups[1].Value));
                        Settle();
                        return true;
                    }
                }
            }
            return false;
        }

        public void Back()
        {
            Activity?.OnBackPressed();
            Settle();
        }

        /// <summary>A push message from the messaging service, with the text as its body.</summary>
        public void Push(string body)
        {
            FirebaseMessagingService.Deliver(new Dictionary<string, string> { ["body"] = body }, "host");
            Settle();
        }

        /// <summary>Taps the view showing the text (a notification, a link in a text or a web page, or the view and its nearest clickable parent).</summary>
        public bool Tap(string text)
        {
            var notification = NotificationManager.Posted.LastOrDefault(n => Matches(n.Notification.Text, text) || Matches(n.Notification.Title, text));
            if (notification.Notification != null)
            {
                if (notification.Notification.AutoCancel)
                {
                    ((NotificationManager)App.GetSystemService(Context.NotificationService)).Cancel(notification.Id);
                }
                notification.Notification.ContentIntent?.Send();
                Settle();
                return true;
            }

            var view = Find(text, v => true);
            if (view == null)
            {
                return Activity != null && TapWebLink(text);
            }

            if (view is TextView label && label.TextFormatted is ISpanned spanned && !Matches(label.Text, text))
            {
                var span = spanned.GetSpans(0, spanned.Length(), null).OfType<ClickableSpan>()
                    .FirstOrDefault(s => Matches(label.Text.Substring(spanned.GetSpanStart(s), spanned.GetSpanEnd(s) - spanned.GetSpanStart(s)), text));
                // As on Android, the touch at the link's first character goes to the label, whose movement method handles it.
                if (span != null && Touch(label, LinkPoint(label, spanned.GetSpanStart(span))))
                {
                    Settle();
                    return true;
                }
            }

            for (var target = view; target != null; target = target.Parent as View)
            {
                if (target.HasOnClickListeners && target.PerformClick())
                {
                    Settle();
                    return true;
                }
            }

            if (!Touch(view))
            {
                Overlay(view)?.PerformClick();
            }
            Settle();
            return true;
        }

        /// <summary>
        /// The tap area laid over a view that takes no tap itself: a clickable view showing nothing, added after it
        /// (so drawn above it) in the nearest enclosing layout that has one.
        /// </summary>
        private static View Overlay(View view)
        {
            for (var child = view; child.Parent is ViewGroup group; child = group)
            {
                var overlay = Enumerable.Range(group.IndexOfChild(child) + 1, group.ChildCount - group.IndexOfChild(child) - 1)
                    .Select(group.GetChildAt)
                    .FirstOrDefault(v => v.HasOnClickListeners && v.Visibility == ViewStates.Visible && Describe(v) == null && !(v is ViewGroup g && g.ChildCount > 0));
                if (overlay != null)
                {
                    return overlay;
                }
            }
            return null;
        }

        /// <summary>Types the text into the field whose hint (or shown text) is the given one.</summary>
        public bool Type(string field, string text)
        {
            var view = Find(field, v => v is EditText) as EditText;
            if (view == null)
            {
                return false;
            }

            view.RequestFocus();
            view.Text = text;
            Settle();
            return true;
        }

        /// <summary>The screen as text: notifications, then every visible view that shows something, top to bottom.</summary>
        public string Screen()
        {
            var text = new StringBuilder();
            foreach (var (_, notification) in NotificationManager.Posted)
            {
                text.AppendLine($"(notification) {notification.Title}: {notification.Text}");
            }
            foreach (var item in Outside)
            {
                text.AppendLine($"(opened outside the app) {item}");
            }
            if (Activity != null)
            {
                foreach (var view in Visible(Activity.Window.DecorView))
                {
                    var line = Describe(view) ?? (Unlabelled(view) is string name ? $"[{name}]" : null);
                    if (line != null)
                    {
                        text.AppendLine(line);
                    }
                }
            }
            return text.ToString();
        }

        private static string Describe(View view)
        {
            switch (view)
            {
                case EditText field:
                    var value = field.TransformationMethod is Android.Text.Method.PasswordTransformationMethod ? new string('*', field.Text?.Length ?? 0) : field.Text;
                    return $"[{field.Hint}: {value}]";
                case TextView label when !string.IsNullOrWhiteSpace(label.Text):
                    return label.HasOnClickListeners || label is Button ? $"[{label.Text.Trim()}]" : label.Text.Trim();
                case ImageView image when image.Drawable != null:
                    return image.HasOnClickListeners ? $"[image {image.Drawable}]" : $"(image {image.Drawable})";
                case VideoView video when video.VideoUri != null:
                    return $"(video {video.VideoUri}{(video.IsPlaying ? ", playing" : "")})";
                case WebView web when web.Url != null || web.Data != null:
                    return $"(web page {(web.Data != null ? Shorten(web.Data) : web.Url)})";
                default:
                    return view.HasOnClickListeners && view.ContentDescription != null ? $"[{view.ContentDescription}]" : null;
            }
        }

        /// <summary>A tap area: a tappable view that shows and holds nothing (e.g. the play button over a picture), named by its type.</summary>
        private static string Unlabelled(View view) => view.HasOnClickListeners && !(view is ViewGroup { ChildCount: > 0 }) && Describe(view) == null ? view.GetType().Name : null;

        private static string Shorten(string html)
        {
            var text = System.Text.RegularExpressions.Regex.Replace(html, "<[^>]+>", " ");
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\s+", " ").Trim();
            return text.Length > 200 ? text.Substring(0, 200) + "..." : text;
        }

        private static IEnumerable<View> Visible(View view)
        {
            if (view.Visibility != ViewStates.Visible || view.Alpha <= 0)
            {
                yield break;
            }

            yield return view;

            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    foreach (var child in Visible(group.GetChildAt(i)))
                    {
                        yield return child;
                    }
                }
            }
        }

        /// <summary>The topmost visible view whose shown text is the given one (in the same case first); failing that, the topmost that contains it.</summary>
        private View Find(string text, Func<View, bool> filter)
        {
            if (Activity == null)
            {
                return null;
            }

            var views = Visible(Activity.Window.DecorView).Where(filter).Reverse().ToList();
            return views.FirstOrDefault(v => Shown(v).Any(s => s?.Trim() == text.Trim()))
                ?? views.FirstOrDefault(v => Shown(v).Any(s => Matches(s, text)))
                ?? views.FirstOrDefault(v => Shown(v).Any(s => s?.Contains(text, StringComparison.OrdinalIgnoreCase) == true));
        }

        private static IEnumerable<string> Shown(View view)
        {
            yield return view.ContentDescription;
            yield return Unlabelled(view);
            if (view is TextView label)
            {
                yield return label.Text;
                yield return label.Hint;
            }
            if (view is ImageView image)
            {
                yield return image.Drawable?.ToString();
            }
        }

        private static bool Matches(string shown, string text) => string.Equals(shown?.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase);

        private static bool Touch(View view, (float X, float Y) at = default)
        {
            var down = view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, at.X, at.Y, 0));
            return view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, at.X, at.Y, 0)) || down;
        }

        /// <summary>The middle of the character at the offset, in the label's own coordinates.</summary>
        private static (float X, float Y) LinkPoint(TextView label, int offset)
        {
            var layout = label.Layout;
            var line = layout.GetLineForOffset(offset);
            return (label.TotalPaddingLeft - label.ScrollX + (layout.GetPrimaryHorizontal(offset) + layout.GetPrimaryHorizontal(offset + 1)) / 2,
                label.TotalPaddingTop - label.ScrollY + (layout.GetLineTop(line) + layout.GetLineBottom(line)) / 2f);
        }

        private void Open(Activity activity, Intent intent)
        {
            Activity?.PerformPause();
            activity.Intent = intent;
            activities.Add(activity);
            activity.PerformCreate();
            activity.PerformStart();
            activity.PerformResume();
        }

        private void Close(Activity activity)
        {
            if (activities.Remove(activity))
            {
                activity.PerformPause();
                activity.PerformStop();
                activity.PerformDestroy();
                Activity?.PerformResume();
            }
        }

        /// <summary>Opens the activities the app started; what would leave the app is noted. True when anything was started.</summary>
        private bool HandleStartedIntents()
        {
            var intents = Activity.StartedIntents;
            if (intents.Count == 0)
            {
                return false;
            }
            Activity.ClearStartedIntents();

            foreach (var intent in intents)
            {
                var target = intent.Action == Intent.ActionChooser ? intent.Extras?.Get(Intent.ExtraIntent) as Intent ?? intent : intent;
                if (target.ComponentType != null && typeof(Activity).IsAssignableFrom(target.ComponentType))
                {
                    var running = activities.FirstOrDefault(a => a.GetType() == target.ComponentType);
                    if (running != null)
                    {
                        running.PerformNewIntent(target);
                    }
                    else
                    {
                        Open((Activity)Activator.CreateInstance(target.ComponentType), target);
                    }
                }
                else
                {
                    var extras = target.Extras;
                    Outside.Add($"{target.Action} {target.DataString} {extras?.GetString(Intent.ExtraSubject)} {extras?.GetString(Intent.ExtraText)}".Trim());
                }
            }
            return true;
        }
    }
}
