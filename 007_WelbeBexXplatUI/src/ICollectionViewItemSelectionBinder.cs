namespace WelbeBex.Xplat.UI;

/// <summary>
/// Describes an object that will provide behavior and data for item selection in an ICollectionView.
/// </summary>
public interface ICollectionViewItemSelectionBinder : ICollectionViewSupplementaryInterface
{
	/// <summary>
	/// Determines whether the item at the given Position can be selected.
	/// </summary>
	/// <returns><c>true</c> if the item can be selected.</returns>
	/// <param name="position">The potentially selectable item.</param>
	bool SelectionEnabled(Position position);

	/// <summary>
	/// Determines whether this collection view allows multiple selection.
	/// </summary>
	/// <returns><c>true</c> if this collection view allows multiple
	/// selection.</returns>
	bool AllowsMultipleSelection();

	/// <summary>
	/// Determines whether selections should be animated.
	/// </summary>
	/// <returns><c>true</c> if selections should be animated.</returns>
	bool AnimateSelections();

	/// <summary>
	/// Determines the SelectionFallthrough behavior. See the SelectionFallthrough class documentation for more.
	/// </summary>
	/// <returns>The fallthrough behavior.</returns>
	/// <param name="position">The item that the default XCollectionViewDelegate received a selection event for.</param>
	SelectionFallthrough Fallthrough(Position position);

	/// <summary>
	/// Allows the selection of multiple items based on a prior selection event.
	/// </summary>
	/// <returns>Items to select, or null if no items should be selected.</returns>
	/// <param name="position">The item that the default XCollectionViewDelegate received a selection event for.</param>
	/// <param name="currentlySelected">An array of currently selected items.</param>
	Position[]? ShouldSelectItems(Position position, Position[] currentlySelected);

	/// <summary>
	/// Allows you to handle a single or multiple item selection event.
	/// </summary>
	/// <param name="item">The item that has been selected.</param>
	/// <param name="position">Position.</param>
	void OnItemSelected(ICollectionViewItem item, Position position);

	/// <summary>
	/// Allows the deselection of multiple items based on a prior selection or deselection event.
	/// </summary>
	/// <returns>Items to deselect, or null if no items should be deselected.</returns>
	/// <param name="position">The item that the default XCollectionViewDelegate received a deselection event for.</param>
	/// <param name="currentlySelected">An array of currently selected items.</param>
	Position[]? ShouldDeselectItems(Position position, Position[] currentlySelected);

	/// <summary>
	/// Allows you to handle a single or multiple item deselection event.
	/// </summary>
	/// <param name="item">The item that has been deselected.</param>
	/// <param name="position">Position.</param>
	void OnItemDeselected(ICollectionViewItem item, Position position);

	/// <summary>
	/// Gets a value indicating whether this <see cref="T:WelbeBex.Xplat.UI.ICollectionViewItemSelectionBinder"/> binder
	/// enabled when this supplementary interface is added.
	/// </summary>
	/// <value><c>true</c> if binder enabled; otherwise, <c>false</c>.</value>
	internal bool BinderEnabled => true;
}
