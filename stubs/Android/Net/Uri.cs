// Stand-in for Android.Net.Uri (Mono.Android): keeps the text it was parsed from.
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => Split(out _, out _);

        /// <summary>
        /// Host is null when System.Uri cannot read the text as an absolute address.
        /// </summary>
        public string Host => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u.Host : null;

        public string Path => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u.AbsolutePath : text;

        private string Split(out string rest, out int colon)
        {
            colon = text?.IndexOf(':') ?? -1;
            rest = colon >= 0 ? text.Substring(colon + 1) : text;
            return colon > 0 ? text.Substring(0, colon) : null;
        }

        public override string ToString() => text;

        public override bool Equals(object obj) => obj is Uri other && other.text == text;

        public override int GetHashCode() => text?.GetHashCode() ?? 0;
    }
}
