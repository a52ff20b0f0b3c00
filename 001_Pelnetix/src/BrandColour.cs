/*
 * Defines the app's named colour palette as static readonly Colour values, each parsed once from a
 * hex string by Colour.FromString. The values fall into colour families with numbered variants, a
 * few standalone accents, two border colours and a Defaults block that assigns UI roles such as
 * text, field labels and backgrounds. The Defaults block reuses earlier fields, so it depends on
 * C# running static field initialisers in the order they are written. Callers read the fields
 * directly, and nothing is recomputed after the first parse.
 */
using Android.App;
using WelbeBex.Xplat.UI;

namespace Pelnetix
{
    /// <summary>
    /// Declared as a struct but used only to group static fields; it has no instance members, so an
    /// instance of it carries nothing.
    /// </summary>
    public struct BrandColour
    {
        /// <summary>
        /// Every field here is parsed when the type's static initialiser runs, on first access to
        /// any BrandColour member. If Colour.FromString throws for one string, the failure surfaces
        /// as a TypeInitializationException at that first access, not at the offending field.
        /// </summary>
        public static readonly Colour Orange1 = Colour.FromString("#F24A0D");
        public static readonly Colour Orange2 = Colour.FromString("#EB734F");
        public static readonly Colour Orange3 = Colour.FromString("#F7A385");
        public static readonly Colour Orange4 = Colour.FromString("#F1C1B0");
        public static readonly Colour Orange5 = Colour.FromString("#FFEFE9");

        /// <summary>
        /// Stone variants back most of the Defaults below (ContentBackground, NormalText,
        /// TitleText, FieldText, FieldTextDark), so editing one of these strings also changes those
        /// roles.
        /// </summary>
        public static readonly Colour Stone1 = Colour.FromString("#2B2929");
        public static readonly Colour Stone2 = Colour.FromString("#696666");
        public static readonly Colour Stone3 = Colour.FromString("#ABA6A3");
        public static readonly Colour Stone4 = Colour.FromString("#D4CFC9");
        public static readonly Colour Stone5 = Colour.FromString("#F7F5F5");

        /// <summary>
        /// Sky2 is reused as FieldLabel in the Defaults block.
        /// </summary>
        public static readonly Colour Sky1 = Colour.FromString("#0F1C42");
        public static readonly Colour Sky2 = Colour.FromString("#1F3059");
        public static readonly Colour Sky3 = Colour.FromString("#6074A7");
        public static readonly Colour Sky4 = Colour.FromString("#9CA8C9");
        public static readonly Colour Sky5 = Colour.FromString("#E7EDFD");

        /// <summary>
        /// Standalone colours with no numbered variants.
        /// </summary>
        public static readonly Colour Electric = Colour.FromString("#00DBD9");
        public static readonly Colour Pepper = Colour.FromString("#E02020");

        public static readonly Colour Magenta1 = Colour.FromString("#99417C");
        public static readonly Colour Magenta2 = Colour.FromString("#E961B6");
        public static readonly Colour Magenta3 = Colour.FromString("#FFD9F5");

        public static readonly Colour Purple1 = Colour.FromString("#4F367F");
        public static readonly Colour Purple2 = Colour.FromString("#7F4FC5");
        public static readonly Colour Purple3 = Colour.FromString("#E7E4FF");

        public static readonly Colour Blue1 = Colour.FromString("#3D6D99");
        public static readonly Colour Blue2 = Colour.FromString("#64AEFF");
        public static readonly Colour Blue3 = Colour.FromString("#DCF3FF");

        public static readonly Colour Teal1 = Colour.FromString("#0BB6C2");
        public static readonly Colour Teal2 = Colour.FromString("#DCFFFA");

        public static readonly Colour Yellow1 = Colour.FromString("#703500");
        public static readonly Colour Yellow2 = Colour.FromString("#FAB600");
        public static readonly Colour Yellow3 = Colour.FromString("#FFEDDC");
        public static readonly Colour Yellow4 = Colour.FromString("#FFA800");

        public static readonly Colour Cranberry1 = Colour.FromString("#991600");
        public static readonly Colour Cranberry2 = Colour.FromString("#FF2F00");
        public static readonly Colour Cranberry3 = Colour.FromString("#FFDFD9");

        // Extras
        public static readonly Colour Blank = Colour.FromString("#FEFEFE");

        /// <summary>
        /// These families follow the same numbered pattern, with three variants each.
        /// </summary>
        public static readonly Colour Sunshine1 = Colour.FromString("#DD8B07");
        public static readonly Colour Sunshine2 = Colour.FromString("#FEDF11");
        public static readonly Colour Sunshine3 = Colour.FromString("#F9EBD4");

        public static readonly Colour Tiger1 = Colour.FromString("#AD422A");
        public static readonly Colour Tiger2 = Colour.FromString("#FF7034");
        public static readonly Colour Tiger3 = Colour.FromString("#FFE2D6");

        public static readonly Colour NeonPink1 = Colour.FromString("#910652");
        public static readonly Colour NeonPink2 = Colour.FromString("#EF2877");
        public static readonly Colour NeonPink3 = Colour.FromString("#FFCCE0");

        public static readonly Colour Grape1 = Colour.FromString("#500D54");
        public static readonly Colour Grape2 = Colour.FromString("#AB1399");
        public static readonly Colour Grape3 = Colour.FromString("#EED0EA");

        public static readonly Colour Nebula1 = Colour.FromString("#280A7A");
        public static readonly Colour Nebula2 = Colour.FromString("#561EC1");
        public static readonly Colour Nebula3 = Colour.FromString("#DDD3F5");

        public static readonly Colour Cobalt1 = Colour.FromString("#021F5E");
        public static readonly Colour Cobalt2 = Colour.FromString("#163DD7");
        public static readonly Colour Cobalt3 = Colour.FromString("#C9D6FB");

        public static readonly Colour Peach1 = Colour.FromString("#EF896B");
        public static readonly Colour Peach2 = Colour.FromString("#F7BBA5");
        public static readonly Colour Peach3 = Colour.FromString("#FFDFCA");


        public static readonly Colour Punch1 = Colour.FromString("#DC4457");
        public static readonly Colour Punch2 = Colour.FromString("#ED8495");
        public static readonly Colour Punch3 = Colour.FromString("#F6AFB7");

        public static readonly Colour Rose1 = Colour.FromString("#C51A46");
        public static readonly Colour Rose2 = Colour.FromString("#E05186");
        public static readonly Colour Rose3 = Colour.FromString("#EE8DB7");

        public static readonly Colour Fandango1 = Colour.FromString("#6D0E50");
        public static readonly Colour Fandango2 = Colour.FromString("#A73B8F");
        public static readonly Colour Fandango3 = Colour.FromString("#CD7BC4");

        public static readonly Colour Lollipop1 = Colour.FromString("#300659");
        public static readonly Colour Lollipop2 = Colour.FromString("#6F2697");
        public static readonly Colour Lollipop3 = Colour.FromString("#A571C8");

        public static readonly Colour Eggplant1 = Colour.FromString("#190336");
        public static readonly Colour Eggplant2 = Colour.FromString("#501C75");
        public static readonly Colour Eggplant3 = Colour.FromString("#B4A2D4");

        /// <summary>
        /// Holds the same hex string as Orange1 but is parsed separately rather than aliasing that
        /// field, so changing Orange1 leaves OrangeBorder as it is; the two must be edited together
        /// to stay matched.
        /// </summary>
        public static readonly Colour OrangeBorder = Colour.FromString("#F24A0D");
        /// <summary>
        /// Likewise repeats Stone4's string instead of referring to Stone4.
        /// </summary>
        public static readonly Colour GreyBorder = Colour.FromString("#D4CFC9");


        // MARK: - Defaults

        public static readonly Colour ContentBackground = BrandColour.Stone5;
        /// <summary>
        /// These defaults copy palette fields that are declared above them. Static initialisers run
        /// top to bottom, and a field read before its own initialiser yields default(Colour).
        /// Moving this block above the palette would therefore leave these roles at the default
        /// value instead of the brand colour.
        /// </summary>
        public static readonly Colour NormalText = BrandColour.Stone2;
        /// <summary>
        /// TitleText and NormalText both resolve to Stone2, so the two roles currently render
        /// alike; point one at another field to tell them apart.
        /// </summary>
        public static readonly Colour TitleText = BrandColour.Stone2;
        public static readonly Colour FieldLabel = BrandColour.Sky2;
        public static readonly Colour FieldText = BrandColour.Stone2;
        public static readonly Colour FieldTextDark = BrandColour.Stone1;
        /// <summary>
        /// Placeholder, DarkGrey and LightGrey come from their own literal strings rather than
        /// palette entries, so palette edits do not reach them.
        /// </summary>
        public static readonly Colour Placeholder = Colour.FromString("#DCDCDC");
        public static readonly Colour DarkGrey = Colour.FromString("#333333");
        public static readonly Colour LightGrey = Colour.FromString("#a1a1a1");
    }
}
