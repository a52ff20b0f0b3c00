/*
 * Draws a horizontal row of equal-width tabs inside a BottomNavigationView. Each tab is a vertical
 * LinearLayout with an XImageView icon over an XLabel title. SetItems throws away and rebuilds
 * every tab view from the items and configuration, then reapplies the remembered selection.
 * SetSelected only restyles tabs that already exist, so it relies on SetItems having built one tab
 * per item. A tap does not select anything by itself: it only reports the tab's index through
 * ItemActioned, and the owner decides whether to call SetSelected.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomNavigation;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// The row of tabs under a tab bar controller: each tab an icon over its title, tappable.
    /// </summary>
    public class XTabBar : FrameLayout
    {
        /// <summary>
        /// In dp units; XTabBarController passes it through dp() when it sizes the bar.
        /// </summary>
        internal const int Height = 56;

        readonly LinearLayout items;
        TabBarItem[] tabBarItems = Array.Empty<TabBarItem>();
        TabBarConfiguration configuration = new TabBarConfiguration();
        /// <summary>
        /// Remembered so that a rebuild by SetItems keeps the same tab marked; it starts at 0.
        /// </summary>
        int selectedIndex;

        public enum TabBarTheme
        {
            Light,
            Dark,
        }

        public XTabBar(Context context) : base(context)
        {
            BottomNavigationView = new BottomNavigationView(context);
            items = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            BottomNavigationView.AddView(items, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            AddView(BottomNavigationView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        public BottomNavigationView BottomNavigationView { get; }

        /// <summary>
        /// The index of the tab tapped.
        /// </summary>
        internal event Action<int> ItemActioned;

        internal void SetItems(TabBarItem[] tabBarItems, TabBarConfiguration configuration)
        {
            this.tabBarItems = tabBarItems;
            this.configuration = configuration;
            BottomNavigationView.Background = configuration.BackgroundColour;
            items.RemoveAllViews();
            for (var i = 0; i < tabBarItems.Length; i++)
            {
                // The for variable is shared by all iterations, so each click handler captures
                // this per-iteration copy; capturing i would report tabBarItems.Length for every
                // tab.
                var index = i;
                var tab = new LinearLayout(Context) { Orientation = Orientation.Vertical, Clickable = true };
                tab.SetGravity(GravityFlags.Center);
                tab.Click += (sender, e) => ItemActioned?.Invoke(index);
                var icon = new XImageView(Context) { TranslationY = configuration.IconVerticalOffset.dp() };
                var title = new XLabel(Context) { Text = tabBarItems[i].Title, HorizontalGravity = HorizontalGravity.Center, TranslationY = configuration.LabelVerticalOffset.dp() };
                if (configuration.LabelFont != null)
                {
                    title.Font = configuration.LabelFont;
                }
                tab.AddView(icon, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                tab.AddView(title, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // Width 0 with weight 1 splits the row equally: four tabs on a 360 dp row get 90
                // dp each.
                items.AddView(tab, new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent, 1));
            }
            // If the remembered index is at or past the new item count, no tab matches it and
            // every tab is styled as unselected.
            SetSelected(selectedIndex);
        }

        /// <summary>
        /// Marks the tab selected: its selected icon and label colour.
        /// </summary>
        internal void SetSelected(int index)
        {
            selectedIndex = index;
            // Walks the built views and indexes tabBarItems with the same i; the two counts match
            // only because SetItems builds one view per item.
            for (var i = 0; i < items.ChildCount; i++)
            {
                var tab = (LinearLayout)items.GetChildAt(i);
                var item = tabBarItems[i];
                var selected = i == index;
                // A selected tab's image falls back from SelectedIcon to SelectedImage, then Icon,
                // then Image. An unselected tab tries only Icon, then Image.
                tab.Selected = selected;
                ((XImageView)tab.GetChildAt(0)).Image = selected ? item.SelectedIcon ?? item.SelectedImage ?? item.Icon ?? item.Image : item.Icon ?? item.Image;
                ((XLabel)tab.GetChildAt(1)).TextColour = selected ? configuration.SelectedLabelColour : configuration.UnselectedLabelColour;
            }
        }
    }
}
