/*
 * Shows one Strength's picture as a tile in a collection view: a 170×240 dp image inside a
 * ConstraintLayout, clipped to rounded corners. The constructor builds everything in a fixed
 * order. The image must exist before AddViews puts it into the layout, and it must be in the
 * layout before ConfigureConstraints applies its constraint set. BindNative loads the picture from
 * the Strength's URL, and Unbind clears it.
 */
using AndroidX.ConstraintLayout.Widget;
using Android.Content;
using Android.Views;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Models;

namespace Pelnetix.Views
{
    public class SuperpowersCollectionItem : XCollectionViewItem
    {
        ConstraintLayout layout;
        /// <summary>
        /// Must be assigned before BindNative runs, since BindNative reads ImageURL from it
        /// directly.
        /// </summary>
        public Strength Strength;
        IImageView image;
        
        public SuperpowersCollectionItem(Context context) : base(context)
        {
            // Creates the image first because the layout and constraint steps below refer to it.
            InitialiseViews();
            layout = new ConstraintLayout(context)
            {
                Id = View.GenerateViewId()
            };
            AddViews();
            ConfigureConstraints();
        }

        public void AddViews()
        {
            layout.AddViews(image.AsNative(null));
            //NativeView is virtual, and the native CollectionViewItem one is not overriden, hence the base call
            ((ViewGroup)base.View).AddView(layout, -1, -1);

            // Clips the item's drawing to a rounded outline with a 15 dp corner, so the image
            // corners are rounded too.
            ClipToOutline = true;
            OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
        }

        void ConfigureConstraints()
        {
            ConstraintSet set = new ConstraintSet();

            //Image -> top left of layout
            set.Connect(image.AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top);
            // All four edges are pinned to the layout while the size is fixed, so ConstraintLayout
            // centres the 170×240 dp image in the item.
            set.Connect(image.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);

            //Image -> bottom right of layout
            set.Connect(image.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom);
            set.Connect(image.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);

            set.ConstrainHeight(image.AsNative().Id, 240.dp());
            set.ConstrainWidth(image.AsNative().Id, 170.dp());

            set.ApplyTo(layout);
        }

        public override void BindNative()
        {
            base.BindNative();
            var url = Strength.ImageURL;
            
            // With an empty or null URL, the image is left as it is, which is empty after Unbind.
            if (!string.IsNullOrEmpty(url))
            {
                image.SetImageFromURL(url);
            }
        }

        void InitialiseViews()
        {
            DynamicDimension = DimensionType.None;
            BackgroundColour = Colour.White;

            image = ((View)this).CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.AspectFit;
                view.BackgroundColour = BrandColour.Blank;
            });
        }

        public override void Bind() { }
        public override void Unbind()
        {
            // Drops the bound picture so the next binding starts with no image.
            image.Image = null;
        }
    }
}
