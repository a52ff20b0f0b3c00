/*
 * Platform-neutral contracts that the Droid classes implement, for example XSpinner as ISpinner
 * and XTextButton as ITextButton. Shared code can set colours, text, visibility and taps through
 * them without touching Android types.
 */
namespace WelbeBex.Xplat.UI
{
    /// <summary>
    /// A view of the framework; AsNative (DroidExtensions) gives the platform view behind it.
    /// </summary>
    public interface IView
    {
        Colour BackgroundColour { get; set; }
        /// <summary>
        /// The Droid implementations map true to ViewStates.Gone, which also gives up the view's
        /// layout space.
        /// </summary>
        bool IsHidden { get; set; }
    }

    public interface IContainerView : IView
    {
    }

    public interface ILabel : IView
    {
        string Text { get; set; }
        Colour TextColour { get; set; }
        Font Font { get; set; }
        /// <summary>0 means no limit.</summary>
        int MaximumLines { get; set; }
        HorizontalGravity HorizontalGravity { get; set; }
        VerticalGravity VerticalGravity { get; set; }
        LineTruncation LineTruncationMode { get; set; }
        /// <summary>
        /// Read-only: a label's width is measured, not set.
        /// </summary>
        int Width { get; }
    }

    public interface IImageView : IView
    {
        Image Image { get; set; }
        ImageScaleMode ScaleMode { get; set; }
        void SetImageFromURL(string url);
    }

    public interface IImageButton : IView
    {
        Image Image { get; set; }
        Image HighlightedImage { get; set; }
        ImageScaleMode ScaleMode { get; set; }
        bool IsEnabled { get; set; }
        /// <summary>
        /// Raised once per tap; XTextButton raises its Actioned from Android's Click.
        /// </summary>
        event EventHandler Actioned;
    }

    public interface ITextButton : IView
    {
        string Text { get; set; }
        Font Font { get; set; }
        Colour TextColour { get; set; }
        Colour HighlightedTextColour { get; set; }
        Colour HighlightedBackgroundColour { get; set; }
        Colour BorderColour { get; set; }
        int BorderWidth { get; set; }
        float CornerRadius { get; set; }
        bool IsEnabled { get; set; }
        event EventHandler Actioned;
    }

    public interface ISpinner : IView
    {
        Colour Colour { get; set; }
        void Start();
        void Stop();
    }

    /// <summary>
    /// An empty marker; XTabBarController casts each of its controllers to XViewController.
    /// </summary>
    public interface IViewController
    {
    }

    /// <summary>
    /// Marks the optional interfaces a collection view binder may also implement.
    /// </summary>
    public interface ICollectionViewSupplementaryInterface
    {
    }

    /// <summary>
    /// Receives the view so the caller can configure it.
    /// </summary>
    public delegate void ViewConfigurationDelegate<T>(T view);

    public class TextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the whole text after the change, not only the part that changed, as XTextField
        /// passes it.
        /// </summary>
        public TextChangedEventArgs(string text) { Text = text; }

        public string Text { get; }
    }
}
