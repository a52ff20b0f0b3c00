/*
 * Items expose a Range<T> through IRangeProvider. The tree stores them and answers queries by a
 * single key or by a Range, with Add, Remove, Clear and an explicit Rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace WelbeBex.Xplat
{
	public interface IRangeProvider<T> where T : IComparable<T>
	{
		Range<T> Range { get; }
	}

	internal interface IRangeTree<TKey, T> where TKey : IComparable<TKey>
												where T : IRangeProvider<TKey>
	{
		IEnumerable<T> Items { get; }
		int Count { get; }

		List<T> Query(TKey value);
		List<T> Query(Range<TKey> range);

		void Rebuild();

		void Add(T item);
		void Add(IEnumerable<T> items);

		void Remove(T item);
		void Remove(IEnumerable<T> items);

		void Clear();
	}
}
