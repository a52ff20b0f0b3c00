/*
 * Item view contract: shown data, varying dimension, and bind/unbind hooks.
 */
namespace WelbeBex.Xplat.UI
{
	public interface ICollectionViewItem
	{
		object Data { get; }
		DimensionType DynamicDimension { get; }

		void Bind();
		void Unbind();
	}

	public enum DimensionType
	{
		Height,
		Width,
		HeightAndWidth,
		None,
	}
}
