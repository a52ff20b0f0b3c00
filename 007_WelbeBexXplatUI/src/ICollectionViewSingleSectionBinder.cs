/*
 * Supplies default members that make a binder a single section without headers, so implementers
 * only provide item counts, types, data and binding.
 */
namespace WelbeBex.Xplat.UI;

public interface ICollectionViewSingleSectionBinder : ICollectionViewBinder
{
	int ICollectionViewBinder.GetSectionCount() => 1;

	bool ICollectionViewBinder.DisplaySectionHeaders() => false;

	Type ICollectionViewBinder.GetTypeForSectionHeader(int section)
	{
		return typeof(Exception);
	}

	object? ICollectionViewBinder.GetDataForSectionHeader(int section)
	{
		return null;
	}

	void ICollectionViewBinder.BindSectionHeader(ICollectionViewItem item, int section)
	{
		// Empty
	}
}
