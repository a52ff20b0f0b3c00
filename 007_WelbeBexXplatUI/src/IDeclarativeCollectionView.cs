/*
 * Fluent builders for declarative collection views, in a single-parameter form over items of P1
 * and a two-parameter form that adds a section object P2. Configuration methods return the builder
 * so calls chain. Create ends the chain and returns the concrete XDeclarativeCollectionView,
 * attached either to an Android View or to an XViewController, with an IList<IDisposable> supplied
 * by the caller. UpdateWith pushes new data afterward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelbeBex.Xplat.UI.Droid;

namespace WelbeBex.Xplat.UI
{
	public interface IDeclarativeCollectionView<P1>
	{
		/// <summary>
		/// Groups items into sections keyed by T, optionally reorders the keys, and optionally
		/// binds each key to a header ItemBinder; T must be IComparable&lt;T&gt;.
		/// </summary>
		IDeclarativeCollectionView<P1> Sections<T>(
			Func<IEnumerable<P1>, IEnumerable<IGrouping<T, P1>>> groupBy,
			Func<IEnumerable<T>, IEnumerable<T>> orderBy = null,
			Func<ArgumentPasser<T>, ItemBinder> bind = null
		) where T : IComparable<T>;
		
		/// <summary>
		/// This section form works on sections as sequences of P1 shaped by batchSize. It offers
		/// optional reordering of those sequences and a binder for each one.
		/// </summary>
		IDeclarativeCollectionView<P1> Sections(
			Int32 batchSize,	
			Func<IEnumerable<IEnumerable<P1>>, IEnumerable<IEnumerable<P1>>> orderBy = null,
			Func<ArgumentPasser<IEnumerable<P1>>, ItemBinder> bind = null
		);

		IDeclarativeCollectionView<P1> Items(Func<ArgumentPasser<P1>, ItemBinder> bind);
		/// <summary>
		/// A bind function may return one ItemBinder or a sequence of them for each P1.
		/// </summary>
		IDeclarativeCollectionView<P1> Items(Func<ArgumentPasser<P1>, IEnumerable<ItemBinder>> bind);
		IDeclarativeCollectionView<P1> ItemsOrderedBy(Func<IEnumerable<P1>, IEnumerable<P1>> orderBy);
		/// <summary>
		/// Filters by a predicate over each item and the emitter's event args. Observing instead
		/// returns a helper that builds the same kind of filter from a selected property of the
		/// args.
		/// </summary>
		IDeclarativeCollectionView<P1> ItemsFilteredWhen<TEventArgs>(object emitter, Func<P1, TEventArgs, bool> predicate) where TEventArgs : EventArgs;
		DeclarativeEventArgsSelectorHelper<P1, TEventArgs> Observing<TEventArgs>(object emitter) where TEventArgs : EventArgs;
		void UpdateWith(IEnumerable<P1> newData, bool replaceOriginal = true, bool animated = true);
		IDeclarativeCollectionView<P1> PullToRefresh(Action pullToRefresh);
		IDeclarativeCollectionView<P1> PullToRefresh(Action<Object, EventArgs> pullToRefresh);
		IDeclarativeCollectionView<P1> ItemLifecycle(ICollectionViewItemLifecycleBinder lifecycleBinder);
		IDeclarativeCollectionView<P1> ItemSelection(ICollectionViewItemSelectionBinder selectionBinder);
		IDeclarativeCollectionView<P1> ScrollDelegate(ICollectionViewScrollDelegate scrollDelegate);
		IDeclarativeCollectionView<P1> Actioned(Action<P1, Position> actioned);
		IDeclarativeCollectionView<P1> Layout(ICollectionViewLayout layout);
		IDeclarativeCollectionView<P1> Configure(Action<XCollectionView> action);
		IDeclarativeCollectionView<P1> Animated(Boolean animated);
		IDeclarativeCollectionView<P1> Fallback(ICollectionViewBinder binder);
		XDeclarativeCollectionView<P1> Create(Android.Views.View view, IList<IDisposable> disposedBy);
		XDeclarativeCollectionView<P1> Create(XViewController viewController, IList<IDisposable> disposedBy);
	}

	/// <summary>
	/// P2 is constrained to a class and serves as the dictionary key in UpdateWith. It holds the
	/// section object that groupBy, Sections(bind) and SectionsOrderedBy work with.
	/// </summary>
	public interface IDeclarativeCollectionView<P1, P2> where P2 : class
	{	
		IDeclarativeCollectionView<P1, P2> Sections<T>(
			Func<IEnumerable<P1>, P2, IEnumerable<IGrouping<T, P1>>> groupBy,
			Func<IEnumerable<T>, IEnumerable<T>> orderBy = null,
			Func<ArgumentPasser<T>, ItemBinder> bind = null
		) where T : IComparable<T>;
		
		IDeclarativeCollectionView<P1, P2> Sections(
			Int32 batchSize,	
			Func<IEnumerable<IEnumerable<P1>>, IEnumerable<IEnumerable<P1>>> orderBy = null,
			Func<ArgumentPasser<IEnumerable<P1>>, ItemBinder> bind = null
		);

		IDeclarativeCollectionView<P1, P2> Sections(Func<ArgumentPasser<P2>, ItemBinder> bind);
		IDeclarativeCollectionView<P1, P2> SectionsOrderedBy(Func<IEnumerable<P2>, IEnumerable<P2>> orderBy);
		/// <summary>
		/// Item binders, filters and actioned callbacks may take the item alone or paired with its
		/// section object.
		/// </summary>
		IDeclarativeCollectionView<P1, P2> Items(Func<ArgumentPasser<P1, P2>, ItemBinder> bind);
		IDeclarativeCollectionView<P1, P2> Items(Func<ArgumentPasser<P1, P2>, IEnumerable<ItemBinder>> bind);
		IDeclarativeCollectionView<P1, P2> Items(Func<ArgumentPasser<P1>, ItemBinder> bind);
		IDeclarativeCollectionView<P1, P2> Items(Func<ArgumentPasser<P1>, IEnumerable<ItemBinder>> bind);
		IDeclarativeCollectionView<P1, P2> ItemsOrderedBy(Func<IEnumerable<P1>, IEnumerable<P1>> orderBy);
		IDeclarativeCollectionView<P1, P2> ItemsFilteredWhen<TEventArgs>(object emitter, Func<P1, TEventArgs, bool> predicate) where TEventArgs : EventArgs;
		IDeclarativeCollectionView<P1, P2> ItemsFilteredWhen<TEventArgs>(object emitter, Func<(P1, P2), TEventArgs, bool> predicate) where TEventArgs : EventArgs;
		DeclarativeEventArgsSelectorHelper<P1, P2, TEventArgs> Observing<TEventArgs>(object emitter) where TEventArgs : EventArgs;
		IDeclarativeCollectionView<P1, P2> PullToRefresh(Action pullToRefresh);
		IDeclarativeCollectionView<P1, P2> PullToRefresh(Action<Object, EventArgs> pullToRefresh);
		IDeclarativeCollectionView<P1, P2> ItemLifecycle(ICollectionViewItemLifecycleBinder lifecycleBinder);
		IDeclarativeCollectionView<P1, P2> ItemSelection(ICollectionViewItemSelectionBinder selectionBinder);
		IDeclarativeCollectionView<P1, P2> ScrollDelegate(ICollectionViewScrollDelegate scrollDelegate);
		IDeclarativeCollectionView<P1, P2> Actioned(Action<(P1, P2), Position> actioned);
		IDeclarativeCollectionView<P1, P2> Actioned(Action<P1, Position> actioned);

		void UpdateWith(IEnumerable<P1> newData, P2 newP2, bool replaceOriginal = true, bool animated = true);
		/// <summary>
		/// Replaces data across sections at once, with each P2 key mapping to its items; the
		/// overload above sets items for a single P2.
		/// </summary>
		void UpdateWith(IDictionary<P2, IEnumerable<P1>> newData, bool replaceOriginal = true, bool animated = true);
		IDeclarativeCollectionView<P1, P2> Layout(ICollectionViewLayout layout);
		
		IDeclarativeCollectionView<P1, P2> Configure(Action<XCollectionView> action);
		IDeclarativeCollectionView<P1, P2> Animated(Boolean animated);
		IDeclarativeCollectionView<P1, P2> Fallback(ICollectionViewBinder binder);
		XDeclarativeCollectionView<P1, P2> Create(Android.Views.View view, IList<IDisposable> disposedBy);
		XDeclarativeCollectionView<P1, P2> Create(XViewController viewController, IList<IDisposable> disposedBy);
	}
}
