/*
 * Shows one suggestion as a pill-shaped chip in a collection view, holding a centred single-line
 * label. Bind copies Suggestion into the label. Setting IsChecked repaints the chip blue when
 * checked and stone when unchecked. Until IsChecked is first set, the chip keeps the transparent
 * background and white text from InitialiseViews.
 */
using Android.Content;
using Android.Views;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class SuggestionCollectionItem : XCollectionViewItem
    {
        public string Suggestion;

        bool isChecked;
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                // The field is assigned first because SetIsChecked reads the IsChecked property,
                // not its own parameter, to choose the colours.
                SetIsChecked(isChecked);
            }
        }

        ILabel title;
        public SuggestionCollectionItem(Context context) : base(context)
        {
            InitialiseViews();

            // The label is 30dp tall with 10dp side margins. This matches the 30dp height that
            // SuggestiveTextInputView gives its suggestion strip.
            this.AddView(title.AsNative(), ViewGroup.LayoutParams.WrapContent, 30.dp(), config => 
            {
                ((ViewGroup.MarginLayoutParams)config).SetMargins(10.dp(), 0, 10.dp(), 0);
            });

            // Clipping to a 15dp rounded outline keeps the coloured background inside the rounded
            // corners.
            OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
            ClipToOutline = true;
        }

        void InitialiseViews()
        {
            DynamicDimension = DimensionType.Width;
            BackgroundColour = Colour.Transparent;

            title = this.CreateView<ILabel>((label) =>
            {
                label.Font = SystemFont.Medium(14);
                label.TextColour = Colour.White;
                label.VerticalGravity = VerticalGravity.Middle;
                label.HorizontalGravity = HorizontalGravity.Center;
                label.MaximumLines = 1;
            });
        }

        void SetIsChecked(bool isChecked)
        {
            BackgroundColour = IsChecked ? BrandColour.Blue3 : BrandColour.Stone5;
            title.TextColour = IsChecked ? BrandColour.Blue1 : BrandColour.Stone2;
        }

        public override void Bind()
        {
            // Only the text is bound here. The checked colours come from whoever sets IsChecked.
            title.Text = Suggestion;
        }

        public override void Unbind()
        {
        }
    }
}
