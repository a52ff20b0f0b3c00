/*
 * Builds a rounded in-app purchase card: a heading, a price, an optional special-offer price and
 * duration, and a purchase button with a round "Best value" badge overlapping its top-right
 * corner. The constructor first calls Initialise to create and style every child view, then nests
 * them in a vertical stack inside the card. Setting Style reruns UpdateStyle to recolour the card.
 * SetPurchaseButtonHidden and SetSpecialOfferHidden set both IsHidden and Android Visibility, so
 * hidden rows drop out of the layout. Only SetPurchaseButtonHidden can show the badge, and only
 * when Style is YearlyStyle.
 */
using Pelnetix.Models;
using Pelnetix.Views;
using Android.Content;
using Android.Views;
using Android.Widget;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Colour = WelbeBex.Xplat.UI.Colour;

namespace Pelnetix.Views
{
    /// <summary>
    /// The card clips its content to 15dp rounded corners, and its height comes from the wrapped
    /// content stack.
    /// </summary>
    public class IAPPanel : XContainerView
    {
        public enum StyleType { LevelStyle, QuestStyle, MiniQuestStyle, MonthlyStyle, YearlyStyle }
        LinearLayout contentStack;
        FrameLayout buttonContainer;
        /// <summary>
        /// These public child views stay null until Initialise runs at the start of the
        /// constructor.
        /// </summary>
        public XLabel HeadingLabel;
        public Label PriceLabel;
        public Label SpecialOfferPriceLabel;
        public Label SpecialOfferDurationLabel;
        public XTextButton PurchaseButton;
        public XContainerView bestValueBG;
        public XImageView bestValueIcon;
        public XLabel bestValueLabel;

        /// <summary>
        /// The enum's default makes LevelStyle the starting style, which is what Initialise's
        /// UpdateStyle call applies.
        /// </summary>
        StyleType _style;
        public IAPPanel(Context context) : base (context)
		{
            // Initialise has to run before anything below, because the following lines configure
            // and add the views it creates.
            Initialise();
            // The rounded outline together with ClipToOutline trims children to the card's 15dp
            // corners.
            OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
            ClipToOutline = true;
            contentStack = new LinearLayout(context);
            contentStack.Orientation = Orientation.Vertical;
            PurchaseButton.HorizontalGravity = HorizontalGravity.Center;
            PurchaseButton.MaximumLines = 2;
            var spacing = Constants.Padding2;

            // In Android LayoutParams, -1 means match parent and -2 means wrap content, so each
            // row fills the width and takes its own height.
            contentStack.AddView(HeadingLabel, -1, -2, (LinearLayout.LayoutParams layout) => {});
            contentStack.AddView(PriceLabel, -1, -2, (LinearLayout.LayoutParams layout) => {
                layout.TopMargin = spacing;
            });
            contentStack.AddView(SpecialOfferPriceLabel, -1, -2, (LinearLayout.LayoutParams layout) => {
                layout.TopMargin = spacing;
            });
            contentStack.AddView(SpecialOfferDurationLabel, -1, -2, (LinearLayout.LayoutParams layout) => {
                layout.TopMargin = spacing;
            });
            buttonContainer = new FrameLayout(Context);
            // Turning off child and padding clipping on the button container, the stack and the
            // card lets the badge, which is pushed outward by negative margins, draw past its
            // parents' bounds. The card's rounded outline clip still applies.
            buttonContainer.SetClipChildren(false);
            buttonContainer.SetClipToPadding(false);
            contentStack.SetClipChildren(false);
            contentStack.SetClipToPadding(false);
            SetClipChildren(false);
            SetClipToPadding(false);
            contentStack.AddView(buttonContainer, -1, -2, (LinearLayout.LayoutParams layout) => {
                layout.TopMargin = spacing;
            });
            // The button fills the row's width at a fixed height of 58dp, the same as the badge's
            // side.
            buttonContainer.AddView(PurchaseButton, -1, 58.dp());
            // The badge is 58dp square and pinned top-right. The negative margins move it up and
            // right by spacing. For example, with a spacing of 8px, its corner sits 8px above and
            // 8px to the right of the button's corner.
            buttonContainer.AddView(bestValueBG, 58.dp(), 58.dp(), (FrameLayout.LayoutParams layout) => {
                layout.RightMargin = -spacing;
                layout.TopMargin = -spacing;
                layout.Gravity = GravityFlags.Top | GravityFlags.Right;
            });
            // This holder stacks the star icon above the "Best value" text inside the badge.
            var bestValueContentHolder = new LinearLayout(Context);
            bestValueContentHolder.Orientation = Orientation.Vertical;
            bestValueBG.AddView(bestValueContentHolder, -1, -1);
            // The 12dp star gets a 6dp top margin and is centred horizontally.
            bestValueContentHolder.AddView(bestValueIcon, 12.dp(), 12.dp(), (LinearLayout.LayoutParams layout) => {
                layout.TopMargin = 6.dp();
                layout.Gravity = GravityFlags.Center;
            });
            bestValueContentHolder.AddView(bestValueLabel, -1, -1, (LinearLayout.LayoutParams layout) => {
                layout.Gravity = GravityFlags.Center;
            });

            // A corner radius of half the 58dp side turns the square badge into a circle.
            bestValueBG.OutlineProvider = new RoundedCornerOutlineProvider(58.dp() / 2);
            bestValueBG.ClipToOutline = true;

            // The stack is inset by Constants.Padding on every side, and its wrapped height sets
            // the card's height.
            AddView(contentStack, -1, -2, (FrameLayout.LayoutParams layout) => {
                layout.LeftMargin = Constants.Padding;
                layout.TopMargin = Constants.Padding;
                layout.RightMargin = Constants.Padding;
                layout.BottomMargin = Constants.Padding;
            });
        }
        /// <summary>
        /// The setter recolours the card straight away. Level, Quest and MiniQuest hide the badge,
        /// while Monthly and Yearly leave it as it was, so call SetPurchaseButtonHidden afterwards
        /// to update it.
        /// </summary>
        public StyleType Style { get => _style; set { _style = value; UpdateStyle(); } }

        /// <summary>
        /// This creates and styles each child view but does not lay them out; the constructor adds
        /// them to the hierarchy afterwards.
        /// </summary>
        void Initialise()
        {
            HeadingLabel = this.CreateView<XLabel>((view) =>
            {
                view.Text = " ";
                view.Font = BrandFont.MuliBold(24);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
            });
            PriceLabel = this.CreateView<Label>((view) =>
            {
                view.Text = " ";
                view.Font = BrandFont.MuliSemiBold(18);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
            });
            SpecialOfferPriceLabel = this.CreateView<Label>((view) =>
            {
                view.Text = " ";
                view.Font = BrandFont.MuliBold(22);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
            });
            SpecialOfferDurationLabel = this.CreateView<Label>((view) =>
            {
                view.Text = " ";
                view.Font = BrandFont.MuliSemiBold(18);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
            });
            PurchaseButton = this.CreateView<XTextButton>((view) =>
            {
                view.TextColour = Colour.White;
                view.Font = BrandFont.MuliBold(16);
                view.BorderWidth = 0;
                view.CornerRadius = 15;
            });
            bestValueLabel = this.CreateView<XLabel>((view) =>
            {
                view.Text = "Best value";
                view.Font = BrandFont.MuliBold(11);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
            });
            bestValueIcon = this.CreateView<XImageView>((view) =>
            {
                view.ScaleMode = ImageScaleMode.AspectFit;
                view.Image = WelbeBex.Xplat.UI.Image.FromBundle("star").TintedImage(BrandColour.Yellow2);
            });
            bestValueBG = this.CreateView<XContainerView>((view) =>
            {
                view.BackgroundColour = BrandColour.Orange5;
            });
            // A new card starts without the special-offer rows. UpdateStyle then applies the
            // default LevelStyle colours, which also hides the badge.
            SetSpecialOfferHidden(true);
            UpdateStyle();
        }
        /// <summary>
        /// Each case sets the card background, the label text colours and the button's normal and
        /// pressed colours. The pressed colour is the same colour at 0.8 alpha.
        /// </summary>
        void UpdateStyle()
        {
            switch (Style)
            {
                case StyleType.LevelStyle:
                    {
                        this.BackgroundColour = BrandColour.Orange5;
                        HeadingLabel.TextColour = BrandColour.Orange1;
                        PriceLabel.TextColour = BrandColour.Orange1;
                        SpecialOfferPriceLabel.TextColour = BrandColour.DarkGrey;
                        SpecialOfferDurationLabel.TextColour = BrandColour.DarkGrey;
                        PurchaseButton.BackgroundColour = BrandColour.Orange1;
                        PurchaseButton.HighlightedBackgroundColour = BrandColour.Orange1.WithAlpha(0.8);
                        // IsHidden and Visibility are both set, and Gone removes the badge from
                        // layout rather than just making it invisible.
                        bestValueBG.IsHidden = true;
                        bestValueBG.Visibility = ViewStates.Gone;
                        break;
                    }
                case StyleType.QuestStyle:
                    {
                        this.BackgroundColour = BrandColour.Orange5;
                        HeadingLabel.TextColour = BrandColour.Sky3;
                        PriceLabel.TextColour = BrandColour.Sky3;
                        SpecialOfferPriceLabel.TextColour = BrandColour.DarkGrey;
                        SpecialOfferDurationLabel.TextColour = BrandColour.DarkGrey;
                        PurchaseButton.BackgroundColour = BrandColour.Sky3;
                        PurchaseButton.HighlightedBackgroundColour = BrandColour.Sky3.WithAlpha(0.8);
                        bestValueBG.IsHidden = true;
                        bestValueBG.Visibility = ViewStates.Gone;
                        break;
                    }
                case StyleType.MiniQuestStyle:
                    {
                        this.BackgroundColour = BrandColour.Orange4;
                        HeadingLabel.TextColour = BrandColour.Sky2;
                        PriceLabel.TextColour = BrandColour.Sky2;
                        SpecialOfferPriceLabel.TextColour = BrandColour.DarkGrey;
                        SpecialOfferDurationLabel.TextColour = BrandColour.DarkGrey;
                        PurchaseButton.BackgroundColour = BrandColour.Sky2;
                        PurchaseButton.HighlightedBackgroundColour = BrandColour.Sky2.WithAlpha(0.8);
                        bestValueBG.IsHidden = true;
                        bestValueBG.Visibility = ViewStates.Gone;
                        break;
                    }
                // The two subscription styles use white offer text on a Sky2 card and leave the
                // badge's state untouched.
                case StyleType.MonthlyStyle:
                    {
                        this.BackgroundColour = BrandColour.Sky2;
                        HeadingLabel.TextColour = BrandColour.Electric;
                        PriceLabel.TextColour = BrandColour.Electric;
                        SpecialOfferPriceLabel.TextColour = Colour.White;
                        SpecialOfferDurationLabel.TextColour = Colour.White;
                        PurchaseButton.BackgroundColour = BrandColour.Teal1;
                        PurchaseButton.HighlightedBackgroundColour = BrandColour.Teal1.WithAlpha(0.8);
                        break;
                    }
                case StyleType.YearlyStyle:
                    {
                        this.BackgroundColour = BrandColour.Sky2;
                        HeadingLabel.TextColour = BrandColour.Orange4;
                        PriceLabel.TextColour = BrandColour.Orange4;
                        SpecialOfferPriceLabel.TextColour = Colour.White;
                        SpecialOfferDurationLabel.TextColour = Colour.White;
                        PurchaseButton.BackgroundColour = BrandColour.Orange4;
                        PurchaseButton.HighlightedBackgroundColour = BrandColour.Orange4.WithAlpha(0.8);
                        // This is the only case that sets the button's text colour. The other
                        // cases keep whatever colour was last set, which is white from Initialise.
                        PurchaseButton.TextColour = BrandColour.Sky2;
                        break;
                    }
            }
        }

        /// <summary>
        /// Trace: hidden=false with YearlyStyle makes the container and badge visible. hidden=false
        /// with MonthlyStyle shows the button but makes the badge Gone. hidden=true makes both the
        /// container and the badge Gone.
        /// </summary>
        public void SetPurchaseButtonHidden(bool hidden) 
        { 
            PurchaseButton.IsHidden = hidden;
            bestValueBG.IsHidden = !(Style == StyleType.YearlyStyle) || hidden;
            // Setting the whole button container to Gone also removes its top margin, so the stack
            // closes up beneath the price rows.
            buttonContainer.Visibility = PurchaseButton.IsHidden ? ViewStates.Gone : ViewStates.Visible;
            bestValueBG.Visibility = !PurchaseButton.IsHidden && Style == StyleType.YearlyStyle ? ViewStates.Visible : ViewStates.Gone;
        }
        /// <summary>
        /// Both special-offer labels always share one state. Gone removes them and their spacing
        /// margins from the stack rather than leaving blank space.
        /// </summary>
        public void SetSpecialOfferHidden(bool hidden) 
        { 
            SpecialOfferPriceLabel.IsHidden = hidden; 
            SpecialOfferDurationLabel.IsHidden = hidden; 
            SpecialOfferPriceLabel.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            SpecialOfferDurationLabel.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
