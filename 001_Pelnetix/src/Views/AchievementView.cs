/*
 * Builds a white card with rounded corners and a shadow that shows one achievement as an icon, a
 * bold title and an HTML intro followed by a fixed profile prompt. The constructor creates the
 * three child views first. It then wraps them in a ConstraintLayout that fills the card, and
 * applies constraints last, because the ConstraintSet refers to the children by their generated
 * Ids. Assigning a non-null Achievement fills the views from its Title, Intro and ImageURL.
 */
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using DP = WelbeBex.Xplat.UI.Droid.DroidExtensions;

namespace Pelnetix.Views;

public class AchievementView : XContainerView
{
    private ConstraintLayout constraintLayout;
    private ILabel subtitle;
    private ILabel title;
    private IImageView imageView;
    
    /// <summary>
    /// Backing store for Achievement. A null assignment is kept here but leaves the labels and
    /// image showing their previous values.
    /// </summary>
    private Achievement achievement;

    public AchievementView(Android.Content.Context context) : base(context)
    {
        // The child views must exist before they are added to constraintLayout and constrained
        // below.
        Initialise();
        
        constraintLayout = new ConstraintLayout(context)
        {
            Id = Android.Views.View.GenerateViewId()
        };
        constraintLayout.Id = Android.Views.View.GenerateViewId();
        
        // Passing -1 for width and height means MATCH_PARENT, so the layout fills the whole card.
        this.AddView(constraintLayout, -1, -1);
        
        constraintLayout.AddViews(new Android.Views.View[]
        {
            title.AsNative(),
            subtitle.AsNative(),
            imageView.AsNative()
        });
        
        // Clipping to a 15dp rounded-corner outline rounds the card's corners for its children
        // too, and the elevation gives the card its shadow.
        this.AsNative().ClipToOutline = true;
        this.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
        this.AsNative().Elevation = 5.dp();
        
        // This runs last because constraints only take effect on views that are already children
        // of constraintLayout.
        SetConstraints();
    }
    
    /// <summary>
    /// Called from Initialise. It creates the subtitle label in the title's style, but with a
    /// regular 16pt font instead of bold 18pt.
    /// </summary>
    void SetupViewsNative()
    {
        subtitle = CreateView<ILabel>(this, (view) =>
        {
            view.MaximumLines = 0;
            view.HorizontalGravity = HorizontalGravity.Left;
            view.TextColour = BrandColour.Stone1;
            view.Font = BrandFont.MuliRegular(16);
            view.LineTruncationMode = LineTruncation.None;
        });
    }
    
    void SetConstraints()
    {
        var layout = new ConstraintSet();
        var parent = constraintLayout;
    
        // The icon is a 50dp square in the top-left corner, inset by Padding2 from both edges.
        layout.Connect(imageView.AsNative().Id, (int)ConstraintSet.Top, parent.Id, (int)ConstraintSet.Top, Constants.Padding2);
        layout.Connect(imageView.AsNative().Id, (int)ConstraintSet.Left, parent.Id, (int)ConstraintSet.Left, Constants.Padding2);
        
        layout.ConstrainWidth(imageView.AsNative().Id, 50.dp());
        layout.ConstrainHeight(imageView.AsNative().Id, 50.dp());
        
        // The title shares the icon's top edge and fills the width between the icon and the right
        // padding.
        layout.Connect(title.AsNative().Id, (int)ConstraintSet.Top, imageView.AsNative().Id, (int)ConstraintSet.Top);
        layout.Connect(title.AsNative().Id, (int)ConstraintSet.Left, imageView.AsNative().Id, (int)ConstraintSet.Right, Constants.Padding2);
        layout.Connect(title.AsNative().Id, (int)ConstraintSet.Right, parent.Id, (int)ConstraintSet.Right, Constants.Padding2);
        
        layout.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);
    
        // The subtitle starts 10dp below the title and is pinned to the bottom, so the card's
        // height grows with the wrapped subtitle text.
        layout.Connect(subtitle.AsNative().Id, (int)ConstraintSet.Top, title.AsNative().Id, (int)ConstraintSet.Bottom, 10.dp());
        layout.Connect(subtitle.AsNative().Id, (int)ConstraintSet.Right, parent.Id, (int)ConstraintSet.Right, Constants.Padding2);
        layout.Connect(subtitle.AsNative().Id, (int)ConstraintSet.Left, imageView.AsNative().Id, (int)ConstraintSet.Right, Constants.Padding2);
        layout.Connect(subtitle.AsNative().Id, (int)ConstraintSet.Bottom, parent.Id, (int)ConstraintSet.Bottom, Constants.Padding2);
        
        layout.ConstrainHeight(subtitle.AsNative().Id, ConstraintSet.WrapContent);
        
        layout.ApplyTo(parent);
    }
    
    /// <summary>
    /// A null or empty URL is ignored, leaving whatever image the view already shows.
    /// </summary>
    void LoadImage(string url)
    {
        if (!string.IsNullOrEmpty(url))
        {
            imageView.SetImageFromURL(url);
        }
    }
    
    public Achievement Achievement
    {
        get => achievement;
        set
        {
            achievement = value;

            if (value != null)
            {
                UpdateUI();
            }
        }
    }
    
    void Initialise()
    {
        BackgroundColour = Colour.White;
        
        imageView = CreateView<IImageView>(this, (view) =>
        {
            view.ScaleMode = ImageScaleMode.Center;
        });
        
        title = CreateView<ILabel>(this, (view) =>
        {
            view.MaximumLines = 0;
            view.HorizontalGravity = HorizontalGravity.Left;
            view.TextColour = BrandColour.Stone1;
            view.Font = BrandFont.MuliBold(18);
            view.LineTruncationMode = LineTruncation.None;
        });
        
        SetupViewsNative();
    }

    void UpdateUI()
    {
        title.Text = Achievement.Title;
        // The intro is rendered as HTML, and the two line breaks set the fixed prompt apart as its
        // own paragraph.
        subtitle.SetHTMLText(Achievement.Intro + "<br><br>GO TO MY PROFILE FOR DETAILS");

        LoadImage(Achievement.ImageURL);
    }
}
