/*
 * Shows one badge in a collection cell: a circular 130dp image with its title underneath, or a
 * bundled placeholder when no badge is set. The owner assigns the public badge and showLabel
 * fields, then Bind fills the views from them, and Unbind clears the image and text when the cell
 * is released. The constructor creates the views and places them in a ConstraintLayout that fills
 * the cell. It applies constraints last, because the ConstraintSet refers to the children by Id.
 */
using System;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views;

public class BadgeCollectionItem : XCollectionViewItem
{
    private ConstraintLayout layout;
    /// <summary>
    /// Set by the owner before Bind. A null value makes Bind show the unrevealed placeholder.
    /// </summary>
    public Badge badge;
    private IImageView imageView;
    private ILabel label;

    /// <summary>
    /// Read only in Bind, where false hides the label for this item.
    /// </summary>
    public bool showLabel = true;
    
    public BadgeCollectionItem(Android.Content.Context context) : base(context)
    {
        InitialiseViews();
        
        layout = new ConstraintLayout(context)
        {
            Id = Android.Views.View.GenerateViewId()
        };

        AddViews();
        
        ConfigureConstraints();
    }
    
    public void AddViews()
    {
        layout.AddViews(new Android.Views.View[]
        {
            imageView.AsNative(),
            label.AsNative()
        });
        
        // Adds the layout to the cell's native View, with -1 meaning MATCH_PARENT in both
        // dimensions.
        View.AddView(layout, -1, -1);
        
        imageView.AsNative().ClipToOutline = true;
        // The 65dp corner radius is half of the 130dp image size, so the image is clipped to a
        // circle.
        imageView.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(65.dp());
    }
    
    void ConfigureConstraints()
    {
        var layout = new ConstraintSet();
        var parent = this.layout;
        
        layout.Connect(imageView.AsNative().Id, (int)ConstraintSet.Top, parent.Id, (int)ConstraintSet.Top);
        layout.Connect(imageView.AsNative().Id, (int)ConstraintSet.Left, parent.Id, (int)ConstraintSet.Left);
        layout.Connect(imageView.AsNative().Id, (int)ConstraintSet.Right, parent.Id, (int)ConstraintSet.Right);
        
        layout.ConstrainWidth(imageView.AsNative().Id, 130.dp());
        layout.ConstrainHeight(imageView.AsNative().Id, 130.dp());
        
        // The label sits Padding2 below the image, spans the full width and is pinned to the
        // bottom, so the item's height is the image plus the wrapped label.
        layout.Connect(label.AsNative().Id, (int)ConstraintSet.Top, imageView.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
        layout.Connect(label.AsNative().Id, (int)ConstraintSet.Left, parent.Id, (int)ConstraintSet.Left);
        layout.Connect(label.AsNative().Id, (int)ConstraintSet.Right, parent.Id, (int)ConstraintSet.Right);
        layout.Connect(label.AsNative().Id, (int)ConstraintSet.Bottom, parent.Id, (int)ConstraintSet.Bottom);
        
        layout.ConstrainHeight(label.AsNative().Id, ConstraintSet.WrapContent);
        
        layout.ApplyTo(parent);
    }
    
    void LoadImage(string url)
    {
        if (!string.IsNullOrEmpty(url))
        {
            imageView.SetImageFromURL(url);
        }
    }
    
    private void InitialiseViews()
    {
        DynamicDimension = DimensionType.HeightAndWidth;

        BackgroundColour = Colour.White;
        
        imageView = CreateView<IImageView>(this, (view) =>
        {
            view.ScaleMode = ImageScaleMode.Center;
        });
        
        label = CreateView<ILabel>(this, (view) =>
        {
            view.TextColour = BrandColour.Stone1;
            view.Font = BrandFont.MuliRegular(16);
            view.HorizontalGravity = HorizontalGravity.Center;
            // Two lines fit the title format built in Bind, which puts the last word on its own
            // line.
            view.MaximumLines = 2;
        });
    }
    
    public override void Bind()
    {
        if (badge != null)
        {
            LoadImage(badge.BadgeImageURL);
            // Rebuilds the title with its last word moved to a second line. For example, "Gold
            // Star Runner" becomes "Gold Star " and then "Gold Star \nRunner". A one-word title
            // becomes a newline followed by that word.
            var newString = "";
            var split = badge.BadgeTitle.Split(" ");
            for (int counter = 0; counter < split.Length; counter++)
            {
                if (counter == split.Length - 1)
                    newString = newString + "\n" + split[counter];
                else
                    newString = newString + split[counter] + " ";
            }
            label.Text = newString;
        }
        else
        {
            // Placeholder image for a slot with no badge, shown with an empty label.
            imageView.Image = Image.FromBundle("unrevealed_badge");
            label.Text = null;
        }

        label.IsHidden = showLabel ? false : true;
    }
    
    public override void Unbind()
    {
       // Clears both views so a reused cell shows no old badge before its next Bind.
       imageView.Image = null;
       label.Text = null; 
    }
}
