/*
 * Shows a remote picture either sharp or blurred by stacking two full-size image views: a blurred
 * copy underneath and the original on top. LoadImage starts both downloads, blurring the result
 * for the lower view and caching it per URL. ShowBlur swaps which of the two is visible, and
 * CancelLoadingImage stops both loads and empties both views.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class BlurredImageView : XContainerView
    {
        private XImageView originalImageView;

        public XImageView imageView;
        private string currentImageUrl;

        public BlurredImageView(Context context) : base(context)
        {
            // Must run first because it creates imageView, which the following lines configure and
            // add.
            this.CreateSubviews();

            this.originalImageView = this.CreateView<XImageView>(view =>
            {
                view.BackgroundColour = BrandColour.Placeholder;
                view.ScaleMode = ImageScaleMode.ScaleAspectFill;
            });

            this.imageView.AsNative().ClipToOutline = true;
            this.originalImageView.AsNative().ClipToOutline = true;

            // Added first, so the original image view added next is drawn over it.
            this.AddView(imageView.AsNative(), -1, -1, (FrameLayout.LayoutParams layout) => { });
            this.AddView(this.originalImageView.AsNative(), -1, -1, (FrameLayout.LayoutParams layout) => { });
        }

        public void ShowBlur(bool show)
        {
            // ShowBlur(true) hides the sharp view and shows the blurred one; false does the
            // reverse.
            this.originalImageView.IsHidden = show;
            this.imageView.IsHidden = !show;
        }

        private void CreateSubviews()
        {
            this.imageView = this.CreateView<XImageView>(view =>
            {
                view.BackgroundColour = BrandColour.Placeholder;
            });
        }

        /// <summary>
        /// Static, so blurred results are shared by every instance and outlive them. Nothing here
        /// removes entries, and a URL is added only once its blur has completed.
        /// </summary>
        private static Dictionary<string, Image> processedImages = new Dictionary<string, Image>();
        public void LoadImage(string url, Colour colour)
        {
            this.currentImageUrl = url;
            // A load still running for an earlier URL must not show its picture over this one.
            this.imageView.CancelCurrentImageLoad();

            // This colour shows behind the blurred view while it has no image.
            this.imageView.BackgroundColour = colour;
            if (string.IsNullOrEmpty(url))
            {
                this.imageView.Image = null;
            }
            else if (processedImages.ContainsKey(url))
            {
                this.imageView.Image = processedImages[url];
            }
            else
            {
                // On a cache miss the downloaded image is blurred and stored. A null result leaves
                // the view unchanged by this callback.
                this.imageView.SetImageFromURL(url, null, (result) =>
                {
                    if (result.Image != null)
                    {
                        var blurredImage = result.Image.Blurred();
                        this.imageView.Image = blurredImage;
                        processedImages[url] = blurredImage;
                    }
                });
            }

            // The sharp view always downloads, even on a blur cache hit or an empty URL.
            this.originalImageView.SetImageFromURL(url, null, (result) =>
            {
                if (result.Image != null)
                {
                    this.originalImageView.Image = result.Image;
                }
            });
        }

        public void CancelLoadingImage()
        {
            this.imageView.Image = null;
            this.imageView.CancelCurrentImageLoad();
            this.originalImageView.CancelCurrentImageLoad();
            this.originalImageView.Image = null;

            this.currentImageUrl = null;
        }

        public void SetCornerRadius(float radius)
        {
            this.imageView.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(radius.dp());
            this.originalImageView.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(radius.dp());
        }
    }
}
