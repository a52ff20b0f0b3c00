/*
 * Renders a generic item list in an Android RecyclerView-based collection view. The list can come
 * from a fixed enumerable, a typed ObservableCollection, an untyped collection with a per-element
 * or whole-collection transform, or an IObservable of lists. The observing constructors post each
 * new list to the main thread as UpdateWith with replaceOriginal true. That path stores the list
 * and runs InvokeFilters, which schedules a debounced UpdateWith with replaceOriginal false. That
 * second call turns the filtered items into a DeclarativeDataSource through TransformEnumerable
 * and pushes it into the view. Builder methods set the binders, orderings, filters and delegates
 * that this pipeline reads, and they return this for chaining.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using System.Threading;
using System.Threading.Tasks;
using Logger = WelbeBex.Xplat.UI.Logger;

namespace WelbeBex.Xplat.UI.Droid;

public class XDeclarativeCollectionView<P1>  : XDeclarativeCollectionView, IDeclarativeCollectionView<P1>
{
    /// <summary>
    /// Per-element converter used only by the untyped constructor that takes Func&lt;object,
    /// P1&gt;. It is nulled during disposal.
    /// </summary>
    Func<object, P1>? untypedObservableElementTransform;
    /// <summary>
    /// The source is held weakly. If the target is gone, the getter below returns null despite its
    /// non-null type.
    /// </summary>
    readonly WeakReference<ObservableCollection<P1>?> observableCollectionRef = new(default);
    ObservableCollection<P1> observableCollection => observableCollectionRef.Get()!;
    
    readonly WeakReference<object?> untypedObservableCollectionRef = new(default);
    object untypedObservableCollection => untypedObservableCollectionRef.Get()!;
    
    /// <summary>
    /// Unfiltered current list that InvokeFilters and Create read. A weak target would be
    /// collectable, which is why heldEnumerable exists.
    /// </summary>
    readonly WeakReference<IEnumerable<P1>?> enumerableRef = new(default);
    IEnumerable<P1> enumerable => enumerableRef.Get()!;
    // Keeps the current data list alive while the view uses it.
    IEnumerable<P1>? heldEnumerable;

    /// <summary>
    /// Whole-collection converter used only by the untyped constructor that takes a sequence
    /// transform.
    /// </summary>
    Func<IEnumerable<object>, IEnumerable<P1>>? untypedObserableCollectionTransform;

    /// <summary>
    /// Maps one item to zero or more cell binders. TransformEnumerable dereferences it with !, so
    /// an Items overload must run before data is rendered.
    /// </summary>
    Func<ArgumentPasser<P1>, IEnumerable<ItemBinder>>? itemBinder;

    Func<IEnumerable<P1>, IEnumerable<P1>>? itemOrdering;

    /// <summary>
    /// Set only by the Sections overloads. When non-null, TransformEnumerable builds a
    /// header-to-rows dictionary instead of a flat list.
    /// </summary>
    Func<IEnumerable<P1>, Func<IEnumerable<P1>, IEnumerable<P1>>?, Func<ArgumentPasser<P1>, IEnumerable<ItemBinder>>, IDictionary<Either<int?, ItemBinder>, IEnumerable<ItemBinder>>>? fullDictionaryTransform;
    
    /// <summary>
    /// A fixed list with no change subscription. It only changes when UpdateWith is called from
    /// outside.
    /// </summary>
    internal XDeclarativeCollectionView(IEnumerable<P1> enumerable)
    {
        enumerableRef = new(enumerable);
        disposables.Add(() => enumerable = Array.Empty<P1>());
    }

    internal XDeclarativeCollectionView(ObservableCollection<P1> observableCollection)
    {
        observableCollectionRef.SetTarget(observableCollection);
        enumerableRef.SetTarget(observableCollection);
        
        // Subscribing is deferred to finalInitialisations, so collection changes made before those
        // actions run are not observed here.
        finalInitialisations.Add(() =>
        {
            var h = observableCollection.OnEvent<NotifyCollectionChangedEventArgs>().Perform(() =>
            {
                // Each change resends the whole collection as a copied array. If the weak target
                // has been collected, null reaches UpdateWith and becomes an empty list.
                Async.DoOnMain(() => UpdateWith(this.observableCollection?.ToArray(), true, updatesAreAnimated));
            }).With<NotifyCollectionChangedEventHandler>(action => action.Invoke);

            disposables.Add(h.Dispose);
        });

        // On disposal the reference points at an empty array, so later reads of enumerable see no
        // items rather than null.
        disposables.Add(() => enumerableRef.SetTarget(Array.Empty<P1>()));
        disposables.Add(() => observableCollectionRef.SetTarget(default));
    }

    internal XDeclarativeCollectionView(dynamic observableCollection, Func<object, P1> transform)
    {
        untypedObservableCollectionRef.SetTarget(observableCollection);
        untypedObservableElementTransform = transform;
        // The view starts empty until the first background transform completes.
        enumerableRef.SetTarget(Array.Empty<P1>());
        
        // Evaluated once at construction. A collection that is not IEnumerable<object>, such as
        // one of value types, counts as empty here, so it renders only after its first change
        // event.
        var hasContent = observableCollection is IEnumerable<object> e && e.Any();

        void TransformAndExecute()
        {
            // Transformation runs off the main thread. Only the resulting UpdateWith is posted
            // back to it.
            Async.DoInBackground(() =>
            {
                try
                {
                    var enumerable = new List<P1>();
                    foreach (var element in observableCollection)
                        enumerable.Add(untypedObservableElementTransform!(element));
                    // Both fields are set because the weak reference alone would let the new list
                    // be collected.
                    enumerableRef.SetTarget(enumerable);
                    heldEnumerable = enumerable;
                    // replaceOriginal is true, so the transformed list is stored and passed
                    // through the active filters.
                    Async.DoOnMain(() => UpdateWith(enumerable, replaceOriginal: true, updatesAreAnimated));
                }
                catch
                {
                    // Any exception drops this update only. The next change event starts a fresh
                    // transform.
                    Logger.Warning($"{GetType().Name}.TransformAndExecute: ObservableCollection modified during iteration. Not executing update");
                }
            });

        }
        
        finalInitialisations.Add(() =>
        {
            // Every change event re-transforms the entire collection rather than applying the
            // individual change.
            var h = untypedObservableCollection.OnEvent<NotifyCollectionChangedEventArgs>().Perform(TransformAndExecute)
                .With<NotifyCollectionChangedEventHandler>(action => action.Invoke);
            // Renders existing content immediately instead of waiting for the first change event.
            if (hasContent)
                TransformAndExecute();
            disposables.Add(h.Dispose);
        });

        disposables.Add(() => enumerableRef.SetTarget(Array.Empty<P1>()));
        
        disposables.Add(() => untypedObservableCollectionRef.SetTarget(default));
        
        //add it last so that it is disposed first
        disposables.Add(() => untypedObservableElementTransform = null);
    }


    internal XDeclarativeCollectionView(dynamic observableCollection, Func<IEnumerable<object>, IEnumerable<P1>> transform)
    {
        untypedObservableCollectionRef.SetTarget(observableCollection);
        untypedObserableCollectionTransform = transform;
        enumerableRef.SetTarget(Array.Empty<P1>());

        var hasContent = observableCollection is IEnumerable<object> e && e.Any();

        void TransformAndExecute()
        {
            Async.DoInBackground(() =>
            {
                try
                {
                    // The dynamic collection is converted to IEnumerable<object> at run time. A
                    // failed conversion throws and is caught below like any other exception.
                    IEnumerable<P1> transformed = untypedObserableCollectionTransform!(observableCollection);
                    enumerableRef.SetTarget(transformed);
                    heldEnumerable = transformed;
                    Async.DoOnMain(() => UpdateWith(transformed, replaceOriginal: true, updatesAreAnimated));
                }
                catch
                {
                    Logger.Warning($"{GetType().Name}.TransformAndExecute: ObservableCollection modified during iteration. Not executing update");
                }
            });

        }
        
        finalInitialisations.Add(() =>
        {
            var h = untypedObservableCollection.OnEvent<NotifyCollectionChangedEventArgs>().Perform(TransformAndExecute)
                .With<NotifyCollectionChangedEventHandler>(action => action.Invoke);
            if (hasContent)
                TransformAndExecute();
            disposables.Add(h.Dispose);
        });

        disposables.Add(() => enumerableRef.SetTarget(Array.Empty<P1>()));
        
        disposables.Add(() => untypedObservableCollectionRef.SetTarget(default));
        //add it last so that it is disposed first
        disposables.Add(() => untypedObserableCollectionTransform = null);
    }


    /// <summary>
    /// Starts empty. Every list the observable emits replaces the stored data.
    /// </summary>
    internal XDeclarativeCollectionView(IObservable<IEnumerable<P1>> observable)
    {
        enumerableRef.SetTarget(Array.Empty<P1>());
        
        finalInitialisations.Add(() =>
        {
            // Each emitted list is posted to the main thread and goes through the same
            // replaceOriginal path as collection changes.
            var observer = this.Observe(observable, update => Async.DoOnMain(() => UpdateWith(update, true, updatesAreAnimated)));
            var d = observable.Subscribe(observer);
            disposables.Add(d.Dispose);
        });

        disposables.Add(() => enumerableRef.SetTarget(Array.Empty<P1>()));
    }


    public void Sections<T>(
    Func<IEnumerable<P1>, IEnumerable<IGrouping<T, P1>>> groupBy,
    Func<IEnumerable<T>, IEnumerable<T>>? orderBy = default,
    Func<ArgumentPasser<T>, ItemBinder>? bind = default) where T : IComparable<T>
    {
        ((IDeclarativeCollectionView<P1>)this).Sections(groupBy, orderBy, bind);
        // Re-renders the stored unfiltered list directly with replaceOriginal false, so active
        // filters are not applied to this pass. Before the view is Ready, nothing renders and only
        // the configuration is kept.
        UpdateWith(enumerable, false, updatesAreAnimated);
    }


    public void Sections(
    int batchSize,
    Func<IEnumerable<IEnumerable<P1>>, IEnumerable<IEnumerable<P1>>>? orderBy = default,
    Func<ArgumentPasser<IEnumerable<P1>>, ItemBinder>? bind = default)
    {
        ((IDeclarativeCollectionView<P1>)this).Sections(batchSize, orderBy, bind);
        UpdateWith(enumerable, false, updatesAreAnimated);
    }

    public void Items(Func<ArgumentPasser<P1>, ItemBinder> bind)
    {
        ((IDeclarativeCollectionView<P1>)this).Items(bind);
        UpdateWith(enumerable, false, updatesAreAnimated);
    }
    
    public void Items(Func<ArgumentPasser<P1>, IEnumerable<ItemBinder>> bind)
    {
        ((IDeclarativeCollectionView<P1>)this).Items(bind);
        UpdateWith(enumerable, false, updatesAreAnimated);
    }

    public void ItemsOrderedBy(Func<IEnumerable<P1>, IEnumerable<P1>> orderBy)
    {
        ((IDeclarativeCollectionView<P1>)this).ItemsOrderedBy(orderBy);
        UpdateWith(enumerable, false, updatesAreAnimated);
    }


    /// <summary>
    /// Same as ItemsFilteredWhen: no initial filter value, so every item passes until the emitter
    /// first fires.
    /// </summary>
    public void Observing<TEventArgs>(
        object emitter,
        Func<P1, TEventArgs, bool> predicate) where TEventArgs : EventArgs
    {
        ((IDeclarativeCollectionView<P1>)this).ItemsFilteredWhen<TEventArgs>(emitter, predicate);
    }

    public void Select(P1 item)
    {
        // Selection is keyed by hash code, with null mapped to -1. Items with equal hash codes
        // cannot be told apart.
        base.Select(item?.GetHashCode() ?? -1);
    }

    public void Select(P1[] items)
    {
        base.Select(items.Select(i => i?.GetHashCode() ?? -1).ToArray());
    }

    protected void ClearSelection(P1[] items)
    {
        base.ClearSelection(items.Select(i => i?.GetHashCode() ?? -1).ToArray());
    }
    
    internal void Observing<TEventArgs>(
        object emitter,
        Func<P1, TEventArgs, bool> predicate,
        Func<P1, TEventArgs, bool>? startWith = default) where TEventArgs : EventArgs
    {
        // Filters are keyed by the emitter's hash code, so registering the same emitter again
        // replaces its earlier filter.
        var hash = emitter.GetHashCode(); 
        void OnEmitted(object sender, TEventArgs e)
        {
            // The first emission uses startWith when given. Clearing it afterwards makes every
            // later emission use predicate.
            filters[hash] = (e, startWith ?? predicate!);
            startWith = default;
            InvokeFilters();
        }

        var disposable = emitter.OnEvent<TEventArgs>(OnEmitted);

        disposables.Add(() =>
        {
            disposable.Dispose();
            // The entry is blanked and then removed, so the filter no longer takes part in
            // MatchesAllFilters.
            filters[hash] = default;
            filters.Remove(hash);
        });

        if (startWith != null)
        {
            // Fires once now with null event args, so the startWith filter applies before the
            // emitter raises anything.
            OnEmitted(emitter, default!);
        }
    }

    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.Sections<T>(
        Func<IEnumerable<P1>, IEnumerable<IGrouping<T, P1>>> groupBy,
        Func<IEnumerable<T>, IEnumerable<T>>? orderBy,
        Func<ArgumentPasser<T>, ItemBinder>? bind)
    { // where T : IComparable<T>
        // The section ordering is resolved once at configuration time. The item ordering is
        // resolved on each transform.
        var sectionOrder = this.GetOrderingOrDefault(orderBy);
        // Once any ordering is supplied, the flag stays true.
        isOrderingItemsOrSections = isOrderingItemsOrSections || orderBy != null;
        
        this.fullDictionaryTransform = 
            (IEnumerable<P1> elements, Func<IEnumerable<P1>, IEnumerable<P1>>? itemOrdering, Func<ArgumentPasser<P1>, IEnumerable<ItemBinder>> itemTransform) =>
            {
                var itemOrder = this.GetOrderingOrDefault(itemOrdering);
                var group = groupBy(elements);
                // Keys are ordered first, then each key is matched back to its group by Equals.
                // For example, groups keyed B then A with an ascending order yield A then B, and
                // each group's items are ordered by itemOrder. A key with no matching group gets
                // an empty item list.
                var enumerated = sectionOrder(group.Select(g => g.Key))
                    .Select(key =>
                        (key, itemOrder(group.FirstOrDefault(g => g.Key.Equals(key)) ?? new P1[]{}.AsEnumerable())));
                // The index is the section's position after ordering and is passed to
                // GetSectionBindOrDefault together with bind. ToDictionary throws if two sections
                // produce equal header keys.
                return
                    enumerated
                        .Select((values, index) => (values, index))
                        .ToDictionary(
                            tuple => this.GetSectionBindOrDefault(bind, tuple.Item2)(ItemBinder.With(tuple.Item1.Item1)), 
                            tuple => tuple.Item1.Item2.SelectMany(el => itemTransform(ItemBinder.With(el))));
            };
        

        return this;
    }
    
    /// <summary>
    /// Splits the list into fixed-size sections instead of grouping by key.
    /// </summary>
    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.Sections(
        int batchSize,
        Func<IEnumerable<IEnumerable<P1>>, IEnumerable<IEnumerable<P1>>>? orderBy,
        Func<ArgumentPasser<IEnumerable<P1>>, ItemBinder>? bind)
    {
        var sectionOrder = this.GetOrderingOrDefault(orderBy);        
        isOrderingItemsOrSections = isOrderingItemsOrSections || orderBy != null;
        
        this.fullDictionaryTransform = 
            (IEnumerable<P1> elements, Func<IEnumerable<P1>, IEnumerable<P1>>? itemOrdering, Func<ArgumentPasser<P1>, IEnumerable<ItemBinder>> itemTransform) =>
            {
                var itemOrder = this.GetOrderingOrDefault(itemOrdering);     
                
                // Chunk throws for a batchSize below 1. Seven elements with batchSize 3 give
                // sections of 3, 3 and 1 items with indexes 0, 1 and 2. Item ordering runs within
                // each chunk, so items never move between sections.
                return
                    sectionOrder(elements.Chunk(batchSize))
                        .Select(itemOrder)
                        .Select((values, index) => (index, values))
                        .ToDictionary(
                            tuple => this.GetSectionBindOrDefault(bind, tuple.Item1)(ItemBinder.With(tuple.Item2.AsEnumerable())),
                            tuple => tuple.Item2.SelectMany(el => itemTransform(ItemBinder.With(el))));
            };
        
        return this;
    }
    

    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.Items(Func<ArgumentPasser<P1>, ItemBinder> transform)
    {
        // Wraps the single binder in a one-element array so both Items overloads share the same
        // itemBinder shape.
        itemBinder = item => new [] { transform(item) };
        
        // Each call registers another reset action.
        disposables.Add(() => itemBinder = null);

        return this;
    }
    
    
    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.Items(Func<ArgumentPasser<P1>, IEnumerable<ItemBinder>> transform)
    {
        itemBinder = transform;
        
        disposables.Add(() => itemBinder = null);
        
        return this;
    }


    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.ItemsOrderedBy(Func<IEnumerable<P1>, IEnumerable<P1>> orderBy)
    {
        // Only stores the ordering. The public ItemsOrderedBy wrapper triggers the re-render.
        isOrderingItemsOrSections = true;
        itemOrdering = orderBy;
        return this;
    }
    

    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.ItemsFilteredWhen<TEventArgs>(
        object emitter,
        Func<P1, TEventArgs, bool> predicate)
    {
        var hash = emitter.GetHashCode();
        // Until this emitter fires, it has no entry in filters. With no entries, MatchesAllFilters
        // returns true for every item.
        var disposable = emitter.OnEvent<TEventArgs>((sender, e) =>
        {
            filters[hash] = (e, predicate!);
            InvokeFilters();
        });

        disposables.Add(() =>
        {
            disposable.Dispose();
            filters[hash] = default;
            filters.Remove(hash);
        });

        return this;
    }

    /// <summary>
    /// Returns a helper bound to this view and emitter, which is used to finish configuring the
    /// filter.
    /// </summary>
    DeclarativeEventArgsSelectorHelper<P1, TEventArgs> IDeclarativeCollectionView<P1>.Observing<TEventArgs>(object emitter) => new (this, emitter);

    void InvokeFilters(bool executeImmediately = false)
    {
        // Before the view is Ready, filter changes are stored but nothing is scheduled.
        if (!Ready)
            return;
        var watch = System.Diagnostics.Stopwatch.StartNew();
        Logger.Verbose("XDCV InvokeFilters");
        // We use a predicate so that we can, in the future, aply ordering in addition
        IEnumerable<P1> filteredCollection = this.enumerable.Where(MatchesAllFilters);

        // On a full data replacement, pending debounced renders are cancelled. This also makes the
        // count in ScheduleDebouncedUpdate zero, so the new render is not delayed.
        if (executeImmediately && filterDebounceTasks.Any())
        {
            filterDebounceTasks.ForEach(t => t.Cancel());
            filterDebounceTasks.Clear();
        }
        ScheduleDebouncedUpdate(filteredCollection);

        Logger.Verbose("XDCV InvokeFilters end", watch);
    }

    bool MatchesAllFilters(P1 data)
    {
        // Each predicate is invoked dynamically with its stored event args. An item is kept only
        // if every filter returns true.
        return filters.Values.All(tuple => ((dynamic)tuple.Item2)(data, (dynamic)tuple.Item1));
    }

    void ScheduleDebouncedUpdate(IEnumerable<P1> data)
    {
        // Counts renders scheduled within the last debounce window. A count of 0 renders at once,
        // 1 to 4 waits filterDebounceMs, and 5 or more renders at once again.
        var count = filterDebounceTasks.Count();
        // Dont debounce if we dont have anything done before or we get a couple of updates at once, finally we skip the debouncing when updates calm down
        var debounce = count > 0 && count < 5 ? filterDebounceMs : 0;

        try 
        {
            // Cancelling earlier tokens makes their pending Task.Run throw after their delay, so
            // only the newest scheduled render reaches UpdateWith.
            filterDebounceTasks.ForEach(t => t.Cancel());
            filterDebounceTasks.Clear();
        }
        catch {}

        var task = new CancellationTokenSource();
        filterDebounceTasks.Add(task);

        Async.DoInBackground(async () =>
        {
            // The delay itself is not cancellable. Cancellation only takes effect when Task.Run
            // starts.
            await Task.Delay(debounce);
            try
            {
                // A cancelled token makes Task.Run throw, and the empty catch drops the superseded
                // render.
                await Task.Run(() => Async.DoOnMain(() => UpdateWith(data, replaceOriginal: false, updatesAreAnimated)), task.Token);
            }
            catch
            {
            }
            finally
            {
                // The token stays counted for the rest of the window, so each schedule counts for
                // about filterDebounceMs in total. For example, with 300 and a delay of 300, it is
                // removed right after the render.
                Async.DoInBackground(async () =>
                {
                    await Task.Delay(filterDebounceMs - debounce);
                    filterDebounceTasks.Remove(task);
                });
            }
        });
    }
    
    
    DeclarativeDataSource TransformEnumerable(IEnumerable<P1> newData)
    {
        // Without sections, items are ordered and each is expanded into its cell binders as one
        // flat data source.
        if (fullDictionaryTransform == null)
        {
            var itemOrder = this.GetOrderingOrDefault(itemOrdering);
            return DeclarativeDataSource.Create(itemOrder(newData).SelectMany(item => itemBinder!(ItemBinder.With(item))));
        }

        // With sections, the configured dictionary transform receives the current item ordering
        // and binder.
        return DeclarativeDataSource.Create(fullDictionaryTransform(newData, itemOrdering, itemBinder!));
    }


    public void UpdateWith(IEnumerable<P1>? newData, bool replaceOriginal = true, bool animated = true)
    {
        if (!Ready)
            return;
        
        // The replace path only stores the list and re-runs filters. Rendering happens later
        // through the debounced replaceOriginal false call.
        if (replaceOriginal)
        {
            // Null is stored as an empty list. The strong field keeps the weak reference's target
            // alive.
            heldEnumerable = newData ?? Array.Empty<P1>();
            enumerableRef.SetTarget(heldEnumerable);
            InvokeFilters(executeImmediately: true);
        }
        else
        {
            // Materializes the lazy filtered sequence exactly once before transforming it.
            var newDataSource = TransformEnumerable(newData!.ToArray());
            // An empty result with a fallback binder swaps the adapter's binder and reloads
            // instead of running an animated update.
            if (!newDataSource.Any() && fallbackBinder != null)
            {
                collectionView.Adapter!.SetBinder(fallbackBinder);
                binder.SetData(newDataSource);
                dataSourceRef.SetTarget(newDataSource);
                collectionView.ReloadIfUsing(fallbackBinder);
                return;
            }
            
            // The binder data and dataSourceRef are assigned inside the callback passed to Update.
            collectionView.Update(newDataSource, () =>
            {
                binder.SetData(newDataSource);
                dataSourceRef.SetTarget(newDataSource);
            }, animated: animated);
        }
    }


    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.PullToRefresh(Action pullToRefresh)
    {
        // Wraps the parameterless action so that both overloads register through
        // AddPullToRefreshEvent.
        return ((IDeclarativeCollectionView<P1>)this).PullToRefresh((s, e) => pullToRefresh());
    }


    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.PullToRefresh(Action<object, EventArgs> pullToRefresh)
    {
        AddPullToRefreshEvent(pullToRefresh);
        return this;
    }
    
    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.ItemLifecycle(ICollectionViewItemLifecycleBinder lifecycleBinder)
    {
        var key = typeof(ICollectionViewItemLifecycleBinder);
        if (supplementaryInterfaces.ContainsKey(key))
        {
            // Several lifecycle binders may be registered. Each call appends to the same list.
            supplementaryInterfaces.GetValueOrDefault(key)!.Add(lifecycleBinder);
        }
        else
        {
            supplementaryInterfaces.Add(key, new() { lifecycleBinder });
        }
        
        return this;
    }

    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.ItemSelection(ICollectionViewItemSelectionBinder selectionBinder)
    {
        var key = typeof(ICollectionViewItemSelectionBinder);
        if (supplementaryInterfaces.ContainsKey(key))
        {
            // A second selection binder is rejected rather than replacing the first.
            throw new InvalidOperationException("Only one selectionBinder can be provided");
        }
        else
        {
            supplementaryInterfaces.Add(key, new() { selectionBinder });
        }
        
        return this;
    }


    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.ScrollDelegate(ICollectionViewScrollDelegate scrollDelegate)
    {
        var key = typeof(ICollectionViewScrollDelegate);
        if (supplementaryInterfaces.ContainsKey(key))
        {
            // Only one scroll delegate is allowed. A second call throws.
            throw new InvalidOperationException("Only one scrollDelegate can be provided");
        }
        else
        {
            supplementaryInterfaces.Add(key, new() { scrollDelegate });
        }
        
        return this;
    }


    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.Actioned(Action<P1, Position> actioned)
    {
        actionedFunc = (ic, pos) =>
        {
            // The is check fails for null as well as for other types, so both throw
            // TypeLoadException.
            if (ic.Data is P1 data)
            {
                actioned(data, pos);
            }
            else
            {
                throw new TypeLoadException("The data passed to ItemConfig is not of type " + typeof(P1).Name);
            }
        };
        
        return this;
    }


    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.Layout(ICollectionViewLayout layout)
    {
        this.layout = layout;
        return this;
    }
    
    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.Configure(Action<XCollectionView> action)
    {
        // Runs only with the final initialisations, once collectionView exists.
        finalInitialisations.Add(() => action(collectionView));
        return this;
    }

    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.Animated(bool animated)
    {
        this.updatesAreAnimated = animated;
        return this;
    }
    
    IDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.Fallback(ICollectionViewBinder binder)
    {
        fallbackBinderRef.SetTarget(binder);
        return this;
    }

    XDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.Create(XViewController viewController, IList<IDisposable>? disposedBy)
    {
        // The initial data source is built from the filtered current list before the view is
        // created. An Items binder must already be set, because TransformEnumerable dereferences
        // itemBinder.
        dataSourceRef.SetTarget(TransformEnumerable(enumerable.Where(MatchesAllFilters).ToArray()));
        CreateCollectionView(viewController);
        // Registering in disposedBy lets the caller's disposal list include this view.
        disposedBy?.Add(this);
        return this;
    }


    XDeclarativeCollectionView<P1> IDeclarativeCollectionView<P1>.Create(View view, IList<IDisposable>? disposedBy)
    {
        // Same as the view-controller overload, but the collection view is created inside the
        // given Android View.
        dataSourceRef.SetTarget(TransformEnumerable(enumerable.Where(MatchesAllFilters).ToArray()));
        CreateCollectionView(view);
        disposedBy?.Add(this);
        return this;
    }
}
