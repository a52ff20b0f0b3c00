namespace WelbeBex.Xplat.UI
{
    /// <summary>
    /// Several names stand for one value: the callers use them interchangeably.
    /// </summary>
    public enum HorizontalGravity
    {
        Left,
        Center,
        Right,
        Fill,
        Centre = Center,
        Centered = Center,
        Natural = Left,
        Start = Left,
    }

    public enum VerticalGravity
    {
        Top,
        Center,
        Bottom,
        Centre = Center,
        Centered = Center,
        Middle = Center,
    }

    public enum ImageScaleMode
    {
        /// <summary>Fills the view, cropping what overflows.</summary>
        AspectFill,
        /// <summary>Fits inside the view, keeping the aspect ratio.</summary>
        AspectFit,
        /// <summary>Stretches to the view's size.</summary>
        ScaleToFit,
        /// <summary>Centred at its own size.</summary>
        Center,
        ScaleAspectFill = AspectFill,
        CenterCrop = AspectFill,
        ScaleAspectFit = AspectFit,
        CenterFit = AspectFit,
        Fit = ScaleToFit,
    }

    public enum LineTruncation
    {
        /// <summary>Lines wrap at words and nothing is cut.</summary>
        WordWrap,
        /// <summary>Text past the last line ends in an ellipsis.</summary>
        End,
        None = WordWrap,
        NoTruncation = WordWrap,
        Wordwrap = WordWrap,
        Wrap = WordWrap,
        Normal = WordWrap,
        TailTruncation = End,
        TrailingEllipsis = End,
    }

    public enum AlertMode
    {
        Normal,
        Error,
        Success,
        /// <summary>A title and a spinner, no buttons, until it is hidden.</summary>
        Progress,
        /// <summary>Buttons stacked one under another.</summary>
        ActionSheet,
        Alert = Normal,
        Information = Normal,
        InProgress = Progress,
        Stacked = ActionSheet,
    }

    public enum ScrollPositionType
    {
        Middle,
    }

    public enum IconTextButtonAlignment
    {
        ImageOnLeftOfText,
        TextOnLeftOfImage,
    }
}
