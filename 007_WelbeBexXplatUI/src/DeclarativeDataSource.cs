/*
 * Holds item binders grouped into ordered sections, each keyed by either a section index or a
 * header binder, and answers lookups by section index, by key or by data hash. The Create
 * overloads build it from a flat list (one section keyed 0), from any dictionary (its keys
 * replaced by running indices), or from dictionaries keyed by Either or by header binders. Whether
 * sections show headers is decided by the first key alone.
 */
using System.Collections;

namespace WelbeBex.Xplat.UI;

internal class DeclarativeDataSource : OrderedDictionary<Either<int?, ItemBinder>, IEnumerable<ItemBinder>>
{
	public bool DisplaySections => Keys.FirstOrDefault()?.IsRight() ?? false;

	public bool Any()
	{
		// Only the first section is checked, so a source whose first section is empty reports
		// false even if later sections hold items.
		if (Keys.Any() && Values.FirstOrDefault() is { } values)
		{
			return values.Any();
		}

		return false;
	}

	/// <summary>
	/// Returns the positions of all items whose data-only hash code is
	/// contained in the provided hashes.
	/// </summary>
	public Position[] GetPositionForHashes(IEnumerable<int> hashes)
	{
		var _set = new HashSet<int>(hashes);
		var position = new Position(0, 0, false);
		var foundPositions = new List<Position>();

		// Sections are walked in insertion order: Section counts keys and Row restarts at 0 in
		// each, so a match at the third item of the second section yields Section 1, Row 2.
		foreach (var (key, estimatedItems) in this)
		{
			position.Row = 0;
			foreach (var estimate in estimatedItems)
			{
				if (_set.Contains(estimate.DataOnlyHash))
				{
					foundPositions.Add(position);
				}

				position.Row++;
			}

			position.Section++;
		}

		return foundPositions.ToArray();
	}

	internal static DeclarativeDataSource Create(IEnumerable<ItemBinder> binders)
	{
		var ddc = new DeclarativeDataSource
		{
			{ new Either<int?, ItemBinder>(0), binders.ToArray() }
		};

		return ddc;
	}
	
	/// <summary>
	/// The dictionary's keys are dropped and each section gets its enumeration index, so section
	/// order follows the dictionary's enumeration order.
	/// </summary>
	internal static DeclarativeDataSource Create<T>(IDictionary<T, IEnumerable<ItemBinder>> dict)
	{
		var ddc = new DeclarativeDataSource();
		var i = 0;
		foreach (var kv in dict)
		{
			ddc.Add(new Either<int?, ItemBinder>(i), kv.Value.ToArray());
			i++;
		}

		return ddc;
	}

	internal static DeclarativeDataSource Create(IDictionary<Either<int?, ItemBinder>, IEnumerable<ItemBinder>> dict)
	{
		var ddc = new DeclarativeDataSource();
		foreach (var kv in dict)
		{
			// Values are stored as given rather than copied to arrays as the other overloads do.
			ddc.Add(kv.Key, kv.Value);
		}

		return ddc;
	}

	internal static DeclarativeDataSource Create(IDictionary<ItemBinder, IEnumerable<ItemBinder>> dict)
	{
		var ddc = new DeclarativeDataSource();
		foreach (var kv in dict)
		{
			ddc.Add(new Either<int?, ItemBinder>(kv.Key), kv.Value.ToArray());
		}

		return ddc;
	}

	public IEnumerable<ItemBinder> GetValueOrDefault(Either<int?, ItemBinder> key)
	{
		if (key != null && TryGetValue(key, out var v))
		{
			return v;
		}

		return new ItemBinder[] { };
	}

	public IEnumerable<ItemBinder> GetValueOrDefault(int section)
	{
		// An out-of-range section makes ElementAtOrDefault return null, which falls through to the
		// empty array.
		if (Keys.ElementAtOrDefault(section) is { } k && TryGetValue(k, out var v))
		{
			return v!;
		}

		return new ItemBinder[] { };
	}
}
