// Stand-in for Android.Content.Intent (Mono.Android): keeps action, type, flags, target activity type and extras.
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        public Intent() { }

        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }

        /// <summary>
        /// The packageContext argument is ignored and only the class is kept, whereas Android also
        /// takes the component's package from that context.
        /// </summary>
        public Intent(Context packageContext, Type type) { ComponentType = type; }

        public string Action { get; set; }

        public string Type { get; set; }

        public Net.Uri Data { get; set; }

        public string DataString => Data?.ToString();

        public ActivityFlags Flags { get; set; }

        /// <summary>The activity (or service) class the intent names, if it was made with one.</summary>
        public Type ComponentType { get; set; }

        public Bundle Extras { get; private set; }

        public Intent SetAction(string action) { Action = action; return this; }

        /// <summary>
        /// Data is left as it was, whereas Android's setType clears any data set before it.
        /// </summary>
        public Intent SetType(string type) { Type = type; return this; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        private Bundle Bundle => Extras ??= new Bundle();

        public Intent PutExtra(string name, string value) { Bundle.PutString(name, value); return this; }
        public Intent PutExtra(string name, Intent value) { Bundle.Put(name, value); return this; }

        public string GetStringExtra(string name) => Extras?.GetString(name);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent { Action = ActionChooser };
            chooser.PutExtra(ExtraIntent, target);
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        public override string ToString() => $"Intent {{ act={Action} typ={Type} cmp={ComponentType?.Name} dat={Data} }}";
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 268435456,
        ClearTop = 67108864,
        SingleTop = 536870912,
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }
}
