namespace WelbeBex.Xplat.UI;

/// <summary>
/// Describes an object that will provide behavior and data for single item
/// selection in an ICollectionView.
/// </summary>
public interface ICollectionViewItemSingleSelectionBinder : ICollectionViewItemSelectionBinder, ICollectionViewSupplementaryInterface
{
	/// <summary>
	/// Allows you to consider a selection event.
	/// </summary>
	/// <returns>Item to select, or null to deselect all items.</returns>
	/// <param name="position">The item that the default XCollectionViewDelegate
	/// received a selection event for.</param>
	Position? ShouldSelectItem(Position position);

	/// <summary>
	/// Allows you to consider a deselection event.
	/// </summary>
	/// <returns>Item to select, or null to deselect all items.</returns>
	/// <param name="position">The item that the default XCollectionViewDelegate
	/// received a deselection event for.</param>
	Position? ShouldDeselectItem(Position position);

	Position[]? ICollectionViewItemSelectionBinder.ShouldSelectItems(Position position, Position[] currentlySelected)
	{
		// A null or invalid position from ShouldSelectItem gives an empty array, never null.
		if (ShouldSelectItem(position) is { } pos and { IsValid: true })
		{
			return new[] { pos };
		}

		return new Position[] { };
	}

	Position[]? ICollectionViewItemSelectionBinder.ShouldDeselectItems(Position position, Position[] currentlySelected)
	{
		if (ShouldDeselectItem(position) is { } pos and { IsValid: true })
		{
			return new[] { pos };
		}

		return new Position[] { };
	}

	/// <summary>
	/// Single selection always reports false, so the multiple-selection path is never taken.
	/// </summary>
	bool ICollectionViewItemSelectionBinder.AllowsMultipleSelection() => false;
}
