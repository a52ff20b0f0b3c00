// Stand-in for AndroidX RecyclerView (AndroidX.RecyclerView.Widget): every item is created, bound and shown as a child; nothing scrolls or is measured.
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>
    /// Whenever the adapter is set or notifies a change, every position is bound (holders of the same view type are reused
    /// position by position, others created) and the item views become this view's children, in adapter order.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        private readonly List<ItemDecoration> itemDecorations = new List<ItemDecoration>();
        private readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();
        private List<ViewHolder> holders = new List<ViewHolder>();
        private Adapter adapter;
        private LayoutManager layoutManager;
        private ItemAnimator itemAnimator;

        public RecyclerView(Context context) : base(context) { }

        public bool HasFixedSize { get; set; }

        public bool NestedScrollingEnabled { get; set; } = true;

        public int ItemViewCacheSize { get; private set; }

        /// <summary>
        /// Null until SetRecycledViewPool is called here, while RecyclerView creates a pool on
        /// first request, so its getter never gives null.
        /// </summary>
        public RecycledViewPool Pool { get; private set; }

        public IReadOnlyList<ItemDecoration> ItemDecorations => itemDecorations;

        public IReadOnlyList<OnScrollListener> ScrollListeners => scrollListeners;

        public Adapter GetAdapter() => adapter;

        public void SetAdapter(Adapter adapter)
        {
            if (this.adapter == adapter)
            {
                return;
            }
            DropAll();
            // The adapter being replaced gets no OnDetachedFromRecyclerView call here, unlike
            // RecyclerView, which tells it that it is detached.
            this.adapter?.RecyclerViews.Remove(this);
            this.adapter = adapter;
            if (adapter != null)
            {
                adapter.RecyclerViews.Add(this);
                adapter.OnAttachedToRecyclerView(this);
            }
            Rebuild();
        }

        public LayoutManager GetLayoutManager() => layoutManager;

        public void SetLayoutManager(LayoutManager layout)
        {
            if (layoutManager == layout)
            {
                return;
            }
            // The old manager gets no detach call, and one held by another RecyclerView is taken
            // over, while RecyclerView throws for a manager attached elsewhere.
            if (layoutManager != null)
            {
                layoutManager.RecyclerView = null;
            }
            layoutManager = layout;
            if (layout != null)
            {
                layout.RecyclerView = this;
                if (IsAttachedToWindow)
                {
                    layout.OnAttachedToWindow(this);
                }
            }
            RequestLayout();
        }

        public void AddItemDecoration(ItemDecoration decor)
        {
            itemDecorations.Add(decor);
            RequestLayout();
        }

        public void RemoveItemDecoration(ItemDecoration decor)
        {
            itemDecorations.Remove(decor);
            RequestLayout();
        }

        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);

        /// <summary>
        /// Null until SetItemAnimator is called here, while a new RecyclerView starts with a
        /// DefaultItemAnimator.
        /// </summary>
        public ItemAnimator GetItemAnimator() => itemAnimator;

        public void SetItemAnimator(ItemAnimator animator) => itemAnimator = animator;

        public void SetRecycledViewPool(RecycledViewPool pool) => Pool = pool;

        public void SetItemViewCacheSize(int size) => ItemViewCacheSize = size;

        public void ScrollToPosition(int position) => layoutManager?.ScrollToPosition(position);

        /// <summary>Nothing scrolls here, so the content offset stays at the start.</summary>
        public int ComputeHorizontalScrollOffset() => 0;

        public int ComputeVerticalScrollOffset() => 0;

        public int GetChildAdapterPosition(View child) => FindHolderFor(child)?.AdapterPosition ?? NoPosition;

        public ViewHolder FindViewHolderForAdapterPosition(int position)
            => position >= 0 && position < holders.Count ? holders[position] : null;

        internal int HolderCount => holders.Count;

        internal ViewHolder FindHolderFor(View child) => holders.FirstOrDefault(h => h.ItemView == child);

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            layoutManager?.OnAttachedToWindow(this);
            foreach (var holder in holders.ToArray())
            {
                adapter?.OnViewAttachedToWindow(holder);
            }
        }

        protected override void OnDetachedFromWindow()
        {
            foreach (var holder in holders.ToArray())
            {
                adapter?.OnViewDetachedFromWindow(holder);
            }
            base.OnDetachedFromWindow();
        }

        /// <summary>Binds the given positions again when the item count and view types are unchanged; otherwise rebuilds all.</summary>
        internal void Rebind(int start, int count)
        {
            var from = Math.Max(0, start);
            var to = Math.Min(holders.Count, start + count);
            if (adapter == null || adapter.ItemCount != holders.Count
                || Enumerable.Range(from, Math.Max(0, to - from)).Any(i => holders[i].ItemViewType != adapter.GetItemViewType(i)))
            {
                Rebuild();
                return;
            }
            for (var i = from; i < to; i++)
            {
                adapter.OnBindViewHolder(holders[i], i);
            }
            RequestLayout();
        }

        /// <summary>Creates or reuses a holder for every position, binds it, and makes the item views the children in order.</summary>
        internal void Rebuild()
        {
            var old = holders;
            var built = new List<ViewHolder>();
            var count = adapter?.ItemCount ?? 0;
            for (var i = 0; i < count; i++)
            {
                var viewType = adapter.GetItemViewType(i);
                var holder = i < old.Count && old[i].ItemViewType == viewType ? old[i] : null;
                if (holder == null)
                {
                    holder = adapter.OnCreateViewHolder(this, viewType);
                    holder.ItemViewType = viewType;
                }
                built.Add(holder);
            }
            holders = built;
            Drop(old.Except(built));
            for (var i = 0; i < built.Count; i++)
            {
                var holder = built[i];
                holder.AdapterPosition = i;
                adapter.OnBindViewHolder(holder, i);
                if (GetChildAt(i) != holder.ItemView)
                {
                    var isNew = holder.ItemView.Parent != this;
                    if (!isNew)
                    {
                        RemoveView(holder.ItemView);
                    }
                    AddView(holder.ItemView, i);
                    if (isNew && IsAttachedToWindow)
                    {
                        adapter.OnViewAttachedToWindow(holder);
                    }
                }
            }
            RequestLayout();
        }

        private void DropAll()
        {
            var old = holders;
            holders = new List<ViewHolder>();
            Drop(old);
        }

        private void Drop(IEnumerable<ViewHolder> dropped)
        {
            foreach (var holder in dropped.ToArray())
            {
                holder.AdapterPosition = NoPosition;
                if (holder.ItemView.Parent == this)
                {
                    RemoveView(holder.ItemView);
                    if (IsAttachedToWindow)
                    {
                        adapter?.OnViewDetachedFromWindow(holder);
                    }
                }
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> RecyclerViews = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            /// <summary>
            /// Can be changed at any time here, while RecyclerView's adapter throws when stable ids
            /// are changed while it has registered observers.
            /// </summary>
            public bool HasStableIds { get; set; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position) => 0;

            public virtual long GetItemId(int position) => NoPosition;

            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView) { }

            public virtual void OnViewAttachedToWindow(Java.Lang.Object holder) { }

            public virtual void OnViewDetachedFromWindow(Java.Lang.Object holder) { }

            /// <summary>
            /// Rebuilds each RecyclerView at once, so binding happens before this call returns,
            /// while RecyclerView only marks items invalid and binds them on its next layout pass;
            /// NotifyItemRangeChanged does the same through Rebind.
            /// </summary>
            public void NotifyDataSetChanged() => ForEachView(view => view.Rebuild());

            public void NotifyItemChanged(int position) => NotifyItemRangeChanged(position, 1);

            public void NotifyItemRangeChanged(int positionStart, int itemCount) => ForEachView(view => view.Rebind(positionStart, itemCount));

            private void ForEachView(Action<RecyclerView> action)
            {
                foreach (var view in RecyclerViews.ToArray())
                {
                    action(view);
                }
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView));
            }

            public View ItemView { get; }

            /// <summary>The position this holder is bound to, or NoPosition once it is no longer shown.</summary>
            public int AdapterPosition { get; internal set; } = NoPosition;

            public int LayoutPosition => AdapterPosition;

            public int ItemViewType { get; internal set; }

        }

        /// <summary>Keeps its settings; positions are all "visible", since every item is a child.</summary>
        public abstract class LayoutManager : Java.Lang.Object
        {
            public RecyclerView RecyclerView { get; internal set; }

            public bool AutoMeasureEnabled { get; set; }

            /// <summary>The last position scrolled to (NoPosition when none).</summary>
            public int ScrolledToPosition { get; private set; } = NoPosition;

            public virtual int PaddingTop => RecyclerView?.PaddingTop ?? 0;

            public virtual int PaddingBottom => RecyclerView?.PaddingBottom ?? 0;

            public virtual int PaddingLeft => RecyclerView?.PaddingLeft ?? 0;

            public virtual int PaddingRight => RecyclerView?.PaddingRight ?? 0;

            public virtual bool CanScrollHorizontally() => false;

            public virtual bool CanScrollVertically() => false;

            public virtual bool SupportsPredictiveItemAnimations() => false;

            public virtual void OnAttachedToWindow(RecyclerView view) { }

            public virtual void ScrollToPosition(int position) => ScrolledToPosition = position;

            /// <summary>
            /// Jumps as ScrollToPosition does, while LinearLayoutManager animates the scroll and
            /// the base LayoutManager does not scroll at all.
            /// </summary>
            public virtual void SmoothScrollToPosition(RecyclerView recyclerView, State state, int position) => ScrollToPosition(position);

            public int GetPosition(View view) => RecyclerView?.FindHolderFor(view)?.LayoutPosition ?? NoPosition;

            public virtual IParcelable OnSaveInstanceState() => new SavedState(ScrolledToPosition);

            public virtual void OnRestoreInstanceState(IParcelable state)
            {
                if (state is SavedState saved)
                {
                    ScrolledToPosition = saved.Position;
                }
            }

            internal int FirstPosition => (RecyclerView?.HolderCount ?? 0) > 0 ? 0 : NoPosition;

            internal int LastPosition => (RecyclerView?.HolderCount ?? 0) - 1;

            private sealed class SavedState : Java.Lang.Object, IParcelable
            {
                public SavedState(int position) { Position = position; }

                public int Position { get; }
            }
        }

        public class State : Java.Lang.Object
        {
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) { }
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }

            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }

        public abstract class ItemAnimator : Java.Lang.Object
        {
        }

        public class RecycledViewPool : Java.Lang.Object
        {
        }

        public abstract class SmoothScroller : Java.Lang.Object
        {
            public interface IScrollVectorProvider
            {
            }
        }

        public interface IOnItemTouchListener
        {
            bool OnInterceptTouchEvent(RecyclerView recyclerView, MotionEvent @event);

            void OnRequestDisallowInterceptTouchEvent(bool disallowIntercept);

            void OnTouchEvent(RecyclerView recyclerView, MotionEvent @event);
        }

        public interface IRecyclerListener
        {
            void OnViewRecycled(ViewHolder holder);
        }
    }

    public class DefaultItemAnimator : RecyclerView.ItemAnimator
    {
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager, RecyclerView.SmoothScroller.IScrollVectorProvider
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) { }

        public int Orientation { get; set; } = Vertical;

        public bool RecycleChildrenOnDetach { get; set; }

        public override bool CanScrollHorizontally() => Orientation == Horizontal;

        public override bool CanScrollVertically() => Orientation == Vertical;

        public int FindFirstVisibleItemPosition() => FirstPosition;

        public int FindLastVisibleItemPosition() => LastPosition;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        private SpanSizeLookup spanSizeLookup = new DefaultSpanSizeLookup();

        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }

        /// <summary>
        /// Any value is kept here, even zero or less, while GridLayoutManager throws for a span
        /// count below 1.
        /// </summary>
        public int SpanCount { get; set; }

        public SpanSizeLookup GetSpanSizeLookup() => spanSizeLookup;

        public void SetSpanSizeLookup(SpanSizeLookup lookup) => spanSizeLookup = lookup ?? new DefaultSpanSizeLookup();

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }

        private sealed class DefaultSpanSizeLookup : SpanSizeLookup
        {
            public override int GetSpanSize(int position) => 1;
        }
    }

    public class StaggeredGridLayoutManager : RecyclerView.LayoutManager, RecyclerView.SmoothScroller.IScrollVectorProvider
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public StaggeredGridLayoutManager(int spanCount, int orientation)
        {
            SpanCount = spanCount;
            Orientation = orientation;
        }

        public int SpanCount { get; set; }

        public int Orientation { get; set; }

        public int GapStrategy { get; set; }

        public override bool CanScrollHorizontally() => Orientation == Horizontal;

        public override bool CanScrollVertically() => Orientation == Vertical;

        public int[] FindFirstVisibleItemPositions(int[] into) => Fill(into, FirstPosition);

        public int[] FindLastVisibleItemPositions(int[] into) => Fill(into, LastPosition);

        private int[] Fill(int[] into, int position)
        {
            // Every span gets the same position and any array length is accepted, while
            // StaggeredGridLayoutManager gives each span its own and throws for an array shorter
            // than SpanCount; SpanCount 2 with five items gives [0, 0] first and [4, 4] last.
            var result = into ?? new int[Math.Max(1, SpanCount)];
            Array.Fill(result, position);
            return result;
        }
    }

    /// <summary>Keeps the RecyclerView it is attached to; nothing flings here, so it never snaps by itself.</summary>
    public abstract class SnapHelper : Java.Lang.Object
    {
        protected RecyclerView AttachedRecyclerView { get; private set; }

        public void AttachToRecyclerView(RecyclerView recyclerView) => AttachedRecyclerView = recyclerView;

        public abstract View FindSnapView(RecyclerView.LayoutManager layoutManager);

        public abstract int FindTargetSnapPosition(RecyclerView.LayoutManager layoutManager, int velocityX, int velocityY);
    }

    public class LinearSnapHelper : SnapHelper
    {
        /// <summary>The item at the position last scrolled to, else the first item.</summary>
        public override View FindSnapView(RecyclerView.LayoutManager layoutManager)
        {
            var recyclerView = layoutManager?.RecyclerView;
            if (recyclerView == null || recyclerView.HolderCount == 0)
            {
                return null;
            }
            // ScrolledToPosition is clamped into range, so NoPosition (-1) gives 0 and 7 with
            // three items gives 2, while LinearSnapHelper picks the child whose centre is nearest
            // the RecyclerView's centre.
            var position = Math.Clamp(layoutManager.ScrolledToPosition, 0, recyclerView.HolderCount - 1);
            return recyclerView.FindViewHolderForAdapterPosition(position)?.ItemView;
        }

        public override int FindTargetSnapPosition(RecyclerView.LayoutManager layoutManager, int velocityX, int velocityY)
        {
            var view = FindSnapView(layoutManager);
            // The velocities are ignored here, while LinearSnapHelper uses them to pick a position
            // past the current one.
            return view == null ? RecyclerView.NoPosition : layoutManager.GetPosition(view);
        }
    }

    public static class DiffUtil
    {
        /// <summary>Matches every new item to the first unmatched old item that is the same (moves included when asked).</summary>
        public static DiffResult CalculateDiff(Callback callback, bool detectMoves)
        {
            var oldSize = callback.OldListSize;
            var newSize = callback.NewListSize;
            var newToOld = new int[newSize];
            var oldMatched = new bool[oldSize];
            var nextOld = 0;
            for (var n = 0; n < newSize; n++)
            {
                newToOld[n] = DiffResult.NoPosition;
                // Without detectMoves the search only runs forward from the last match, and
                // AreContentsTheSame is never called, while DiffUtil keeps a longest common
                // subsequence; old [A, B, C] and new [C, A, B] give new-to-old [2, -1, -1] here,
                // [-1, 0, 1] in DiffUtil, and [2, 0, 1] here with detectMoves.
                for (var o = detectMoves ? 0 : nextOld; o < oldSize; o++)
                {
                    if (!oldMatched[o] && callback.AreItemsTheSame(o, n))
                    {
                        oldMatched[o] = true;
                        newToOld[n] = o;
                        nextOld = o + 1;
                        break;
                    }
                }
            }
            return new DiffResult(newToOld);
        }

        public abstract class Callback : Java.Lang.Object
        {
            public abstract int OldListSize { get; }

            public abstract int NewListSize { get; }

            public abstract bool AreItemsTheSame(int oldItemPosition, int newItemPosition);

            public abstract bool AreContentsTheSame(int oldItemPosition, int newItemPosition);
        }

        public class DiffResult : Java.Lang.Object
        {
            public const int NoPosition = -1;

            private readonly int[] newToOld;

            internal DiffResult(int[] newToOld) { this.newToOld = newToOld; }

            public int ConvertNewPositionToOld(int newListPosition) => newToOld[newListPosition];

            public int ConvertOldPositionToNew(int oldListPosition) => Array.IndexOf(newToOld, oldListPosition);

            /// <summary>Every change ends in the stand-in's full rebind, so the adapter is told its data changed.</summary>
            public void DispatchUpdatesTo(RecyclerView.Adapter adapter) => adapter.NotifyDataSetChanged();
        }
    }
}
