/*
 * Provides the common base for collection view cells. Each item wraps a LinearLayout that fills
 * it, and subclasses add their content to View and implement Bind and Unbind against Data.
 * DynamicDimension decides which layout parameters the item reports, and the native accessors map
 * hiding, size and background onto the Android view. Disposal unbinds the item before releasing
 * it, and ForceInvokeItemBinder hands the item to a binder's configurator when Data is an
 * ItemBinder.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using WelbeBex.Xplat.UI;

namespace WelbeBex.Xplat.UI.Droid
{
    public abstract class XCollectionViewItem : XContainerView, IContainerView, ICollectionViewItem
    {
        internal bool WasSelected;

        DimensionType _dynamicDimension;

        internal object _data;

        public DimensionType DynamicDimension 
        {
            get => _dynamicDimension;
            set
            {
                // Setting any value invalidates the view so that it is redrawn.
                _dynamicDimension = value;
                Invalidate();
            }
        }
        
        public LinearLayout View { get; set; }

        protected XCollectionViewItem(Context context) : base (context)
        {
            View = new LinearLayout (context);
            base.AddView(View, -1, -1);
        }

        public virtual ViewGroup.LayoutParams GetLayoutParams()
        {
            // The dimension names say which sides wrap their content. For example, Width gives a
            // wrapped width and full height, and values not listed fall back to full width and
            // wrapped height.
            switch (DynamicDimension)
            {
                case DimensionType.None:
                    return new ViewGroup.LayoutParams (
                        LayoutParams.MatchParent,
                        LayoutParams.MatchParent);

                case DimensionType.Width:
                    return new ViewGroup.LayoutParams (
                        LayoutParams.WrapContent,
                        LayoutParams.MatchParent);

                case DimensionType.Height:
                    return new ViewGroup.LayoutParams (
                        LayoutParams.MatchParent,
                        LayoutParams.WrapContent);

                case DimensionType.HeightAndWidth:
                    return new ViewGroup.LayoutParams (
                        LayoutParams.WrapContent,
                        LayoutParams.WrapContent);

                default:
                    return new ViewGroup.LayoutParams (
                        LayoutParams.MatchParent,
                        LayoutParams.WrapContent);
            }
        }

        public bool IsHidden 
        {
            // Only Gone counts as hidden, so an Invisible view reads as not hidden; clearing the
            // flag makes the view Visible.
            get => this.AsNative().Visibility == ViewStates.Gone;
            set
            {
                this.AsNative().Visibility = value ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// Measured size, which stays zero until the view has been measured.
        /// </summary>
        public float WidthFloat => this.AsNative().MeasuredWidth;

        public float HeightFloat => this.AsNative().MeasuredHeight;

        public Colour BackgroundColour
        {
            // Any background that is not a ColorDrawable, including no background at all, reads as
            // Colour.Transparent.
            get => 
                this.AsNative().Background as Android.Graphics.Drawables.ColorDrawable 
                ?? Colour.Transparent;

            set => this.AsNative().Background = value;
        }

        public object Data => _data;

        public abstract void Bind ();
        public abstract void Unbind();

        public virtual void BindNative()
        { }

        public virtual void UnbindNative()
        { }

        public void ConfigureDefaults()
        { }

        internal void ForceInvokeItemBinder()
        {
            var binder = Data as ItemBinder;
            if (binder != null)
            {
                try
                {
                    // dynamic lets the configurator receive the item as binder.ItemType at run
                    // time. A failed conversion, or an exception thrown by the configurator, is
                    // rethrown as a TypeLoadException naming both types.
                    dynamic item = Convert.ChangeType (this, binder.ItemType);
                    binder.Configurator (item);   
                }
                catch (Exception ex)
                {
                    throw new TypeLoadException($"{this.GetType().Name} could not be converted to {binder.ItemType.Name} - is your `ICollectionViewBinder.GetTypeForItem()` returning the correct type?\n\nBoth `GetTypeForItem` and `GetTypeForSectionHeader` should return — or be identical to — the `ItemBinder.ItemType` property.\nOriginal exception: {ex.Message}\\n\\n{ex.StackTrace}");
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Unbind runs before UnbindNative, and if it throws, UnbindNative is skipped. The
                // exception is only logged, so base disposal still happens.
                if (disposing)
                {
                    Unbind(); 
                    UnbindNative();
                }
            }
            catch (Exception ex)
            {
                Logger.Warning($"{nameof(XCollectionViewItem)}.{nameof(Dispose)}() fatal error: {ex.Message}");
            }

            base.Dispose(disposing);
        }
    }
}
