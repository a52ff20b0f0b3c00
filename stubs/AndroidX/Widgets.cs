// Stand-in for AndroidX Core's NestedScrollView, ViewPager (with PagerAdapter) and SwipeRefreshLayout: they keep what is set on them; the pager shows every page as a child.
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AndroidX.Core.Widget
{
    /// <summary>Keeps its scroll position; smooth scrolls arrive at once.</summary>
    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context) : base(context) { }

        public bool FillViewport { get; set; }

        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
    }
}

namespace AndroidX.ViewPager.Widget
{
    /// <summary>Every page of its adapter is instantiated at once, in order, as its children; CurrentItem is the page shown.</summary>
    public class ViewPager : ViewGroup
    {
        private readonly List<Java.Lang.Object> pages = new List<Java.Lang.Object>();
        private PagerAdapter adapter;
        private int currentItem;

        public ViewPager(Context context) : base(context) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    for (var i = pages.Count - 1; i >= 0; i--)
                    {
                        adapter.DestroyItem(this, i, pages[i]);
                    }
                    pages.Clear();
                }
                adapter = value;
                currentItem = 0;
                if (adapter != null)
                {
                    for (var i = 0; i < adapter.Count; i++)
                    {
                        pages.Add(adapter.InstantiateItem(this, i));
                    }
                }
                RequestLayout();
            }
        }

        public int CurrentItem => currentItem;

        /// <summary>The child view of the current page (for a host to show only that page).</summary>
        public View CurrentPage
        {
            get
            {
                if (adapter == null || currentItem >= pages.Count)
                {
                    return null;
                }
                for (var i = 0; i < ChildCount; i++)
                {
                    if (adapter.IsViewFromObject(GetChildAt(i), pages[currentItem]))
                    {
                        return GetChildAt(i);
                    }
                }
                return null;
            }
        }

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count == 0)
            {
                return;
            }
            item = Math.Clamp(item, 0, adapter.Count - 1);
            if (item == currentItem)
            {
                return;
            }
            currentItem = item;
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }

            public int Position { get; }
        }
    }

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object InstantiateItem(ViewGroup container, int position);

        public abstract void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object);

        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    /// <summary>Keeps its refreshing flag and listener; a host or test calls PerformRefresh for a pull.</summary>
    public class SwipeRefreshLayout : ViewGroup
    {
        private IOnRefreshListener listener;

        public SwipeRefreshLayout(Context context) : base(context) { }

        public bool Refreshing { get; set; }

        public void SetOnRefreshListener(IOnRefreshListener listener) => this.listener = listener;

        /// <summary>Host/test helper: a pull to refresh, which Android allows only while the layout is enabled.</summary>
        public bool PerformRefresh()
        {
            if (!Enabled || listener == null)
            {
                return false;
            }
            Refreshing = true;
            listener.OnRefresh();
            return true;
        }

        public interface IOnRefreshListener
        {
            void OnRefresh();
        }
    }
}
