/*
 * Arranges items in vertically scrolling staggered columns and spaces them with one decoration
 * that puts half the spacing on each side of every item. Padding is derived from SectionInset and
 * gives back that half at the outer edges, so content meets the inset. InteritemSpacing serves
 * both directions, so LineSpacing can only be read. The decorator is registered again each time
 * the layout attaches to a window, and GetInsetForSection lets handlers override the inset for
 * each section.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    public class StaggeredGridLayout : StaggeredGridLayoutManager, ICollectionViewLayout
    {
        /// <summary>
        /// Holds the only spacing value, which InteritemSpacing reads and writes directly.
        /// </summary>
        private StaggeredGridLayout.SpaceDecorator spaceDecorator;

        private readonly Dictionary<int, int> movedItems = new Dictionary<int, int>();

        public StaggeredGridLayout(int numberOfColumns) : base(numberOfColumns, Vertical)
        {
            NumberOfColumns = numberOfColumns;
            // Spacing starts at zero, and the column count given here is also the span count
            // passed to the base.
            spaceDecorator = new SpaceDecorator(0, NumberOfColumns);
            GapStrategy = 2;
            AutoMeasureEnabled = true;
        }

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
        /// <summary>
        /// Orientation can be changed through Direction, but the scroll overrides below still allow
        /// only vertical scrolling.
        /// </summary>
        public Direction Direction
        {
            get
            {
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

        EdgeInsets _SectionInset;
        /// <summary>
        /// Only stored here; the padding overrides read it each time they are asked.
        /// </summary>
        public EdgeInsets SectionInset 
        { 
            get => _SectionInset;
            set
            {
                _SectionInset = value;
            } 
        }
        public float InteritemSpacing 
        { 
            get => spaceDecorator.interimSpacing;
            set
            {
                spaceDecorator.interimSpacing = value;
            } 
        }
        /// <summary>
        /// Rows and columns share one spacing, so a separate line spacing cannot be set and the
        /// setter always throws.
        /// </summary>
        public float LineSpacing { 
            get 
            {
                return InteritemSpacing;
            }
            set
            {
                throw new InvalidOperationException("LineSpacing is not valid for the " + GetType().Name);
            }
        
        }

        /// <summary>
        /// Setting this later does not change the span count given to the base constructor.
        /// </summary>
        public int NumberOfColumns { get; set; }

        public event Action<int, SectionInsetArgs> OnSectionInsets;

        /// <summary>
        /// Handlers of OnSectionInsets can replace the inset in the args; with no handler,
        /// SectionInset is returned.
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

       
        public void DidMoveFromLayout(RecyclerView recyclerView)
        {
            recyclerView.RemoveItemDecoration(spaceDecorator);
        }

        public void DidMoveToLayout(RecyclerView recyclerView)
        {
            recyclerView.AddItemDecoration(spaceDecorator);
        }

        /// <summary>
        /// Removing before adding leaves exactly one copy of the decorator after reattaching.
        /// </summary>
        public override void OnAttachedToWindow(RecyclerView view)
        {
            base.OnAttachedToWindow(view);
            DidMoveFromLayout(view);
            DidMoveToLayout(view);
        }

        /// <summary>
        /// Each item gets half the spacing on every side, so padding is reduced by that half to
        /// keep outer edges at the inset. Example: inset 16 and 8 dp spacing at density 2 gives 32
        /// - 16/2 = 24. The inset is converted from dp here, as in the table layouts.
        /// </summary>
        public override int PaddingTop => SectionInset.Top.dp() - InteritemSpacing.dp() / 2;
        public override int PaddingLeft => SectionInset.Left.dp() - InteritemSpacing.dp() / 2;
        public override int PaddingRight => SectionInset.Right.dp() - InteritemSpacing.dp() / 2;
        public override int PaddingBottom => SectionInset.Bottom.dp() - InteritemSpacing.dp() / 2;

        public override bool CanScrollHorizontally() => false;

        bool _canScroll = true;
        /// <summary>
        /// Vertical scrolling follows ScrollingEnabled.
        /// </summary>
        public override bool CanScrollVertically() => _canScroll;



       

        private class SpaceDecorator : RecyclerView.ItemDecoration
        {
            public float interimSpacing;
            public int numberOfColumns;

            public SpaceDecorator(int interimSpacing, int numberOfColumns)
            {
                this.interimSpacing = interimSpacing;
                this.numberOfColumns = numberOfColumns;
            }

            /// <summary>
            /// Integer division drops an odd pixel. If dp() yields 12 px, each side gets 6 and
            /// neighbours end up 12 apart; 13 px also gives 6 per side, so one pixel is lost.
            /// </summary>
            public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
            {
                var half = interimSpacing.dp() / 2;
                outRect.Top = half;
                outRect.Left = half;
                outRect.Right = half;
                outRect.Bottom = half;
            }
        }

        public event EventHandler<ShouldInvalidateLayoutForBoundsChangeArgs> OverrideShouldInvalidateLayoutForBoundsChange;
    }
}
