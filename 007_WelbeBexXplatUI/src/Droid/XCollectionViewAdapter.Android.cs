/*
 * Adapts a sectioned binder to an Android RecyclerView by flattening its sections into a linear
 * Positions array, with one entry per optional section header and one per item, and then creating,
 * binding, recycling and handling taps for views from that array. RefreshDataRepresentation has to
 * run before RecyclerView queries the adapter, because ItemCount, GetItemViewType,
 * OnBindViewHolder and ItemTapped all index into Positions. It also fills _viewTypes, which
 * OnCreateViewHolder uses to turn a view type number back into an item class. The active Binder
 * can switch between the normal binder and a fallback binder that is used while the normal data is
 * empty. Selection is kept as a set of hash codes of bound data objects rather than as positions.
 * The select and deselect paths change that set and reload only the affected visible positions,
 * and each rebind then reapplies the selected or deselected state.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace WelbeBex.Xplat.UI.Droid;

/// <summary>
/// Also acts as the item touch listener and the recycler listener for the RecyclerView, so one
/// object handles binding, touch interception and unbinding on recycle.
/// </summary>
public class XCollectionViewAdapter : RecyclerView.Adapter, RecyclerView.IOnItemTouchListener, RecyclerView.IRecyclerListener
{
	/// <summary>
	/// Keeps the adapter's running ContentOffset and ScrollState in step with scroll callbacks and
	/// reports a coarse direction to a binder that implements the scroll delegate.
	/// </summary>
	public class ScrollListener(XCollectionViewAdapter adapter) : RecyclerView.OnScrollListener
	{
		/// <summary>
		/// The values equal RecyclerView's own constants, so the int newState can be cast straight
		/// to this enum.
		/// </summary>
		public enum ScrollState
		{
			Idle = RecyclerView.ScrollStateIdle,
			Dragging = RecyclerView.ScrollStateDragging,
			Settling = RecyclerView.ScrollStateSettling
		}

		public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
		{
			// Adds each delta to the stored offset; for example, (0, 120) with dy = 30 becomes (0,
			// 150), and the first read computes the starting value from the RecyclerView.
			adapter.ContentOffset = (adapter.ContentOffset.x + dx, adapter.ContentOffset.y + dy);

			var delegat = adapter.Binder as ICollectionViewScrollDelegate;
			if (delegat is not null)
			{
				// Pure vertical movement with dy < 0 is Up, and pure horizontal movement with dx <
				// 0 is Left. (0, 0) and pure dx > 0 are Right. Any other case, such as dy > 0 or
				// diagonal movement like (5, -3), falls through to Down.
				var direction = (dx, dy) switch
				{
					( 0, < 0) => ScrollDirection.Up,
					(< 0,  0) => ScrollDirection.Left,
					(>=0,  0) => ScrollDirection.Right,
					_         => ScrollDirection.Down,
				};
				delegat.Scrolled(adapter.CollectionView, direction);
			}
			base.OnScrolled(recyclerView, dx, dy);
		}

		/// <summary>
		/// When a drag starts from Idle, the running sum restarts from the offsets the RecyclerView
		/// computes, and later deltas are then added on top of those.
		/// </summary>
		public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
		{
			//First time we start scrolling, save the content offset
			if (adapter.ScrollState == ScrollState.Idle && ((ScrollState)newState) == ScrollState.Dragging)
				adapter.ContentOffset = (recyclerView.ComputeHorizontalScrollOffset(), recyclerView.ComputeVerticalScrollOffset());

			// This is assigned after the check above, because that check needs the previous state.
			adapter.ScrollState = (ScrollState)newState;
			base.OnScrollStateChanged(recyclerView, newState);
		}
	}

	/// <summary>
	/// Holds one item view; Item is the same view seen through the item interface, or null if the
	/// view does not implement it.
	/// </summary>
	public class CollectionViewHolder : RecyclerView.ViewHolder
	{
		private Action<int> _tapListener;

		// Actually this is a CollectionViewItem, we can't use XCollectionViewItem
		// Or otherwise it would create a cyclic dependency
		public ICollectionViewItem Item { get; set; }

		public CollectionViewHolder(View itemView) : base(itemView)
		{
			Item = itemView as ICollectionViewItem;
		}

		/// <summary>
		/// Each call adds another Click subscription; OnCreateViewHolder calls it once per
		/// non-header holder.
		/// </summary>
		public void SetTapListener(Action<int> listener)
		{
			_tapListener = listener;
			ItemView.Click += HandleTap;
		}

		/// <summary>
		/// Unsubscribing and dropping the listener removes the view's link back to the adapter. Any
		/// exception is only logged, and base.Dispose still runs afterwards.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					if (ItemView is not null) { ItemView.Click -= HandleTap; }
					_tapListener = null;
				}
			}
			catch (Exception ex)
			{
				Logger.Warning($"{nameof(XCollectionViewAdapter)}.Android.Dispose() fatal error: " + ex.Message);
			}
			base.Dispose(disposing);
		}

		private void HandleTap(object sender, EventArgs e)
		{
			// AdapterPosition is read at tap time, so ItemTapped maps the holder's current place
			// in Positions rather than its place at creation.
			_tapListener?.Invoke(AdapterPosition);
		}
	}

	/// <summary>
	/// Written only by ScrollListener, which compares the old value before overwriting it.
	/// </summary>
	public ScrollListener.ScrollState ScrollState;

	/// <summary>
	/// While either flag is true, the window attach and detach callbacks return before notifying
	/// the lifecycle binder.
	/// </summary>
	internal bool IsPerformingNormalReload;
	internal bool IsPerformingBatchUpdates;

	/// <summary>
	/// The collection view is held weakly so the adapter does not keep it alive; it is set in
	/// OnAttachedToRecyclerView.
	/// </summary>
	private readonly WeakReference<XCollectionView> collectionViewRef = new WeakReference<XCollectionView>(null);
	public XCollectionView CollectionView { get => collectionViewRef.Get(); set => collectionViewRef.SetTarget(value); }

	private (float x, float y)? _contentOffset;
	public (float x, float y) ContentOffset
	{
		get
		{
			// Null until the first read or the first drag, then computed once from the current
			// scroll offsets of CollectionView.
			_contentOffset ??= (((RecyclerView)CollectionView).ComputeHorizontalScrollOffset(), ((RecyclerView)CollectionView).ComputeVerticalScrollOffset());
			return _contentOffset.Value;
		}
		private set
		{
			_contentOffset = value;
		}
	}

	// This is not the same as base.ItemCount
	private int _itemCount = 0;
	/// <summary>
	/// Equals the length of Positions after RefreshDataRepresentation, and stays 0 before the first
	/// refresh.
	/// </summary>
	public override int ItemCount => _itemCount;

	//Maintains array of all the position interpretations for use later.
	public Position[] Positions = [];
	/// <summary>
	/// Walks sections in order and numbers every row. Example with headers on: section 0 has 2
	/// items and section 1 has none. The result is a header (0, 0) at 0, items (0, 0) at 1 and (0,
	/// 1) at 2, and nothing for section 1, so ItemCount is 3.
	/// </summary>
	internal void RefreshDataRepresentation()
	{
		Positions = [];

		var adapterPos = 0;
		var positions = new List<Position>();
		// A null Binder makes the comparison with the nullable count false, so the loop is skipped
		// and Positions ends up empty.
		for (var i = 0; i < Binder?.GetSectionCount(); ++i)
		{
			if (Binder?.DisplaySectionHeaders() ?? false)
			{
				var type = Binder.GetTypeForSectionHeader(i);
				// Header types are stored under a negative key and item types under a positive
				// key, matching GetItemViewType. TryAdd leaves an existing key alone, so repeated
				// refreshes do not throw.
				_viewTypes.TryAdd(-Math.Abs(type.GetHashCode()), type); //Base 'row' type is always displayed
				// A header row is emitted only for a non-empty section, although its type is
				// registered either way.
				if ((Binder?.GetItemCount(i) ?? 0) > 0)
				{
					var position = new Position(i, 0, true) { AdapterPosition = adapterPos };
					positions.Add(position);
					adapterPos += 1;
				}
			}

			for (var j = 0; j < Binder?.GetItemCount(i); ++j)
			{
				var position = new Position(i, j, false) { AdapterPosition = adapterPos };
				positions.Add(position);
				var type = Binder.GetTypeForItem(position);

				_viewTypes.TryAdd(Math.Abs(type.GetHashCode()), type);
				adapterPos += 1;
			}
		}
		Positions = positions.ToArray();
		_itemCount = adapterPos;
	}

	/// <summary>
	/// Returns a default Position when the index is out of range.
	/// </summary>
	internal Position GetIntAsPosition(int index)
		=> Positions.ElementAtOrDefault(index);

	//Allows specified positions to be updated from CollectionView consumer
	internal Position ValidatedPosition(Position position)
		 => position.AdapterPosition != -1 //Not null
			? position
			: Positions.FirstOrDefault(pos => pos.AndroidEqualityCheck(position)); //Matches comparison

	/// <summary>
	/// If any supplied position lacks an adapter position, the whole input is replaced by the
	/// matching entries of Positions. The result then follows the order of Positions, and inputs
	/// with no match are dropped.
	/// </summary>
	internal Position[] ValidatedPositions(IEnumerable<Position> positions)
		=> positions.Any(p => p.AdapterPosition == -1) //Any invalid positions
			? Positions.Where(p => positions.Any(p.AndroidEqualityCheck)).ToArray() //Use our source positions array
			: positions.ToArray(); //Otherwise use provided positions

	public XCollectionViewAdapter(ICollectionViewBinder binder)
	{
		normalBinder = binder;
		Binder = binder;

		// Stable ids come from the shared configuration; when they are on, GetItemId's data hash
		// codes identify rows.
		HasStableIds = XCollectionView.Config.AndroidHasStableIDs;
	}

	public XCollectionViewAdapter(ICollectionViewBinder main, ICollectionViewBinder fallback)
	{
		normalBinder = main;
		emptyBinder = fallback;
		Binder = main;

		HasStableIds = XCollectionView.Config.AndroidHasStableIDs;
	}

	//Assign a fallback binder on top of our normal binder
	//Switches to this if we currently have no data to keep the CollectionView from collapsing
	//Switch between on pulls or actions on the EmptyViewBinder setter
	public void SetFallbackBinder(ICollectionViewBinder fallback)
	{
		// Does nothing when the same fallback is passed again.
		if(emptyBinder == null || !emptyBinder.Equals(fallback))
		{
			// A null argument keeps the existing fallback, so this method cannot clear a fallback
			// once it is set.
			emptyBinder = fallback ?? emptyBinder;
			// This is evaluated after the assignment above, so an empty normal binder moves the
			// adapter onto the new fallback.
			var currentlyOnFallback = Binder.Equals(emptyBinder) || IsEmpty;
			Logger.Verbose($"{GetType().Name} Switching fallback binder: {emptyBinder?.GetType().Name} => {fallback?.GetType().Name}");
			if (currentlyOnFallback && emptyBinder is not null)
				Binder = emptyBinder;
			else if (emptyBinder is null)
				Binder = normalBinder;
		}
	}

	/// <summary>
	/// Returns true only when the binder actually changed; callers can use that to decide on a
	/// reload.
	/// </summary>
	internal bool SetBinder(ICollectionViewBinder binder)
	{
		if (binder is null) throw new ArgumentNullException(nameof(binder));

		if (!Binder.Equals(binder))
		{
			Logger.Verbose($"{GetType().Name} Switching current binder: {Binder.GetType().Name} => {binder?.GetType().Name}");
			Binder = binder;
			return true;
		}

		return false;
	}


	/// <summary>
	/// Looks only at the normal binder, whatever Binder is active. Two sections with no items count
	/// as not empty, because only one empty section or no sections qualify.
	/// </summary>
	public bool IsEmpty => normalBinder.GetSectionCount() == 0 || (normalBinder.GetSectionCount() == 1 && normalBinder.GetItemCount(0) == 0);

	//Active fallback can happen, so we need to explicitly reload on CollectionView.IsEmpty changed
	private bool FallbackIsEmpty => emptyBinder == null || emptyBinder.GetSectionCount() == 0 || (emptyBinder.GetSectionCount() == 1 && emptyBinder.GetItemCount(0) == 0);

	//Our main binder
	internal ICollectionViewBinder normalBinder { get; private set; }
	//Lazy fallback binder, assigned via CollectionView.EmptyViewBinder 
	internal ICollectionViewBinder emptyBinder { get; private set; }

	//Allows for dynamic switch between configured and fallback binders
	public ICollectionViewBinder Binder { get; private set; }

	/// <summary>
	/// Maps a view type number to the item class, filled by RefreshDataRepresentation and read by
	/// OnCreateViewHolder.
	/// </summary>
	private readonly Dictionary<int, Type> _viewTypes = [];
	/// <summary>
	/// A key that is present means selected; data that is null is stored under -1, and every stored
	/// value is true.
	/// </summary>
	private readonly Dictionary<int, bool> _selectedHashes = [];

	//Adapter bind function, equivalent to UITableViewCell.updateCell
	public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
	{
		// With both binders empty, row 0 is the dummy row from GetItemViewType and is left
		// unbound.
		if (position == 0 && IsEmpty && FallbackIsEmpty) return; //Dummy type

		var pos = Positions.ElementAtOrDefault(position);

		var cvHolder = (CollectionViewHolder)holder;
		// Every holder's view comes from OnCreateViewHolder as an XCollectionViewItem, so this
		// cast matches.
		var collectionViewItem = (XCollectionViewItem)cvHolder.Item; //Need instance methods from XCVI
		// Data is assigned before any bind call so the bind methods can read it.
		collectionViewItem._data = pos.IsSectionHeader ? Binder.GetDataForSectionHeader(pos.Section) : Binder.GetDataForItem(pos);

		//Bind OS specific elements
		if (pos.IsSectionHeader)
			Binder.BindSectionHeader(collectionViewItem, pos.Section);
		else
			Binder.BindItem(collectionViewItem, pos);

		//Bind shared control elements
		if (collectionViewItem.Data is ItemBinder _) //If we're a ItemBinder<TData, TView> wrapper
		{
			// An ItemBinder wrapper runs its own binder instead of Bind, while BindNative runs in
			// both branches.
			collectionViewItem.ForceInvokeItemBinder();
			collectionViewItem.BindNative();
		}
		else
		{
			collectionViewItem.Bind();
			collectionViewItem.BindNative();
		}

		// Runs last so the selection state is applied on top of the fresh binding.
		SelectOrDeselectIfRequired(collectionViewItem, pos);
	}

	// Ref onAttachedToRecyclerView
	public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
	{
		base.OnAttachedToRecyclerView(recyclerView);

		// Tests each parent above recyclerView, not recyclerView itself. The first XCollectionView
		// found becomes CollectionView; if none is found, it is left unchanged.
		for (IViewParent element = recyclerView; element is not null; element = element.Parent)
		{
			if (element.Parent is XCollectionView collectionView)
			{
				CollectionView = collectionView;
				break;
			}
		}
	}

	public override void OnViewAttachedToWindow(Java.Lang.Object holder)
	{
		base.OnViewAttachedToWindow(holder);
		// Reload passes rebuild views in bulk, so appear and disappear notifications are skipped
		// while they run.
		if (IsPerformingNormalReload || IsPerformingBatchUpdates) return;

		//Inform our pagination delegate
		var cvHolder = holder as CollectionViewHolder;
		// A holder without a position yields the default Position from ElementAtOrDefault.
		var position = Positions.ElementAtOrDefault(cvHolder.AdapterPosition);
		var item = cvHolder.Item;
		// Section headers never reach the lifecycle binder.
		if (!position.IsSectionHeader && Binder is ICollectionViewItemLifecycleBinder lifecycleBinder)
			lifecycleBinder.OnItemAppeared(item, position);
	}

	public override void OnViewDetachedFromWindow(Java.Lang.Object holder)
	{
		base.OnViewDetachedFromWindow(holder);
		if (IsPerformingNormalReload || IsPerformingBatchUpdates) return;

		//Inform our pagination delegate
		var cvHolder = holder as CollectionViewHolder;
		var position = Positions.ElementAtOrDefault(cvHolder.AdapterPosition);
		var item = cvHolder.Item;
		if (!position.IsSectionHeader && Binder is ICollectionViewItemLifecycleBinder lifecycleBinder)
			lifecycleBinder.OnItemDisappeared(item, position);
	}

	public override long GetItemId(int position)
	{
		// Returns 0 when there are no rows, and also when the row's data is null.
		if (!Positions.Any()) return 0;

		var pos = Positions.ElementAtOrDefault(position);
		var sourceItem = pos.IsSectionHeader ? Binder.GetDataForSectionHeader(pos.Section) : Binder.GetDataForItem(pos);
		//We could just derive from the data via IDs, but better just to rely on the hash code and let the user manage that.
		return sourceItem?.GetHashCode() ?? 0;
	}

	//Give our adapter the ability to return item sizes based on position
	public override int GetItemViewType(int position)
	{
		// Type 0 is the dummy type; OnCreateViewHolder falls back to EmptyItem for keys it has not
		// registered.
		if (!Positions.Any()) return 0; //Dummy type

		var pos = Positions.ElementAtOrDefault(position);
		var type = pos.IsSectionHeader ? Binder.GetTypeForSectionHeader(pos.Section) : Binder.GetTypeForItem(pos);
		// A missing type or the Exception type is treated as the dummy type.
		if (type is null || type.Equals(typeof(Exception))) return 0; //Dummy type
		// Shares the sign convention of RefreshDataRepresentation; a type hash of -42 gives 42 for
		// an item and -42 for a header.
		var value = pos.IsSectionHeader ? -Math.Abs(type.GetHashCode()) : Math.Abs(type.GetHashCode()); //Needs to be unique per type
		return value;
	}

	//Adapter actual create functional
	//Based on viewType
	public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
	{
		//Use standard constructor - which will in turn prompt the target to do any self binding required.
		var type = _viewTypes.GetValueOrDefault(viewType) ?? typeof(EmptyItem);
		// The resolved class must be an XCollectionViewItem with a constructor that takes a
		// Context.
		var item = (XCollectionViewItem)Activator.CreateInstance(type, parent.Context);
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'LayoutParameters' is unsupported on: 'ios', 'maccatalyst'
		item.LayoutParameters = item.GetLayoutParams();
#pragma warning restore CA1416
		var holder = new CollectionViewHolder(item);
		// Negative types are headers, so headers get no tap handling, while the dummy type 0 does.
		if (viewType >= 0) holder.SetTapListener(ItemTapped);
		return holder;
	}

	/// <summary>
	/// ShouldSelectItem updates selection state and reloads rows first; OnItemActioned runs only if
	/// its fallthrough result allows it.
	/// </summary>
	private void ItemTapped(int position)
	{
		var pos = Positions.ElementAtOrDefault(position);
		if (ShouldSelectItem(CollectionView, pos))
			Binder.OnItemActioned(pos);
	}

	// Workaround
	// see: https://github.com/dotnet/maui/issues/15184
	// Allows the recycler view to receive gesture events when touch does not hit an existing cell
	bool RecyclerView.IOnItemTouchListener.OnInterceptTouchEvent(RecyclerView recyclerView, MotionEvent @event) => true;

	void RecyclerView.IOnItemTouchListener.OnRequestDisallowInterceptTouchEvent(bool disallow) { }

	void RecyclerView.IOnItemTouchListener.OnTouchEvent(RecyclerView recyclerView, MotionEvent @event) { }

	/// <summary>
	/// Reverses OnBindViewHolder: the data is cleared, then the shared and native bindings are
	/// undone.
	/// </summary>
	void RecyclerView.IRecyclerListener.OnViewRecycled(RecyclerView.ViewHolder holder)
	{
		var cvHolder = (CollectionViewHolder)holder;
		var collectionViewItem = (XCollectionViewItem)cvHolder.Item;
		collectionViewItem._data = null;
		collectionViewItem.Unbind();
		collectionViewItem.UnbindNative();
	}

	private bool ShouldSelectItem(XCollectionView collectionView, Position position)
		 => ShouldSelectItemImpl(collectionView, ValidatedPosition(position));

	private bool ShouldDeselectItem(XCollectionView collectionView, Position position)
		=> ShouldDeselectItemImpl(collectionView, ValidatedPosition(position));

	/// <summary>
	/// Positions supplied by the caller are matched to adapter positions before the selection logic
	/// runs.
	/// </summary>
	internal void Select(XCollectionView collectionView, Position[] positions)
		=> SelectImpl(collectionView, ValidatedPositions(positions));

	internal void ClearSelection(XCollectionView collectionView, Position[] positions)
		=> ClearSelectionImpl(collectionView, ValidatedPositions(positions));

	#region Selection Utils
	//Eqivalent to CVCell? UITableViewCells.cellForRowAt(IndexPath)
	private ICollectionViewItem GetCell(XCollectionView collectionView, Position position)
	{
		// Looks up the holder currently laid out at that adapter position. Every caller here
		// passes only visible positions.
		var holder = ((RecyclerView)collectionView).FindViewHolderForAdapterPosition(position.AdapterPosition) as CollectionViewHolder;
		return holder.Item;
	}

	/// <summary>
	/// The result lines up index for index with PositionsForVisibleItems, which ClearSelectionImpl
	/// relies on when it zips the two.
	/// </summary>
	private ICollectionViewItem[] GetVisibleItems(XCollectionView collectionView)
		=> collectionView.PositionsForVisibleItems.Select(position => GetCell(collectionView, position)).ToArray();

	/// <summary>
	/// An item whose data hash is selected gets OnItemSelected on every bind. OnItemDeselected
	/// fires only on the bind right after the item was marked selected, so it runs once per change.
	/// </summary>
	private void SelectOrDeselectIfRequired(ICollectionViewItem item, Position position)
	{
		if (Binder is ICollectionViewItemSelectionBinder selectionBinder && selectionBinder.BinderEnabled)
		{
			var collectionViewItem = item as XCollectionViewItem;
			var hash = item.Data?.GetHashCode() ?? -1;
			if (_selectedHashes.GetValueOrDefault(hash))
			{
				selectionBinder.OnItemSelected(item, position);
				collectionViewItem.WasSelected = true;
				return;
			}
			if (collectionViewItem.WasSelected)
			{
				selectionBinder.OnItemDeselected(item, position);
				collectionViewItem.WasSelected = false;
			}
		}
	}

	/// <summary>
	/// Turns the selected hashes back into positions using the binder's current positions and
	/// hashes, where Item1 is a position and Item2 is a hash. At most as many rows are taken as
	/// there are selected hashes.
	/// </summary>
	private Position[] GetCurrentPositionsForSelectedItems()
	{
		if (!_selectedHashes.Keys.Any()) return [];
		var sourcePositionHashes = Binder.GetCurrentPositionsAndHashes();
		var sourcePositions = sourcePositionHashes.Values.SelectMany(rowTuples => rowTuples)
			.Where(rowTuple => _selectedHashes.Keys.Any(hash => hash.Equals(rowTuple.Item2)))
			.Take(_selectedHashes.Keys.Count())
			.Select(rowTuple => rowTuple.Item1)
			.ToArray();
		return sourcePositions;
	}

	//Ref Xamarin.CVC SelectItem
	private bool ShouldSelectItemImpl(XCollectionView collectionView, Position selectedPosition)
	{
		// When the binder does not handle selection, or selection is disabled for this row, the
		// tap always falls through to OnItemActioned.
		if (Binder is ICollectionViewItemSelectionBinder selectionBinder && selectionBinder.BinderEnabled && selectionBinder.SelectionEnabled(selectedPosition))
		{
			//Multiple selection management
			var dataForItem = Binder.GetDataForItem(selectedPosition);
			var hash = dataForItem?.GetHashCode() ?? -1;
			// Tapping an already selected row is handled as a deselect.
			if (_selectedHashes.GetValueOrDefault(hash))
				return ShouldDeselectItemImpl(collectionView, selectedPosition);

			//Extra selected items for multi
			var currentPositions = GetCurrentPositionsForSelectedItems();
			// The binder decides the full target selection from the tapped row and the current
			// selection, and invalid results are dropped.
			var calculatedPositions = selectionBinder.ShouldSelectItems(selectedPosition, currentPositions).Where(pos => pos.IsValid);
			var visiblePositions = collectionView.PositionsForVisibleItems;

			//Multiple selection/reload process
			if (!selectionBinder.AllowsMultipleSelection())
			{
				//Remove the current row at configured indices per row (batched minimum one per section) but keep the latest selected index per row
				_selectedHashes.Clear();
				// Previously selected rows that are visible are reloaded so they redraw as
				// deselected. Only the last calculated position is kept as selected and added to
				// the reload list.
				var intersection = currentPositions.Intersect(visiblePositions).ToList(); //Reset currently visible positions
				if (calculatedPositions.Any())
				{
					var lastPosition = calculatedPositions.LastOrDefault();
					var lastHash = Binder.GetDataForItem(lastPosition);
					_selectedHashes.TryAdd(lastHash?.GetHashCode() ?? -1, true);
					intersection.Add(lastPosition);
				}
				// For example, if A is visible and B is off screen and the binder returns C and D,
				// only D's hash remains, and A and D are reloaded.
				collectionView.ReloadItemsAtPositions(intersection, true, selectionBinder.AnimateSelections());
			}
			else
			{
				//Multiple selection mode - our switch here is to reload visible index paths to conserve consistency
				var extraPositions = calculatedPositions.Except(currentPositions);
				// Rows that were selected before but are not in the new target set are removed
				// from the hashes.
				var invalidatedPositions = currentPositions.Except(calculatedPositions);
				// Only changed rows that are currently visible are reloaded; off-screen rows pick
				// up the hash state when they are next bound.
				var intersection = extraPositions.Concat(invalidatedPositions).Intersect(visiblePositions);
				//Track state
				foreach (var extraPosition in extraPositions)
				{
					var dataForExtraPosition = Binder.GetDataForItem(extraPosition);
					_selectedHashes.TryAdd(dataForExtraPosition.GetHashCode(), true);
				}
				foreach (var invalidatedPosition in invalidatedPositions)
				{
					var dataForInvalidatedPosition = Binder.GetDataForItem(invalidatedPosition);
					_selectedHashes.Remove(dataForInvalidatedPosition.GetHashCode());
				}

				//Reload visibles
				collectionView.ReloadItemsAtPositions(intersection, true, selectionBinder.AnimateSelections());
			}

			// The fallthrough value decides whether the tap also reaches OnItemActioned after a
			// selection.
			var fallthrough = selectionBinder.Fallthrough(selectedPosition);
			return fallthrough == SelectionFallthrough.Always || fallthrough == SelectionFallthrough.OnSelection;
		}

		return true;
	}

	//Ref Xamarin.CVC DeselectItem
	private bool ShouldDeselectItemImpl(XCollectionView collectionView, Position deselectedPosition)
	{
		// Mirrors the select path: the binder lists which rows to deselect, their hashes are
		// removed, and only the visible ones are reloaded.
		if (Binder is ICollectionViewItemSelectionBinder selectionBinder && selectionBinder.BinderEnabled && selectionBinder.SelectionEnabled(deselectedPosition))
		{
			var currentPositions = GetCurrentPositionsForSelectedItems();
			var calculatedPositions = selectionBinder.ShouldDeselectItems(deselectedPosition, currentPositions).Where(pos => pos.IsValid);
			var intersection = calculatedPositions.Intersect(collectionView.PositionsForVisibleItems);
			foreach (var calculatedPosition in calculatedPositions)
			{
				var dataForItem = Binder.GetDataForItem(calculatedPosition);
				var hash = dataForItem.GetHashCode();
				_selectedHashes.Remove(hash);
			}

			collectionView.ReloadItemsAtPositions(intersection, true, selectionBinder.AnimateSelections());

			var fallthrough = selectionBinder.Fallthrough(deselectedPosition);
			return fallthrough == SelectionFallthrough.Always || fallthrough == SelectionFallthrough.OnDeselection;
		}

		return true;
	}

	/// <summary>
	/// Programmatic selection adds to the existing hashes without clearing them. In
	/// single-selection mode only the last supplied position is considered.
	/// </summary>
	private void SelectImpl(XCollectionView collectionView, Position[] positions)
	{
		var source = Binder;
		if (source is ICollectionViewItemSelectionBinder selectionBinder)
		{
			var calculatedPositions = new List<Position>(); //Cast ok
			if (selectionBinder.AllowsMultipleSelection())
			{
				calculatedPositions.AddRange(positions.Where(p => p.IsValid && selectionBinder.SelectionEnabled(p)));
			}
			else
			{
				//Select only the latest position - is this right?
				var lastValidPosition = positions.LastOrDefault();
				if (lastValidPosition.IsValid && selectionBinder.SelectionEnabled(lastValidPosition))
					calculatedPositions.Add(lastValidPosition);
			}
			var visibleIndexSet = calculatedPositions.Intersect(collectionView.PositionsForVisibleItems);
			var invisibleIndexSet = calculatedPositions.Except(visibleIndexSet);

			//Visible hashes
			foreach (var position in visibleIndexSet)
			{
				// For a visible row the hash comes from the bound cell's data, and it is recorded
				// before the reload so the rebind shows the row as selected.
				var cell = GetCell(collectionView, position);
				var hash = cell.Data?.GetHashCode() ?? -1;
				_selectedHashes.TryAdd(hash, true);
			}

			collectionView.ReloadItemsAtPositions(visibleIndexSet, true, selectionBinder.AnimateSelections());

			//Invisible hashes
			foreach (var position in invisibleIndexSet)
			{
				// An off-screen row has no cell, so its hash comes from the binder's data.
				var item = Binder.GetDataForItem(position);
				var hash = item?.GetHashCode() ?? -1;
				_selectedHashes.TryAdd(hash, true);
			}
		}
	}

	private void ClearSelectionImpl(XCollectionView collectionView, Position[] positions)
	{
		if (Binder is ICollectionViewItemSelectionBinder selectionBinder)
		{
			// If no supplied position qualifies, including an empty array, the else branch clears
			// every selection.
			var calculatedPositions = positions.Where(selectionBinder.SelectionEnabled);
			if (calculatedPositions.Any())
			{
				var visibleIndexSet = calculatedPositions.Intersect(collectionView.PositionsForVisibleItems);
				var invisibleIndexSet = calculatedPositions.Except(visibleIndexSet);

				foreach (var position in visibleIndexSet)
				{
					var cell = GetCell(collectionView, position); //Eqivalent to CVCell? UITableViewCells.cellForRowAt(IndexPath)
					var hash = cell.Data?.GetHashCode() ?? -1;
					_selectedHashes.Remove(hash);
				}

				collectionView.ReloadItemsAtPositions(visibleIndexSet, true, selectionBinder.AnimateSelections());

				foreach (var position in invisibleIndexSet)
				{
					//We can't examine the cell until it comes into view
					var item = Binder.GetDataForItem(position);
					var hash = item?.GetHashCode() ?? -1;
					// Data that is null maps to -1, matching how its hash was stored.
					_selectedHashes.Remove(hash);
				}
			}
			else if (_selectedHashes.Keys.Any())
			{
				//Clear all - note we have some issues with rendering on multiple selection items so we'll clear all visibles and animate..
				var visibleItems = GetVisibleItems(collectionView);
				var visibleItemsAndPositions = visibleItems.Zip(collectionView.PositionsForVisibleItems, (item, position) => new { Item = item, Position = position });
				// Only visible rows whose data hash is selected are reloaded; the whole set is
				// cleared first so those rebinds show them deselected.
				var cachedPositionsAndItems = visibleItemsAndPositions.Where(tuple => _selectedHashes.GetValueOrDefault(tuple.Item.Data?.GetHashCode() ?? -1));
				var updatedPositions = cachedPositionsAndItems.Select(tuple => tuple.Position).ToArray();
				_selectedHashes.Clear();
				collectionView.ReloadItemsAtPositions(updatedPositions, true, selectionBinder.AnimateSelections());
			}
		}
	}
	#endregion

}
