/*
 * Supplementary interface that receives scroll direction reports and answers whether scrolling to
 * top may proceed.
 */
namespace WelbeBex.Xplat.UI
{
	public interface ICollectionViewScrollDelegate : ICollectionViewSupplementaryInterface
	{
		void Scrolled(ICollectionView collectionView, ScrollDirection direction);
		bool ShouldScrollToTop(ICollectionView collectionView);
	}
	
	public enum ScrollDirection
	{
		Down,
		Up,
		Left,
		Right,
		Vertical,
		Horizontal,
	}
}
