/*
 * Link span that raises Actioned with its address as a Uri when clicked.
 */
using System;

using Android.Text.Style;
using Android.Views;

namespace WelbeBex.Xplat.UI.Droid
{
    internal class LinkTextAttachment : URLSpan
    {
        public event Action<Uri> Actioned;

        public LinkTextAttachment(string url) : base(url)
        {
        }

        public LinkTextAttachment(Uri uri) : base(uri?.ToString())
        {
        }

        public override void OnClick(View widget)
        {
            // With no URL, a click raises nothing.
            if (URL != null)
            {
                Actioned?.Invoke(new Uri(URL));
            }
        }

        public override void UpdateDrawState(Android.Text.TextPaint ds)
        {
            // The base call applies the link colour and underline; only the underline is then
            // cleared.
            base.UpdateDrawState(ds);
            ds.UnderlineText = false;
        }
    }
}
