/*
 * Supplementary interface told when an item at a Position appears or disappears.
 */
namespace WelbeBex.Xplat.UI
{
	public interface ICollectionViewItemLifecycleBinder : ICollectionViewSupplementaryInterface
	{
		void OnItemAppeared(ICollectionViewItem item, Position position);
		void OnItemDisappeared(ICollectionViewItem item, Position position);
	}
}
