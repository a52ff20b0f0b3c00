/*
 * Defines the platform-facing contract of a collection view on Android: its adapter and layout,
 * appearance flags, pull-to-refresh, scrolling, reloading, selection and data updates. Reload
 * calls range from everything down to single sections or positions, and ReloadIfUsing takes the
 * binder to compare against. The Update overloads accept data in many container shapes.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.SwipeRefreshLayout.Widget;

namespace WelbeBex.Xplat.UI
{
	public interface ICollectionView : IContainerView
	{
		WelbeBex.Xplat.UI.Droid.XCollectionViewAdapter Adapter { get; set; }
		ICollectionViewLayout Layout { get; set; }

		Colour? TintColour { get; set; }
		/// <summary>
		/// The false argument makes any use of WrapContent a compiler warning rather than an error.
		/// </summary>
		[Obsolete("This property has been renamed to `WrapVerticalContent`.", false)]
		bool WrapContent { get; set; }
		bool WrapVerticalContent { get; set; }
		bool IsPerformingNormalReload { get; set; }
		bool IsPerformingBatchUpdates { get; set; }

		event EventHandler PulledToRefresh;

		void RefreshCompleted();
		void ScrollToTop(bool animated);
		void ScrollToBottom(bool animated);
		void ScrollToPosition(Position position, bool animated);
		void Reload();
		void ReloadIfUsing(ICollectionViewBinder binder);
		void ReloadItemAtPosition(Position position, bool invalidate, bool animated);
		void ReloadItemsAtPositions(IEnumerable<Position> positions, bool invalidate, bool animated);

		void ReloadSection(int section, bool animated);
		void ReloadSections(IEnumerable<int> sections, bool animated);

		void Select(Position position);
		void Select(Position[] positions);

		void ClearSelection(Position[] positions);
		void ClearSelection();

		/// <summary>
		/// Every item type must be IEquatable&lt;T&gt;, so implementations can compare entries of
		/// old and new data. This flat overload has no default for animated, unlike the
		/// nested-sequence one below.
		/// </summary>
		void Update<T>(IEnumerable<T> data, Action completionHandler, bool animated) where T : IEquatable<T>;
		void Update<T>(IEnumerable<IEnumerable<T>> data, Action completionHandler, bool animated = true) where T : IEquatable<T>;

		/// <summary>
		/// Keys may map to delegates instead of item collections; TDelegate is constrained to
		/// MulticastDelegate and keys to IEquatable&lt;TKey&gt;.
		/// </summary>
		void Update<TKey, TDelegate>(IDictionary<TKey, TDelegate> data, Action completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TDelegate : MulticastDelegate;

		/// <summary>
		/// There is one overload per concrete collection type, each requiring IEquatable keys and
		/// values. IDictionary is invariant in its value type, so a dictionary of
		/// List&lt;TValue&gt; would not match the IEnumerable&lt;TValue&gt; overload.
		/// </summary>
		void Update<TKey, TValue>(IDictionary<TKey, List<TValue>> data, Action completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue>;
		void Update<TKey, TValue>(IDictionary<TKey, TValue[]> data, Action completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue>;
		void Update<TKey, TValue>(IDictionary<TKey, HashSet<TValue>> data, Action completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue>;
		void Update<TKey, TValue>(IDictionary<TKey, LinkedList<TValue>> data, Action completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue>;
		void Update<TKey, TValue>(IDictionary<TKey, Queue<TValue>> data, Action completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue>;
		void Update<TKey, TValue>(IDictionary<TKey, SortedSet<TValue>> data, Action completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue>;
		void Update<TKey, TValue>(IDictionary<TKey, Stack<TValue>> data, Action completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue>;
		void Update<TKey, TValue>(IDictionary<TKey, IEnumerable<TValue>> data, Action completionHandler, bool animated = true) where TKey : IEquatable<TKey> where TValue : IEquatable<TValue>;
	}
}
