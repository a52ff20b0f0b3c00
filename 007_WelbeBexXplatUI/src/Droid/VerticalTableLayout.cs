/*
 * Lays out items in a single vertical column on a RecyclerView and spaces them with three item
 * decorations. The left and right of SectionInset become padding, while its top and bottom become
 * extra offset above the first item and below the last, and LineSpacing goes between rows. The
 * layout owns the decorators and registers them again each time it attaches to a window.
 * GetInsetForSection lets event handlers override the inset for each section.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    public class VerticalTableLayout : LinearLayoutManager, ICollectionViewLayout
    {
        /// <summary>
        /// Adds vertical offsets chosen by item position. With 3 items, All puts spacing under
        /// positions 0 and 1, First puts it above 0, and Last puts it under 2.
        /// </summary>
        class SpaceDecorator : RecyclerView.ItemDecoration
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
                        // The last row is skipped so that spacing only falls between rows; the
                        // space below it comes from the Last decorator.
                        if (parent.GetChildAdapterPosition(view) != parent.GetAdapter().ItemCount - 1)
                        {
                            outRect.Bottom = spacing.dp();
                        }
                        break;
                    case When.First:
                        if (parent.GetChildAdapterPosition(view) == 0)
                        {
                            outRect.Top = spacing.dp();
                        }
                        break;
                    case When.Last:
                        if (parent.GetChildAdapterPosition(view) == parent.GetAdapter().ItemCount - 1)
                        {
                            outRect.Bottom = spacing.dp();
                        }
                        break;
                }
            }
        }

        public int NumberOfColumns { get; set; } = 1;

        /// <summary>
        /// LinearLayoutManager is vertical by default, so only auto-measuring is switched on here.
        /// </summary>
        public VerticalTableLayout(Context context) : base(context)=>
            AutoMeasureEnabled = true;
        

        public override bool CanScrollHorizontally() => false;

        /// <summary>
        /// Vertical scrolling follows ScrollingEnabled, and horizontal scrolling is always off.
        /// </summary>
        public override bool CanScrollVertically() => _canScroll;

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
        /// Side insets become padding in dp, while top and bottom go through the first and last
        /// decorators.
        /// </summary>
        public override int PaddingLeft => SectionInset.Left.dp();
        public override int PaddingRight => SectionInset.Right.dp();

        EdgeInsets _SectionInset;

        /// <summary>
        /// Each starts at zero spacing until SectionInset or LineSpacing is set.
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
                // Any orientation other than Horizontal reads as Vertical. Direction can still
                // switch the base orientation, although the scroll overrides stay vertical.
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
                // New values apply the next time item offsets are computed.
                firstSpaceDecorator.spacing = value.Top;
                lastSpaceDecorator.spacing = value.Bottom;
            }
        }

        public float InteritemSpacing { get; set; }
        /// <summary>
        /// Backed by the All decorator, so this is the gap between consecutive rows.
        /// </summary>
        public float LineSpacing 
        {
            get
            {
                return spaceDecorator.spacing;
            }
            set
            {
                spaceDecorator.spacing = value;
            }
        }
        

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
        /// args. With no handler, the shared inset comes back unchanged.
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
