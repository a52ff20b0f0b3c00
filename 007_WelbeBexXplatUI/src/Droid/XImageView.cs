/*
 * An ImageView behind IImageView that can also load an image from a URL. Each SetImageFromURL
 * cancels the previous load through the shared currentLoad token and shows the placeholder. It
 * then requests the URL in the background with one static HttpClient and hands the result back on
 * the main thread, where a cancelled load is dropped.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    public class XImageView : ImageView, IImageView
    {
        /// <summary>
        /// One client shared by every image view instead of one per request.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        Image image;
        ImageScaleMode scaleMode;
        CancellationTokenSource currentLoad;

        public XImageView(Context context) : base(context)
        {
            ScaleMode = ImageScaleMode.AspectFit;
        }

        public Image Image
        {
            get => image;
            set
            {
                image = value;
                SetImageDrawable(value?.ToDrawable());
            }
        }

        public ImageScaleMode ScaleMode
        {
            get => scaleMode;
            set
            {
                scaleMode = value;
                SetScaleType(ScaleTypeOf(value));
            }
        }

        public Colour BackgroundColour
        {
            get => Background as ColorDrawable ?? Colour.Transparent;
            set => Background = value;
        }

        public bool IsHidden
        {
            get => Visibility == ViewStates.Gone;
            set => Visibility = value ? ViewStates.Gone : ViewStates.Visible;
        }

        public virtual void ConfigureDefaults() { }

        public void SetImageFromURL(string url) => SetImageFromURL(url, null, null);

        /// <summary>
        /// Shows the placeholder, then downloads the image and shows it (on the main thread);
        /// completion then gets the result either way (Image null when the download failed). A
        /// later load or CancelCurrentImageLoad drops this one.
        /// </summary>
        public void SetImageFromURL(string url, Image placeholder, Action<ImageLoadResult> completion)
        {
            CancelCurrentImageLoad();
            // The local copy lets the callbacks test this load's own token even after currentLoad
            // points to a newer one.
            var load = currentLoad = new CancellationTokenSource();
            Image = placeholder;
            Async.DoInBackground(async () =>
            {
                var result = new ImageLoadResult();
                try
                {
                    using var response = await http.GetAsync(url, load.Token);
                    // A non-success status throws here and is reported through result.Error.
                    response.EnsureSuccessStatusCode();
                    result.Image = Image.FromURL(url);
                }
                catch (Exception e) when (!load.IsCancellationRequested)
                {
                    result.Error = e;
                }
                Async.DoOnMain(() =>
                {
                    // Checked again on the main thread, because a newer load or
                    // CancelCurrentImageLoad may have run between the download and this callback.
                    // In that case neither the image nor completion is touched.
                    if (load.IsCancellationRequested)
                    {
                        return;
                    }
                    // On failure the placeholder stays shown.
                    if (result.Image != null)
                    {
                        Image = result.Image;
                    }
                    completion?.Invoke(result);
                });
            });
        }

        public void CancelCurrentImageLoad()
        {
            currentLoad?.Cancel();
            // After this a second cancel does nothing, while the cancelled token stays visible to
            // the dropped load's callbacks.
            currentLoad = null;
        }

        /// <summary>
        /// AspectFit and any other unlisted mode fall back to FitCenter.
        /// </summary>
        internal static ImageView.ScaleType ScaleTypeOf(ImageScaleMode mode) => mode switch
        {
            ImageScaleMode.AspectFill => ImageView.ScaleType.CenterCrop,
            ImageScaleMode.ScaleToFit => ImageView.ScaleType.FitXy,
            ImageScaleMode.Center => ImageView.ScaleType.Center,
            _ => ImageView.ScaleType.FitCenter,
        };
    }

    public class ImageLoadResult
    {
        public Image Image { get; internal set; }
        public Exception Error { get; internal set; }
    }
}
