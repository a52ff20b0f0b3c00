namespace WelbeBex.Xplat.UI
{
    using WelbeBex.Xplat.UI.Droid;

    /// <summary>
    /// What a controller shows in the navigation bar while it is on top.
    /// </summary>
    public class NavigationItem
    {
        string title;
        XBarButtonItem leftBarButtonItem;
        XBarButtonItem rightBarButtonItem;

        public string Title { get => title; set { title = value; Changed?.Invoke(); } }
        public XBarButtonItem LeftBarButtonItem { get => leftBarButtonItem; set { leftBarButtonItem = value; Changed?.Invoke(); } }
        public XBarButtonItem RightBarButtonItem { get => rightBarButtonItem; set { rightBarButtonItem = value; Changed?.Invoke(); } }

        /// <summary>
        /// Lets the navigation bar showing this item follow its changes.
        /// </summary>
        internal event Action Changed;
    }

    public class NavigationBarConfiguration
    {
        public Colour BackgroundColour { get; set; } = Colour.White;
        public Colour ButtonTintColour { get; set; } = Colour.Black;
        public Colour TitleColour { get; set; } = Colour.Black;
        public Font TitleFont { get; set; }
        public Image BackButtonImage { get; set; }
        public bool ShowsSeparator { get; set; } = true;
    }

    /// <summary>
    /// A controller's tab: its title and images (Icon/SelectedIcon are the tab bar's own images
    /// when it is configured with items).
    /// </summary>
    public class TabBarItem
    {
        public string Title { get; set; }
        public Image Image { get; set; }
        public Image SelectedImage { get; set; }
        public Image Icon { get; set; }
        public Image SelectedIcon { get; set; }
    }

    public class TabBarConfiguration
    {
        public Colour BackgroundColour { get; set; } = Colour.White;
        public Colour UnselectedLabelColour { get; set; } = Colour.Black;
        public Colour SelectedLabelColour { get; set; } = Colour.Black;
        public bool ShowsSeparator { get; set; } = true;
        public Font LabelFont { get; set; }
        public int IconVerticalOffset { get; set; }
        public int LabelVerticalOffset { get; set; }
        public XTabBar.TabBarTheme Theme { get; set; }
        public TabBarItem[] TabBarItems { get; set; }
    }

    public class TabBarItemActionedEventArgs : EventArgs
    {
        public TabBarItemActionedEventArgs(int itemIndex) { ItemIndex = itemIndex; }

        public int ItemIndex { get; }
    }
}
