/*
 * Hosts a RecyclerView inside a SwipeRefreshLayout and drives it through an
 * XCollectionViewAdapter, exposing cross-platform reload, diffed update, selection, scrolling,
 * layout, paging and wrap-content behaviour. The Update overloads reduce incoming data to a
 * snapshot of hashes and reload flags, diff it against the previous snapshot with ItemDiffer, and
 * dispatch the result through DiffUtil. Reload instead rebuilds everything with
 * NotifyDataSetChanged. Both paths set the adapter's reload flags and subscribe to the next global
 * layout pass, where the flags are cleared, saved scroll state is restored and the binder is told
 * which items appeared. Nested instances under another RecyclerView can share one RecycledViewPool
 * keyed by that parent.
 */
using AndroidX.RecyclerView.Widget;
using Android.OS;
using AndroidX.SwipeRefreshLayout.Widget;
using Android.Content;
using Android.Runtime;
using Android.Views;
using WelbeBex.Xplat.UI;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// Acts as its own SwipeRefreshLayout refresh listener (OnRefresh) and converts implicitly to
    /// the inner RecyclerView.
    /// </summary>
    public class XCollectionView : XContainerView, ICollectionView, SwipeRefreshLayout.IOnRefreshListener
    {
        /// <summary>
        /// Set configuration
        /// <para>
        /// Use for setting configurations such as:
        /// 1. Enabling verbose logging to use for debugging events (LogLevel = LogLevels.Verbose/Debug)<br/>
        /// 2. Enabling State Restoration (AndroidHasStableIDs = true) to have cells retain their states when switching tabs/ returning back to app from the background<br/>
        /// 3. If you need to support multiple tints throughout the app while only using a single configuration (Default to black)
        ///  </para>
        /// </summary>
        /// <param name="config"></param>
        public static void Configure(Configuration config) =>
            Config = config;

        /// <summary>
        /// Selects which snap helper PagingEnabled builds: Smooth creates a StartSnapHelper,
        /// SingleItem a SingleItemSnapHelper.
        /// </summary>
        public enum PaginationMode
        {
            Smooth,
            SingleItem
        }

        /// <summary>
        /// Snapshot of the data passed to the last Update, one (hash, AlwaysReload,
        /// ReloadIfDifferent) entry per row; plain values carry null flags. It is the "old list"
        /// for the next diff and is replaced inside each diff closure only after that diff has been
        /// computed. It starts empty and is reseeded whenever a new adapter is assigned.
        /// </summary>
        private ValueTuple<int, bool?, bool?>[] _lastData = new ValueTuple<int, bool?, bool?>[0];
        private RecyclerView _recyclerView;
        private SwipeRefreshLayout _refreshLayout;
        /// <summary>
        /// Handlers run by OnRefresh in the order they were added; while the list is non-empty the
        /// refresh gesture stays enabled.
        /// </summary>
        private List<EventHandler> _pullToRefreshActions = new List<EventHandler>();

        /// <summary>
        /// Installed by SetAnimation(true). OverrideItemAnimator swaps it, and the new animator
        /// applies from the next animated update onward.
        /// </summary>
        private RecyclerView.ItemAnimator _itemAnimator = new DefaultItemAnimator();

        /// <summary>
        /// Created and attached only on the first adapter assignment, with that adapter; later
        /// assignments keep this same listener.
        /// </summary>
        private XCollectionViewAdapter.ScrollListener? _scrollListener;
        private bool _wrapVerticalContent = false;

        /// <summary>
        /// Non-null exactly while paging is enabled; the PagingEnabled getter is defined by this.
        /// </summary>
        private DirectionalLinearSnapHelper? snapHelper;
        private PaginationMode pagination;

        /// <summary>
        /// Layout manager state saved just before a diff is dispatched and restored after the next
        /// layout pass. Reload and back-to-back batch updates set it to null so nothing stale is
        /// restored.
        /// </summary>
        private IParcelable? recyclerViewSavedState;

        /// <summary>
        /// Reset when a completion listener is registered and set once completion work has run, so
        /// extra GlobalLayout callbacks before unsubscription do nothing.
        /// </summary>
        private bool _hasNotifiedForReloadCompletion;

        /// <summary>
        /// Static and shared by every instance; Configure replaces the whole object rather than
        /// single settings.
        /// </summary>
        internal static Configuration Config { get; private set; } = new();
        /// <summary>
        /// Holds the last value given to Layout. SetLayout applies it later on the main thread, so
        /// for a moment it can differ from the RecyclerView's actual layout manager.
        /// </summary>
        private ICollectionViewLayout _layout { get; set; }

        /// <summary>
        /// Keyed weakly by the parent RecyclerView, so an entry does not keep that parent alive;
        /// all nested views under one parent share its pool.
        /// </summary>
        private static ConditionalWeakTable<RecyclerView, RecyclerView.RecycledViewPool> nestedCollectionPools = new();

        public class Configuration
        {
            public enum LogLevels
            {
                Verbose,
                Debug,
                Info,
                Warning,
                None
            }

            /// <summary>
            /// Set this to true to enable android to track items base on their IDs (calculated by IDifferentiable). 
            /// This will result in state restoration when switching tabs/ going to the background and back, with the cost of doing one more hash table lookup every time
            /// </summary>
            public bool AndroidHasStableIDs { get; set; }

            /// <summary>
            /// Defaults to true. Determines whether or not collection view should cache their calculated size based on T where possible
            /// </summary>
            public bool StaticSizeCaching { get; set; } = true;

            /// <summary>
            /// Defaults to black.
            /// </summary>
            public Colour? GeneralTintColour { get; set; } = Colour.Black;

            /// <summary>
            /// Defaults to Warning
            /// </summary>
            public LogLevels LogLevel { get; set; } = LogLevels.Warning;

            /// <summary>
            /// Set this to any nullable double value to only log slow events which take longer than threshold
            /// </summary>
            public double? LogSlowEventsThreshold;
        }

        /// <summary>
        /// Falls back to (0, 0) when no adapter is set.
        /// </summary>
        public (float, float) ContentOffset => Adapter?.ContentOffset ?? (0f, 0f);

        /// <summary>
        /// This property and IsPerformingBatchUpdates only forward to the adapter, so both need an
        /// adapter to be set first.
        /// </summary>
        bool ICollectionView.IsPerformingNormalReload
        {
            get => Adapter.IsPerformingNormalReload;
            set => Adapter.IsPerformingNormalReload = value;
        }

        bool ICollectionView.IsPerformingBatchUpdates
        {
            get => Adapter.IsPerformingBatchUpdates;
            set => Adapter.IsPerformingBatchUpdates = value;
        }

        public XCollectionViewAdapter Adapter
        {
            // Yields null both when no adapter is set and when the set adapter is not an
            // XCollectionViewAdapter.
            get => _recyclerView?.GetAdapter() as XCollectionViewAdapter;
            set
            {
                var current = Adapter;

                // Assigning the adapter that is already set does nothing, including no reload.
                if (value != current)
                {
                    _recyclerView.SetAdapter(value);

                    if (_scrollListener is null)
                    {
                        _scrollListener = new XCollectionViewAdapter.ScrollListener(value);
                        _recyclerView.AddOnScrollListener(_scrollListener);
                    }

                    try
                    {
                        // Seeds the diff snapshot from what the new binder already shows, so the
                        // first Update diffs against that content instead of an empty list.
                        var synthesizedData = Adapter.Binder.GetSynthesizedData();
                        _lastData = GetLastData<object, object>(synthesizedData);
                    }
                    catch (Java.Lang.AbstractMethodError)
                    {
                        // When the binder call raises a Java AbstractMethodError, the snapshot
                        // starts empty.
                        _lastData = GetLastData<int>(new int[0]);
                    }

                    Reload();
                }
            }
        }

        /// <summary>
        /// Adding any handler enables the pull gesture; it is disabled again only once the list is
        /// empty.
        /// </summary>
        public event EventHandler PulledToRefresh
        {
            add
            {
                _refreshLayout.Enabled = true;
                _pullToRefreshActions.Add(value);
            }
            remove
            {
                // Removes one occurrence, so a handler added twice must be removed twice before
                // the gesture turns off.
                if (_pullToRefreshActions.Contains(value)) _pullToRefreshActions.Remove(value);
                if (!_pullToRefreshActions.Any()) _refreshLayout.Enabled = false;
            }
        }

        /// <summary>
        /// Walks every adapter index from the first visible to the last visible and maps each
        /// through GetIntAsPosition, keeping only valid positions. It tests the Layout property,
        /// not the RecyclerView's manager; a null or unrecognised layout yields an empty array.
        /// </summary>
        public Position[] PositionsForVisibleItems
        {
            get
            {
                var visiblePositions = new List<Position>();

                if (Layout is StaggeredGridLayoutManager staggeredLayout)
                {
                    var firstVisibleItems = staggeredLayout.FindFirstVisibleItemPositions(null);
                    var lastVisibleItems = staggeredLayout.FindLastVisibleItemPositions(null);
                    // Each span reports its own first and last item, so the widest range is taken:
                    // firsts [3, 4] and lasts [9, 10] scan indices 3 through 10.
                    var firstVisibleItemPosition = firstVisibleItems != null ? firstVisibleItems.Min() : 0;
                    var lastVisibleItemPosition = lastVisibleItems != null ? lastVisibleItems.Max() : 0;

                    for (int i = firstVisibleItemPosition; i <= lastVisibleItemPosition; i++)
                    {
                        var position = Adapter.GetIntAsPosition(i);

                        if (position.IsValid)
                            visiblePositions.Add(position);
                    }

                    return visiblePositions.ToArray();
                }
                else if (Layout is LinearLayoutManager linearLayout)
                {
                    // Any layout deriving from LinearLayoutManager takes this branch, reading one
                    // first and one last index.
                    var firstVisibleItemPosition = linearLayout.FindFirstVisibleItemPosition();
                    var lastVisibleItemPosition = linearLayout.FindLastVisibleItemPosition();

                    for (int i = firstVisibleItemPosition; i <= lastVisibleItemPosition; i++)
                    {
                        var position = Adapter.GetIntAsPosition(i);

                        if (position.IsValid)
                            visiblePositions.Add(position);
                    }

                    return visiblePositions.ToArray();
                }
                else if (Layout is RecyclerView.LayoutManager recyclerLayout)
                {
                    return visiblePositions.ToArray();
                }

                return visiblePositions.ToArray();
            }
        }

        /// <summary>
        /// Builds the view tree as container, then refresh layout, then RecyclerView, each filling
        /// its parent (-1 is MATCH_PARENT). The default LinearLayoutManager is set on the
        /// RecyclerView directly, so Layout stays null until assigned.
        /// </summary>
        public XCollectionView(Context context) : base(context)
        {
            _recyclerView = new AnimationFriendlyRecyclerView(context);

            var layoutManager = new LinearLayoutManager(context);
            layoutManager.AutoMeasureEnabled = true;
            _recyclerView.SetLayoutManager(layoutManager);

            // Declares that the RecyclerView's size does not depend on its content;
            // WrapVerticalContent turns this off when wrapping.
            _recyclerView.HasFixedSize = true;

            _refreshLayout = new SwipeRefreshLayout(context);
            _refreshLayout.SetOnRefreshListener(this);
            // Stays disabled until the first PulledToRefresh handler is added.
            _refreshLayout.Enabled = false;
            _refreshLayout.AddView(_recyclerView, -1, -1);

            this.AsNative().AddView(_refreshLayout, -1, -1);
        }

        private void SetAnimations()
        {
        }

        #region Nested Collection View Pooling
        /// <summary>
        /// Runs only when stable IDs are on and the layout is a LinearLayoutManager not yet
        /// recycling on detach. Setting RecycleChildrenOnDetach below also keeps later
        /// re-attachments from running this block again.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // Enabling this config INSIDE of nested collection views (those that live in `XContainerView` outside of things like MobileHomeView)
            // Results in weird scroll behaviour for any CVs in similar nested contexts because `RecyclerView`s reuse each others' child `ViewHolder`s
            if (Config.AndroidHasStableIDs &&
                Layout is LinearLayoutManager layoutManager &&
                !layoutManager.RecycleChildrenOnDetach)
            {
                // GetViewHierarchy starts with this RecyclerView itself, so Skip(1) makes the
                // search find the nearest ancestor RecyclerView.
                var parentRV = GetViewHierarchy(_recyclerView).Skip(1).FirstOrDefault(view => view is RecyclerView) as RecyclerView;

                if (parentRV != null)
                {
                    layoutManager.RecycleChildrenOnDetach = true;

                    // The first nested view under a given parent creates and registers the pool;
                    // its siblings then pick up the same one.
                    if (nestedCollectionPools.TryGetValue(parentRV, out RecyclerView.RecycledViewPool? pool))
                    {
                        Logger.Debug($"{GetType().Name} Setting RecycledViewPool keyed to RecyclerView with hash {parentRV.GetHashCode()} on RecyclerView with hash {_recyclerView.GetHashCode()}");
                        _recyclerView.SetRecycledViewPool(pool);
                    }
                    else
                    {
                        Logger.Debug($"{GetType().Name} Creating RecycledViewPool keyed to RecyclerView with hash {parentRV.GetHashCode()} for RecyclerView with hash {_recyclerView.GetHashCode()}");

                        var newPool = new RecyclerView.RecycledViewPool();
                        _recyclerView.SetRecycledViewPool(newPool);
                        nestedCollectionPools.Add(parentRV, newPool);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up its own RecyclerView as a key, so this only matches when this view is the
        /// parent others registered a pool under. It then drops and disposes that shared pool.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            if (nestedCollectionPools.TryGetValue(_recyclerView, out RecyclerView.RecycledViewPool? pool))
            {
                Logger.Debug($"{GetType().Name} Disposing of RecycledViewPool for RecyclerView with hash {_recyclerView.GetHashCode()}");

                nestedCollectionPools.Remove(_recyclerView);

                pool.Dispose();
            }
        }

        /// <summary>
        /// Returns the origin first and then each ancestor, stopping at the first parent that is
        /// not an Android View.
        /// </summary>
        List<View> GetViewHierarchy(View origin)
        {
            var components = new List<View>();
            View? current = origin;
            while (current != null)
            {
                components.Add(current);
                current = current.Parent as View;
            }

            return components;
        }
        #endregion

        /// <summary>
        /// Hides the refresh spinner; RecyclerViewReloadDidComplete also calls this after every
        /// reload or update.
        /// </summary>
        public void RefreshCompleted()
        {
            _refreshLayout.Refreshing = false;
        }

        /// <summary>
        /// Called by SwipeRefreshLayout when the user pulls; handlers receive null event args, and
        /// the spinner keeps going until RefreshCompleted.
        /// </summary>
        public void OnRefresh()
        {
            foreach (var action in _pullToRefreshActions)
            {
                action(this, null);
            }
        }

        public ICollectionViewLayout Layout
        {
            get => _layout;
            // Stores the layout at once but applies it through SetLayout on the main thread.
            set
            {
                var old = _layout;
                _layout = value;

                Async.DoOnMain(() =>
                {
                    SetLayout(_layout);
                });
            }
        }

        /// <summary>
        /// The order matters. Visible items are unbound while their view holders still show old
        /// data. The binder is switched and the data representation rebuilt before
        /// NotifyDataSetChanged, then completion is awaited.
        /// </summary>
        public void Reload()
        {
            Async.DoOnMain(() =>
            {
                recyclerViewSavedState = null; // Don't let recycler restore scroll state after complete reload due to internal bugs on scroll distance, scroll offset etc

                var x = (this as ICollectionView);

                // Marks a full reload; RecyclerViewReloadDidComplete clears both flags after the
                // next layout pass.
                x.IsPerformingNormalReload = true;
                x.IsPerformingBatchUpdates = false;

                // Notify newly invisible `XCollectionViewItem`s that they are being removed from the screen so they can unbind any resources (e.g. images) which they may own, but should not hold onto since they could be recycled anytime while off-screen
                NotifyItemsBeingDeleted(PositionsForVisibleItems);

                // Here the returned switch result is ignored, since a full reload follows anyway.
                SwitchBindersIfRequired();

                Adapter?.RefreshDataRepresentation();
                Adapter?.NotifyDataSetChanged();

                _recyclerView.ScheduleLayoutAnimation();

                ListenForRecyclerViewReloadCompletion();
            });
        }

        /// <summary>
        /// Compares binders on the main thread, so the check sees the binder current at that time,
        /// not at call time.
        /// </summary>
        public void ReloadIfUsing(ICollectionViewBinder binder)
        {
            Async.DoOnMain(() =>
            {
                if (Adapter.Binder.Equals(binder))
                    Reload();
            });
        }

        /// <summary>
        /// A null animator turns off change animations. The choice stays in effect for all later
        /// notify calls until it is set again.
        /// </summary>
        private void SetAnimation(bool animated)
        {
            if (!animated)
            {
                _recyclerView.SetItemAnimator(null);
                return;
            }

            _recyclerView.SetItemAnimator(_itemAnimator);
        }

        /// <summary>
        /// Use this function to override the animations playing when a collection view is updated using the `Update` (diffUtil, bade on T: IEquatable) function
        /// </summary>
        /// <param name="animator"></param>
        public void OverrideItemAnimator(RecyclerView.ItemAnimator animator)
        {
            _itemAnimator = animator;
        }

        /// <summary>
        /// Maps the Position through ValidatedPosition to a flat adapter index and notifies one
        /// changed row.
        /// </summary>
        public void ReloadItemAtPosition(Position position, bool invalidate, bool animated)
        {
            SetAnimation(animated);

            Adapter.NotifyItemChanged(Adapter.ValidatedPosition(position).AdapterPosition);
        }

        /// <summary>
        /// Notifies each position separately, setting the animator again for every one.
        /// </summary>
        public void ReloadItemsAtPositions(IEnumerable<Position> positions, bool invalidate, bool animated)
        {
            foreach (var position in positions)
            {
                ReloadItemAtPosition(position, invalidate, animated);
            }
        }

        public void ReloadSection(int section, bool animated)
        {
            // Assumes a section's positions are contiguous in Positions order: it skips to the
            // first match and stops at the first non-match.
            var sectionPositions = Positions.SkipWhile(pos => pos.Section != section).TakeWhile(pos => pos.Section == section).ToArray();

            var first = sectionPositions.FirstOrDefault();
            var last = sectionPositions.LastOrDefault();

            // Both ends are equal for a single-row section, which uses the single-item path.
            if (first == last)
                ReloadItemAtPosition(first, false, animated);
            else
            {
                SetAnimation(animated);
                // Notifies the inclusive range; rows at adapter indices 4 to 7 give
                // NotifyItemRangeChanged(4, 4).
                Adapter.NotifyItemRangeChanged(first.AdapterPosition, last.AdapterPosition - first.AdapterPosition + 1);
            }
        }

        public void ReloadSections(IEnumerable<int> sections, bool animated)
        {
            if (!sections.Any())
                return;

            // Gathers positions from any listed section and then notifies one span from the lowest
            // to the highest. Listing sections 1 and 3 therefore also re-notifies every row of
            // section 2.
            var sectionPositions = Positions.Where(pos => sections.Any(s => pos.Section == s)).ToArray();

            var first = sectionPositions.FirstOrDefault();
            var last = sectionPositions.LastOrDefault();

            if (first == last)
                ReloadItemAtPosition(first, false, animated);
            else
            {
                SetAnimation(animated);
                Adapter.NotifyItemRangeChanged(first.AdapterPosition, last.AdapterPosition - first.AdapterPosition + 1);
            }
        }

        /// <summary>
        /// completionHandler runs right away, before the diff is computed or dispatched.
        /// </summary>
        public void Update<T>(IEnumerable<T> data, Action? completionHandler, bool animated) where T : IEquatable<T>
        {
            if (completionHandler is not null)
                completionHandler();

            UpdateWithDiff(() =>
            {
                // Runs inside UpdateWithDiff after the batch flags are set. The snapshot is
                // replaced only after diffing, so the next update compares against this data.
                var diff = ItemDiffer.GetDiff<T>(_lastData, data);

                _lastData = GetLastData(data);

                return diff;
            }, animated);
        }

        public void Update<T>(IEnumerable<IEnumerable<T>> data, Action? completionHandler, bool animated = true) where T : IEquatable<T>
        {
            if (completionHandler is not null)
                completionHandler();

            UpdateWithDiff(() =>
            {
                // Flattens all sections into one list, so section breaks are not in the snapshot:
                // [[a, b], [c]] becomes [a, b, c].
                var newData = data.SelectMany(d => d).ToArray();

                var diff = ItemDiffer.GetDiff<T>(_lastData, newData);

                _lastData = GetLastData(newData);

                return diff;
            }, animated);
        }

        public void Update<TKey, TValue>(IDictionary<TKey, IEnumerable<TValue>> data, Action? completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue>
        {
            if (completionHandler is not null)
                completionHandler();

            UpdateWithDiff(() =>
            {
                // Passes whether headers are shown so the differ's layout matches GetLastData,
                // which adds one header entry per key only in that case.
                var diff = ItemDiffer.GetDiff(_lastData, data, Adapter.Binder.DisplaySectionHeaders());

                _lastData = GetLastData(data);

                return diff;
            }, animated);
        }

        /// <summary>
        /// This overload and the six below copy their collection values into IEnumerable sequences
        /// and delegate to the IEnumerable dictionary overload.
        /// </summary>
        public void Update<TKey, TValue>(IDictionary<TKey, List<TValue>> data, Action? completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue> => Update(data.ToDictionary(kv => kv.Key, kv => kv.Value.AsEnumerable()), completionHandler, animated);
        public void Update<TKey, TValue>(IDictionary<TKey, TValue[]> data, Action? completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue> => Update(data.ToDictionary(kv => kv.Key, kv => kv.Value.AsEnumerable()), completionHandler, animated);
        public void Update<TKey, TValue>(IDictionary<TKey, HashSet<TValue>> data, Action? completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue> => Update(data.ToDictionary(kv => kv.Key, kv => kv.Value.AsEnumerable()), completionHandler, animated);
        public void Update<TKey, TValue>(IDictionary<TKey, LinkedList<TValue>> data, Action? completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue> => Update(data.ToDictionary(kv => kv.Key, kv => kv.Value.AsEnumerable()), completionHandler, animated);
        public void Update<TKey, TValue>(IDictionary<TKey, Queue<TValue>> data, Action? completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue> => Update(data.ToDictionary(kv => kv.Key, kv => kv.Value.AsEnumerable()), completionHandler, animated);
        public void Update<TKey, TValue>(IDictionary<TKey, SortedSet<TValue>> data, Action? completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue> => Update(data.ToDictionary(kv => kv.Key, kv => kv.Value.AsEnumerable()), completionHandler, animated);
        public void Update<TKey, TValue>(IDictionary<TKey, Stack<TValue>> data, Action? completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue> => Update(data.ToDictionary(kv => kv.Key, kv => kv.Value.AsEnumerable()), completionHandler, animated);

        public void Update<TKey, TDelegate>(IDictionary<TKey, TDelegate?> data, Action? completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TDelegate : MulticastDelegate
        {
            // Only the keys are diffed and shown; the delegate values are ignored here.
            Update(data.Keys, completionHandler, animated);
        }

        /// <summary>
        /// Returns an array which can be used in `ItemDiffer.GetDiff` to calculate a diff based on the hash and delegate results (e.g. visibilities) of a view model
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        private ValueTuple<int, bool?, bool?>[] GetLastData<TKey, TValue>(IDictionary<TKey, IEnumerable<TValue>> data)
        {
            var list = new List<ValueTuple<int, bool?, bool?>>();

            foreach (var (key, valueGrouping) in data)
            {
                // With headers shown each key adds one leading entry: {h1: [a, b], h2: [c]} gives
                // [h1, a, b, h2, c], five entries, or just [a, b, c] without headers.
                if (key is ItemBinder keyBinder && Adapter.Binder.DisplaySectionHeaders())
                {
                    list.Add((keyBinder.Hash, keyBinder.AlwaysReload, keyBinder.ReloadIfDifferent));
                }
                else if (Adapter.Binder.DisplaySectionHeaders())
                {
                    list.Add((key.GetHashCode(), null, null));
                }

                foreach (var value in valueGrouping)
                {
                    if (value is ItemBinder binder)
                    {
                        // ItemBinder rows carry their own Hash and reload flags so the differ can
                        // force or skip reloads; other values use GetHashCode with null flags.
                        list.Add((binder.Hash, binder.AlwaysReload, binder.ReloadIfDifferent));
                    }
                    else
                    {
                        list.Add((value.GetHashCode(), null, null));
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Returns an array which can be used in `ItemDiffer.GetDiff` to calculate a diff based on the hash and delegate results (e.g. visibilities) of a view model
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        private ValueTuple<int, bool?, bool?>[] GetLastData<TValue>(IEnumerable<TValue> data)
        {
            // In the case of a [`Section<TDelegate, TViewModel>`] being passed
            if (data.FirstOrDefault() is ItemBinder)
                return data.Cast<ItemBinder>().Select(ib => (ib.Hash, (bool?)ib.AlwaysReload, (bool?)ib.ReloadIfDifferent)).ToArray();

            // Reached for an empty sequence or when the first element is not an ItemBinder. The
            // ItemBinder branch decides by the first element alone, so a sequence starting with
            // one must hold only ItemBinders or Cast throws.
            return data.Select(d => (d.GetHashCode(), (bool?)null, (bool?)null)).ToArray();
        }

        private void UpdateWithDiff(Func<DiffSet> diffSet, bool animated, ICollectionViewBinder? forBinder = null)
        {
            // With no forBinder, or a forBinder equal to the adapter's binder, the update runs;
            // otherwise it is skipped entirely.
            if (forBinder is null || Adapter.Binder.Equals(forBinder))
            {
                var xThis = (this as ICollectionView);

                if (xThis.IsPerformingBatchUpdates)
                    recyclerViewSavedState = null; // Discard old scroll state if already in batch update

                xThis.IsPerformingNormalReload = false;
                xThis.IsPerformingBatchUpdates = true;

                // Computing the diff set also replaces _lastData, so the snapshot is updated even
                // if the code below falls back to a full Reload.
                var currentDiffSet = diffSet();

                // A switch between empty and normal binders means the rows no longer match the
                // diff, so the whole list is reloaded instead.
                if (SwitchBindersIfRequired())
                {
                    Reload();
                    return;
                }

                var sw = Stopwatch.StartNew();
                Logger.Verbose($"{GetType().Name} Invoking DiffUtil.CalculateDiff");

                // Passing true enables move detection, which costs extra time on large lists.
                var diff = DiffUtil.CalculateDiff(currentDiffSet, true);

                Logger.Verbose($"{GetType().Name} DiffUtil.CalculateDiff finished", sw);

                // Removed old indices are mapped through the adapter before
                // RefreshDataRepresentation, so they still describe the old rows that are about to
                // go away.
                NotifyItemsBeingDeleted(GetRemovedPositions(currentDiffSet, diff));

                Adapter.RefreshDataRepresentation();

                recyclerViewSavedState = _recyclerView.GetLayoutManager().OnSaveInstanceState(); // Save update state for restoration once the batch update has completed

                SetAnimation(animated);
                // The dispatched notify calls read the representation refreshed just above.
                diff.DispatchUpdatesTo(Adapter);

                ListenForRecyclerViewReloadCompletion();

                Logger.Verbose($"{GetType().Name} DiffUtil.DispatchUpdatesTo(Adapter) finished", sw);
            }
        }

        /// <summary>
        /// Returns true if the adapter switched to a different binder
        /// </summary>
        /// <returns></returns>
        private bool SwitchBindersIfRequired()
        {
            // Uses the empty binder when one is set and the adapter is empty, otherwise the normal
            // binder. It returns true only if SetBinder reports a change, e.g. a list that just
            // became empty while showing the normal binder.
            if (Adapter.emptyBinder is not null && Adapter.IsEmpty)
            {
                if (Adapter.SetBinder(Adapter.emptyBinder))
                    return true;
            }
            else if (Adapter.SetBinder(Adapter.normalBinder))
                return true;

            return false;
        }

        /// <summary>
        /// Listen for the next layout pass of the recycler view to finish handling a reload
        /// </summary>
        private void ListenForRecyclerViewReloadCompletion()
        {
            // Each call adds one subscription, and each callback removes one.
            _hasNotifiedForReloadCompletion = false;
            _recyclerView.ViewTreeObserver!.GlobalLayout += RecyclerViewReloadDidComplete;
        }

        private void RecyclerViewReloadDidComplete(object sender, EventArgs e)
        {
            // Unsubscribing first ties the handler to a single layout pass.
            _recyclerView.ViewTreeObserver!.GlobalLayout -= RecyclerViewReloadDidComplete;

            if (_hasNotifiedForReloadCompletion)
            {
                return;
            }

            _hasNotifiedForReloadCompletion = true;

            var xThis = (this as ICollectionView);
            xThis.IsPerformingNormalReload = false;
            xThis.IsPerformingBatchUpdates = false;

            // Restored only after layout so the saved scroll offset applies to the updated
            // content; it is cleared so it is never applied twice.
            if (recyclerViewSavedState != null)
            {
                _recyclerView.GetLayoutManager().OnRestoreInstanceState(recyclerViewSavedState);
                recyclerViewSavedState = null;
            }

            RefreshCompleted();
            // Runs last so binders see the settled, visible view holders.
            NotifyItemsBecomingVisible();
        }

        /// <summary>
        /// Notify newly invisible `XCollectionViewItem`s that they are being removed from the screen so they can unbind any resources (e.g. images) which they may own, but should not hold onto since they could be recycled anytime while off-screen
        /// </summary>
        /// <param name="positions"></param>
        private void NotifyItemsBeingDeleted(Position[] positions)
        {
            // Visible positions are read once. Only given positions that are valid, not headers,
            // still visible and bound to an XCollectionViewItem get Unbind and then UnbindNative.
            var stillVisible = PositionsForVisibleItems;

            foreach (var position in positions)
            {
                if (position.IsValid && !position.IsSectionHeader)
                {
                    var adapterPosition = position.AdapterPosition;

                    if (_recyclerView.FindViewHolderForAdapterPosition(adapterPosition) is XCollectionViewAdapter.CollectionViewHolder cv)
                    {
                        if (stillVisible.Contains(position))
                        {
                            if (cv.Item is XCollectionViewItem item)
                            {
                                item.Unbind();
                                item.UnbindNative();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Notify items that they are about to become visible so they can do any pre-display updates
        /// </summary>
        private void NotifyItemsBecomingVisible()
        {
            // Unlike the unbind path, headers are not excluded. The binder is called only if it
            // implements ICollectionViewItemLifecycleBinder.
            var allItems = PositionsForVisibleItems;

            foreach (Position position in allItems)
            {
                if (position.IsValid)
                {
                    var adapterPosition = position.AdapterPosition;

                    if (_recyclerView.FindViewHolderForAdapterPosition(adapterPosition) is XCollectionViewAdapter.CollectionViewHolder cv)
                    {
                        if (cv.Item is ICollectionViewItem item)
                        {
                            if (Adapter.Binder is ICollectionViewItemLifecycleBinder binder)
                                binder.OnItemAppeared(item, position);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This walks old-list indices and keeps those with no new counterpart, then maps them
        /// through the adapter's current positions.
        /// </summary>
        private Position[] GetRemovedPositions(DiffSet set, DiffUtil.DiffResult diff) => Enumerable.Range(0, set.OldListSize).Where(index => diff.ConvertOldPositionToNew(index) == DiffUtil.DiffResult.NoPosition).Select(Adapter.GetIntAsPosition).ToArray();

        protected void SetLayout(ICollectionViewLayout layout)
        {
            // The view cache grows with the column count up to 20: 2 columns give 12, 4 columns
            // give 20 instead of 24.
            _recyclerView.SetItemViewCacheSize(Math.Min(6 * layout.NumberOfColumns, 20));

            // Only layouts that subclass RecyclerView.LayoutManager are accepted; the cache size
            // above has already been changed when this throws.
            if (!layout.GetType().IsSubclassOf(typeof(RecyclerView.LayoutManager)))
                throw new TypeLoadException();

            var oldLayout = _recyclerView.GetLayoutManager() as ICollectionViewLayout;

            // The span lookup is attached to every grid layout that is assigned.
            if (layout is GridLayout grid)
            {
                grid.SetSpanSizeLookup(new GridSpanSizeLookup(GetSpanForPosition));
            }

            // A new grid of the same type and direction is not installed. Its settings are copied
            // onto the current manager, so Layout then refers to an object the RecyclerView does
            // not use.
            if (layout.Direction == oldLayout?.Direction &&
                layout is GridLayout newGrid)
            {
                if (layout.GetType().Equals(oldLayout?.GetType()))
                {
                    // Resets the incoming grid before its values are copied onto the current one.
                    newGrid.ResetValues();

                    ((oldLayout as GridLayout)!).CalculateUsingNumberOfColumns = newGrid.CalculateUsingColumns;
                    oldLayout.InteritemSpacing = newGrid.InteritemSpacing;
                    oldLayout.SectionInset = newGrid.SectionInset;
                    oldLayout.LineSpacing = newGrid.LineSpacing;
                    oldLayout.Direction = newGrid.Direction;

                    ((_recyclerView.GetLayoutManager() as GridLayout)!).NumberOfColumns = newGrid.NumberOfColumns;
                    // Re-notifies every row so existing cells rebind with the new spacing and
                    // column count.
                    _recyclerView.GetAdapter().NotifyItemRangeChanged(0, _recyclerView.GetAdapter().ItemCount);
                    _recyclerView.ScheduleLayoutAnimation();

                    return;
                }
            }

            (layout as GridLayout)?.ResetValues();

            // Captured before the manager is replaced; when paging is on, the view scrolls back to
            // it afterwards.
            var currentPosition = PositionsForVisibleItems.FirstOrDefault();

            // The old layout is told it is leaving before the new one is told it is arriving, and
            // both happen before the manager swap.
            if (oldLayout != null)
                oldLayout.DidMoveFromLayout(_recyclerView);

            if (layout != null)
                layout.DidMoveToLayout(_recyclerView);

            _recyclerView?.SetLayoutManager((layout as RecyclerView.LayoutManager));

            _recyclerView.ScheduleLayoutAnimation();

            // A negative adapter position means no visible item was found, so no scroll is
            // attempted.
            if (PagingEnabled && currentPosition.AdapterPosition > -1)
            {
                snapHelper.ScrollDirection = (Layout.Direction == Direction.Vertical) ? ScrollDirection.Vertical : ScrollDirection.Horizontal;
                _recyclerView.ScrollToPosition(currentPosition.AdapterPosition);
            }
        }

        /// <summary>
        /// Section headers span the full row while items take one cell: with 3 columns a header
        /// spans 3. Without headers every index spans 1.
        /// </summary>
        private int GetSpanForPosition(int index)
        {
            if (!Adapter.Binder.DisplaySectionHeaders())
                return 1;

            var posForIndex = Adapter.GetIntAsPosition(index);

            if (posForIndex.IsSectionHeader)
                return Layout.NumberOfColumns;

            return 1;
        }

        public void ScrollToPosition(Position position, bool animated)
        {
            // Validated first so the smooth and instant paths target the same adapter index.
            var realPosition = Adapter.ValidatedPosition(position).AdapterPosition;

            if (animated)
            {
                // The animated path runs on the main thread and re-enables scrolling on the layout
                // first; the instant path runs on the calling thread and leaves ScrollingEnabled
                // as it is.
                Async.DoOnMain(() =>
                {
                    Layout.ScrollingEnabled = true;
                    _recyclerView?.GetLayoutManager().SmoothScrollToPosition(_recyclerView, null, realPosition);
                });
            }
            else
                _recyclerView?.GetLayoutManager().ScrollToPosition(realPosition);
        }

        public void ScrollToTop(bool animated)
        {
            // Uses the first adapter position; for an empty list the default Position goes through
            // validation.
            var pos = Adapter.Positions.FirstOrDefault();

            ScrollToPosition(pos, animated);
        }

        public void ScrollToBottom(bool animated)
        {
            // Uses the last adapter position, in the same way as ScrollToTop.
            var pos = Adapter.Positions.LastOrDefault();

            ScrollToPosition(pos, animated);
        }

        /// <summary>
        /// Gives direct access to the inner RecyclerView, which in wrap mode is parented directly
        /// by this container.
        /// </summary>
        public static implicit operator RecyclerView(XCollectionView collectionView) => collectionView._recyclerView;

        #region Paging
        public bool PagingEnabled
        {
            get
            {
                return snapHelper is not null;
            }
            set
            {
                // Enabling again always detaches and rebuilds the snap helper. Scroll direction
                // comes from Layout, which must already be set.
                if (value == true)
                {
                    snapHelper?.AttachToRecyclerView(null);
                    switch (Pagination)
                    {
                        case PaginationMode.Smooth:
                            snapHelper = new StartSnapHelper();
                            break;
                        case PaginationMode.SingleItem:
                            snapHelper = new SingleItemSnapHelper();
                            break;
                    }
                    snapHelper.ScrollDirection = (Layout.Direction == Direction.Vertical) ? ScrollDirection.Vertical : ScrollDirection.Horizontal;
                    snapHelper.AttachToRecyclerView(_recyclerView);
                }
                else
                {
                    snapHelper?.AttachToRecyclerView(null);
                    snapHelper = null;
                }
            }
        }

        public PaginationMode Pagination
        {
            get
            {
                return pagination;
            }
            set
            {
                // Takes effect at once only while paging is on, by rebuilding the helper;
                // otherwise it applies on the next enable.
                pagination = value;
                if (PagingEnabled)
                {
                    snapHelper?.AttachToRecyclerView(null);
                    snapHelper = null;
                    PagingEnabled = true; // Reapply snapping
                }
            }
        }
        #endregion
        #region Wrapping
        /// <summary>
        /// Sets whether the content of the collection view is wrapped.
        /// </summary>
        public bool WrapVerticalContent
        {
            get { return _wrapVerticalContent; }
            set
            {
                // Returns early when unchanged so views are not removed and re-added for nothing.
                if (value == _wrapVerticalContent)
                    return;

                _wrapVerticalContent = value;

                if (_wrapVerticalContent)
                {
                    // The wrapped RecyclerView is moved out of the refresh layout into this
                    // container with WRAP_CONTENT height (-2) and nested scrolling off. It
                    // therefore no longer sits inside the SwipeRefreshLayout.
                    _recyclerView.HasFixedSize = false;

                    this.AsNative().RemoveView(_refreshLayout);
                    _refreshLayout.RemoveView(_recyclerView);

                    this.AsNative().AddView(_recyclerView, -1, -2);
                    _recyclerView.LayoutParameters = new Android.Widget.FrameLayout.LayoutParams(-1, -2);
                    _recyclerView.NestedScrollingEnabled = false;
                }
                else
                {
                    // Unwrapping puts the RecyclerView back inside the refresh layout and re-adds
                    // that layout with MATCH_PARENT width and WRAP_CONTENT height.
                    _recyclerView.HasFixedSize = true;

                    this.AsNative().RemoveView(_recyclerView);
                    _refreshLayout.AddView(_recyclerView);
                    this.AsNative().AddView(_refreshLayout, -1, -2);
                    _recyclerView.LayoutParameters = new ViewGroup.LayoutParams(-1, -1);
                    _recyclerView.NestedScrollingEnabled = true;
                }
            }
        }
        #endregion

        #region Extra Features
        public Colour? TintColour { get; set; }

        /// <summary>
        /// Please use <seealso cref="WrapVerticalContent"/> instead
        /// </summary>
        [Obsolete("This property has been renamed to `WrapVerticalContent`.")]
        public bool WrapContent
        {
            get => WrapVerticalContent;
            set => WrapVerticalContent = value;
        }
        #endregion

        #region Updates
        /// <summary>
        /// Wraps one position in an array and passes it to the adapter with this view.
        /// </summary>
        public void Select(Position position) => Select(new[] { position });
        public void Select(Position[] positions) => Adapter.Select(this, positions);
        public void ClearSelection(Position[] positions) => Adapter.ClearSelection(this, positions);

        /// <summary>
        /// Clears selected items if using `XCollectionViewCustomSelectedViewType`, 
        /// Otherwise does nothing as `XCollectionViewItem` has native selection behaviour you can leverage and control
        /// </summary>
        public void ClearSelection() => Adapter.ClearSelection(this, new Position[0]);

        /// <summary>
        /// Yields lazily, so Adapter is read each time enumeration starts and reflects the data
        /// current at that moment.
        /// </summary>
        public IEnumerable<Position> Positions
        {
            get
            {
                foreach (var position in Adapter.Positions)
                {
                    yield return position;
                }
            }
        }
        #endregion

        #region Convenient Casing
        /// <summary>
        /// Static factories for declarative collection views; the overloads below differ only in
        /// the source type they accept.
        /// </summary>
        public static IDeclarativeCollectionView<P1> With<P1>(IEnumerable<P1> enumerable) => new XDeclarativeCollectionView<P1>(enumerable);
        public static IDeclarativeCollectionView<P1, P2> With<P1, P2>(IEnumerable<P1> enumerable, P2 and) where P2 : class => new XDeclarativeCollectionView<P1, P2>(enumerable, and);

        public static IDeclarativeCollectionView<P1> With<P1>(System.Collections.ObjectModel.ObservableCollection<P1> observable) => new XDeclarativeCollectionView<P1>(observable);
        public static IDeclarativeCollectionView<P1> With<T, P1>(System.Collections.ObjectModel.ObservableCollection<T> observable, Func<T, P1> elementTransform)
        {
            // Casts each element back to T, so only elements of T may reach this transform.
            Func<object, P1> t = (obj) => elementTransform((T)obj);
            return new XDeclarativeCollectionView<P1>(observable, t);
        }
        public static IDeclarativeCollectionView<P1> With<T, P1>(System.Collections.ObjectModel.ObservableCollection<T> observable, Func<IEnumerable<T>, IEnumerable<P1>> enumerableTransform)
        {
            // The whole sequence passed in must be castable to IEnumerable<T>, or the cast throws.
            Func<IEnumerable<object>, IEnumerable<P1>> t = (obj) => enumerableTransform((IEnumerable<T>)obj);
            return new XDeclarativeCollectionView<P1>(observable, t);
        }
        public static IDeclarativeCollectionView<P1, P2> With<P1, P2>(System.Collections.ObjectModel.ObservableCollection<P1> observable, P2 and) where P2 : class => new XDeclarativeCollectionView<P1, P2>(observable, and);
        public static IDeclarativeCollectionView<P1, P2> With<T, P1, P2>(System.Collections.ObjectModel.ObservableCollection<T> observable, Func<T, P1> transform, P2 and) where P2 : class
        {
            Func<object, P1> t = (obj) => transform((T)obj);
            return new XDeclarativeCollectionView<P1, P2>(observable, t, and);
        }

        public static IDeclarativeCollectionView<P1> With<P1>(IObservable<IEnumerable<P1>> observable) => new XDeclarativeCollectionView<P1>(observable);
        public static IDeclarativeCollectionView<P1, P2> With<P1, P2>(IObservable<IEnumerable<P1>> observable, P2 and) where P2 : class => new XDeclarativeCollectionView<P1, P2>(observable, and);

        public static IDeclarativeCollectionView<P1, P2> With<P1, P2>(IDictionary<P2, IEnumerable<P1>> dict) where P2 : class => new XDeclarativeCollectionView<P1, P2>(dict);
        /// <summary>
        /// This and the following dictionary overloads copy their values into IEnumerable
        /// sequences, as the matching Update overloads do.
        /// </summary>
        public static IDeclarativeCollectionView<P1, P2> With<P1, P2>(IDictionary<P2, List<P1>> dict) where P2 : class => new XDeclarativeCollectionView<P1, P2>(dict.ToDictionary(kv => kv.Key, kv => kv.Value.AsEnumerable()));
        public static IDeclarativeCollectionView<P1, P2> With<P1, P2>(IDictionary<P2, P1[]> dict) where P2 : class => new XDeclarativeCollectionView<P1, P2>(dict.ToDictionary(kv => kv.Key, kv => kv.Value.AsEnumerable()));
        public static IDeclarativeCollectionView<P1, P2> With<P1, P2>(IDictionary<P2, HashSet<P1>> dict) where P2 : class => new XDeclarativeCollectionView<P1, P2>(dict.ToDictionary(kv => kv.Key, kv => kv.Value.AsEnumerable()));
        public static IDeclarativeCollectionView<P1, P2> With<P1, P2>(IDictionary<P2, SortedSet<P1>> dict) where P2 : class => new XDeclarativeCollectionView<P1, P2>(dict.ToDictionary(kv => kv.Key, kv => kv.Value.AsEnumerable()));
        #endregion
    }
}
