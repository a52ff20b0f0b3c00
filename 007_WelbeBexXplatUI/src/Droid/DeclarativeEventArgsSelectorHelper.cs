/*
 * Forms the second step of a fluent Observing call: the caller picks a property out of each
 * event's args. The helper turns a predicate over that property into an args-based filter and
 * registers it on the collection view for the given emitter. An optional starting value yields a
 * second predicate that ignores the args. Each method returns the same collection view so chaining
 * continues.
 */
using System;

namespace WelbeBex.Xplat.UI.Droid
{
	public class DeclarativeEventArgsSelectorHelper<P1, TEventArgs> where TEventArgs : EventArgs
	{
		private readonly XDeclarativeCollectionView<P1> collectionView;
		private readonly object emitter;

		internal DeclarativeEventArgsSelectorHelper(XDeclarativeCollectionView<P1> xdcv, object emitter)
		{
			this.emitter = emitter;
			this.collectionView = xdcv;
		}

		public IDeclarativeCollectionView<P1> ItemsFilteredWhen<TEventProperty>(Func<TEventArgs, TEventProperty> selector, Func<P1, TEventProperty, bool> predicate, TEventProperty startWith = default)
		{
			Func<P1, TEventArgs, bool> realPredicate =
				(p1, args) => predicate(p1, selector(args));

			// No start predicate is made when startWith is null or equal to default. With an int
			// property, startWith 0 gives null, while 3 gives a predicate evaluating predicate(p1,
			// 3). A real starting value equal to default therefore cannot be expressed.
			Func<P1, TEventArgs, bool> startPredicate =
				startWith?.Equals(default(TEventProperty)) ?? true
				? null
				: (p1, args) => predicate(p1, startWith);

			this.collectionView.Observing(
				emitter, 
				realPredicate, 
				startPredicate
			);

			return this.collectionView;
		}
	}

	public class DeclarativeEventArgsSelectorHelper<P1, P2, TEventArgs> 
		where P2 : class
		where TEventArgs : EventArgs
	{
		private readonly XDeclarativeCollectionView<P1, P2> collectionView;
		private readonly object emitter;

		internal DeclarativeEventArgsSelectorHelper(XDeclarativeCollectionView<P1, P2> xdcv, object emitter)
		{
			this.emitter = emitter;
			this.collectionView = xdcv;
		}

		public IDeclarativeCollectionView<P1, P2> RowsFilteredWhen<TEventProperty>(Func<TEventArgs, TEventProperty> selector, Func<P1, TEventProperty, bool> predicate, TEventProperty startWith = default)
		{
			Func<P1, TEventArgs, bool> realPredicate =
				(p1, args) => predicate(p1, selector(args));

			Func<P1, TEventArgs, bool> startPredicate =
				startWith?.Equals(default(TEventProperty)) ?? true
					? null
					: (p1, args) => predicate(p1, startWith);

			this.collectionView.Observing(
				emitter,
				realPredicate,
				startPredicate
			);

			return this.collectionView;
		}
		
		/// <summary>
		/// Works like the overload above but filters on the (P1, P2) pair; the lambda parameter
		/// named p1 in the start predicate holds that tuple.
		/// </summary>
		public IDeclarativeCollectionView<P1, P2> RowsFilteredWhen<TEventProperty>(Func<TEventArgs, TEventProperty> selector, Func<(P1, P2), TEventProperty, bool> predicate, TEventProperty startWith = default)
		{
			Func<(P1, P2), TEventArgs, bool> realPredicate =
				(tuple, args) => predicate(tuple, selector(args));

			Func<(P1, P2), TEventArgs, bool> startPredicate =
				startWith?.Equals(default(TEventProperty)) ?? true
					? null
					: (p1, args) => predicate(p1, startWith);

			this.collectionView.Observing(
				emitter,
				realPredicate,
				startPredicate
			);

			return this.collectionView;
		}
	}
}
