/*
 * Grid layout manager for the collection view that keeps its spacing in a private item decoration.
 * The decoration gives each ordinary cell half the interitem spacing on every side, and the
 * padding overrides take that half away from the section insets, so the outer edges end up at the
 * inset. The decoration is attached by DidMoveToLayout and is removed and re-added whenever the
 * manager is attached to a window. The first direction, the constructor's column count and the
 * decoration's first-seen settings are recorded so ResetValues can restore them.
 */
using System;
using System.Linq;
using Android.Animation;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using C = Android.Content;
using G = Android.Graphics;
using W = Android.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    public class GridLayout : GridLayoutManager, ICollectionViewLayout
	{
		SpaceDecorator spaceDecorator;

		bool _canScroll = true;
        bool _isSectioned = true;

		Direction? originalDirection;

		internal Func<int, int> AdapterSpanSizeProvider { get; set; } = n => 1;
		/// <summary>
		/// Column count given to the constructor; NumberOfColumns reads it, and ResetValues
		/// restores the span count from it.
		/// </summary>
		internal int CalculateUsingColumns;

		public GridLayout(Context context, int numberOfColumns) : base (context, numberOfColumns)
		{
			AutoMeasureEnabled = true;
			this.CalculateUsingColumns = numberOfColumns;
			spaceDecorator = new SpaceDecorator (CalculateUsingColumns);;
			this.NumberOfColumns = numberOfColumns;
		}


		/// <summary>
		/// Direction goes back to the first value ever assigned. The decorator is replaced by the
		/// snapshot taken on its first GetItemOffsets call, or kept when no snapshot exists yet.
		/// The span count goes back to the constructor's column count.
		/// </summary>
		public void ResetValues()
		{
			this.Direction = originalDirection.HasValue ? originalDirection.Value : this.Direction;
			spaceDecorator = spaceDecorator?.InitialValues ?? spaceDecorator;
			this.NumberOfColumns = CalculateUsingColumns;
		}

		#region Public
		public Direction Direction
		{
			get
			{
				// Any orientation other than the horizontal constant reads as Vertical.
				switch (Orientation)
				{
					case Horizontal: return Direction.Horizontal;
					case Vertical: return Direction.Vertical;
					default: return Direction.Vertical;
				}
			}
			set
			{
                // Only the first assignment is remembered, so later direction changes can still be
                // undone by ResetValues.
                if (!originalDirection.HasValue)
                {
				    originalDirection = value;
                }

                switch (value)
                {
                    case Direction.Horizontal: Orientation = Horizontal; break;
                    case Direction.Vertical: Orientation = Vertical; break;
                }
			}
		}

		public bool ScrollingEnabled 
		{
			get => _canScroll;
			set => _canScroll = value;
		}

		/// <summary>
		/// Reads return the constructor's column count rather than the current span count, and
		/// writes change only SpanCount.
		/// </summary>
		public int NumberOfColumns 
		{
			get => CalculateUsingColumns;
			set => this.SpanCount = value;
		}

        public int CalculateUsingNumberOfColumns
        {
            get => spaceDecorator?.NumberOfColumns ?? 1;
            set
            {
				if (spaceDecorator != null)
				{
					spaceDecorator.NumberOfColumns = value;
				}
            }
        }

		public EdgeInsets SectionInset 
		{
			get => spaceDecorator.Insets;
			set => spaceDecorator.Insets = value;
		}

		public float InteritemSpacing 
		{
			get => spaceDecorator.InteritemSpacing;
			set => spaceDecorator.InteritemSpacing = (int)value;
		}

		public float LineSpacing 
		{
			get => spaceDecorator.LineSpacing;
			set => spaceDecorator.LineSpacing = (int)value;
		}

		#endregion
		#region Native Events

		public void DidMoveToLayout(RecyclerView recyclerView)
		{
            // The adapter must be an XCollectionViewAdapter, because any other adapter gives null
            // here and the next line throws. Whether sections are shown decides if predictive
            // animations are offered.
            var adapter = recyclerView.GetAdapter() as XCollectionViewAdapter;
			_isSectioned = adapter.Binder.DisplaySectionHeaders();
			recyclerView.AddItemDecoration(spaceDecorator);
		}

		public void DidMoveFromLayout(RecyclerView recyclerView)
		{
			recyclerView.RemoveItemDecoration(spaceDecorator);
		}

		public override Boolean CanScrollHorizontally ()
			=> Direction == Direction.Horizontal && _canScroll;

		public override Boolean CanScrollVertically ()
			=> Direction == Direction.Vertical && _canScroll;

		/// <summary>
		/// Padding is the section inset less half the interitem spacing. For example, a top inset
		/// of 16 and a spacing of 10 give 16.dp() minus 10.dp()/2, and the decoration's
		/// half-spacing offset brings the first row back out to the inset.
		/// </summary>
		public override int PaddingTop => SectionInset.Top.dp () - InteritemSpacing.dp () / 2;

		public override int PaddingLeft => SectionInset.Left.dp () - InteritemSpacing.dp () / 2;

		public override int PaddingRight => SectionInset.Right.dp () - InteritemSpacing.dp () / 2;

		public override int PaddingBottom => SectionInset.Bottom.dp () - InteritemSpacing.dp () / 2;

		public override void OnAttachedToWindow (RecyclerView view)
		{
			base.OnAttachedToWindow (view);
			// Removing the decoration before adding it keeps a reattached manager from registering
			// the same decoration twice.
			DidMoveFromLayout(view);
			DidMoveToLayout(view);
		}

		public override bool SupportsPredictiveItemAnimations()
        {
            // Predictive item animations are offered only when the adapter shows no section
            // headers.
            return !_isSectioned;
        }

		public event Action<int, SectionInsetArgs> OnSectionInsets;

		public event EventHandler<ShouldInvalidateLayoutForBoundsChangeArgs> OverrideShouldInvalidateLayoutForBoundsChange;

		/// <summary>
		/// Handlers receive arguments seeded with SectionInset and may replace the inset for a
		/// given section. When there are several handlers, the last value written wins.
		/// </summary>
		public EdgeInsets GetInsetForSection(int section)
		{
			var args = new SectionInsetArgs(SectionInset);
			OnSectionInsets?.Invoke(section, args);
			return args.SectionInset;
		}

		/// <summary>
		/// Item decoration that works out each cell's offsets from the spacing, insets and column
		/// count that the owning layout copies into it.
		/// </summary>
		class SpaceDecorator : RecyclerView.ItemDecoration
		{
            AndroidX.RecyclerView.Widget.GridLayoutManager.SpanSizeLookup spanSizeLookup;

			public int NumberOfColumns { get; set; } = 1;
			public int LineSpacing { get; set; }
			public int InteritemSpacing { get; set; }
			public EdgeInsets Insets { get; set; }
			/// <summary>
			/// Copy of the settings taken on the first GetItemOffsets call and never replaced
			/// afterwards; ResetValues swaps it in.
			/// </summary>
			public SpaceDecorator InitialValues { get; private set; }

			public SpaceDecorator(int numberOfColumns)
			{
				NumberOfColumns = numberOfColumns;
			}

			public override void GetItemOffsets(Android.Graphics.Rect outRect, Android.Views.View view, AndroidX.RecyclerView.Widget.RecyclerView parent, AndroidX.RecyclerView.Widget.RecyclerView.State state)
			{
				// The snapshot builds a new EdgeInsets from the current fields, so later
				// assignments to Insets do not reach it.
				var initial = InitialValues;
				if (initial == null)
				{
					initial = new SpaceDecorator(NumberOfColumns)
					{
						LineSpacing = LineSpacing,
						InteritemSpacing = InteritemSpacing,
						Insets = new EdgeInsets(Insets.Left, Insets.Top, Insets.Right, Insets.Bottom),
						NumberOfColumns = NumberOfColumns,
					};
				}
				InitialValues = initial;

				var adapter = parent.GetAdapter() as XCollectionViewAdapter;
				var position = parent.GetChildAdapterPosition(view);

                // The span lookup is fetched once from the parent's layout manager, which must be
                // a GridLayout, and is reused on later calls.
                spanSizeLookup = spanSizeLookup ?? ((parent.GetLayoutManager()) as GridLayout).GetSpanSizeLookup();
                int spanSize = spanSizeLookup.GetSpanSize(position);


                // Items spanning more than one column get the section insets as their offsets and
                // skip the grid arithmetic.
                if (spanSize > 1)
                {
                    outRect.Top = Insets.Top.dp();
                    outRect.Left = Insets.Left.dp();
                    outRect.Right = Insets.Right.dp();
                    outRect.Bottom = Insets.Bottom.dp();
                    return;
                } 

                // The two headers closest to this position are kept and ordered by adapter
                // position. The earlier one is treated as the header above and the later one as
                // the header below.
                var headerPositions = adapter.Positions.Where(pos => pos.IsSectionHeader).ToArray();
                var closestHeaders = headerPositions.OrderBy(pos => Math.Abs(pos.AdapterPosition - position) - position).Take(2).OrderBy(pos => pos.AdapterPosition).ToArray ();

                var headerAbove = closestHeaders.Any() ? (Position?)closestHeaders.FirstOrDefault() : null;
                var headerBelow = closestHeaders.Count() > 1 ? (Position?)closestHeaders.LastOrDefault() : null;

                if (headerAbove != null && headerBelow != null)
                {
                    // For example, headers at 0 and 8 with 3 columns and position 5 give 7 items,
                    // ceil(7/3) = 3 rows and a relative position of 4, so firstRow is false.
                    var startOfSection = headerAbove.Value.AdapterPosition;
                    var endOfSection = headerBelow.Value.AdapterPosition;

                    if (endOfSection < position) Logger.Verbose ("wtf");

                    var itemsInSection = endOfSection - startOfSection - 1;
                    var rowsInSection = (int)Math.Ceiling((double)itemsInSection / (double)NumberOfColumns);
                    var relativePosition = Math.Max (position - startOfSection - 1, 0);
                    var firstRow = rowsInSection == 1 || relativePosition < NumberOfColumns;
                    var lastIndexInGrid = rowsInSection * NumberOfColumns - 1;
                    var last = lastIndexInGrid - NumberOfColumns;
                    var lastInSection = rowsInSection == 1 || relativePosition >= last || relativePosition <= lastIndexInGrid;

                    SetProperties(outRect, relativePosition, firstRow, lastInSection);

                    Console.WriteLine($"GridLayout: {position}/({relativePosition}): cols: {NumberOfColumns} header above: {startOfSection}, header below: {endOfSection}, section count: {itemsInSection}, rows {rowsInSection}, firstRow: {firstRow}, lastInSection {lastInSection}");

                } else
                {
                    // With fewer than two headers, the whole adapter is treated as one grid, less
                    // one slot when a header exists. For example, 10 items with a header and 3
                    // columns give itemCount 9 and rowCount 3, and adapter position 2 becomes 1,
                    // which is in the first row.
                    position = position - (headerAbove.HasValue ? 1 : 0);
                    var itemCount =  parent.GetAdapter().ItemCount - (headerAbove.HasValue ? 1 : 0) ; // for header binder
                    var rowCount = itemCount == 0 ? 0 : (int)Math.Ceiling((double)itemCount / (double)NumberOfColumns);

                    var firstRow = position < NumberOfColumns;
                    var lastInSection = rowCount <= 1 || itemCount - 1 - (itemCount % rowCount) < position;

                    SetProperties(outRect, position, firstRow, lastInSection);
                }
			}

            /// <summary>
            /// Every side gets half the interitem spacing after dp(), so two neighbouring cells sit
            /// one full spacing apart.
            /// </summary>
            void SetProperties(Android.Graphics.Rect outRect, int relativePosition, bool isFirstRow, bool isLastRow)
            {
                var spacing = InteritemSpacing.dp() / 2;
                
                outRect.Top = spacing;
                outRect.Bottom = spacing;
                outRect.Left = spacing;
                outRect.Right = spacing;
            }
		}
        #endregion
    }
}
