/*
 * Hosts an Android collection view that is built from a declarative data source and hands reloads,
 * selection, layout and animation settings through to it. The data source, item action,
 * supplementary interfaces, layout and any queued initialisations must be in place before
 * CreateCollectionView is called. That call builds the binder and adapter, runs the queued actions
 * once, and adds the collection view as a full-size child. Event and collection subscriptions are
 * recorded as undo actions in disposables, and Dispose runs them. CollectionObserver ties an
 * IObservable subscription to that same cleanup.
 */
using System;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

using WelbeBex.Xplat.UI;

namespace WelbeBex.Xplat.UI.Droid
{
    public abstract class XDeclarativeCollectionView : XContainerView
    {
        /// <summary>
        /// Null until CreateCollectionView runs and again after Dispose, so most forwarding methods
        /// below need the view to be built first; only RefreshCompleted and ReloadIfUsing tolerate
        /// a missing view.
        /// </summary>
        protected XCollectionView collectionView;
        protected bool updatesAreAnimated = true;

        protected int filterDebounceMs = 150;
        protected readonly List<CancellationTokenSource> filterDebounceTasks = new List<CancellationTokenSource>();
        /// <summary>
        /// Keyed by an integer, each entry holds a pair of objects; Dispose empties it.
        /// </summary>
        protected readonly Dictionary<int, (object, object)> filters = new Dictionary<int, (object, object)>();
        /// <summary>
        /// Held weakly, so this view does not keep the data source alive; the dataSource property
        /// reads through this reference.
        /// </summary>
        internal readonly WeakReference<DeclarativeDataSource> dataSourceRef = new WeakReference<DeclarativeDataSource>(null);
        internal DeclarativeDataSource dataSource => dataSourceRef.Get();
        internal readonly WeakReference<ICollectionViewBinder> fallbackBinderRef = new WeakReference<ICollectionViewBinder>(null);
        protected ICollectionViewBinder fallbackBinder => fallbackBinderRef.Get();
        internal DeclarativeBinder binder;
        /// <summary>
        /// When true, the public position-based Select and ClearSelection overloads throw, and
        /// callers must use the protected hash-based overloads, which look positions up in the data
        /// source.
        /// </summary>
        protected bool isOrderingItemsOrSections;
        protected readonly Dictionary<Type, List<ICollectionViewSupplementaryInterface>> supplementaryInterfaces = new Dictionary<Type, List<ICollectionViewSupplementaryInterface>>();
        protected Action<ItemBinder, Position> actionedFunc;
        protected ICollectionViewLayout layout;

        /// <summary>
        /// Actions that need the collection view but are registered before it exists;
        /// CreateCollectionView runs them once and then empties the list.
        /// </summary>
        protected readonly List<Action> finalInitialisations = new List<Action>();
        /// <summary>
        /// Undo actions for every subscription made through this class, run and cleared in Dispose.
        /// </summary>
        protected readonly List<Action> disposables = new List<Action>();

        public IEnumerable<Position> Positions => collectionView.Positions;
        /// <summary>
        /// True from CreateCollectionView until Dispose sets the view back to null.
        /// </summary>
        protected bool Ready => collectionView != null;

        public XDeclarativeCollectionView() : base(Android.App.Application.Context) { }

        public void RefreshCompleted()
        {
            collectionView?.RefreshCompleted();
        }

        public void Reload()
        {
            collectionView.Reload();
        }

        public void ReloadItem(Position position)
        {
            collectionView.ReloadItemAtPosition(position, true, updatesAreAnimated);
        }   
        
        public void ReloadItems(IEnumerable<Position> positions)
        {
            collectionView.ReloadItemsAtPositions(positions, true, updatesAreAnimated);
        }

        public void ReloadSection(int section)
        {
            collectionView.ReloadSection(section, updatesAreAnimated);
        }

        public void ReloadSections(IEnumerable<int> sections)
        {
            collectionView.ReloadSections(sections, updatesAreAnimated);
        }

        public void ReloadIfUsing(ICollectionViewBinder binder)
        {
            collectionView?.ReloadIfUsing(binder);
        }

        public void Select(Position position)
        {
            if (isOrderingItemsOrSections)
            {
                throw new Exception("Selections may not be made based on position when Item or Section ordering has been provided"); 
            }

            collectionView.Select(position);
        }

        public void Select(Position[] positions)
        {
            if (isOrderingItemsOrSections)
            {
                throw new Exception("Selections may not be made based on position when Item or Section ordering has been provided");
            }

            collectionView.Select(positions);
        }

        public void ClearSelection(Position[] positions)
        {
            if (isOrderingItemsOrSections)
            {
                throw new Exception("Selections may not be cleared based on position when Item or Section ordering has been provided");
            }

            collectionView.ClearSelection(positions);
        }

        /// <summary>
        /// Clearing every selection does not depend on positions, so unlike the overloads above it
        /// is allowed while ordering is active.
        /// </summary>
        public void ClearSelection()
        {
            collectionView.ClearSelection();
        }

        protected void Select(int hash)
        {
            // A hash is resolved to its current position, and the IsValid check stops a selection
            // being made when that hash resolves to no valid position.
            Position position = dataSource.GetPositionForHashes(new int[] { hash }).FirstOrDefault();
            if (position.IsValid)
            {
                collectionView.Select(position);
            }
        }

        protected void Select(int[] hashes)
        {
            Position[] positions = dataSource.GetPositionForHashes(hashes);
            collectionView.Select(positions);
        }

        protected void ClearSelection(int[] hashes)
        {
            Position[] positions = dataSource.GetPositionForHashes(hashes);
            collectionView.ClearSelection(positions);
        }


        public void Layout(ICollectionViewLayout layout)
        {
            // Passing null restores the layout stored on this view rather than leaving the
            // collection view without one.
            collectionView.Layout = layout ?? this.layout;
        }

        public void Fallback(ICollectionViewBinder binder)
        {
            collectionView.Adapter.SetFallbackBinder(binder);
        }

        public void Animated(bool animated)
        {
            updatesAreAnimated = animated;
        }

        protected void CreateCollectionView(XViewController viewController)
        {
            // Both the binder and the adapter are built from the data source, so creation stops
            // here if none was supplied.
            if (dataSource == null)
            {
                throw new ArgumentNullException("No .Row()/.Section() transform to IEnumerable<ItemBinder>/IDictionary<int/ItemBinder, ItemBinder> has been provided");
            }

            // The binder is created before the view because the adapter created in the callback
            // wraps it.
            this.binder = new DeclarativeBinder(dataSource, this.actionedFunc, supplementaryInterfaces);
            this.collectionView = this.CreateView<XCollectionView>(viewController, (cv) =>
            {
                cv.Adapter = new XCollectionViewAdapter(this.binder, this.fallbackBinder);
                // With no layout configured, a vertical table layout built from the activity is
                // used.
                cv.Layout = layout ?? new VerticalTableLayout(viewController.Activity);
            });

            // These actions run only after collectionView is assigned, since they subscribe to its
            // events.
            finalInitialisations.ForEach((Action action) => action());
            finalInitialisations.Clear();
            AddChildView();
        }

        /// <summary>
        /// Same steps as the controller-based overload, except that the view's context builds the
        /// default layout.
        /// </summary>
        protected void CreateCollectionView(Android.Views.View view)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException("No .Row()/.Section() transform to IEnumerable<ItemBinder>/IDictionary<int/ItemBinder, ItemBinder> has been provided");
            }

            this.binder = new DeclarativeBinder(dataSource, this.actionedFunc, supplementaryInterfaces);
            this.collectionView = this.CreateView<XCollectionView>(view, (cv) =>
            {
                cv.Adapter = new XCollectionViewAdapter(this.binder, this.fallbackBinder);
                cv.Layout = layout ?? new VerticalTableLayout(view.Context);
            });
            finalInitialisations.ForEach((Action action) => action());
            finalInitialisations.Clear();
            AddChildView();
        }

        protected void AddPullToRefreshEvent(Action<object, EventArgs> pullToRefresh)
        {
            // One local function serves both the subscription and its removal, so the later -=
            // matches the handler added earlier.
            void Handler(object sender, EventArgs e) => pullToRefresh(sender, e);


            // The subscription is deferred because collectionView may still be null when this is
            // called.
            finalInitialisations.Add(() =>
            {
                this.collectionView.PulledToRefresh += Handler;
            });

            disposables.Add(() => this.collectionView.PulledToRefresh -= Handler);
        }

        protected T[] Observe<T>(ObservableCollection<T> collection, Action<IEnumerable<T>> onChange)
        {
            // Each change passes onChange a fresh array snapshot of the whole collection, not the
            // individual change arguments.
            void Handler(object sender, NotifyCollectionChangedEventArgs args) => onChange(collection.ToArray());
            if (collection == null) throw new ArgumentNullException($"collection cannot be null when calling .Observing()");
            collection.CollectionChanged += Handler;
            // The removal is queued so Dispose detaches the handler and the collection no longer
            // calls into this view.
            disposables.Add(() => collection.CollectionChanged -= Handler);
            // The current contents are returned so the caller can build its first state without
            // waiting for a change event.
            return collection.ToArray();
        }

        protected IObserver<IEnumerable<T>> Observe<T>(IObservable<IEnumerable<T>> iobservable, Action<IEnumerable<T>> onChange)
        {
           var observer = new CollectionObserver<T>(iobservable, onChange);
           // Calling OnCompleted at dispose time ends the subscription the observer opened in its
           // constructor.
           disposables.Add(() => observer.OnCompleted());
           return observer;
        }

        protected Func<IEnumerable<T>, IEnumerable<T>> GetOrderingOrDefault<T>(Func<IEnumerable<T>, IEnumerable<T>> ordering){
            if (ordering != null)
            {
                return ordering;
            }
            else{
                // Without an ordering the identity function is returned, so items keep the order
                // of the source.
                return t => t;
            }
        }

        /// <summary>
        /// The result is a right-side binder when a transform is given, and otherwise a left-side
        /// section number; for example, a null transform with section 2 yields a function that
        /// returns an Either holding 2 for any argument.
        /// </summary>
        protected Func<ArgumentPasser<T>, Either<int?, ItemBinder>> GetSectionBindOrDefault<T>(Func<ArgumentPasser<T>, ItemBinder> transform, int section)
        {
            if (transform != null)
            {
                return (args) => new Either<int?, ItemBinder>(transform(args));
            } else {
                return (args) => new Either<int?, ItemBinder>(section);
            }
        }

        private void AddChildView()
        {
            // A newly generated id keeps this child's id distinct from others in the hierarchy.
            collectionView.Id = Android.Views.View.GenerateViewId();
            AddView(this.collectionView, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.supplementaryInterfaces.Clear();
                    // Undo actions run before collectionView is disposed and set to null, because
                    // they unsubscribe from its events.
                    this.disposables.ForEach(d => d());
                    this.disposables.Clear();
                    this.filters.Clear();
                    this.finalInitialisations.Clear();
                    this.dataSource.Clear();
                    this.actionedFunc = null;
                    this.binder.Dispose();
                    this.binder = null;
                    // The adapter's positions are emptied before the view itself is disposed.
                    this.collectionView.Adapter.Positions = new Position[0];
                    this.collectionView.Dispose();
                    this.collectionView = null;
                }
                Logger.Verbose($"Disposed of {nameof(XDeclarativeCollectionView)}");
            }
            catch (Exception e)
            {
                // Any failure in the cleanup above is logged instead of thrown, so base.Dispose
                // below still runs.
                Logger.Warning($"{nameof(XDeclarativeCollectionView)}.Dispose() fatal error: {e.Message}");
            }
            // Call base Dispose(Boolean) to dispose of any managed resources managed by that class.
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Subscribes as soon as it is built, and unsubscribes itself when the source completes or
    /// fails; it is also entered in disposables, so the owning view ends the subscription when
    /// it is disposed.
    /// </summary>
    internal class CollectionObserver<T> : IObserver<IEnumerable<T>>
    {
        /// <summary>
        /// The subscription handle returned by Subscribe, which OnCompleted and OnError both
        /// dispose.
        /// </summary>
        private readonly IDisposable unsubscriber;
        private readonly Action<IEnumerable<T>> updater;

        public CollectionObserver(IObservable<IEnumerable<T>> observable, Action<IEnumerable<T>> updater)
        {
            this.updater = updater;
            // Subscribing in the constructor means values may reach the updater before the
            // constructor returns, so updater is assigned first.
            unsubscriber = observable.Subscribe(this);
        }

        public void OnCompleted()
        {
            Unsubscribe();
        }

        public void OnError(Exception error)
        {
            Unsubscribe();
        }

        public void OnNext(IEnumerable<T> value)
        {
            // A null updater is allowed and simply ignores each value.
            updater?.Invoke(value);
        }

        private void Unsubscribe()
        {
            unsubscriber.Dispose();
        }
    }
}
