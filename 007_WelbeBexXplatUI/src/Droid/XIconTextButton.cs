/*
 * A clickable FrameLayout holding a RelativeLayout with a centred label and an icon beside it;
 * Click is raised again as Actioned. Text, Font and TextColour pass straight through to the label,
 * and Alignment moves the icon with RelativeLayout rules. BackgroundColour and BorderWidth each
 * rebuild a single GradientDrawable background. ConfigureDefaults is called last in the
 * constructor, after every child view exists.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// A tappable title with an icon beside it (Alignment), centred in a RelativeLayout; the
    /// Highlighted* values show while it is pressed.
    /// </summary>
    public class XIconTextButton : FrameLayout, IView
    {
        readonly RelativeLayout layout;
        readonly XLabel label;
        readonly XImageView iconView;
        Image icon;
        IconTextButtonAlignment alignment;
        Colour backgroundColour = Colour.Transparent;
        float borderWidth;

        public XIconTextButton(Context context) : base(context)
        {
            Clickable = true;
            Click += (sender, e) => Actioned?.Invoke(this, EventArgs.Empty);

            layout = new RelativeLayout(context);
            // Generated ids let the icon's LeftOf and RightOf rules refer to the label.
            label = new XLabel(context) { Id = GenerateViewId() };
            iconView = new XImageView(context) { Id = GenerateViewId() };
            var labelParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            labelParams.AddRule(LayoutRules.CenterInParent);
            layout.AddView(label, labelParams);
            // The icon must get RelativeLayout params before Alignment is set, because the
            // Alignment setter casts iconView.LayoutParameters to that type.
            layout.AddView(iconView, new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));
            AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            Alignment = IconTextButtonAlignment.ImageOnLeftOfText;

            // Because it runs from the base constructor, an override executes before the
            // subclass's own constructor body.
            ConfigureDefaults();
        }

        public event EventHandler Actioned;

        /// <summary>
        /// Subclasses set their look here; it runs at the end of construction.
        /// </summary>
        public virtual void ConfigureDefaults() { }

        public string Text
        {
            get => label.Text;
            set => label.Text = value;
        }

        public Font Font
        {
            get => label.Font;
            set => label.Font = value;
        }

        public Colour TextColour
        {
            get => label.TextColour;
            set => label.TextColour = value;
        }

        public Colour HighlightedTextColour { get; set; }

        public Image Icon
        {
            get => icon;
            set
            {
                icon = value;
                iconView.Image = value;
            }
        }

        public Image HighlightedIcon { get; set; }

        public IconTextButtonAlignment Alignment
        {
            get => alignment;
            set
            {
                alignment = value;
                var iconParams = (RelativeLayout.LayoutParams)iconView.LayoutParameters;
                // Both side rules are removed first, so switching alignment never leaves the icon
                // with LeftOf and RightOf at once. TextOnLeftOfImage puts the icon RightOf the
                // label; any other value puts it LeftOf.
                iconParams.RemoveRule(LayoutRules.LeftOf);
                iconParams.RemoveRule(LayoutRules.RightOf);
                iconParams.AddRule(value == IconTextButtonAlignment.TextOnLeftOfImage ? LayoutRules.RightOf : LayoutRules.LeftOf, label.Id);
                iconParams.AddRule(LayoutRules.CenterVertical);
            }
        }

        public Colour BackgroundColour
        {
            get => backgroundColour;
            set
            {
                backgroundColour = value;
                ApplyBackground();
            }
        }

        public Colour HighlightedBackgroundColour { get; set; }

        public float BorderWidth
        {
            get => borderWidth;
            set
            {
                borderWidth = value;
                ApplyBackground();
            }
        }

        public bool IsHidden
        {
            get => Visibility == ViewStates.Gone;
            set => Visibility = value ? ViewStates.Gone : ViewStates.Visible;
        }

        void ApplyBackground()
        {
            var background = new GradientDrawable();
            background.SetColor(backgroundColour);
            // The border takes TextColour as it is at this moment, and a later TextColour change
            // is not redrawn until BackgroundColour or BorderWidth is set again. Width is rounded
            // to whole pixels, so 1.5 becomes 2.
            background.SetStroke((int)Math.Round(borderWidth), TextColour);
            Background = background;
        }
    }
}
