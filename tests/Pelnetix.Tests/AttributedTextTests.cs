/*
 * Checks that XAttributedText turns each text attribute into the Android span that draws it, and
 * that setting attributes on a range replaces the spans that covered that range.
 */
using Android.Graphics;
using Android.Text.Style;
using WelbeBex.Xplat.UI;
using Xunit;

namespace Pelnetix.Tests;

// Attributed text (006): each attribute becomes the span that draws it.
public class AttributedTextTests
{
    /// <summary>
    /// ForegroundColorSpan, URLSpan and BackgroundColorSpan all derive from CharacterStyle, so this
    /// one query returns every span overlapping start to end.
    /// </summary>
    static Java.Lang.Object[] Spans(XAttributedText text, int start, int end) => text.GetSpans(start, end, Java.Lang.Class.FromType(typeof(CharacterStyle)));

    [Fact]
    public void Attributes_become_spans_and_setting_a_range_replaces_its_spans()
    {
        var colour = Colour.FromString("#f7f5f6");
        var text = new XAttributedText("Read the terms", new XTextAttributes { ForegroundColor = colour, Link = new Uri("https://example.com/terms") });

        var spans = Spans(text, 0, text.Length());
        Assert.Equal(2, spans.Length);
        Assert.Equal((Color)colour, Assert.Single(spans.OfType<ForegroundColorSpan>()).ForegroundColor);
        Assert.Equal("https://example.com/terms", Assert.Single(spans.OfType<URLSpan>()).URL);

        text.SetAttributes(new XTextAttributes { BackgroundColor = Colour.Black }, 0, 4);

        // Only the background span is left over "Read", so the colour and link spans no longer
        // reach those four characters.
        Assert.IsType<BackgroundColorSpan>(Assert.Single(Spans(text, 0, 4)));
    }
}
