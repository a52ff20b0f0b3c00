using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace WelbeBex.Xplat.UI;

/// <summary>
/// Describes an object that will provide configuration and data for an ICollectionView.
/// </summary>
public partial interface ICollectionViewBinder
{
	/// <summary>
	/// Returns the number of sections required by this collection.
	/// </summary>
	/// <returns>The number of sections the view has.</returns>
	int GetSectionCount();

	/// <summary>
	/// A Boolean value that indicates whether the section headers should be
	/// enabled in the collection
	/// </summary>
	/// <returns><c>true</c>, if section headers should be displayed,
	/// <c>false</c> otherwise.</returns>
	bool DisplaySectionHeaders();

	/// <summary>
	/// A Type value that indicates the type of data that should be used to
	/// display a section header. This property should return a Type that may
	/// be used to construct a new instance of that Type from the device. If
	/// this ICollectionView doesn't contain any section headers, you may
	/// return typeof(Exception).
	/// </summary>
	/// <param name="section">The section.</param>
	/// <returns></returns>
	Type GetTypeForSectionHeader(int section);

	/// <summary>
	/// An object value that provides the data necessary to display a section
	/// header. This property should be an instance of the Type returned from
	/// the SectionHeaderType property. If this ICollectionView doesn't contain
	/// any section headers, you may return null.
	/// </summary>
	/// <param name="section">The section.</param>
	/// <returns></returns>
	object? GetDataForSectionHeader(int section);

	/// <summary>
	/// Called when XCollectionView is ready to display a section header. This
	/// method is given the section header as an ICollectionViewItem. It's up
	/// to the implementor to construct whatever is necessary to display their
	/// chosen class for a section header.
	/// </summary>
	/// <param name="item">The reusable ICollectionViewItem instance that the
	/// caller wants to display a section header with.</param>
	/// <param name="section">The section.</param>
	void BindSectionHeader(ICollectionViewItem item, int section);

	/// <summary>
	/// Returns the number of items in the given section.
	/// </summary>
	/// <returns>The number of items in this collection view section.</returns>
	/// <param name="section">The section.</param>
	int GetItemCount(int section);

	/// <summary>
	/// A Type value that indicates the type of data that should be used to
	/// display an item at a given position.
	/// </summary>
	/// <param name="position">The position to return the type for.</param>
	Type GetTypeForItem(Position position);

	/// <summary>
	/// An object value that provides access to the data necessary to display an
	/// item at a given position. This data must be consistent over successive
	/// calls given the same position (I.E. OK to store the data in an
	/// IEnumerable and fetch it out by index. Not OK to query a database to get
	/// the n-th data element since data might change.)
	/// </summary>
	/// <param name="position">The position to return the data for.</param>
	object GetDataForItem(Position position);

	/// <summary>
	/// Called when XCollectionView is ready to display an item. This method is
	/// given an item as an ICollectionViewItem. It's up to the implementor to
	/// construct whatever is necessary to display their chosen type (returned
	/// from ItemType) given the data (returned as Data).
	/// </summary>
	/// <param name="item">The reusable ICollectionViewItem instance that the
	/// caller wants to display an item with.</param>
	/// <param name="position">The position that the re-usable item is being
	/// requested to display.</param>
	void BindItem(ICollectionViewItem item, Position position);

	/// <summary>
	/// N.B. Callback behavior varies on managed subclass platforms (Xit. This
	/// method is invokable via ICollectionViewItem.IAmActioned(), and it
	/// allows the collection view to notify the data source when an item has
	/// been actioned upon.
	/// In contrast, Xamarin.iOS relies on UIControlEvent.PrimaryActionTriggered
	/// which is at the mercy of the Xamarin wrapper of the XCBindableCell and
	/// the implementation of the ItemBinder method.
	/// Therefore, your <see cref="ItemBinder<TData, TView>.PrimaryActionTriggered(TView, TData)" text="PrimaryActionTriggered"/>
	/// implementation may not get called after this one.
	/// </summary>
	void OnItemActioned(Position position);
}

#region Synthesized Data Helpers

public partial interface ICollectionViewBinder
{
	/// <summary>
	/// Folds every section hash and row hash, in section order, into one value, so a change in
	/// data, count or order should change the result.
	/// </summary>
	internal int GetAggregateHash()
	{
		var stopwatch = Stopwatch.StartNew();
		var KVData = GetCurrentPositionsAndHashes();

		// HashCode is a struct, so each lambda returns the updated copy to carry it into the next
		// step.
		int AggregateHash = KVData.Aggregate(new HashCode(), (hash, kv) =>
		{
			hash.Add(kv.Key.HashCode);

			var rows = kv.Value.Aggregate(new HashCode(), (rowHash, row) =>
			{
				rowHash.Add(row.HashCode);
				return rowHash;
			});

			hash.Add(rows.ToHashCode());

			return hash;
		}).ToHashCode();

		Logger.Verbose($"Returning aggregate hash of {AggregateHash}", stopwatch);

		return AggregateHash;
	}

	/// <summary>
	/// Builds section key to item data, checking the data on the way; any failure is logged and
	/// then thrown again.
	/// </summary>
	internal Dictionary<object, IEnumerable<object>> GetSynthesizedData()
	{
		var stopwatch = Stopwatch.StartNew();

		try
		{
			var data = new Dictionary<object, IEnumerable<object>>();

			var p = new Position(0, 0, false);
			var numSections = GetSectionCount();
			for (int section = 0; section < numSections; section++)
			{
				// The adapter position skips one slot for the header before the section's first
				// row.
				p.AdapterPosition += DisplaySectionHeaders() ? 1 : 0;

				var sectionData = new HashSet<object>();
				var numItemsPerSection = GetItemCount(section);
				for (int view = 0; view < numItemsPerSection; view++)
				{
					p.Section = section;
					p.Row = view;
					var itemData = GetDataForItem(p);

					if (itemData == null)
					{
						throw new NullReferenceException($"ICollectionViewItem.Data element at position {p} cannot be null. Have you properly implemented ICollectionViewBinder.GetDataForItem()?");
					}

					// Items in a section go into a HashSet, so two items with equal hash and
					// Equals in one section throw rather than being merged silently.
					if (!sectionData.Add(itemData))
					{
						if (itemData is ItemBinder ib)
						{
							throw new InvalidDataException($"ICollectionViewItem.Data ItemBinder of type {ib.ItemType.Name} @{p} does not provide a unique, persistent hash code.");
						}
						else
						{
							throw new InvalidDataException($"ICollectionViewItem.Data of type {itemData.GetType().Name} @{p} does not provide a unique, persistent hash code.");
						}
					}

					p.AdapterPosition += 1;
				}

				// Header data is read even when headers are hidden, and is used as the key if it
				// is not null.
				var sectionHeaderData = GetDataForSectionHeader(section);

				if (DisplaySectionHeaders())
				{
					if (sectionHeaderData == null)
					{
						throw new NullReferenceException($"ICollectionViewItem.Data element for section {section} cannot be null when DisplaySectionHeaders() returns true. Have you properly implemented ICollectionViewBinder.GetDataForSection()?");
					}

					if (!data.TryAdd(sectionHeaderData, sectionData.ToArray()))
					{
						throw new InvalidDataException($"ICollectionViewItem.Data of type {sectionHeaderData.GetType().Name} at section {section} does not provide a unique, persistent hash code.");
					}
				}
				else
				{
					// Without headers the section index is the key when there is no header data; a
					// duplicate key makes Add throw.
					data.Add(sectionHeaderData ?? section, sectionData.ToArray());
				}
			}

			Logger.Verbose("ICollectionViewBinder.GetSynthesizedData finished", stopwatch);

			return data;
		}
		catch (Exception e)
		{
			Logger.Warning($"ICollectionViewBinder.GetSynthesizedData failed: {e.Message}", stopwatch);

			// Rethrowing with throw e resets the stack trace to this method.
			throw e;
		}
	}

	/// <summary>
	/// Keys carry each section header's position and hash, and values carry each row's position and
	/// hash; null data hashes to -1.
	/// </summary>
	internal Dictionary<(Position Position, int HashCode), IEnumerable<(Position Position, int HashCode)>> GetCurrentPositionsAndHashes()
	{
		var toReturn = new Dictionary<(Position, int), IEnumerable<(Position Position, int HashCode)>>();

		var p = new Position(0, 0, false);

		var numSections = GetSectionCount();

		for (int section = 0; section < numSections; section++)
		{
			// The header tuple captures p with this section set and before AdapterPosition is
			// advanced, so it holds the header's own section and slot.
			p.Section = section;
			p.Row = 0;
			p.IsSectionHeader = DisplaySectionHeaders();
			var sectionHash = GetDataForSectionHeader(section)?.GetHashCode() ?? -1;
			var sectionPositionEtc = (p, sectionHash);

			p.IsSectionHeader = false;
			p.Section = section;
			p.Row = 0;
			p.AdapterPosition += DisplaySectionHeaders() ? 1 : 0;

			var sectionItems = new List<(Position, int)>();

			var numItemsPerSection = GetItemCount(section);
			for (int view = 0; view < numItemsPerSection; view++)
			{
				var rowHash = GetDataForItem(p)?.GetHashCode() ?? -1;

				sectionItems.Add((p, rowHash));

				p.Row += 1;
				p.AdapterPosition += 1;
			}

			toReturn.Add(sectionPositionEtc, sectionItems.ToArray());
		}

		return toReturn;
	}
}

#endregion

#region SectionInsetArgs

public class SectionInsetArgs : EventArgs
{
	public EdgeInsets SectionInset;

	public SectionInsetArgs(EdgeInsets sectionInset) : base()
	{
		SectionInset = sectionInset;
	}
}

public class ShouldInvalidateLayoutForBoundsChangeArgs : EventArgs
{
	public bool? ShouldInvalidate;

	public ShouldInvalidateLayoutForBoundsChangeArgs() : base() { }
}

#endregion
