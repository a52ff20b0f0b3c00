/*
 * Binds a source collection to a declarative collection view. The source can be a plain list with
 * a side value, a dictionary of sections, an observable collection, an untyped change-notifying
 * collection or a stream of lists. Every source is held through weak references. Setup calls store
 * binder, section and ordering functions; the public ones then rebuild at once. Each rebuild turns
 * the source into a DeclarativeDataSource and passes it to collectionView.Update. Event-driven
 * filters are keyed by emitter hash and rerun through a debounce whenever an emitter fires or the
 * source is replaced. Create builds the first data source and then creates the native view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace WelbeBex.Xplat.UI.Droid {
    /// <summary>
    /// P2 must be a class because it is kept in a WeakReference&lt;P2&gt;, which only accepts
    /// reference types.
    /// </summary>
    public class XDeclarativeCollectionView<P1, P2> : XDeclarativeCollectionView, IDeclarativeCollectionView<P1, P2> where P2 : class {
        /// <summary>
        /// The null checks below treat an absent target as "this form of source was not given".
        /// This lets one class serve both list mode and dictionary mode.
        /// </summary>
        private IDictionary<P2, IEnumerable<P1>> dict => this.dictRef.Get();
        private readonly WeakReference<IDictionary<P2, IEnumerable<P1>>> dictRef = new WeakReference<IDictionary<P2, IEnumerable<P1>>>(null);

        private IEnumerable<P1> enumerable => this.enumerableRef.Get();
        private readonly WeakReference<IEnumerable<P1>> enumerableRef = new WeakReference<IEnumerable<P1>>(null);
        // Keeps the list last stored by UpdateWith alive, as the view may have built it itself.
        private IEnumerable<P1> heldEnumerable;

        private ObservableCollection<P1> observableCollection => observableCollectionRef.Get();
        private readonly WeakReference<ObservableCollection<P1>> observableCollectionRef = new WeakReference<ObservableCollection<P1>>(null);

        private object untypedObservableCollection => untypedObservableCollectionRef.Get();
        private readonly WeakReference<object> untypedObservableCollectionRef = new WeakReference<object>(null);

        /// <summary>
        /// Set only by the untyped-collection constructor. It is applied to every element whenever
        /// that collection reports a change.
        /// </summary>
        private Func<object, P1> untypedObservableElementTransform;

        /// <summary>
        /// The side value passed with each item in list mode, as ItemBinder.With(item, p2). Select
        /// also mixes it into its fallback hash.
        /// </summary>
        private P2 additionalValue => additionalValueRef.Get();
        private readonly WeakReference<P2> additionalValueRef = new WeakReference<P2>(default);

        /// <summary>
        /// Dictionary mode only. When null, TransFormDictionary uses the P2 keys themselves as
        /// section keys.
        /// </summary>
        private Func<ArgumentPasser<P2>, ItemBinder> sectionBinderDictionary;
        /// <summary>
        /// Row binders for dictionary mode. In list mode itemBinderEnumerable is used instead.
        /// </summary>
        private Func<ArgumentPasser<P1>, IEnumerable<ItemBinder>> itemBinderDictionary;
        /// <summary>
        /// Row binders for list mode. One item may give several rows, since the result is flattened
        /// with SelectMany.
        /// </summary>
        private Func<ArgumentPasser<P1, P2>, IEnumerable<ItemBinder>> itemBinderEnumerable;

        /// <summary>
        /// Orderings are passed through GetOrderingOrDefault at use time, so null means "no
        /// ordering set" rather than an error.
        /// </summary>
        private Func<IEnumerable<P2>, IEnumerable<P2>> sectionOrdering;
        private Func<IEnumerable<P1>, IEnumerable<P1>> itemOrdering;

        /// <summary>
        /// Set by the list-mode Sections overloads. When it is not null, TransformEnumerable builds
        /// sections instead of a flat list. The dictionary keys are the section binders.
        /// </summary>
        private Func<IEnumerable<P1>, P2, Func<IEnumerable<P1>, IEnumerable<P1>>, Func<ArgumentPasser<P1, P2>, IEnumerable<ItemBinder>>, IDictionary<Either<int?, ItemBinder>, IEnumerable<ItemBinder>>> fullDictionaryTransform;

        /// <summary>
        /// List mode. These assignments replace the empty weak references made by the field
        /// initialisers, which is allowed because the fields are readonly and this is a
        /// constructor.
        /// </summary>
        internal XDeclarativeCollectionView(IEnumerable<P1> enumerable, P2 andValue) {
            this.enumerableRef = new WeakReference<IEnumerable<P1>>(enumerable);
            this.additionalValueRef = new WeakReference<P2>(andValue);
        }
        /// <summary>
        /// Dictionary mode. A non-null dict takes priority in Update, InvokeFilters and Create.
        /// </summary>
        internal XDeclarativeCollectionView(IDictionary<P2, IEnumerable<P1>> dict) {
            this.dictRef = new WeakReference<IDictionary<P2, IEnumerable<P1>>>(dict);
        }
        /// <summary>
        /// The empty array makes enumerable non-null from the start. Without it, the list-only
        /// Items and Sections overloads would throw before the first change arrives.
        /// </summary>
        internal XDeclarativeCollectionView(ObservableCollection<P1> observableCollection) {
            this.observableCollectionRef.SetTarget(observableCollection);
            this.enumerableRef.SetTarget(Array.Empty<P1>());

            // The subscription is queued in finalInitialisations rather than made here.
            // enumerableRef is then pointed at whatever Observe returns.
            this.finalInitialisations.Add(() =>
            {
                this.enumerableRef.SetTarget(
                    this.Observe(observableCollection, update =>
                    {
                        // Each change goes to the main thread with replaceOriginal set to true.
                        // The new list is stored and then passed through the current filters.
                        Async.DoOnMain(() => UpdateWith(update, additionalValue, true, updatesAreAnimated));
                    })
                );
            });

            // On disposal both weak references are emptied, so later reads see null.
            this.disposables.Add(() => this.enumerableRef.SetTarget(null));
            this.disposables.Add(() => this.observableCollectionRef.SetTarget(null));
        }
        /// <summary>
        /// The collection is taken as dynamic and its elements are typed only through transform.
        /// Its changes are picked up from its NotifyCollectionChanged event.
        /// </summary>
        internal XDeclarativeCollectionView(dynamic observableCollection, Func<object, P1> transform, P2 and) {
            this.untypedObservableCollectionRef = new WeakReference<object>(observableCollection);
            this.untypedObservableElementTransform = transform;
            this.enumerableRef.SetTarget(Array.Empty<P1>());

            this.additionalValueRef.SetTarget(and);

            this.finalInitialisations.Add(delegate
            {
                // OnEvent and Perform build the handler, and With wraps it as a
                // NotifyCollectionChangedEventHandler before it is attached.
                var disp = untypedObservableCollection
                    .OnEvent<NotifyCollectionChangedEventArgs>()
                    .Perform(() =>
                    {
                        // Every change event copies the whole collection afresh in the background.
                        // No per-change diff is kept.
                        Async.DoInBackground(() =>
                        {
                            // Any exception while copying or transforming abandons this update,
                            // including the collection changing mid-enumeration. The next change
                            // event starts a fresh copy.
                            try
                            {
                                List<P1> newDataSource = new List<P1>();
                                foreach (var t in observableCollection)
                                {
                                    newDataSource.Add(untypedObservableElementTransform(t));
                                }

                                // enumerable is pointed at the snapshot before the main-thread
                                // update runs. The closure below keeps the snapshot alive until
                                // UpdateWith stores it in heldEnumerable.
                                enumerableRef.SetTarget(newDataSource);

                                Async.DoOnMain(() =>
                                {
                                    // replaceOriginal is true here, so this snapshot is stored
                                    // and passed through the active filters.
                                    UpdateWith(newDataSource, additionalValue, true, updatesAreAnimated);
                                });
                            }
                            catch
                            {
                                Logger.Warning(this.GetType().Name + ".TransformAndExecute: ObservableCollection modified during iteration. Not executing update");
                                return;
                            }
                        });

                    }).With<NotifyCollectionChangedEventHandler>(action => new NotifyCollectionChangedEventHandler(action));
                // The event subscription is released together with the view.
                disposables.Add(disp.Dispose);
            });
            this.disposables.Add(() => this.enumerableRef.SetTarget(null));
            this.disposables.Add(() => this.untypedObservableCollectionRef.SetTarget(null));
            this.disposables.Add(() => this.untypedObservableElementTransform = null);
        }
        /// <summary>
        /// Each list pushed by the observable replaces the source, just like a call to
        /// UpdateWith(newList, ...).
        /// </summary>
        internal XDeclarativeCollectionView(IObservable<IEnumerable<P1>> observable, P2 andValue) {
            this.enumerableRef.SetTarget(Array.Empty<P1>());
            this.additionalValueRef.SetTarget(andValue);

            this.finalInitialisations.Add(() =>
            {
                var observer = Observe(observable, (newList) =>
                {
                    Async.DoOnMain(() =>
                    {
                        UpdateWith(newList, additionalValue, true, updatesAreAnimated);

                    });
                });

                // The subscription is made explicitly, and its disposal is tied to the view's
                // disposables.
                var disposable = observable.Subscribe(observer);
                this.disposables.Add(disposable.Dispose);
            });

            this.disposables.Add(() => this.enumerableRef.SetTarget(null));
        }

        /// <summary>
        /// Each public setup method delegates to the explicit interface form, which only stores the
        /// setting. It then calls Update, so the view is rebuilt from the stored source with the
        /// new setting.
        /// </summary>
        public void Sections<T>(Func<IEnumerable<P1>, P2, IEnumerable<IGrouping<T, P1>>> groupBy, Func<IEnumerable<T>, IEnumerable<T>> orderBy = null, Func<ArgumentPasser<T>, ItemBinder> bind = null) where T : IComparable<T> {
            ((IDeclarativeCollectionView<P1, P2>) this).Sections<T>(groupBy, orderBy, bind);
            Update();
        }

        public void Sections(Func<ArgumentPasser<P2>, ItemBinder> bind) {
            ((IDeclarativeCollectionView<P1, P2>) this).Sections(bind);
            Update();
        }

        public void SectionsOrderedBy(Func<IEnumerable<P2>, IEnumerable<P2>> orderBy) {
            ((IDeclarativeCollectionView<P1, P2>) this).SectionsOrderedBy(orderBy);
            Update();
        }

        public void Items(Func<ArgumentPasser<P1, P2>, ItemBinder> bind) {
            ((IDeclarativeCollectionView<P1, P2>) this).Items(bind);
            Update();
        }

        public void Items(Func<ArgumentPasser<P1, P2>, IEnumerable<ItemBinder>> bind) {
            ((IDeclarativeCollectionView<P1, P2>) this).Items(bind);
            Update();
        }

        public void Items(Func<ArgumentPasser<P1>, ItemBinder> bind) {
            ((IDeclarativeCollectionView<P1, P2>) this).Items(bind);
            Update();
        }

        public void Items(Func<ArgumentPasser<P1>, IEnumerable<ItemBinder>> bind) {
            ((IDeclarativeCollectionView<P1, P2>) this).Items(bind);
            Update();
        }

        public void ItemsOrderedBy(Func<IEnumerable<P1>, IEnumerable<P1>> orderBy) {
            ((IDeclarativeCollectionView<P1, P2>) this).ItemsOrderedBy(orderBy);
            Update();
        }

        /// <summary>
        /// Unlike the other public setup methods, these do not call Update. The filter first takes
        /// effect when the emitter raises the event.
        /// </summary>
        public void Observing<TEventArgs>(object emitter, Func<P1, TEventArgs, bool> predicate) where TEventArgs : EventArgs {
            ((IDeclarativeCollectionView<P1, P2>) this).ItemsFilteredWhen<TEventArgs>(emitter, predicate);
        }

        public void Observing<TEventArgs>(object emitter, Func<(P1, P2), TEventArgs, bool> predicate) where TEventArgs : EventArgs {
            ((IDeclarativeCollectionView<P1, P2>) this).ItemsFilteredWhen<TEventArgs>(emitter, predicate);
        }

        public DeclarativeEventArgsSelectorHelper<P1, P2, TEventArgs> Observing<TEventArgs>(object emitter) where TEventArgs : EventArgs {
            return ((IDeclarativeCollectionView<P1, P2>) this).Observing<TEventArgs>(emitter);
        }

        /// <summary>
        /// groupBy receives the elements and the side value. Each group becomes one section,
        /// indexed in final section order.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.Sections<T>(Func<IEnumerable<P1>, P2, IEnumerable<IGrouping<T, P1>>> groupBy, Func<IEnumerable<T>, IEnumerable<T>> orderBy, Func<ArgumentPasser<T>, ItemBinder> bind) {
            if (enumerable == null) throw new InvalidOperationException("Sections() may only be used when an IEnumerable is passed into With()");

            // The section ordering is fixed now. The item ordering is read each time the transform
            // runs, so a later ItemsOrderedBy still applies.
            var sectionOrder = GetOrderingOrDefault(orderBy);
            // This flag only ever moves from false to true.
            this.isOrderingItemsOrSections = this.isOrderingItemsOrSections || orderBy != null;
            fullDictionaryTransform = (elements, _p2, itemOrdering, itemTransform) => {
                var itemOrder = GetOrderingOrDefault(itemOrdering);
                var grouped = groupBy(elements, _p2);

                // Example: with elements apple, avocado and banana grouped by first letter,
                // section 0 is bound from key a with rows for apple and avocado, and section 1
                // from key b with a row for banana. Each key's group is found again by Equals,
                // falling back to an empty list.
                return sectionOrder(grouped.Select(g => g.Key))
                    .Select((key) => (key, itemOrder(grouped.FirstOrDefault(g => g.Key.Equals(key)) ?? Array.Empty<P1>().AsEnumerable())))
                    .Select((values, index) => (values, index))
                    .ToDictionary(
                        tuple => GetSectionBindOrDefault(bind, tuple.index)(ItemBinder.With(tuple.values.Item1)),
                        tuple => tuple.values.Item2.SelectMany(el => itemTransform(ItemBinder.With(el, _p2)))
                    );
            };

            return this;
        }

        /// <summary>
        /// Sections by fixed size, using Enumerable.Chunk. Chunk throws if batchSize is below 1.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.Sections(int batchSize, Func<IEnumerable<IEnumerable<P1>>, IEnumerable<IEnumerable<P1>>> orderBy, Func<ArgumentPasser<IEnumerable<P1>>, ItemBinder> bind) {
            if (enumerable == null) throw new InvalidOperationException("Sections() may only be used when an IEnumerable is passed into With()");

            var sectionOrder = GetOrderingOrDefault(orderBy);
            this.isOrderingItemsOrSections = this.isOrderingItemsOrSections || orderBy != null;
            fullDictionaryTransform = (elements, _p2, itemOrdering, itemTransform) => {
                var itemOrder = GetOrderingOrDefault(itemOrdering);

                // Example: seven elements with batchSize 3 give chunks of 3, 3 and 1, which become
                // sections 0, 1 and 2. The section ordering reorders whole chunks, and the item
                // ordering reorders within each chunk.
                return sectionOrder(elements.Chunk(batchSize))
                    .Select(itemOrder)
                    .Select((values, index) => (index, values))
                    .ToDictionary(tuple => GetSectionBindOrDefault(bind, tuple.index)(ItemBinder.With(tuple.values.AsEnumerable())), tuple => tuple.values.SelectMany(el => itemTransform(ItemBinder.With(el, _p2))));
            };

            return this;
        }

        /// <summary>
        /// Dictionary mode. Each P2 key is turned into the binder for its section.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.Sections(Func<ArgumentPasser<P2>, ItemBinder> transform) {
            if (dict == null) throw new InvalidOperationException("Sections() may only be used when an IDictionary is passed into With()");

            sectionBinderDictionary = transform;

            return this;
        }

        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.SectionsOrderedBy(Func<IEnumerable<P2>, IEnumerable<P2>> orderBy) {
            this.isOrderingItemsOrSections = true;
            if (dict == null) throw new InvalidOperationException("SectionsOrderedBy() may only be used when an IDictionary is passed into With()");


            sectionOrdering = orderBy;

            return this;
        }

        /// <summary>
        /// A single binder is wrapped in a one-element array, so both Items overloads share
        /// itemBinderEnumerable.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.Items(Func<ArgumentPasser<P1, P2>, ItemBinder> transform) {
            if (enumerable == null) throw new InvalidOperationException("This overload of Items() may only be used when an IEnumerable is passed into With()");

            itemBinderEnumerable = args => new ItemBinder[] { transform(args) };
            return this;
        }

        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.Items(Func<ArgumentPasser<P1, P2>, IEnumerable<ItemBinder>> transform) {
            if (enumerable == null) throw new InvalidOperationException("This overload of Items() may only be used when an IEnumerable is passed into With()");

            itemBinderEnumerable = transform;

            return this;
        }

        /// <summary>
        /// The same wrapping as above, for dictionary mode.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.Items(Func<ArgumentPasser<P1>, ItemBinder> transform) {
            if (dict == null) throw new InvalidOperationException("This overload of Items() may only be used when an IDictionary is passed into With()");

            itemBinderDictionary = (item) => new ItemBinder[] { transform(item) };
            return this;
        }

        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.Items(Func<ArgumentPasser<P1>, IEnumerable<ItemBinder>> transform) {
            if (dict == null) throw new InvalidOperationException("This overload of Items() may only be used when an IDictionary is passed into With()");

            itemBinderDictionary = transform;

            return this;
        }

        /// <summary>
        /// This is not tied to one mode. It is used by both TransFormDictionary and
        /// TransformEnumerable.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.ItemsOrderedBy(Func<IEnumerable<P1>, IEnumerable<P1>> orderBy) {
            this.isOrderingItemsOrSections = true;
            itemOrdering = orderBy;
            return this;
        }

        /// <summary>
        /// Filters are keyed by the emitter's hash code, so another filter on an emitter with the
        /// same hash replaces this entry. Each event stores the latest event args with the
        /// predicate and reruns all filters. Until the first event there is no entry, so nothing is
        /// filtered out.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.ItemsFilteredWhen<TEventArgs>(object emitter, Func<P1, TEventArgs, bool> predicate) {
            var hash = emitter.GetHashCode();

            var disposable = emitter.OnEvent<TEventArgs>((sender, e) => {
                filters[hash] = (e, predicate);
                InvokeFilters();
            });
            disposables.Add(() => {
                disposable.Dispose();
                filters[hash] = default;
                filters.Remove(hash);
            });

            return this;
        }

        /// <summary>
        /// The predicate receives the (item, side value) pair. TryInvoke reaches this form after
        /// the item-only call throws.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.ItemsFilteredWhen<TEventArgs>(object emitter, Func<(P1, P2), TEventArgs, bool> predicate) {
            var hash = emitter.GetHashCode();

            var disposable = emitter.OnEvent<TEventArgs>((sender, e) => {
                filters[hash] = (e, predicate);
                InvokeFilters();
            });
            disposables.Add(() => {
                disposable.Dispose();
                filters[hash] = default;
                filters.Remove(hash);
            });

            return this;
        }

        /// <summary>
        /// Returns a helper that lets the event-args selection be chained before the filter is set.
        /// </summary>
        DeclarativeEventArgsSelectorHelper<P1, P2, TEventArgs> IDeclarativeCollectionView<P1, P2>.Observing<TEventArgs>(object emitter) => new DeclarativeEventArgsSelectorHelper<P1, P2, TEventArgs>(this, emitter);

        internal void Observing<TEventArgs>(object emitter, Func<P1, TEventArgs, bool> predicate, Func<P1, TEventArgs, bool> startWith = null) where TEventArgs : EventArgs {
            SetObserver<TEventArgs>(emitter, predicate, startWith);
        }

        internal void Observing<TEventArgs>(object emitter, Func<(P1, P2), TEventArgs, bool> predicate, Func<(P1, P2), TEventArgs, bool> startWith = null) where TEventArgs : EventArgs {
            SetObserver<TEventArgs>(emitter, predicate, startWith);
        }

        /// <summary>
        /// Both predicate forms are stored untyped. TryInvoke later calls them dynamically and
        /// finds the matching shape by trial.
        /// </summary>
        private void SetObserver<TEventArgs>(object emitter, object predicate, object startWith) where TEventArgs : EventArgs {
            var hash = emitter.GetHashCode();

            // The first call uses startWith when one was given and then clears it. Every later
            // event uses predicate.
            Action<object, TEventArgs> handler = (sender, e) => {
                filters[hash] = (e, startWith ?? predicate);
                startWith = null;
                InvokeFilters();
            };
            var disposable = emitter.OnEvent<TEventArgs>(handler);
            disposables.Add(() => {
                disposable.Dispose();
                filters[hash] = default;
                filters.Remove(hash);
            });

            // When startWith is given, the handler runs once now with default event args. Trace:
            // filters[hash] becomes (default, startWith), startWith is cleared and filters run.
            // Later events store (e, predicate).
            if (startWith != null)
                handler(emitter, default);
        }

        /// <summary>
        /// A default item, such as null, selects nothing.
        /// </summary>
        public void Select(P1 item) {
            if (EqualityComparer<P1>.Default.Equals(item, default)) return;
            this.Select(new P1[] { item });
        }

        /// <summary>
        /// Rows are first matched by each item's own hash code, with null mapped to -1. If that
        /// finds nothing, the hash of the item combined with additionalValue is tried instead.
        /// </summary>
        public void Select(P1[] items) {
            if (!items.Any()) return;
            var positions = dataSource.GetPositionForHashes(items.Select(item => item?.GetHashCode() ?? -1));
            if (positions.Any()) {
                base.Select(positions);
                return;
            }
            var positions2 = dataSource.GetPositionForHashes(items.Select(item => HashCode.Combine(item, additionalValue)));
            base.Select(positions2);
        }

        /// <summary>
        /// This uses the same two-step hash lookup as Select.
        /// </summary>
        protected void ClearSelection(P1[] items) {
            if (!items.Any()) return;
            var positions = dataSource.GetPositionForHashes(items.Select(item => item?.GetHashCode() ?? -1));
            if (positions.Any()) {
                base.ClearSelection(positions);
                return;
            }
            var positions2 = dataSource.GetPositionForHashes(items.Select(item => HashCode.Combine(item, additionalValue)));
            base.ClearSelection(positions2);
        }

        /// <summary>
        /// Adapts a parameterless action to the (sender, args) form.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.PullToRefresh(Action pullToRefresh) => ((IDeclarativeCollectionView<P1, P2>) this).PullToRefresh((s, e) => pullToRefresh());

        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.PullToRefresh(Action<object, EventArgs> pullToRefresh) {
            AddPullToRefreshEvent(pullToRefresh);
            return this;
        }

        /// <summary>
        /// Any number of lifecycle binders may be added, and they collect under one type key. The
        /// cast throws InvalidCastException if the binder is not also an
        /// ICollectionViewSupplementaryInterface.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.ItemLifecycle(ICollectionViewItemLifecycleBinder lifecycleBinder) {
            var type = typeof(ICollectionViewItemLifecycleBinder);
            if (supplementaryInterfaces.ContainsKey(type)) {
                supplementaryInterfaces.GetValueOrDefault(type).Add((ICollectionViewSupplementaryInterface) lifecycleBinder);
            } else {
                supplementaryInterfaces.Add(type, new List<ICollectionViewSupplementaryInterface>() {
                    (ICollectionViewSupplementaryInterface) lifecycleBinder
                });
            }

            return this;
        }

        /// <summary>
        /// Only one selection binder is allowed. A second call throws before anything is stored.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.ItemSelection(ICollectionViewItemSelectionBinder selectionBinder) {
            var type = typeof(ICollectionViewItemSelectionBinder);
            if (supplementaryInterfaces.ContainsKey(type)) {
                throw new InvalidOperationException("Only one selectionBinder can be provided");
            }

            supplementaryInterfaces.Add(type, new List<ICollectionViewSupplementaryInterface>() {
                (ICollectionViewSupplementaryInterface) selectionBinder
            });

            return this;
        }

        /// <summary>
        /// Only one scroll delegate is allowed, the same as for the selection binder.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.ScrollDelegate(ICollectionViewScrollDelegate scrollDelegate) {
            var type = typeof(ICollectionViewScrollDelegate);
            if (supplementaryInterfaces.ContainsKey(type)) {
                throw new InvalidOperationException("Only one scrollDelegate can be provided");
            }

            supplementaryInterfaces.Add(type, new List<ICollectionViewSupplementaryInterface>() {
                (ICollectionViewSupplementaryInterface) scrollDelegate
            });

            return this;
        }

        /// <summary>
        /// Replaces any earlier Actioned handler. It throws when the actioned row's Data is not an
        /// (item, side value) pair.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.Actioned(Action<(P1, P2), Position> actioned) {
            actionedFunc = (ic, pos) => {
                if (ic.Data is ValueTuple<P1, P2> tuple) {
                    actioned(tuple, pos);
                } else {
                    throw new TypeLoadException($"The data passed to ItemBinder is not of type ({(typeof(P1)).Name},{(typeof(P2)).Name})");
                }
            };
            return this;
        }

        /// <summary>
        /// The item-only form. The row's Data must be a P1, otherwise TypeLoadException is thrown.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.Actioned(Action<P1, Position> actioned) {
            actionedFunc = (ic, pos) => {
                if (ic.Data is P1 data) {
                    actioned(data, pos);
                } else {
                    throw new TypeLoadException("The data passed to ItemBinder is not of type " + typeof(P1).Name);
                }
            };
            return this;
        }

        /// <summary>
        /// This does nothing until the collection view exists. With replaceOriginal, the list
        /// becomes the new source (null becomes empty) and newP2 is not stored. Pending filter runs
        /// are cancelled, and the filtered result comes back here with replaceOriginal false to be
        /// transformed and shown.
        /// </summary>
        public void UpdateWith(IEnumerable<P1> newData, P2 newP2, bool replaceOriginal = true, bool animated = true) {
            if (collectionView == null) return;
            if (replaceOriginal) {
                this.heldEnumerable = newData ?? Array.Empty<P1>();
                this.enumerableRef.SetTarget(this.heldEnumerable);
                InvokeFilters(true);
                return;
            }

            var dataSource = TransformEnumerable(newData, newP2);
            // An empty result with a fallback binder set switches the adapter to that binder. It
            // stores the empty data source and reloads, rather than running an animated update.
            if (!dataSource.Any() && fallbackBinder != null) {
                this.collectionView.Adapter.SetBinder(fallbackBinder);

                binder.SetData(dataSource);
                this.dataSourceRef.SetTarget(dataSource);

                this.collectionView.ReloadIfUsing(fallbackBinder);
                return;
            }

            // A non-empty result, or one with no fallback binder, goes through the normal
            // collectionView.Update path.
            UpdateWith(dataSource, animated);
        }

        /// <summary>
        /// The dictionary form of the method above. It follows the same null, replace and fallback
        /// rules.
        /// </summary>
        public void UpdateWith(IDictionary<P2, IEnumerable<P1>> newData, bool replaceOriginal = true, bool animated = true) {
            if (collectionView == null) return;
            if (replaceOriginal) {
                this.dictRef.SetTarget(newData ?? new Dictionary<P2, IEnumerable<P1>>());
                InvokeFilters(true);
                return;
            }

            var dataSource = TransFormDictionary(newData);
            if (!dataSource.Any() && fallbackBinder != null) {
                this.collectionView.Adapter.SetBinder(fallbackBinder);

                binder.SetData(dataSource);
                this.dataSourceRef.SetTarget(dataSource);

                this.collectionView.ReloadIfUsing(fallbackBinder);
                return;
            }

            UpdateWith(dataSource, animated);
        }

        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.Layout(ICollectionViewLayout layout) {
            this.layout = layout;
            return this;
        }

        /// <summary>
        /// Queued in finalInitialisations, so the action receives the collection view and not the
        /// null it holds before creation.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.Configure(Action<XCollectionView> action) {
            this.finalInitialisations.Add(() => action(this.collectionView));
            return this;
        }

        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.Animated(bool animated) {
            this.updatesAreAnimated = animated;
            return this;
        }

        /// <summary>
        /// Dictionary mode wins when both sources are present. The stored source is transformed
        /// directly, without running filters.
        /// </summary>
        private void Update() {
            if (dict != null) {
                UpdateWith(dict, false, updatesAreAnimated);
                return;
            }

            UpdateWith(enumerable, additionalValue, false, updatesAreAnimated);
        }

        /// <summary>
        /// The binder data and dataSourceRef are switched in the callback passed to
        /// collectionView.Update, not before the call.
        /// </summary>
        private void UpdateWith(DeclarativeDataSource newDataSource, bool animated) {
            collectionView.Update(newDataSource, () => {
                binder.SetData(newDataSource);
                this.dataSourceRef.SetTarget(newDataSource);
            }, animated);
        }

        /// <summary>
        /// Keys are ordered first. Each key's items are then found again by Equals and ordered.
        /// Example: for {x: [2, 1], y: [3]} with no orderings set, section x gets rows from 2 and
        /// 1, and section y a row from 3.
        /// </summary>
        private DeclarativeDataSource TransFormDictionary(IDictionary<P2, IEnumerable<P1>> newData) {
            var sectionOrder = GetOrderingOrDefault(sectionOrdering);
            var orderItems = GetOrderingOrDefault(itemOrdering);
            var sectionedData = sectionOrder(newData.Select(kv => kv.Key))
                .Select(key => (key, orderItems(newData.FirstOrDefault(kv => kv.Key.Equals(key)).Value)));

            // With no section binder, itemBinderEnumerable (with additionalValue) is preferred
            // when it is set. Otherwise itemBinderDictionary is used.
            if (sectionBinderDictionary == null) {
                Func<P1, IEnumerable<ItemBinder>> rowTrans = s => itemBinderEnumerable == null ?
                    itemBinderDictionary(ItemBinder.With(s)) :
                    itemBinderEnumerable(ItemBinder.With(s, additionalValue));

                return DeclarativeDataSource.Create(sectionedData.ToDictionary(tuple => tuple.Item1, tuple => tuple.Item2.SelectMany(rowTrans)));
            }

            // With a section binder, rows always come from itemBinderDictionary.
            return DeclarativeDataSource.Create(sectionedData.ToDictionary(
                tuple => sectionBinderDictionary(ItemBinder.With(tuple.Item1)),
                tuple => tuple.Item2.SelectMany(item => itemBinderDictionary(ItemBinder.With(item)))
            ));
        }

        private DeclarativeDataSource TransformEnumerable(IEnumerable<P1> newData, P2 p2) {
            // Without a sections transform, the result is a flat list ordered by the item
            // ordering, when one is set.
            if (fullDictionaryTransform == null)
                return DeclarativeDataSource.Create(GetOrderingOrDefault(itemOrdering)(newData).SelectMany(item => itemBinderEnumerable(ItemBinder.With(item, p2))));

            // Sections built by the stored Sections transform, given the current item ordering and
            // row binder.
            return DeclarativeDataSource.Create(fullDictionaryTransform(newData, p2, itemOrdering, itemBinderEnumerable));
        }

        /// <summary>
        /// Where is deferred, so the predicates run when the result is enumerated later, against
        /// the filters held at that moment. executeImmediately cancels pending runs first. That
        /// empties the task list, which makes the new run start with no delay.
        /// </summary>
        private void InvokeFilters(bool executeImmediately = false) {
            if (executeImmediately && filterDebounceTasks.Any()) {
                filterDebounceTasks.ForEach(t => t.Cancel());
                filterDebounceTasks.Clear();
            }

            if (dict != null) {
                var filtered = dict.ToDictionary(
                    kv => kv.Key,
                    kv => kv.Value.Where(MatchesAllFilters)
                );
                ScheduleDebouncedFilterExecution(filtered);
            } else {
                var filtered = enumerable.Where(MatchesAllFilters);
                ScheduleDebouncedFilterExecution(filtered, additionalValue);
            }
        }

        /// <summary>
        /// An item is kept only if every stored filter accepts it. With no filters, All returns
        /// true and every item is kept.
        /// </summary>
        private bool MatchesAllFilters(P1 data) => filters.Values.All(tuple => TryInvoke(data, tuple.Item1, tuple.Item2));
        /// <summary>
        /// lastKnownValue is the latest event args for that emitter, or default for a startWith
        /// run. If the item-only call throws, the call is retried with the (item, additionalValue)
        /// pair.
        /// </summary>
        private bool TryInvoke(P1 element, dynamic lastKnownValue, dynamic func) {
            try {
                return func.Invoke(element, lastKnownValue);
            } catch {
                return func.Invoke(new ValueTuple<P1, P2>(element, additionalValue), lastKnownValue);
            }
        }

        /// <summary>
        /// The first run starts at once. A run scheduled while a task is still listed waits
        /// filterDebounceMs and cancels the earlier token. Example with filterDebounceMs 300: event
        /// one runs after 0 ms, and event two, 10 ms later, waits 300 ms.
        /// </summary>
        private void ScheduleDebouncedFilterExecution(Dictionary<P2, IEnumerable<P1>> data) {
            var debounce = filterDebounceTasks.Any() ? this.filterDebounceMs : 0;

            filterDebounceTasks.ForEach(t => t.Cancel());
            filterDebounceTasks.Clear();

            var task = new System.Threading.CancellationTokenSource();
            filterDebounceTasks.Add(task);

            Async.DoInBackground(async () => {
                await Task.Delay(debounce);
                try {
                    // A cancelled token makes Task.Run throw before the update is queued. The
                    // catch then drops this run.
                    await Task.Run(() => Async.DoOnMain(() => UpdateWith(data, false, true)), task.Token);
                } catch { return; } finally {
                    // The task stays listed for the rest of the window, filterDebounceMs minus the
                    // delay already waited. Example: 300 minus 0 keeps it 300 ms, and 300 minus
                    // 300 removes it at once.
                    Async.DoInBackground(async () => {
                        await Task.Delay(this.filterDebounceMs - debounce);
                        filterDebounceTasks.Remove(task);
                    });
                }
            });
        }

        /// <summary>
        /// The list-mode form of the schedule above. It applies the same delay, cancellation and
        /// window rules.
        /// </summary>
        private void ScheduleDebouncedFilterExecution(IEnumerable<P1> data, P2 p2) {
            var debounce = filterDebounceTasks.Any() ? this.filterDebounceMs : 0;

            filterDebounceTasks.ForEach(t => t.Cancel());
            filterDebounceTasks.Clear();

            var task = new System.Threading.CancellationTokenSource();
            filterDebounceTasks.Add(task);

            Async.DoInBackground(async () => {
                await Task.Delay(debounce);
                try {
                    await Task.Run(() => Async.DoOnMain(() => UpdateWith(data, p2, false, updatesAreAnimated)), task.Token);
                } catch { return; } finally {
                    Async.DoInBackground(async () => {
                        await Task.Delay(this.filterDebounceMs - debounce);
                        filterDebounceTasks.Remove(task);
                    });
                }
            });
        }

        /// <summary>
        /// The fallback binder is held only weakly, so the caller must keep it alive.
        /// </summary>
        IDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.Fallback(ICollectionViewBinder binder) {
            this.fallbackBinderRef.SetTarget(binder);
            return this;
        }

        /// <summary>
        /// The first data source is built from the unfiltered source before the native view is
        /// created. Adding to disposedBy ties this view's disposal to that list.
        /// </summary>
        XDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.Create(XViewController viewController, IList<IDisposable> disposedBy) {
            dataSourceRef.SetTarget(dict != null ? TransFormDictionary(dict) : TransformEnumerable(enumerable, additionalValue));

            this.CreateCollectionView(viewController);

            disposedBy?.Add(this);
            return this;
        }

        /// <summary>
        /// The same as the controller form, but the collection view is created from a view.
        /// </summary>
        XDeclarativeCollectionView<P1, P2> IDeclarativeCollectionView<P1, P2>.Create(View view, IList<IDisposable> disposedBy) {
            dataSourceRef.SetTarget(dict != null ? TransFormDictionary(dict) : TransformEnumerable(enumerable, additionalValue));

            this.CreateCollectionView(view);

            disposedBy?.Add(this);
            return this;
        }
    }
}
