/*
 * Lays out items in a single horizontal row on a RecyclerView and spaces them with three item
 * decorations. The top and bottom of SectionInset become padding, while its left and right become
 * extra offset on the first and last item, and InteritemSpacing goes between neighbours. The
 * layout owns the decorators and registers them again on the RecyclerView each time it attaches to
 * a window. GetInsetForSection lets event handlers override the inset for each section.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    public class HorizontalTableLayout : LinearLayoutManager, ICollectionViewLayout
    {
        /// <summary>
        /// Adds horizontal offsets chosen by item position. With 4 items, All puts spacing right of
        /// positions 0 to 2, First puts it left of 0, and Last puts it right of 3.
        /// </summary>
        private class SpaceDecorator : RecyclerView.ItemDecoration
        {
            public float spacing;
            public enum When
            {
                All,
                First,
                Last
            }

            public When when;

            public SpaceDecorator(int spacing, When when)
            {
                this.spacing = spacing;
                this.when = when;
            }

            public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
            {
                switch (when)
                {
                    case When.All:
                        // The last item is skipped so that this spacing only falls between
                        // neighbours.
                        if (parent.GetChildAdapterPosition(view) != parent.GetAdapter().ItemCount - 1)
                        {
                            outRect.Right = spacing.dp();
                        }
                        break;
                    case When.First:
                        if (parent.GetChildAdapterPosition(view) == 0)
                        {
                            outRect.Left = spacing.dp();
                        }
                        break;
                    case When.Last:
                        if (parent.GetChildAdapterPosition(view) == parent.GetAdapter().ItemCount - 1)
                        {
                            outRect.Right = spacing.dp();
                        }
                        break;
                }
            }
        }

        public int NumberOfColumns { get; set; } = 1;

        public HorizontalTableLayout(Context context) : base(context)
        {
            // AutoMeasureEnabled lets the RecyclerView size itself from its children, and
            // Horizontal replaces LinearLayoutManager's default vertical orientation.
            AutoMeasureEnabled = true;
            Orientation = Horizontal;
        }


        /// <summary>
        /// Horizontal scrolling follows ScrollingEnabled, and vertical scrolling is always off.
        /// </summary>
        public override bool CanScrollHorizontally() => _canScroll;

        public override bool CanScrollVertically() => false;

        /// <summary>
        /// Removing before adding keeps a single copy of each decorator when the layout is attached
        /// again.
        /// </summary>
        public override void OnAttachedToWindow(RecyclerView view)
        {
            base.OnAttachedToWindow(view);
            DidMoveFromLayout(view);
            DidMoveToLayout(view);
        }

        /// <summary>
        /// Top and bottom come straight from the inset in dp. The left and right edges are handled
        /// by the first and last decorators rather than by padding.
        /// </summary>
        public override int PaddingTop => SectionInset.Top.dp();
        public override int PaddingBottom => SectionInset.Bottom.dp();

        EdgeInsets _SectionInset;

        /// <summary>
        /// All three start at zero spacing until SectionInset or InteritemSpacing is set.
        /// </summary>
        SpaceDecorator spaceDecorator = new SpaceDecorator(0, SpaceDecorator.When.All);
        SpaceDecorator firstSpaceDecorator = new SpaceDecorator(0, SpaceDecorator.When.First);
        SpaceDecorator lastSpaceDecorator = new SpaceDecorator(0, SpaceDecorator.When.Last);
        

        bool _canScroll = true;
        public bool ScrollingEnabled
        {
            get
            {
                return _canScroll;
            }
            set
            {
                _canScroll = value;
            }
        }

        public Direction Direction
        {
            get
            {
                // Any orientation other than Horizontal reads as Vertical.
                switch (base.Orientation)
                {
                    case Horizontal:
                        return Direction.Horizontal;
                    case Vertical:
                        return Direction.Vertical;
                    default:
                        return Direction.Vertical;
                }
            }
            set
            {
                switch (value)
                {
                    case Direction.Horizontal:
                        Orientation = Horizontal;
                        break;
                    case Direction.Vertical:
                        Orientation = Vertical;
                        break;
                }
            }
        }
        public EdgeInsets SectionInset 
        { 
            get => _SectionInset;
            set
            {
                _SectionInset = value;
                // The decorators read spacing when item offsets are computed, so new values apply
                // from the next computation.
                firstSpaceDecorator.spacing = value.Left;
                lastSpaceDecorator.spacing = value.Right;
            }
        }

        public float InteritemSpacing
        {
            get => spaceDecorator.spacing;
            set
            {
                spaceDecorator.spacing = value;
            }
        }
        public float LineSpacing { get; set; }

        public void DidMoveFromLayout(RecyclerView recyclerView)
        {
            recyclerView.RemoveItemDecoration(spaceDecorator);
            recyclerView.RemoveItemDecoration(firstSpaceDecorator);
            recyclerView.RemoveItemDecoration(lastSpaceDecorator);
        }

        public void DidMoveToLayout(RecyclerView recyclerView)
        {
            recyclerView.AddItemDecoration(spaceDecorator);
            recyclerView.AddItemDecoration(firstSpaceDecorator);
            recyclerView.AddItemDecoration(lastSpaceDecorator);
        }

        public event Action<int, SectionInsetArgs> OnSectionInsets;
        public event EventHandler<ShouldInvalidateLayoutForBoundsChangeArgs> OverrideShouldInvalidateLayoutForBoundsChange;

        /// <summary>
        /// Starts from SectionInset and returns whatever the OnSectionInsets handlers leave in the
        /// args, so a handler can replace the inset for one section. With no handler, the shared
        /// inset comes back unchanged.
        /// </summary>
        public EdgeInsets GetInsetForSection(int section)
        {
            var args = new SectionInsetArgs(SectionInset);
            OnSectionInsets?.Invoke(
                section,
                args
            );
            return args.SectionInset;
        }
        
    }
}
